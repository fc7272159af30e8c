/*
 * Builds a ranked list of display INF files that pass the device's compatibility check and hands
 * them out one at a time. The list is built once through a lazy value: installer INFs are filtered
 * to display types, checked in parallel, then sorted. Reading the best match resets an index to
 * zero and returns the first entry. Each next-match call advances the index and returns the entry
 * there, or null past the end.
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
  public class DisplayClassSelector : IInstallerInfSelector
  {
    /// <summary>
    /// Static, so this lock is shared by every instance of this selector, not held per device.
    /// </summary>
    private static readonly object SyncObject = new object();
    private readonly CompatibilityValidationManager _compatibilityValidationManager;
    /// <summary>
    /// Starts at 0, so a next-match call made before the best match is read still returns the
    /// second entry.
    /// </summary>
    private int _indexOfLastInfTaken;

    public DisplayClassSelector(IDevice device)
    {
      Device = device ?? throw new ArgumentNullException(nameof(device));

      _compatibilityValidationManager = new CompatibilityValidationManager(Device);
      MatchingInfToDevice = new AsyncLazy<IInfFile>(GetMostSuitableInfAsync);
      SortedInfFilesForDevice = new AsyncLazy<ICollection<DisplayInfFile>>(CollectDisplayInfFilesForDeviceAsync);
    }

    public IDevice Device { get; }

    public AsyncLazy<IInfFile> MatchingInfToDevice { get; }

    private int IndexOfLastInfTaken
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

    private AsyncLazy<ICollection<DisplayInfFile>> SortedInfFilesForDevice { get; }

    public async Task<IInfFile> GetNextMatchingInfToDeviceAsync()
    {
      try
      {
        // The index moves before the read. With three candidates, successive calls return indexes
        // 1 and 2, then null at index 3.
        IndexOfLastInfTaken++;
        return (await SortedInfFilesForDevice).ElementAtOrDefault(IndexOfLastInfTaken);
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while getting next matching INF file for graphics device: {Device?.DisplayName ?? "NULL"}.");
      }

      return null;
    }

    private async Task<IInfFile> GetMostSuitableInfAsync()
    {
      try
      {
        // Resets the position so that later next-match calls continue from the second entry.
        IndexOfLastInfTaken = 0;
        return (await SortedInfFilesForDevice).FirstOrDefault();
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while getting most suitable INF file for graphics device: {Device?.DisplayName ?? "NULL"}.");
      }

      return null;
    }

    private async Task<ICollection<DisplayInfFile>> CollectDisplayInfFilesForDeviceAsync()
    {
      try
      {
        var displayInfFiles = (await DriversCollectionUtility.InstallerInfFiles!).Where(inf => inf is DisplayInfFile);
        // Ranks by GraphicsInfFileType ascending, then by higher Version first, then by file name
        // without extension in descending order. For example, two files of the same type and
        // version named a.inf and b.inf come out b before a.
        return (await SearchCompatibleDisplayInfFilesAsync(displayInfFiles).ConfigureAwait(false))
               .OrderBy(inf => (int)inf.GraphicsInfFileType)
               .ThenByDescending(inf => inf.Version).ThenByDescending(inf => Path.GetFileNameWithoutExtension(inf.InfFilePath))
               .Where(inf => inf != null)
               .ToList();
      }
      catch (Exception exception)
      {
        Logger.Exception(exception, $"Something went wrong while finalizing collection of the available INF files for graphics device: {Device?.DisplayName ?? "NULL"}.");
      }

      // On any failure the list is empty, so both lookups yield null rather than throwing.
      return new List<DisplayInfFile>();
    }

    private Task<List<DisplayInfFile>> SearchCompatibleDisplayInfFilesAsync(IEnumerable<IInfFile> searchableList)
    {
      return Task.Run(() =>
      {
        var filteredList = new ConcurrentBag<DisplayInfFile>();
        // ConcurrentBag collects matches from the parallel workers in no set order, which is why
        // the caller sorts afterwards.
        Parallel.ForEach(searchableList, inf =>
        {
          if (inf is DisplayInfFile displayInf && _compatibilityValidationManager.IsSupportedByInf(displayInf))
          {
            filteredList.Add(displayInf);
          }
        });

        return filteredList.ToList();
      });
    }
  }
}
