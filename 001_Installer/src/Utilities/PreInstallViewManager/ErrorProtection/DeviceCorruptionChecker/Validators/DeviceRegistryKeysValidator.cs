using Installer.Core.Managers;
using Installer.Core.Managers.RegistryEditorOperation;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker.Validators;

/// <summary>
/// This class is used to validate device registry keys.
/// </summary>
public class DeviceRegistryKeysValidator : IDeviceValidator
{
    /// <summary>
    /// Registry keys in .INF file that has an equal name, but could have different path, need to name them all the same.
    /// </summary>
    private static readonly string[] IgnorableRegistryKeysEntryName = { "TotalStaticModes" };

    /// <summary>
    /// Initialize DeviceRegistryKeysValidator instance. To get the result, call the other method.
    /// </summary>
    /// <param name="infUsedByDeviceWithDevice">Driver data used by the device.</param>
    /// <exception cref="ArgumentNullException">Driver data used by the device is <see langword="null" />.</exception>
    public DeviceRegistryKeysValidator(DriverDataBundle infUsedByDeviceWithDevice)
    {
        _infUsedByDeviceWithDevice = infUsedByDeviceWithDevice
                                    ?? throw new ArgumentNullException(nameof(infUsedByDeviceWithDevice));
    }

    /// <summary>
    /// The type of corruption to be checked.
    /// </summary>
    public DeviceCorruptionType DeviceCorruptionType => DeviceCorruptionType.RegistryKeyCorruption;

    /// <summary>
    /// Driver data bundle used by device to determine if device is corrupted.
    /// </summary>
    private readonly DriverDataBundle _infUsedByDeviceWithDevice;

    /// <summary>
    /// Checks if device is corrupted.
    /// </summary>
    /// <returns>Returns true if device is corrupted, false otherwise.</returns>
    public async Task<bool> IsDeviceCorruptedAsync()
    {
        // Any exception in these steps, including the one thrown when the file has no keys, is
        // logged and ends in false, so a failed check never reports corruption.
        try
        {
            LogStartingRegistryKeyChecking(_infUsedByDeviceWithDevice);

            var infRegistryReader = new InfFileRegistryKeyReader(_infUsedByDeviceWithDevice);
            // The file is parsed on a pool thread, and the list is materialized there so it can be
            // counted and mutated afterwards.
            var registryKeys = await Task.Run(() => infRegistryReader.ReadAddRegistryKeysForDevice().ToList()).ConfigureAwait(false);

            // Throws when the list is empty; the catch below turns that into a "not corrupted"
            // result.
            StopAndLogCheckingIfNoRegKeys(registryKeys);

            // Ignorable entries and every entry whose root, subkey and value name repeat are
            // dropped before checking, because such entries cannot all match one stored value.
            var cleanedRegKeys = GetCleanedUpRegKeysAndLogCount(registryKeys);

            var checksResults = new List<bool>();

            foreach (var regKeyToCheck in cleanedRegKeys)
            {
                // A missing key or a failed read counts as false here, the same as a mismatched
                // value.
                var isCorrect = CheckAndLogIfRegKeyIsCorrect(regKeyToCheck);
                checksResults.Add(isCorrect);
            }

            Logger.Message("Checking registry keys of the installer driver has been successfully completed.");

            // The result is true when at least one key failed its check; an empty cleaned list
            // gives false.
            return AnyResultFalse(checksResults);
        }
        catch (Exception ex)
        {
            // Device is accessed with a null check here, unlike the logging at the start, so this
            // message can still be built when no device is set.
            var inf = _infUsedByDeviceWithDevice.InfFile.InfFilePath ?? "NULL";
            var deviceName = _infUsedByDeviceWithDevice.Device?.DisplayName ?? "NULL";

            Logger.Exception(ex, $@"Something went wrong while checking registry keys of the installed driver. Driver path = ""{inf}"", Device name = {deviceName}.");
        }

        return false;
    }

    /// <summary>
    /// Checks whether the specified collection contains a false result.
    /// </summary>
    /// <param name="results">Collection.</param>
    /// <returns>True if any result is false, false otherwise.</returns>
    private static bool AnyResultFalse(IEnumerable<bool> results)
    {
        // Returns true when any element is false, which is the "corrupted" meaning the caller
        // expects.
        return results.Any(r => r == false);
    }

    private static void LogStartingRegistryKeyChecking(DriverDataBundle infUsedByDeviceWithDevice)
    {
        var inf = infUsedByDeviceWithDevice.InfFile.InfFilePath ?? "NULL";
        var deviceName = infUsedByDeviceWithDevice.Device.DisplayName ?? "NULL";

        Logger.Message($@"Checking registry keys of the installed driver(path = ""{inf}"") for device: {deviceName}.");
    }

    /// <summary>
    /// Checks whether passed registry key value is equal to passed values.
    /// </summary>
    /// <param name="registryKeyValue">Registry key value to check.</param>
    /// <param name="valueKind">Registry key value kind to check.</param>
    /// <param name="values">Values to check.</param>
    /// <returns><see langword="true" /> in case if values are equal; otherwise <see langword="false" />.</returns>
    /// <exception cref="ArgumentNullException">If one of the passed values is null.</exception>
    private static bool IsRegistryKeyValueEqual(object registryKeyValue,
                                                Microsoft.Win32.RegistryValueKind valueKind,
                                                ICollection<string> values)
    {
        try
        {
            // Both null checks throw inside the try, so they end up logged and the method returns
            // false rather than propagating.
            if (registryKeyValue == null)
            {
                throw new ArgumentNullException(nameof(registryKeyValue));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            switch (valueKind)
            {
                // Binary values from the file are parsed as prefixed numbers and rejoined as
                // decimal, so file "0x0A 0x01" compares against stored bytes {10, 1} as "10 1".
                case Microsoft.Win32.RegistryValueKind.Binary:
                    values = values.Select(val => Convert.ToInt64(val, Constants.PrefixedNumberBase).ToString(CultureInfo.InvariantCulture))
                                 .ToList();

                    return string.Join(" ", registryKeyValue as byte[]) == string.Join(" ", values);

                case Microsoft.Win32.RegistryValueKind.DWord:

                    // DWord file values may be hex with a 0x prefix or plain decimal; stored 16
                    // matches either "0x10" or "16". A value above int range makes the parse throw
                    // and yields false.
                    return registryKeyValue.ToString() == string.Join(" ", values.Select(val => val.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                                                                                                    ? Convert.ToInt32(val, Constants.PrefixedNumberBase)
                                                                                                    : int.Parse(val, CultureInfo.InvariantCulture)).ToList());

                case Microsoft.Win32.RegistryValueKind.ExpandString:

                    return registryKeyValue.ToString() == string.Join(" ", values);

                case Microsoft.Win32.RegistryValueKind.MultiString:

                    // A stored multi-string equals the file values when both joined by single
                    // spaces give the same text.
                    return string.Join(" ", registryKeyValue as string[]) == string.Join(" ", values);

                case Microsoft.Win32.RegistryValueKind.String:

                    // Only the listed kinds are compared; any other kind, such as QWord, falls
                    // through to false.
                    return registryKeyValue.ToString() == string.Join(" ", values);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return false;
    }

    /// <summary>
    /// Clean ups registry keys. It removes all tested registry keys that are ignoring, and read all such registry keys
    /// which have the same path but another value.
    /// </summary>
    /// <param name="registryKeysToClean">Registry Keys to Clean.</param>
    /// <returns>Cleaned up registry keys.</returns>
    private static List<RegistryKeyBundle> CleanUpRegistryKeys(List<RegistryKeyBundle> registryKeysToClean)
    {
        // RemoveAll mutates the caller's list in place before grouping.
        RemoveIgnoredRegistryKeys(registryKeysToClean);

        // Materialized so the caller can take the count and iterate again without re-running the
        // grouping.
        return GetRegKeysWithSamePathButDiffVal(registryKeysToClean).ToList();
    }

    /// <summary>
    /// Read registry keys which have the same path but difference in value.
    /// </summary>
    /// <param name="registryKeys">Registry Keys.</param>
    private static IEnumerable<RegistryKeyBundle> ReadKeysWithTheSamePathButDifferentValue(
        IEnumerable<RegistryKeyBundle> registryKeys)
    {
        // Entries with no value name are never grouped, so they always stay in the checked set.
        // Grouping is by exact string, so names differing only in case form separate groups.
        return registryKeys?.Where(key => !string.IsNullOrEmpty(key?.RegistryEntry.ValueEntryName))
                            .GroupBy(key => string.Join("\\",
                                                        key.RegistryEntry.RegRoot,
                                                        key.RegistryEntry.SubKey,
                                                        key.RegistryEntry.ValueEntryName))
                            .Where(g => g.Count() > 1)
                            .SelectMany(y => y)
               ?? new List<RegistryKeyBundle>();
    }
    
    /// <summary>
    /// Removes registry keys in the case if there are no checks needed for currently installed driver.
    /// </summary>
    private static void RemoveIgnoredRegistryKeys(List<RegistryKeyBundle> registryKeys)
    {
        // The comparison ignores case, so "totalstaticmodes" is also removed.
        registryKeys.RemoveAll(key => IgnorableRegistryKeysEntryName.Any(n => key.RegistryEntry.ValueEntryName?.Equals(n, StringComparison.OrdinalIgnoreCase) == true));
    }

    /// <summary>
    /// Returns registry keys except those which have the same path but
    /// a different value.
    /// </summary>
    /// <param name="registryKeys">Registry Keys.</param>
    /// <returns>Registry keys without those which have the same path but a different value.</returns>
    private static IEnumerable<RegistryKeyBundle> GetRegKeysWithSamePathButDiffVal(
        IEnumerable<RegistryKeyBundle> registryKeys)
    {
        var regKeysWithTheSamePathButDifferentValue = ReadKeysWithTheSamePathButDifferentValue(registryKeys ?? new List<RegistryKeyBundle>());
        // Except also removes repeated equal entries, relying on how the entry type defines
        // equality.
        return registryKeys?.Except(regKeysWithTheSamePathButDifferentValue) ?? new List<RegistryKeyBundle>();
    }

    /// <summary>
    /// Log the result of verification of the registry key has passed.
    /// </summary>
    /// <param name="isKeyValid">The result of checking.</param>
    /// <param name="addRegistryEntry">Key to check.</param>
    private static void LogRegistryKeyResult(bool? isKeyValid, AddRegistryEntry addRegistryEntry)
    {
        if (addRegistryEntry == null)
        {
            throw new ArgumentNullException(nameof(addRegistryEntry));
        }

        var regKeyPath = addRegistryEntry.ToString();

        // Null means the check could not be completed, which is distinct from a key that was read
        // and found different.
        var message = isKeyValid == null
                          ? $"Registry key does not exist: \"{regKeyPath}\"."
                          : isKeyValid.Value
                              ? $"\tThe registry key is valid. \"{regKeyPath}\"."
                              : $"\tThe registry key is damaged. \"{regKeyPath}\".";
        Logger.Message(message);
    }

    /// <summary>
    /// Check if registry key is correct and log the result.
    /// </summary>
    private bool CheckAndLogIfRegKeyIsCorrect(RegistryKeyBundle regKeyToCheck)
    {
        var isRegistryKeyCorrect = IsRegistryKeyCorrect(regKeyToCheck.RegistryEntry, regKeyToCheck.DdInstallSectionType);
        LogRegistryKeyResult(isRegistryKeyCorrect, regKeyToCheck.RegistryEntry);

        // A null result from an exception is treated as a failed check.
        return isRegistryKeyCorrect ?? default;
    }

    /// <summary>
    /// Stops registry keys checking in case if no keys to check.
    /// </summary>
    /// <param name="registryKeys">Registry keys.</param>
    /// <exception cref="InvalidOperationException">If no registry keys to check.</exception>
    private void StopAndLogCheckingIfNoRegKeys(ICollection<RegistryKeyBundle> registryKeys)
    {
        if (registryKeys.Count == 0)
        {
            LogNoRegistryKeysToCheck();
            // This exception has no message; it only stops the check and is logged by the caller's
            // catch.
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Cleans up registry keys and log amount.
    /// </summary>
    /// <param name="registryKeys">Registry keys.</param>
    private List<RegistryKeyBundle> GetCleanedUpRegKeysAndLogCount(List<RegistryKeyBundle> registryKeys)
    {
        var cleanedRegKeys = CleanUpRegistryKeys(registryKeys);
        LogCountOfRegistryKeysToCheck(cleanedRegKeys.Count);

        return cleanedRegKeys;
    }

    private void LogNoRegistryKeysToCheck()
    {
        Logger.Warning($@"The specified .INF file does not have registry keys for device. Path = ""{_infUsedByDeviceWithDevice.InfFile.InfFilePath ?? "NULL"}"".");
    }

    private void LogCountOfRegistryKeysToCheck(int count)
    {
        Logger.Message($@"There is {count} registry keys in the .INF file for current platform. Path = ""{_infUsedByDeviceWithDevice.InfFile.InfFilePath ?? "NULL"}"".");
    }

    /// <summary>
    /// Checks whether passed registry key is correct.
    /// </summary>
    /// <param name="addRegEntry">Registry key to check.</param>
    /// <param name="ddInstallSectionType">The type of DDInstall to which passed registry key belongs to.</param>
    /// <returns><see langword="true" /> in case if registry key is correct.</returns>
    /// <exception cref="ArgumentNullException">If passed key is <see langword="null" />.</exception>
    private bool? IsRegistryKeyCorrect(AddRegistryEntry addRegEntry, DDInstallSectionType ddInstallSectionType)
    {
        try
        {
            if (addRegEntry == null)
            {
                throw new ArgumentNullException(nameof(addRegEntry));
            }

            var isKeyCorrect = false;

            // The opener depends on the DDInstall section type, so identical entries from
            // different sections open different registry locations.
            using var registryKeyOpener = new AddRegistryKeyOpener(_infUsedByDeviceWithDevice.Device, ddInstallSectionType);

            var registryKey = registryKeyOpener.OpenAddRegistryEntryWithReadonlyAccess(addRegEntry);

            // A key that cannot be opened counts as damaged, returning false rather than null.
            if (registryKey == null)
            {
                return false;
            }

            var regKeyValue = registryKey.GetValue(addRegEntry.ValueEntryName);

            if (regKeyValue == null)
            {
                // A missing value is correct only when the file lists no data for it.
                isKeyCorrect = addRegEntry.Values.Count == 0;
            }
            else
            {
                var valKind = registryKey.GetValueKind(addRegEntry.ValueEntryName);
                var regKeyValFlag = addRegEntry?.Flags?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

                // The stored value kind must match the kind implied by the entry's flags;
                // otherwise the key stays incorrect without comparing data.
                if (valKind.Equals(RegistryKeysParser.ConvertFlagToRegistryValueKind(regKeyValFlag)))
                {
                    isKeyCorrect = IsRegistryKeyValueEqual(regKeyValue, valKind, addRegEntry?.Values 
                            ?? new List<string>());
                }
            }

            return isKeyCorrect;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return null;
    }
}
