/*
 * Reads, validates and changes the display mode through User32 wrappers. As a singleton, it
 * captures the active mode as OldSetting when constructed and builds NewSetting when the parsed
 * command line carries a resolution code. ApplyNewSetting applies NewSetting and falls back to
 * OldSetting if the change does not succeed. The static helpers enumerate supported modes, check a
 * mode against them, apply any mode and format a mode as a code. Failures are logged and turned
 * into an empty list, false, null or a FailureButContinue result instead of escaping as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.User32Api;
using Installer.Models;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities;

public class DisplaySettingsUtility: SingletonBase<DisplaySettingsUtility>
{
    /// <summary>
    /// Null when no switches were parsed or no resolution code was given; NewSetting then stays
    /// null.
    /// </summary>
    public static string? ResolutionCode => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.ResCode;
    public DisplaySetting? NewSetting { get; set; }
    public DisplaySetting? OldSetting { get; set; }

    public DisplaySettingsUtility()
    {
        // The active mode is captured before this class applies any change, so it can be restored
        // later.
        OldSetting = SaveCurrentSettings();
        if (ResolutionCode != null) NewSetting = new DisplaySetting(ResolutionCode);
    }

    public static ICollection<DisplaySetting> EnumAvailableDisplayModes()
    {
        try
        {
            var vDevMode = new User32.DEVMODE();
            //search for mode
            var          iModeNum = 0;
            var modes = new List<DisplaySetting>();
            // Mode indices start at 0 and rise by one until the enumeration call returns false.
            while (User32.SafeEnumDisplaySettings(null, iModeNum, ref vDevMode))
            {
                modes.Add(new DisplaySetting
                {
                    Width        = vDevMode.dmPelsWidth,
                    Height       = vDevMode.dmPelsHeight,
                    BitsPerPixel = vDevMode.dmBitsPerPel,
                    FrameRate    = vDevMode.dmDisplayFrequency
                });
                iModeNum++;
            }

            return modes;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return new List<DisplaySetting>();
    }

    public static bool IsSettingValid(DisplaySetting setting)
    {
        try
        {
            if (setting == null) throw new ArgumentNullException(nameof(setting));
            var modes = EnumAvailableDisplayModes();
            // Compares the setting with DisplaySetting.Equals against each enumerated mode; a null
            // setting is logged and gives false.
            return modes?.Any(setting.Equals) ?? false;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return false;
    }

    public static IOperationResult ApplySetting(DisplaySetting setting)
    {
        try
        {
            if (setting == null) throw new ArgumentNullException(nameof(setting));
            Logger.Message($"Applying display setting: {setting}.");
            // The change result is returned unchanged; only its OperationResult is checked for the
            // log line.
            var result = User32.SafeChangeDisplaySettings(setting.Width,
                                                          setting.Height,
                                                          setting.BitsPerPixel,
                                                          setting.FrameRate);
            Logger.Message(result.OperationResult == OperationResult.Success
                               ? "Display setting change was successful."
                               : "Display setting change was failed.");
            return result;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return Core.Managers.DeviceOperation.Helpers.ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue, RebootType.NoReboot, "Something went wrong while applying display settings");
    }

    public static string? ToResCode(DisplaySetting setting)
    {
        try
        {
            if (setting == null)
                return null!;
            // Joins width, height, bit depth and frame rate with 'x' in that order, e.g.
            // 1920x1080x32x60.
            return string.Join('x', setting.Width,
                                      setting.Height,
                                      setting.BitsPerPixel,
                                      setting.FrameRate);
        }
        catch (OutOfMemoryException e)
        {
            Logger.Exception(e);
        }

        return null!;
    }

    public DisplaySetting SaveCurrentSettings()
    {
        try
        {
            Logger.Message("Setting display current settings.");
            var vDevMode = new User32.DEVMODE();
            // Index -1 asks for the active mode rather than an entry of the supported-mode list.
            // The DisplaySetting is built even when the call fails, from whatever the DEVMODE then
            // holds.
            var result = User32.SafeEnumDisplaySettings(null, -1, ref vDevMode);
            var current = new DisplaySetting
            {
                Width        = vDevMode.dmPelsWidth,
                Height       = vDevMode.dmPelsHeight,
                BitsPerPixel = vDevMode.dmBitsPerPel,
                FrameRate    = vDevMode.dmDisplayFrequency
            };
            Logger.Message(result
                               ? "Setting current settings was successful."
                               : "Setting current settings was failed.");
            return current;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return null!;
    }

    public IOperationResult ApplyNewSetting()
    {
        try
        {
            if (NewSetting == null)
                throw new ArgumentException("Cannot apply new setting. The specified is NULL.");
            var result = ApplySetting(NewSetting);
            // Recovery runs only if the new mode failed and an old mode was captured. Its outcome
            // is only logged; the caller receives the result for the new mode.
            if (result.OperationResult != OperationResult.Success && OldSetting != null)
            {
                Logger.Message("The new settings could not be applied. Recovering old...");
                Logger.Message(ApplySetting(OldSetting).OperationResult == OperationResult.Success
                                   ? "Recovering old settings has been successful."
                                   : "Recovering old settings has failed.");
            }

            return result;
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return Core.Managers.DeviceOperation.Helpers.ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue, RebootType.NoReboot, "Something went wrong while applying new display settings");
    }

    /// <summary>
    /// Unlike IsSettingValid, this has no try/catch, and it returns false when NewSetting is null.
    /// </summary>
    public bool IsNewSettingValid()
    {
        var modes = EnumAvailableDisplayModes();
        return modes?.Any(mode => NewSetting?.Equals(mode) ?? false) ?? false;
    }
}
