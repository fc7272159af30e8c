/*
 * Turns an ExtrasComponent into a display-ready Component when its installer file name matches one
 * of three known names, and returns null otherwise. The static table maps each file name to a
 * factory. The factory copies the source through the Component constructor and adds a localized
 * name, group name, link, sort sequence and pre-selected state. GetComponent takes the file name
 * from InstallerPath, looks it up and invokes the matching factory.
 */
using System;
using System.Collections.Generic;
using Installer.Core;
using Installer.Core.Models.Components;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models.StageHelpers;
using Path = System.IO.Path;

namespace Installer.Utilities;

public static class ComponentFactory
{
    /// <summary>
    /// Keys use the dictionary's default case-sensitive comparison, so a file name that differs
    /// only in case is not recognized. The driver assistant entry shares the command center group
    /// name. Sequence values 2, 3 and 4 order the command center, the driver assistant and the
    /// improvement program.
    /// </summary>
    private static readonly IDictionary<string, Func<ExtrasComponent, Component?>> PreDefinedComponentDefinitions = new Dictionary<string, Func<ExtrasComponent, Component?>>
    {
        { Constants.IntelDriverAndSupportAssistantFileName, comp =>new Component(comp)
                                                            {
                                                                Name           = Lang.InventedName_DriverSupportAssistantLabel,
                                                                GroupName      = Lang.InventedName_GraphicsCommandCenterNextLabel,
                                                                Link           = Lang.Link_IntelDriverSupportAssistant,
                                                                Sequence       = 3,
                                                                IsSelected     = true
                                                            } },
        { Constants.DataCollectionAndAnalyticsFileName, comp =>new Component(comp)
                                                        {
                                                            Name       = Lang.InventedName_IntelComputingImprovementProgram,
                                                            GroupName  = Lang.InventedName_IntelComputingImprovementProgram,
                                                            Link       = Lang.Link_IntelComputingImprovementProgram,
                                                            Sequence   = 4,
                                                            IsSelected = true
                                                        } },
        { Constants.IgccNextFileName, comp =>new Component(comp)
                                      {
                                          Name       = Lang.InventedName_GraphicsCommandCenterNextLabel,
                                          GroupName  = Lang.InventedName_GraphicsCommandCenterNextLabel,
                                          Link       = Lang.Link_IntelGraphicsCommandCenter,
                                          Sequence   = 2,
                                          IsSelected = true
                                      } }
    };

    public static Component? GetComponent(ExtrasComponent extrasComponent)
    {
        try
        {
            // A null argument is thrown and caught below, so it is logged with "NULL" as the path
            // and the method returns null.
            if (extrasComponent is null) throw new ArgumentNullException(nameof(extrasComponent));

            var installablenFileName = GetInstallableComponentFileName(extrasComponent);

            if (IsPredefinedComponent(installablenFileName))
            {
                // For example, an InstallerPath ending in the command center file name yields a
                // Component with Sequence 2 and IsSelected true.
                return PreDefinedComponentDefinitions[installablenFileName](extrasComponent);
            }
        }
        catch (Exception e)
        {
            Logger.Exception(e, $"Something went wrong while creating component. Component path = \"{extrasComponent?.InstallerPath ?? "NULL"}\".");
        }

        return null;
    }

    /// <summary>
    /// Keeps only the last path segment, so the component's directory plays no part in the lookup.
    /// </summary>
    private static string GetInstallableComponentFileName(InstallableComponent installableComponent) => Path.GetFileName(installableComponent.InstallerPath);

    private static bool IsPredefinedComponent(string fileName) => PreDefinedComponentDefinitions.ContainsKey(fileName);
}
