using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace BatterySuite.Tests
{
    // BatteryTest.exe stops at its DLL-signature check on every run here (exit code 1), so each job is run
    // behind it through BatteryTestRunner, with the program's own test-data file and the hpCasl stand-in.
    // The state test runs with MONO_IOMAP=all, so Battery.xml lands in the folders that Battery Check's
    // XmlDocument.Load reads; the charge test without it, as Mono's File.Exists doesn't map C:\vision.ctl:
    // there the Windows paths are files in the working folder whose names hold the backslashes.
    [Collection("Battery.xml")]
    public class BatteryTestTests
    {
        internal static readonly string BatteryXml = "/usr/share/Velvito-Calmelix/HP Support Framework/Resources/Temp/Battery.xml";
        readonly string dir = Run.NewFolder();
        readonly XmlDocument input = new XmlDocument();

        public BatteryTestTests()
        {
            File.Copy(Path.Combine(Run.BuildDir, "CaslMachineState.xml"), Path.Combine(dir, "state.xml"));
            input.Load(Path.Combine(Run.BuildDir, "..", "tests", "data", "BatteryTestInput.xml"));
        }

        XmlElement Battery(int instance)
        {
            return (XmlElement)input.SelectSingleNode("//device[@instance='" + instance + "']/BatteryInfo");
        }

        internal static int BatteryTest(string dir, XmlDocument input, string args, out string output)
        {
            string inputFile = Path.Combine(dir, "input.xml");
            input.Save(inputFile);
            var env = new Dictionary<string, string>
            {
                { "HPCASL_STATE", Path.Combine(dir, "state.xml") },
            };
            if (!args.Contains("chargetest"))
                env["MONO_IOMAP"] = "all";
            return Run.Program(Path.Combine("..", "tests", "bin", "BatteryTestRunner.exe"), args + " -test=" + inputFile, env, out output, dir);
        }

        string BatteryTest(string args)
        {
            string output;
            Assert.Equal(0, BatteryTest(dir, input, args, out output));
            return output;
        }

        string ChargeOverride()
        {
            var state = new XmlDocument();
            state.Load(Path.Combine(dir, "state.xml"));
            return state.SelectSingleNode("//Command[@name='Diags.BatteryChargeControlOverride']").InnerText;
        }

        static object Registered(string name)
        {
            return Registry.CurrentUser.OpenSubKey("Software\\Velvito-Calmelix\\HPBatteryTest").GetValue(name).ToString();
        }

        [Fact]
        public void UsagePrintsTheOptions()
        {
            string output = BatteryTest("run -?");
            Assert.StartsWith("Usage: BatteryTest [options]", output);
            Assert.Contains("-failcyclecount=<#>", output);
        }

        [Fact]
        public void StateTestWritesBatteryXmlForEachBattery()
        {
            File.Delete(BatteryXml);
            BatteryTest("run");
            var results = new XmlDocument();
            results.Load(BatteryXml);
            XmlNodeList batteries = results.SelectNodes("/BatteryTest/result");
            Assert.Equal(2, batteries.Count);
            Assert.Equal("0", batteries[0].SelectSingleNode("r[@i='6']").InnerText);
            Assert.Equal("3", batteries[1].SelectSingleNode("r[@i='6']").InnerText);       // OK, battery too warm to charge
            Assert.Equal("3800", batteries[0].SelectSingleNode("p[@i='2']").InnerText);
            Assert.Equal("SANYO", batteries[1].SelectSingleNode("p[@i='16']").InnerText);
            Assert.Equal("3", batteries[0].SelectSingleNode("v[@i='2']").InnerText);       // warranty through HpBwcDecode
            Assert.Equal("2", batteries[1].SelectSingleNode("v[@i='3']").InnerText);       // calibration type
            Assert.Equal("False", batteries[1].SelectSingleNode("v[@i='8']").InnerText);   // ChargeTempOk
            Assert.Equal("95", batteries[0].SelectSingleNode("v[@i='11']").InnerText);     // ChargeCapacity
            Assert.Equal("True", batteries[0].SelectSingleNode("v[@i='15']").InnerText);   // FullChargeStatus
        }

        [Fact]
        public void CdmModeSendsTheResultsThroughHpBatteryCdm()
        {
            File.Delete(BatteryXml);
            string output = BatteryTest("run -cdm");
            Assert.Contains("CDM_HandleCommandLineOptions 1 -cdm", output);
            Assert.Contains("CDM_LogResult 0x0\nCDM_LogResult 0x3\nCDM_LogString <BatteryTest>", output);
            Assert.Contains("CDM_LogString <p i=\"16\">SANYO</p>", output);
            Assert.EndsWith("CDM_LogString Battery State Test Finished\nCDM_EndTest 0\n", output);
            Assert.False(File.Exists(BatteryXml));
        }

        [Fact]
        public void MissingAndInvalidBatteriesGetTheirCodesAndFailTheStateTest()
        {
            Battery(1).ParentNode.ParentNode.RemoveChild(Battery(1).ParentNode);
            Battery(2)["DesignVoltage"].InnerText = "12000";
            string output = BatteryTest("run -cdm");
            Assert.Contains("CDM_LogResult 0x91\nCDM_LogResult 0x90\n", output);
            Assert.DoesNotContain("<p i=", output);
            Assert.Contains("CDM_LogError 831012 Battery State Test Failed.  Battery 0 - Result 0x91", output);
            Assert.EndsWith("CDM_EndTest 1\n", output);
        }

        [Fact]
        public void BatteryWithoutFullChargeCapacityIsGradedByHpBLogic()
        {
            Battery(1)["LastFullChargeCapacity"].InnerText = "0";
            string output = BatteryTest("run -cdm");
            Assert.Contains("CDM_LogResult 0x47\nCDM_LogResult 0x3\n", output);
        }

        [Fact]
        public void ChargeTestWalksItsStatesAndLogsEach()
        {
            BatteryTest("run -subtest=chargetest -upperparklevel=100");
            string log = File.ReadAllText(Path.Combine(dir, "C:\\BatteryCharge.log"));
            Assert.Equal(new[] { "InitialState", "DischargingState", "ParkingState" },
                log.Split('\n').Where(l => l.Contains("<TestState>")).Select(l => l.Trim().Replace("<TestState>", "").Replace("</TestState>", "")));
            Assert.Equal("3", Registered("State"));
            Assert.Equal("0", Registered("CycleCount"));
            Assert.Equal("0 2 0 0", ChargeOverride());  // both batteries held in forced discharge (charge disabled)
        }

        [Fact]
        public void ChargeTestEndsWithTheErrorOfEachCheck()
        {
            var cases = new Dictionary<string, System.Action>
            {
                { "831001 ChargeTest requires AC Power.", () => input.SelectSingleNode("//ACStatus").InnerText = "false" },
                { "831002 Charge Control is not supported", () => input.SelectSingleNode("//ChargeControl").InnerText = "false" },
                { "831003 Battery Alarm Detected. Ending Test.", () => Battery(1)["StatusWord"].InnerText = "4096" },
                { "831004 Battery Cycle Count Failure. Value:120 Limit:100", () => { } },
                { "831005 Battery Full Charge Capacity Failure. Value:95 Limit:99", () => { } },
                { "831009 Battery Charge Timeout.", () => Battery(1)["RemainingCapacity"].InnerText = "1900" },
            };
            var options = new Dictionary<string, string>
            {
                { "831004", " -failcyclecount=100" },
                { "831005", " -failfullchargecapacity=99" },
                { "831009", " -chargetimeout=1" },
            };
            string original = input.OuterXml;
            foreach (var check in cases)
            {
                input.LoadXml(original);
                check.Value();
                string code = check.Key.Substring(0, 6), extra;
                options.TryGetValue(code, out extra);
                string output = BatteryTest("run -cdm -subtest=chargetest" + extra);
                Assert.Contains("CDM_LogError " + check.Key, output);
                Assert.Equal(1, output.Split('\n').Count(l => l.StartsWith("CDM_LogError")));
                Assert.EndsWith("CDM_EndTest 1\n", output);
                if (code == "831009")
                    Assert.Equal("0 1 0 0", ChargeOverride());  // battery 0 held in forced charge through the polls
            }
        }

        [Fact]
        public void VisionControlFileTerminatesPausesAndResumes()
        {
            string vision = Path.Combine(dir, "C:\\vision.ctl");
            File.WriteAllText(vision, "terminate");
            string output = BatteryTest("run -cdm -subtest=chargetest");
            Assert.Contains("Detected Terminate command", output);
            Assert.EndsWith("CDM_EndTest 1\n", output);
            Assert.Equal("0 0 0 0", ChargeOverride());

            File.WriteAllText(vision, "pause");
            Assert.Contains("Detected Pause command", BatteryTest("run -cdm -subtest=chargetest"));

            File.WriteAllText(vision, "resume");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Velvito-Calmelix\\HPBatteryTest"))
                key.SetValue("State", 3u);
            output = BatteryTest("run -cdm -subtest=chargetest");
            Assert.Contains("Detected Resume command", output);
            Assert.DoesNotContain("Initial State", output);
            Assert.Contains("CDM_LogString ChargeTest - Park State.", output);
            Assert.EndsWith("CDM_EndTest 0\n", output);
        }

        [Fact]
        public void CtrlCCleanupSetsChargeControlBackToNormal()
        {
            File.WriteAllText(Path.Combine(dir, "state.xml"), File.ReadAllText(Path.Combine(dir, "state.xml")).Replace(">0 0 0 0<", ">1 1 0 0<"));
            string output = BatteryTest("cleanup -cdm");
            Assert.EndsWith("CDM_LogString Battery Test Killed.  Cleaning Up and Exiting Test.\nCDM_UpdatePercentage 100\n", output);
            Assert.Equal("0 0 0 0", ChargeOverride());
        }
    }
}
