using System;
using System.IO;
using Flow.Lib;

namespace Flow.Tests.Lib
{
    /// <summary>
    /// Points FlowContext's folders (application data, common data, install) at one temporary
    /// folder for the whole test run.
    /// </summary>
    public static class TestFolders
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "FlowTests-" + Guid.NewGuid().ToString("N"));

        static TestFolders()
        {
            FlowContext.AppDataRoot = Path.Combine(Root, "AppData");
            FlowContext.CommonAppDataRoot = Path.Combine(Root, "CommonAppData");
            FlowContext.InstallRoot = Path.Combine(Root, "Install");
            EventHandler removeRoot = (s, e) =>
            {
                try { Directory.Delete(Root, true); } catch (IOException) { }
            };
            AppDomain.CurrentDomain.DomainUnload += removeRoot;
            AppDomain.CurrentDomain.ProcessExit += removeRoot;
        }

        /// <summary>
        /// Call before the first use of FlowContext.
        /// </summary>
        public static void Use()
        {
        }

        /// <summary>
        /// A new empty folder under the root.
        /// </summary>
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
