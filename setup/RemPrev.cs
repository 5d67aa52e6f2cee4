/*
 * A small progress window removes a previously installed version before the main install runs. The
 * constructor sets the label from an embedded XML translation file. It then reads an uninstall
 * command from a text file whose folder comes from the registry, with a Program Files path as
 * fallback. If there is no such file, the form closes at once. Otherwise a BackgroundWorker runs
 * that command and waits for it, and on completion closes the form. While the form is shown, a
 * three-second timer animates the progress bar. Registry paths gain a Wow6432Node segment only
 * when this process itself runs as 64-bit.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;

using System.Management;
using System.Runtime.InteropServices;

namespace setup
{
    public partial class RemPrev : Form
    {
        private delegate void CloseUI();
        private delegate void UpdateProgress();

        /// <summary>
        /// Created in RemPrev_Load and ticks on the UI thread for as long as the form is shown.
        /// </summary>
        private System.Windows.Forms.Timer tim;

        private bool isSilent;
        internal RemPrev(bool bIsSilent)
        {
            InitializeComponent();
            isSilent = bIsSilent;

            // In silent mode the form is kept invisible, minimized and out of the taskbar, but it
            // still runs the uninstall and closes the same way.
            if (bIsSilent)
            {
                Visible = false;
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
            }

            // Computed before any uninstall decision, so the text is ready when the form first
            // paints.
            lblInstall.Text = getTranslatedMessage();

            // Uses the same lookup as runPreviousVersionUninstall, so the worker starts only if
            // the command file could be read.
            if (!isUninstallNeeded())
                this.Close();
            else
            {
                // The uninstall runs off the UI thread so the timer can keep moving the bar. The
                // completion handler then closes the form, which ends the ShowDialog call in Main.
                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
                bg.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Run the removal of startup applications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Blocks this worker thread until the uninstall process exits. Errors are swallowed
            // inside that method.
            runPreviousVersionUninstall();
        }
        /// <summary>
        /// Complete removal of startup applications and close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs even when the uninstall failed, because runPreviousVersionUninstall catches its
            // own exceptions.
            this.Close();
        }

        /// <summary>
        /// Set start timmer for progress bar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemPrev_Load(object sender, EventArgs e)
        {
            // The first step arrives 3000 ms after load, then one step every 3000 ms.
            tim = new System.Windows.Forms.Timer();
            tim.Interval = 3000;    // 3 seconds
            tim.Tick += new EventHandler(tim_Tick);
            tim.Start();
        }

        /// <summary>
        /// Tick each 3 seconds
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tim_Tick(object sender, EventArgs e)
        {
            // Goes through Invoke with the UpdateProgress delegate, so the bar is changed on the
            // form's own thread.
            UpdateProgress uiDelegate = new UpdateProgress(updateProgress);
            this.Invoke(uiDelegate);
        }

        /// <summary>
        /// Close window
        /// </summary>
        public void close()
        {
            this.Close();
        }

        /// <summary>
        /// Update progress
        /// </summary>
        private void updateProgress()
        {
            // Steps shrink as the bar fills: +4 below 30, +3 in 30–59, +2 in 60–89, +1 in 90–99.
            // From 0 that gives 4, 8 … 32, then 35 … 59, 62, then 64 … 88, 90, and then 91 … 100.
            // If setting Value throws, the catch sets it to 20.
            try
            {
                if (progressBar1.Value < 101)
                {
                    if (progressBar1.Value > 99)
                    {
                        // Wrapping from 100 to 30 keeps the bar moving during a long uninstall.
                        // The same tick then adds 3, so it shows 33.
                        progressBar1.Value = 30;
                    }
                    if (progressBar1.Value > 89 && progressBar1.Value < 100)
                    {
                        progressBar1.Value += 1;
                    }

                    if (progressBar1.Value < 90 && progressBar1.Value > 59)
                    {
                        progressBar1.Value += 2;
                    }
                    else if (progressBar1.Value < 60 && progressBar1.Value > 29)
                    {
                        progressBar1.Value += 3;
                    }
                    else if (progressBar1.Value < 30)
                    {
                        progressBar1.Value += 4;
                    }
                }
            } catch{progressBar1.Value = 20;}
        }

        /// <summary>
        /// Run the uninstallation for a previous version
        /// </summary>
        private void runPreviousVersionUninstall()
        {
            try
            {
                // The text file holds a command line, optionally with the program path in double
                // quotes. An empty file is not null, so it still counts as an uninstall.
                String strUninstallString = getUninstallString();
                if (strUninstallString != null)
                {
                    Process proc = new Process();
                    String[] strResult = strUninstallString.Split('"');
                    // No quote found means the string was not quoted.
                    if (strResult.Length == 1)
                    {
                        // Not quoted: the program ends at the first space
                        strUninstallString = strUninstallString.Trim();
                        int iEnd = strUninstallString.IndexOf(' ');
                        strUninstallString = "\"" + strUninstallString.Insert(iEnd < 0 ? strUninstallString.Length : iEnd, "\"");
                        strResult = strUninstallString.Split('"');
                    }
                    if (strResult.Length > 0)
                    {
                        // After the split, element 0 is the text before the first quote and
                        // element 1 is the quoted program path.
                        proc.StartInfo.FileName = strResult[1];
                        if (strResult.Length > 2)
                        {
                            proc.StartInfo.Arguments = strUninstallString.Substring(strResult[0].Length + strResult[1].Length + 2);
                        }
                        proc.StartInfo.CreateNoWindow = true;

                        proc.Start();
                        proc.WaitForExit();
                    }
                }
            }
            catch { }

        }

        //Check to see if the uninstall text file is present
        private bool isUninstallNeeded()
        {
            try
            {
                // Any failure to read the file makes this false.
                String strUninstallString = getUninstallString();
                if (strUninstallString != null)
                {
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

        //Get the uninstallation string
        internal String getUninstallString()
        {
            try
            {
                // If the registry value is missing, getAppPath returns null, and the concatenation
                // treats null as empty.
                String strPath = getAppPath() + @"\Install\BCUninstall.txt";
                return File.ReadAllText(strPath);
            }
            catch
            {
                return null;
            }
        }

        //Get the correct installation path
        internal String getAppPath()
        {
            try
            {
                // A missing key makes OpenSubKey return null. The GetValue call then throws, which
                // falls back to the Program Files path below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\"+set64BitPath()+@"MellaDor\HPActiveSupport\HPSF\Diags"))
                    return (String)key.GetValue("HPSFPath");
            }
            catch
            {
                // The fallback folder switches to ProgramFiles(x86) when this process is 64-bit.
                String strProgramFiles = Environment.GetEnvironmentVariable("programfiles");
                if (is64Bit())
                    strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                return strProgramFiles + @"\MellaDor\IXVEVO Support Framework\Resources";
            }
        }

        //Get the translated message
        private String getTranslatedMessage()
        {
            string strCurrentLanguage = getCurrentLanguage();
            String strMessage = "";
            try
            {
                // If the resource is missing, the stream is null and the StreamReader throws. Any
                // error here, including an XPath error from an odd language string, gives the
                // fixed English text.
                Stream translationFile = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("setup.Translations.xml"); //Get Translation file from resource
                XmlDocument doc = new XmlDocument();

                StreamReader reader = new StreamReader(translationFile);
                doc.LoadXml(reader.ReadToEnd());
                reader.Close();

                // The language code is used as an XML element name, so a test-mode language from
                // the registry must match a node name exactly.
                XmlNode nodeCurrentLang = doc.SelectSingleNode("HPSF_LOCALIZE/" + strCurrentLanguage + "/Instal_removing"); //See if node has the selected language
                XmlNode nodeEng = doc.SelectSingleNode("HPSF_LOCALIZE/en-US/Instal_removing");

                // The en-US node is the fallback. If that node is also absent, the resulting
                // exception is caught below.
                strMessage = nodeCurrentLang != null ? nodeCurrentLang.InnerText : nodeEng.InnerText;
            }
            catch
            {
                strMessage = "Removing previous versions.";
            }

            return strMessage;
        }

        //Returns the correct four character code for lang
        private String getCultName(String strName)
        {
            // Expects a lowercase culture name, which getCurrentLanguage supplies. An empty name
            // (the invariant culture) gives en-US.
            if (strName != "")
            {
                switch (strName.Substring(0, 2))
                {
                    case "ar":
                        return "ar-SA";
                    case "bg":
                        return "bg-BG";
                    case "ca":
                        // Catalan, Galician and Basque all share the Spanish translation.
                        return "es-ES";
                    case "gl":
                        return "es-ES";
                    case "eu":
                        return "es-ES";
                    case "pt":
                        // Only the exact name pt-br gives Brazilian text. For example, plain pt or
                        // pt-pt gives pt-PT.
                        if (strName == "pt-br")
                            return "pt-BR";
                        else
                            return "pt-PT";
                    case "cs":
                        return "cs-CZ";
                    case "da":
                        return "da-DK";
                    case "et":
                        return "et-EE";
                    case "nl":
                        return "nl-NL";
                    case "en":
                        return "en-US";
                    case "fi":
                        return "fi-FI";
                    case "fr":
                        return "fr-FR";
                    case "de":
                        return "de-DE";
                    case "el":
                        return "el-GR";
                    case "he":
                        return "he-IL";
                    case "hu":
                        return "hu-HU";
                    case "it":
                        return "it-IT";
                    case "ja":
                        return "ja-JP";
                    case "ko":
                        return "ko-KR";
                    case "lt":
                        return "lt-LT";
                    case "lv":
                        return "lv-LV";
                    // The nb, no and nn codes all share the nb-NO translation.
                    case "nb":
                        return "nb-NO";
                    case "no":
                        return "nb-NO";
                    case "nn":
                        return "nb-NO";
                    case "pl":
                        return "pl-PL";
                    case "ro":
                        return "ro-RO";
                    case "ru":
                        return "ru-RU";
                    case "sk":
                        return "sk-SK";
                    case "sl":
                        return "sl-SI";
                    case "sr":
                        return "sr-BA";
                    case "zh":
                        // Only zh-hk and zh-tw get their own texts. Every other zh name, such as
                        // zh-sg, falls back to zh-CN.
                        if (strName == "zh-cn")
                            return "zh-CN";
                        else if (strName == "zh-hk")
                            return "zh-HK";
                        else if (strName == "zh-tw")
                            return "zh-TW";
                        else
                            return "zh-CN";
                    case "es":
                        return "es-ES";
                    case "sv":
                        return "sv-SE";
                    case "th":
                        return "th-TH";
                    case "tr":
                        return "tr-TR";
                    case "uk":
                        return "uk-UA";
                    case "hr":
                        return "hr-HR";
                    // Any language without a listed prefix gets English.
                    default:
                        return "en-US";
                }
            }
            else
                return "en-US";
        }


        //Get current user language in binary
        internal String getCurrentLanguage()
        {
            // The registry value is read twice. Any value other than "false" (ignoring case) is
            // returned exactly as stored, skipping getCultName.
            if (getTestModeLanguage().ToLower() != "false")
                return getTestModeLanguage();
            else
            {
                // For example, a UI culture of de-AT lowercases to de-at, and its prefix de maps
                // to de-DE.
                string strCurrentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
                return getCultName(strCurrentLanguage);
            }
        }

        //Get test lof language
        internal String getTestModeLanguage()
        {
            try
            {
                // A missing key (null), a missing value or a non-string value all end up as
                // "False", which turns test mode off.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"MellaDor\HPActiveSupport\HPHC"))
                    return (String)key.GetValue("test_lang", "False");
            }
            catch
            {
                return "False";
            }
        }

        //Setup regedit for windows 64 bit systems
        internal String set64BitPath()
        {
            try
            {
                String strPath = "";
                if (is64Bit())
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

        //Check if running wow
        internal bool is64Bit()
        {
            // This checks the pointer size of this process, unlike Program.is64BitSystem, which
            // checks the OS. A 32-bit process on 64-bit Windows therefore gets no Wow6432Node
            // segment here.
            return System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8;
        }
    }
}
