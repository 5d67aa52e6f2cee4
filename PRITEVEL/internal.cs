/*
 * Holds one battery's diagnostic readings as plain strings with no parsing or validation, so a
 * missing reading is simply null. logBCData reads most of these properties and writes them as XML
 * attributes, turning null or empty ones into NA. HealthStatus, Source, Table and WarrantyID are
 * not written by logBCData.
 */
namespace PRITEVEL
{
    // Internal battery data
    class internalBatteryData
    {
        /// <summary>
        /// Appended to the word Battery to name the record's XML element, so two records with the
        /// same Instance produce elements with the same name.
        /// </summary>
        private string instance;
        private string healthStatus;
        /// <summary>
        /// logBCData parses this with base 16 and treats 0x60 and above as a POST error, logging
        /// only this value and the sub-table in that case.
        /// </summary>
        private string testResult;
        private string designCapacity;
        /// <summary>
        /// The field and property keep this spelling, but the log writes the value under
        /// FullChargeCapacity.
        /// </summary>
        private string fullChargeCapicity;
        private string remainingCapacity;
        private string storageCapacity;
        private string maxError;
        private string cycleCount;
        private string temperature;
        private string terminalVoltage;
        private string current;
        private string designVoltage;
        private string batteryManufactureName;
        private string status;
        private string cellVoltage1;
        private string cellVoltage2;
        private string cellVoltage3;
        private string cellVoltage4;
        private string batteryACPower;
        private string batterySupportedCount;
        /// <summary>
        /// Per-battery serial, logged in full; it is separate from BCLogging.SerialNumber, which
        /// holds the system BIOS serial and is logged only in part.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// Logged under the lower camel case attribute name satId.
        /// </summary>
        private string satId;
        /// <summary>
        /// Kept as text; neither this class nor logBCData parses it as a date.
        /// </summary>
        private string manufactureDate;
        private string source;
        /// <summary>
        /// table is not logged, while subTable is logged in both the POST error form and the full
        /// form.
        /// </summary>
        private string table;
        private string subTable;
        /// <summary>
        /// Logged as the InWarranty attribute, and only in the full form.
        /// </summary>
        private string inWarranty;
        private string warrantyID;
        /// <summary>
        /// Logged as the CTNumber attribute in the full form.
        /// </summary>
        private string ctNumber;

        /// <summary>
        /// Every property below is a plain get and set over its field, so values can be replaced at
        /// any time before logBCData reads them.
        /// </summary>
        public string Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public string HealthStatus
        {
            get { return healthStatus; }
            set { healthStatus = value; }
        }

        /// <summary>
        /// logBCData parses any non-empty value as base 16, so the text must be valid hexadecimal
        /// for the record to be logged.
        /// </summary>
        public string TestResult
        {
            get { return testResult; }
            set { testResult = value; }
        }

        public string DesignCapacity
        {
            get { return designCapacity; }
            set { designCapacity = value; }
        }

        public string FullChargeCapicity
        {
            get { return fullChargeCapicity; }
            set { fullChargeCapicity = value; }
        }
        public string RemainingCapacity
        {
            get { return remainingCapacity; }
            set { remainingCapacity = value; }
        }

        public string StorageCapacity
        {
            get { return storageCapacity; }
            set { storageCapacity = value; }
        }

        public string MaxError
        {
            get { return maxError; }
            set { maxError = value; }
        }

        public string CycleCount
        {
            get { return cycleCount; }
            set { cycleCount = value; }
        }

        public string Temperature
        {
            get { return temperature; }
            set { temperature = value; }
        }

        public string TerminalVoltage
        {
            get { return terminalVoltage; }
            set { terminalVoltage = value; }
        }

        public string Current
        {
            get { return current; }
            set { current = value; }
        }

        public string DesignVoltage
        {
            get { return designVoltage; }
            set { designVoltage = value; }
        }


        public string BatteryManufactureName
        {
            get { return batteryManufactureName; }
            set { batteryManufactureName = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string CellVoltage1
        {
            get { return cellVoltage1; }
            set { cellVoltage1 = value; }
        }

        public string CellVoltage2
        {
            get { return cellVoltage2; }
            set { cellVoltage2 = value; }
        }

        public string CellVoltage3
        {
            get { return cellVoltage3; }
            set { cellVoltage3 = value; }
        }

        public string CellVoltage4
        {
            get { return cellVoltage4; }
            set { cellVoltage4 = value; }
        }

        public string BatteryACPower
        {
            get { return batteryACPower; }
            set { batteryACPower = value; }
        }

        public string BatterySupportedCount
        {
            get { return batterySupportedCount; }
            set { batterySupportedCount = value; }
        }

        /// <summary>
        /// Only the full form logs this value; a record that takes the POST error form omits it.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        public string SatId
        {
            get { return satId; }
            set { satId = value; }
        }

        public string ManufactureDate
        {
            get { return manufactureDate; }
            set { manufactureDate = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public string Table
        {
            get { return table; }
            set { table = value; }
        }

        public string SubTable
        {
            get { return subTable; }
            set { subTable = value; }
        }

        public string InWarranty
        {
            get { return inWarranty; }
            set { inWarranty = value; }
        }

        public string WarrantyID
        {
            get { return warrantyID; }
            set { warrantyID = value; }
        }

        public string CTNumber
        {
            get { return ctNumber; }
            set { ctNumber = value; }
        }
    }
}
