/*
 * Defines a group whose only condition is that mup.xml exists in the installer directory. The path
 * is built when Conditions is first read, so OperationVariables.InstallerDirectoryPath must be set
 * by then; a null path throws InvalidOperationException.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class CreateMupRegKey : OperationsGroup
    {
        protected override IList<Condition> GroupConditions
        {
            get
            {
                var installerDirectoryPath = OperationDefinitions.OperationVariables.InstallerDirectoryPath
                    ?? throw new InvalidOperationException("Installer directory path is NULL.");

                var mupXmlConfigFilePath = Path.Combine(installerDirectoryPath, "mup.xml");
                return new List<Condition>
                {
                    FileExistenceCondition.FileExists(mupXmlConfigFilePath)
                };
            }
        }
    }
}
