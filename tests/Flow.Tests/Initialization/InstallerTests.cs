using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Flow.Initialization;
using Flow.Lib;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Initialization
{
    public class InstallerTests
    {
        private static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// Installs and commits Flow.Initialization as InstallUtil does, then reads the
        /// application data folder's access rules. Mono's AssemblyInstaller runs no installer of
        /// the assembly (its Install and Commit do nothing) and Mono has no access control lists
        /// (GetAccessControl throws PlatformNotSupportedException); there the test says so.
        /// </summary>
        [Fact]
        public void CommitGivesUsersModifyOnTheAppDataFolder()
        {
            TestFolders.Use();
            string assembly = typeof(FlowInstallInititialization).Assembly.Location;
            // The test project does not reference System.Configuration.Install; its
            // AssemblyInstaller is reached through the installer's base class.
            Type assemblyInstaller = typeof(FlowInstallInititialization).BaseType.Assembly.GetType("System.Configuration.Install.AssemblyInstaller");
            dynamic installer = Activator.CreateInstance(assemblyInstaller, assembly, new string[0]);
            installer.UseNewContext = false;
            IDictionary state = new Hashtable();

            installer.Install(state);
            installer.Commit(state);

            string appData = FlowContext.FlowAppDataDirPath;
            if (IsMono)
            {
                Assert.Throws<PlatformNotSupportedException>(() => Directory.GetAccessControl(appData));
                return;
            }
            var rules = Directory.GetAccessControl(appData).GetAccessRules(true, false, typeof(NTAccount)).Cast<FileSystemAccessRule>();
            Assert.Contains(rules, r => r.IdentityReference.Value == @"BUILTIN\Users"
                && r.AccessControlType == AccessControlType.Allow
                && (r.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify
                && r.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit));
        }
    }
}
