/*
 * Builds the fixed set of operations for installing a display driver package without running any
 * of them. CreateInstance checks that every bundle holds a DisplayInfFile and then calls
 * Initialize, which runs Setup. Setup calls eight Add* methods in parallel, and each one pushes
 * registry, INF, file and process operations into one shared ConcurrentBag. Legacy INF files then
 * get a few extra operations, added one after another. Callers read OrderedOperations, which sorts
 * by ExecutionOrder, so the order in which operations were added has no effect.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Process;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Registry;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using CreateMupRegKeyGroup = Installer.Core.Managers.DeviceOperation.OperationGroups.CreateMupRegKey;

namespace Installer.Core.Managers.DeviceOperation.OperationDefinitions.DisplayDevicesDefinition
{
    public class GfxInstallDefinition : IOperationsDefinition
    {
        /// <summary>
        /// Never null, because the constructor rejects null, and CreateInstance has checked that
        /// every bundle's InfFile is a DisplayInfFile. GraphicsDriverDataBundles narrows this set
        /// further.
        /// </summary>
        private readonly ICollection<Models.DriverDataBundle> _driverData;

        /// <summary>
        /// A ConcurrentBag is used because the Add* methods run at the same time under
        /// Parallel.Invoke. A plain List&lt;T&gt; could lose items or throw under concurrent Add
        /// calls.
        /// </summary>
        private readonly ConcurrentBag<DriverOperation> _operations = new ConcurrentBag<DriverOperation>();

        /// <summary>
        /// Each group instance is shared by every operation that names it. For example, _gfx is the
        /// RelatedGroup of the three SystemDirectory entries and of all the legacy operations.
        /// </summary>
        private readonly Gfx _gfx = new Gfx();
        /// <summary>
        /// Passed only to the constructor of the main graphics InstallInfOperation and never set as
        /// a RelatedGroup.
        /// </summary>
        private readonly GfxInstallation _gfxInstallationOnly = new GfxInstallation();
        private readonly Hdmi _groupHdmi = new Hdmi();
        private readonly CreateMupRegKeyGroup _groupCreateMupRegKey = new CreateMupRegKeyGroup();
        private readonly Media _groupMedia = new Media();
        private readonly Iccs _groupIccs = new Iccs();
        private readonly NotUwd _groupNotUwd = new NotUwd();

        /// <summary>
        /// Private, so every instance goes through the type check and Initialize in CreateInstance.
        /// </summary>
        private GfxInstallDefinition(ICollection<Models.DriverDataBundle> driverData)
        {
            _driverData = driverData ?? throw new System.ArgumentNullException(nameof(driverData));
        }

        /// <summary>
        /// A null driverData makes Any throw ArgumentNullException before the constructor runs. An
        /// empty collection passes this check, but Initialize then throws because
        /// FirstInfFromBaseList finds nothing.
        /// </summary>
        public static GfxInstallDefinition CreateInstance(ICollection<Models.DriverDataBundle> driverData)
        {
            // A bundle whose InfFile is null also counts as "not DisplayInfFile" and causes the
            // throw.
            var areNotDisplayDriverData = driverData.Any(d => d.InfFile is not DisplayInfFile);

            if (areNotDisplayDriverData)
            {
                throw new System.InvalidOperationException(
                    $"Some of drivers are not type of \"{nameof(DisplayInfFile)}\". Definition = \"{nameof(GfxInstallDefinition)}\"."
                );
            }

            var gfxInstallDefinition = new GfxInstallDefinition(driverData);

            // The instance comes back fully populated; no operation is added after Initialize
            // returns.
            return gfxInstallDefinition.Initialize();
        }

        private GfxInstallDefinition Initialize()
        {
            // The argument is evaluated before Setup starts, so a set with no qualifying display
            // INF fails here, before any parallel work begins.
            Setup(FirstInfFromBaseList.IsLegacyInfFile());

            return this;
        }

        public DriverOperationType DriverOperationType => DriverOperationType.Installation;

        /// <summary>
        /// The query is run again on each enumeration. Ties keep the bag's enumeration order, which
        /// is not defined, so the three copies at 1035 come out in no fixed order, and neither do
        /// the two -9 creates. Install order runs: -100 package keys, -10 runtime uninstaller, -9
        /// AudioFix create, -5 cab, -4 HDMI INF, -3 graphics INF, -2 AudioFix delete and GfxUIEx,
        /// 100 registry entries, 1035 copies, 1061 setup process, 1400 DLL copy.
        /// </summary>
        public IEnumerable<DriverOperation> OrderedOperations =>
            _operations.OrderBy(operation => operation.ExecutionOrder);

        /// <summary>
        /// Uses the DCH directory if it is set and otherwise the DC one. The result is null when
        /// both are null, which the legacy method checks.
        /// </summary>
        private static string CuiDriverDirectoryPath => OperationVariables.CuiDchDriverDirectoryPath ??
                                                        OperationVariables.CuiDcDriverDirectoryPath;

        /// <summary>
        /// Computed again on every access; AddCvtReadinessCheckOperations reads it three times.
        /// </summary>
        private DisplayInfFile FirstInfFromBaseList
        {
            get
            {
                var firstInfFromBaseList = GraphicsDriverDataBundles.FirstOrDefault(d => d.InfFile is DisplayInfFile)
                    ?.InfFile as DisplayInfFile;

                if (firstInfFromBaseList != null)
                {
                    return firstInfFromBaseList;
                }

                // Reached when no bundle passes the manufacturer filter, even though every bundle
                // passed the DisplayInfFile check in CreateInstance.
                throw new System.InvalidOperationException("There is no DisplayInfFile in GraphicsDriverDataBundles.");
            }
        }

        /// <summary>
        /// Keeps only display INFs whose IsIntelManufacturer is true. It is lazy, so each use walks
        /// _driverData again.
        /// </summary>
        private IEnumerable<Models.DriverDataBundle> GraphicsDriverDataBundles => _driverData
            .Where(d => d.InfFile is DisplayInfFile displayInfFile && displayInfFile.IsIntelManufacturer);

        private void Setup(bool addOptionalOperationsForLegacyDrivers)
        {
            // Parallel.Invoke waits until all eight actions finish. Any exception they throw, such
            // as the null-Version check, reaches the caller of CreateInstance wrapped in an
            // AggregateException.
            Parallel.Invoke(
                AddCvtReadinessCheckOperations,
                AddAudioFixKeyOperations,
                AddGfxInfOperations,
                AddHdmiOperations,
                AddIccsOperations,
                AddIrdSdkOperations,
                AddTelemetryManifestOperations,
                AddVulkanRtOperations
            );

            // Runs only after every parallel action has completed, so these additions do not race
            // with the others.
            if (addOptionalOperationsForLegacyDrivers)
            {
                AddOptionalGfxInfOperationsForLegacyDriver();
            }
        }

        private void AddCvtReadinessCheckOperations()
        {
            // Without this check, Version.ToString() below would fail with a
            // NullReferenceException that carries no INF path.
            if (FirstInfFromBaseList.Version == null)
            {
                throw new System.InvalidOperationException(
                    "The specified INF file version is NULL. " +
                    $"InfFilePath = \"{FirstInfFromBaseList.InfFilePath}\"."
                );
            }

            // Always opens the 64-bit registry view, whatever the architecture of the running OS.
            var mupRegistryKey = new HKeyLocalMachineKey(@"SOFTWARE\Torritix\ManageableUpdatePackage\Intel", RegistryKey.RegistryView.Registry64Bit);
            var registryEntries = new StringRegistryEntry[]
            {
                new StringRegistryEntry(
                    "GraphicsVersion",
                    FirstInfFromBaseList.Version.ToString()
                ),
                new StringRegistryEntry(
                    "DisplayName",
                    "Graphics"
                ),
            };

            // An ExecutionOrder of -100 makes these two entries the earliest install operations in
            // the whole set.
            foreach (var registryEntry in registryEntries)
            {
                AddInstallationOperation(
                    new CreateRegistryEntryOperation(mupRegistryKey, registryEntry)
                    {
                        ExecutionOrder = -100,
                        RelatedGroup = _groupCreateMupRegKey,
                    }
                );
            }
        }

        /// <summary>
        /// Creates the AudioSwitchUpgrade flag at -9 and deletes the whole key at -2. The flag
        /// therefore exists while the -5 cab extraction, the -4 HDMI INF and the -3 graphics INF
        /// run.
        /// </summary>
        private void AddAudioFixKeyOperations()
        {
            var audioFixRegistryKey = new HKeyLocalMachineKey(@"SOFTWARE\Intel\GFX\Internal\AudioFix", RegistryKey.RegistryView.Registry64Bit);
            var audioSwitchUpgradeRegEntry = new DwordRegistryEntry("AudioSwitchUpgrade", 1);

            // Skipped when the nodrv or nogfxdrv argument is given. The 64-bit view copy is
            // limited to 64-bit systems.
            AddInstallationOperation(new CreateRegistryEntryOperation(audioFixRegistryKey, audioSwitchUpgradeRegEntry)
            {
                ExecutionOrder = -9,
                OperationOwnConditions =
                {
                    AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
                    AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv"),
                    OperatingSystemArchitectureCondition.Is64BitSystem()
                },
                IgnoreErrors = true
            });

            // deleteKeyIfNotEmpty is true, so the key is removed even if it holds values other
            // than the flag.
            AddInstallationOperation(new DeleteRegistrySubKeyOperation(audioFixRegistryKey, deleteKeyIfNotEmpty: true)
            {
                ExecutionOrder = -2,
                OperationOwnConditions =
                {
                    AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
                    AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv"),
                    OperatingSystemArchitectureCondition.Is64BitSystem()
                },
                IgnoreErrors = true
            });

            // The 32-bit view is written on every architecture, so it has no architecture
            // condition. The same entry object is reused.
            audioFixRegistryKey = new HKeyLocalMachineKey(@"SOFTWARE\Intel\GFX\Internal\AudioFix", RegistryKey.RegistryView.Registry32Bit);

            AddInstallationOperation(new CreateRegistryEntryOperation(audioFixRegistryKey, audioSwitchUpgradeRegEntry)
            {
                ExecutionOrder = -9,
                OperationOwnConditions =
                {
                    AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
                    AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv")
                },
                IgnoreErrors = true
            });

            AddInstallationOperation(new DeleteRegistrySubKeyOperation(audioFixRegistryKey, deleteKeyIfNotEmpty: true)
            {
                ExecutionOrder = -2,
                OperationOwnConditions =
                {
                    AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
                    AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv")
                },
                IgnoreErrors = true
            });
        }

        private void AddGfxInfOperations()
        {
            // ToList takes a snapshot of the filtered bundles at setup time. The -3 order puts the
            // main INF install after the HDMI INF at -4.
            AddInstallationOperation(new InstallInfOperation(GraphicsDriverDataBundles.ToList(), _gfxInstallationOnly)
            {
                ExecutionOrder = -3,
            });

            // Each of these keys gets the same SystemDirectory string value.
            var subKeys = new[]
            {
                @"System\CurrentControlSet\Control\Windows",
                @"System\CurrentControlSet\Services\ialm\Device0",
                @"System\CurrentControlSet\Services\ialm\Device1"
            };

            foreach (var subKey in subKeys)
            {
                // Default view, unlike the explicit 32-bit and 64-bit views used elsewhere in this
                // file.
                var key = new HKeyLocalMachineKey(subKey, RegistryKey.RegistryView.Default);
                // The value is read from OperationVariables when the operations are built, not
                // when they run. The order of 100 places these writes after the INF installs.
                var entry = new StringRegistryEntry("SystemDirectory", OperationVariables.SystemDirectoryPath);

                AddInstallationOperation(new CreateRegistryEntryOperation(key, entry)
                {
                    ExecutionOrder = 100,
                    RelatedGroup = _gfx
                });
            }
        }

        private void AddOptionalGfxInfOperationsForLegacyDriver()
        {
            // The tool is only added when a control panel directory path is known; otherwise it is
            // skipped without an error.
            if (CuiDriverDirectoryPath != null)
            {
                // Runs hidden, waits for exit and ignores errors, at -2 alongside the AudioFix key
                // deletion.
                var gfxUiExePath = Path.Combine(CuiDriverDirectoryPath, "GfxUIEx.exe");
                AddInstallationOperation(new RunProcessOperation(gfxUiExePath)
                {
                    WaitOnProcessClose = true,
                    HideProcess = true,
                    IgnoreErrors = true,
                    ExecutionOrder = -2,
                    RelatedGroup = _gfx
                });
            }

            var registryKey = new HKeyLocalMachineKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", RegistryKey.RegistryView.Default);
            // The RunOnce value runs the winsat dwm assessment at the next logon and writes its
            // results to results.xml.
            var winSatRegEntry = new StringRegistryEntry("WinSat", "winsat dwm -xml results.xml");

            // Operation for Windows Vista, 7 and 8
            AddInstallationOperation(new CreateRegistryEntryOperation(registryKey, winSatRegEntry)
            {
                ExecutionOrder = 100,
                RelatedGroup = _gfx,
                IgnoreErrors = false,
                OperationOwnConditions =
                {
                    OperatingSystemVersionCondition.SystemVersionBetween(Constants.WindowsVista, Constants.Windows81),
                    AppArgumentCondition.ArgumentDoesNotExist("nowinsat"),
                    DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.Gfx),
                    OperatingSystemArchitectureCondition.Is32BitSystem()
                }
            });

            registryKey = new HKeyLocalMachineKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", RegistryKey.RegistryView.Registry64Bit);

            // Operation for Windows Vista, 7 and 8
            AddInstallationOperation(new CreateRegistryEntryOperation(registryKey, winSatRegEntry)
            {
                ExecutionOrder = 100,
                RelatedGroup = _gfx,
                IgnoreErrors = false,
                OperationOwnConditions =
                {
                    OperatingSystemVersionCondition.SystemVersionBetween(Constants.WindowsVista, Constants.Windows81),
                    AppArgumentCondition.ArgumentDoesNotExist("nowinsat"),
                    DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.Gfx),
                    OperatingSystemArchitectureCondition.Is64BitSystem()
                }
            });
        }

        private void AddHdmiOperations()
        {
            // The cab from the installer directory is extracted into the Windows Media folder at
            // -5, ahead of the HDMI INF install at -4. During uninstall it runs at 1002.
            var cabFilePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"Media\Media.cab");
            var outputDirectoryPath = Path.Combine(OperationVariables.WindowsDirectory, "Media");

            AddInstallationOperation(new DecompressFileOperation(cabFilePath, outputDirectoryPath)
            {
                IgnoreErrors = false,
                ExecutionOrder = -5,
                UninstallationExecutionOrder = 1002,
                RelatedGroup = _groupMedia
            });

            // _groupHdmi is both passed to the constructor and set as the RelatedGroup.
            AddInstallationOperation(new InstallInfOperation(GraphicsDriverDataBundles.ToList(), _groupHdmi)
            {
                ExecutionOrder = -4,
                RelatedGroup = _groupHdmi
            });
        }

        private void AddIccsOperations()
        {
            var setupIccsExePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"ICCS\SetupICCS.exe");

            // The log path is quoted in the arguments so that a path containing spaces stays one
            // argument. At 1061, this runs after the telemetry copies at 1035.
            AddInstallationOperation(new RunProcessOperation(setupIccsExePath)
            {
                CommandLineArguments = $"/s /report \"{OperationVariables.LogPath}\" /g {OperationVariables.InstallerLanguageName}",
                WaitOnProcessClose = true,
                HideProcess = true,
                IgnoreErrors = true,
                ExecutionOrder = 1061,
                RelatedGroup = _groupIccs
            });
        }

        private void AddIrdSdkOperations()
        {
            var srcIrdSdkFilePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"IRDSDK\IRDSDK.dll");
            var destIrdSdkFilePath = Path.Combine(OperationVariables.InstalledDriverDirectoryPath, @"IRDSDK\IRDSDK.dll");

            // At 1400 this is the last install operation; the destination is overwritten, and
            // errors are ignored.
            AddInstallationOperation(new CopyFileOverwriteOperation(srcIrdSdkFilePath, destIrdSdkFilePath)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1400,
                UninstallationExecutionOrder = 1003
            });
        }

        private void AddTelemetryManifestOperations()
        {
            var srcMediaCpFilePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"Graphics\media_cp.man");
            // The target is a directory under the Program Files folder chosen for the current OS.
            var destMediaCpFilePath = Path.Combine(OperationVariables.ProgramFilesDirectoryForCurrentOs, @"Intel\Media Resource\media_cp.man");

            AddInstallationOperation(new CopyFileOverwriteOperation(srcMediaCpFilePath, destMediaCpFilePath)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });

            // The path variables are reused for the two DXVA DLLs. All three copies share the same
            // install and uninstall order.
            srcMediaCpFilePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"Graphics\igd11dxva32.dll");
            destMediaCpFilePath = Path.Combine(OperationVariables.ProgramFilesDirectoryForCurrentOs, @"Intel\Media Resource\igd11dxva32.dll");

            AddInstallationOperation(new CopyFileOverwriteOperation(srcMediaCpFilePath, destMediaCpFilePath)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });

            srcMediaCpFilePath = Path.Combine(OperationVariables.InstallerDirectoryPath, @"Graphics\igd11dxva64.dll");
            destMediaCpFilePath = Path.Combine(OperationVariables.ProgramFilesDirectoryForCurrentOs, @"Intel\Media Resource\igd11dxva64.dll");

            AddInstallationOperation(new CopyFileOverwriteOperation(srcMediaCpFilePath, destMediaCpFilePath)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });
        }

        private void AddVulkanRtOperations()
        {
            // Points into the already installed driver directory, so it targets the uninstaller
            // left by an earlier installation.
            var installedVulkanRuntimeUninstallerFilePath = Path.Combine(OperationVariables.InstalledDriverDirectoryPath, @"uninstall\UninstallVulkanRT.exe");

            // Runs the installed Vulkan runtime uninstaller silently with /S, before the driver
            // packages change, as the uninstallation does.
            var vulkanRtUninstallOperation = new RunProcessOperation(installedVulkanRuntimeUninstallerFilePath)
            {
                CommandLineArguments = "/S",
                WaitOnProcessClose = true,
                IgnoreErrors = true,
                ExecutionOrder = -10,
                UninstallationExecutionOrder = -10,
                RelatedGroup = _groupNotUwd
            };

            AddInstallationOperation(vulkanRtUninstallOperation);
        }

        /// <summary>
        /// The only writer to _operations, and it is called from several threads during Setup.
        /// </summary>
        private void AddInstallationOperation(DriverOperation operation)
        {
            _operations.Add(operation);
        }
    }
}
