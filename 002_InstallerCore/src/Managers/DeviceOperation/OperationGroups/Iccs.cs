/*
 * Defines a group that requires ICCS\SetupICCS.exe under the installer directory and an OS version
 * of at least Constants.WindowsVista. It derives from Gfx, but its override replaces all of the
 * argument and driver conditions from Gfx.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Iccs : Gfx
    {
        protected override IList<Condition> GroupConditions
        {
            get
            {
                // Resolved when Conditions is first read, and throws at that point if the
                // directory path is still null.
                var installerDirectoryPath = OperationDefinitions.OperationVariables.InstallerDirectoryPath
                    ?? throw new InvalidOperationException("Installer directory path is NULL.");

                var iccsSetupFilePath = Path.Combine(installerDirectoryPath, @"ICCS\SetupICCS.exe");

                return new List<Condition>
                {
                    FileExistenceCondition.FileExists(iccsSetupFilePath),
                    OperatingSystemVersionCondition.SystemVersionAtLeast(Constants.WindowsVista)
                };
            }
        }
    }
}
