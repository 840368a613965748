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
    /// <summary>
    /// The installer's test points the application data folder elsewhere for its run, so it runs
    /// when no other test does.
    /// </summary>
    [CollectionDefinition("Installer", DisableParallelization = true)]
    public class InstallerCollection
    {
    }

    [Collection("Installer")]
    public class InstallerTests
    {
        private static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// Installs and commits the installer class as InstallUtil does, on a machine without the
        /// application data folder, then reads that folder's access rules. Commit makes the folder
        /// before it reaches the access rules, which Mono does not have (GetAccessControl throws
        /// PlatformNotSupportedException); there the test stops at them.
        /// </summary>
        [Fact]
        public void CommitGivesUsersModifyOnTheAppDataFolder()
        {
            TestFolders.Use();
            string appDataRoot = FlowContext.AppDataRoot;
            FlowContext.AppDataRoot = TestFolders.NewFolder();
            try
            {
                string appData = Path.Combine(FlowContext.AppDataRoot, "Flow");
                FlowInstallInititialization installer = new FlowInstallInititialization();
                IDictionary state = new Hashtable();

                installer.Install(state);
                if (IsMono)
                {
                    Assert.Throws<PlatformNotSupportedException>(() => installer.Commit(state));
                    Assert.True(Directory.Exists(appData));
                    return;
                }
                installer.Commit(state);

                var rules = Directory.GetAccessControl(appData).GetAccessRules(true, false, typeof(NTAccount)).Cast<FileSystemAccessRule>();
                Assert.Contains(rules, r => r.IdentityReference.Value == @"BUILTIN\Users"
                    && r.AccessControlType == AccessControlType.Allow
                    && (r.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify
                    && r.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit));
            }
            finally
            {
                FlowContext.AppDataRoot = appDataRoot;
            }
        }
    }
}
