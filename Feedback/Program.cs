/*
 * Launches an external feedback executable with a command line built from the program's arguments
 * and details about the local machine. Main first finds the executable under the Program Files
 * folders, then has parseArgs fill the static form-type, launch-point and context fields. It then
 * gathers OS name, region, version, locale and a two-letter group code from WMI, the registry, a
 * DLL's file version and the current UI culture. The region is derived from the locale, and
 * several registry lookups insert a Wow6432Node prefix when set64BitPath finds it. Every lookup
 * catches its own failures and returns a fixed fallback, so only a missing executable or bad
 * arguments stop the launch.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Web;

namespace Feedback
{
    internal static class Program
    {
        /// <summary>
        /// Shared state written by parseArgs and read by Main; context stays null unless a valid -c
        /// pair is passed, and Main then fills in a default.
        /// </summary>
        private static string formType, launchPoint, context;

        [STAThread]
        private static void Main(string[] args)
        {
            string parameter = "";
            //get HPCF.exe path
            string appPath = getCFAppPath();
            if (appPath == null)
            {
                // Exit code -1 means the executable was found in neither Program Files location;
                // exit code -2 below means the arguments were rejected.
                Environment.Exit(-1);
            }
            //get arguments
            bool checkArg = parseArgs(args);
            if (!checkArg)
            {
                Environment.Exit(-2);
            }
            //fill context if don't have
            if (context == null)
            {
                context = "1.0";
            }
            //build commandline to HPCF.exe
            parameter = "HPTCE " + formType + " HPSF OS=" + HttpUtility.UrlPathEncode(getOSName())
                    + ";Region=" + getRegion() + ";Version=" + HttpUtility.UrlPathEncode(getHPSFVersion())
                    + ";Locale=" + getLocaleID() + ";GBU=" + getGBU() + " " + launchPoint + " " + context + " dark";
            // The child process is started without waiting, so Main returns as soon as it has been
            // launched.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = appPath;
            psi.Arguments = parameter;
            Process p = new Process();
            p.StartInfo = psi;
            //Run HPCF.exe
            p.Start();
        }

        /// <summary>
        /// Accepts exactly 4 or 6 arguments, with the type and launch-point flag pairs in either
        /// order, for example "-L start /T survey" gives formType "survey" and launchPoint "start".
        /// With 6 arguments, a fifth that is not a -c flag is ignored and the call still succeeds,
        /// so context keeps its default. Flags match case-insensitively with either a slash or a
        /// dash prefix.
        /// </summary>
        private static bool parseArgs(string[] args)
        {
            //illegal number of arguments
            if (args.Length != 4 && args.Length != 6)
                return false;
            //correct order for the arguments
            if (isT(args[0]) && isL(args[2]))
            {
                formType = args[1];
                launchPoint = args[3];
            }
            else if (isL(args[0]) && isT(args[2]))
            {
                formType = args[3];
                launchPoint = args[1];
            }
            else
                return false;
            //if we have context, legal number of arguments and legal token
            if (args.Length == 6 && isC(args[4]))
                context = args[5];
            return true;
        }

        private static bool isT(string arg)
        {
            arg = arg.ToLower();
            if (arg.Equals("/t") || arg.Equals("-t"))
                return true;
            return false;
        }

        private static bool isL(string arg)
        {
            arg = arg.ToLower();
            if (arg.Equals("/l") || arg.Equals("-l"))
                return true;
            return false;
        }

        private static bool isC(string arg)
        {
            arg = arg.ToLower();
            if (arg.Equals("/c") || arg.Equals("-c"))
                return true;
            return false;
        }

        /// <summary>
        /// Prefers the x86 Program Files folder over the plain one and returns null if the file is
        /// in neither or any step throws.
        /// </summary>
        private static string getCFAppPath()
        {
            try
            {
                string appPath = "\\Velvito-Calmelix\\IXVEVO Customer Feedback\\HPCF.exe";
                string pfPath = Environment.GetEnvironmentVariable("ProgramFiles");
                string pfX86Path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (File.Exists(pfX86Path + appPath))
                {
                    //check for the path in program files (x86)
                    return pfX86Path + appPath;
                }
                else if (File.Exists(pfPath + appPath))
                {
                    //check for the path in program files
                    return pfPath + appPath;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the two characters at index 9 and 10 of the product line, so the value must be at
        /// least 11 characters long. A shorter or null value makes Substring throw, and the catch
        /// turns that into "UN".
        /// </summary>
        internal static string getGBU()
        {
            try
            {
                string productLine = getProductLine();
                return productLine.Substring(9, 2);
            }
            catch
            {
                return "UN";
            }
        }

        /// <summary>
        /// Prefers the "Lang" registry value and falls back to the mapped UI culture when the key
        /// or value is absent. A non-string value fails the cast and yields "en-US".
        /// </summary>
        internal static string getLocaleID()
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\" + set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPHC");
                if (regKey == null)
                {
                    return getCurrentLanguage();
                }
                object value = regKey.GetValue("Lang");
                regKey.Close();
                //check if exists
                if (value == null)
                {
                    return getCurrentLanguage();
                }
                return (string)value;
            }
            catch
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Checks the locale against the lists in a fixed order, LA, AP, EMEA and then NA, so the
        /// first list that matches decides the region. For example "pt-BR" gives "LA" and "es-ES"
        /// gives "EU"; a locale in no list gives "UN".
        /// </summary>
        internal static string getRegion()
        {
            try
            {
                string locale = getLocaleID();
                if (isLA(locale))
                {
                    return "LA";
                }
                if (isAP(locale))
                {
                    return "AP";
                }
                if (isEMEA(locale))
                {
                    return "EU";
                }
                if (isNA(locale))
                {
                    return "NA";
                }
                return "UN";
            }
            catch
            {
                return "UN";
            }
        }

        /// <summary>
        /// The four list methods below lowercase the input, so the comparison ignores case; each
        /// returns true only for an exact match on a full language-region name.
        /// </summary>
        internal static bool isLA(string locale)
        {
            locale = locale.ToLower();
            if (locale == "es-ar" || locale == "es-bo" || locale == "es-cl" || locale == "es-co" || locale == "es-cr" || locale == "es-do" || locale == "es-ec" || locale == "es-sv" || locale == "es-gt" || locale == "es-hn" || locale == "es-mx" || locale == "es-ni" || locale == "es-pa" || locale == "es-py" || locale == "es-pe" || locale == "es-uy" || locale == "es-ve" || locale == "pt-br")
            {
                return true;
            }
            return false;
        }

        internal static bool isAP(string locale)
        {
            locale = locale.ToLower();
            if (locale == "en-au" || locale == "en-hk" || locale == "en-id" || locale == "en-my" || locale == "en-nz" || locale == "en-ph" || locale == "en-sg" || locale == "en-tw" || locale == "en-th" || locale == "zh-cn" || locale == "zh-hk" || locale == "en-in" || locale == "ko-kr" || locale == "zh-tw" || locale == "ja-jp" || locale == "ko-kr")
            {
                return true;
            }
            return false;
        }

        internal static bool isEMEA(string locale)
        {
            locale = locale.ToLower();
            if (locale == "de-at" || locale == "de-de" || locale == "de-ch" || locale == "da-dk" || locale == "es-es" || locale == "fi-fi" || locale == "fr-be" || locale == "fr-fr" || locale == "fr-ch" || locale == "en-eg" || locale == "en-kw" || locale == "en-sa" || locale == "en-se" || locale == "en-ae" || locale == "en-gb" || locale == "en-ie" || locale == "it-it" || locale == "it-ch" || locale == "ar-eg" || locale == "ar-kw" || locale == "ar-sa" || locale == "ar-ae" || locale == "nl-be" || locale == "nl-nl" || locale == "nb-no" || locale == "nn-no" || locale == "pt-pt" || locale == "sv-se" || locale == "tr-tr" || locale == "cs-cz" || locale == "el-gr" || locale == "he-il" || locale == "hr-hr" || locale == "hu-hu" || locale == "pl-pl" || locale == "ru-ru" || locale == "sk-sk" || locale == "sl-si" || locale == "sv-se" || locale == "tr-tr" || locale == "bg-bg" || locale == "ca-es" || locale == "et-ee" || locale == "lt-lt" || locale == "lv-lv" || locale == "ro-ro" || locale == "sr-ba" || locale == "th-th" || locale == "uk-ua")
            {
                return true;
            }
            return false;
        }

        internal static bool isNA(string locale)
        {
            locale = locale.ToLower();
            if (locale == "en-us" || locale == "en-ca" || locale == "en-aw" || locale == "en-bs" || locale == "en-bb" || locale == "en-gd" || locale == "en-jm" || locale == "en-tt" || locale == "fr-ca")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing key makes regKey null, and the resulting exception is caught and returns null,
        /// which getGBU then turns into "UN".
        /// </summary>
        internal static string getProductLine()
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\" + set64BitPath() + "Velvito-Calmelix\\HPActiveSupport");
                return (string)regKey.GetValue("ProductLine");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns "Wow6432Node\\" with its trailing separator, or an empty string, so callers can
        /// splice it straight after "Software\\". The prefix is used only when that key exists and
        /// has a "Version" value.
        /// </summary>
        internal static string set64BitPath()
        {
            try
            {
                string result = "";
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Velvito-Calmelix\\HPActiveSupport"))
                {
                    if (regKey != null && regKey.GetValue("Version", null) != null)
                    {
                        result = "Wow6432Node\\";
                    }
                }
                return result;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// A missing key gives a null regKey, whose exception the catch maps to "0.0".
        /// </summary>
        internal static string getHelpVersion()
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Assistance\\Client\\1.0\\Namespaces\\OEM");
                return (string)regKey.GetValue("Version");
            }
            catch
            {
                return "0.0";
            }
        }

        internal static string getHPSFVersion()
        {
            try
            {
                //path of the version dll
                string versionDll = getAppPath() + "\\HPSFVersion.dll";
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(versionDll);
                return versionInfo.FileVersion;
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// If the query returns several objects, the last Caption wins; an empty result keeps
        /// "Unknown", while a failure, including a null collection from wmiCall, gives "UN".
        /// </summary>
        private static string getOSName()
        {
            string result = "Unknown";
            try
            {
                ManagementObjectCollection mc = wmiCall("cimv2", "Select * from win32_OperatingSystem");
                foreach (ManagementObject os in mc)
                {
                    result = os["Caption"].ToString();
                }
                return result;
            }
            catch
            {
                return "UN";
            }
        }

        /// <summary>
        /// Queries the given namespace under root on the local machine. A null return on failure
        /// makes the caller's foreach throw, which the caller must catch.
        /// </summary>
        private static ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope scope = new ManagementScope("\\\\localhost\\root\\" + nSpace);
                ObjectQuery q = new ObjectQuery(query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, q);
                return searcher.Get();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Expects a lowercase name and maps it by its first two letters to one fixed culture per
        /// language, for example "gl-es" gives "es-ES" and "zh-sg" gives "zh-CN". Only Portuguese
        /// and Chinese look at the region, and those checks need the exact lowercase full name. An
        /// empty name or an unlisted language gives "en-US". A one-character name makes Substring
        /// throw, which getLocaleID's catch turns into "en-US".
        /// </summary>
        private static string getCultName(string strName)
        {
            if (strName != "")
            {
                switch (strName.Substring(0, 2))
                {
                    case "ar":
                        return "ar-SA";
                    case "bg":
                        return "bg-BG";
                    case "ca":
                    case "gl":
                    case "eu":
                        return "es-ES";
                    case "pt":
                        if (strName == "pt-br")
                        {
                            return "pt-BR";
                        }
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
                    case "nb":
                    case "no":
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
                        if (strName == "zh-cn")
                        {
                            return "zh-CN";
                        }
                        if (strName == "zh-hk")
                        {
                            return "zh-HK";
                        }
                        if (strName == "zh-tw")
                        {
                            return "zh-TW";
                        }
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
                    default:
                        return "en-US";
                }
            }
            return "en-US";
        }

        internal static string getCurrentLanguage()
        {
            // Lowercasing here is what lets getCultName's exact comparisons such as "pt-br" match.
            string locale = CultureInfo.CurrentUICulture.Name.ToLower();
            return getCultName(locale);
        }

        internal static string getAppPath()
        {
            //retrieve HPSF path from registry
            try
            {
                string regDir = "Software\\" + set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Diags";
                // A missing key makes OpenSubKey return null and throw, so the default path is
                // used. A key that lacks the value returns null instead, without reaching the
                // fallback.
                return (string)Registry.LocalMachine.OpenSubKey(regDir).GetValue("HPSFPath");
            }
            catch
            {
                //use default path
                string default32Dir = Environment.GetEnvironmentVariable("programfiles");
                // A 64-bit process uses the x86 Program Files folder for the default path.
                if (is64Bit())
                {
                    default32Dir = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                return default32Dir + "\\Velvito-Calmelix\\IXVEVO Support Framework\\Resources";

            }
        }

        internal static bool is64Bit()
        {
            // Pointer size reflects the running process, so this is false for a 32-bit process
            // even on a 64-bit OS.
            return IntPtr.Size == 8;
        }
    }
}
