// Stand-in for HP.SupportFramework.HPSFReporting, the maker's telemetry service. It keeps the customer
// participation setting (CIP: 0 not asked, 1 yes, 2 no) in the registry and records what it is sent,
// one line a call, in the file HPSF_REPORTING_LOG names (else to the trace listeners).
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace HP.SupportFramework.HPSFReporting
{
    public class Reporting
    {
        const string sKey = "Software\\MellaDor\\HPSFReporting";

        public string ProductVersion { get; set; }

        public string BCNameOverride { get; set; }

        // Ceement, the service that carries the reports, as setup records it
        public bool isCeementInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\MellaDor\\SDPApp"))
                return key != null && !string.IsNullOrEmpty(key.GetValue("CeePath") as string);
        }

        public int getCIP()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sKey))
                return key == null ? 0 : Convert.ToInt32(key.GetValue("CIP", 0));
        }

        public void setCIP(int participation)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sKey))
                key.SetValue("CIP", participation);
            Record("setCIP " + participation);
        }

        public void sendCustomerFeedback(int type, string launchPoint, int context)
        {
            Record("sendCustomerFeedback " + type + " " + launchPoint + " " + context);
        }

        public void sendReport(BatteryData[] data, int launchContext)
        {
            if (getCIP() != 1)
            {
                Record("sendReport not sent: no participation");
                return;
            }
            foreach (BatteryData battery in data.Where(d => d != null))
                Record("sendReport " + BCNameOverride + " " + ProductVersion + " " + launchContext + " " + battery);
        }

        static void Record(string line)
        {
            string log = Environment.GetEnvironmentVariable("HPSF_REPORTING_LOG");
            if (log == null)
                System.Diagnostics.Trace.WriteLine(line);
            else
                File.AppendAllText(log, line + Environment.NewLine);
        }
    }

    public class BatteryData
    {
        public string Instance { get; set; }
        public string SubTable { get; set; }
        public string TestResult { get; set; }
        public string Status { get; set; }
        public string InWarranty { get; set; }
        public string SerialNumber { get; set; }
        public string SatId { get; set; }
        public string ManufactureDate { get; set; }
        public string CTNumber { get; set; }
        public string BatteryManufactureName { get; set; }
        public string BatteryACPower { get; set; }
        public string BatterySupportedCount { get; set; }
        public string DesignCapacity { get; set; }
        public string FullChargeCapicity { get; set; }
        public string RemainingCapacity { get; set; }
        public string StorageCapacity { get; set; }
        public string MaxError { get; set; }
        public string CycleCount { get; set; }
        public string Temperature { get; set; }
        public string TerminalVoltage { get; set; }
        public string Current { get; set; }
        public string DesignVoltage { get; set; }
        public string CellVoltage1 { get; set; }
        public string CellVoltage2 { get; set; }
        public string CellVoltage3 { get; set; }
        public string CellVoltage4 { get; set; }

        public override string ToString()
        {
            return string.Join(";", GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(this)));
        }
    }
}
