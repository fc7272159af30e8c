/*
 * A single device corruption check that reports asynchronously whether it found corruption and
 * which DeviceCorruptionType it covers.
 */
using System.Threading.Tasks;
using Installer.Core.Models.Enums;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker.Validators
{
    public interface IDeviceValidator
    {
        Task<bool> IsDeviceCorruptedAsync();

        DeviceCorruptionType DeviceCorruptionType { get; }
    }
}
