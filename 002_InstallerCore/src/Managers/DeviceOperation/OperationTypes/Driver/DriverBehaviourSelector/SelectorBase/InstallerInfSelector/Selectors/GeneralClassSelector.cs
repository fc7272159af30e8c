/*
 * Ranks installer INF files that pass the device's compatibility check and hands them out in
 * order, for devices without a dedicated selector. Extension, system and software-component INFs
 * are dropped first. The rest are checked in parallel and sorted by Version, newest first, then by
 * file name in descending order. Reading the best match resets the shared index to zero. Each
 * next-match call advances the index and returns the entry at the new position, or null past the
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector.Selectors
{
  public class GeneralClassSelector : IInstallerInfSelector
  {
    /// <summary>
    /// Shared by all instances, so every general selector serializes index access on one lock.
    /// </summary>
    private static readonly object SyncObject = new object();
    private readonly CompatibilityValidationManager _compatibilityValidationManager;
    private int _indexOfLastInfTaken;

    public GeneralClassSelector(IDevice device)
    {
      Device = device ?? throw new ArgumentNullException(nameof(device));

      _compatibilityValidationManager = new CompatibilityValidationManager(Device);
      MatchingInfToDevice = new AsyncLazy<IInfFile>(GetMostSuitableInfAsync);
      SortedInfFilesForDevice = new AsyncLazy<ICollection<IInfFile>>(CollectInfFilesForDeviceAsync);
    }

    public IDevice Device { get; }

    public int IndexOfLastInfTaken
    {
      get
      {
        lock (SyncObject)
        {
          return _indexOfLastInfTaken;
        }
      }

      set
      {
        lock (SyncObject)
        {
          _indexOfLastInfTaken = value;
        }
      }
    }

    public AsyncLazy<IInfFile> MatchingInfToDevice { get; }

    private AsyncLazy<ICollection<IInfFile>> SortedInfFilesForDevice { get; }

    public async Task<IInfFile> GetNextMatchingInfToDeviceAsync()
    {
      try
      {
        // The index moves before the read, so after the best match the first call returns the
        // second-ranked INF.
        IndexOfLastInfTaken++;
        return (await SortedInfFilesForDevice).ElementAtOrDefault(IndexOfLastInfTaken);
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while getting next matching INF file for device: {Device?.DisplayName ?? "NULL"}.");
      }

      return null;
    }

    private async Task<IInfFile> GetMostSuitableInfAsync()
    {
      try
      {
        IndexOfLastInfTaken = 0;
        return (await SortedInfFilesForDevice).FirstOrDefault(); // Get the first as the array is already sorted.
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while getting most suitable INF file for device: {Device?.DisplayName ?? "NULL"}.");
      }

      return null;
    }

    private async Task<ICollection<IInfFile>> CollectInfFilesForDeviceAsync()
    {
      try
      {
        var infFiles = (await DriversCollectionUtility.InstallerInfFiles).Where(i => !(i is ExtensionInfFile) && !(i is SystemInfFile) && !(i is SoftwareComponentInfFile));
        // Sorting happens after the parallel check because the bag returns matches in no set
        // order. Equal versions fall back to the file name without extension, compared in
        // descending order.
        return SearchCompatibleInfFiles(infFiles).OrderByDescending(inf => inf.Version).ThenByDescending(inf => Path.GetFileNameWithoutExtension(inf.InfFilePath))
                                                        .Where(inf => inf != null).ToList();
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while finalizing collection of the available INF files for graphics device: {Device?.DisplayName ?? "NULL"}.");
      }

      // Failures are logged and give an empty list, which makes both lookups return null.
      return new List<IInfFile>();
    }

    /// <summary>
    /// Runs synchronously on the caller's thread until every INF has been checked, unlike the
    /// display selector, which wraps this step in Task.Run.
    /// </summary>
    private ICollection<IInfFile> SearchCompatibleInfFiles(IEnumerable<IInfFile> searchableList)
    {
      var filteredList = new ConcurrentBag<IInfFile>();
      Parallel.ForEach(searchableList, inf =>
      {
        if (_compatibilityValidationManager.IsSupportedByInf(inf))
        {
          filteredList.Add(inf);
        }
      });

      return filteredList.ToList();
    }
  }
}
