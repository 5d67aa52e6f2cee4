using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BatterySuite.Tests
{
    [CollectionDefinition("Process environment", DisableParallelization = true)]
    public class ProcessEnvironment
    {
    }

    // The viewer and fenmeto are WPF: their feedback parts that run without WPF types are tested here,
    // in this process, with ProgramFiles pointed at a folder of the test's own.
    [Collection("Process environment")]
    public class FeedbackJoinTests : IDisposable
    {
        readonly string dir = Run.NewFolder();
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public FeedbackJoinTests()
        {
            foreach (string name in new[] { "ProgramFiles", "ProgramFiles(x86)", "HPCF_LOG", "MONO_PATH" })
                saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(dir, "pf"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(dir, "pf86"));
            Environment.SetEnvironmentVariable("HPCF_LOG", Path.Combine(dir, "hpcf.log"));
        }

        public void Dispose()
        {
            foreach (var pair in saved)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        }

        // HPCF.exe both as Mono's File.Exists sees the Windows path (one file name) and as Process.Start does (folders)
        void InstallHpcf(string programFiles, string maker)
        {
            string windowsPath = programFiles + "\\" + maker + "\\IXVEVO Customer Feedback\\HPCF.exe";
            File.Copy(Path.Combine(Run.BuildDir, "HPCF.exe"), windowsPath);
            Directory.CreateDirectory(Path.GetDirectoryName(windowsPath.Replace('\\', '/')));
            File.Copy(Path.Combine(Run.BuildDir, "HPCF.exe"), windowsPath.Replace('\\', '/'));
        }

        static object Static(string assembly, string type, string method, params object[] args)
        {
            return Run.Static(Assembly.LoadFrom(Path.Combine(Run.BuildDir, assembly)).GetType(type), method, args);
        }

        bool[] ButtonsAndFeedback()
        {
            object fenmetoSettings = Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(Run.BuildDir, "fenmeto.exe")).GetType("fenmeto.csSettings"), true);
            return new[]
            {
                (bool)Static("XMLViewerHPSF.exe", "XmlViewerHPSFv2.csSettings", "isCFAvailable"),
                (bool)Run.Call(fenmetoSettings, "isCFAvailable"),
                Static("Feedback.exe", "Feedback.Program", "getCFAppPath") != null,
            };
        }

        [Fact]
        public void FeedbackButtonsShowExactlyWhenFeedbackExeFindsHpcf()
        {
            InstallHpcf(Path.Combine(dir, "pf"), "MellaDor");
            Assert.Equal(new[] { false, false, false }, ButtonsAndFeedback());
            InstallHpcf(Path.Combine(dir, "pf"), "Velvito-Calmelix");
            Assert.Equal(new[] { true, true, true }, ButtonsAndFeedback());
        }

        // setup's, Battery Check's, fenmeto's and the viewer's (topics, Feedback.exe) HP Support Framework folder
        string[] SupportFrameworkFolders()
        {
            Func<string, string, object> settings = (exe, type) => FormatterServices.GetUninitializedObject(Assembly.LoadFrom(Path.Combine(Run.BuildDir, exe)).GetType(type));
            object viewer = settings("XMLViewerHPSF.exe", "XmlViewerHPSFv2.csSettings");
            return new[]
            {
                Run.Call(settings("setup.exe", "setup.RemPrev"), "getAppPath"),
                Run.Call(settings("PRITEVEL.exe", "PRITEVEL.csSettings"), "getAppPath"),
                Run.Call(settings("fenmeto.exe", "fenmeto.csSettings"), "getAppPath"),
                Run.Call(viewer, "getAppPath"),
                Run.Call(viewer, "getDiagsAppPath"),
            }.Cast<string>().ToArray();
        }

        [Fact]
        public void EveryPartFindsTheSuiteInOneSupportFrameworkFolder()
        {
            string fallback = Path.Combine(dir, "pf86") + "\\MellaDor\\IXVEVO Support Framework\\Resources";
            Assert.Equal(Enumerable.Repeat(fallback, 5), SupportFrameworkFolders());
            string installed = Path.Combine(dir, "HPSF");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Wow6432Node\\MellaDor\\HPActiveSupport\\HPSF\\Diags"))
                key.SetValue("HPSFPath", installed);
            try
            {
                Assert.Equal(Enumerable.Repeat(installed, 5), SupportFrameworkFolders());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Wow6432Node\\MellaDor\\HPActiveSupport\\HPSF", false);
            }
        }

        [Fact]
        public void ViewerFeedbackStartsFeedbackExeWithItsTopic()
        {
            InstallHpcf(Path.Combine(dir, "pf86"), "Velvito-Calmelix");
            string resources = Path.Combine(dir, "pf86", "MellaDor", "IXVEVO Support Framework", "Resources");
            Directory.CreateDirectory(resources);
            foreach (string file in new[] { "Feedback.exe", "System.Management.dll", "WmiData.xml" })
                File.Copy(Path.Combine(Run.BuildDir, file), Path.Combine(resources, file));
            // Mono runs a program started by a Windows path from the folder before the first backslash: MONO_PATH
            // points it at the folder that holds Feedback.exe's assemblies.
            Environment.SetEnvironmentVariable("MONO_PATH", resources);
            Assembly viewer = Assembly.LoadFrom(Path.Combine(Run.BuildDir, "XMLViewerHPSF.exe"));
            Type settings = viewer.GetType("XmlViewerHPSFv2.csSettings");
            Type type = settings.GetNestedType("CustomerFeedbackType", BindingFlags.NonPublic);
            Type launchPoint = settings.GetNestedType("CustomerFeedbackLaunchPoint", BindingFlags.NonPublic);

            Run.Call(Activator.CreateInstance(settings, true), "loadHPCustomerFeedback",
                Enum.Parse(type, "Application"), Enum.Parse(launchPoint, "Viewer"), "faq_battery");

            string log = Path.Combine(dir, "hpcf.log");
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.EndsWith(";GBU=UN Viewer faq_battery dark", File.ReadAllText(log).TrimEnd());
            Assert.StartsWith("HPCF.exe HPTCE 2 HPSF OS=", File.ReadAllText(log));
        }
    }
}
