/*
 * Defines the media group. It requires the OS to match Constants.WindowsVista through
 * IsSpecificSystem, unlike the at-least check Iccs uses. Media\Media.cab must exist under the
 * installer directory, and an HdAudio driver must be installed.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Media : OperationsGroup
    {
        protected override IList<Condition> GroupConditions
        {
            get
            {
                // The path comes from shared OperationVariables and is read when Conditions is
                // first accessed; if it is null, InvalidOperationException is thrown.
                var installerDirectoryPath = OperationDefinitions.OperationVariables.InstallerDirectoryPath
                    ?? throw new InvalidOperationException("Installer directory path is NULL.");

                var cabFile = Path.Combine(installerDirectoryPath, @"Media\Media.cab");
                return new List<Condition>
                {
                    OperatingSystemVersionCondition.IsSpecificSystem(Constants.WindowsVista),
                    FileExistenceCondition.FileExists(cabFile),
                    DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.HdAudio)
                };
            }
        }
    }
}
