/*
 * A startup operation that also exposes an error model, its securer type, whether logging is
 * usable, and a message for when it is broken.
 */
using Installer.Core.Models.Enums;
using Installer.Models;

namespace Installer.Utilities.AppStartupOperationManager.SecurityOperations
{
    public interface IAppStartupSecurer : IStartupOperation
    {
        HandledStartupErrorModel ErrorModel { get; }
        AppStartupSecurerType AppStartupSecurerType { get; }
        bool CanUseLogger { get; }
        string MessageWhenSecurerBroken { get; }
    }
}
