/*
 * Runs a chained install, always in this order: it shows the RemPrev form to remove an earlier
 * version, then runs BCInstall.exe from the program's own folder and reports that process's exit
 * code as its own. On Windows major version 6 or later it then runs runCeementInstall and setUUID.
 * The static isSilentMode flag is set first from the command line, and every message box checks
 * it. An exception that escapes these steps shows an error (unless silent) and sets the exit code
 * to -1.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using System.Management;
using Microsoft.Win32;

namespace setup
{
    static class Program
    {
        /// <summary>
        /// Set only by isSilent and read by the error paths, so once it is true no message box
        /// appears anywhere in this class.
        /// </summary>
        static bool isSilentMode = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// 
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // isSilent also sets isSilentMode itself. Only the first argument is checked, and
                // case is ignored, so "-S" and "/s" both count.
                if (isSilent(args)) isSilentMode = true;

                // Remove previous version
                RemPrev rem;
                // Any exception from the removal form or its uninstall step is swallowed, so the
                // main install still runs.
                try
                {
                    rem = new RemPrev(isSilentMode);
                    rem.ShowDialog();
                }
                catch { }

                // The exit code comes from BCInstall.exe, or is -1 if it could not be started.
                // Later steps change it only if they throw into the outer catch.
                int exitCode = -1;
                if (isSilentMode)
                    exitCode = runMainInstall("-s");
                else
                    exitCode = runMainInstall("");
                Environment.ExitCode = exitCode;

                int majVersion = Environment.OSVersion.Version.Major;
                // On a major version below 6 the install.cmd step and the UUID write are both
                // skipped.
                if (majVersion >= 6)
                {
                    runCeementInstall();
                    // setUUID has no catch of its own, so a failed registry write reaches the
                    // outer catch and sets the exit code to -1 even when BCInstall.exe succeeded.
                    setUUID();
                }
            }
            catch (Exception ex)
            {
                if (!isSilentMode)
                    MessageBox.Show("Error: " + ex.Message);
                Environment.ExitCode = -1;
            }
        }

        //Run the main install process
        private static int runMainInstall(String args)
        {
            try
            {
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                Process process = new Process();
                process.StartInfo = procStartInfo;

                // The installer must sit beside this executable. WaitForExit blocks until it ends,
                // so its exit code can be read.
                procStartInfo.FileName = Application.StartupPath + @"\BCInstall.exe";
                procStartInfo.WorkingDirectory = Application.StartupPath;
                procStartInfo.CreateNoWindow = true;
                procStartInfo.Arguments = args;
                
                process.Start();
                process.WaitForExit();
                
                return process.ExitCode;
            }
            catch
            {
                // Every exception here shows the same "cannot be found" text, whatever the actual
                // cause.
                if (!isSilentMode)
                    MessageBox.Show(@"Error: Installer cannot be found");
                return -1;
            }
        }

        //Determine if -s is passed to the install command
        private static bool isSilent(String[] args)
        {
            if (args.Length > 0 && (args[0].ToLower() == "-s" || args[0].ToLower() == "/s"))
            {
                isSilentMode = true;
                return true;
            }
            else
                return false;
        }

        //Run install.cmd if ceement version installed is older than 6.0.1.3
        private static void runCeementInstall()
        {
            try
            {
                // install.cmd runs only when isCeementInstalled returns false, which includes
                // every lookup or parse failure. Errors from starting it are ignored.
                if (!isCeementInstalled())
                {
                    Process process = new Process();
                    process.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("temp") + @"\Ceement";
                    process.StartInfo.FileName = Environment.GetEnvironmentVariable("temp") + @"\Ceement\install.cmd";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch { }
        }

        //Check if ceement is installed and if the version is bigger than 6.0.1.3
        private static bool isCeementInstalled()
        {
            try
            {
                // On a 64-bit OS the path gains the Wow6432Node\ segment from set64BitPath.
                RegistryKey ceeKey = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()+@"MellaDor\SDPApp");
                if (ceeKey == null)
                    return false;

                String strPath = (String)ceeKey.GetValue("CeePath", "");
                ceeKey.Close();
                if (strPath != "")
                {
                    Version version = new Version(FileVersionInfo.GetVersionInfo(strPath).FileVersion);
                    Version CeeStdVersion = new Version("6.0.1.3");
                        
                    if (version.CompareTo(CeeStdVersion) <= 0)
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        //Setup regedit for windows 64 bit systems
        internal static String set64BitPath()
        {
            try
            {
                String strPath = "";
                if (is64BitSystem())
                {
                    strPath = @"Wow6432Node\";
                }

                return strPath;
            }
            catch
            {
                return "";
            }
        }

        //Is 64 bit flag
        internal static bool is64BitSystem()
        {
            // The test is the presence of the SysWOW64 rundll32.exe, so it reflects the OS and not
            // the bitness of this process.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\SysWOW64\rundll32.exe"))
            {
                return true;
            }
            else
                return false;
        }

        //Set UUID to registry
        internal static void setUUID()
        {
            String uuid = getUUID();
            if (uuid == "")
                return;
            // On a 64-bit OS the value is written under both the Wow6432Node path and the plain
            // path. On 32-bit, only the plain path is written.
            if (is64BitSystem())
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\" + set64BitPath() + @"MellaDor\System Properties"))
                    key.SetValue("UUID", uuid);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\MellaDor\System Properties"))
                key.SetValue("UUID", uuid);
        }

        //Preform a WMI to return an output
        private static ManagementObjectCollection wmiCall(String nSpace, String query)
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"\\localhost\root\" + nSpace);
                ObjectQuery objQuery = new ObjectQuery(query);
                // The collection is returned after the searcher is disposed. Any failure yields
                // null instead.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objQuery))
                    return searcher.Get();
            }
            catch
            {
                return null;
            }
        }

        //Get the UUID
        private static String getUUID()
        {
            String strUUID = "";

            try
            {
                // A null collection makes the foreach throw, which is caught, leaving "". With
                // several objects the last UUID wins. A null UUID property throws, which keeps the
                // previous value.
                using (ManagementObjectCollection result = wmiCall("cimv2", "Select * from Win32_ComputerSystemProduct"))
                    foreach (ManagementObject queryObj in result)
                    {
                        using (queryObj)
                            strUUID = queryObj["UUID"].ToString();
                    }
            }
            catch
            { }

            return strUUID;
        }
    }
}
