/*
 * Builds the list of optional extra components offered for selection, and later installs the ones
 * that are ticked. InitializeExtrasComponentsAsync turns embedded component resources into
 * Component objects through ComponentFactory. It adds a locked, preselected blank entry for the
 * graphics driver, orders and groups the list, and refills the static AvailableComponents
 * collection. InstallExtraComponentsAsync reads that same collection, keeps the selected extras
 * and runs each one's installation on the thread pool, folding the outcomes into one operation
 * result. Initialization has to run first, because installation sees only what AvailableComponents
 * holds at that moment.
 */
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Components;
using Installer.Core.Models.Components.SpecificComponents;
using Installer.Core.Models.Enums;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.ComponentsResourcesManagement;
using Installer.Core.Utilities.Logging;
using Installer.Models.StageHelpers;
using Component = Installer.Models.StageHelpers.Component;
using Installer.Utilities.CommandLineArgsParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities
{
    /// <summary>
    /// Reached through the inherited Instance property. The component list is static, so every
    /// instance reads and writes the same collection.
    /// </summary>
    public class ExtrasInstallationUtility : SingletonBase<ExtrasInstallationUtility>
    {
        /// <summary>
        /// All the installation extra components which can be selected.
        /// </summary>
        public static TrulyObservableCollection<Component> AvailableComponents { get; } = new TrulyObservableCollection<Component>(new List<Component>());

        /// <summary>
        /// Raised with the name AvailableComponents when an item subscribed through
        /// Items_CollectionChanged reports a property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// AvailableComponents is cleared and filled again, so each display of the update stage
        /// lists the components once. Factory results that are null are dropped. Any exception is
        /// logged and swallowed, leaving whatever was added before it.
        /// </summary>
        public async Task InitializeExtrasComponentsAsync()
        {
            try
            {
                // ConfigureAwait(false) lets the rest of this method, including the collection
                // updates, resume on a thread-pool thread rather than on the caller's context.
                var extrasComponents = await ExtraComponentsResourcesManager.Instance.GetEmbeddedComponentsAsync().ConfigureAwait(false);
                List<Component> components = extrasComponents
                    .Select(ComponentFactory.GetComponent)
                    .Where(e => e != null)
                    .ToList();

                var graphicsDriverComponent = await GetGraphicsDriverBlankComponentAsync().ConfigureAwait(false);
                // The blank graphics driver entry is added before ordering. Its Sequence of 0 and
                // its matching Name and GroupName put it at the head of its group.
                components.Add(graphicsDriverComponent);
                components = GroupAndOrderComponentsByGroupName(components).ToList();

                AvailableComponents.Clear();
                foreach (Component component in components)
                {
                    AvailableComponents.Add(component);
                }

                // The handler is attached after the refill, so the Add calls above do not reach
                // Items_CollectionChanged; only later changes to the collection do.
                AvailableComponents.CollectionChanged += Items_CollectionChanged;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// Installs selected extras in order. Any exception returns FatalFailure at once and skips the
        /// rest. If any install returns false, the result is FailureButContinue; otherwise success. With
        /// nothing selected it returns success and sends no status notification.
        /// </summary>
        public async Task<IOperationResult> InstallExtraComponentsAsync()
        {
            // The selection is copied into a new list once, so changes to AvailableComponents
            // during installation do not change which extras run or how many.
            var selectedExtras = CollectExtrasToInstallAndLogCount(AvailableComponents);
            int extraComponentsAmount = selectedExtras.Count;
            if (extraComponentsAmount > 0)
            {
                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.InstallingExtras);
            }

            int failedExtrasInstallationAmount = 0;
            for (int i = 0; i < extraComponentsAmount; i++)
            {
                // Indexing by i up to the count taken above keeps the order that
                // CollectExtrasToInstallAndLogCount produced.
                var extraComponent = selectedExtras.ElementAtOrDefault(i);
                try
                {
                    // A null entry goes down the exception path, so it ends the loop with FatalFailure.
                    if (extraComponent == null)
                    {
                        throw new InvalidOperationException();
                    }

                    if (!await InstallComponentAsync(extraComponent).ConfigureAwait(false))
                    {
                        // A false result is only counted, and the loop goes on. Example: if the
                        // second of three extras returns false, all three run and the result is
                        // FailureButContinue.
                        failedExtrasInstallationAmount++;
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(e, $"Something went wrong while installing addition. Name = \"{extraComponent?.Name ?? "NULL"}\".");
                    return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
                }
            }

            return failedExtrasInstallationAmount > 0 ?
                ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue) :
                ResultHelpers.GeneralSuccessfulResult;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Logs the start to both logs, runs the component's synchronous RunInstallation through
        /// Task.Run, logs success or failure to both logs, and returns RunInstallation's boolean
        /// unchanged.
        /// </summary>
        private static async Task<bool> InstallComponentAsync(Component component)
        {
            Logger.Message($"Installing the component: \"{component.Name ?? "NULL"}\".");
            Logger.LogInstallationDetail(Lang.ExtrasComponents_InstallingComponentMessage, component.Name);

            // An exception thrown by RunInstallation surfaces at this await and reaches the catch
            // in InstallExtraComponentsAsync, which ends the whole run with FatalFailure.
            bool isInstallationSuccessful = await Task.Run(component.RunInstallation).ConfigureAwait(false);

            if (isInstallationSuccessful)
            {
                Logger.Message($"Installation of the component \"{component.Name}\" successfully completed.");
                Logger.LogInstallationDetail(Lang.ExtrasComponents_InstallationSuccessMessage, component.Name);
            }
            else
            {
                Logger.Error($"Installation of the component \"{component.Name}\" failed.");
                Logger.LogInstallationDetail(Lang.ExtrasComponents_InstallationFailedMessage, component.Name);
            }

            return isInstallationSuccessful;
        }

        /// <summary>
        /// Returns an empty list when the NoExtras switch is set or components is null. Otherwise
        /// only selected components of ExtrasComponent kind are kept, without the graphics
        /// driver's own blank entry, which has nothing to install.
        /// </summary>
        private static ICollection<Component> CollectExtrasToInstallAndLogCount(ICollection<Component> components)
        {
            // If ParsedSwitches is null, the null-conditional chain yields null and the switch
            // counts as off.
            if (SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.NoExtras ?? false)
            {
                Logger.Message("Skipping the installation of additional components.");
                Logger.LogInstallationDetail(Lang.ExtrasComponents_SkippingExtrasInstallation);
                return new List<Component>();
            }

            Logger.LogInstallationDetail(Lang.ExtrasComponents_SearchingForExtrasMessage);
            List<Component> extrasComponents =
                components?
                .Where(component => component.Is<ExtrasComponent>() && !component.Is<BlankComponent>() && component.IsSelected)
                .ToList() ??
                new List<Component>();

            // The count is logged only when at least one extra is found. Otherwise the localized
            // "none found" text goes to both the general log and the installation details.
            if (extrasComponents.Any())
            {
                Logger.LogInstallationDetail(Lang.ExtrasComponents_FoundExtrasComponentsMessage, extrasComponents.Count);
            }
            else
            {
                Logger.Message(Lang.ExtrasComponents_NoExtrasComponentsFoundMessage);
                Logger.LogInstallationDetail(Lang.ExtrasComponents_NoExtrasComponentsFoundMessage);
            }

            return extrasComponents;
        }

        /// <summary>
        /// Sorts by Sequence, then groups by GroupName. GroupBy keeps the groups in the order of
        /// their first member and keeps the member order inside each group. The stable
        /// OrderByDescending on a bool then moves the entry whose Name equals its GroupName to the
        /// front of its group. Example: A(seq 2, group G), G(seq 5, group G), B(seq 1, group H)
        /// gives B, G, A.
        /// </summary>
        private static ICollection<Component> GroupAndOrderComponentsByGroupName(ICollection<Component> components)
        {
            return components
                .OrderBy(e => e.Sequence)
                .GroupBy(i => i.GroupName)
                .SelectMany(group => group
                    .OrderByDescending(x => x.Name.Equals(x.GroupName, StringComparison.Ordinal)))
                .ToList();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems carries additions and OldItems carries removals. A Reset carries neither,
            // so the empty fallback makes the loop do nothing.
            IList itemsList = e.NewItems ?? e.OldItems ?? new List<INotifyPropertyChanged>();
            foreach (object item in itemsList)
            {
                if (item is INotifyPropertyChanged notifyItem)
                {
                    notifyItem.PropertyChanged += Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on a subscribed item is reported as a change to AvailableComponents
        /// as a whole; the item's own property name is not passed on.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AvailableComponents));
        }

        /// <summary>
        /// Builds the locked, preselected placeholder for the graphics driver, using the same label
        /// as its name and group. Its versions come from the first supported display device bundle.
        /// With no bundle, or after an exception, the entry comes back without versions.
        /// </summary>
        private async Task<Component> GetGraphicsDriverBlankComponentAsync()
        {
            Component componentBase = new Component(new BlankComponent())
            {
                GroupName = Lang.InventedName_IntelGraphicsDriverLabel,
                Name = Lang.InventedName_IntelGraphicsDriverLabel,
                Sequence = 0,
                IsCheckboxBlocked = true,
                IsSelected = true
            };

            try
            {
                var displayAndOtherDevicesSupportedByInstaller = await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller;
                var deviceDataBundle = displayAndOtherDevicesSupportedByInstaller.FirstOrDefault();
                if (deviceDataBundle == null)
                {
                    return componentBase;
                }

                string installingDriverVersion = GetInstallingDriverVersion(deviceDataBundle);
                string installedDriverVersion = GetInstalledDriverVersion(deviceDataBundle);

                // Each version is set only when the bundle supplies one; otherwise the Component
                // keeps its own value.
                if (installingDriverVersion != null) componentBase.Version = installingDriverVersion;
                if (installedDriverVersion != null) componentBase.ExistingVersion = installedDriverVersion;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while adding graphics driver blank component.");
            }

            return componentBase;
        }

        /// <summary>
        /// Version of the installer's matching INF, or null when the INF or its version is missing.
        /// </summary>
        private string GetInstallingDriverVersion(DeviceDataBundle deviceDataBundle)
        {
            return deviceDataBundle.MatchingInstallerInf?.Version?.ToString();
        }

        /// <summary>
        /// Version of the INF the device currently uses, or null under the same conditions.
        /// </summary>
        private string GetInstalledDriverVersion(DeviceDataBundle deviceDataBundle)
        {
            return deviceDataBundle.InfUsedByDevice?.Version?.ToString();
        }
    }
}
