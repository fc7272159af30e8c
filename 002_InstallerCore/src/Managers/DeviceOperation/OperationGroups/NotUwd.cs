/*
 * Defines a group whose only condition is that Graphics\igdlh64.inf exists under the installer
 * directory. Like the other path-based groups, it reads OperationVariables.InstallerDirectoryPath
 * on first access and throws InvalidOperationException if that path is null.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class NotUwd : OperationsGroup
    {
        protected override IList<Condition> GroupConditions
        {
            get
            {
                var installerDirectoryPath = OperationDefinitions.OperationVariables.InstallerDirectoryPath
                    ?? throw new InvalidOperationException("Installer directory path is NULL.");

                var inf = Path.Combine(installerDirectoryPath, @"Graphics\igdlh64.inf");
                return new List<Condition>
                {
                    FileExistenceCondition.FileExists(inf),
                };
            }
        }
    }
}
