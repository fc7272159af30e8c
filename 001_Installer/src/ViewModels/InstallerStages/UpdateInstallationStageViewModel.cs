/*
 * Backs the update-installation stage. Before display it yields three tasks in order: initialize
 * the extras components, compose a bulleted description of what will be installed, and decide
 * whether the custom-installation button is shown. The extras components live in a static shared
 * collection. The checkbox commands keep each group consistent, where a group's main component is
 * the one whose Name equals its GroupName. The description always holds a header and the graphics
 * driver line; further labels depend on the display INF files found and on the components present,
 * unless the NoExtras switch is set. StartCmd builds a progress-bar stage and shows it through the
 * main window singleton.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.Components.SpecificComponents;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Helpers;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.Models.StageHelpers;
using Installer.MVVM.Common;
using Installer.Utilities;
using Installer.Utilities.CommandLineArgsParser;
using Installer.ViewModels.InstallerStages.Interfaces;
using System.Windows.Input;
using System;
using Installer.Core.Utilities.Logging;

namespace Installer.ViewModels.InstallerStages
{
    /// <summary>
    /// Contains necessary commands and properties to handle update installation process in <see cref="Installer.Views.InstallerStages.UpdateInstallationStageView"/>.
    /// </summary>
    public class UpdateInstallationStageViewModel : BaseViewModel, IStageWithTasksBeforeDisplaying
    {

        /// <summary>
        /// Backing store for the three view properties below; each setter writes it and raises
        /// PropertyChanged.
        /// </summary>
        private readonly UpdateModel _updateInstallationStageModel;

        #region Commands

        /// <summary>
        /// Starts installation process.
        /// </summary>
        private static async Task StartAsync()
        {
            // The progress stage is constructed on the thread pool. The supported-device source is
            // passed as is, not awaited here, with Update as the operation type.
            var progressBarStage = await Task.Run(() => new ProgressBarViewModel(
                DeviceDataBundlesCollectionUtility.DisplayAndAudioDevicesSupportedByInstaller,
                DeviceOperationType.Update)).ConfigureAwait(false);

            await Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(progressBarStage).ConfigureAwait(true);

        }

        #endregion

        #region Constructor

        /// <summary>
        /// The component handlers are static because they work only on the static shared component
        /// collection.
        /// </summary>
        public UpdateInstallationStageViewModel()
        {
            _updateInstallationStageModel = new UpdateModel();

            StartCmd = new AsyncCommand(StartAsync);
            CloseAppCmd = new AsyncCommand<object>(obj => Utilities.SingletonBase<MainWindowViewModel>.Instance.CloseAppAsync(obj));
            OpenSetupComponentLinkInBrowserCmd = new RelayCommand<Component>(OpenSetupComponentInBrowserIfNeeded);
            SwitchCheckBoxStateCmd = new RelayCommand<Component>(SwitchCheckBoxState);
            SwitchCheckBoxStateFromTextBlockCmd = new RelayCommand<Component>(SwitchCheckBoxStateFromTextBlock);
            SwitchViewBetweenCustomAndNormalInstallationCmd = new RelayCommand(SwitchViewBetweenCustomAndNormalInstallation);
        }

        #endregion

        // This collection needs to be static since it is bound to checkboxes in `Installer.Views.InstallerStages.UpdateInstallationStageView`.
        #region Properties

        /// <summary>
        /// Gets all the available extra software and drivers.
        /// <para>Since this belongs to MVVM class that refers to view, it needs to be static, otherwise view does NOT know about it.</para>
        /// </summary>
        public static TrulyObservableCollection<Component> AvailableSetupComponents
            => ExtrasInstallationUtility.AvailableComponents;

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.Install;

        public bool IsCustomInstallationButtonVisible
        {
            get => _updateInstallationStageModel.IsCustomInstallationButtonVisible;
            set
            {
                _updateInstallationStageModel.IsCustomInstallationButtonVisible = value;
                OnPropertyChanged(nameof(IsCustomInstallationButtonVisible));
            }
        }

        public bool IsSetupComponentsListVisible
        {
            get => _updateInstallationStageModel.IsSetupComponentsListVisible;
            set
            {
                _updateInstallationStageModel.IsSetupComponentsListVisible = value;
                OnPropertyChanged(nameof(IsSetupComponentsListVisible));
            }
        }

        public string Description
        {
            // A null description reads as an empty string.
            get => _updateInstallationStageModel.Description ?? string.Empty;
            set
            {
                _updateInstallationStageModel.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        #endregion

        #region ICommands

        public ICommand OpenSetupComponentLinkInBrowserCmd { get; }
        public ICommand SwitchCheckBoxStateCmd { get; }
        public ICommand SwitchCheckBoxStateFromTextBlockCmd { get; }
        public ICommand SwitchViewBetweenCustomAndNormalInstallationCmd { get; }
        public ICommand StartCmd { get; }
        public ICommand CloseAppCmd { get; }

        #endregion ICommands

        #region IStageWithTasksBeforeDisplaying implementation

        public IEnumerable<Func<Task>> BeforeDisplayingTasksAsync
        {
            get
            {
                // The tasks are yielded in this order. The extras initializer comes first because
                // both later tasks read AvailableSetupComponents, which exposes the components
                // held by that utility.
                yield return Utilities.SingletonBase<ExtrasInstallationUtility>.Instance.InitializeExtrasComponentsAsync;
                yield return InitializeUpdateDescriptionAsync;
                yield return InitializeCustomButtonAsync;
            }
        }

        #endregion IStageWithTasksBeforeDisplaying implementation

        #region UpdateInstallationStageView OpenSetupComponentLinkInBrowserCmd binding

        /// <summary>
        /// Opens setup component link in browser if needed.
        /// </summary>
        /// <param name="comp">Setup component to be checked.</param>
        private static void OpenSetupComponentInBrowserIfNeeded(Component comp)
        {
            // A null component gives an empty link and ends at the null return below. A component
            // with a link only opens it and leaves its selection untouched.
            var link = comp?.Link ?? string.Empty;

            if (!string.IsNullOrEmpty(link))
            {
                GeneralHelpers.OpenLinkInBrowser(link);
                return;
            }

            if (comp is null)
            {
                return;
            }

            // Without a link, the click acts like a checkbox click. The flag is flipped first,
            // then SwitchCheckBoxState reads the new value; for example, an unselected component
            // becomes selected and SelectComponentsOfGroup runs.
            comp.IsSelected = !comp.IsSelected;
            SwitchCheckBoxState(comp);
        }

        #endregion

        #region UpdateInstallationStageView click on checkbox handling

        /// <summary>
        /// IsSelected is read as the state before the click. A selected component is therefore
        /// deselected with its group rules, and an unselected one is selected.
        /// </summary>
        private static void SwitchCheckBoxStateFromTextBlock(Component currentComponent)
        {
            if (currentComponent is null)
            {
                return;
            }

            if (currentComponent.IsSelected)
            {
                DeSelectComponentsOfGroup(currentComponent);
            }
            else
            {
                SelectComponentsOfGroup(currentComponent);
            }
        }

        /// <summary>
        /// IsSelected is read as the new state. True applies group selection, false applies group
        /// deselection.
        /// </summary>
        private static void SwitchCheckBoxState(Component currentComponent)
        {
            if (currentComponent is null)
            {
                return;
            }

            if (currentComponent.IsSelected)
            {
                SelectComponentsOfGroup(currentComponent);
            }
            else
            {
                DeSelectComponentsOfGroup(currentComponent);
            }
        }

        private static void SelectComponentsOfGroup(Component component)
        {
            var currentGroupName = component.GroupName;
            var mainComponentOfGroup = GetMainComponentOfGroup(component);
            // The list holds every other member of the group and excludes the main component,
            // whose Name equals its GroupName. For example, in group G with components G, A and B,
            // selecting G also selects A and B, while selecting A selects only A.
            var componentsOfGroup =
                (from com in AvailableSetupComponents
                 where com.GroupName.Equals(currentGroupName)
                       && com.GroupName != com.Name
                 select com).ToList();

            // If user checks the group's main component,
            // check all the other components of the group as well
            if (mainComponentOfGroup == component)
            {
                componentsOfGroup.ForEach(com => com.IsSelected = true);
            }

            component.IsSelected = true;
        }

        private static void DeSelectComponentsOfGroup(Component component)
        {
            // Clearing a non-main member also clears the main component, so the main never stays
            // checked while a member is unchecked. For example, unchecking A in group G clears A
            // and G but leaves B, while unchecking G clears only G. A group without a main
            // component clears just the component itself.
            var mainComponentOfGroup = GetMainComponentOfGroup(component);

            // If user unchecks other component of the group
            // than the one it is displayed in ComboBox, uncheck group's main component
            if (mainComponentOfGroup != component)
            {
                if (mainComponentOfGroup != null)
                {
                    mainComponentOfGroup.IsSelected = false;
                }
            }

            component.IsSelected = false;
        }

        /// <summary>
        /// Returns the first component of the same group whose Name equals its GroupName, or null
        /// when none matches.
        /// </summary>
        private static Component GetMainComponentOfGroup(Component component)
            => (from com in AvailableSetupComponents
                where com.GroupName.Equals(component.GroupName)
                      && com.GroupName.Equals(com.Name)
                select com).FirstOrDefault();


        #endregion UpdateInstallationStageView click on checkbox handling
        /// <summary>
        /// Lazily yields the matching installer INF of each device when it is a DisplayInfFile.
        /// Null and other INF types fail the pattern and are skipped.
        /// </summary>
        private static IEnumerable<DisplayInfFile> GetMatchingDisplayInfFiles(IEnumerable<DeviceDataBundle> deviceToInstall)
        {
            foreach (var device in deviceToInstall)
            {
                if (device.MatchingInstallerInf is DisplayInfFile displayInf)
                {
                    yield return displayInf;
                }
            }
        }
        private static StringBuilder AppendIgccClassicLabelIfThereIsNotLegacyDriver(
    StringBuilder strBuilder,
    IEnumerable<DisplayInfFile> displayInfFilesToInstall)
        {
            // The lifted comparison counts only non-null INFs that are not legacy. For a null inf,
            // the ?. call yields null, !null stays null, and null == true is false. An empty
            // sequence gives false, so no label is added.
            var isIgccClassicNeeded = displayInfFilesToInstall.Any(inf => !inf?.IsLegacyInfFile() == true);

            if (isIgccClassicNeeded)
            {
                strBuilder.AppendLine("- " + Lang.InventedName_GraphicsCommandCenterClassicLabel);
            }

            return strBuilder;
        }

        private static StringBuilder AppendIgccNextLabelIfNeeded(StringBuilder strBuilder)
        {
            // The label is appended only when a component named exactly like it exists and the
            // NoExtras switch is absent.
            var isIgccNewNeeded = AvailableSetupComponents.Any(component =>
                component.Name.Equals(Lang.InventedName_GraphicsCommandCenterNextLabel));

            var isNoExtrasCommandLineSwitchPresent = Utilities.SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.NoExtras;

            if (isIgccNewNeeded && !isNoExtrasCommandLineSwitchPresent)
            {
                strBuilder.AppendLine("- " + Lang.InventedName_GraphicsCommandCenterNextLabel);
            }

            return strBuilder;
        }

        private static StringBuilder AppendIdsaLabelIfNeeded(StringBuilder strBuilder)
        {
            // Same rule as the previous label, keyed on this label's component name.
            var isIdsaNeeded = AvailableSetupComponents.Any(component =>
                component.Name.Equals(Lang.InventedName_DriverSupportAssistantLabel));

            var isNoExtrasCommandLineSwitchPresent = Utilities.SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.NoExtras;

            if (isIdsaNeeded && !isNoExtrasCommandLineSwitchPresent)
            {
                strBuilder.AppendLine("- " + Lang.InventedName_DriverSupportAssistantLabel);
            }

            return strBuilder;
        }

        private static StringBuilder AppendIdcaLabelIfNeeded(StringBuilder strBuilder)
        {
            // Same rule again, keyed on this label's component name.
            var isIdcaNeeded = AvailableSetupComponents.Any(component =>
                component.Name.Equals(Lang.InventedName_IntelComputingImprovementProgram));

            var isNoExtrasCommandLineSwitchPresent = Utilities.SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.NoExtras;

            if (isIdcaNeeded && !isNoExtrasCommandLineSwitchPresent)
            {
                strBuilder.AppendLine("- " + Lang.InventedName_IntelComputingImprovementProgram);
            }

            return strBuilder;
        }

        private static string GetDescriptionForGraphicsDrivers(IEnumerable<DisplayInfFile> displayInfFiles)
        {
            // Each AppendLine ends with Environment.NewLine. For example, one non-legacy display
            // INF, a matching component for each extra and no NoExtras switch give six lines: the
            // header, the driver line and four labels.
            var strBuilder = new StringBuilder();

            strBuilder.AppendLine(Lang.SetupInfoView_EnumerationHeader);
            strBuilder.AppendLine("- " + Lang.InventedName_IntelGraphicsDriverLabel);

            // The optional lines always appear in this fixed order, after the two unconditional
            // lines.
            AppendIgccClassicLabelIfThereIsNotLegacyDriver(strBuilder, displayInfFiles);
            AppendIgccNextLabelIfNeeded(strBuilder);
            AppendIdsaLabelIfNeeded(strBuilder);
            AppendIdcaLabelIfNeeded(strBuilder);

            return strBuilder.ToString();
        }

        private static async Task<string> GetSetupInfoDescriptionAsync()
        {
            // The supported-device collection is awaited and then filtered to display INFs. The
            // filtered sequence is enumerated only by the Any call in the classic-label check,
            // which stops at the first match.
            return GetDescriptionForGraphicsDrivers(GetMatchingDisplayInfFiles(await DeviceDataBundlesCollectionUtility.DisplayAndAudioDevicesSupportedByInstaller));
        }

        #region UpdateInstallationStageView default tasks

        /// <summary>
        /// Initializes update description by creating and appending describing lines to stage's model.
        /// </summary>
        private async Task InitializeUpdateDescriptionAsync()
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context before the bound
                // Description property is set.
                Description = await GetSetupInfoDescriptionAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed. Description keeps its previous value, or reads
                // empty if it was never set, and the task completes instead of faulting.
                Logger.Exception(e, "Something went wrong while initializing update description.");
            }
        }

        /// <summary>
        /// Initializes visibility of custom installation button after <see cref="Installer.Utilities.ExtrasInstallationUtility"/> loads components.<br/>
        /// Needs to run after those components are initialized.
        /// </summary>
        private async Task InitializeCustomButtonAsync()
        {
            // The scan runs on the thread pool. It is true only if some component is an
            // ExecutableComponent or MsiPackageComponent while NoExtras is off. An empty
            // collection or the NoExtras switch gives false, which hides the button.
            var isSomeSetupComponentNeedingCustomInstallationLoaded = await Task.Run(() =>
                                AvailableSetupComponents.Any(component =>
                                (component.Is<ExecutableComponent>() || component.Is<MsiPackageComponent>() )
                                && !Utilities.SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.NoExtras)).ConfigureAwait(true);

            // Set after resuming on the captured context, through the setter that raises
            // PropertyChanged.
            IsCustomInstallationButtonVisible = isSomeSetupComponentNeedingCustomInstallationLoaded;
        }

        /// <summary>
        /// Each call flips between the normal view and the component list through the notifying
        /// setter.
        /// </summary>
        private void SwitchViewBetweenCustomAndNormalInstallation()
            => IsSetupComponentsListVisible = !IsSetupComponentsListVisible;

        #endregion UpdateInstallationStageView default tasks
    }
}
