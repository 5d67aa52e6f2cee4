/*
 * Runs Wireless.exe against a private copy of CaslMachineState.xml named by HPCASL_STATE, then
 * checks both its printed output and the state it writes back. CurrentState reads a device's
 * CurrentState from that file, so a test can confirm that a request changed the stored state and
 * not only the text. Some tests edit the file's command entries first to make the program report
 * an error.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace BatterySuite.Tests
{
    public class WirelessTests
    {
        /// <summary>
        /// A new copy per test instance, so state changes made by one test never reach another.
        /// </summary>
        readonly string state = Path.Combine(Run.NewFolder(), "state.xml");

        public WirelessTests()
        {
            File.Copy(Path.Combine(Run.BuildDir, "CaslMachineState.xml"), state);
        }

        string Wireless(string args)
        {
            string output;
            Run.Program("Wireless.exe", args, new Dictionary<string, string> { { "HPCASL_STATE", state } }, out output);
            return output;
        }

        string CurrentState(string device)
        {
            var doc = new XmlDocument();
            doc.Load(state);
            // Finds the element whose TechnologyType text is the device and returns the
            // CurrentState element beside it, or null when no device matches.
            foreach (XmlElement node in doc.GetElementsByTagName("TechnologyType"))
                if (node.InnerText == device)
                    return node.ParentNode["CurrentState"].InnerText;
            return null;
        }

        [Fact]
        public void StatusTableListsEveryDeviceWithAndWithoutArgument()
        {
            foreach (string args in new[] { "", "status" })
            {
                string output = Wireless(args);
                Assert.Contains("WLAN        |On          |Enabled in Device Manager", output);
                Assert.Contains("Bluetooth   |Off         |Disabled in Device Manager", output);
                Assert.Contains("WWAN        |Off         |Unable to access Device Manager Info", output);
                // GPS has an empty third column, so the row ends at the newline.
                Assert.Contains("GPS         |Off         |\n", output);
            }
        }

        [Fact]
        public void HelpPrintsUsage()
        {
            string output = Wireless("HELP");
            Assert.StartsWith("Usage:", output);
            Assert.Contains("ALL         : all of the above", output);
        }

        [Fact]
        public void TurningADeviceOffRequestsItAndShowsTheNewStatus()
        {
            string output = Wireless("-d wlan off");
            Assert.Contains("Requested WLAN device to be turned off", output);
            Assert.Contains("WLAN        |Off", output);
            // After a change, only the requested device's row is printed.
            Assert.DoesNotContain("Bluetooth   |", output);
            Assert.Equal("Off", CurrentState("WLAN"));

            // Device and state words are matched without regard to case.
            Assert.Contains("WLAN device is already turned off", Wireless("-d WLAN OFF"));
        }

        [Fact]
        public void DevicesSharingAPowerSourceTurnOnTogether()
        {
            string output = Wireless("-d gps on");
            Assert.Contains("Requested WWAN device to be turned on", output);
            Assert.Contains("Requested GPS device to be turned on", output);
            // WWAN is switched on along with GPS, while Bluetooth keeps its state.
            Assert.Equal("On", CurrentState("WWAN"));
            Assert.Equal("Off", CurrentState("Bluetooth"));
        }

        [Fact]
        public void AllDevicesTurnOnUnlessAllAreOnAlready()
        {
            Assert.Contains("Requested ALL devices to be turned on", Wireless("-d all on"));
            Assert.Equal("On", CurrentState("Bluetooth"));
            // The second identical request changes nothing and says so.
            Assert.Contains("ALL devices are already turned on", Wireless("-d all on"));
        }

        [Fact]
        public void WrongArgumentsPrintTheSyntax()
        {
            string output = Wireless("-d modem on");
            Assert.StartsWith("Invalid wireless device type", output);
            Assert.Contains("Command Line Syntax is:", output);
            // A wrong option, a bad state word, a missing state or extra words after status each
            // fail.
            foreach (string args in new[] { "-x wlan on", "-d wlan maybe", "-d wlan", "status now" })
                Assert.StartsWith("Invalid arguments", Wireless(args));
        }

        [Fact]
        public void CaslFailurePrintsItsMessage()
        {
            var doc = new XmlDocument();
            doc.Load(state);
            var globalChanged = (XmlElement)doc.SelectSingleNode("//Command[@name='Wireless.GlobalChanged']");
            // The rc attribute sets the return code this command gives, so status fails with that
            // code.
            globalChanged.SetAttribute("rc", "MESSAGE_ACCESS_DENIED");
            doc.Save(state);
            Assert.StartsWith("Access denied error. Return code : MESSAGE_ACCESS_DENIED", Wireless("status"));

            // The same in-memory document is edited again, and with the command removed the
            // request fails with E_DEVICE_NOT_SUPPORTED.
            doc.DocumentElement.RemoveChild(globalChanged);
            doc.Save(state);
            Assert.StartsWith("CASL error. Return code : E_DEVICE_NOT_SUPPORTED", Wireless("-d wlan on"));
        }
    }
}
