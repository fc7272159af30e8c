/*
 * Builds the ordered list of steps that uninstall an Intel display driver package: stopping
 * processes and services, running bundled uninstallers, removing the driver INF, and deleting
 * folders, files and registry keys and values. CreateInstance is the only way in: it checks the
 * input, constructs the object and runs Setup, which fills a shared ConcurrentBag from eleven Add
 * methods at once. Legacy INF packages then get extra steps added one after another.
 * OrderedOperations sorts the bag by UninstallationExecutionOrder and appends the reversible steps
 * of the matching GfxInstallDefinition, so those reverse steps always come last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Process;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Registry;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Services;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

namespace Installer.Core.Managers.DeviceOperation.OperationDefinitions.DisplayDevicesDefinition
{
    /// <summary>
    /// Each step is tagged with one of the group objects below. The numeric
    /// UninstallationExecutionOrder of each step decides where it falls in OrderedOperations;
    /// negative values sort before the INF removal at 1.
    /// </summary>
    public class GfxUninstallDefinition : IOperationsDefinition
    {
        private const string IgfxServiceFile = "igfxsrvc.exe";
        /// <summary>
        /// Startup Run key, shared by the Persistence, HotKeysCmds and IgfxTray value deletions in
        /// both registry views.
        /// </summary>
        private const string CurrentVersionRunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The bundles given to CreateInstance. They are kept so that OrderedOperations can build a
        /// fresh install definition from the same input each time it is read.
        /// </summary>
        private readonly ICollection<DriverDataBundle> _driverData;
        /// <summary>
        /// A ConcurrentBag because Setup adds to it from several threads through Parallel.Invoke.
        /// Its enumeration order is not fixed, so only UninstallationExecutionOrder gives a
        /// dependable order.
        /// </summary>
        private readonly ConcurrentBag<DriverOperation> _operations = new ConcurrentBag<DriverOperation>();
        /// <summary>
        /// Group instances shared by every step added by this object; they are passed as
        /// RelatedGroup or to UninstallInfOperation.
        /// </summary>
        private readonly Gfx _gfx = new Gfx();
        private readonly Hdmi _groupHdmi = new Hdmi();
        private readonly Iccs _groupIccs = new Iccs();
        private readonly NotUwd _groupNotUwd = new NotUwd();
        private readonly Uwd _groupUwd = new Uwd();

        /// <summary>
        /// Private so that an instance is only reachable after CreateInstance has validated the
        /// bundles and Initialize has filled the operation bag.
        /// </summary>
        private GfxUninstallDefinition(ICollection<DriverDataBundle> driverData)
        {
            _driverData = driverData ?? throw new ArgumentNullException(nameof(driverData));
        }

        public DriverOperationType DriverOperationType => DriverOperationType.Uninstallation;

        /// <summary>
        /// Recomputed on every read. Each read re-sorts the bag and builds a new
        /// GfxInstallDefinition, so callers should read it once and keep the result.
        /// </summary>
        public IEnumerable<DriverOperation> OrderedOperations
        {
            get
            {
                // OrderBy is a stable sort, but the bag has no fixed order. Steps that share a
                // value, such as the several at -13 or at 2, may come out in either order. Steps
                // that never set UninstallationExecutionOrder sort at the property's default
                // value.
                var orderedOperations = _operations.OrderBy(operation => operation.UninstallationExecutionOrder)
                    .ToList();

                // Install steps are walked from highest to lowest ExecutionOrder, so the last
                // installed step is undone first. Only steps implementing
                // IReversibleOperationOnUninstall whose DisallowToRunAsReverse is false are kept,
                // and each can expand into several reverse steps. AsOrdered keeps the descending
                // order through the parallel query.
                var reversedInstallationOperations = GfxInstallDefinition.CreateInstance(_driverData).OrderedOperations
                    .AsParallel()
                    .AsOrdered()
                    .OrderByDescending(operation => operation.ExecutionOrder)
                    .OfType<IReversibleOperationOnUninstall>()
                    .Where(IsAllowedOperationOnUninstall)
                    .SelectMany(operation => operation.GetReverseOperations())
                    .ToList();

                // Appending after the sorted list means every reversed install step runs after all
                // of this object's own steps, even those at 30081.
                orderedOperations.AddRange(reversedInstallationOperations);

                return orderedOperations;
            }
        }

        /// <summary>
        /// Picks the first Intel display INF from the filtered bundles. It throws
        /// InvalidOperationException when there is none, for example when the input is empty or
        /// every display INF has another manufacturer.
        /// </summary>
        private DisplayInfFile FirstInfFromBaseList =>
            GraphicsDriverDataBundles
                .FirstOrDefault(d => d.InfFile is DisplayInfFile)?.InfFile as DisplayInfFile
            ?? throw new InvalidOperationException(
                $"There is no {nameof(DisplayInfFile)} in {nameof(GraphicsDriverDataBundles)}.");

        /// <summary>
        /// Lazy filter that keeps Intel-made display INFs only. Non-display bundles never get this
        /// far, because CreateInstance rejects them.
        /// </summary>
        private IEnumerable<DriverDataBundle> GraphicsDriverDataBundles =>
            _driverData.Where(d => d.InfFile is DisplayInfFile displayInf && displayInf.IsIntelManufacturer);

        /// <summary>
        /// Fails fast when any bundle is not a DisplayInfFile. An empty collection passes this
        /// check but then fails in Initialize, because FirstInfFromBaseList finds nothing.
        /// </summary>
        public static GfxUninstallDefinition CreateInstance(ICollection<DriverDataBundle> driverData)
        {
            if (driverData.Any(d => !(d.InfFile is DisplayInfFile)))
            {
                throw new InvalidOperationException(
                    $@"Some of drivers are not type of ""{nameof(DisplayInfFile)}"". Definition = ""{nameof(GfxUninstallDefinition)}"".");
            }

            var operationsDefinition = new GfxUninstallDefinition(driverData);

            // Initialize returns this same instance, already holding every step.
            return operationsDefinition.Initialize();
        }

        private GfxUninstallDefinition Initialize()
        {
            // The legacy decision is made from the first Intel display INF alone; other bundles in
            // the same call do not affect it.
            Setup(FirstInfFromBaseList.IsLegacyInfFile());

            return this;
        }

        /// <summary>
        /// Prefers the DCH directory and falls back to the DC one. When both are null, the methods
        /// that build paths from it add no file steps.
        /// </summary>
        private static string CuiDriverDirectoryPath =>
            OperationVariables.CuiDchDriverDirectoryPath
            ?? OperationVariables.CuiDcDriverDirectoryPath;

        /// <summary>
        /// Used as the filter for reverse install steps; any step flagged DisallowToRunAsReverse is
        /// dropped.
        /// </summary>
        private static bool IsAllowedOperationOnUninstall(IReversibleOperationOnUninstall operation) =>
            !operation.DisallowToRunAsReverse;

        /// <summary>
        /// The doubled braces emit literal braces around the CLSID. For example, a key name of abc
        /// gives SOFTWARE\Classes\CLSID\{abc}, while the two MediaFoundation paths use the bare
        /// name.
        /// </summary>
        private static IEnumerable<string> GetMftPluginCommonKeyPaths(string keyName) =>
            new[]
            {
                $@"SOFTWARE\Classes\CLSID\{{{keyName}}}",
                $@"SOFTWARE\Classes\MediaFoundation\Transforms\{keyName}",
                $@"SOFTWARE\Classes\MediaFoundation\Transforms\Categories\{keyName}"
            };

        /// <summary>
        /// The same three locations under both Wow6432Node placements, giving six paths per key
        /// name. The caller opens them in the 64-bit view and adds them only for 64-bit systems.
        /// </summary>
        private static IEnumerable<string> GetMftPluginKeyPathsFor64BitSystemOnly(string keyName) =>
            new[]
            {
                $@"SOFTWARE\Classes\Wow6432Node\CLSID\{{{keyName}}}",
                $@"SOFTWARE\Classes\Wow6432Node\MediaFoundation\Transforms\{keyName}",
                $@"SOFTWARE\Classes\Wow6432Node\MediaFoundation\Transforms\Categories\{keyName}",
                $@"SOFTWARE\Wow6432Node\Classes\CLSID\{{{keyName}}}",
                $@"SOFTWARE\Wow6432Node\Classes\MediaFoundation\Transforms\{keyName}",
                $@"SOFTWARE\Wow6432Node\Classes\MediaFoundation\Transforms\Categories\{keyName}"
            };

        /// <summary>
        /// The eleven Add methods only append to the ConcurrentBag and read shared, unchanging
        /// inputs, so running them in parallel is fine. The two legacy methods run after
        /// Parallel.Invoke returns, so any exception from the parallel batch stops them from
        /// running.
        /// </summary>
        private void Setup(bool addOptionalOperationsForLegacyDrivers)
        {
            Parallel.Invoke(
                AddSetupFilesOperations,
                AddAudioFixKeyOperations,
                AddGfxInfOperations,
                AddHdmiOperations,
                AddIccsOperations,
                AddVulkanRtOperations,
                AddActionsRunOnUninstall,
                AddCphsRemovalOperations,
                AddIntelCpHdcpServiceOperations,
                AddCpResourcesRemovalOperations,
                AddRemovalForUwdMsdkOclKeysOperations);

            if (addOptionalOperationsForLegacyDrivers)
            {
                AddOptionalActionsRunOnUninstallForLegacyDriver();
                AddOptionalRemovalForUwdMsdkOclKeysOperationsForLegacyDriver();
            }
        }

        /// <summary>
        /// Removes the old media accelerator folder late, at 12100, and the HDMI and IGDI uninstall
        /// keys early, at 121 and 122, just after the INF removal at 1.
        /// </summary>
        private void AddSetupFilesOperations()
        {
            var directoryPath = Path.Combine(
                OperationVariables.ProgramFilesDirectory,
                @"Intel\Intel(R) Graphics Media Accelerator Driver");

            AddUninstallOperation(
                new DeleteFolderOperation(directoryPath, true)
                {
                    UninstallationExecutionOrder = 12100,
                    RelatedGroup = _gfx
                });

            // The HDMI uninstall key is deleted in the 32-bit view on 32-bit systems and in the
            // 64-bit view on 64-bit systems, so each system gets exactly one of the two steps.
            var keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\HDMI",
                RegistryKey.RegistryView.Registry32Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is32BitSystem()},
                    UninstallationExecutionOrder = 121,
                    RelatedGroup = _gfx
                });

            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\HDMI",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    UninstallationExecutionOrder = 121,
                    RelatedGroup = _gfx
                });

            // Unlike the HDMI key, IGDI has no architecture condition and is always deleted
            // through the 32-bit view.
            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Intel\IGDI",
                RegistryKey.RegistryView.Registry32Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    UninstallationExecutionOrder = 122,
                    RelatedGroup = _gfx
                });
        }

        /// <summary>
        /// AudioFix is deleted from both registry views at the same order, 7000, with no group. The
        /// 64-bit view is used only on 64-bit systems; the 32-bit view is used on every system.
        /// Errors are ignored in both cases.
        /// </summary>
        private void AddAudioFixKeyOperations()
        {
            var keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Intel\GFX\Internal\AudioFix",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    UninstallationExecutionOrder = 7000,
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    IgnoreErrors = true
                });

            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Intel\GFX\Internal\AudioFix",
                RegistryKey.RegistryView.Registry32Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    UninstallationExecutionOrder = 7000,
                    IgnoreErrors = true
                });
        }

        /// <summary>
        /// Order 1 places the INF removal after every negative-order step (process stops, the
        /// Vulkan runtime uninstaller, the UWD/MSDK/OpenCL and MFT keys) and before the file and
        /// registry cleanup that follows.
        /// </summary>
        private void AddGfxInfOperations()
        {
            // ToList takes a snapshot of the filtered bundles when the step is created; later
            // changes to the input collection do not reach the step.
            AddUninstallOperation(
                new UninstallInfOperation(GraphicsDriverDataBundles.ToList(), _gfx)
                {
                    UninstallationExecutionOrder = 1
                });
        }

        private void AddHdmiOperations()
        {
            // A second INF removal over the same bundles, tagged with the HDMI group and run much
            // later, at 10001.
            AddUninstallOperation(
                new UninstallInfOperation(GraphicsDriverDataBundles.ToList(), _groupHdmi)
                {
                    UninstallationExecutionOrder = 10001,
                    RelatedGroup = _groupHdmi
                });
        }

        /// <summary>
        /// Runs the clock controller service's own uninstaller silently from its Program Files
        /// folder. It waits for the uninstaller to exit, so later steps do not race it, and ignores
        /// failures such as the file being absent.
        /// </summary>
        private void AddIccsOperations()
        {
            var executableFilePath = Path.Combine(
                OperationVariables.ProgramFilesDirectory,
                @"Intel\Intel(R) Integrated Clock Controller Service\uninstall",
                Constants.InstallerExeName);

            AddUninstallOperation(
                new RunProcessOperation(executableFilePath)
                {
                    CommandLineArguments = "/s /uninstall",
                    WaitOnProcessClose = true,
                    HideProcess = true,
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 471,
                    RelatedGroup = _groupIccs
                });
        }

        /// <summary>
        /// The Vulkan runtime uninstaller lives inside the installed driver directory. At -10 it
        /// runs before the INF removal at 1 and long before that directory is deleted at 11030.
        /// </summary>
        private void AddVulkanRtOperations()
        {
            var unInstallExePath = Path.Combine(OperationVariables.InstalledDriverDirectoryPath,
                @"uninstall\UninstallVulkanRT.exe");

            var runProcessOperation = new RunProcessOperation(unInstallExePath)
            {
                CommandLineArguments = "/S",
                WaitOnProcessClose = true,
                IgnoreErrors = true,
                UninstallationExecutionOrder = -10,
                RelatedGroup = _groupNotUwd
            };

            AddUninstallOperation(runProcessOperation);
        }

        /// <summary>
        /// Deletes the igfxsrvc copy in the CUI directory, startup values, device keys and the
        /// driver folders. The folder steps are ordered so that children go before parents.
        /// </summary>
        private void AddActionsRunOnUninstall()
        {
            //  Persistence
            if (CuiDriverDirectoryPath != null)
            {
                var installedExePath = Path.Combine(CuiDriverDirectoryPath, IgfxServiceFile);

                AddUninstallOperation(
                    new DeleteFileOperation(installedExePath)
                    {
                        UninstallationExecutionOrder = 2,
                        RelatedGroup = _gfx
                    });
            }

            // The 32-bit Persistence value is only removed on 32-bit systems. The 64-bit view is
            // handled by the step at 384.
            RegistryKey keyPath = new HKeyLocalMachineKey(
                CurrentVersionRunKey,
                RegistryKey.RegistryView.Registry32Bit);

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "Persistence")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is32BitSystem()}
                });

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "Persistence")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is32BitSystem()}
                });


            // Both ialm device subkeys use the default view and are deleted at 100, after the INF
            // removal.
            keyPath = new HKeyLocalMachineKey(
                @"System\CurrentControlSet\Services\ialm\Device0",
                RegistryKey.RegistryView.Default);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 100
                });

            keyPath = new HKeyLocalMachineKey(
                @"System\CurrentControlSet\Services\ialm\Device1",
                RegistryKey.RegistryView.Default);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 100
                });


            //  Remove the core driver files (only if exists)
            string directoryPath = Path.Combine(
                OperationVariables.InstalledDriverDirectoryPath,
                "uninstall");

            // Subfolders are deleted before their parent: uninstall\x64 at 11010, uninstall at
            // 11020, then Update Manager at 11025 and the driver folder at 11030.
            AddUninstallOperation(
                new DeleteFolderOperation(directoryPath, true)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 11020
                });


            directoryPath = Path.Combine(
                OperationVariables.InstalledDriverDirectoryPath,
                @"Update Manager");

            AddUninstallOperation(
                new DeleteFolderOperation(directoryPath, true)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 11025
                });

            // The installed driver folder itself is deleted last among the folders, at 11030,
            // after its uninstall, x64 and Update Manager subfolders.
            AddUninstallOperation(
                new DeleteFolderOperation(OperationVariables.InstalledDriverDirectoryPath, false)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 11030
                });


            //  Remove the core driver files (only if exists, for 64-bit systems)
            directoryPath = Path.Combine(
                OperationVariables.InstalledDriverDirectoryPath,
                @"uninstall\x64");

            // Although added after its parent, this step sorts first, at 11010, because order
            // comes from the number and not from the order of addition.
            AddUninstallOperation(
                new DeleteFolderOperation(directoryPath, true)
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 11010,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });

            //  Removes the extra registry key values for 64-bit windows
            keyPath = new HKeyLocalMachineKey(
                CurrentVersionRunKey,
                RegistryKey.RegistryView.Registry64Bit);

            // The 64-bit counterpart of the Persistence Run value, limited to 64-bit systems.
            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "Persistence")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });

            // The Display key's Persistence value and the igfx service's DCHUVen value are removed
            // late, at 12000, and only on 64-bit systems.
            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Intel\Display",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "Persistence")
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 12000,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });

            keyPath = new HKeyLocalMachineKey(
                @"SYSTEM\currentcontrolset\services\igfx",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "DCHUVen")
                {
                    RelatedGroup = _gfx,
                    UninstallationExecutionOrder = 12000,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });
        }

        /// <summary>
        /// Added only for legacy INFs. It stops the tray and helper processes first, at -13 to -8,
        /// before anything is uninstalled. It then removes the CUI copies and the HotKeysCmds and
        /// IgfxTray Run values for the view that matches the system.
        /// </summary>
        private void AddOptionalActionsRunOnUninstallForLegacyDriver()
        {
            //  Kill Processes
            AddUninstallOperation(
                new StopProcessOperation("GfxUIEx.exe")
                {
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _gfx
                });

            // The stop orders rise one by one, so GfxUIEx stops first and igfxext last, all ahead
            // of the INF removal at 1.
            AddUninstallOperation(
                new StopProcessOperation("igfxtray.exe")
                {
                    UninstallationExecutionOrder = -12,
                    RelatedGroup = _gfx
                });

            AddUninstallOperation(
                new StopProcessOperation(IgfxServiceFile)
                {
                    UninstallationExecutionOrder = -11,
                    RelatedGroup = _gfx
                });

            AddUninstallOperation(
                new StopProcessOperation("hkcmd.exe")
                {
                    UninstallationExecutionOrder = -10,
                    RelatedGroup = _gfx
                });

            AddUninstallOperation(
                new StopProcessOperation("igfxpers.exe")
                {
                    UninstallationExecutionOrder = -9,
                    RelatedGroup = _gfx
                });

            AddUninstallOperation(
                new StopProcessOperation("igfxext.exe")
                {
                    UninstallationExecutionOrder = -8,
                    RelatedGroup = _gfx
                });

            //  Persistence
            if (CuiDriverDirectoryPath != null)
            {
                // The stop by full path shares order 2 with the delete of the same file added in
                // AddActionsRunOnUninstall. The bag gives no fixed order between equal values, so
                // the stop is not guaranteed to come first.
                var igfxServicePath = Path.Combine(CuiDriverDirectoryPath, IgfxServiceFile);

                AddUninstallOperation(
                    new StopProcessOperation(igfxServicePath)
                    {
                        UninstallationExecutionOrder = 2,
                        RelatedGroup = _gfx
                    });


                // igfxtray in the CUI directory is deleted at 2, well after its process was
                // stopped by name at -12.
                var filePath = Path.Combine(
                    CuiDriverDirectoryPath,
                    "igfxtray.exe");

                AddUninstallOperation(
                    new DeleteFileOperation(filePath)
                    {
                        UninstallationExecutionOrder = 2,
                        RelatedGroup = _gfx
                    });
            }

            // Each Run value is deleted through the 32-bit view on 32-bit systems and through the
            // 64-bit view on 64-bit systems.
            RegistryKey keyPath = new HKeyLocalMachineKey(
                CurrentVersionRunKey,
                RegistryKey.RegistryView.Registry32Bit);

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "HotKeysCmds")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is32BitSystem()}
                });

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "IgfxTray")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is32BitSystem()}
                });


            //  Persistence
            keyPath = new HKeyLocalMachineKey(
                CurrentVersionRunKey,
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "HotKeysCmds")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });

            AddUninstallOperation(
                new DeleteRegistryEntryOperation(keyPath, "IgfxTray")
                {
                    RelatedGroup = _gfx,
                    OperationOwnConditions = {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });
        }

        /// <summary>
        /// Each service is stopped first (20040, 20041), then removed (20060, 20061), and only then
        /// are its binaries deleted (20080 to 20100). This keeps a file from being deleted while
        /// its service still holds it. Every step ignores errors, so a missing service or file does
        /// not stop the uninstall.
        /// </summary>
        private void AddCphsRemovalOperations()
        {
            AddUninstallOperation(
                new StopServiceOperation("CPHS")
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20040
                });

            AddUninstallOperation(
                new RemoveServiceOperation("CPHS")
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20060
                });

            // The CpHeci service binary is deleted at 20080, after both services are removed.
            var filePath = Path.Combine(OperationVariables.SystemDirectoryPath, "IntelCpHeciSvc.exe");

            AddUninstallOperation(
                new DeleteFileOperation(filePath)
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20080
                });

            filePath = Path.Combine(OperationVariables.SystemDirectoryPath, "iglhcp32.dll");

            AddUninstallOperation(
                new DeleteFileOperation(filePath)
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20100
                });

            filePath = Path.Combine(OperationVariables.SystemDirectoryPath, "iglhcp64.dll");

            // The 64-bit DLL is removed only on 64-bit systems. It shares 20100 with the 32-bit
            // DLL, which is deleted on every system.
            AddUninstallOperation(
                new DeleteFileOperation(filePath)
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20100,
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()}
                });

            AddUninstallOperation(
                new StopServiceOperation("cplspcon")
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20041
                });

            AddUninstallOperation(
                new RemoveServiceOperation("cplspcon")
                {
                    IgnoreErrors = true,
                    UninstallationExecutionOrder = 20061
                });
        }

        /// <summary>
        /// Deletes the HDCP service binary from the CUI directory at 20081, after the services are
        /// removed. Nothing is added when no CUI directory is known.
        /// </summary>
        private void AddIntelCpHdcpServiceOperations()
        {
            if (CuiDriverDirectoryPath != null)
            {
                string filePath = Path.Combine(CuiDriverDirectoryPath, "IntelCpHDCPSvc.exe");

                AddUninstallOperation(
                    new DeleteFileOperation(filePath)
                    {
                        IgnoreErrors = true,
                        UninstallationExecutionOrder = 20081
                    });
            }
        }

        /// <summary>
        /// At 30081 this is the last of this object's own steps; only the reversed install steps
        /// come after it.
        /// </summary>
        private void AddCpResourcesRemovalOperations()
        {
            if (CuiDriverDirectoryPath != null)
            {
                string filePath = Path.Combine(CuiDriverDirectoryPath, "cp_resources.bin");


                AddUninstallOperation(
                    new DeleteFileOperation(filePath)
                    {
                        IgnoreErrors = true,
                        UninstallationExecutionOrder = 30081
                    });
            }
        }

        /// <summary>
        /// Removes the OpenCL vendor and MediaSDK dispatch keys in both native and Wow6432Node form
        /// at -13, before the INF removal. All four are opened in the 64-bit view, are limited to
        /// 64-bit systems and ignore errors.
        /// </summary>
        private void AddRemovalForUwdMsdkOclKeysOperations()
        {
            RegistryKey keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Wow6432Node\Khronos\OpenCL\Vendors",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _groupUwd,
                    IgnoreErrors = true
                });

            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Khronos\OpenCL\Vendors",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _groupUwd,
                    IgnoreErrors = true
                });

            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Intel\MediaSDK\Dispatch",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _groupUwd,
                    IgnoreErrors = true
                });

            keyPath = new HKeyLocalMachineKey(
                @"SOFTWARE\Wow6432Node\Intel\MediaSDK\Dispatch",
                RegistryKey.RegistryView.Registry64Bit);

            AddUninstallOperation(
                new DeleteRegistrySubKeyOperation(keyPath, true)
                {
                    OperationOwnConditions =
                        {OperatingSystemArchitectureCondition.Is64BitSystem()},
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _groupUwd,
                    IgnoreErrors = true
                });
        }

        /// <summary>
        /// Legacy-only cleanup of MFT plugin registrations. Each of the 15 IDs produces 3
        /// default-view steps and 6 steps limited to 64-bit systems, so 135 steps in total, all at
        /// -13.
        /// </summary>
        private void AddOptionalRemovalForUwdMsdkOclKeysOperationsForLegacyDriver()
        {
            var clsidCommonKeys = new[]
            {
                "45e5ce07-5ac7-4509-94e9-62db27cf8f96",
                "059a5bae-5d7a-4c5e-8f7a-bfd57d1d6aaa",
                "cd5ba7ff-9071-40e9-a462-8dc5152b1776",
                "ee69b504-1cbf-4ea6-8137-bb10f806b014",
                "07ab4bd2-1979-4fcd-a697-df9ad15b34fe",
                "0c69e30b-a112-4a86-b496-35120cd745d5",
                "2aa17cfa-6356-4a87-98bd-670b8aa6e613",
                "3f9a3a00-0a13-49b8-a1b3-069e1c1f5af0",
                "451e3cb7-2622-4ba5-8e1d-44b3c41d0924",
                "6d856398-834e-4a89-8ee5-071bb3f58be4",
                "36884b4b-41cd-4563-a2d7-15025a3bcaee",
                "4be8d3c0-0515-4a37-ad55-e4bae19af471",
                "bc10864d-2b34-408f-912a-102b1b867b6c",
                "00c69f81-0524-48c0-a353-4dd9d54f9a6e",
                "d186a626-77ca-4d80-942f-61e0a5111afe"
            };

            foreach (var guid in clsidCommonKeys)
            {
                AddDeleteOperationForMftPluginRegistryKey(guid);
            }
        }

        /// <summary>
        /// Builds the default-view steps for the three common paths, then the 64-bit-view steps for
        /// the six Wow6432Node paths.
        /// </summary>
        private void AddDeleteOperationForMftPluginRegistryKey(string keyName)
        {
            var keys = GetMftPluginCommonKeyPaths(keyName)
                .Select(path => new HKeyLocalMachineKey(path, RegistryKey.RegistryView.Default));

            AddDeleteRegistryKeyOperationsForMftPlugin(keys);

            // Passing true adds the 64-bit system condition to each of these six steps.
            var hKeyLocalMachineKeys = GetMftPluginKeyPathsFor64BitSystemOnly(keyName)
                .Select(path => new HKeyLocalMachineKey(path, RegistryKey.RegistryView.Registry64Bit));

            AddDeleteRegistryKeyOperationsForMftPlugin(
                hKeyLocalMachineKeys,
                true);
        }

        /// <summary>
        /// Every generated step is a recursive subkey delete at -13 in the UWD group that ignores
        /// errors, so a key that was never registered does not fail the uninstall.
        /// </summary>
        private void AddDeleteRegistryKeyOperationsForMftPlugin(
            IEnumerable<RegistryKey> keys,
            bool operationOnlyFor64BitSystem = false)
        {
            // The keys are a lazy Select, enumerated once here, so each HKeyLocalMachineKey is
            // created exactly as the loop reaches it.
            foreach (var key in keys)
            {
                var operation = new DeleteRegistrySubKeyOperation(key, true)
                {
                    UninstallationExecutionOrder = -13,
                    RelatedGroup = _groupUwd,
                    IgnoreErrors = true
                };

                if (operationOnlyFor64BitSystem)
                {
                    operation
                        .OperationOwnConditions.Add(
                            OperatingSystemArchitectureCondition.Is64BitSystem());
                }

                AddUninstallOperation(operation);
            }
        }

        /// <summary>
        /// The only writer to the bag. It is called from the parallel Setup methods, so it must
        /// stay thread-safe, which the ConcurrentBag provides.
        /// </summary>
        private void AddUninstallOperation(DriverOperation operation)
        {
            _operations.Add(operation);
        }
    }
}
