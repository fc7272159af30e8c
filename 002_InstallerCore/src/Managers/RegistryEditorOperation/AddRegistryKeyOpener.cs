/*
 * Opens the registry key that an INF AddReg entry points to for one device. First the root
 * abbreviation is turned into a key, then the entry's subkey is opened, either read-only or
 * writable. HKR is resolved by DDInstall section type: Main goes to the device's driver key
 * through `HkrControlSubPathTemplate`, and HW goes to its device instance path through
 * `HkrEnumSubPathTemplate`. Each step logs any exception and returns null instead of throwing, so
 * a null from a public method means some step failed. The most recently opened key is kept in
 * `_regKeyTemp` and is disposed together with the opener.
 */
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;
using System;
using System.Globalization;

namespace Installer.Core.Managers.RegistryEditorOperation
{
    public class AddRegistryKeyOpener : IDisposable
    {
        #region Fields

        /// <summary>
        /// Every open method assigns its result here, so after a public call it holds the subkey
        /// (or null). `Dispose` releases only this one key.
        /// </summary>
        private RegistryKey _regKeyTemp;
        private bool _disposedValue;

        #endregion

        /// <summary>
        /// The device and section type are used only when the entry's root is HKR.
        /// </summary>
        public AddRegistryKeyOpener(IDevice device, DDInstallSectionType ddInstallSectionType)
        {
            Device = device;
            DDInstallSectionType = ddInstallSectionType;
        }

        #region Properties

        private IDevice Device { get; }
        private DDInstallSectionType DDInstallSectionType { get; }

        #endregion

        /// <summary>
        /// Opens the root, then the subkey, both read-only. For example, root "HKLM" with subkey
        /// "Software\A" becomes `Registry.LocalMachine.OpenSubKey("Software\A", false)`. A missing
        /// subkey or a null entry yields null.
        /// </summary>
        public RegistryKey OpenAddRegistryEntryWithReadonlyAccess(AddRegistryEntry addRegistryEntry)
        {
            try
            {
                _regKeyTemp = OpenRegKeyRoot(addRegistryEntry?.RegRoot);
                _regKeyTemp = OpenRegSubKey(_regKeyTemp, addRegistryEntry?.SubKey);

                return _regKeyTemp;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while opening registry entry with readonly access.");
            }

            return null;
        }

        public RegistryKey OpenAddRegistryEntryWithWriteAccess(AddRegistryEntry addRegistryEntry)
        {
            try
            {
                _regKeyTemp = OpenRegKeyRoot(addRegistryEntry?.RegRoot);
                // Passing false here makes only the subkey writable. The root step keeps its
                // default read-only setting, which matters for HKR, where the root itself is
                // opened from HKLM.
                _regKeyTemp = OpenRegSubKey(_regKeyTemp, addRegistryEntry?.SubKey, false);

                return _regKeyTemp;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while opening registry entry without readonly access.");
            }

            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. An unknown abbreviation returns null, and a null
        /// root is logged as an exception before null is returned.
        /// </summary>
        private RegistryKey OpenRegKeyRoot(string regRoot, bool readOnly = true)
        {
            try
            {
                if (regRoot == null)
                {
                    throw new ArgumentNullException(nameof(regRoot));
                }

                switch (regRoot)
                {
                    case "HKCR": return _regKeyTemp = Registry.ClassesRoot;
                    case "HKCU": return _regKeyTemp = Registry.CurrentUser;
                    case "HKLM": return _regKeyTemp = Registry.LocalMachine;
                    case "HKU": return _regKeyTemp = Registry.Users;
                    // For HKR the opening function depends on the section type. If no function
                    // exists for that type, `?.` makes the result null.
                    case "HKR": return _regKeyTemp = GetProperHkrOpeningFunc(DDInstallSectionType)?.Invoke(readOnly);
                    default: return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// `readOnly` is inverted into `OpenSubKey`'s writable flag. A null key or subkey name is
        /// logged and gives null, and so does a subkey that does not exist.
        /// </summary>
        private RegistryKey OpenRegSubKey(RegistryKey regKey, string subKey, bool readOnly = true)
        {
            try
            {
                if (regKey == null)
                {
                    throw new ArgumentNullException(nameof(regKey));
                }

                if (subKey == null)
                {
                    throw new ArgumentNullException(nameof(subKey));
                }

                return _regKeyTemp = regKey?.OpenSubKey(subKey, !readOnly);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        private RegistryKey OpenHkrControlRootKey(bool readOnly)
        {
            try
            {
                // A null `DriverKey` becomes an empty string, so the format call still succeeds
                // with nothing substituted into the template.
                string deviceDrvKey = Device.DriverKey ?? string.Empty;
                string pathToHkrControl = string.Format(CultureInfo.InvariantCulture, Constants.HkrControlSubPathTemplate, deviceDrvKey);

                return _regKeyTemp = Registry.LocalMachine.OpenSubKey(pathToHkrControl, !readOnly);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        private RegistryKey OpenHkrEnumRootKey(bool readOnly)
        {
            try
            {
                // As with the control path, a null instance path is formatted as an empty string
                // rather than failing.
                string deviceInstancePath = Device.DeviceInstancePath ?? string.Empty;
                string pathToHkrEnum = string.Format(CultureInfo.InvariantCulture, Constants.HkrEnumSubPathTemplate, deviceInstancePath);

                return _regKeyTemp = Registry.LocalMachine.OpenSubKey(pathToHkrEnum, !readOnly);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        #region Helpers

        /// <summary>
        /// Main maps to the control-path opener and HW to the enum-path opener. Any other section
        /// type is logged as an error and returns null.
        /// </summary>
        private Func<bool, RegistryKey> GetProperHkrOpeningFunc(DDInstallSectionType ddInstallSectionType)
        {
            try
            {
                switch (ddInstallSectionType)
                {
                    case DDInstallSectionType.Main: return OpenHkrControlRootKey;
                    case DDInstallSectionType.HW: return OpenHkrEnumRootKey;
                }

                Logger.Error("The specified DDInstallSectionType is does not have proper function. DDInstallSectionType = \"" + ddInstallSectionType + "\".");
                return null;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// A second call does nothing because of `_disposedValue`. Only the managed key is
        /// released, and only when called from `Dispose`.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _regKeyTemp?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
