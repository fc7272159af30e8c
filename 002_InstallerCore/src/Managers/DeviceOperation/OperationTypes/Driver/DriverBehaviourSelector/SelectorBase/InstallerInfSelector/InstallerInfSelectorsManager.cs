/*
 * Chooses an INF selector for one device by the device's runtime type, then forwards both the
 * best-match lookup and next-candidate requests to it. The selector is created on first use and
 * then reused, so the position it keeps across calls is shared by everything that goes through
 * this manager.
 */
using System;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector.Selectors;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector
{
  public class InstallerInfSelectorsManager
  {
    private static readonly Func<IDevice, IInstallerInfSelector> DefaultInstallerSelectorDefinition = device => new GeneralClassSelector(device);
    private IInstallerInfSelector _installerInfSelector;

    public InstallerInfSelectorsManager(IDevice device)
    {
      Device = device ?? throw new ArgumentNullException(nameof(device));
    }

    public AsyncLazy<IInfFile> MatchingInfToDevice => MatchingInstallerSelector.MatchingInfToDevice;

    /// <summary>
    /// Arms are tested in order: display devices first, then media devices, then the default
    /// general selector for anything else.
    /// </summary>
    public IInstallerInfSelector MatchingInstallerSelector => _installerInfSelector ?? (_installerInfSelector = Device switch
    {
      DisplayDevice _ => new DisplayClassSelector(Device),
      MediaDevice _ => new MediaClassSelector(Device),
      _ => DefaultInstallerSelectorDefinition.Invoke(Device)
    });

    private IDevice Device { get; }

    public Task<IInfFile> GetNextMatchingInfToDeviceAsync()
    {
      return MatchingInstallerSelector.GetNextMatchingInfToDeviceAsync();
    }
  }
}
