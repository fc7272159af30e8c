using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Models.InstallationStages;
using Installer.Utilities.ExceptionViewManager.Loaders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Installer.Utilities.ExceptionViewManager;

/// <summary>
/// Represents exception view loading manager.
/// </summary>
public static class ExceptionViewLoadingManager
{
    /// <summary>
    /// Returns error model which corresponds to the passed exception type.
    /// </summary>
    /// <param name="exceptionType">Exception type.</param>
    /// <param name="exceptionArgs">Exception arguments.</param>
    /// <returns>Error model which corresponds to the passed exception type.</returns>
    public static ErrorStageModel GetLoadedExceptionModel(HandledExceptionType exceptionType, params object[] exceptionArgs)
    {
        // If no loader matches, the lookup yields a default tuple and CreateInstance receives a
        // null type, which throws and falls through to the generic screen.
        try
        {
            // Create loader's instance which handles passed handled exception type.
            if (Activator.CreateInstance(GetLoaderClassesTypes()
                                        .FirstOrDefault(c => c.Item1 == exceptionType
                                                             && typeof(IExceptionViewLoader).IsAssignableFrom(c.Item2)).Item2,
                                        exceptionArgs) is IExceptionViewLoader exceptionLoader)
            {
                // exceptionArgs must match one of the loader's constructors, e.g. one double? for
                // InsufficientDiskSpace; otherwise creation throws and the generic screen is
                // shown.
                return new ErrorStageModel
                       {
                           Header = exceptionLoader.Header ?? string.Empty,
                           Description = GetFinalDescription(exceptionLoader),
                           Buttons = exceptionLoader.Buttons ?? new Dictionary<string, System.Windows.Input.ICommand>(),
                           ExitCode = (int)exceptionLoader.ExitCode,
                       };
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        // This generic screen is the fallback for every failure above, and its OK button closes
        // the app with the general error code.
        return new ErrorStageModel
               {
                   Header = Core.Resources.Languages.Lang.ExceptionView_InstallationFailedHeader,
                   Description = Core.Resources.Languages.Lang.ExceptionView_InstallationFailedDescription,
                   Buttons = new Dictionary<string, System.Windows.Input.ICommand>
                             {
                                 {
                                     Core.Resources.Languages.Lang.Common_OkLabel,
                                     new MVVM.Common.RelayCommand(() =>
                                                  {
                                                      AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.ERROR);
                                                  })
                                 },
                             },
               };
    }

    /// <summary>
    /// Returns all types of loaders.
    /// </summary>
    /// <returns>All types of loaders.</returns>
    private static IEnumerable<(HandledExceptionType, Type)> GetLoaderClassesTypes()
    {
        // Only types from the assembly containing App are scanned, so loaders defined elsewhere
        // are never found.
        var executable = typeof(App).Assembly;

        // GetTypes is re-enumerated on every call; nothing is cached.
        foreach (var type in executable.GetTypes())
        {
            // Because inherit is true, subclasses of an attributed loader also register for the
            // same exception type.
            foreach (var exceptionHandlerAttribute in type.GetCustomAttributes(typeof(ExceptionViewLoaderAttribute), inherit: true))
            {
                if (exceptionHandlerAttribute is ExceptionViewLoaderAttribute exceptionHandlerAtr)
                {
                    yield return (exceptionHandlerAtr.HandledExceptionType, type);
                }
            }
        }
    }

    /// <summary>
    /// Gets the final description after adapting the pattern.
    /// </summary>
    /// <param name="exceptionLoader">Object, that implements the <see cref="IExceptionViewLoader" />.<br />Because what we need is the Exit Code property of the object.</param>
    private static string GetFinalDescription(IExceptionViewLoader exceptionLoader)
    {
        var description = exceptionLoader.Description ?? string.Empty;

        // The code from the enum goes through ExitCodesManager, so the number shown can differ
        // from the raw enum value used for ExitCode.
        var exitCode = ExitCodesManager.GetExitCode(exceptionLoader.ExitCode);

        return $"{description}\n{Core.Resources.Languages.Lang.ExceptionView_InstallerExitCodePrefix} {exitCode}.";
    }
}
