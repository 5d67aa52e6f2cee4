using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace BatterySuite.Tests
{
    // A Battery.xml that BatteryTest writes with the program's test data, battery 1 failing its validation.
    public class BatteryXmlFromBatteryTest
    {
        internal readonly Assembly Pritevel = Assembly.LoadFrom(Path.Combine(Run.BuildDir, "PRITEVEL.exe"));
        internal readonly Array Results;

        public BatteryXmlFromBatteryTest()
        {
            string dir = Run.NewFolder();
            File.Copy(Path.Combine(Run.BuildDir, "CaslMachineState.xml"), Path.Combine(dir, "state.xml"));
            var input = new XmlDocument();
            input.Load(Path.Combine(Run.BuildDir, "..", "tests", "data", "BatteryTestInput.xml"));
            // Raising this value makes the second battery fail validation, so result 1 then has
            // code 0x90 and no details.
            input.SelectSingleNode("//device[@instance='2']//DesignVoltage").InnerText = "12000";
            // Deleted first, so the results loaded below can only come from this run's
            // Battery.xml.
            File.Delete(BatteryTestTests.BatteryXml);
            string output;
            BatteryTestTests.BatteryTest(dir, input, "run", out output);

            object settings = New("PRITEVEL.csSettings");
            Run.Call(settings, "loadTestResultsXml", BatteryTestTests.BatteryXml);
            Results = (Array)settings.GetType().GetProperty("Results").GetValue(settings);
        }

        internal object New(string type)
        {
            // true lets the program's non-public constructors be used.
            return Activator.CreateInstance(Pritevel.GetType(type), true);
        }
    }

    // Battery Check is WPF: what of it runs under Mono without WPF types is tested here.
    [Collection("Battery.xml")]
    public class BatteryCheckTests : IClassFixture<BatteryXmlFromBatteryTest>
    {
        /// <summary>
        /// xUnit builds the fixture once for all tests here; the Collection keeps classes that
        /// share Battery.xml from running at the same time.
        /// </summary>
        readonly BatteryXmlFromBatteryTest written;

        public BatteryCheckTests(BatteryXmlFromBatteryTest written)
        {
            this.written = written;
        }

        object Result(int i)
        {
            return written.Results.GetValue(i);
        }

        object Field(int i, string field)
        {
            return Run.Field(Result(i), field);
        }

        [Fact]
        public void ResultsTakeBatteryTestsValuesInItsOrder()
        {
            // Fields compare as objects, so each expected value needs the field's own type: int
            // for codes and counts, string for capacities.
            Assert.Equal(0, Field(0, "testResultCode"));
            Assert.Equal(2, Field(0, "devicesSupported"));
            Assert.Equal("4000", Field(0, "designCapacity"));
            Assert.Equal("3800", Field(0, "fullChargeCapacity"));
            Assert.Equal(120, Field(0, "cycleCount"));
            Assert.Equal(224, Field(0, "batteryStatus"));
            Assert.Equal("0", Field(0, "cellVoltage4"));
            // The serial number holds the satId, a space, then the manufacture date; the log and
            // the date rules below split it.
            Assert.Equal("01234 2024/01/15", Field(0, "serialNumber"));
            Assert.Equal("Velvito-Calmelix", Field(0, "manufacturerName"));
            Assert.Equal("5CH0A1B2C3D4E5", Field(0, "batteryCTNumber"));
            Assert.Equal(2, Field(0, "systemBatterySupport"));
            Assert.Equal(1, Field(0, "batteryCount"));
            Assert.Equal("True", Field(0, "acPowerOn"));
            // 95 is 3800 / 4000 as a percent.
            Assert.Equal(95, Field(0, "chargeCapacity"));
        }

        [Fact]
        public void BatteryFailingValidationHasItsCodeAndNoDetails()
        {
            Assert.Equal(1, Field(1, "deviceInstance"));
            Assert.Equal(0x90, Field(1, "testResultCode"));
            Assert.Equal("", Field(1, "designCapacity"));
        }

        [Fact]
        public void LogHoldsEachBatterysDataAndTheProduct()
        {
            object settings = written.New("PRITEVEL.csSettings");
            // logBCData is called through reflection, so the array must have the program's element
            // type; an object[] would not bind.
            Array data = Array.CreateInstance(written.Pritevel.GetType("PRITEVEL.internalBatteryData"), 2);
            data.SetValue(Run.Call(settings, "getInternalBatteryDataObject", Result(0)), 0);
            data.SetValue(Run.Call(settings, "getInternalBatteryDataObject", Result(1)), 1);
            // Old logs are removed so that Single below finds only this run's file. Single fails
            // if there is none or more than one.
            string logs = "/usr", prefix = "share\\MellaDor\\HP Support Framework\\Logs\\Application\\BatteryCheck\\";
            foreach (string old in Directory.GetFiles(logs, prefix + "*"))
                File.Delete(old);

            Run.Call(written.New("PRITEVEL.BCLogging"), "logBCData", data);

            var log = new XmlDocument();
            log.Load(new StreamReader(Directory.GetFiles(logs, prefix + "*.xml").Single()));
            Func<string, string> value = path => ((XmlElement)log.SelectSingleNode(path)).GetAttribute("value");
            Assert.Equal("4000", value("//element[@name='Battery0']/attribute[@name='DesignCapacity']"));
            Assert.Equal("2024/01/15", value("//element[@name='Battery0']/attribute[@name='ManufactureDate']"));
            Assert.Equal("01234", value("//element[@name='Battery0']/attribute[@name='satId']"));
            Assert.Equal("90", value("//element[@name='Battery1']/attribute[@name='TestResult']"));   // no battery data: its code and slot
            Assert.Equal("1", value("//element[@name='Battery1']/attribute[@name='SubTable']"));
            Assert.Null(log.SelectSingleNode("//element[@name='Battery1']/attribute[@name='DesignCapacity']"));
            Assert.Equal("3JX12EA", value("//element[@name='Product']/attribute[@name='ProductNumber']"));
            // The UTC suffix is dropped so that Parse reads the time as given, for comparison with
            // UtcNow.
            DateTime start = DateTime.Parse(value("//session-tracking-info/attribute[@name='start']").Replace(" UTC", ""));
            Assert.InRange(DateTime.UtcNow - start, TimeSpan.Zero, TimeSpan.FromMinutes(5));   // build.sh runs the tests outside UTC
            object reported = Run.Call(settings, "getBatteryDataObject", Result(1));   // the report's too
            Assert.Equal("90", reported.GetType().GetProperty("TestResult").GetValue(reported));
        }

        [Fact]
        public void ManufactureDateAndSpareRulesReadTheSerialNumber()
        {
            object settings = written.New("PRITEVEL.csSettings");
            object battery = written.New("PRITEVEL.BCResults");
            // Writes the program's private instance fields directly.
            Action<string, object> set = (field, v) => battery.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(battery, v);
            Func<DateTime> made = () => (DateTime)Run.Call(settings, "getBatteryManufactureDate", battery);

            set("serialNumber", "01234 2024/01/15");
            Assert.Equal(new DateTime(2024, 1, 15), made());
            set("serialNumber", "01234 03/09/2023");
            // Month first: 03/09/2023 reads as 9 March 2023.
            Assert.Equal(new DateTime(2023, 3, 9), made());
            set("serialNumber", "01234 2023-03-09");
            // A date with dashes is not read, so the date falls back to 0001-01-01 and this
            // battery is not spare.
            Assert.Equal(new DateTime(1, 1, 1), made());
            Assert.Equal(false, Run.Call(settings, "canBeSpare", battery));

            set("serialNumber", "01234 " + DateTime.Now.AddDays(-100).ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            set("cycleCount", 50);
            set("chargeCapacity", 81);
            Assert.Equal(true, Run.Call(settings, "canBeSpare", battery));
            set("cycleCount", 51);
            Assert.Equal(false, Run.Call(settings, "canBeSpare", battery));
        }

        [Fact]
        public void ResultCodesMapToTheirDiagnosticsCodes()
        {
            object settings = written.New("PRITEVEL.csSettings");
            // Several result codes share one diagnostics code; 96 and 0x91 both give FFFFFFFF.
            var expected = new Dictionary<int, string> { { 0, "6144" }, { 19, "6144" }, { 35, "6147" }, { 48, "6152" }, { 64, "6148" }, { 71, "6151" }, { 96, "FFFFFFFF" }, { 0x91, "FFFFFFFF" } };
            foreach (var code in expected)
                Assert.Equal(code.Value, Run.Call(settings, "mapResult", code.Key));
            string properties = (string)Run.Call(settings, "getAPIPropertiesString", Result(0));
            Assert.StartsWith("DesignCapacity=4000,FullChargeCapacity=3800,RemainingCapacity=3800,", properties);
            // The same battery's acPowerOn of "True" shows here as BatteryACPower=1.
            Assert.Contains(",BatteryACPower=1,BatterySupportedCount=1,SerialNumber=01234 2024/01/15,", properties);
        }
    }
}
