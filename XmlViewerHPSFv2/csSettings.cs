/*
 * Resolves install folders and the UI language, looks up localized strings and launches a feedback
 * tool. Registry reads go under HKLM Software, with Wow6432Node inserted in a 64-bit process, and
 * each read falls back to a default when its key is missing. getAslLanguage feeds the
 * bidirectional check and both translation methods. setTranslationFiles must run first, because
 * getResourceTranslation reads the document it stores in Properties["GARRIRA_Loc"] and returns an
 * empty string until then.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml;

namespace XmlViewerHPSFv2
{
    class csSettings
    {
        /// <summary>
        /// Static, so every instance shares one value; it is read and written only through
        /// FileFound.
        /// </summary>
        private static bool filefound = true;
        internal static bool FileFound
        {
            get
            {
                return filefound;
            }
            set
            {
                filefound = value;
            }
        }

        /// <summary>
        /// Returns the "Path" value, or an empty string when the key is missing (OpenSubKey gives
        /// null and GetValue then throws). getImagePath appends "Solutions\\" straight onto this
        /// value.
        /// </summary>
        internal string getMainAppPath()
        {
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + this.set64BitPath() + "MellaDor\\HPActiveSupport"))
                    return ((string)key.GetValue("Path"));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns "HPSFPath". Only a missing key reaches the Program Files fallback; a present key
        /// without that value yields null.
        /// </summary>
        internal string getAppPath()
        {
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + this.set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Diags"))
                    return ((string)key.GetValue("HPSFPath"));
            }
            catch
            {
                // On 64-bit Windows, a 64-bit process sees "programfiles" as the native folder, so
                // the x86 folder is taken instead.
                string path = System.Environment.GetEnvironmentVariable("programfiles");
                if (this.is64Bit())
                {
                    path = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                return path + "\\MellaDor\\IXVEVO Support Framework\\Resources";
            }

        }

        /// <summary>
        /// True for results such as "ar-SA" or "he-IL". The match is case-sensitive, which matters
        /// only for a test-mode value.
        /// </summary>
        internal bool isBidirectionalLanguage()
        {
            try
            {
                String language = getAslLanguage();
                return language.StartsWith("ar") || language.StartsWith("he");
            }
            catch
            {
                return false;
            }

        }

        internal string getDiagsAppPath()
        {
            try
            {
                return ((string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + this.set64BitPath() + "MellaDor\\HPActiveSupport\\HPSF\\Diags").GetValue("HPSFPath"));
            }
            catch {
                string path = System.Environment.GetEnvironmentVariable("programfiles");
                if (this.is64Bit())
                {
                    path = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                return path + "\\MellaDor\\IXVEVO Support Framework\\Resources";
            }
        }
        /// <summary>
        /// Expands %NAME% references case-insensitively. Example: "%WinDir%\\x" with windir =
        /// "C:\\Windows" finds index 0, skips 6 + 2 characters and gives "C:\\Windows\\x". Unknown
        /// names stay as written, and on an exception the path is returned as far as it was
        /// expanded.
        /// </summary>
        internal string getVariableFromPath(string path)
        {
            try
            {
                IDictionary envKeyValuePairs = Environment.GetEnvironmentVariables();

                foreach (object key in envKeyValuePairs.Keys)
                {
                    while (path.ToLower().Contains("%" + key.ToString().ToLower() + "%"))
                    {
                        int index = path.ToLower().IndexOf("%" + key.ToString().ToLower() + "%");

                        path = path.Substring(0, index) + envKeyValuePairs[key] +
                            path.Substring(index + key.ToString().Length + 2);

                    }
                }
                
                return path;
            }
            catch { return path;}
        }

        /// <summary>
        /// Lets a 64-bit process reach the same HKLM Software keys a 32-bit process sees. is64Bit
        /// tests process bitness, not the OS.
        /// </summary>
        internal string set64BitPath()
        {
            try
            {
                string strTemp = "";
                if (this.is64Bit())
                {
                    strTemp = "Wow6432Node\\";
                }
                return strTemp;
            }
            catch
            {
                return "";
            }
        }

        internal bool is64Bit()
        {
            return IntPtr.Size == 8;
        }

        public string getImagePath(string sImage)
        {
            sImage = sImage.ToLower().Replace("mshelp://oem/?id=", ""); 
            
            if (File.Exists(this.getMainAppPath() + "Solutions\\" + sImage + ".png"))
                return this.getMainAppPath() + "Solutions\\" + sImage + ".png";
            if (File.Exists(this.getMainAppPath() + "Solutions\\" + sImage + ".gif"))
                return this.getMainAppPath() + "Solutions\\" + sImage + ".gif";
            if (File.Exists(this.getMainAppPath() + "Solutions\\" + sImage + ".jpg"))
                return this.getMainAppPath() + "Solutions\\" + sImage + ".jpg";
            else
                return sImage;

     
        }

        internal static bool isCFAvailable()
        {
            try
            {
                String defaultURIPath = "\\Velvito-Calmelix\\IXVEVO Customer Feedback\\HPCF.exe";

                string path = System.Environment.GetEnvironmentVariable("ProgramFiles");
                string path32 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");

                if (File.Exists(path32 + defaultURIPath))
                {
                    return true;
                }

                if (File.Exists(path + defaultURIPath))
                {
                    return true;
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// FindResource throws if "GARRIRA_Trans" is absent. The XPath narrows only the provider's
        /// Data, while Document keeps the whole XML, so getResourceTranslation repeats the language
        /// in its own query.
        /// </summary>
        internal void setTranslationFiles()
        {
            System.Windows.Data.XmlDataProvider prov = (System.Windows.Data.XmlDataProvider)Application.Current.FindResource("GARRIRA_Trans");

            prov.XPath = "GARRIRA_LOCALIZE/" + this.getAslLanguage();
            Application.Current.Properties["GARRIRA_Loc"] = prov.Document;
        }


        /// <summary>
        /// Queries "&lt;language&gt;/&lt;key&gt;" under the root element, e.g. "fr-FR/Close". A
        /// missing document, language or key returns "".
        /// </summary>
        internal string getResourceTranslation(string strKey)
        {
            try
            {
                XmlDocument doc = (XmlDocument)Application.Current.Properties["GARRIRA_Loc"];
                return doc.DocumentElement.SelectSingleNode(this.getAslLanguage() + "/" + strKey).InnerText;
            }
            catch
            {
                return "";
            }
        }

       
        /// <summary>
        /// A test-mode value other than "false" (any case) wins and is returned unchanged.
        /// Otherwise the lowered UI culture name goes through getCultName, and any exception gives
        /// "en-US".
        /// </summary>
        internal string getAslLanguage()
        {
           if (this.getTestModeLanguage().ToLower() != "false")
           {
               return this.getTestModeLanguage();
           }
           
           try
           {
               String strName = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
               return this.getCultName(strName);

            }
           catch
           {
               return "en-US";
           }

        }

        /// <summary>
        /// Returns "test_lang", or "False" when that value is absent, the key is missing or the
        /// value is not a string.
        /// </summary>
        internal string getTestModeLanguage()
        {
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + this.set64BitPath() + "MellaDor\\HPActiveSupport\\HPHC"))
                    return ((string)key.GetValue("test_lang", "False"));
            }
            catch
            {
                return "False";
            }
        }

        /// <summary>
        /// Maps by the first two letters to one fixed tag. For example, "ca-es" gives "es-ES",
        /// "nn-no" gives "nb-NO", only "pt-br" gives "pt-BR", "zh-sg" gives "zh-CN", and unlisted
        /// prefixes give "en-US". A one-letter name makes Substring throw, which getAslLanguage
        /// catches.
        /// </summary>
        private string getCultName(String strName) {
            if (String.IsNullOrEmpty(strName))
                return "en-US";

            switch (strName.Substring(0, 2))
            {
                case "ar": return "ar-SA";
                case "bg": return "bg-BG";
                case "ca": return "es-ES";
                case "gl": return "es-ES";
                case "eu": return "es-ES";
                case "pt": return (strName == "pt-br") ? "pt-BR" : "pt-PT";
                case "cs": return "cs-CZ";
                case "da": return "da-DK";
                case "et": return "et-EE";
                case "nl": return "nl-NL";
                case "en": return "en-US";
                case "fi": return "fi-FI";
                case "fr": return "fr-FR";
                case "de": return "de-DE";
                case "el": return "el-GR";
                case "he": return "he-IL";
                case "hr": return "hr-HR";
                case "hu": return "hu-HU";
                case "it": return "it-IT";
                case "ja": return "ja-JP";
                case "ko": return "ko-KR";
                case "lt": return "lt-LT";
                case "lv": return "lv-LV";
                case "nb": return "nb-NO";
                case "no": return "nb-NO";
                case "nn": return "nb-NO";
                case "pl": return "pl-PL";
                case "ro": return "ro-RO";
                case "ru": return "ru-RU";
                case "sk": return "sk-SK";
                case "sl": return "sl-SI";
                case "sr": return "sr-BA";
                case "zh": if (strName == "zh-cn") return "zh-CN"; if (strName == "zh-hk") return "zh-HK"; if (strName == "zh-tw") return "zh-TW"; return "zh-CN";
                case "es": return "es-ES";
                case "sv": return "sv-SE";
                case "th": return "th-TH";
                case "tr": return "tr-TR";
                case "uk": return "uk-UA";
                default: return "en-US";
            }
        }

        internal enum CustomerFeedbackType
        {
            HelpContent = 1,
            Application = 2
        }

        internal enum CustomerFeedbackLaunchPoint
        {
            Viewer = 1,
            GetAssist = 2,
            MainWindow = 3
        }

       



        internal void loadHPCustomerFeedback(CustomerFeedbackType type, CustomerFeedbackLaunchPoint launch, string context)
        {
            try
            {
               
                // /T carries the type's number and /L the launch point's member name. For example,
                // HelpContent, GetAssist and context "a\b\" give /T 1 /L GetAssist /C "a\b".
                string strParms = "/T " + ((int)type).ToString() + " /L " + launch.ToString();
                if (!String.IsNullOrEmpty(context))
                {
                    // Quotes are removed and trailing backslashes trimmed, so the context can
                    // neither close the quoted argument early nor escape its closing quote.
                    strParms += " /C \"" + context.Replace("\"", "").TrimEnd('\\') + "\"";
                }
                Process.Start(getDiagsAppPath() + "\\Feedback.exe", strParms);
            }
            catch
            {
            }
        }
    }
}
