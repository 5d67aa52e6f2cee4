/*
 * Gathers machine, locale and warranty facts and turns battery-test results into translated
 * messages, reports, logs and an XML result file. loadTestResultsXml parses a results file into
 * BCResults objects held in the Results array. Later calls such as inWarranty, getAPIMessage,
 * getBatteryDataObject and writeLegacyFile work on single BCResults objects, while logAndReport
 * and logOnly take their array from the application-wide Properties dictionary under "results".
 * Language lookups go through getAslLanguage, which prefers a registry test-mode value over the UI
 * culture, and getResourceTranslation reads the XML document that setTranslationFiles stores in
 * Properties. inWarranty stores its chosen warranty start date in a field that writeLegacyFile
 * reads right after calling it, so those two calls depend on their order.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;

using HP.SupportFramework.HPSFWarranty;

using HP.SupportFramework.HPSFReporting;

namespace PRITEVEL
{
    /// <summary>
    /// Holds per-run state: the system product number, serial and name filled by getSysInformation,
    /// the parsed results filled by loadTestResultsXml, and the warranty start date saved by
    /// inWarranty. Most other members read the registry, WMI, the file system or the application
    /// Properties dictionary directly and keep nothing between calls.
    /// </summary>
    class csSettings
    {
        /// <summary>
        /// Result codes for a battery test. OK, WEAK, CALIBRATE and VERY_WEAK have the bases 0, 16,
        /// 32 and 48, and each base adds 1 for NO_AC, 2 for multi-battery, 3 for TEMP and 4 for
        /// DEEP_DISCHARGE, so WEAK_TEMP is 16 + 3 = 19. Codes 64 to 71 are hard failures, 96 means
        /// no battery and 144 to 148 are error states. mapResult and getAPIMessage switch on these
        /// values, so a new code needs a case in both.
        /// </summary>
        internal const int OK = 0;
        internal const int OK_NO_AC = 1;
        internal const int OK_MULTI_BATTERY = 2;
        internal const int OK_TEMP = 3;
        internal const int OK_DEEP_DISCHARGE = 4;
        internal const int WEAK = 16;
        internal const int WEAK_NO_AC = 17;
        internal const int WEAK_MUTLI_BATTERY = 18;
        internal const int WEAK_TEMP = 19;
        internal const int WEAK_DEEP_DISCHARGE = 20;
        internal const int CALIBRATE = 32;
        internal const int CALIBRATE_NO_AC = 33;
        internal const int CALIBRATE_MUTLI_BATTERY = 34;
        internal const int CALIBRATE_TEMP = 35;
        internal const int CALIBRATE_DEEP_DISCHARGE = 36;
        internal const int VERY_WEAK = 48;
        internal const int VERY_WEAK_NO_AC = 49;
        internal const int VERY_WEAK_MUTLI_BATTERY = 50;
        internal const int VERY_WEAK_TEMP = 51;
        internal const int VERY_WEAK_DEEP_DISCHARGE = 52;
        internal const int BAD_CELL = 64;
        internal const int TEMPERATURE_ALARM = 65;
        internal const int BLOWN_FUSE = 66;
        internal const int OVERCHARGE_ALARM = 67;
        internal const int BAD_DESIGN_VOLTAGE = 68;
        internal const int NOT_CHARGING = 69;
        internal const int VOLTAGE_OUT_OF_SPEC = 70;
        internal const int CORRUPT_CAPACITY = 71;
        internal const int NO_BATTERY = 96;
        internal const int INVALID_DATA = 144;
        internal const int BATTERY_NOT_COMMUNICATING = 145;
        internal const int BATTERY_BUSY = 146;
        internal const int BATTERY_TEST_FAIL = 147;
        internal const int BATTERY_UI_FAIL = 148;

        internal const int ONE_YEAR = 1;
        internal const int LONG_LIFE = 3;

        /// <summary>
        /// getSysInformation and getSysInformationXP fill these fields. Both failure paths set
        /// serialNumber and pNumber to empty strings, and only the XP path also clears pName.
        /// </summary>
        internal string pNumber;
        internal string serialNumber;
        internal string pName;

        /// <summary>
        /// Holds the warranty start date last chosen by inWarranty. Until that runs it is
        /// DateTime's default, which equals the year-1 value that the date methods here use as
        /// their invalid marker.
        /// </summary>
        private DateTime wsd;

        /// <summary>
        /// Has room for two parsed results. loadTestResultsXml fills it from slot 0 in file order,
        /// and any slot with no valid result stays null.
        /// </summary>
        private BCResults[] bcresults = new BCResults[2];
        private ArrayList debugProperties = new ArrayList();


        /// <summary>
        /// Returns the live array, not a copy, so callers see later loads and can change its slots.
        /// </summary>
        public BCResults[] Results
        {
            get
            { return bcresults; }
        }

        /// <summary>
        /// Only meaningful after inWarranty has run for the result in question, because that call
        /// is what sets the field.
        /// </summary>
        public DateTime WarrantyStartDate
        {
            get
            { return wsd; } 
        }

        /// <summary>
        /// Returns true only for codes that start with "ar" or "he": ar-SA and he-IL from the
        /// culture map, or a test-mode value with one of those prefixes. The check is
        /// case-sensitive. Any exception falls back to false, which means left-to-right layout.
        /// </summary>
        internal Boolean isBidirectionalLanguage()
        {
            try
            {
                String lang = getAslLanguage();
                if ( lang.StartsWith ( "ar" ) || lang.StartsWith ( "he" ) )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Selects the child named strKey under the element for the current language. For example,
        /// language de-DE and key strMsgError give the path de-DE/strMsgError below the root. A
        /// missing stored document or a missing node throws inside the try, so callers get an empty
        /// string instead of an exception.
        /// </summary>
        internal string getResourceTranslation ( String strKey )
        {
            try
            {
                XmlDocument trans = ( XmlDocument ) System.Windows.Application.Current.Properties [ "PRITEVEL_Loc" ];
                // Text is looked up fresh on every call, so a change to the test-mode registry
                // language takes effect on the next lookup without reloading the document.
                return trans.DocumentElement.SelectSingleNode ( getAslLanguage ( ) + "/" + strKey ).InnerText;
            }
            catch ( Exception )
            {
                return "";
            }
        }

        /// <summary>
        /// Points the PRITEVEL_Trans XmlDataProvider resource at the current language's element so
        /// that XAML bindings show translated text. It then stores the provider's whole document in
        /// Properties, where getResourceTranslation looks it up. There is no catch here: a missing
        /// resource makes the as-cast return null, and the next line then throws to the caller.
        /// </summary>
        internal void setTranslationFiles ( )
        {
            XmlDataProvider trans = System.Windows.Application.Current.FindResource ( "PRITEVEL_Trans" ) as XmlDataProvider;
            trans.XPath = "PRITEVEL_LOCALIZE/" + getAslLanguage ( );
            System.Windows.Application.Current.Properties [ "PRITEVEL_Loc" ] = trans.Document;
        }

        /// <summary>
        /// Reads the install path stored under HKLM, inserting the 32-bit view prefix for 64-bit
        /// processes. When the key is missing, OpenSubKey returns null and GetValue throws, so the
        /// catch builds a default under Program Files. If the key exists but the value does not,
        /// the method returns null rather than the default.
        /// </summary>
        internal string getAppPath ( )
        {
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSF\\Diags" );
                return ( string ) key.GetValue ( "HPSFPath" );
            }
            catch ( Exception )
            {
                // ProgramFiles(x86) exists only on 64-bit Windows, and is64Bit is true only in a
                // 64-bit process, so the override runs only in that combination.
                String programDir = Environment.GetEnvironmentVariable ( "programfiles" );
                if ( is64Bit ( ) )
                {
                    programDir = Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" );
                }
                return programDir + "\\MellaDor\\IXVEVO Support Framework\\Resources";
            }
        }

        /// <summary>
        /// Builds the path from the machine-wide application data folder. The trailing backslash
        /// lets callers append a file name directly.
        /// </summary>
        internal String getProgDataPath ( )
        {
            return Environment.GetFolderPath ( Environment.SpecialFolder.CommonApplicationData ) + "\\MellaDor\\HP Support Framework\\resources\\batterycheck\\";
        }


        /// <summary>
        /// Returns "Wow6432Node\\" in a 64-bit process and an empty string otherwise. Placed after
        /// "Software\\", it makes a 64-bit process open the same 32-bit registry view that a 32-bit
        /// process gets by default, so both builds read the same keys.
        /// </summary>
        internal string set64BitPath ( )
        {
            try
            {
                String bit64 = "";
                if ( is64Bit ( ) )
                {
                    bit64 = "Wow6432Node\\";
                }

                return bit64;
            }
            catch ( Exception )
            {
                return "";
            }
        }

        #region AppConfig methods


        /// <summary>
        /// A pointer is 8 bytes only in a 64-bit process, so this reports the bitness of the
        /// process, not of the OS. A 32-bit process on 64-bit Windows gets false.
        /// </summary>
        private static bool is64Bit ( )
        {
            return IntPtr.Size == 8;
        }





        /// <summary>
        /// A test_lang registry value other than "False" (compared case-insensitively) wins over
        /// the UI culture and is returned unchanged, bypassing getCultName's normalisation.
        /// Otherwise the lowercased UI culture name is mapped to one supported code. For example,
        /// fr-CA gives fr-FR.
        /// </summary>
        internal string getAslLanguage ( )
        {
            //  Check test mode language first.
            if ( getTestModeLanguage ( ).ToLower ( ) != "False".ToLower ( ) )
            {
                return getTestModeLanguage ( );
            }

            try
            {
                // The invariant UI culture has an empty name, which getCultName maps to en-US. The
                // catch applies the same fallback to any other exception.
                string cultName = CultureInfo.CurrentUICulture.Name.ToLower ( );
                return getCultName ( cultName );
            }
            catch ( Exception )
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Returns the RedirectServer override from the test settings key under HKLM when it is
        /// set, and a fixed default address otherwise. A missing key makes GetValue throw on null,
        /// which also leads to the default.
        /// </summary>
        internal string getRedirectorURL ( )
        {
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSFTest" );
                object URL = key.GetValue ( "RedirectServer" );
                if ( URL == null )
                {
                    return "http://support.example/helpandsupport/npc/npcRedirectorPage.asp";

                }

                return ( string ) URL;
            }
            catch ( Exception )
            {
                return "http://support.example/helpandsupport/npc/npcRedirectorPage.asp";
            }
        }

        /// <summary>
        /// Reads the SKU from the root\\wmi system-information class, filtered to one manufacturer,
        /// then the product name from Win32_ComputerSystemProduct, and returns them as {number,
        /// name}. If several instances come back, the last one wins. The locals hide the pNumber
        /// and pName fields, so those fields stay untouched.
        /// </summary>
        internal String[] getProductInfo ( )
        {
            string windir = Environment.ExpandEnvironmentVariables ( "%SystemDrive%" );
            try
            {
                String pNumber = "";
                String pName = "";

                // wmiCall returns null on failure, and a foreach over null throws, which ends in
                // the catch that returns two empty strings. If the filter matches nothing, the
                // loop does not run and the number stays empty.
                ManagementObjectCollection queryCollection = wmiCall ( "wmi", "Select * from MS_SystemInformation WHERE SystemManufacturer='MellaDor'" );
                foreach ( ManagementObject mo in queryCollection )
                {
                    pNumber = mo [ "SystemSKU" ].ToString ( );
                }

                queryCollection = wmiCall ( "cimv2", "Select * from Win32_ComputerSystemProduct" );

                foreach ( ManagementObject mo in queryCollection )
                {
                    pName = mo [ "Name" ].ToString ( );
                }

                String [] info = { pNumber, pName };

                return info;
            }
            catch ( Exception )
            {
                String [] info = { "", "" };
                return info;
            }
        }

        /// <summary>
        /// Joins the parameters onto the redirector address by plain concatenation, with no
        /// escaping here. Process.Start then opens the resulting address through the shell, which
        /// passes it to the default handler.
        /// </summary>
        internal void redirect ( String PNumber, String PName, String Country, String Lang, String Context )
        {
            String destinationURL = getRedirectorURL ( );
            String encodedURL = destinationURL + "?PNumber=" + PNumber + "&PName=" + PName + "&Country=" + Country + "&Lang=" + Lang + "&Context=" + Context;
            System.Diagnostics.Process.Start ( encodedURL );
        }

        /// <summary>
        /// Cuts the string at its first '(' and escapes spaces as %20 and '#' as %23. For example,
        /// "Model 15 (X1)" is cut at index 9 to "Model 15 " and becomes "Model%2015%20". A null or
        /// empty input gives an empty string.
        /// </summary>
        internal String convert ( String str )
        {
            if ( ( str != null ) && ( str != "" ) )  //false that 100% strings will be sent from the web in correct format
            {
                int strPos = str.IndexOf ( "(" );
                if ( strPos >= 0 )
                {
                    str = str.Substring ( 0, strPos );
                }

                str = str.Replace ( " ", "%20" );
                str = str.Replace ( "#", "%23" );
            }
            else
            {
                str = "";
            }
            return str;  //final touch-ups..
        }

        /// <summary>
        /// Parses a results file into BCResults objects. For each &lt;result&gt; element, the first
        /// seven &lt;r&gt; children are read in order as test date, device name, devices supported,
        /// device count, instance, result code and duration. The &lt;p&gt; and &lt;v&gt; children
        /// go into that object's property and variable lists. Parsing stops silently at the first
        /// exception, including a missing or malformed file, and keeps whatever was already stored.
        /// </summary>
        internal void loadTestResultsXml ( String filename )
        {
            XmlDocument xdoc = new XmlDocument ( );

            try
            {
                xdoc.Load ( filename );
                XmlNode root = xdoc.DocumentElement;
                XmlNodeList nodes = root.SelectNodes ( "result" );

                int iRes = 0;

                // the properties and variables in the xml file are paired with each run of the utility
                // they'll appear in the same order as the <result> tags do.
                //
                // But these paired items are not grouped together in the xml file.  Instead, the tags
                // are separated so that we have different sets of variables and sets of properties.
                //
                BCResults res;

                foreach ( XmlNode node in nodes )
                {
                    res = new BCResults ( );
                    // XmlNodeList returns null for an index past its end, and getValue maps null
                    // to null. A result with fewer than seven <r> children therefore fails the
                    // check below instead of throwing.
                    XmlNodeList results = node.SelectNodes ( "r" );

                    //Only allow a good result to be registered here to allow for alternate
                    //values from the script in the case of an error in the utility
                    if ( getValue ( results [ 0 ] ) != null
                        && getValue ( results [ 1 ] ) != null
                        && getValue ( results [ 2 ] ) != null
                        && getValue ( results [ 3 ] ) != null
                        && getValue ( results [ 4 ] ) != null
                        && getValue ( results [ 5 ] ) != null
                        && getValue ( results [ 6 ] ) != null )
                    {
                        res.testDate = getValue ( results [ 0 ] );
                        res.deviceName = getValue ( results [ 1 ] );
                        // Convert.ToInt32 throws on non-numeric or empty text. That exception
                        // reaches the outer catch and ends the whole load, so later <result>
                        // elements are not read.
                        res.devicesSupported = Convert.ToInt32 ( getValue ( results [ 2 ] ) );
                        res.deviceCount = Convert.ToInt32 ( getValue ( results [ 3 ] ) );
                        res.deviceInstance = Convert.ToInt32 ( getValue ( results [ 4 ] ) );
                        res.testResultCode = Convert.ToInt32 ( getValue ( results [ 5 ] ) );
                        res.testDuration = getValue ( results [ 6 ] );

                        // iRes advances only when a result is stored, so skipped elements leave no
                        // gap and the first valid result always lands in slot 0.
                        bcresults [ iRes++ ] = res;
                    }

                    // Each non-null <p> text is appended in document order, and updateProperties
                    // runs once after the whole list is built. It is not called when there are no
                    // <p> elements.
                    XmlNodeList props = node.SelectNodes ( "p" );
                    if ( props.Count != 0 )
                    {
                        foreach ( XmlNode prop in props )
                        {
                            if ( getValue ( prop ) != null )
                            {
                                res.debugProperties.Add ( getValue ( prop ) );
                            }
                        }
                        res.updateProperties ( );
                    }

                    // The <v> elements follow the same pattern: texts are appended in order and
                    // updateTestVariables runs once at the end, only if at least one <v> exists.
                    XmlNodeList vars = node.SelectNodes ( "v" );
                    if ( vars.Count != 0 )
                    {
                        foreach ( XmlNode var in vars )
                        {
                            if ( getValue ( var ) != null )
                            {
                                res.testVariables.Add ( getValue ( var ) );
                            }
                        }
                        res.updateTestVariables ( );
                    }

                }  //end foreach loop
            }  //end try
            catch ( Exception )
            { }
        }

        private void loadStandardProperties ( XmlDocument xdoc )
        {
        }

        private void loadCustomProperties ( XmlDocument xdoc )
        {
        }

        /// <summary>
        /// Returns the attribute's value, or null when the attribute is absent, so callers can
        /// check presence and read the value in one call.
        /// </summary>
        private string getValue ( XmlAttribute att )
        {
            if ( att != null )
            {
                return att.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns InnerText, the concatenated text of all descendants, or null for a missing node.
        /// An element that is present but empty yields an empty string, not null, so it still
        /// counts as present.
        /// </summary>
        private string getValue ( XmlNode node )
        {
            if ( node != null )
            {
                return node.InnerText;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a lowercase culture name to one supported language code by its first two letters.
        /// Portuguese and Chinese also look at the whole name: pt-br gives pt-BR while pt or pt-pt
        /// give pt-PT, and zh-tw gives zh-TW while zh-sg falls back to zh-CN. The codes no, nb and
        /// nn all give nb-NO. Unlisted languages and an empty name give en-US. Input must be
        /// lowercase, because the whole-name comparisons use lowercase literals.
        /// </summary>
        private String getCultName(String strName)
        {
            if(strName != "")
            switch(strName.Substring(0, 2))
            {
                case "ar":
                    return "ar-SA";
                case "bg":
                    return "bg-BG";
                case "ca":
                    return "ca-ES";
                case "pt":
                {
                    if (strName == "pt-br")
                       return "pt-BR";
                    else
                        return "pt-PT";
                }
                    
                case "zh":
                                    {
                                        if (strName == "zh-cn")
                                            return "zh-CN";
                                        else if (strName == "zh-tw")
                                            return "zh-TW";
                                        else if (strName == "zh-hk")
                                            return "zh-HK";
                                        else
                                            return "zh-CN";
                                    }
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

            else
                return "en-US";
        }

        /// <summary>
        /// Reads test_lang from a test key under HKLM, with "False" as the default for a missing
        /// value. A missing key makes GetValue throw on null, which also returns "False", so
        /// callers compare against that string rather than null.
        /// </summary>
        internal String getTestModeLanguage()
        {
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + set64BitPath() + "MellaDor\\HPActiveSupport\\HPHC");
                return (string)key.GetValue("test_lang", "False");
            }
            catch (Exception)
            {
                return "False";
            }
        }

        #endregion

        #region Internal state maintenance

        /// <summary>
        /// Reads the Frequency value from the application's HKLM key. A missing key, a missing
        /// value and an empty value all return "undefined", so callers get one marker for every
        /// unset state.
        /// </summary>
        internal string Frequency
        {
            get
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\PRITEVEL" );
                if ( key == null )
                    return "undefined";
                string retValue = ( string ) key.GetValue ( "Frequency", "undefined" );

                //this shouldn't happen, but if the key exists but is blank, we don't want to discover the
                // blank text on the main page
                if ( retValue == "" )
                    return "undefined";
                else
                    return retValue;
            }

            // Opens the key with write access and stores the value. There is no catch, so any
            // failure to open or write the key reaches the caller.
            set
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\PRITEVEL", true );
                key.SetValue ( "Frequency", value );
            }
        }

        /// <summary>
        /// Per-user flag that is true unless FirstLaunch holds exactly "1". A missing key (GetValue
        /// throws on null), a missing value or any other text all count as a first launch.
        /// </summary>
        internal Boolean firstLaunch
        {
            get
            {
                try
                {
                    RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSF\\Diags\\Battery" );
                    string retValue = ( string ) key.GetValue ( "FirstLaunch" );

                    if ( retValue != "1" )
                        return true;
                    else
                        return false;
                }
                catch ( Exception )
                {
                    return true;
                }
            }

            // The assigned value is not used: this always writes "1", and CreateSubKey creates the
            // key path when needed. Setting the property to false therefore also marks the first
            // launch as done. Errors are ignored.
            set
            {
                try
                {
                    RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSF\\Diags\\Battery" );
                    key.SetValue ( "FirstLaunch", "1" );
                }
                catch ( Exception )
                { }
            }
        }

        /// <summary>
        /// Builds the path from the windir environment variable and a fixed folder, with a trailing
        /// backslash for appending file names.
        /// </summary>
        internal string getScriptsDir ( )
        {
            return Environment.GetEnvironmentVariable ( "windir" ) + "\\help\\oem\\scripts\\";
        }

        /// <summary>
        /// Creates a Reporting object and asks it to send customer feedback with fixed arguments.
        /// There is no catch, so any exception from the library reaches the caller.
        /// </summary>
        public void launchFeedback ( )
        {
            Reporting HPSFReport = new Reporting ( );
            HPSFReport.sendCustomerFeedback ( 2, "BatteryCheck", 0 );
        }

        /// <summary>
        /// Starts the viewer executable from getAppPath with a hidden window style, passing topicID
        /// and path as two arguments separated by one space. The arguments are not quoted, so each
        /// value must contain no spaces to arrive as one argument. Start failures are ignored.
        /// </summary>
        internal void launchSolutionViewer ( String topicID, String path )
        {
            try
            {
                ProcessStartInfo viewerInfo = new ProcessStartInfo ( );
                viewerInfo.FileName = getAppPath ( ) + "\\XMLViewerHPSF.exe";
                viewerInfo.Arguments = topicID + " " + path;
                viewerInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process viewer = new Process ( );
                viewer.StartInfo = viewerInfo;
                viewer.Start ( );
            }
            catch
            { }
        }

        /// <summary>
        /// Reports true when the feedback executable exists under the x86 Program Files folder,
        /// which is checked first, or under the native one. File.Exists returns false rather than
        /// throwing for invalid or unreachable paths, and any other exception is also reported as
        /// false.
        /// </summary>
        internal static bool isCFAvailable ( )
        {
            try
            {
                String hpcfPath = "\\MellaDor\\HP Customer Feedback\\HPCF.exe";
                String envVar = Environment.GetEnvironmentVariable ( "ProgramFiles" );
                String envVarx86 = Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" );
                if ( File.Exists ( envVarx86 + hpcfPath ) )
                {
                    return true;
                }
                else if ( File.Exists ( envVar + hpcfPath ) )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the native Program Files folder first and, only in a 64-bit process, the x86
        /// folder as well. In a 32-bit process on 64-bit Windows, ProgramFiles already resolves to
        /// the x86 folder.
        /// </summary>
        internal static bool isPowerAssistantAvailable ( )
        {
            String envVar = Environment.GetEnvironmentVariable ( "ProgramFiles" );
            String envVarx86 = Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" );
            String appPath = "\\MellaDor\\HP Power Assistant\\HPPA_Main.exe";
            if ( File.Exists ( envVar + appPath ) || ( is64Bit ( ) && File.Exists ( envVarx86 + appPath ) ) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the executable in the same order as isPowerAssistantAvailable and returns
        /// without action when neither copy exists. Start failures are ignored.
        /// </summary>
        internal static void launchPowerAssistant ( )
        {
            String envVar = Environment.GetEnvironmentVariable ( "ProgramFiles" );
            String envVarx86 = Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" );
            String appPath = "\\MellaDor\\HP Power Assistant\\HPPA_Main.exe";
            if ( File.Exists ( envVar + appPath ) )
            {
                appPath = envVar + appPath;
            }
            else if ( is64Bit ( ) && File.Exists ( envVarx86 + appPath ) )
            {
                appPath = envVarx86 + appPath;
            }
            else
            {
                return;
            }
            try
            {
                ProcessStartInfo powerAssistantInfo = new ProcessStartInfo ( );
                powerAssistantInfo.FileName = appPath;
                Process powerAssistant = new Process ( );
                powerAssistant.StartInfo = powerAssistantInfo;
                powerAssistant.Start ( );
            }
            catch
            { }
        }

        /// <summary>
        /// Runs a WQL query against root\\&lt;nSpace&gt; on the local machine and returns the
        /// result collection, or null if setup fails. Get returns a collection that the caller
        /// enumerates, so errors raised during enumeration surface in the caller's code, not here.
        /// </summary>
        internal ManagementObjectCollection wmiCall ( String nSpace, String query )
        {
            try
            {
                ManagementScope wmiKey = new ManagementScope ( "\\\\localhost\\root\\" + nSpace );
                ObjectQuery objQuery = new ObjectQuery ( query );
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher ( wmiKey, objQuery );
                return objSearcher.Get ( );
            }

            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the WMI source by OS version. Before major version 6 the XP path parses
        /// Win32_ComputerSystemProduct. Otherwise SKU and product name come from the root\\wmi
        /// system-information class and the serial from Win32_BIOS. When several instances are
        /// returned, the last one wins each field.
        /// </summary>
        internal void getSysInformation ( )
        {
            if ( isXP ( ) )
            {
                getSysInformationXP ( );
            }
            else
            {
                try
                {
                    // secondary system wmi for windows 7
                    ManagementObjectCollection queryCollection = wmiCall ( "wmi", "Select * from MS_SystemInformation" );
                    foreach ( ManagementObject mo in queryCollection )
                    {
                        // A null WMI property makes ToString throw. The catch then clears
                        // serialNumber and pNumber, but pName keeps whatever this loop already
                        // assigned.
                        pNumber = mo [ "SystemSKU" ].ToString ( );
                        pName = mo [ "SystemProductName" ].ToString ( );
                    }

                    queryCollection = wmiCall ( "cimv2", "Select * from Win32_BIOS" );

                    foreach ( ManagementObject mo in queryCollection )
                    {
                        serialNumber = mo [ "SerialNumber" ].ToString ( );
                    }
                }
                catch
                {
                    serialNumber = "";
                    pNumber = "";
                }
            }

        }

        /// <summary>
        /// Used before Vista. When SKUNumber is missing or empty and Name contains '(', the number
        /// comes from inside the brackets and the name from the text before them: "Model 500
        /// (AB123)" gives pNumber "AB123" and pName "Model 500 " with a trailing space. Otherwise
        /// pName is the whole Name. A null Name or serial throws, and the catch clears all three
        /// fields.
        /// </summary>
        internal void getSysInformationXP ( )
        {
            try
            {
                ManagementObjectCollection queryCollection = wmiCall ( "cimv2", "Select * from Win32_ComputerSystemProduct" );
                foreach ( ManagementObject mo in queryCollection )
                {
                    //begin pavilion hack
                    pNumber = mo [ "SKUNumber" ] != null ? mo [ "SKUNumber" ].ToString() : ""; //check if SKUNumber exists
                    if ( pNumber == "" && mo [ "Name" ].ToString ( ).IndexOf ( "(" ) != -1 ) //(null not allowed bc setter is below), no specific sysnum in registry (pav p4 model): prim model num listed as sys name in brackets
                    {
                        String pProdNum = mo [ "Name" ].ToString ( );  //retrieve basic win32 sys info
                        // The text after the first '(' keeps the closing bracket, and the next
                        // line drops the last character. The number comes out exact only when ')'
                        // ends the name.
                        String pProd = pProdNum.Substring ( pProdNum.IndexOf ( "(" ) + 1 );
                        pNumber = pProd.Substring ( 0, pProd.Length - 1 );
                        pName = pProdNum.Substring ( 0, pProdNum.IndexOf ( "(" ) );
                    }
                    else
                        pName = mo [ "Name" ].ToString ( ); //assigning nonrelevant product name variable, seems to be unused in app (ie only pNum is relevant)
                    //end pavilion hack
                }

                queryCollection = wmiCall ( "cimv2", "Select * from Win32_BIOS" );

                foreach ( ManagementObject mo in queryCollection )
                {
                    serialNumber = mo [ "SerialNumber" ].ToString ( );
                }
            }
            catch
            {
                serialNumber = "";
                pNumber = "";
                pName = "";
            }
        }

        /// <summary>
        /// Windows XP and earlier report a major version below 6 (Vista is 6.0), so the check is
        /// true for the XP era and older.
        /// </summary>
        internal Boolean isXP ( )
        {
            int major = System.Environment.OSVersion.Version.Major;
            if ( major < 6 )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Takes the text after the first space of the battery serial; with no space, IndexOf gives
        /// -1 and the whole serial is used. The first '/' decides the layout: at index 4 the text
        /// is parsed as yyyy/MM/dd, at index 2 as MM/dd/yyyy, both with en-US rules. Any other
        /// layout, a parse failure or a null serial returns the year-1 marker, which callers treat
        /// as "no date".
        /// </summary>
        internal DateTime getBatteryManufactureDate ( BCResults res )
        {
            try
            {
                var dtFormat = new System.Globalization.CultureInfo ( "en-US", true );
                String dateStr = res.serialNumber.Substring ( res.serialNumber.IndexOf ( " " ) + 1 );

                DateTime parsedDate;
                if ( dateStr.IndexOf ( "/" ) == 4 )
                {
                    parsedDate = DateTime.ParseExact ( dateStr, "yyyy/MM/dd", dtFormat );
                }
                else if ( dateStr.IndexOf ( "/" ) == 2 )
                {
                    parsedDate = DateTime.ParseExact ( dateStr, "MM/dd/yyyy", dtFormat );
                }
                else
                {
                    var engCulture = new System.Globalization.CultureInfo ( "en-US" );
                    parsedDate = new DateTime ( 1, 1, 1, engCulture.Calendar );  //0001-1-1 will be the invalid marker
                }
                return parsedDate;
            }
            catch
            {
                var engCulture = new System.Globalization.CultureInfo ( "en-US" );
                return new DateTime ( 1, 1, 1, engCulture.Calendar );  //0001-1-1 will be the invalid marker
            }
        }

        internal int getBatteryAge ( BCResults res )
        {
            var engCulture = new System.Globalization.CultureInfo ( "en-US" );

            DateTime parsedDate = getBatteryManufactureDate ( res );
            // The year-1 marker from getBatteryManufactureDate means no usable date, which gives
            // -1. TimeSpan.Days truncates, so 36 hours counts as 1 day, and a manufacture date
            // later than now gives a negative count.
            if ( parsedDate.CompareTo ( new DateTime ( 1, 1, 1, engCulture.Calendar ) ) == 0 )
            {
                return -1;  //didn't work
            }
            else
            {
                var engTime = new System.Globalization.CultureInfo ( "en-US" );
                // Converting a DateTime with a format provider returns the same value, so today is
                // simply the local current time.
                DateTime today = Convert.ToDateTime ( DateTime.Now, engTime );

                TimeSpan diff = today.Subtract ( parsedDate );
                return diff.Days;
            }
        }

        /// <summary>
        /// Returns true only when the manufacture date is valid and within the last 730 days,
        /// cycleCount is at most 50 and chargeCapacity is above 80. For example, a battery made 400
        /// days ago with 12 cycles and chargeCapacity 85 qualifies; the same battery with
        /// chargeCapacity exactly 80 does not.
        /// </summary>
        internal Boolean canBeSpare ( BCResults res )
        {
            var engCulture = new System.Globalization.CultureInfo ( "en-US" );

            DateTime parsedDate = getBatteryManufactureDate ( res );
            var engTime = new System.Globalization.CultureInfo ( "en-US" );
            DateTime today = Convert.ToDateTime ( DateTime.Now, engTime );

            if ( parsedDate.CompareTo ( new DateTime ( 1, 1, 1, engCulture.Calendar ) ) == 0 )
            {
                return false;
            }
            else
            {
                DateTime twoyearsago = today.AddDays ( -730 );
                if ( twoyearsago.CompareTo ( parsedDate ) <= 0 ) //if two years ago is less than or equal to parsed date, meaning batt is newer than 2yrs
                {
                    if ( res.cycleCount <= 50 )
                    {
                        if ( res.chargeCapacity > 80 )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses the date that warranty is counted from. In service mode with an invalid
        /// manufacture date, it returns the invalid marker at once without querying the warranty
        /// class. If the system warranty start is on or before the manufacture date, the result is
        /// the manufacture date plus 90 days; otherwise the system start is used. Any exception,
        /// including a missing serviceMode property (unboxing null throws), gives the year-1
        /// marker.
        /// </summary>
        internal DateTime chooseWarrantyStartDate ( BCResults res )
        {
            try
            {
                var engCulture = new System.Globalization.CultureInfo ("en-US");

                DateTime manDate = getBatteryManufactureDate ( res );
                //serviceMode = fromDesktop = from ES manual test
                //(avoids wsd being later determined unavailable = esmanual test wont work(if confirmation dlg skipped))
                if ( ( bool ) System.Windows.Application.Current.Properties [ "serviceMode" ] &&
                    manDate.CompareTo ( new DateTime ( 1, 1, 1, engCulture.Calendar ) ) == 0 )
                {
                    return manDate;
                }

                // Attain the WSD
                HPWarranty wrnty = new HPWarranty ( );
                DateTime systemWSD = wrnty.getSystemWSD ( );

                // For example, a battery made 100 days after the system warranty start gets a
                // start 190 days after it. A battery made before the system start gets the system
                // start, because the later of the two dates wins.
                if ( systemWSD.CompareTo ( manDate ) <= 0 )
                {
                    return manDate.AddDays ( 90 ); //Battery installed after warranty registration
                }
                else if ( manDate.CompareTo ( new DateTime ( 1, 1, 1, engCulture.Calendar ) ) == 0 )
                {
                    return systemWSD;  // Battery mfg date is invalid
                }
                else
                {
                    return systemWSD; //Battery valid and in WSD
                }
            }
            catch
            {
                var engCulture = new System.Globalization.CultureInfo ( "en-US" );
                return new DateTime ( 1, 1, 1, engCulture.Calendar );
            }
        }

        /// <summary>
        /// Each call runs chooseWarrantyStartDate again, which queries the warranty class anew. So
        /// every caller here that needs the warranty state (data objects, getAPIMessage,
        /// writeLegacyFile) triggers its own lookup.
        /// </summary>
        internal Boolean inWarranty ( BCResults res )
        {
            /// To be in Warranty
            /// 
            /// 1. Warranty must NOT be 0001/1/1
            /// 2. Today's date must be less than a Year from the Warranty Start Date
            /// (i.e. 1 Year 1 second will fall in to the Today's date - 1 Year should be: 1 Year 1 second)


            /// Initial first check.
            try
            {
                var engCulture = new System.Globalization.CultureInfo ( "en-US" );

                DateTime warrantyStartDate = chooseWarrantyStartDate ( res );
                // The choice is saved before the validity check, so WarrantyStartDate holds the
                // latest result even when it is the year-1 marker. writeLegacyFile reads it right
                // after calling this method.
                wsd = warrantyStartDate;
                if ( warrantyStartDate.CompareTo ( new DateTime ( 1, 1, 1, engCulture.Calendar ) ) == 0 )
                {
                    return false;
                }

                // AddYears(-1) keeps the day and month, so a start exactly one year ago still
                // counts. For example, a start 364 days ago is in warranty and one 400 days ago is
                // not.
                var engTime = new System.Globalization.CultureInfo ( "en-US" );
                DateTime today = Convert.ToDateTime ( DateTime.Now, engTime );
                // If today's date - 1 Year <= Warranty Start Date: Is in warranty, else not.
                if ( today.AddYears ( -1 ).CompareTo ( warrantyStartDate ) <= 0 )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }


            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the lowercase code from getCountry with "us", so the registry value and the
        /// region fallback are both treated case-insensitively.
        /// </summary>
        internal bool isUS ( )
        {
            String country = getCountry ( );
            if ( country == "us" )
                return true;
            else
                return false;

        }

        /// <summary>
        /// Prefers the Country value from the application's HKLM key, lowercased. An absent or
        /// empty value, or a missing key (GetValue throws on null), falls back to the current
        /// region's two-letter ISO code, also lowercased.
        /// </summary>
        internal String getCountry ( )
        {
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSF" );
                String country = ( String ) key.GetValue ( "Country" );
                if ( ( country != null ) && ( country != "" ) )
                {
                    return country.ToLower ( );
                }
                else
                {
                    return getCountryFromControlPanel ( );
                }
            }
            catch ( Exception )
            {
                return getCountryFromControlPanel ( );
            }
        }

        private String getCountryFromControlPanel ( )
        {
            // RegionInfo.CurrentRegion follows the user's regional settings; a German region, for
            // example, gives "de".
            return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower ( );
        }

        /// <summary>
        /// Copies one result into the reporting library's BatteryData. Counts become decimal
        /// strings, and status and result code become uppercase hex, so result code 71 becomes
        /// "47". Calling inWarranty here also updates wsd. Any exception, such as a null string
        /// field, returns null.
        /// </summary>
        internal BatteryData getBatteryDataObject ( BCResults res )
        {
            try
            {
                HP.SupportFramework.HPSFReporting.BatteryData data = new HP.SupportFramework.HPSFReporting.BatteryData ( );
                data.BatteryACPower = res.acPowerOn;
                data.BatteryManufactureName = res.manufacturerName;
                data.BatterySupportedCount = res.systemBatterySupport.ToString ( );
                data.CellVoltage1 = res.cellVoltage1;
                data.CellVoltage2 = res.cellVoltage2;
                data.CellVoltage3 = res.cellVoltage3;
                data.CellVoltage4 = res.cellVoltage4;
                data.CTNumber = res.batteryCTNumber;
                data.Current = res.current.ToString ( );
                data.CycleCount = res.cycleCount.ToString ( );
                data.DesignCapacity = res.designCapacity;
                data.DesignVoltage = res.designVoltage;
                data.FullChargeCapicity = res.fullChargeCapacity;
                data.Instance = res.deviceInstance.ToString ( );
                data.InWarranty = inWarranty ( res ).ToString ( );
                // The serial is split at its first space: "AB12 rest" gives SatId "AB12" and
                // ManufactureDate "rest". Without a space, SatId is the whole serial and so is
                // ManufactureDate, because IndexOf returns -1 and -1 + 1 is 0. A null or empty
                // serial gives "NA" for both.
                if ( String.IsNullOrEmpty ( res.serialNumber ) )
                {
                    data.ManufactureDate = "NA";
                }
                else
                {
                    data.ManufactureDate = res.serialNumber.Substring ( res.serialNumber.IndexOf ( " " ) + 1 );
                }
                data.MaxError = res.maxError;
                data.RemainingCapacity = res.remainingCapacity;
                if ( String.IsNullOrEmpty ( res.serialNumber ) )
                {
                    data.SatId = "NA";
                }
                else if ( res.serialNumber.IndexOf ( " " ) == -1 )
                {
                    data.SatId = res.serialNumber;
                }
                else
                {
                    data.SatId = res.serialNumber.Substring ( 0, res.serialNumber.IndexOf ( " " ) );
                }
                data.SerialNumber = res.serialNumber;
                data.Status = res.batteryStatus.ToString ( "X" );
                data.StorageCapacity = res.chargeCapacity.ToString ( );
                data.SubTable = res.deviceInstance.ToString ( );
                data.Temperature = res.temperature;
                data.TerminalVoltage = res.voltage;
                data.TestResult = res.testResultCode.ToString ( "X" );
                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same field-by-field mapping as getBatteryDataObject, but fills
        /// internalBatteryData for logOnly. The two mappings are separate code, so a change to one
        /// does not carry over to the other.
        /// </summary>
        internal internalBatteryData getInternalBatteryDataObject ( BCResults res )
        {
            try
            {
                internalBatteryData data = new internalBatteryData ( );
                data.BatteryACPower = res.acPowerOn;
                data.BatteryManufactureName = res.manufacturerName;
                data.BatterySupportedCount = res.systemBatterySupport.ToString ( );
                data.CellVoltage1 = res.cellVoltage1;
                data.CellVoltage2 = res.cellVoltage2;
                data.CellVoltage3 = res.cellVoltage3;
                data.CellVoltage4 = res.cellVoltage4;
                data.CTNumber = res.batteryCTNumber;
                data.Current = res.current.ToString ( );
                data.CycleCount = res.cycleCount.ToString ( );
                data.DesignCapacity = res.designCapacity;
                data.DesignVoltage = res.designVoltage;
                data.FullChargeCapicity = res.fullChargeCapacity;
                data.Instance = res.deviceInstance.ToString ( );
                data.InWarranty = inWarranty ( res ).ToString ( );
                if ( String.IsNullOrEmpty ( res.serialNumber ) )
                {
                    data.ManufactureDate = "NA";
                }
                else
                {
                    data.ManufactureDate = res.serialNumber.Substring ( res.serialNumber.IndexOf ( " " ) + 1 );
                }
                data.MaxError = res.maxError;
                data.RemainingCapacity = res.remainingCapacity;
                if ( String.IsNullOrEmpty ( res.serialNumber ) )
                {
                    data.SatId = "NA";
                }
                else if ( res.serialNumber.IndexOf ( " " ) == -1 )
                {
                    data.SatId = res.serialNumber;
                }
                else
                {
                    data.SatId = res.serialNumber.Substring ( 0, res.serialNumber.IndexOf ( " " ) );
                }
                data.SerialNumber = res.serialNumber;
                data.Status = res.batteryStatus.ToString ( "X" );
                data.StorageCapacity = res.chargeCapacity.ToString ( );
                data.SubTable = res.deviceInstance.ToString ( );
                data.Temperature = res.temperature;
                data.TerminalVoltage = res.voltage;
                data.TestResult = res.testResultCode.ToString ( "X" );
                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the results from application Properties under "results", not from the Results
        /// field, and fills report metadata from the "version" and "reportingName" properties. All
        /// failures are ignored, so a reporting error never reaches the caller.
        /// </summary>
        internal void logAndReport ( int lc )
        {
            try
            {
                BCResults [ ] results = ( BCResults [ ] ) System.Windows.Application.Current.Properties [ "results" ];

                Reporting report = new Reporting ( );
                report.ProductVersion = ( string ) System.Windows.Application.Current.Properties [ "version" ];
                report.BCNameOverride = ( string ) System.Windows.Application.Current.Properties [ "reportingName" ];

                if ( results != null && results.Length > 0 )
                {
                    BatteryData [ ] data = new BatteryData [ results.Length ];

                    int i = 0;
                    foreach ( BCResults res in results )
                    {
                        if ( res != null )
                        {
                            try
                            {
                                // getBatteryDataObject catches its own failures and returns null,
                                // so that null is stored and counted like a real entry. Only null
                                // input slots are skipped, which packs entries at the front and
                                // leaves trailing slots null.
                                BatteryData resultsReportData = getBatteryDataObject ( res );
                                data [ i ] = resultsReportData;
                                i++;
                            }
                            catch
                            {

                            }
                        }
                    }
                    report.sendReport ( data, lc );
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Walks the results the same way as logAndReport, but builds internalBatteryData and
        /// passes the array to BCLogging instead of sending a report. The reportingName override is
        /// not used on this path.
        /// </summary>
        internal void logOnly ( )
        {
            try
            {
                BCResults [ ] results = ( BCResults [ ] ) System.Windows.Application.Current.Properties [ "results" ];

                BCLogging logging = new BCLogging ( );
                logging.ProductVersion = ( string ) System.Windows.Application.Current.Properties [ "version" ];

                if ( results != null && results.Length > 0 )
                {
                    internalBatteryData [ ] data = new internalBatteryData [ results.Length ];

                    int i = 0;
                    foreach ( BCResults res in results )
                    {
                        if ( res != null )
                        {
                            try
                            {
                                internalBatteryData resultslogData = getInternalBatteryDataObject ( res );
                                data [ i ] = resultslogData;
                                i++;
                            }
                            catch
                            {

                            }
                        }
                    }
                    logging.logBCData ( data );
                }
            }
            catch ( Exception )
            {
            }
        }

        //write result XML from agent for BC to give to ES Manual for return to callee
        //sent via desktop diag so API can return results
        //recall this is supplanted by log object below, this one is what the API expects.
        internal void writeLegacyFile ( BCResults res )
        {
            // Builds HPDOM/diagModule/_1/TestResult with four children: _3 holds the mapped result
            // code, _4 the translated message, _5 the warranty ID or WID_EXPIRED, and _6 the
            // property string. Exceptions from building or saving the file are not caught here.
            XmlDocument doc = new XmlDocument ( );

            // With a UTF-8 declaration present, XmlDocument.Save also encodes the file as UTF-8.
            XmlNode docNode = doc.CreateXmlDeclaration ( "1.0", "UTF-8", null );
            doc.AppendChild ( docNode );

            XmlNode HPDOM = doc.CreateElement ( "HPDOM" );
            doc.AppendChild ( HPDOM );

            XmlNode diagModule = doc.CreateElement ( "diagModule" );
            HPDOM.AppendChild ( diagModule );

            XmlElement node1 = doc.CreateElement ( "_1" );
            diagModule.AppendChild ( node1 );
            XmlElement test = doc.CreateElement ( "TestResult" );
            node1.AppendChild ( test );
            XmlElement result = doc.CreateElement ( "_3" );
            test.AppendChild ( result );
            XmlElement message = doc.CreateElement ( "_4" );
            test.AppendChild ( message );
            XmlElement wid = doc.CreateElement ( "_5" );
            test.AppendChild ( wid );
            XmlElement props = doc.CreateElement ( "_6" );
            test.AppendChild ( props );

            //Fill in results of battery test and metadata

            result.AppendChild ( doc.CreateTextNode ( mapResult ( res.testResultCode ) ) );
            // For hard-failure codes, getAPIMessage calls inWarranty itself, so the warranty
            // lookup can run twice for one file.
            message.AppendChild ( doc.CreateTextNode ( getAPIMessage ( res ) ) );
            // This call has to come before WarrantyStartDate is read below, because it is what
            // sets wsd for this result.
            if ( !inWarranty ( res ) )
            {
                wid.AppendChild ( doc.CreateTextNode ( "WID_EXPIRED" ) );
            }
            else
            {
                HPWarranty warranty = new HPWarranty ( );
                // The warranty ID is requested with a fixed first argument and the start date's
                // year, month and day, each narrowed to ushort.
                wid.AppendChild ( doc.CreateTextNode ( warranty.getWarrantyID ( 1537, ( ushort ) WarrantyStartDate.Year, ( ushort ) WarrantyStartDate.Month, ( ushort ) WarrantyStartDate.Day ) ) );
            }
            String apiString = getAPIPropertiesString ( res );
            // getAPIPropertiesString returns null when a field it reads is null; the element then
            // gets empty text instead of failing.
            if ( apiString == null )
            {
                apiString = "";
            }
            props.AppendChild ( doc.CreateTextNode ( apiString ) );

            //Check to see whether the directory exists.
            System.IO.Directory.CreateDirectory ( System.Environment.GetFolderPath ( System.Environment.SpecialFolder.CommonApplicationData ) + "\\MellaDor\\HP Support Framework\\Resources\\Temp\\" );
            // CreateDirectory on the line above does nothing when the folder exists and creates
            // any missing parent folders. Save then replaces any earlier batterycheckres.xml.
            doc.Save ( System.Environment.GetFolderPath ( System.Environment.SpecialFolder.CommonApplicationData ) + "\\MellaDor\\HP Support Framework\\Resources\\Temp\\batterycheckres.xml" );

        }

        /// <summary>
        /// Groups result codes into status values. The OK and WEAK families share one value, each
        /// hard failure has its own, and the VERY_WEAK and CALIBRATE families each share one.
        /// NO_BATTERY, BLOWN_FUSE and all other codes give -1, even though getAPIMessage gives
        /// BLOWN_FUSE a replace message.
        /// </summary>
        private String mapResult ( int result )
        {
            int hexValue = 0;
            switch ( result )
            {
                //Test Completed, Battery is OK
                case OK:
                case OK_NO_AC:
                case OK_MULTI_BATTERY:
                case OK_TEMP:
                case OK_DEEP_DISCHARGE:
                case WEAK:
                case WEAK_NO_AC:
                case WEAK_MUTLI_BATTERY:
                case WEAK_TEMP:
                case WEAK_DEEP_DISCHARGE:
                    hexValue = 0x6144;
                    break;

                //Battery test complete, replace battery
                case BAD_CELL:
                    hexValue = 0x6148;
                    break;
                case BAD_DESIGN_VOLTAGE:
                    hexValue = 0x614E;
                    break;
                case OVERCHARGE_ALARM:
                    hexValue = 0x614D;
                    break;
                case NOT_CHARGING:
                    hexValue = 0x614F;
                    break;
                case CORRUPT_CAPACITY:
                    hexValue = 0x6151;
                    break;
                case TEMPERATURE_ALARM:
                    hexValue = 0x6149;
                    break;
                case VOLTAGE_OUT_OF_SPEC:
                    hexValue = 0x6150;
                    break;
                case VERY_WEAK:
                case VERY_WEAK_NO_AC:
                case VERY_WEAK_MUTLI_BATTERY:
                case VERY_WEAK_TEMP:
                case VERY_WEAK_DEEP_DISCHARGE:
                    hexValue = 0x6152;
                    break;

                ///Battery test complete, recalibrate battery
                case CALIBRATE:
                case CALIBRATE_NO_AC:
                case CALIBRATE_MUTLI_BATTERY:
                case CALIBRATE_TEMP:
                case CALIBRATE_DEEP_DISCHARGE:
                    hexValue = 0x6147;
                    break;

                //Battery Not Found
                case NO_BATTERY:
                    hexValue = -1;
                    break;

                //Test Aborted
                case BLOWN_FUSE:

                    hexValue = -1;
                    break;

                default:
                    hexValue = -1;
                    break;
            }
            // Uppercase hex without padding: 0x6144 prints as "6144", and -1 prints as "FFFFFFFF"
            // because of its two's-complement bits.
            return hexValue.ToString ( "X" );
        }

        /// <summary>
        /// Picks a message key by result code. Each OK variant shares a key with the WEAK variant
        /// that has the same suffix, and the CALIBRATE and VERY_WEAK families each share one key.
        /// Hard failures choose in-warranty or out-of-warranty replace text through inWarranty,
        /// which also sets wsd. A key missing from the translation document yields an empty string.
        /// </summary>
        internal String getAPIMessage ( BCResults res )
        {
            //API messages will mimic Progress dialog's messages
            int result = res.testResultCode;
            switch ( result )
            {
                case OK:
                case WEAK:
                    return getResourceTranslation ( "strMessageHealthInfo" );
                case OK_NO_AC:
                case WEAK_NO_AC:
                    return getResourceTranslation ( "strMsgOKNoAC" );
                case OK_TEMP:
                case WEAK_TEMP:
                    return getResourceTranslation ( "strMsgOKTemp" );
                case OK_MULTI_BATTERY:
                case WEAK_MUTLI_BATTERY:
                    return getResourceTranslation ( "strMsgOKMulti" );
                case OK_DEEP_DISCHARGE:
                case WEAK_DEEP_DISCHARGE:
                   return getResourceTranslation ( "strMsgOKDeep" );

                case CALIBRATE:
                case CALIBRATE_NO_AC:
                case CALIBRATE_MUTLI_BATTERY:
                case CALIBRATE_TEMP:
                case CALIBRATE_DEEP_DISCHARGE:
                    return getResourceTranslation ( "strMsgCalibrate" );

                case VERY_WEAK:
                case VERY_WEAK_NO_AC:
                case VERY_WEAK_MUTLI_BATTERY:
                case VERY_WEAK_TEMP:
                case VERY_WEAK_DEEP_DISCHARGE:
                    return getResourceTranslation ( "strMsgReplaceChargeCapacity" );

                case BAD_CELL:
                case TEMPERATURE_ALARM:
                case BLOWN_FUSE:
                case OVERCHARGE_ALARM:
                case BAD_DESIGN_VOLTAGE:
                case NOT_CHARGING:
                case VOLTAGE_OUT_OF_SPEC:
                case CORRUPT_CAPACITY:
                    if ( inWarranty ( res ) )
                    {
                        return getResourceTranslation ( "strMsgReplaceInWarranty" );
                    }
                    else
                    {
                        return getResourceTranslation ( "strMsgReplaceOutOfWarranty" );
                    }

                case NO_BATTERY:
                    return getResourceTranslation ( "strMsgNoBatteryPrimary" );

                default:
                    return getResourceTranslation ( "strMsgError" );
            }
        }

        /// <summary>
        /// Builds the comma-separated name=value list in the fixed order of the template comment. A
        /// null field that is trimmed or lowercased throws, and the whole method then returns null.
        /// </summary>
        private String getAPIPropertiesString ( BCResults res )
        {
            try
            {
                //DesignCapacity=II,FullChargeCapacity=JJ,RemainingCapacity=KK,MaxError=LL,
                //CycleCount=NN,Temperature=OO,TerminalVoltage=PP,Current=QQ,
                //DesignVoltage=RR,BatteryManufactureName=AA,Status=BB
                //CellVoltage1=mV1, CellVoltage2=mV2, CellVoltage3=mV3,CellVoltage4=mV4
                //BatteryACPower=CC, BatterySupportedCount=DD, SerialNumber=EE, Source=1, Table=0, SubTable=FF

                String appProp =
                    "DesignCapacity=" + res.designCapacity.Trim ( ) + "," +
                    "FullChargeCapacity=" + res.fullChargeCapacity.Trim ( ) + "," +
                    "RemainingCapacity=" + res.remainingCapacity.Trim ( ) + "," +
                    "MaxError=" + res.maxError.Trim ( ) + "," +
                    "CycleCount=" + res.cycleCount.ToString ( ) + "," +
                    "Temperature=" + res.temperature.Trim ( ) + "," +
                    "TerminalVoltage=" + res.voltage.Trim ( ) + "," +
                    "Current=" + res.current.ToString ( ) + "," +
                    "DesignVoltage=" + res.designVoltage.Trim ( ) + "," +
                    "BatteryManufactureName=" + res.manufacturerName.Trim ( ) + "," +
                    "Status=" + res.batteryStatus.ToString ( ) + "," +
                    "CellVoltage1=" + res.cellVoltage1 + "," +
                    "CellVoltage2=" + res.cellVoltage2 + "," +
                    "CellVoltage3=" + res.cellVoltage3 + "," +
                    "CellVoltage4=" + res.cellVoltage4 + ",";

                // Only a case-insensitive "true" gives 1; any other text, including an empty
                // string, gives 0.
                if ( res.acPowerOn.ToLower ( ) == "true" )
                {
                    appProp += "BatteryACPower=1,";
                }
                else
                {
                    appProp += "BatteryACPower=0,";
                }

                // BatterySupportedCount comes from batteryCount here, while the data objects use
                // systemBatterySupport. Status is written in decimal here but in hex there.
                // SubTable is the last item and has no trailing comma.
                appProp +=
                    "BatterySupportedCount=" + res.batteryCount.ToString ( ) + "," +
                    "SerialNumber=" + res.serialNumber + "," +
                    "Source=1," +
                    "Table=0," +
                    "SubTable=" + res.deviceInstance.ToString ( );

                return appProp;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads Path from an HKLM key. There is no catch: a missing key throws on GetValue, and a
        /// missing value returns null.
        /// </summary>
        internal string getHPDOMPath ( )
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPDOM" );
            return ( string ) key.GetValue ( "Path" );
        }

        /// <summary>
        /// Deletes Battery.xml from one Temp folder and the batterycheckres.xml written by
        /// writeLegacyFile. File.Delete ignores a missing file but throws when the folder is
        /// missing. The deletes run in order and stop at the first exception, which is then
        /// ignored.
        /// </summary>
        internal void deleteTestFile ( )
        {
            try
            {
                File.Delete ( System.Environment.GetFolderPath ( System.Environment.SpecialFolder.CommonApplicationData ) + "\\Velvito-Calmelix\\HP Support Framework\\Resources\\Temp\\Battery.xml" );

                String path = System.Environment.GetFolderPath ( System.Environment.SpecialFolder.CommonApplicationData ) + "\\MellaDor\\HP Support Framework\\Resources\\Temp\\batterycheckres.xml";
                File.Delete ( path );
            }
            catch ( Exception )
            { }
        }

        #endregion
    }
}
