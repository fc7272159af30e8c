/*
 * Defines a group that applies only when the "notc" argument is absent and Update
 * Manager\IntelUpdateManager.msi exists in the installer directory.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class IntelUpdateManager : OperationsGroup
    {
        protected override IList<Condition> GroupConditions
        {
            get
            {
                // Read when Conditions is first accessed; a null installer directory throws
                // InvalidOperationException instead of producing a relative path.
                var installerDirectoryPath = OperationVariables.InstallerDirectoryPath
                    ?? throw new InvalidOperationException("Installer directory path is NULL.");

                var intelUpdateManagerMsi = Path.Combine(installerDirectoryPath, @"Update Manager\IntelUpdateManager.msi");

                return new List<Condition>
                {
                    AppArgumentCondition.ArgumentDoesNotExist("notc"),
                    FileExistenceCondition.FileExists(intelUpdateManagerMsi),
                };
            }
        }
    }
}
