using System.Diagnostics;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process.ProcesRunMethod
{
    /// <summary>
    /// Defines behaviour for specific run process (executable) available run methods and their adjustment.
    /// </summary>
    public interface IProcessRunMethod
    {
        /// <summary>
        /// Provides start info according to the run method behaviour.
        /// </summary>
        /// <param name="filePath">File Path to the executable.</param>
        /// <param name="arguments">Arguments process needs to run with.</param>
        ProcessStartInfo GetProcessStartInfo(string filePath, string arguments);

        /// <summary>
        /// Verifies whether the process start info is right for the run method or not.
        /// </summary>
        /// <param name="processInfo">Process Start info to verify.</param>
        void VerifyProcessInfoBeforeRunning(ProcessStartInfo processInfo);
    }
}
