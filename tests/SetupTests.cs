/*
 * Runs setup.exe in a fresh folder for each test and checks which installers it starts, in what
 * order and with what arguments, using the log lines those copied programs leave. The constructor
 * lays out the app folder, the uninstaller, Ceement's install.cmd and the empty install-resources
 * folder, and it clears the SDPApp registry key. Env then points ProgramFiles(x86), temp and
 * HPCF_LOG into that folder, and Setup runs the program, checks its exit code and returns the log.
 * Tests that need a previous version or an installed Ceement write BCUninstall.txt or the CeePath
 * value before calling Setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BatterySuite.Tests
{
    // setup.exe runs in Xvfb (build.sh runs the tests under xvfb-run) from a folder of its own, with the recording
    // stand-in (HPCF.exe) as BCInstall.exe, as the uninstaller and as Ceement's install.cmd.
    public class SetupTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and log.
        /// </summary>
        readonly string dir = Run.NewFolder();
        readonly string app, log, uninstallList;

        public SetupTests()
        {
            app = Path.Combine(dir, "app");
            log = Path.Combine(dir, "log");
            Directory.CreateDirectory(app);
            // GetFiles returns full paths and the three fixed names are relative, so Path.Combine
            // keeps the full path for the DLLs, and GetFileName reduces both kinds to a bare name
            // in app.
            foreach (string file in Directory.GetFiles(Run.BuildDir, "*.dll").Concat(new[] { "setup.exe", "setup.exe.config", "WmiData.xml" }))
                File.Copy(Path.Combine(Run.BuildDir, file), Path.Combine(app, Path.GetFileName(file)));
            File.Copy(Path.Combine(Run.BuildDir, "HPCF.exe"), Path.Combine(app, "BCInstall.exe"));
            File.Copy(Path.Combine(Run.BuildDir, "HPCF.exe"), Path.Combine(dir, "uninst.exe"));
            Directory.CreateDirectory(Path.Combine(dir, "temp", "Ceement"));
            File.Copy(Path.Combine(Run.BuildDir, "install.cmd"), Path.Combine(dir, "temp", "Ceement", "install.cmd"));
            // Env sets ProgramFiles(x86) to dir, so setup looks for BCUninstall.txt under this
            // folder.
            string install = Path.Combine(dir, "MellaDor", "IXVEVO Support Framework", "Resources", "Install");
            Directory.CreateDirectory(install);
            uninstallList = Path.Combine(install, "BCUninstall.txt");
            // Clears any CeePath left by an earlier test, and passing false means no exception is
            // thrown when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree("Software\\MellaDor\\SDPApp", false);
        }

        Dictionary<string, string> Env()
        {
            // MONO_IOMAP=all lets the Windows-style, case-mismatched paths setup builds resolve on
            // Linux.
            return new Dictionary<string, string>
            {
                { "ProgramFiles(x86)", dir }, { "temp", Path.Combine(dir, "temp") }, { "HPCF_LOG", log }, { "MONO_IOMAP", "all" },
            };
        }

        string[] Setup(string args, int exitCode = 0)
        {
            string output;
            Assert.Equal(exitCode, Run.Program(Path.Combine(app, "setup.exe"), args, Env(), out output, app));
            // An empty array means none of the logged programs ran.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        static void CeementAt(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\MellaDor\\SDPApp"))
                key.SetValue("CeePath", path);
        }

        [Fact]
        public void RemovesThePreviousVersionThenInstallsAndRecordsTheUuid()
        {
            // A quoted path followed by arguments, as an uninstall entry is written.
            File.WriteAllText(uninstallList, "\"" + Path.Combine(dir, "uninst.exe") + "\" /quiet /norestart");
            // Without -s, BCInstall.exe gets empty arguments, hence the trailing space, and the
            // uninstaller must come first.
            Assert.Equal(new[] { "uninst.exe /quiet /norestart", "BCInstall.exe ", "install.cmd " }, Setup(""));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\MellaDor\\System Properties"))
                Assert.Equal("4C4C4544-0042-3510-8051-B7C04F4E3732", key.GetValue("UUID"));
        }

        [Fact]
        public void UninstallEntryWithoutArgumentsOrWithoutQuotesRunsTheUninstaller()
        {
            File.WriteAllText(uninstallList, "\"" + Path.Combine(dir, "uninst.exe") + "\"");
            Assert.Equal("uninst.exe ", Setup("-s")[0]);
            // The log is appended to, so it is deleted to make the second run's line index 0.
            File.Delete(log);
            // An unquoted path with a trailing CRLF still yields just "/quiet" as the arguments.
            File.WriteAllText(uninstallList, Path.Combine(dir, "uninst.exe") + " /quiet\r\n");
            Assert.Equal("uninst.exe /quiet", Setup("-s")[0]);
        }

        [Fact]
        public void SilentSetupPassesSilentOnAndGoesOnWithoutAPreviousVersion()
        {
            // No BCUninstall.txt exists here, so no uninstall line is expected, and "/S" is
            // accepted as a silent switch just like "-s".
            Assert.Equal(new[] { "BCInstall.exe -s", "install.cmd " }, Setup("/S"));
        }

        [Fact]
        public void MissingInstallerIsReportedUnlessSilent()
        {
            File.Delete(Path.Combine(app, "BCInstall.exe"));
            // A process exit code is reported modulo 256, so -1 reads as 255.
            Assert.Equal(new[] { "install.cmd " }, Setup("-s", 255));   // exit code -1

            File.Delete(log);
            // The program is started directly here, with no exit-code assertion, because it is
            // expected to block.
            var psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(app, "setup.exe") + "\"") { UseShellExecute = false, WorkingDirectory = app };
            foreach (var pair in Env())
                psi.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = System.Diagnostics.Process.Start(psi))
            {
                Assert.False(process.WaitForExit(8000));   // the error message box waits for its OK
                process.Kill();
            }
            // No log means nothing had run while setup sat in the message box.
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void CeementInstallRunsOnlyWhenMissingOrNotNewerThan6013()
        {
            CeementAt(Path.Combine(Run.BuildDir, "Ceement.exe"));       // file version 6.0.2.0
            Assert.Equal(new[] { "BCInstall.exe -s" }, Setup("-s"));
            File.Delete(log);
            CeementAt(Path.Combine(Run.BuildDir, "HPCF.exe"));          // file version 0.0.0.0
            Assert.Equal(new[] { "BCInstall.exe -s", "install.cmd " }, Setup("-s"));
        }

        [Fact]
        public void RemoveDialogShowsTheTranslatedMessage()
        {
            // Loads setup.exe into the test process and calls RemPrev's non-public constructor
            // that takes a bool.
            Type remPrev = Assembly.LoadFrom(Path.Combine(app, "setup.exe")).GetType("setup.RemPrev");
            var form = (System.Windows.Forms.Form)Activator.CreateInstance(remPrev, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { true }, null);
            var label = (System.Windows.Forms.Label)remPrev.GetField("lblInstall", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Assert.Equal("Removing previous versions...", label.Text);
            Assert.NotNull(form.Icon);
        }
    }
}
