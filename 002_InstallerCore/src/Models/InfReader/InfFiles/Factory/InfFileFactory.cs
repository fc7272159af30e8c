/*
 * Builds a typed INF file object either from a path or from an info set that is already open. The
 * file's version section is read on a worker task. Its class GUID is mapped to a setup class type
 * through the device factory's table, and that type picks a constructor from a fixed table. A GUID
 * or type with no entry falls back to the general INF file type. Both public methods catch and log
 * exceptions and return null, which includes a path that fails the extension-and-existence check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Models.DeviceReader.Devices.Factory;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.Version;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.InfFiles.Factory
{
    public class InfFileFactory : IInfFileFactory
    {
        /// <summary>
        /// Used for the Unknown class and also for any GUID or class type that is missing from the
        /// tables.
        /// </summary>
        private static readonly Func<InfFileInfoSet, IInfFile> DefaultInfFileCreationDefinition = (infFileInfo) => new InfFileTypes.GeneralInfFile(infFileInfo);

        /// <summary>
        /// Maps setup class types to constructors; a type missing here is logged as unsupported and
        /// still gets the general file type.
        /// </summary>
        private static readonly IDictionary<DeviceSetupClassType, Func<InfFileInfoSet, IInfFile>> InfFileCreationDefinitions = new Dictionary<DeviceSetupClassType, Func<InfFileInfoSet, IInfFile>>()
        {
            { DeviceSetupClassType.Display, (infFileInfo) => new InfFileTypes.DisplayInfFile(infFileInfo) },
            { DeviceSetupClassType.Extension, (infFileInfo) => new InfFileTypes.ExtensionInfFile(infFileInfo) },
            { DeviceSetupClassType.Media, (infFileInfo) => new InfFileTypes.MediaInfFile(infFileInfo) },
            { DeviceSetupClassType.SoftwareComponent, (infFileInfo) => new InfFileTypes.SoftwareComponentInfFile(infFileInfo) },
            { DeviceSetupClassType.USBDevice, (infFileInfo) => new InfFileTypes.UsbDeviceInfFile(infFileInfo) },
            { DeviceSetupClassType.System, (infFileInfo) => new InfFileTypes.SystemInfFile(infFileInfo) },
            { DeviceSetupClassType.Unknown, DefaultInfFileCreationDefinition },
        };

        public async Task<IInfFile?> CreateInfFileAsync(string infFilePath)
        {
            try
            {
                // Throwing here lands in the local catch, so an invalid path ends in a logged
                // null.
                if (!IsInfFile(infFilePath))
                {
                    throw new InvalidOperationException("The specified infFilePath is not valid INF file.");
                }

                // The info set constructor opens the INF file synchronously, so it runs on a
                // thread-pool task.
                var infInfoSet = await Task.Run(() => { return new InfFileInfoSet(infFilePath); }).ConfigureAwait(false);
                var creationFun = await GetInfFileCreationFuncAsync(infInfoSet).ConfigureAwait(false);

                // A null creation function, which comes from a failed lookup, gives a null result.
                return creationFun?.Invoke(infInfoSet);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Somethign went wrong while creating INF file using inf file path. InfFilePath =\"{infFilePath ?? ConstantsCommon.NullString}\".");
            }

            return null;
        }

        /// <summary>
        /// Skips the path check and uses the caller's set, whose handle is reopened on read if
        /// needed.
        /// </summary>
        public async Task<IInfFile?> CreateInfFileAsync(InfFileInfoSet infFileInfo)
        {
            try
            {
                if (infFileInfo is null)
                {
                    throw new ArgumentNullException(nameof(infFileInfo));
                }

                var creationFun = await GetInfFileCreationFuncAsync(infFileInfo).ConfigureAwait(false);

                return creationFun?.Invoke(infFileInfo);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while creating INF file using InfFileInfoSet. InfFilePath = \"{infFileInfo?.InfFilePath ?? ConstantsCommon.NullString}\".");
            }

            return null;
        }

        /// <summary>
        /// INF file basic condition.
        /// </summary>
        private static Func<string, bool> Conditions => (path) =>
            path is not null &&
            PathsManagementHelpers.IsCorrectExtenstion(path, Constants.InfFileExtension) &&
            File.Exists(path);

        /// <summary>
        /// Any exception raised by the path checks is logged and treated as "not an INF file".
        /// </summary>
        private static bool IsInfFile(string infFilePath)
        {
            try
            {
                return Conditions(infFilePath);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return false;
        }

        private static async Task<Func<InfFileInfoSet, IInfFile>?> GetInfFileCreationFuncAsync(InfFileInfoSet infInfoSet)
        {
            try
            {
                var versionSection = new VersionSection(await Task.Run(() => { return InfFileHelpers.GetInfSectionData(infInfoSet, Sections.Constants.VersionSectionName); }).ConfigureAwait(false));

                // A missing ClassGuid maps to Guid.Empty. A malformed GUID string makes the Guid
                // constructor throw, and the catch below turns that into a null creation function.
                var classGuid = string.IsNullOrEmpty(versionSection.ClassGuid) ? Guid.Empty : new Guid(versionSection.ClassGuid);

                // A GUID the device factory does not know gets the general type with no warning
                // logged.
                if (!DeviceFactory.DeviceSetupClassesDefinitions.ContainsKey(classGuid))
                {
                    return DefaultInfFileCreationDefinition;
                }

                var setupClassType = DeviceFactory.DeviceSetupClassesDefinitions[classGuid];

                if (!InfFileCreationDefinitions.ContainsKey(setupClassType))
                {
                    Logger.Warning($"The specified INF file is not supported by installer. InfFilePath = \"{infInfoSet.InfFilePath ?? ConstantsCommon.NullString}\", Guid = \"{classGuid.ToString() ?? ConstantsCommon.NullString}\".");
                    return DefaultInfFileCreationDefinition;
                }

                return InfFileCreationDefinitions[setupClassType];
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }
    }
}
