/*
 * Installer picked up by the .NET install tooling through RunInstaller, which prepares the Flow
 * app data folder and runs a bundled setup program. InitializeComponent, called from the
 * constructor, wires the AfterInstall handler. That handler starts an executable beside this
 * assembly with a quiet argument, and when that process exits a sibling executable in the same
 * folder is deleted if it exists. On commit, the built-in Users group gets Modify rights on the
 * FlowContext app data directory.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Flow.Lib;
using System.Security.AccessControl;
using System.Reflection;
using System.Security.Principal;

namespace Flow.Initialization
{
    [RunInstaller(true)]
    public class FlowInstallInititialization : Installer
    {
        private IContainer components = null;

        public FlowInstallInititialization()
        {
            InitializeComponent();
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            string dirPath = FlowContext.FlowAppDataDirPath;

            // The ACL is read, extended in memory and only takes effect once SetAccessControl
            // writes it back, so existing entries are kept.
            DirectorySecurity dirSecurity = System.IO.Directory.GetAccessControl(dirPath);
            FileSystemAccessRule rule =
                new FileSystemAccessRule
                    (
                        new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                        FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow
                    );

            dirSecurity.AddAccessRule(rule);

            System.IO.Directory.SetAccessControl(dirPath, dirSecurity);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        private void Installer1_AfterInstall(object sender, InstallEventArgs e)
        {
            string exeloc = Assembly.GetExecutingAssembly().Location;
            string exename = "AccessDatabaseEngine_x64.exe";
            // Cuts the file name off the assembly path, e.g. C:\App\Setup.dll becomes C:\App, so
            // the executable is looked for beside this assembly.
            int number = exeloc.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            exeloc = exeloc.Substring(0, number);
            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            try
            {
                prc.StartInfo.FileName = exeloc + System.IO.Path.DirectorySeparatorChar + exename;
                prc.StartInfo.Arguments = "/quiet";
                prc.Start();
                // Exited is only raised when EnableRaisingEvents is true.
                prc.EnableRaisingEvents = true;
                prc.Exited += new EventHandler(prc_Exited);
            }
            catch(Exception)
            {

            }
        }
        void prc_Exited(object sender, EventArgs e)
        {
            string exeloc = Assembly.GetExecutingAssembly().Location;
            string exename = "AccessDatabaseEngine.exe";
            int number = exeloc.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            string loc = exeloc.Substring(0, number) + System.IO.Path.DirectorySeparatorChar + exename;
            // The existence check skips deletion when the file is absent, and delete errors are
            // caught so they do not escape the event.
            if (System.IO.File.Exists(loc))
            {
                try
                {
                    System.IO.File.Delete(loc);
                }
                catch (Exception)
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AfterInstall += new InstallEventHandler(this.Installer1_AfterInstall);
        }
    }
}
