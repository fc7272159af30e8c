using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for insufficient disk space error.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.InsufficientDiskSpace)]
public class InsufficientDiskSpace : IExceptionViewLoader
{
    /// <summary>
    /// Gets the missing space in megabytes.
    /// </summary>
    private readonly double? _missingSpaceInMb;

    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientDiskSpace" /> class.
    /// </summary>
    public InsufficientDiskSpace()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientDiskSpace" /> class with the specified missing space in megabytes.
    /// </summary>
    /// <param name="missingSpaceInMb">The missing space in megabytes.</param>
    public InsufficientDiskSpace(double? missingSpaceInMb)
        => _missingSpaceInMb = missingSpaceInMb;

    /// <summary>
    /// Gets the header text for the error message.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_InsufficientDiskSpaceHeader;

    /// <summary>
    /// Gets the description text for the error message.
    /// </summary>
    public string Description
    {
        get
        {
            // Zero, negative or absent amounts show only the generic text, with no size line.
            if (_missingSpaceInMb == null || _missingSpaceInMb.Value <= 0)
            {
                return Core.Resources.Languages.Lang.ExceptionView_InsufficientDiskSpaceDescription;
            }

            // Rounds to a whole megabyte with banker's rounding: 12.5 becomes 12 and 13.5 becomes
            // 14.
            var inMb = Math.Round(_missingSpaceInMb.Value);
            var final = string.Format(CultureInfo.CurrentCulture,
                                       Core.Resources.Languages.Lang.ExceptionView_InsufficientDiskSpaceDescription_AdditionalSpaceRequired,
                                       inMb);

            // The generic text always comes first, followed by the size line on a new line.
            return string.Join("\n", Core.Resources.Languages.Lang.ExceptionView_InsufficientDiskSpaceDescription, final);
        }
    }

    /// <summary>
    /// Gets the dictionary of buttons to display with the error message.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.Common_OkLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code associated with this error.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.INSUFFICIENT_DISK_SPACE;
}
