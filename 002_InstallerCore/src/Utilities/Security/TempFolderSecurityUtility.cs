using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities.Security
{
    /// <summary>
    /// Secures the installer's temporary folder, where the driver packages and extras are unpacked
    /// before they are installed with administrator rights: while it is secured, only
    /// administrators and the system may use the folder and what it holds, so no process without
    /// administrator rights can change a package between its checks and its installation.
    /// </summary>
    public sealed class TempFolderSecurityUtility : SingletonBase<TempFolderSecurityUtility>
    {
        private readonly DirectoryInfo _tempFolder =
            new DirectoryInfo(Path.Combine(Path.GetTempPath(), Constants.TempFolderSubDirectory));

        /// <summary>
        /// Secures the folder from the moment the singleton is made, creating it if needed.
        /// </summary>
        public TempFolderSecurityUtility()
        {
            try
            {
                // The temporary folder manager deletes the folder when it is made, so it is made
                // first.
                _ = SingletonBase<TempFolderManagementUtility>.Instance;
                _tempFolder.Create();

                var security = new DirectorySecurity();
                // Only the rules below apply, none inherited from the user's temporary folder; the
                // folder's content inherits them.
                security.SetAccessRuleProtection(true, false);
                foreach (var sid in GetSecuringSids())
                {
                    security.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                }

                _tempFolder.SetAccessControl(security);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while securing the temporary folder.");
            }
        }

        /// <summary>
        /// Gives the folder back the access rules of the user's temporary folder.
        /// </summary>
        public void StopFolderSecuring()
        {
            try
            {
                _tempFolder.Refresh();
                if (!_tempFolder.Exists)
                {
                    return;
                }

                var security = _tempFolder.GetAccessControl();
                security.SetAccessRuleProtection(false, false);
                foreach (var sid in GetSecuringSids())
                {
                    security.PurgeAccessRules(sid);
                }

                _tempFolder.SetAccessControl(security);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while stopping securing the temporary folder.");
            }
        }

        private static SecurityIdentifier[] GetSecuringSids() => new[]
        {
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null)
        };
    }
}
