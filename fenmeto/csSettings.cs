using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Xml;
using Microsoft.Win32;
using HP.SupportFramework.HPSFReporting;

namespace fenmeto
{
    /// <summary>
    /// Language, translation and path helpers for this program; lookups fall back to defaults
    /// rather than throw, except setTranslationFiles.
    /// </summary>
    class csSettings
    {
        internal Boolean isBidirectionalLanguage ( )
        {
            try
            {
                String lang = getAslLanguage ( );
                return lang.StartsWith ( "ar" ) || lang.StartsWith ( "he" );
            }
            catch ( Exception )
            {
                return false;
            }
        }

        internal string getResourceTranslation ( String strKey )
        {
            try
            {
                XmlDocument trans = ( XmlDocument ) System.Windows.Application.Current.Properties [ "fenmeto_Loc" ];
                return trans.DocumentElement.SelectSingleNode ( getAslLanguage ( ) + "/" + strKey ).InnerText;
            }
            catch ( Exception )
            {
                return "";
            }
        }

        internal void setTranslationFiles ( )
        {
            // "as" yields null for a missing or different resource, and the next line then throws.
            XmlDataProvider trans = System.Windows.Application.Current.FindResource ( "fenmeto_Trans" ) as XmlDataProvider;
            trans.XPath = "fenmeto_LOCALIZE/" + getAslLanguage ( );
            // getResourceTranslation reads this document, so this must run first.
            System.Windows.Application.Current.Properties [ "fenmeto_Loc" ] = trans.Document;
        }

        internal string getAppPath ( )
        {
            try
            {
                // Only a missing key reaches the fallback; an existing key without HPSFPath
                // returns null.
                RegistryKey key = Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPSF\\Diags" );
                return ( string ) key.GetValue ( "HPSFPath" );
            }
            catch ( Exception )
            {
                String programDir = Environment.GetEnvironmentVariable ( "programfiles" );
                if ( is64Bit ( ) )
                {
                    programDir = Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" );
                }
                return programDir + "\\MellaDor\\IXVEVO Support Framework\\Resources";
            }
        }

        internal string set64BitPath ( )
        {
            return is64Bit ( ) ? "Wow6432Node\\" : "";
        }

        private static bool is64Bit ( )
        {
            return IntPtr.Size == 8;
        }

        internal string getAslLanguage ( )
        {
            // Any test_lang other than "false" overrides the UI culture and is used unmapped.
            if ( getTestModeLanguage ( ).ToLower ( ) != "false" )
            {
                return getTestModeLanguage ( );
            }
            try
            {
                return getCultName ( CultureInfo.CurrentUICulture.Name.ToLower ( ) );
            }
            catch ( Exception )
            {
                return "en-US";
            }
        }

        internal String getTestModeLanguage ( )
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey ( "Software\\" + set64BitPath ( ) + "MellaDor\\HPActiveSupport\\HPHC" );
                return ( string ) key.GetValue ( "test_lang", "False" );
            }
            catch ( Exception )
            {
                return "False";
            }
        }

        private String getCultName ( String strName )
        {
            // Null or empty, as for the invariant culture, gives "en-US"; a one-letter name throws
            // and getAslLanguage returns "en-US".
            if ( String.IsNullOrEmpty ( strName ) )
                return "en-US";

            switch ( strName.Substring ( 0, 2 ) )
            {
                case "ar": return "ar-SA";
                case "bg": return "bg-BG";
                // Catalan, Galician and Basque share the Spanish translation.
                case "ca": case "gl": case "eu": case "es": return "es-ES";
                case "pt": return ( strName == "pt-br" ) ? "pt-BR" : "pt-PT";
                case "cs": return "cs-CZ";
                case "da": return "da-DK";
                case "et": return "et-EE";
                case "nl": return "nl-NL";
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
                case "nb": case "no": case "nn": return "nb-NO";
                case "pl": return "pl-PL";
                case "ro": return "ro-RO";
                case "ru": return "ru-RU";
                case "sk": return "sk-SK";
                case "sl": return "sl-SI";
                case "sr": return "sr-BA";
                // Only Hong Kong and Taiwan get their own Chinese; every other region gets zh-CN.
                case "zh": return ( strName == "zh-hk" ) ? "zh-HK" : ( strName == "zh-tw" ) ? "zh-TW" : "zh-CN";
                case "sv": return "sv-SE";
                case "th": return "th-TH";
                case "tr": return "tr-TR";
                case "uk": return "uk-UA";
                default: return "en-US";
            }
        }

        public void launchFeedback ( )
        {
            Reporting HPSFReport = new Reporting ( );
            // The arguments are fixed for this program.
            HPSFReport.sendCustomerFeedback ( 2, "BatteryCheck", 0 );
        }

        internal void launchSolutionViewer ( String topicID, String path )
        {
            try
            {
                ProcessStartInfo viewerInfo = new ProcessStartInfo ( );
                viewerInfo.FileName = getAppPath ( ) + "\\XMLViewerHPSF.exe";
                // Neither argument is quoted, so each must be free of spaces to arrive as one
                // argument.
                viewerInfo.Arguments = topicID + " " + path;
                viewerInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process viewer = new Process ( );
                viewer.StartInfo = viewerInfo;
                // Start failures are swallowed.
                viewer.Start ( );
            }
            catch
            { }
        }

        // HPCF.exe, where Feedback.exe finds it
        internal bool isCFAvailable ( )
        {
            try
            {
                String hpcfPath = "\\Velvito-Calmelix\\IXVEVO Customer Feedback\\HPCF.exe";
                // The x86 folder is checked first; a hit in either folder counts.
                return File.Exists ( Environment.GetEnvironmentVariable ( "ProgramFiles(x86)" ) + hpcfPath )
                    || File.Exists ( Environment.GetEnvironmentVariable ( "ProgramFiles" ) + hpcfPath );
            }
            catch ( Exception )
            {
                return false;
            }
        }
    }
}
