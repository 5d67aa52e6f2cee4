/*
 * Runs a battery diagnostic as either a one-pass state test or a multi-cycle charge/discharge
 * test. Main first checks the signatures of the three native support DLLs. RunBatteryTest then
 * parses options, reads AC status, counts battery slots through WMI, reads and validates each
 * battery, decides whether charge control is usable and dispatches to BatteryStateTest or
 * BatteryChargeTest. Per-battery data travels in three two-slot arrays (XmlDocument, BatteryData,
 * BatteryInfo) that GetBatteryTestData and ParseBatteryData refresh in place. Instance fields hold
 * the mode flags, charge-test tuning and CurrentState, which the control-file check and the Ctrl+C
 * cleanup also read. The charge test saves its state and remaining cycles in the registry so a
 * paused run can resume, and results go to an XML file or to the CDM logging functions.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Security.Principal;
using System.Management;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using hpCasl;

namespace BatteryTest
{
    /// <summary>
    /// One instance, created in Main, carries all run state; the Ctrl+C handler and the static
    /// RunBatteryTest both work through that same instance, so the fields below are shared by every
    /// stage of a run.
    /// </summary>
    class Program
    {
        // Battery Status Word bits
        const ushort BATT_STATUS_OVER_CHARGED_ALARM = 0x8000;
        /// <summary>
        /// Both masks are tested against BatteryInfo.StatusWord: either bit set makes
        /// CheckBatteryAlarms return false and stops the charge test, while BatteryStateTest uses
        /// only the over-temperature bit to derive TempAlarm.
        /// </summary>
        const ushort BATT_STATUS_OVER_TEMP_ALARM = 0x1000;

        /// <summary>
        /// Set by -debug. Options are handled in argument order, so the DebugPrint calls made for
        /// options placed before -debug print nothing; for example "-cycles=3 -debug" shows no
        /// cycle-count message.
        /// </summary>
        private bool DebugMode = false;
        /// <summary>
        /// Becomes true only after ParseTestInputFile has loaded the file; from then on
        /// GetACPowerStatus, GetSupportedBatteryCount, GetBatteryInfo and GetChargeControlStatus
        /// answer from the file data instead of querying the system.
        /// </summary>
        private bool TestMode = false;
        /// <summary>
        /// Set by any argument starting with -cdm; it routes progress, log strings, errors and the
        /// final status to the native CDM functions instead of the console.
        /// </summary>
        private bool CDM_Mode = false;
        /// <summary>
        /// Only the exact text "-subtest=chargetest" (any letter case) selects the charge test; any
        /// other -subtest value, including "statetest", leaves the state test selected.
        /// </summary>
        private bool ChargeTest = false;
        /// <summary>
        /// Decided in RunBatteryTest and possibly cleared later by GetBatteryTestData when a
        /// forced-charge readback does not confirm the command; it gates both the two-battery read
        /// sequence and BatteryChargeTest.
        /// </summary>
        private bool ChargeControlSupported = false;
        /// <summary>
        /// Set to true whenever the charge test puts its battery into forced charge or discharge,
        /// and nothing in the class resets it; while true, GetBatteryTestData skips its
        /// Normal/ForcedCharge toggling so polling does not overwrite the state the test is
        /// holding.
        /// </summary>
        private bool ChargeStateHeld = false;
        /// <summary>
        /// Number of battery slots, set once in RunBatteryTest (2 in test mode); it bounds the
        /// per-battery loops, which index the two-slot arrays from 0 to this count minus one.
        /// </summary>
        private uint SystemBatterySupport = 0;
        /// <summary>
        /// Taken from the -test= argument after the whole argument was lowercased, so the stored
        /// path is all lowercase.
        /// </summary>
        private String TestInputFile;
        /// <summary>
        /// Read from the first ACStatus element of the test file with Convert.ToBoolean, which
        /// accepts "true"/"false" in any letter case.
        /// </summary>
        private bool TestACStatus = false;
        /// <summary>
        /// Read from the first ChargeControl element; in test mode it is both
        /// GetChargeControlStatus's return value and the value GetBatteryTestData restores into
        /// ChargeControlSupported.
        /// </summary>
        private bool TestChargeControl = false;
        /// <summary>
        /// Slot 0 is filled from the device element whose instance is "1", slot 1 from instance
        /// "2"; a slot left null makes GetBatteryInfo report 0x91 for that battery.
        /// </summary>
        private XmlDocument[] TestBatteryXmlData = new XmlDocument[2];

        /// <summary>
        /// These values reach the outside only through HandleTestError, which passes them to
        /// CDM_LogError as decimal strings in CDM mode; outside CDM mode only the message is
        /// printed, and only with -debug.
        /// </summary>
        private enum BatteryTestErrorCodes
        {
            /// <summary>
            /// The only code used before options are parsed; Main pairs it with process exit code
            /// 1.
            /// </summary>
            ERROR_DLL_SIGNING = 831000,
            ERROR_CHARGETEST_AC_REQUIRED = 831001,
            ERROR_CHARGETEST_MULTICHARGE_REQUIRED = 831002,
            ERROR_CHARGETEST_BATTERY_ALARM = 831003,
            ERROR_CHARGETEST_CYCLE_COUNT_FAILURE = 831004,
            ERROR_CHARGETEST_FULL_CHARGE_CAPACITY_FAILURE = 831005,
            ERROR_CHARGETEST_FORCED_DISCHARGE_FAILURE = 831006,
            ERROR_CHARGETEST_FORCED_CHARGE_FAILURE = 831007,
            ERROR_CHARGETEST_NORMAL_OPERATION_FAILURE = 831008,
            ERROR_CHARGETEST_CHARGE_TIMEOUT = 831009,
            ERROR_CHARGETEST_AC_NORMAL_FAILURE = 831010,
            ERROR_CHARGETEST_AC_DISABLE_FAILURE = 831011,
            ERROR_STATETEST_FAILURE = 831012,
            ERROR_CHARGETEST_INVALID_BATTERY_INDEX = 831013,
        }

        /// <summary>
        /// Holds identifying strings and derived flags per battery. ParseBatteryData fills the
        /// strings and RemainingCapacity, RunBatteryTest sets Present, and BatteryStateTest
        /// computes the flags and TestResult; both log writers emit these fields in a fixed order.
        /// </summary>
        private struct BatteryData
        {
            /// <summary>
            /// Set only by RunBatteryTest after the design voltage, design capacity and temperature
            /// checks pass; the log writers omit the detail elements and BatteryStateTest skips the
            /// native test when it is false.
            /// </summary>
            public bool Present;
            public string Manufacturer;
            public string SerialNumber;
            /// <summary>
            /// Written to the logs as the seventeenth detail element; no decision in this class
            /// reads it.
            /// </summary>
            public string CTLabel;
            public ushort CalibrationType;
            public ushort ChargeCapacity;
            public ushort RemainingCapacity;
            public ushort WarrantyLength;
            public bool ChargeTempOk;
            public bool MultiBatteryCharge;
            public bool ChargeTest;
            public bool DeepDischarge;
            public bool FullCharge;
            public bool FullChargeStatus;
            public bool TempAlarm;
            /// <summary>
            /// Either a code produced here (0x90 on failed validation, 0x60/0x91/0x92 from
            /// GetBatteryInfo) or the return value of BatteryFunctionalTest; BatteryStateTest's
            /// final switch decides pass or fail from it.
            /// </summary>
            public uint TestResult;
        }

        /// <summary>
        /// Passed by value to the native BatteryFunctionalTest, so the field order and the ushort
        /// types define the sequential layout the native side receives; reordering, adding or
        /// widening a field changes what the DLL reads.
        /// </summary>
        public struct BatteryInfo
        {
            public ushort CellVoltage1;
            public ushort CellVoltage2;
            public ushort CellVoltage3;
            public ushort CellVoltage4;
            public ushort Current;
            public ushort CycleCount;
            public ushort DesignCapacity;
            public ushort DesignVoltage;
            public ushort FullChargeCapacity;
            public ushort MaxError;
            public ushort StatusWord;
            public ushort Temperature;
            public ushort Voltage;
        }

        /// <summary>
        /// Native libraries behind these declarations load on the first call into them, which is
        /// why Main can check the DLL files' signatures before any of these functions runs.
        /// </summary>
        [DllImport("HpBwcDecode.dll", CharSet = CharSet.Unicode)]
        public static extern ushort SysDiagsBatteryGetCalibrationType(String Manufacturer, String SystemID);
        [DllImport("HpBwcDecode.dll", CharSet = CharSet.Unicode)]
        public static extern ushort SysDiagsBatteryGetWarrantyLength(String Manufacturer, String SystemID);
        /// <summary>
        /// Receives one battery's BatteryInfo by value plus the flags BatteryStateTest derives; its
        /// return becomes TestResult, and any bit within 0xF0 makes the state test retry.
        /// </summary>
        [DllImport("HpBLogic.dll", CharSet = CharSet.Unicode)]
        public static extern ushort BatteryFunctionalTest(BatteryInfo BattInfo, bool ACPowerOn, ushort ChargeCapacity, bool ChargeTest, bool MultiBatteryCharge, bool TempCharge, bool DeepDischarge, bool FullCharge);
        /// <summary>
        /// MarshalAs(LPStr) overrides the attribute's Unicode CharSet, so the text reaches the
        /// native side as a single-byte ANSI string.
        /// </summary>
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_LogString([MarshalAs(UnmanagedType.LPStr)] String ResultString);
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_LogError([MarshalAs(UnmanagedType.LPStr)] String ErrorMessage, [MarshalAs(UnmanagedType.LPStr)] String ErrorCode);
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_LogResult(uint ResultCode);
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_LogStringDebug();
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_UpdatePercentage(uint percent);
        /// <summary>
        /// Takes a C-style argc/argv pair with ANSI strings and the cdecl convention;
        /// ParseCommandLineOptions builds argv with a program name in slot 0 so the native side
        /// sees the usual layout.
        /// </summary>
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void CDM_HandleCommandLineOptions(int argc, String[] argv);
        [DllImport("HpBatteryCdm.dll", CharSet = CharSet.Unicode)]
        public static extern void CDM_EndTest(int Status);
        /// <summary>
        /// The Guid is marshalled as LPStruct so the native function receives a pointer to the
        /// GUID; a return of 0 means verification succeeded and any other value is treated as
        /// failure by IsFileSignatureValid.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Action identifier handed to WinVerifyTrust to select the generic Authenticode
        /// verification policy named by the constant.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Unicode layout makes pcwszFilePath marshal as a pointer to a wide string; cbStruct must
        /// carry the marshalled size, which IsFileSignatureValid sets from Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public String pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Mirrors the native trust-data block field by field; pFile holds an unmanaged copy of
        /// WINTRUST_FILE_INFO because the native union member is a pointer, and fields left at zero
        /// keep their zero-valued native defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        private void DebugPrint(String Message)
        {
            if (DebugMode == true)
                Console.WriteLine(Message);
        }

        /// <summary>
        /// Every argument is compared against every option independently, case-insensitively by
        /// prefix, and the numeric value is read from the original argument after the prefix
        /// length. A value Convert cannot parse, such as "-cycles=abc", throws out of this method
        /// and ends the process, since nothing here catches it.
        /// </summary>
        private void ParseCommandLineOptions(String[] args)
        {
            foreach (String arg in args)
            {
                // Usage exits with code 0 straight away, so any arguments after "-?" are never
                // processed and no test runs.
                if (arg.ToLower().Equals("-?"))
                {
                    Console.WriteLine("Usage: BatteryTest [options]");
                    Console.WriteLine("   -cdm                Enable CDM Mode");
                    Console.WriteLine("   -debug              Enable debug output");
                    Console.WriteLine("   -subtest=<test>     Select \"StateTest\" (default) or \"ChargeTest\"");
                    Console.WriteLine("   -test=<testfile>    Enable Battery Data Test File");
                    Console.WriteLine("   ");
                    Console.WriteLine("  Charge Test Options");
                    Console.WriteLine("   -initcharge=<true/false>     Restart from beginning True (default) or False");
                    Console.WriteLine("   -batteryindex=<#>            Select Battery Index to test (0-based)");
                    Console.WriteLine("   -cycles=<#>                  Number of charge cycles to execute");
                    Console.WriteLine("   -chargetimeout=<#>           Charge Timeout Failure in seconds");
                    Console.WriteLine("   -upperchargelevel=<#>        Upper Charge Level Percentage");
                    Console.WriteLine("   -lowerchargelevel=<#>        Lower Charge Level Percentage");
                    Console.WriteLine("   -upperparklevel=<#>          Upper Park Level Percentage");
                    Console.WriteLine("   -fullchargereset=<#>         Full Charge Reset Percentage");
                    Console.WriteLine("   -logfrequency=<#>            Battery Charge Data Log Frequency in seconds");
                    Console.WriteLine("   -failfullchargecapacity=<#>  Fail Full Charge Capacity Level");
                    Console.WriteLine("   -failcyclecount=<#>          Fail Cycle Count Level");
                    Environment.Exit(0);
                }
                // StartsWith means any argument beginning with -cdm, not only "-cdm" itself, turns
                // CDM mode on.
                if (arg.ToLower().StartsWith("-cdm"))
                    CDM_Mode = true;
                // Only the exact chargetest value matters; there is no branch that turns the
                // charge test back off once set.
                if (arg.ToLower().Equals("-subtest=chargetest"))
                    ChargeTest = true;
                if (arg.ToLower().Equals("-debug"))
                    DebugMode = true;
                // The test file is loaded during parsing, so TestMode is already on when
                // RunBatteryTest queries AC status and battery count; a load failure ends the
                // process with code 1 from ParseTestInputFile.
                if (arg.ToLower().StartsWith("-test="))
                {
                    TestInputFile = arg.ToLower().Substring(6);
                    ParseTestInputFile();
                }
                // ChargeTest_Init already starts true, and no other value of this option changes
                // it; the only place that clears it is the resume branch of
                // VisionControlFileCheck.
                if (arg.ToLower().StartsWith("-initcharge=true"))
                {
                    ChargeTest_Init = true;
                    DebugPrint("Charge Test: Init");
                }
                if (arg.ToLower().StartsWith("-batteryindex="))
                {
                    // Substring(14) skips the 14 characters of "-batteryindex=", so
                    // "-batteryindex=1" yields "1"; ToByte throws for values above 255, and the
                    // index is used directly into the two-slot arrays.
                    ChargeTest_BatteryIndex = Convert.ToByte(arg.Substring(14));
                    DebugPrint("Charge Test Battery Index: " + ChargeTest_BatteryIndex);
                }
                if (arg.ToLower().StartsWith("-cycles="))
                {
                    // Substring(8) skips "-cycles=", so "-cycles=3" yields 3; the same
                    // prefix-length pattern holds for every numeric option below.
                    ChargeTest_CycleCount = Convert.ToUInt32(arg.Substring(8));
                    DebugPrint("Charge Test Cycle Count: " + ChargeTest_CycleCount);
                }
                if (arg.ToLower().StartsWith("-chargetimeout="))
                {
                    ChargeTest_ChargeTimeout = Convert.ToUInt32(arg.Substring(15));
                    DebugPrint("Charge Test Charge Timeout: " + ChargeTest_ChargeTimeout);
                }
                if (arg.ToLower().StartsWith("-upperchargelevel="))
                {
                    ChargeTest_UpperChargeLevel = Convert.ToUInt32(arg.Substring(18));
                    DebugPrint("Charge Test Upper Charge Level: " + ChargeTest_UpperChargeLevel);
                }
                if (arg.ToLower().StartsWith("-lowerchargelevel="))
                {
                    ChargeTest_LowerChargeLevel = Convert.ToUInt32(arg.Substring(18));
                    DebugPrint("Charge Test Lower Charge Level: " + ChargeTest_LowerChargeLevel);
                }
                if (arg.ToLower().StartsWith("-upperparklevel="))
                {
                    ChargeTest_UpperParkValue = Convert.ToUInt32(arg.Substring(16));
                    DebugPrint("Charge Test Upper Park Level: " + ChargeTest_UpperParkValue);
                }
                if (arg.ToLower().StartsWith("-lowerparklevel="))
                {
                    ChargeTest_LowerParkValue = Convert.ToUInt32(arg.Substring(16));
                    DebugPrint("Charge Test Lower Park Level: " + ChargeTest_LowerParkValue);
                }
                if (arg.ToLower().StartsWith("-fullchargereset="))
                {
                    ChargeTest_FullChargeReset = Convert.ToUInt32(arg.Substring(17));
                    DebugPrint("Charge Test Full Charge Reset: " + ChargeTest_FullChargeReset);
                }
                if (arg.ToLower().StartsWith("-logfrequency="))
                {
                    ChargeTest_LogFrequency = Convert.ToUInt32(arg.Substring(14));
                    DebugPrint("Charge Test Log Frequency: " + ChargeTest_LogFrequency);
                }
                if (arg.ToLower().StartsWith("-failfullchargecapacity="))
                {
                    ChargeTest_FailFullChargeCapacity = Convert.ToUInt32(arg.Substring(24));
                    DebugPrint("Charge Test Fail Full Charge Capacity: " + ChargeTest_FailFullChargeCapacity);
                }
                if (arg.ToLower().StartsWith("-failcyclecount="))
                {
                    ChargeTest_FailCycleCount = Convert.ToUInt32(arg.Substring(16));
                    DebugPrint("Charge Test Fail Cycle Count: " + ChargeTest_FailCycleCount);
                }
            }

            // Runs after the loop so every flag, including -debug, is already set; the native
            // handler receives args.Length + 1 entries, e.g. two user arguments become argc 3 with
            // "BatteryTest" first.
            if (CDM_Mode == true)
            {
                String[] new_argv = new string[args.Length + 1];
                new_argv.SetValue("BatteryTest", 0);
                System.Array.Copy(args, 0, new_argv, 1, args.Length);
                CDM_HandleCommandLineOptions(new_argv.Length, new_argv);
                DebugPrint("CDM Mode Battery Test Started");
            }
            else
            {
                DebugPrint("Battery Test Started");
            }

            return;
        }

        /// <summary>
        /// Loads the test file, reads the AC and charge-control flags, and copies each battery's
        /// device element into its own XmlDocument. A missing ACStatus or ChargeControl element
        /// makes the indexer return null and the InnerText access throw, which is not caught here.
        /// </summary>
        private void ParseTestInputFile()
        {
            DebugPrint("Using Test Input File: " + TestInputFile);

            XmlDocument CASLData;
            XmlNodeList XmlDataList;

            try
            {
                CASLData = new XmlDocument();
                // With no resolver the document cannot pull in external DTDs or entities, so only
                // the file's own content is parsed.
                CASLData.XmlResolver = null;

                CASLData.Load(TestInputFile);
            }
            catch (Exception ex)
            {
                // The return after Environment.Exit is never reached; the process ends with code 1
                // before it.
                Console.WriteLine("Reading Test Input File threw an Exception: " + ex.Message);
                Environment.Exit(1);
                return;
            }

            // ACStatus
            XmlDataList = CASLData.GetElementsByTagName("ACStatus");
            // Only the first matching element counts; Convert.ToBoolean throws for text other than
            // true/false.
            TestACStatus = Convert.ToBoolean(XmlDataList[0].InnerText);

            // ChargeControl
            XmlDataList = CASLData.GetElementsByTagName("ChargeControl");
            TestChargeControl = Convert.ToBoolean(XmlDataList[0].InnerText);

            XmlDataList = CASLData.GetElementsByTagName("device");
            // Device elements with any other instance value are ignored, and a later element with
            // the same instance replaces an earlier one. Each element's inner XML is reparsed as
            // its own document, so it must have exactly one root element for LoadXml to accept it.
            foreach (XmlNode dataNode in XmlDataList)
            {
                // Battery 0 = instance 1, Battery 1 = instance 2
                if (dataNode.Attributes["instance"].Value.Equals("1"))
                {
                    DebugPrint("Found Battery 0 test data");
                    // Capture Battery 0
                    TestBatteryXmlData[0] = new XmlDocument();
                    TestBatteryXmlData[0].LoadXml(dataNode.InnerXml);
                }
                else if (dataNode.Attributes["instance"].Value.Equals("2"))
                {
                    DebugPrint("Found Battery 1 test data");
                    // Capture Battery 1
                    TestBatteryXmlData[1] = new XmlDocument();
                    TestBatteryXmlData[1].LoadXml(dataNode.InnerXml);
                }
            }

            // Enable Test Mode Options
            TestMode = true;
        }

        /// <summary>
        /// Returns the Product of the first baseboard that reports one, or null when none does; the
        /// result is passed as the system identifier to the native warranty and calibration
        /// lookups.
        /// </summary>
        private String GetSystemID()
        {
            ManagementObjectSearcher baseboardSearcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");
            ManagementObjectCollection baseboardCollection = baseboardSearcher.Get();
            foreach (ManagementObject baseboardObj in baseboardCollection)
            {
                PropertyDataCollection properties = baseboardObj.Properties;
                if (properties["Product"].Value != null)
                {
                    return properties["Product"].Value.ToString();
                }
            }

            // Failed to get the SystemID
            return null;
        }

        /// <summary>
        /// A file passes only if its signing certificate's subject contains the expected publisher
        /// name, the certificate chain builds and WinVerifyTrust accepts the file.
        /// CreateFromSignedFile throws for unsigned files, and that and any other exception lead to
        /// false.
        /// </summary>
        private bool ValidateFileIsSignedByHP(String SignedFile)
        {
            try
            {
                X509Certificate cert1 = X509Certificate.CreateFromSignedFile(SignedFile);
                if (cert1 != null)
                {
                    // && short-circuits, so the chain build and WinVerifyTrust run only when the
                    // subject name matches.
                    if (cert1.Subject.Contains("Velvito-Calmelix Company") && IsCertificateChainValid(cert1) && IsFileSignatureValid(SignedFile))
                    {
                        DebugPrint("File " + SignedFile + " is signed by HP!");
                        return true;
                    }
                    else
                    {
                        DebugPrint("File " + SignedFile + " is NOT signed by HP!");
                    }
                }
                else
                {
                    DebugPrint("File " + SignedFile + " is NOT digitally signed!");
                }
            }
            catch
            {
                DebugPrint("File " + SignedFile + " is NOT digitally signed!");
            }

            return false;
        }

        /// <summary>
        /// Builds a chain for the signer certificate; Build returns false for other chain errors
        /// such as an untrusted root.
        /// </summary>
        private bool IsCertificateChainValid(X509Certificate Certificate)
        {
            X509Certificate2 cert2 = new X509Certificate2(Certificate);
            X509Chain chain = new X509Chain();
            // Revocation is not checked and expired certificates are still accepted because of the
            // flags set here.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
            return chain.Build(cert2);
        }

        // Authenticode: the file's signature verifies against its contents (WinVerifyTrust, no UI, no revocation check)
        private bool IsFileSignatureValid(String SignedFile)
        {
            // Both structures are filled in managed code, and the file-info block is copied to
            // unmanaged memory because WINTRUST_DATA refers to it through a pointer.
            WINTRUST_FILE_INFO FileInfo = new WINTRUST_FILE_INFO();
            FileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            FileInfo.pcwszFilePath = SignedFile;
            // Unmanaged block sized to the marshalled layout; it is released in the finally below
            // regardless of how WinVerifyTrust returns.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(FileInfo, pFile, false);
                WINTRUST_DATA TrustData = new WINTRUST_DATA();
                TrustData.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
                TrustData.dwUIChoice = 2;       // WTD_UI_NONE
                TrustData.dwUnionChoice = 1;    // WTD_CHOICE_FILE
                TrustData.pFile = pFile;
                // Zero is success; any nonzero result, for example for an unsigned or altered
                // file, makes this method return false.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref TrustData) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // allocated; it must run before FreeHGlobal, which frees the block holding the
                // pointer to that string.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

        /// <summary>
        /// Looks for the three native DLLs in the directory of the running executable and stops at
        /// the first one that fails the signature check, so later files are not checked once one
        /// fails.
        /// </summary>
        private bool ValidateSupportDlls()
        {
            String executingAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!ValidateFileIsSignedByHP(executingAssemblyDir + "\\HpBwcDecode.dll"))
            {
                return false;
            }

            if (!ValidateFileIsSignedByHP(executingAssemblyDir + "\\HpBLogic.dll"))
            {
                return false;
            }

            if (!ValidateFileIsSignedByHP(executingAssemblyDir + "\\HpBatteryCdm.dll"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In test mode the file's ACStatus is returned unchanged.
        /// </summary>
        private bool GetACPowerStatus()
        {
            if (TestMode)
                return TestACStatus;
                
            // Only Offline counts as no AC; Online and Unknown both report AC present.
            if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Reads the adapter status property; status 2 or 3 gives false and any other value gives
        /// true. A failed read also gives true, so a system without the property is treated as
        /// having a working adapter.
        /// </summary>
        private bool GetSmartAdapterStatus()
        {
            hpCasl.enReturnCode csRC;
            uint Status;

            object Data;

            csRC = hpCasl.Command.Get("SmartAdapter.Status", out Data);
            if (csRC == hpCasl.enReturnCode.SUCCESS)
            {
                Status = Convert.ToUInt32(Data);
                DebugPrint("Smart Adapter Status : " + Status);
                // The switch compares the raw status number; for example status 1 falls to the
                // default case and returns true.
                switch (Status)
                {
                    case 2:
                    case 3:  // AdapterFault or AdapterMissing
                        return false;
                    default:
                        return true;
                } 
            }
            else
                return true;
        }

        /// <summary>
        /// Counts Plug and Play devices whose DeviceID contains PNP0C0A, the ACPI identifier for a
        /// control-method battery; devices without a DeviceID are skipped.
        /// </summary>
        private uint GetSupportedBatteryCount()
        {
            uint SysBattSupport;

            // Create our WMI ManagementObjectSearch for BatteryStatus Class
            ManagementObjectSearcher searcher = new
                ManagementObjectSearcher("Select * from Win32_PnPEntity");

            // Collection to store the management objects in
            ManagementObjectCollection queryCollection = searcher.Get();

            // Test mode always reports two slots, whatever the file contains; a slot without test
            // data then reads back as 0x91 from GetBatteryInfo.
            if (TestMode)
                return 2;

            SysBattSupport = 0;
            foreach (ManagementObject Battery_m in queryCollection)
            {
                PropertyDataCollection properties = Battery_m.Properties;
                if (properties["DeviceID"].Value != null)
                {
                    if (properties["DeviceID"].Value.ToString().Contains("PNP0C0A"))
                    {
                        SysBattSupport++;
                    }
                }
            }

            return SysBattSupport;
        }

        /// <summary>
        /// Returns 0 with DataOut holding an XmlDocument on success, otherwise one of the codes
        /// below with DataOut null. In test mode the stored document is reparsed into a new one, so
        /// callers get a separate copy each time.
        /// </summary>
        private uint GetBatteryInfo(byte BatteryIndex, out object DataOut)
        {
            DataOut = null;

            if (TestMode)
            {
                // Test mode serves only indices 0 and 1; any other index, or a slot with no data,
                // drops through to 0x91 at the end.
                if (BatteryIndex == 0 && TestBatteryXmlData[0] != null)
                {
                    DataOut = new XmlDocument();
                    ((XmlDocument)DataOut).LoadXml(TestBatteryXmlData[0].InnerXml);
                    return (uint)enReturnCode.SUCCESS;
                }
                if (BatteryIndex == 1 && TestBatteryXmlData[1] != null)
                {
                    DataOut = new XmlDocument();
                    ((XmlDocument)DataOut).LoadXml(TestBatteryXmlData[1].InnerXml);
                    return (uint)enReturnCode.SUCCESS;
                }
            }
            else
            {
                try
                {
                    // The battery index is passed straight through; exceptions from the call are
                    // caught below and turned into 0x91.
                    hpCasl.enReturnCode csRC = hpCasl.Command.Execute("Battery.Info", BatteryIndex, out DataOut);
                    if (csRC == hpCasl.enReturnCode.SUCCESS)
                    {
                        return (uint)enReturnCode.SUCCESS;
                    }
                    else if (csRC == hpCasl.enReturnCode.E_DEVICE_AUTHENTICATION_FAILED)
                    {
                        DebugPrint("Battery Info failed due to Invalid HP Signature.");
                        return 0x91; // Battery Not Present
                    }
                    else if (csRC == hpCasl.enReturnCode.E_TIMEOUT)
                    {
                        return 0x60; // WMI Error
                    }
                    else if (csRC == hpCasl.enReturnCode.E_UNABLE_TO_GET)
                    {
                        return 0x60; // WMI Error
                    }
                    else if (csRC == hpCasl.enReturnCode.W_DEVICE_BUSY)
                    {
                        DebugPrint("Battery Info failed (0x36) - Battery Busy.");
                        return 0x92; // Battery Busy
                    }
                    else if (csRC == hpCasl.enReturnCode.W_DEVICE_NOT_COMMUNICATING)
                    {
                        DebugPrint("Battery Info failed (0x37) - Battery Not Communicating.");
                        return 0x91; // Battery Not Present
                    }
                    else
                    {
                        DebugPrint("Battery Info Index " + BatteryIndex + " Call Failed: " + csRC);
                        return 0x91; // Battery Not Present
                    }
                }
                catch (Exception ex)
                {
                    DebugPrint("Battery.Info threw an Exception: " + ex.Message);
                    return 0x91; // Battery Not Present
                }
            }

            // Reached only in test mode when there is no stored data for the requested index.
            return 0x91; // Battery Not Present
        }

        /// <summary>
        /// Copies values from a battery's XML into its BatteryData and BatteryInfo slots; a null
        /// document leaves both slots as they were, so earlier or default values remain. Each tag
        /// reads its first match, so a missing tag throws on node[0], and non-numeric text or
        /// values above 65535 throw from Convert.ToUInt16. Present and TestResult are never touched
        /// here.
        /// </summary>
        private void ParseBatteryData(byte BatteryIndex, XmlDocument[] BatteryXmlData, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo)
        {
            if (BatteryXmlData[BatteryIndex] != null)
            {
                XmlNodeList node = BatteryXmlData[BatteryIndex].GetElementsByTagName("Manufacturer");
                // The string fields take InnerText as is, so empty elements give empty strings.
                BatteryData[BatteryIndex].Manufacturer = node[0].InnerText;
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("SerialNumber");
                BatteryData[BatteryIndex].SerialNumber = node[0].InnerText;
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CTLabel");
                BatteryData[BatteryIndex].CTLabel = node[0].InnerText;
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("RemainingCapacity");
                BatteryData[BatteryIndex].RemainingCapacity = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CellVoltage1");
                BatteryInfo[BatteryIndex].CellVoltage1 = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CellVoltage2");
                BatteryInfo[BatteryIndex].CellVoltage2 = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CellVoltage3");
                BatteryInfo[BatteryIndex].CellVoltage3 = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CellVoltage4");
                BatteryInfo[BatteryIndex].CellVoltage4 = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("Current");
                BatteryInfo[BatteryIndex].Current = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("CycleCount");
                BatteryInfo[BatteryIndex].CycleCount = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("DesignCapacity");
                BatteryInfo[BatteryIndex].DesignCapacity = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("DesignVoltage");
                BatteryInfo[BatteryIndex].DesignVoltage = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("LastFullChargeCapacity");
                // The XML element is LastFullChargeCapacity, stored under FullChargeCapacity.
                BatteryInfo[BatteryIndex].FullChargeCapacity = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("MaxError");
                BatteryInfo[BatteryIndex].MaxError = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("StatusWord");
                BatteryInfo[BatteryIndex].StatusWord = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("Temperature");
                BatteryInfo[BatteryIndex].Temperature = Convert.ToUInt16(node[0].InnerText);
                node = BatteryXmlData[BatteryIndex].GetElementsByTagName("Voltage");
               BatteryInfo[BatteryIndex].Voltage = Convert.ToUInt16(node[0].InnerText);
            }
        }

        /// <summary>
        /// Returns true when the charge-control state could be read and puts it in Status. The
        /// override property is tried first and the plain property only when the first attempt
        /// reported E_DEVICE_NOT_SUPPORTED; in test mode the file flag is returned and Status stays
        /// 0.
        /// </summary>
        private bool GetChargeControlStatus(out UInt32 Status)
        {
            hpCasl.enReturnCode csRC;

            Status = 0;

            if (TestMode)
                return TestChargeControl;

            // Preset to not-supported so that an exception in the first Get leaves this value in
            // place and still lets the fallback property be tried.
            csRC = hpCasl.enReturnCode.E_DEVICE_NOT_SUPPORTED;

            try
            {
                object Data;
                csRC = hpCasl.Command.Get("Diags.BatteryChargeControlOverride", out Data);
                if (csRC == hpCasl.enReturnCode.SUCCESS)
                {
                    byte[] data = (byte[])Data;
                    // The four bytes are assembled little-endian: data {0x01, 0x00, 0x00, 0x00}
                    // gives 0x00000001, so byte 0 ends up in the low byte that GetBatteryTestData
                    // checks for battery 0.
                    Status = ((uint)data[3] << 24) | ((uint)data[2] << 16) | ((uint)data[1] << 8) | data[0];
                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugPrint("Diags.BatteryChargeControlOverride threw an Exception: " + ex.Message);
            }

            // Any other failure code from the override property, such as a timeout, returns false
            // without trying the fallback.
            if (csRC == hpCasl.enReturnCode.E_DEVICE_NOT_SUPPORTED)
            {
                try
                {
                    object Data;
                    csRC = hpCasl.Command.Get("Diags.BatteryChargeControl", out Data);
                    if (csRC == hpCasl.enReturnCode.SUCCESS)
                    {
                        // The unboxing cast succeeds only if Data is a boxed uint; any other type
                        // throws InvalidCastException, which is caught and leads to false.
                        Status = (uint)Data;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    DebugPrint("Diags.BatteryChargeControl threw an Exception: " + ex.Message);
                }
            }
    
            return false;
        }

        /// <summary>
        /// Numeric values are sent as the command byte; the unnumbered members follow on, so
        /// ForcedCharge is 1, ForcedDischarge 2, TrickleCharge 3 and IdleState 4.
        /// </summary>
        private enum ChargeControl : byte
        {
            Normal = 0,
            ForcedCharge,
            ForcedDischarge,
            TrickleCharge,
            IdleState
        }

        /// <summary>
        /// Explicit offsets overlay the battery byte, command byte and reserved word on Input; on
        /// the little-endian platforms Windows runs on, Input equals SelectedBattery | Command
        /// &lt;&lt; 8, so battery 1 with ForcedCharge gives 0x00000101.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ChargeCommand
        {
            [FieldOffset(0)]
            public byte SelectedBattery;
            [FieldOffset(1)]
            public byte Command;
            [FieldOffset(2)]
            public Int16 Reserved;
            [FieldOffset(0)]
            public UInt32 Input;
        }

        /// <summary>
        /// Sends one charge command and returns the last result code. The override property gets a
        /// four-byte array; only if it answers E_DEVICE_NOT_SUPPORTED is the plain property tried
        /// with the packed 32-bit value. Exceptions from Command.Set are not caught here and reach
        /// the caller.
        /// </summary>
        private hpCasl.enReturnCode SetBatteryChargeState(byte BatteryIndex, ChargeControl ChargeState)
        {
            hpCasl.enReturnCode csRC;

            ChargeCommand chargeCommand = new ChargeCommand();

            // Clearing Input zeroes all four bytes, including Reserved, before the byte fields are
            // written, since the whole word is sent in the fallback path.
            chargeCommand.Input = 0;
            if (BatteryIndex == 99)
                chargeCommand.SelectedBattery = 0;
            else
                chargeCommand.SelectedBattery = BatteryIndex;
            chargeCommand.Command = (byte)ChargeState;

            // The array is battery index then command with two zero bytes, so index 99 goes out as
            // battery 0 in this path.
            byte[] Data = { chargeCommand.SelectedBattery, chargeCommand.Command, 0, 0 };
            csRC = hpCasl.Command.Set("Diags.BatteryChargeControlOverride", Data);
            if (csRC != hpCasl.enReturnCode.SUCCESS)
            {
                DebugPrint("Set.BatteryChargeControlOverride - Battery " + chargeCommand.SelectedBattery + " State " + ChargeState + " Failed with code " + csRC);
                // Only not-supported triggers the fallback; any other failure from the override
                // property is returned unchanged.
                if (csRC == hpCasl.enReturnCode.E_DEVICE_NOT_SUPPORTED)
                {
                    // Restores the raw index, so in the fallback path 99 is sent as 99 rather than
                    // 0.
                    chargeCommand.SelectedBattery = BatteryIndex;
                    chargeCommand.Command = (byte)ChargeState;
                    csRC = hpCasl.Command.Set("Diags.BatteryChargeControl", chargeCommand.Input);
                    if (csRC != hpCasl.enReturnCode.SUCCESS)
                    {
                        DebugPrint("Set.BatteryChargeControl - Battery " + BatteryIndex + " State " + ChargeState + " Failed with code " + csRC);
                    }
                }
            }

            return csRC;
        }

        /// <summary>
        /// Refreshes every battery's data in place. With more than one battery, charge control
        /// available and no held state, each battery is forced to charge in turn and the readback
        /// must show that command in its byte, else ChargeControlSupported is cleared for the rest
        /// of the run. Otherwise each slot is read in turn. A failed read stores its code in
        /// TestResult but keeps the slot's earlier XML and parsed values.
        /// </summary>
        private void GetBatteryTestData(uint BatteryCount, XmlDocument[] BatteryXmlData, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo)
        {
            UInt32 ChargeControlStatus;
            UInt32 RC;
            object BattData;

            // Can read both batteries only if ChargeControl is supported, and not while the charge test holds its battery's state
            if ((BatteryCount > 1) && (ChargeControlSupported == true) && (ChargeStateHeld == false))
            {
                // Both batteries and index 99 are set to Normal first so each forced-charge step
                // starts from a known state.
                SetBatteryChargeState(0, ChargeControl.Normal);
                SetBatteryChargeState(1, ChargeControl.Normal);
                SetBatteryChargeState(99, ChargeControl.Normal);

                // Battery 0's read happens while it is forced to charge, and it is set back to
                // Normal before battery 1 is handled.
                SetBatteryChargeState(0, ChargeControl.ForcedCharge);
                if (GetChargeControlStatus(out ChargeControlStatus) != true)
                {
                    DebugPrint("GetChargeControlStatus Failed.");
                    ChargeControlSupported = false;
                }
                else
                {
                    // Low byte must be exactly 0x01, i.e. battery 0 shows command 1; a status of
                    // 0x00000000 clears the flag, though the read below still happens.
                    if ((ChargeControlStatus & 0x000000FF) != 0x01)
                        ChargeControlSupported = false;
                }

                // This read runs whether or not the readback confirmed the command; 0 means
                // success.
                RC = GetBatteryInfo(0, out BattData);
                if (RC == 0)
                {
                    // Battery Info
                    BatteryXmlData[0] = (XmlDocument)BattData;
                    ParseBatteryData(0, BatteryXmlData, BatteryData, BatteryInfo);
                }
                else
                {
                    BatteryData[0].TestResult = RC;
                }

                SetBatteryChargeState(0, ChargeControl.Normal);

                SetBatteryChargeState(1, ChargeControl.ForcedCharge);
                if (GetChargeControlStatus(out ChargeControlStatus) != true)
                {
                    DebugPrint("GetChargeControlStatus Failed.");
                    ChargeControlSupported = false;
                }
                else
                {
                    // Second byte must read 0x01 for battery 1, so a status of 0x00000100 passes
                    // and 0x00000001 clears the flag.
                    if ((ChargeControlStatus & 0x0000FF00) != 0x0100)
                        ChargeControlSupported = false;
                }

                RC = GetBatteryInfo(1, out BattData);
                if (RC == 0)
                {
                    // Battery Info
                    BatteryXmlData[1] = (XmlDocument)BattData;
                    ParseBatteryData(1, BatteryXmlData, BatteryData, BatteryInfo);
                }
                else
                {
                    BatteryData[1].TestResult = RC;
                }

                SetBatteryChargeState(1, ChargeControl.Normal);
            }
            else
            {
                // Same read-and-parse step as above, without any charge commands.
                for (byte bi = 0; bi < SystemBatterySupport; bi++)
                {
                    RC = GetBatteryInfo(bi, out BattData);
                    if (RC == 0)
                    {
                        // Battery Info
                        BatteryXmlData[bi] = (XmlDocument)BattData;
                        ParseBatteryData(bi, BatteryXmlData, BatteryData, BatteryInfo);
                    }
                    else
                    {
                        BatteryData[bi].TestResult = RC;
                    }
                }
            }

            // In test mode GetChargeControlStatus leaves Status at 0, so the byte checks above
            // always clear the flag on the two-battery path; this restores the file's value.
            if (TestMode)
            {
                ChargeControlSupported = TestChargeControl;
            }
        }

        /// <summary>
        /// Integer percentage of full charge, truncated: 4321 remaining of 5000 gives 432100 / 5000
        /// = 86. The ushort values are promoted to int, so the multiply by 100 fits.
        /// </summary>
        private uint GetBatteryCapacity(byte ChargeIndex, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo)
        {
            return (uint)((BatteryData[ChargeIndex].RemainingCapacity * 100) / BatteryInfo[ChargeIndex].FullChargeCapacity);
        }

        /// <summary>
        /// Checks the values from the most recent refresh, so inside the charge loops it sees the
        /// data read in the previous iteration.
        /// </summary>
        private bool CheckBatteryAlarms(byte ChargeIndex, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo)
        {
            if ((BatteryInfo[ChargeIndex].StatusWord & BATT_STATUS_OVER_CHARGED_ALARM) != 0)
            {
                return false;
            }
            if ((BatteryInfo[ChargeIndex].StatusWord & BATT_STATUS_OVER_TEMP_ALARM) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes &lt;Element AttributeName="AttributeValue"&gt;Data&lt;/Element&gt;; WriteString
        /// escapes markup characters in Data.
        /// </summary>
        private void WriteElementWithAttribute(System.Xml.XmlWriter textWriter, String Element, String AttributeName, String AttributeValue, String Data)
        {
            textWriter.WriteStartElement(Element);
            textWriter.WriteAttributeString(AttributeName, AttributeValue);
            textWriter.WriteString(Data);
            textWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes Battery.xml in a fixed folder under the common application data directory,
        /// creating the folder if needed and replacing any earlier file. Each battery slot gets a
        /// result element whose r, p and v children are numbered by their i attribute, so readers
        /// rely on that numbering. Any exception is only printed as debug output.
        /// </summary>
        private void GenerateXmlLogFile(uint BatteryCount, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo, DateTime TestStartTime, DateTime TestCompleted, Boolean ACPowerOn, Boolean ACadapterOK)
        {
            byte bi;
            String LogFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                            "\\Velvito-Calmelix\\HP Support Framework\\Resources\\Temp";

            try
            {
                Directory.CreateDirectory(LogFilePath);

                DebugPrint("Writing Log file: " + LogFilePath);

                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;

                // XmlWriter.Create with a path creates the file or replaces an existing one.
                System.Xml.XmlWriter textWriter = System.Xml.XmlWriter.Create(LogFilePath + "\\Battery.xml", settings);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("BatteryTest");

                // Loops over SystemBatterySupport, not BatteryCount, so a slot without a present
                // battery still gets a result element with its TestResult.
                for (bi = 0; bi < SystemBatterySupport; bi++)
                {
                    textWriter.WriteStartElement("result");
                    textWriter.WriteAttributeString("instance", bi.ToString());

                    WriteElementWithAttribute(textWriter, "r", "i", "1", TestStartTime.ToString());
                    WriteElementWithAttribute(textWriter, "r", "i", "2", "Battery");
                    WriteElementWithAttribute(textWriter, "r", "i", "3", SystemBatterySupport.ToString());
                    WriteElementWithAttribute(textWriter, "r", "i", "4", BatteryCount.ToString());
                    WriteElementWithAttribute(textWriter, "r", "i", "5", bi.ToString());
                    WriteElementWithAttribute(textWriter, "r", "i", "6", BatteryData[bi].TestResult.ToString());
                    // Elapsed seconds between the two timestamps, written as the double's default
                    // string form.
                    WriteElementWithAttribute(textWriter, "r", "i", "7", TestCompleted.Subtract(TestStartTime).TotalSeconds.ToString());

                    // Detail p and v elements appear only for batteries that passed the presence
                    // checks.
                    if (BatteryData[bi].Present == true)
                    {
                        WriteElementWithAttribute(textWriter, "p", "i", "1", BatteryInfo[bi].DesignCapacity.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "2", BatteryInfo[bi].FullChargeCapacity.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "3", BatteryData[bi].RemainingCapacity.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "4", BatteryInfo[bi].MaxError.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "5", BatteryInfo[bi].CycleCount.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "6", BatteryInfo[bi].Temperature.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "7", BatteryInfo[bi].Voltage.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "8", BatteryInfo[bi].Current.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "9", BatteryInfo[bi].DesignVoltage.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "10", BatteryInfo[bi].StatusWord.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "11", BatteryInfo[bi].CellVoltage1.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "12", BatteryInfo[bi].CellVoltage2.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "13", BatteryInfo[bi].CellVoltage3.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "14", BatteryInfo[bi].CellVoltage4.ToString());
                        WriteElementWithAttribute(textWriter, "p", "i", "15", BatteryData[bi].SerialNumber);
                        WriteElementWithAttribute(textWriter, "p", "i", "16", BatteryData[bi].Manufacturer);
                        WriteElementWithAttribute(textWriter, "p", "i", "17", BatteryData[bi].CTLabel);

                        WriteElementWithAttribute(textWriter, "v", "i", "1", bi.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "2", BatteryData[bi].WarrantyLength.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "3", BatteryData[bi].CalibrationType.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "4", SystemBatterySupport.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "5", BatteryCount.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "6", ChargeControlSupported.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "7", ACPowerOn.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "8", BatteryData[bi].ChargeTempOk.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "9", BatteryData[bi].MultiBatteryCharge.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "10", BatteryData[bi].ChargeTest.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "11", BatteryData[bi].ChargeCapacity.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "12", BatteryData[bi].TempAlarm.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "13", BatteryData[bi].DeepDischarge.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "14", BatteryData[bi].FullCharge.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "15", BatteryData[bi].FullChargeStatus.ToString());
                        WriteElementWithAttribute(textWriter, "v", "i", "16", ACadapterOK.ToString());
                    }

                    textWriter.WriteEndElement();
                }

                textWriter.WriteEndElement();

                textWriter.WriteEndDocument();
                textWriter.Close();
            }
            catch (Exception ex)
            {
                DebugPrint("Writing XML Log threw an Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors GenerateXmlLogFile over the CDM interface: first each slot's TestResult is
        /// reported with CDM_LogResult, then the same element structure is sent as one string per
        /// element.
        /// </summary>
        private void GenerateCdmLogFile(uint BatteryCount, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo, DateTime TestStartTime, DateTime TestCompleted, Boolean ACPowerOn, Boolean ACadapterOK)
        {
            byte bi;

            // Result codes go out in slot order before any XML text.
            for (bi = 0; bi < SystemBatterySupport; bi++ )
            {
                CDM_LogResult(BatteryData[bi].TestResult);
            }

            CDM_LogString("<BatteryTest>");
            // Element text here is built by concatenation, one CDM_LogString call per element.
            for (bi = 0; bi < SystemBatterySupport; bi++)
            {
                CDM_LogString("<result instance=\"" + bi + "\">");

                CDM_LogString("<r i=\"1\">" + TestStartTime.ToString() + "</r>");
                CDM_LogString("<r i=\"2\">Battery</r>");
                CDM_LogString("<r i=\"3\">" + SystemBatterySupport.ToString() + "</r>");
                CDM_LogString("<r i=\"4\">" + BatteryCount.ToString() + "</r>");
                CDM_LogString("<r i=\"5\">" + bi.ToString() + "</r>");
                CDM_LogString("<r i=\"6\">" + BatteryData[bi].TestResult.ToString() + "</r>");
                CDM_LogString("<r i=\"7\">" + TestCompleted.Subtract(TestStartTime).TotalSeconds.ToString() + "</r>");

                if (BatteryData[bi].Present == true)
                {
                    CDM_LogString("<p i=\"1\">" + BatteryInfo[bi].DesignCapacity.ToString() + "</p>");
                    CDM_LogString("<p i=\"2\">" + BatteryInfo[bi].FullChargeCapacity.ToString() + "</p>");
                    CDM_LogString("<p i=\"3\">" + BatteryData[bi].RemainingCapacity.ToString() + "</p>");
                    CDM_LogString("<p i=\"4\">" + BatteryInfo[bi].MaxError.ToString() + "</p>");
                    CDM_LogString("<p i=\"5\">" + BatteryInfo[bi].CycleCount.ToString() + "</p>");
                    CDM_LogString("<p i=\"6\">" + BatteryInfo[bi].Temperature.ToString() + "</p>");
                    CDM_LogString("<p i=\"7\">" + BatteryInfo[bi].Voltage.ToString() + "</p>");
                    CDM_LogString("<p i=\"8\">" + BatteryInfo[bi].Current.ToString() + "</p>");
                    CDM_LogString("<p i=\"9\">" + BatteryInfo[bi].DesignVoltage.ToString() + "</p>");
                    CDM_LogString("<p i=\"10\">" + BatteryInfo[bi].StatusWord.ToString() + "</p>");
                    CDM_LogString("<p i=\"11\">" + BatteryInfo[bi].CellVoltage1.ToString() + "</p>");
                    CDM_LogString("<p i=\"12\">" + BatteryInfo[bi].CellVoltage2.ToString() + "</p>");
                    CDM_LogString("<p i=\"13\">" + BatteryInfo[bi].CellVoltage3.ToString() + "</p>");
                    CDM_LogString("<p i=\"14\">" + BatteryInfo[bi].CellVoltage4.ToString() + "</p>");
                    CDM_LogString("<p i=\"15\">" + BatteryData[bi].SerialNumber + "</p>");
                    CDM_LogString("<p i=\"16\">" + BatteryData[bi].Manufacturer + "</p>");
                    CDM_LogString("<p i=\"17\">" + BatteryData[bi].CTLabel + "</p>");

                    CDM_LogString("<v i=\"1\">" + bi.ToString() + "</v>");
                    CDM_LogString("<v i=\"2\">" + BatteryData[bi].WarrantyLength.ToString() + "</v>");
                    CDM_LogString("<v i=\"3\">" + BatteryData[bi].CalibrationType.ToString() + "</v>");
                    CDM_LogString("<v i=\"4\">" + SystemBatterySupport.ToString() + "</v>");
                    CDM_LogString("<v i=\"5\">" + BatteryCount.ToString() + "</v>");
                    CDM_LogString("<v i=\"6\">" + ChargeControlSupported.ToString() + "</v>");
                    CDM_LogString("<v i=\"7\">" + ACPowerOn.ToString() + "</v>");
                    CDM_LogString("<v i=\"8\">" + BatteryData[bi].ChargeTempOk.ToString() + "</v>");
                    CDM_LogString("<v i=\"9\">" + BatteryData[bi].MultiBatteryCharge.ToString() + "</v>");
                    CDM_LogString("<v i=\"10\">" + BatteryData[bi].ChargeTest.ToString() + "</v>");
                    CDM_LogString("<v i=\"11\">" + BatteryData[bi].ChargeCapacity.ToString() + "</v>");
                    CDM_LogString("<v i=\"12\">" + BatteryData[bi].TempAlarm.ToString() + "</v>");
                    CDM_LogString("<v i=\"13\">" + BatteryData[bi].DeepDischarge.ToString() + "</v>");
                    CDM_LogString("<v i=\"14\">" + BatteryData[bi].FullCharge.ToString() + "</v>");
                    CDM_LogString("<v i=\"15\">" + BatteryData[bi].FullChargeStatus.ToString() + "</v>");
                    CDM_LogString("<v i=\"16\">" + ACadapterOK + "</v>");
                }

                CDM_LogString("</result>");
            }

            CDM_LogString("</BatteryTest>");

        }

        /// <summary>
        /// Reads a value from a fixed subkey under HKEY_CURRENT_USER\Software; KeyValue is null
        /// when the subkey is missing, and GetValue also gives null when the subkey exists but the
        /// value does not.
        /// </summary>
        private void ReadRegistryKey(String szKeyPath, String szKey, out object KeyValue)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Velvito-Calmelix\\" + szKeyPath);

            // Does the key exist.
            if (rk != null)
            {
                // Read the key
                KeyValue = rk.GetValue(szKey);
                rk.Close();
            }
            else
            {
                // Key does not exist
                KeyValue = null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it, so a false return means it could not be
        /// opened or created. Callers read the values back with Convert.ToUInt32, which accepts the
        /// stored number whichever registry kind SetValue picked.
        /// </summary>
        private bool WriteRegistryKey(String szKeyPath, String szKey, object KeyValue)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Velvito-Calmelix\\" + szKeyPath);

            // Does the key exist.
            if (rk != null)
            {
                // Write the key/value
                rk.SetValue(szKey, KeyValue);
                rk.Close();
                return true;
            }
            else
            {
                // Key couldn't be created
                return false;
            }
        }

        /// <summary>
        /// Appends one Log element per call to the charge log, so the file becomes a sequence of
        /// top-level elements rather than a single-rooted document. BatteryChargeTest deletes the
        /// file when it starts. Any exception, including one from a null string field, is only
        /// printed as debug output.
        /// </summary>
        private void GenerateBatteryChargeLog(byte ChargeIndex, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo, ChargeTestStates CurrentState, uint CurrentChargeLevel)
        {
            string LogFile = "C:\\BatteryCharge.log";

            try
            {
                // Append mode keeps earlier entries, and FileShare.Read lets other readers open
                // the file while it is being written.
                using (FileStream fs = File.Open(LogFile, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    System.Xml.XmlTextWriter textWriter = new System.Xml.XmlTextWriter(fs, Encoding.ASCII);
                    textWriter.Formatting = System.Xml.Formatting.Indented;

                    textWriter.WriteStartElement("Log");
                    // The instance attribute numbers entries in write order, starting at 1 for
                    // each process.
                    textWriter.WriteAttributeString("instance", ChargeTest_LogInstance.ToString());
                    textWriter.WriteElementString("Time", DateTime.Now.ToString());
                    textWriter.WriteElementString("TestState", CurrentState.ToString());
                    textWriter.WriteElementString("ChargeIndex", ChargeIndex.ToString());
                    textWriter.WriteElementString("ChargeLevel", CurrentChargeLevel.ToString());
                    textWriter.WriteElementString("DesignCapacity", BatteryInfo[ChargeIndex].DesignCapacity.ToString());
                    textWriter.WriteElementString("FullChargeCapacity", BatteryInfo[ChargeIndex].FullChargeCapacity.ToString());
                    textWriter.WriteElementString("RemainingCapacity", BatteryData[ChargeIndex].RemainingCapacity.ToString());
                    textWriter.WriteElementString("MaxError", BatteryInfo[ChargeIndex].MaxError.ToString());
                    textWriter.WriteElementString("CycleCount", BatteryInfo[ChargeIndex].CycleCount.ToString());
                    textWriter.WriteElementString("Temperature", BatteryInfo[ChargeIndex].Temperature.ToString());
                    textWriter.WriteElementString("Voltage", BatteryInfo[ChargeIndex].Voltage.ToString());
                    textWriter.WriteElementString("Current", BatteryInfo[ChargeIndex].Current.ToString());
                    textWriter.WriteElementString("DesignVoltage", BatteryInfo[ChargeIndex].DesignVoltage.ToString());
                    textWriter.WriteElementString("CellVoltage1", BatteryInfo[ChargeIndex].CellVoltage1.ToString());
                    textWriter.WriteElementString("CellVoltage2", BatteryInfo[ChargeIndex].CellVoltage2.ToString());
                    textWriter.WriteElementString("CellVoltage3", BatteryInfo[ChargeIndex].CellVoltage3.ToString());
                    textWriter.WriteElementString("CellVoltage4", BatteryInfo[ChargeIndex].CellVoltage4.ToString());
                    textWriter.WriteElementString("SerialNumber", BatteryData[ChargeIndex].SerialNumber.ToString());
                    textWriter.WriteElementString("Manufacturer", BatteryData[ChargeIndex].Manufacturer.ToString());
                    textWriter.WriteElementString("CTLabel", BatteryData[ChargeIndex].CTLabel.ToString());
                    textWriter.WriteEndElement();
                    textWriter.Close();

                    // Incremented only after a successful write, so failed writes leave no gap in
                    // the numbering.
                    ChargeTest_LogInstance++;
                }
            }
            catch (Exception ex)
            {
                DebugPrint("Writing XML Log threw an Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Estimates the percentage points of charge movement left before parking, adding one term
        /// per remaining leg. Defaults are Upper 100, Lower 5, Park 60, Reset 93. ChargingState at
        /// 70% with 1 cycle left: (100 - 70) + (100 - 60) = 70.
        /// </summary>
        private uint CalculatePercentageCount(ChargeTestStates CurrentState, uint CurrentChargeLevel, uint CyclesRemaining)
        {
            uint Percentage = 0;

            switch (CurrentState)
            {
                // InitialState at 95% with 1 cycle: (95 - 93) + (100 - 93) + (100 - 60) = 49; each
                // extra cycle adds 2 * (100 - 5) = 190 for its full discharge and recharge.
                case ChargeTestStates.InitialState:
                    Percentage = CurrentChargeLevel - ChargeTest_FullChargeReset;
                    if (CyclesRemaining > 1)
                        Percentage += 2 * ((CyclesRemaining - 1) * (ChargeTest_UpperChargeLevel - ChargeTest_LowerChargeLevel));
                    Percentage += ChargeTest_UpperChargeLevel - ChargeTest_FullChargeReset;
                    Percentage += ChargeTest_UpperChargeLevel - ChargeTest_UpperParkValue;
                    break;
                // DischargingState at 100% with 1 cycle: (100 - 5) + 1 * 95 + 40 = 230; with 0
                // cycles it is only the drop to the park level, e.g. 100 - 60 = 40.
                case ChargeTestStates.DischargingState:
                    if (CyclesRemaining > 0)
                    {
                        Percentage = CurrentChargeLevel - ChargeTest_LowerChargeLevel;
                        Percentage += CyclesRemaining * (ChargeTest_UpperChargeLevel - ChargeTest_LowerChargeLevel);
                        Percentage += ChargeTest_UpperChargeLevel - ChargeTest_UpperParkValue;
                    }
                    else
                    {
                        Percentage = CurrentChargeLevel - ChargeTest_UpperParkValue;
                    }
                    break;
                // Counts the climb to the upper level plus 190 for each further cycle, then the
                // final discharge to the park level.
                case ChargeTestStates.ChargingState:
                    Percentage = ChargeTest_UpperChargeLevel - CurrentChargeLevel;
                    if (CyclesRemaining > 1)
                        Percentage += 2 * ((CyclesRemaining - 1) * (ChargeTest_UpperChargeLevel - ChargeTest_LowerChargeLevel));
                    Percentage += ChargeTest_UpperChargeLevel - ChargeTest_UpperParkValue;
                    break;
                case ChargeTestStates.ParkingState:
                    Percentage = 0;
                    break;
            }

            return Percentage;
        }

        /// <summary>
        /// Starts at 0xFF, outside 0..100, so the first in-range percentage is reported.
        /// </summary>
        private uint LastPercentComplete = 0xFF;
        /// <summary>
        /// Turns the remaining estimate into percent complete against ChargeTest_PercentTotal, the
        /// estimate taken when the test started, resumed or left InitialState; later states are
        /// measured against that same total. With a total of 70 and 35 remaining: (70 - 35) * 100 /
        /// 70 = 50. Repeated values are not reported again.
        /// </summary>
        private void UpdatePercentageComplete(ChargeTestStates CurrentState, uint CurrentChargeLevel, uint CyclesRemaining) 
        {
            uint PercentCompleted = 0;
            uint PercentageRemaining = CalculatePercentageCount(CurrentState, CurrentChargeLevel, CyclesRemaining);

            // Percentage Remaining --> Percentage Complete
            PercentCompleted = ChargeTest_PercentTotal - PercentageRemaining;

            // Percentage Complete --> %
            uint percent = (PercentCompleted * 100) / ChargeTest_PercentTotal;

            // Only a change is reported, so polling at a steady level does not resend the same
            // percentage.
            if (percent != LastPercentComplete)
            {
                // Values above 100 are not reported but are still remembered as the last value.
                if (percent <= 100)
                {
                    if (CDM_Mode == true)
                    {
                        CDM_UpdatePercentage(percent);
                    }
                    else
                    {
                        DebugPrint("Update Percentage " + percent);
                    }
                }
                LastPercentComplete = percent;
            }
        }

        /// <summary>
        /// In CDM mode the message and the numeric code are reported, e.g.
        /// ERROR_CHARGETEST_AC_REQUIRED goes out as "831001"; otherwise the message appears only
        /// with -debug, and RunBatteryTest still returns 0.
        /// </summary>
        private void HandleTestError(String ErrorMessage, BatteryTestErrorCodes ErrorCode)
        {
            if (CDM_Mode == true)
            {
                // Convert.ToUInt32 on the enum gives its underlying number, which ToString turns
                // into decimal digits.
                CDM_LogError(ErrorMessage, Convert.ToUInt32(ErrorCode).ToString());
            }
            else
            {
                DebugPrint(ErrorMessage);
            }
        }

        /// <summary>
        /// Polls the control file on C: and acts on the first keyword it contains, checked as
        /// substrings in the order terminate, pause, resume. Terminate and pause end the process
        /// with code 0; resume is honoured only when CheckResume is true, which is the case only
        /// for the call at the start of BatteryChargeTest. CurrentState is read here, so callers
        /// must set it before calling.
        /// </summary>
        private void VisionControlFileCheck(Boolean CheckResume, uint CyclesRemaining)
        {
            if (File.Exists("C:\\vision.ctl") == true)
            {
                String VisionFile = File.ReadAllText("C:\\vision.ctl");
                // Substring test, so a file holding both "terminate" and "pause" is treated as
                // terminate.
                if (VisionFile.Contains("terminate"))
                {
                    if (CDM_Mode == true)
                    {
                        CDM_LogString("Battery Test Detected Terminate command in C:\\vision.ctl.  Cleaning Up and Exiting Test.");
                    }
                    else
                    {
                        DebugPrint("Battery Test Detected Terminate command in C:\\vision.ctl.  Cleaning Up and Exiting Test.");
                    }

                    // In ParkingState the batteries are left as that state configured them; in
                    // every other state they go back to Normal control.
                    if (CurrentState != ChargeTestStates.ParkingState)
                    {
                        SetBatteryChargeState(0, ChargeControl.Normal);
                        SetBatteryChargeState(1, ChargeControl.Normal);
                        SetBatteryChargeState(99, ChargeControl.Normal);
                    }

                    if (CDM_Mode == true)
                    {
                        CDM_EndTest(1);
                    }

                    // Terminate stores InitialState and one cycle, so a later run starts from the
                    // beginning even when it resumes from the registry.
                    WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(ChargeTestStates.InitialState));
                    WriteRegistryKey("HPBatteryTest", "CycleCount", 1);

                    Environment.Exit(0);
                }
                else if (VisionFile.Contains("pause"))
                {
                    if (CDM_Mode == true)
                    {
                        CDM_LogString("Battery Test Detected Pause command in C:\\vision.ctl.  Cleaning Up and Exiting Test.");
                    }
                    else
                    {
                        DebugPrint("Battery Test Detected Pause command in C:\\vision.ctl.  Cleaning Up and Exiting Test.");
                    }

                    if (CurrentState != ChargeTestStates.ParkingState)
                    {
                        SetBatteryChargeState(0, ChargeControl.Normal);
                        SetBatteryChargeState(1, ChargeControl.Normal);
                        SetBatteryChargeState(99, ChargeControl.Normal);
                    }

                    if (CDM_Mode == true)
                    {
                        CDM_EndTest(1);
                    }

                    // Pause stores the current state and remaining cycles so a later run with
                    // resume continues from this point.
                    WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                    WriteRegistryKey("HPBatteryTest", "CycleCount", CyclesRemaining);

                    Environment.Exit(0);
                }                
                else if ((CheckResume == true) && VisionFile.Contains("resume"))
                {
                    if (CDM_Mode == true)
                    {
                        CDM_LogString("Battery Test Detected Resume command in C:\\vision.ctl.  Restarting Test.");
                    }
                    else
                    {
                        DebugPrint("Battery Test Detected Resume command in C:\\vision.ctl.  Restarting Test.");
                    }

                    // Clearing the flag makes BatteryChargeTest read the saved state from the
                    // registry instead of starting over.
                    ChargeTest_Init = false;
                }
            }
        }

        /// <summary>
        /// Checks preconditions, then runs a state machine until ParkingState finishes; every
        /// failure reports through HandleTestError and returns false. Each polling loop checks the
        /// control file and alarms, sleeps one second, refreshes data, updates progress and logs
        /// every ChargeTest_LogFrequency polls. With one cycle and a start at 95%: discharge to 93,
        /// charge to 100, discharge to 60, then park.
        /// </summary>
        private bool BatteryChargeTest(byte ChargeIndex, bool ACPowerOn, uint BatteryCount,XmlDocument[] BatteryXmlData, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo)
        {
            // AC is the first check, so nothing is deleted or changed when running on battery.
            if (ACPowerOn == false)
            {
                HandleTestError("ChargeTest requires AC Power.", BatteryTestErrorCodes.ERROR_CHARGETEST_AC_REQUIRED);
                return false;
            }

            // ChargeControlSupported was decided in RunBatteryTest; for a single battery it only
            // requires AC.
            if (ChargeControlSupported == false)
            {
                HandleTestError("Charge Control is not supported, test only available with a single battery.", BatteryTestErrorCodes.ERROR_CHARGETEST_MULTICHARGE_REQUIRED);
                return false;
            }
 
            // Delete previous logs
            if (File.Exists("C:\\BatteryCharge.log") == true)
            {
                // Old entries are removed so the log holds only this run; ChargeTest_LogInstance
                // is not reset, so numbering continues from its current value.
                File.Delete("C:\\BatteryCharge.log");
            }

            // Initialize BatteryXmlData and BatteryData/BatteryInfo
            GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);

            // Basic Battery Check
            if ((BatteryInfo[ChargeIndex].StatusWord & (BATT_STATUS_OVER_CHARGED_ALARM | BATT_STATUS_OVER_TEMP_ALARM)) != 0)
            {
                // Uses the data refreshed just above; any over-charge or over-temperature bit in
                // the test battery ends the test before anything is changed.
                HandleTestError("Battery Alarm Detected. Ending Test.", BatteryTestErrorCodes.ERROR_CHARGETEST_BATTERY_ALARM);
                return false;
            }

            // Default limit is 1000; a cycle count of exactly 1000 still passes because the test
            // is strictly greater than.
            if (BatteryInfo[ChargeIndex].CycleCount > ChargeTest_FailCycleCount)
            {
                HandleTestError("Battery Cycle Count Failure. Value:" + BatteryInfo[ChargeIndex].CycleCount + " Limit:" + ChargeTest_FailCycleCount, BatteryTestErrorCodes.ERROR_CHARGETEST_CYCLE_COUNT_FAILURE);
                return false;
            }

            // The presence check follows the alarm and cycle-count checks, which for an absent
            // slot see zeroed values and pass.
            if (BatteryData[ChargeIndex].Present != true)
            {
                HandleTestError("Battery Specified for Charge Test is not Present.", BatteryTestErrorCodes.ERROR_CHARGETEST_INVALID_BATTERY_INDEX);
                return false;
            }

            // Guards the division in the next line.
            if (BatteryInfo[ChargeIndex].DesignCapacity == 0)
            {
                HandleTestError("Battery DesignCapacity reports zero!", BatteryTestErrorCodes.ERROR_CHARGETEST_FULL_CHARGE_CAPACITY_FAILURE);
                return false;
            }

            // Full-charge capacity as a percentage of design: 4200 of 5000 gives 84. With the
            // default limit of 1 only a result of 0 fails.
            uint FullChargePercentage = (uint)((BatteryInfo[ChargeIndex].FullChargeCapacity * 100) / BatteryInfo[ChargeIndex].DesignCapacity);

            // The limit comes from -failfullchargecapacity and is compared as an integer
            // percentage.
            if (FullChargePercentage < ChargeTest_FailFullChargeCapacity)
            {
                HandleTestError("Battery Full Charge Capacity Failure. Value:" + FullChargePercentage + " Limit:" + ChargeTest_FailFullChargeCapacity , BatteryTestErrorCodes.ERROR_CHARGETEST_FULL_CHARGE_CAPACITY_FAILURE);
                return false;
            }

            uint CyclesRemaining;

            // Start
            CurrentState = ChargeTestStates.InitialState;

            // CurrentState was set to InitialState just before, so a pause found here saves
            // InitialState with one cycle; this is the only call that can honour resume.
            VisionControlFileCheck(true, 1);
            
            // Determine if starting from beginning
            if (ChargeTest_Init == true)
            {
                // Starting over writes the state and full cycle count at once, replacing anything
                // saved by an earlier run.
                CurrentState = ChargeTestStates.InitialState;
                CyclesRemaining = ChargeTest_CycleCount;
                WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                WriteRegistryKey("HPBatteryTest", "CycleCount", CyclesRemaining);
            }
            else
            {
                object Data;
                ReadRegistryKey("HPBatteryTest", "State", out Data);
                // A saved State selects resume; if CycleCount is then missing,
                // Convert.ToUInt32(null) returns 0, so the run continues as its last cycle.
                if (Data != null)
                {
                    CurrentState = (ChargeTestStates)Convert.ToUInt32(Data);

                    ReadRegistryKey("HPBatteryTest", "CycleCount", out Data);
                    // Either a numeric or a string registry value converts here.
                    CyclesRemaining = Convert.ToUInt32(Data);
                }
                else
                {
                    // Defaults to start from beginning
                    CurrentState = ChargeTestStates.InitialState;
                    CyclesRemaining = ChargeTest_CycleCount;
                }
            }

            // A resumed run skips InitialState's branches, which otherwise set the progress total,
            // so the total is computed here from a fresh reading.
            if (CurrentState != ChargeTestStates.InitialState)
            {
                GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                uint ChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);

                ChargeTest_PercentTotal = CalculatePercentageCount(CurrentState, ChargeLevel, CyclesRemaining);
            }
      
            uint LogFrequency;
            bool ChargeDisabled = false;
            // Only ParkingState sets ChargeDisabled; every failure path leaves the method with
            // return false instead.
            while (ChargeDisabled == false)
            {
                switch (CurrentState)
                {
                    case ChargeTestStates.InitialState:
                        if (CDM_Mode == true)
                            CDM_LogString("ChargeTest - Initial State.");
                        else
                            DebugPrint("ChargeTest - Initial State.");

                        // Set Charge that batteries are under Normal control
                        hpCasl.enReturnCode csRC = SetBatteryChargeState(99, ChargeControl.Normal);
                        // The 99 index is used here, as in the park sequence, where the code's
                        // comments treat it as both batteries.
                        if (csRC != hpCasl.enReturnCode.SUCCESS)
                        {
                            HandleTestError("Failed Setting AC to Normal Operation.", BatteryTestErrorCodes.ERROR_CHARGETEST_AC_NORMAL_FAILURE);
                            return false;
                        }

                        // Fresh reading and one log entry before deciding how the test continues.
                        GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                        uint NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                        GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);

                        // At or above the upper level the test goes straight to discharging and
                        // counts a cycle; below the reset level it charges first; in between it
                        // first discharges to the reset level.
                        if (NowChargeLevel >= ChargeTest_UpperChargeLevel)
                        {
                            CurrentState = ChargeTestStates.DischargingState;
                            WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                            if (CyclesRemaining > 0)
                                CyclesRemaining--;
                            WriteRegistryKey("HPBatteryTest", "CycleCount", CyclesRemaining);
                            ChargeTest_PercentTotal = CalculatePercentageCount(CurrentState, NowChargeLevel, CyclesRemaining);
                        }
                        else if (NowChargeLevel < ChargeTest_FullChargeReset)
                        {
                            // No cycle is counted when charging from below the reset level; the
                            // decrement happens after the charge completes.
                            CurrentState = ChargeTestStates.ChargingState;
                            WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                            ChargeTest_PercentTotal = CalculatePercentageCount(CurrentState, NowChargeLevel, CyclesRemaining);
                        }
                        else
                        {
                            // Total taken before the discharge loop so its progress updates have a
                            // base.
                            ChargeTest_PercentTotal = CalculatePercentageCount(CurrentState, NowChargeLevel, CyclesRemaining);

                            // From this call on the test battery is held in forced discharge until
                            // the state machine changes it.
                            csRC = SetBatteryChargeState(ChargeIndex, ChargeControl.ForcedDischarge);
                            if (csRC != hpCasl.enReturnCode.SUCCESS)
                            {
                                HandleTestError("Failed Setting Battery to Forced Discharge.", BatteryTestErrorCodes.ERROR_CHARGETEST_FORCED_DISCHARGE_FAILURE);
                                return false;
                            }
                            // Stops GetBatteryTestData from sending Normal and ForcedCharge to the
                            // batteries during the polling below.
                            ChargeStateHeld = true;

                            LogFrequency = 0;
                            if (CDM_Mode == true)
                                CDM_LogString("Initial State: Discharging Battery to FullChargeReset.");
                            else
                                DebugPrint("Initial State: Discharging Battery to FullChargeReset.");

                            // Loops while the level stays above the reset threshold, e.g. from 96%
                            // until a reading of 93% or less.
                            while (NowChargeLevel > ChargeTest_FullChargeReset)
                            {
                                VisionControlFileCheck(false, CyclesRemaining);
                                // On an alarm the test battery and index 99 are returned to Normal
                                // before failing.
                                if (CheckBatteryAlarms(ChargeIndex, BatteryData, BatteryInfo) == false)
                                {
                                    HandleTestError("Battery Alarm Detected. Ending Test.", BatteryTestErrorCodes.ERROR_CHARGETEST_BATTERY_ALARM);
                                    SetBatteryChargeState(ChargeIndex, ChargeControl.Normal);
                                    SetBatteryChargeState(99, ChargeControl.Normal);
                                    return false;
                                }

                                // One-second poll, so LogFrequency counts polls and the default of
                                // 60 logs roughly once a minute.
                                System.Threading.Thread.Sleep(1000);
                                LogFrequency++;

                                GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                                NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                                UpdatePercentageComplete(CurrentState, NowChargeLevel, CyclesRemaining);

                                // Reset after each log so the next entry comes after another
                                // ChargeTest_LogFrequency polls.
                                if (LogFrequency >= ChargeTest_LogFrequency)
                                {
                                    GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);
                                    LogFrequency = 0;
                                }
                            }
                        
                            // After reaching the reset level the test charges next; the cycle
                            // count is unchanged here.
                            CurrentState = ChargeTestStates.ChargingState;
                            WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                        }
                        break;

                    case ChargeTestStates.DischargingState:
                        if (CDM_Mode == true)
                            CDM_LogString("ChargeTest - Discharge State.");
                        else
                            DebugPrint("ChargeTest - Discharge State.");

                        GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                        NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                        GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);

                        // With cycles left the battery is discharged to the lower level and then
                        // recharged; with none left it is discharged to the park level and parked.
                        if (CyclesRemaining > 0)
                        {
                            // Discharge down to (ChargeTest_LowerChargeLevel)%
                            csRC = SetBatteryChargeState(ChargeIndex, ChargeControl.ForcedDischarge);
                            if (csRC != hpCasl.enReturnCode.SUCCESS)
                            {
                                HandleTestError("Failed Setting Battery to Forced Discharge.", BatteryTestErrorCodes.ERROR_CHARGETEST_FORCED_DISCHARGE_FAILURE);
                                return false;
                            }
                            ChargeStateHeld = true;

                            LogFrequency = 0;
                            if (CDM_Mode == true)
                                CDM_LogString("Discharge State: Discharging Battery to LowerChargeLevel.");
                            else
                                DebugPrint("Discharge State: Discharging Battery to LowerChargeLevel.");

                            // Stops at or below the lower level, 5% by default.
                            while (NowChargeLevel > ChargeTest_LowerChargeLevel)
                            {
                                VisionControlFileCheck(false, CyclesRemaining);
                                if (CheckBatteryAlarms(ChargeIndex, BatteryData, BatteryInfo) == false)
                                {
                                    HandleTestError("Battery Alarm Detected. Ending Test.", BatteryTestErrorCodes.ERROR_CHARGETEST_BATTERY_ALARM);
                                    SetBatteryChargeState(ChargeIndex, ChargeControl.Normal);
                                    SetBatteryChargeState(99, ChargeControl.Normal);
                                    return false;
                                }

                                System.Threading.Thread.Sleep(1000);
                                LogFrequency++;

                                GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                                NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                                UpdatePercentageComplete(CurrentState, NowChargeLevel, CyclesRemaining);

                                if (LogFrequency >= ChargeTest_LogFrequency)
                                {
                                    GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);
                                    LogFrequency = 0;
                                }
                            }

                            // Saved before the next iteration so a pause during charging resumes
                            // in ChargingState.
                            CurrentState = ChargeTestStates.ChargingState;
                            WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                        }
                        else
                        {
                            // Discharge down to UpperParkValue if -cycles=0
                            csRC = SetBatteryChargeState(ChargeIndex, ChargeControl.ForcedDischarge);
                            if (csRC != hpCasl.enReturnCode.SUCCESS)
                            {
                                HandleTestError("Failed Setting Battery to Forced Discharge.", BatteryTestErrorCodes.ERROR_CHARGETEST_FORCED_DISCHARGE_FAILURE);
                                return false;
                            }
                            ChargeStateHeld = true;

                            LogFrequency = 0;
                            if (CDM_Mode == true)
                                CDM_LogString("Discharge State: Discharging Battery to UpperParkValue.");
                            else
                                DebugPrint("Discharge State: Discharging Battery to UpperParkValue.");

                            // Stops at or below the upper park level, 60% by default.
                            while (NowChargeLevel > ChargeTest_UpperParkValue)
                            {
                                VisionControlFileCheck(false, CyclesRemaining);
                                if (CheckBatteryAlarms(ChargeIndex, BatteryData, BatteryInfo) == false)
                                {
                                    HandleTestError("Battery Alarm Detected. Ending Test.", BatteryTestErrorCodes.ERROR_CHARGETEST_BATTERY_ALARM);
                                    SetBatteryChargeState(ChargeIndex, ChargeControl.Normal);
                                    SetBatteryChargeState(99, ChargeControl.Normal);
                                    return false;
                                }

                                System.Threading.Thread.Sleep(1000);
                                LogFrequency++;

                                GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                                NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                                UpdatePercentageComplete(CurrentState, NowChargeLevel, CyclesRemaining);

                                if (LogFrequency >= ChargeTest_LogFrequency)
                                {
                                    GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);
                                    LogFrequency = 0;
                                }
                            }

                            // Parking follows; the next iteration runs the park sequence and ends
                            // the loop.
                            CurrentState = ChargeTestStates.ParkingState;
                            WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                        }
                        break;

                    case ChargeTestStates.ChargingState:
                        if (CDM_Mode == true)
                            CDM_LogString("ChargeTest - Charge State.");
                        else
                            DebugPrint("ChargeTest - Charge State.");

                        GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                        NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                        GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);

                        // Charge up to ChargeTest_UpperChargeLevel%
                        csRC = SetBatteryChargeState(ChargeIndex, ChargeControl.ForcedCharge);
                        if (csRC != hpCasl.enReturnCode.SUCCESS)
                        {
                            HandleTestError("Failed Setting Battery to Forced Charge.", BatteryTestErrorCodes.ERROR_CHARGETEST_FORCED_CHARGE_FAILURE);
                            return false;
                        }
                        ChargeStateHeld = true;

                        // Initialize Timeout Failure 
                        uint Last_ChargeLevel = NowChargeLevel;
                        // Timeout tracking restarts whenever the level changes, so the test fails
                        // only when the level stays the same for more than
                        // ChargeTest_ChargeTimeout seconds, e.g. stuck at 85% for over 300 seconds
                        // by default.
                        DateTime Last_ChargeTimeoutTime = DateTime.Now;
                        LogFrequency = 0;
                        if (CDM_Mode == true)
                            CDM_LogString("Charge State: Charging Battery to UpperChargeValue.");
                        else
                            DebugPrint("Charge State: Charging Battery to UpperChargeValue.");

                        // Charges until the upper level is reached; 100 by default, so a battery
                        // reporting 99% at most would never end this loop except through the
                        // timeout.
                        while (NowChargeLevel < ChargeTest_UpperChargeLevel)
                        {
                            VisionControlFileCheck(false, CyclesRemaining);
                            if (CheckBatteryAlarms(ChargeIndex, BatteryData, BatteryInfo) == false)
                            {
                                HandleTestError("Battery Alarm Detected. Ending Test.", BatteryTestErrorCodes.ERROR_CHARGETEST_BATTERY_ALARM);
                                SetBatteryChargeState(ChargeIndex, ChargeControl.Normal);
                                SetBatteryChargeState(99, ChargeControl.Normal);
                                return false;
                            }

                            System.Threading.Thread.Sleep(1000);
                            LogFrequency++;

                            GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                            NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                            UpdatePercentageComplete(CurrentState, NowChargeLevel, CyclesRemaining);

                            if (LogFrequency >= ChargeTest_LogFrequency)
                            {
                                GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);
                                LogFrequency = 0;
                            }

                            // An unchanged level keeps the original start time, so elapsed time
                            // builds up across polls.
                            if (NowChargeLevel == Last_ChargeLevel)
                            {
                                DateTime Now_ChargeTimeoutTime = DateTime.Now;
                                TimeSpan ChargeTimeDelta = Now_ChargeTimeoutTime - Last_ChargeTimeoutTime;
                                if ((ChargeTimeDelta.TotalSeconds > ChargeTest_ChargeTimeout) && (NowChargeLevel == Last_ChargeLevel))
                                {
                                    HandleTestError("Battery Charge Timeout.", BatteryTestErrorCodes.ERROR_CHARGETEST_CHARGE_TIMEOUT);
                                    return false;
                                }
                            }
                            else
                            {
                                Last_ChargeLevel = NowChargeLevel;
                                Last_ChargeTimeoutTime = DateTime.Now;
                            }
                        }

                        // A full charge ends one cycle, so the count is decremented and saved
                        // together with the new state.
                        CurrentState = ChargeTestStates.DischargingState;
                        WriteRegistryKey("HPBatteryTest", "State", Convert.ToUInt32(CurrentState));
                        // Guards against wrapping below zero when a resumed run had no cycles
                        // left.
                        if (CyclesRemaining > 0)
                            CyclesRemaining--;
                        WriteRegistryKey("HPBatteryTest", "CycleCount", CyclesRemaining);
                        break;

                    case ChargeTestStates.ParkingState:
                        if (CDM_Mode == true)
                            CDM_LogString("ChargeTest - Park State.");
                        else
                            DebugPrint("ChargeTest - Park State.");

                        GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                        NowChargeLevel = GetBatteryCapacity(ChargeIndex, BatteryData, BatteryInfo);
                        GenerateBatteryChargeLog(ChargeIndex, BatteryData, BatteryInfo, CurrentState, NowChargeLevel);

                        // Return to Normal Operation
                        csRC = SetBatteryChargeState(ChargeIndex, ChargeControl.Normal);
                        // Normal is sent to the test battery first; a failure here ends the test
                        // before the park commands.
                        if (csRC != hpCasl.enReturnCode.SUCCESS)
                        {
                            HandleTestError("Failed Setting Battery to Normal Operation.", BatteryTestErrorCodes.ERROR_CHARGETEST_NORMAL_OPERATION_FAILURE);
                            return false;
                        }

                        // The idle command's result is not checked, so a failure here does not
                        // stop parking.
                        SetBatteryChargeState(ChargeIndex, ChargeControl.IdleState);

                        // Disable Both Batteries (Normal Idle State)
                        csRC = SetBatteryChargeState(99, ChargeControl.Normal);
                        if (csRC != hpCasl.enReturnCode.SUCCESS)
                        {
                            HandleTestError("Failed Setting AC to Normal Operation.", BatteryTestErrorCodes.ERROR_CHARGETEST_AC_NORMAL_FAILURE);
                            return false;
                        }

                        // Disable Both Batteries (FD Charge Idle State)
                        csRC = SetBatteryChargeState(99, ChargeControl.ForcedDischarge);
                        // Park ends with index 99 in forced discharge; BatteryTestCleanup and
                        // VisionControlFileCheck leave this in place because CurrentState is
                        // ParkingState.
                        if (csRC != hpCasl.enReturnCode.SUCCESS)
                        {
                            HandleTestError("Failed Setting AC to Disabled Charge Operation.", BatteryTestErrorCodes.ERROR_CHARGETEST_AC_DISABLE_FAILURE);
                            return false;
                        }

                        // Ends the state loop; the method then returns true.
                        ChargeDisabled = true;
                        break;
                }
            }     
            
            return true;
        }

        /// <summary>
        /// Runs up to four attempts. Each attempt refreshes all batteries, derives flags for each
        /// present one and calls the native functional test; an attempt is repeated after 5 s when
        /// any slot is absent or any result has a bit in 0xF0. An absent slot therefore always uses
        /// all four attempts. Results are logged, then only slots 0 and 1 are checked against a
        /// fixed list of failure codes.
        /// </summary>
        private bool BatteryStateTest(uint BatteryCount, XmlDocument[] BatteryXmlData, BatteryData[] BatteryData, BatteryInfo[] BatteryInfo, Boolean ACPowerOn, Boolean ACadapterOK)
        {
            uint TestAttempts;
            uint BatteryCompleteCount;

            DateTime TestStartTime = DateTime.Now;

            String SystemID =  GetSystemID();

            // Counts down 4 to 1; the loop ends once no slot needs a retry or the attempts run
            // out.
            TestAttempts = 4;
            do
            {
                // Execute BatteryFunctionalTest on batteries in system
                // 1st Attempt -> 2nd Attempt -> 3rd Attempt
                BatteryCompleteCount = 0;

                if (CDM_Mode == true)
                {
                    uint percent;
                    // Progress per attempt: 4 gives 100 - 99 = 1, 3 gives 34, 2 gives 67 and 1
                    // gives 100.
                    percent = 100 - (((TestAttempts - 1) * 33));
                    CDM_UpdatePercentage(percent);
                }

                // A terminate or pause found here still writes the charge-test registry keys
                // before exiting.
                VisionControlFileCheck(false, 1);
                
                // Refresh also overwrites TestResult with a read error code for slots that fail,
                // before the native test runs.
                GetBatteryTestData(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);
                for (byte bi = 0; bi < SystemBatterySupport; bi++)
                {
                    if (BatteryData[bi].Present == true)
                    {
                        // Both lookups are keyed by the battery's manufacturer string and the
                        // baseboard product from GetSystemID, which may be null.
                        BatteryData[bi].WarrantyLength = SysDiagsBatteryGetWarrantyLength(BatteryData[bi].Manufacturer, SystemID);
                        BatteryData[bi].CalibrationType = SysDiagsBatteryGetCalibrationType(BatteryData[bi].Manufacturer, SystemID);

                        // True only when the over-temperature bit is set in StatusWord.
                        BatteryData[bi].TempAlarm = (((BatteryInfo[bi].StatusWord & BATT_STATUS_OVER_TEMP_ALARM) == BATT_STATUS_OVER_TEMP_ALARM) ? true : false);

                        BatteryData[bi].ChargeTempOk = true;
                        // Temperature is compared in the raw units reported by the data; above 45
                        // or an alarm marks charging unsuitable.
                        if ((BatteryInfo[bi].Temperature > 45) || (BatteryData[bi].TempAlarm == true))
                            BatteryData[bi].ChargeTempOk = false;

                        // Charging is judged possible with a single battery, with two or more
                        // batteries when charge control is supported, or otherwise when this
                        // battery's Current is nonzero.
                        BatteryData[bi].MultiBatteryCharge = false;
                        // Determine Multi Battery Charge (Single Battery, ChargeControl Support, Both Batteries supplying AC)
                        if ((BatteryCount == 1) ||
                            ((BatteryCount > 1) && (ChargeControlSupported == true)) ||
                            ((BatteryCount > 1) && (ChargeControlSupported == false) && (BatteryInfo[bi].Current > 0)))
                        {
                            BatteryData[bi].MultiBatteryCharge = true;
                        }

                        // Determine FullChargeStatus
                        BatteryData[bi].FullChargeStatus = false;
                        // Bit 0x20 of StatusWord is the only source for FullChargeStatus.
                        if ((BatteryInfo[bi].StatusWord & 0x020) == 0x020)
                            BatteryData[bi].FullChargeStatus = true;
                        
                        // Determine ChargeTest
                        BatteryData[bi].ChargeTest = false;
                        // Charge test is allowed only on AC with charging possible, acceptable
                        // temperature, the full-charge bit clear and charge below 90% of full;
                        // e.g. 4000 of 5000 is 80 and qualifies. The adapter must also be OK.
                        if ((ACPowerOn == true) &&
                            (BatteryData[bi].MultiBatteryCharge == true) &&
                            (BatteryData[bi].ChargeTempOk == true) &&
                            (BatteryData[bi].FullChargeStatus == false) &&
                            (BatteryInfo[bi].FullChargeCapacity > 0) &&
                            (((BatteryData[bi].RemainingCapacity * 100) / BatteryInfo[bi].FullChargeCapacity) < 90))
                        {
                            if (ACadapterOK == true)
                            {
                                BatteryData[bi].ChargeTest = true;
                            }
                        }

                        // Determine ChargeCapacity
                        BatteryData[bi].ChargeCapacity = (ushort)((100 * BatteryInfo[bi].FullChargeCapacity) /
                                                       BatteryInfo[bi].DesignCapacity);
                        // Capped so a battery above design reads 100, e.g. 5200 against 5000 gives
                        // 104 and becomes 100.
                        if (BatteryData[bi].ChargeCapacity > 100)
                            BatteryData[bi].ChargeCapacity = 100;

                        // Determine FullCharge
                        BatteryData[bi].FullCharge = false;
                        // Integer division means only 100% or more counts: 4990 of 5000 gives 99
                        // and leaves FullCharge false.
                        if ((BatteryInfo[bi].FullChargeCapacity > 0) &&
                            (((BatteryData[bi].RemainingCapacity * 100) / BatteryInfo[bi].FullChargeCapacity) > 99))
                            BatteryData[bi].FullCharge = true;

                        // Determine DeepDischarge
                        BatteryData[bi].DeepDischarge = false;
                        // Any cell reading from 1 to 2999 marks deep discharge; a zero reading is
                        // skipped as an unused cell.
                        if ((BatteryInfo[bi].CellVoltage1 > 0) && (BatteryInfo[bi].CellVoltage1 < 3000))
                            BatteryData[bi].DeepDischarge = true;
                        if ((BatteryInfo[bi].CellVoltage2 > 0) && (BatteryInfo[bi].CellVoltage2 < 3000))
                            BatteryData[bi].DeepDischarge = true;
                        if ((BatteryInfo[bi].CellVoltage3 > 0) && (BatteryInfo[bi].CellVoltage3 < 3000))
                            BatteryData[bi].DeepDischarge = true;
                        if ((BatteryInfo[bi].CellVoltage4 > 0) && (BatteryInfo[bi].CellVoltage4 < 3000))
                            BatteryData[bi].DeepDischarge = true;

                        // Execute BatteryFunctionalTest
                        BatteryData[bi].TestResult = BatteryFunctionalTest(BatteryInfo[bi], ACPowerOn, BatteryData[bi].ChargeCapacity,
                                                                            BatteryData[bi].ChargeTest, BatteryData[bi].MultiBatteryCharge,
                                                                            BatteryData[bi].ChargeTempOk, BatteryData[bi].DeepDischarge,
                                                                            BatteryData[bi].FullCharge);
                        // Masks bits 4 to 7: 0x91 & 0xF0 is 0x90 and triggers a retry, while a
                        // result of 0x05 does not.
                        if ((BatteryData[bi].TestResult & 0xF0) != 0)
                        {
                            DebugPrint("Battery Test " + bi + " Returned 0x" + Convert.ToString(BatteryData[bi].TestResult, 16) + " -- Retrying");
                            BatteryCompleteCount++;
                        }
                    }
                    else
                    {
                        // Not Present
                        BatteryCompleteCount++;
                    }
                }

                // The 5-second wait happens only when another attempt will follow.
                TestAttempts--;
                if ((BatteryCompleteCount > 0) && (TestAttempts > 0))
                {
                    System.Threading.Thread.Sleep(5000);
                }
            }
            while ((BatteryCompleteCount > 0) && (TestAttempts > 0));

            // Finish time taken after the last attempt, so logged durations include the retry
            // waits.
            DateTime TestCompleted = DateTime.Now;

            // Save results for Battery XML and CDM Result code
            for (byte bi = 0; bi < SystemBatterySupport; bi++)
            {
                DebugPrint("Battery Test " + bi + " Returned 0x" + Convert.ToString(BatteryData[bi].TestResult, 16));
            }

            // Without CDM mode the results go to the XML file; with it they go through the CDM log
            // functions.
            if (CDM_Mode == false)
            {
                GenerateXmlLogFile(BatteryCount, BatteryData, BatteryInfo, TestStartTime, TestCompleted, ACPowerOn, ACadapterOK);
            }
            else
            {
                GenerateCdmLogFile(BatteryCount, BatteryData, BatteryInfo, TestStartTime, TestCompleted, ACPowerOn, ACadapterOK);
            }

            // Check Test Result
            switch (BatteryData[0].TestResult)
            {
                // Only the listed codes fail the test; any other TestResult for slot 0, including
                // values that caused retries but are not listed, counts as a pass.
                case 0x30:  // Checksum Error
                case 0x31:  // Battery Not Supported
                case 0x32:  // Battery Version Not Supported
                case 0x33:  // Battery Info Failed
                case 0x34:  // Pack Part Number Not Supported
                case 0x40:  // Serial Number String Failed
                case 0x41:  // Battery Manufacturer String Failed
                case 0x42:  // Pack Part Number String Failed
                case 0x43:  // Construction Mod String Failed
                case 0x44:  // Hardware Version String Failed
                case 0x45:  // Cell String Failed
                case 0x46:  // DateCode String Failed
                case 0x47:  // Smart Battery String Failed
                case 0x90:  // Battery Access Denied
                case 0x91:  // Battery Not Present
                case 0x92:  // Battery Busy
                case 0x93:  // Battery Information Failed
                    HandleTestError("Battery State Test Failed.  Battery 0 - Result 0x" + Convert.ToString(BatteryData[0].TestResult, 16), BatteryTestErrorCodes.ERROR_STATETEST_FAILURE);
                    return false;
            }

            // Check Test Result
            switch (BatteryData[1].TestResult)
            {
                // Slot 1 is checked even on single-slot systems; its default TestResult of 0 is
                // not listed, so it passes.
                case 0x30:  // Checksum Error
                case 0x31:  // Battery Not Supported
                case 0x32:  // Battery Version Not Supported
                case 0x33:  // Battery Info Failed
                case 0x34:  // Pack Part Number Not Supported
                case 0x40:  // Serial Number String Failed
                case 0x41:  // Battery Manufacturer String Failed
                case 0x42:  // Pack Part Number String Failed
                case 0x43:  // Construction Mod String Failed
                case 0x44:  // Hardware Version String Failed
                case 0x45:  // Cell String Failed
                case 0x46:  // DateCode String Failed
                case 0x47:  // Smart Battery String Failed
                case 0x90:  // Battery Access Denied
                case 0x91:  // Battery Not Present
                case 0x92:  // Battery Busy
                case 0x93:  // Battery Information Failed
                    HandleTestError("Battery State Test Failed.  Battery 1 - Result 0x" + Convert.ToString(BatteryData[1].TestResult, 16), BatteryTestErrorCodes.ERROR_STATETEST_FAILURE);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs from the Ctrl+C handler: unless parked, both batteries and index 99 go back to
        /// Normal, then 100% is reported. The handler does not set Cancel, so the process still
        /// terminates after it returns.
        /// </summary>
        private void BatteryTestCleanup()
        {
            // Set Charge that batteries are under Normal control
            if (CurrentState != ChargeTestStates.ParkingState)
            {
                SetBatteryChargeState(0, ChargeControl.Normal);
                SetBatteryChargeState(1, ChargeControl.Normal);
                SetBatteryChargeState(99, ChargeControl.Normal);
            }

            if (CDM_Mode == true)
            {
                CDM_LogString("Battery Test Killed.  Cleaning Up and Exiting Test.");

                CDM_UpdatePercentage(100);
            }
            else
            {
                DebugPrint("Battery Test Killed.  Cleaning Up and Exiting Test");

                DebugPrint("Update Percentage 100");
            }
        }


        static int Main(string[] args)
        {
            Program BT = new Program();

            // Registered before anything else so an interrupted run can restore charge control.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(delegate
            {
                BT.BatteryTestCleanup();
            });

            // Validate that we are running with HP DLL's
            if (BT.ValidateSupportDlls() != true)
            {
                // Options are not parsed yet, so CDM_Mode and DebugMode are both false and the
                // message is not shown; the exit code 1 is the only signal.
                BT.HandleTestError("One or more support DLL is not signed.", BatteryTestErrorCodes.ERROR_DLL_SIGNING);
                return 1;
            }

            // Native functions are called only after all three signature checks passed.
            return RunBatteryTest(BT, args);
        }

        // Main's steps once the support DLLs are validated
        private static int RunBatteryTest(Program BT, string[] args)
        {
            // Returns 0 whether or not the test passed; in CDM mode the result is reported through
            // CDM_EndTest.
            bool ACPowerOn;
            bool ACadapterOK;

            // Two slots fixed for the whole run; these arrays are passed by reference to every
            // stage, which updates them in place.
            XmlDocument[] BatteryXmlData = new XmlDocument[2];
            BatteryData[] BatteryData = new BatteryData[2];
            BatteryInfo[] BatteryInfo = new BatteryInfo[2];

            object XmlData;

            UInt32 BatteryCount;
            UInt32 RC;

            // Parsing comes first so test mode and all flags are in effect before any status is
            // queried.
            BT.ParseCommandLineOptions(args);

            // Is the System AC Powered?
            ACPowerOn = BT.GetACPowerStatus();
            BT.DebugPrint("AC Power            : " + ACPowerOn);

            // Adapter status is read in test mode as well, since GetSmartAdapterStatus has no
            // test-mode branch.
            ACadapterOK = BT.GetSmartAdapterStatus();
            // Get the number of batteries that system supports
            BT.SystemBatterySupport = BT.GetSupportedBatteryCount();
            BT.DebugPrint("Batteries Supported : " + BT.SystemBatterySupport);

            // Initial read of every slot; a failed slot keeps a null document, so ParseBatteryData
            // skips it, and its code goes into TestResult.
            for (byte bi = 0; bi < BT.SystemBatterySupport; bi++)
            {
                RC = BT.GetBatteryInfo(bi, out XmlData);
                if (RC == 0)
                {
                    // Battery Info
                    BatteryXmlData[bi] = (XmlDocument)XmlData;
                    BT.DebugPrint("Raw dump of XML Data for Battery " + bi);
                    BT.DebugPrint(BatteryXmlData[bi].InnerXml);
                    BT.DebugPrint("...");
                }
                else
                {
                    // Failed
                    BatteryData[bi].TestResult = RC;
                }
            }

            // Parse battery data for all batteries
            BatteryCount = 0;
            // Both slots start absent; only the checks below can mark a battery present.
            BatteryData[0].Present = false;
            BatteryData[1].Present = false;
            for (byte bi = 0; bi < BT.SystemBatterySupport; bi++)
            {
                // A battery counts as present only if its DesignVoltage is one of the six listed
                // values, its DesignCapacity is nonzero and its Temperature is at most 200. A slot
                // whose read failed keeps DesignVoltage 0 and gets 0x90 here, replacing the
                // earlier read code, e.g. 0x92 becomes 0x90.
                BT.ParseBatteryData(bi, BatteryXmlData, BatteryData, BatteryInfo);

                // Validate Nominal Voltage
                if ((BatteryInfo[bi].DesignVoltage != 14400) &&   // 4S
                    (BatteryInfo[bi].DesignVoltage != 14800) &&   // 4S
                    (BatteryInfo[bi].DesignVoltage != 10800) &&   // 3S
                    (BatteryInfo[bi].DesignVoltage != 11100) &&   // 3S
                    (BatteryInfo[bi].DesignVoltage != 7200) &&    // 2S
                    (BatteryInfo[bi].DesignVoltage != 7400))      // 2S
                {
                    BatteryData[bi].TestResult = 0x90; // Battery Access Denied
                }
                else 
                {
                    if (BatteryInfo[bi].DesignCapacity == 0)
                    {
                        BatteryData[bi].TestResult = 0x90; // Battery Access Denied
                    }
                    else
                    {
                        if (BatteryInfo[bi].Temperature > 200)
                        {
                            BatteryData[bi].TestResult = 0x90; // Battery Access Denied
                        }
                        else
                        {
                            BatteryData[bi].Present = true;
                            BatteryCount++;
                        }
                    }
                }
            }
            BT.DebugPrint("Batteries Present   : " + BatteryCount);

            // Is Charge Control supported
            BT.ChargeControlSupported = false;
            // A single present battery needs only AC. Zero or several batteries use the branch
            // below, where only a successful status read counts and the returned value is ignored.
            if (BatteryCount == 1)
            {
                if (ACPowerOn == true)
                    BT.ChargeControlSupported = true;
            }
            else
            {
                // Multi battery support
                if (ACPowerOn == true)
                {
                    UInt32 ChargeControlStatus;
                    // On the two-battery path GetBatteryTestData may still clear this later if a
                    // forced-charge readback fails.
                    BT.ChargeControlSupported = BT.GetChargeControlStatus(out ChargeControlStatus);
                }
            }
            BT.DebugPrint("Charge Control      : " + BT.ChargeControlSupported);

            bool TestSuccessful;
            // Charge test and state test are mutually exclusive; the choice comes from -subtest.
            if (BT.ChargeTest == true)
            {
                BT.DebugPrint("Running ChargeTest...");
                if (BT.CDM_Mode == true)
                {
                    CDM_LogString("Battery Charge Test Started");

                    CDM_UpdatePercentage(0);
                }

                // Battery index comes from -batteryindex and defaults to 0.
                TestSuccessful = BT.BatteryChargeTest(BT.ChargeTest_BatteryIndex, ACPowerOn, BatteryCount, BatteryXmlData, BatteryData, BatteryInfo);

                if (BT.CDM_Mode == true)
                {
                    CDM_UpdatePercentage(100);

                    CDM_LogString("Battery Charge Test Finished");
                }
            }
            else
            {
                BT.DebugPrint("Running StateTest...");
                if (BT.CDM_Mode == true)
                {
                    CDM_LogString("Battery State Test Started");

                    CDM_UpdatePercentage(0);
                }

                // State test uses the arrays filled above and refreshes them itself on each
                // attempt.
                TestSuccessful = BT.BatteryStateTest(BatteryCount, BatteryXmlData, BatteryData, BatteryInfo, ACPowerOn, ACadapterOK);

                if (BT.CDM_Mode == true)
                {
                    CDM_UpdatePercentage(100);

                    CDM_LogString("Battery State Test Finished");
                }
            }

            // In CDM mode the outcome is reported as 1 for failure and 0 for success.
            if (TestSuccessful != true)
            {
                if (BT.CDM_Mode == true)
                {
                    CDM_EndTest(1);
                }
            }
            else
            {
                if (BT.CDM_Mode == true)
                {
                    CDM_EndTest(0);
                }
            }

            BT.DebugPrint("Battery Test Complete");

            // Exit code does not reflect the test result.
            return 0;
        }

        /// <summary>
        /// True starts from InitialState and overwrites the saved registry state; the resume
        /// keyword in the control file clears it so the saved state is used.
        /// </summary>
        private bool ChargeTest_Init = true;
        /// <summary>
        /// Number of full discharge/charge cycles; it is saved to the registry and counted down as
        /// cycles complete.
        /// </summary>
        private uint ChargeTest_CycleCount = 1;
        private uint ChargeTest_ChargeTimeout = 300;   // Timeout if Capacity does not change in 300 seconds.
        private uint ChargeTest_UpperChargeLevel = 100;  // Upper Charge Level
        private uint ChargeTest_LowerChargeLevel = 5;    // Lower Charge Level
        private uint ChargeTest_UpperParkValue = 60;     // Upper Park Value for Discharge
        private uint ChargeTest_LowerParkValue = 40;     // Lower Park Value for Discharge
        private uint ChargeTest_FullChargeReset = 93;    // Charge Battery back to full before writing cycle count
        private uint ChargeTest_LogFrequency = 60;       // Log Battery Info to C:\BatteryCharge.log
        private uint ChargeTest_FailFullChargeCapacity = 1;  // Allowable fail rate in %, default == amy missing/failing
        private uint ChargeTest_FailCycleCount = 1000;       // Fail if cycle count greater than value
        /// <summary>
        /// Must be 0 or 1, since it indexes the two-slot arrays directly.
        /// </summary>
        private byte ChargeTest_BatteryIndex = 0;

        /// <summary>
        /// Kept as a field rather than a local so VisionControlFileCheck and the Ctrl+C cleanup can
        /// see which stage the charge test is in; 0 is InitialState.
        /// </summary>
        private ChargeTestStates CurrentState = 0;

        /// <summary>
        /// Numbers are saved to the registry as State and cast back on resume, so changing them
        /// would misread state saved by an earlier run.
        /// </summary>
        private enum ChargeTestStates : byte
        {
            InitialState = 0,
            ChargingState = 1,
            DischargingState = 2,
            ParkingState = 3,
        }

        /// <summary>
        /// Numbers entries in the charge log; starts at 1 each time the process starts.
        /// </summary>
        private uint ChargeTest_LogInstance = 1;

        /// <summary>
        /// Denominator for UpdatePercentageComplete, set at test start, at resume and when
        /// InitialState picks its next step.
        /// </summary>
        private uint ChargeTest_PercentTotal = 0;
    }
}
