using System;
using System.Collections;

namespace PRITEVEL
{
    // One battery's results from BatteryTest's Battery.xml: the r values, then the p (properties) and
    // v (test variables) values in the order BatteryTest's GenerateXmlLogFile writes them.
    class BCResults
    {
        /// <summary>
        /// Fields default to empty strings and zero, and keep those values when the matching p or v
        /// values are absent.
        /// </summary>
        internal string testDate = "";
        internal string deviceName = "";
        internal int devicesSupported;
        internal int deviceCount;
        internal int deviceInstance;
        internal int testResultCode;
        internal string testDuration = "";

        /// <summary>
        /// Both lists are filled in file order, so every index used in updateProperties and
        /// updateTestVariables depends on that order.
        /// </summary>
        internal ArrayList debugProperties = new ArrayList();
        internal ArrayList testVariables = new ArrayList();

        internal string designCapacity = "";
        internal string fullChargeCapacity = "";
        internal string remainingCapacity = "";
        internal string maxError = "";
        internal int cycleCount;
        internal string temperature = "";
        internal string voltage = "";
        internal int current;
        internal string designVoltage = "";
        internal int batteryStatus;
        internal string cellVoltage1 = "";
        internal string cellVoltage2 = "";
        internal string cellVoltage3 = "";
        internal string cellVoltage4 = "";
        internal string serialNumber = "";
        internal string manufacturerName = "";
        internal string batteryCTNumber = "";

        internal int systemBatterySupport;
        internal int batteryCount;
        internal string acPowerOn = "";
        internal int chargeCapacity;

        // p 1-17: DesignCapacity, FullChargeCapacity, RemainingCapacity, MaxError, CycleCount, Temperature, Voltage,
        // Current, DesignVoltage, StatusWord, CellVoltage1-4, SerialNumber, Manufacturer, CTLabel
        internal void updateProperties()
        {
            // Needs at least 17 values. Fewer throws ArgumentOutOfRangeException, which the
            // loader's catch swallows, ending the load. Convert.ToInt32 throws on an empty or
            // non-numeric string.
            designCapacity = (string)debugProperties[0];
            fullChargeCapacity = (string)debugProperties[1];
            remainingCapacity = (string)debugProperties[2];
            maxError = (string)debugProperties[3];
            cycleCount = Convert.ToInt32(debugProperties[4]);
            temperature = (string)debugProperties[5];
            voltage = (string)debugProperties[6];
            current = Convert.ToInt32(debugProperties[7]);
            designVoltage = (string)debugProperties[8];
            batteryStatus = Convert.ToInt32(debugProperties[9]);
            cellVoltage1 = (string)debugProperties[10];
            cellVoltage2 = (string)debugProperties[11];
            cellVoltage3 = (string)debugProperties[12];
            cellVoltage4 = (string)debugProperties[13];
            serialNumber = (string)debugProperties[14];
            manufacturerName = (string)debugProperties[15];
            batteryCTNumber = (string)debugProperties[16];
        }

        // v 1-16: instance, WarrantyLength, CalibrationType, SystemBatterySupport, BatteryCount, ChargeControl,
        // ACPowerOn, ChargeTempOk, MultiBatteryCharge, ChargeTest, ChargeCapacity, TempAlarm, DeepDischarge,
        // FullCharge, FullChargeStatus, ACadapterOK
        internal void updateTestVariables()
        {
            // Indexes are zero-based, so index 3 is v 4 (SystemBatterySupport), 4 is BatteryCount,
            // 6 is ACPowerOn and 10 is ChargeCapacity. At least 11 values are needed.
            systemBatterySupport = Convert.ToInt32(testVariables[3]);
            batteryCount = Convert.ToInt32(testVariables[4]);
            acPowerOn = (string)testVariables[6];
            chargeCapacity = Convert.ToInt32(testVariables[10]);
        }
    }
}
