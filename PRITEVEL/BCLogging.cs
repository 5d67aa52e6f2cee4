/*
 * Builds one XML log file per call that describes battery readings, and saves it under the common
 * application data folder. logBCData creates the document with a payload root and asks
 * addBCSessionTrackingInfo and addBCProductInfo to append session and product elements. It then
 * appends one element per non-null battery record and saves the result to a timestamped file.
 * Product details come from WMI queries in getSysInformation, which fills static fields that every
 * instance shares. The version set through ProductVersion is shared the same way. Locale text for
 * the session block comes from the UI culture through getLocaleName and getLCID.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HP.ScriptWrapper;
using System.Xml;
using System.IO;
using System.Management;
using System.Globalization;

namespace PRITEVEL
{
    class BCLogging
    {
        /// <summary>
        /// Set only by getSysInformation; addBCProductInfo logs a five-character slice of it.
        /// </summary>
        private static string serialNumber;
        /// <summary>
        /// This field and productName are filled from the SystemSKU and SystemProductName WMI
        /// properties, or reset to empty when a query fails.
        /// </summary>
        private static string productNumber;
        private static string productName;
        /// <summary>
        /// Ends with a backslash so folder names can be appended directly; the base folder is the
        /// machine-wide common application data path, not a per-user one.
        /// </summary>
        private static string logLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Support Framework\Logs\";
        /// <summary>
        /// logBCData writes into a BatteryCheck subfolder of this path and creates it when missing.
        /// </summary>
        private static string applicationLog = logLocation + @"Application\";
        private static string version;

        /// <summary>
        /// Read-only to callers; the value is whatever the most recent getSysInformation call left,
        /// and null before the first call.
        /// </summary>
        public static string SerialNumber
        {
            get { return serialNumber; }
        }

        public static string ProductNumber
        {
            get { return productNumber; }
        }

        public static string ProductName
        {
            get { return productName; }
        }

        /// <summary>
        /// Instance property backed by a static field, so a version set on one BCLogging object is
        /// seen by every other; addBCProductInfo logs it as ASLVersion.
        /// </summary>
        public string ProductVersion
        {
            get { return version; }
            set { version = value; }
        }


        /// <summary>
        /// Writes the value into the element's value attribute and replaces null or empty input
        /// with NA, so every battery attribute carries text; a string of spaces is not empty and is
        /// written as given.
        /// </summary>
        private void setAttribute(System.Xml.XmlElement node, string attribute)
        {
            if (attribute == null || attribute == "")
            {
                attribute = "NA";
            }
            node.SetAttribute("value",attribute);
        }


        //add battery data for logging
        public void logBCData(internalBatteryData[] dataset)
        {
            // Builds the whole log in memory and writes it once at the end, so nothing is saved if
            // any step throws. The payload root must be appended before the two helper calls,
            // because each helper finds it with SelectSingleNode.
            XmlDocument xDoc = new System.Xml.XmlDocument();
            XmlNode xDeclaration = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(xDeclaration);
            XmlNode xPayLoad = xDoc.CreateElement("payload");
            xDoc.AppendChild(xPayLoad);
            // This order fixes the document layout: session tracking first, then the product
            // description, then the battery elements appended below.
            addBCSessionTrackingInfo(xDoc);
            addBCProductInfo(xDoc);

            //add battery data
            XmlElement xBatteryRoot;
            XmlElement xTestResult;
            XmlElement xSubtable;
            XmlElement xDesignCapacity;
            XmlElement xFullChargeCapacity;
            XmlElement xRemainingCapacity;
            XmlElement xStorageCapacity;
            XmlElement xMaxError;
            XmlElement xCycleCount;
            XmlElement xTemperature;
            XmlElement xTerminalVoltage;
            XmlElement xCurrent;
            XmlElement xDesignVoltage;
            XmlElement xManfucatureName;
            XmlElement xStatus;
            XmlElement xCell1Voltage;
            XmlElement xCell2Voltage;
            XmlElement xCell3Voltage;
            XmlElement xCell4Voltage;
            XmlElement xACPower;
            XmlElement xSupportedCount;
            XmlElement xSerialNumber;
            XmlElement xSatId;
            XmlElement xManufactureDate;
            XmlElement xInWarranty;
            XmlElement xCTNumber;

            //loop through each object batteryData[] and log information
            foreach (internalBatteryData data in dataset)
            {
                // Null entries are skipped without a placeholder, so the file can hold fewer
                // battery elements than the array has slots.
                if (data != null)
                {
                    // The element name joins Battery with the record's Instance text, e.g.
                    // Instance 2 gives Battery2, and a null Instance yields plain Battery;
                    // sequence-id is always 0.
                    xBatteryRoot = xDoc.CreateElement("element");
                    xBatteryRoot.SetAttribute("name", "Battery" + data.Instance);
                    xBatteryRoot.SetAttribute("type", "Result");
                    xBatteryRoot.SetAttribute("sequence-id", "0");
                    xPayLoad.AppendChild(xBatteryRoot);
                    // TestResult is parsed as hexadecimal, and the null or empty check runs first
                    // so no parse is tried on those. A value of 0x60 or more picks the short POST
                    // error form: 60 parses to 96 and takes this branch, while 5F parses to 95 and
                    // falls to the full form. A null or empty TestResult also takes the full form
                    // and is logged as NA.
                    if (data.TestResult != null && data.TestResult != "" && Convert.ToInt32(data.TestResult,16) >= 0x60)
                    {
                        //POST error
                        xTestResult = xDoc.CreateElement("attribute");
                        xTestResult.SetAttribute("name", "TestResult");
                        setAttribute(xTestResult, data.TestResult);
                        xBatteryRoot.AppendChild(xTestResult);

                        // Log table and sub table to determine POST error for new platform
                        xSubtable = xDoc.CreateElement("attribute");
                        xSubtable.SetAttribute("name", "SubTable");
                        setAttribute(xSubtable, data.SubTable);
                        xBatteryRoot.AppendChild(xSubtable);
                    }
                    else
                    {
                        // Full form: attributes are appended in a fixed order, and setAttribute
                        // logs each missing value as NA.
                        xTestResult = xDoc.CreateElement("attribute");
                        xTestResult.SetAttribute("name", "TestResult");
                        setAttribute(xTestResult, data.TestResult);
                        xBatteryRoot.AppendChild(xTestResult);

                        xDesignCapacity = xDoc.CreateElement("attribute");
                        xDesignCapacity.SetAttribute("name", "DesignCapacity");
                        setAttribute(xDesignCapacity, data.DesignCapacity);
                        xBatteryRoot.AppendChild(xDesignCapacity);

                        xFullChargeCapacity = xDoc.CreateElement("attribute");
                        xFullChargeCapacity.SetAttribute("name", "FullChargeCapacity");
                        // The source property is spelled FullChargeCapicity, but the logged
                        // attribute name is FullChargeCapacity.
                        setAttribute(xFullChargeCapacity, data.FullChargeCapicity);
                        xBatteryRoot.AppendChild(xFullChargeCapacity);

                        xRemainingCapacity = xDoc.CreateElement("attribute");
                        xRemainingCapacity.SetAttribute("name", "RemainingCapacity");
                        setAttribute(xRemainingCapacity, data.RemainingCapacity);
                        xBatteryRoot.AppendChild(xRemainingCapacity);

                        xStorageCapacity = xDoc.CreateElement("attribute");
                        xStorageCapacity.SetAttribute("name", "StorageCapacity");
                        setAttribute(xStorageCapacity, data.StorageCapacity);
                        xBatteryRoot.AppendChild(xStorageCapacity);

                        xMaxError = xDoc.CreateElement("attribute");
                        xMaxError.SetAttribute("name", "MaxError");
                        setAttribute(xMaxError, data.MaxError);
                        xBatteryRoot.AppendChild(xMaxError);

                        xCycleCount = xDoc.CreateElement("attribute");
                        xCycleCount.SetAttribute("name", "CycleCount");
                        setAttribute(xCycleCount, data.CycleCount);
                        xBatteryRoot.AppendChild(xCycleCount);

                        xTemperature = xDoc.CreateElement("attribute");
                        xTemperature.SetAttribute("name", "Temperature");
                        setAttribute(xTemperature, data.Temperature);
                        xBatteryRoot.AppendChild(xTemperature);

                        xTerminalVoltage = xDoc.CreateElement("attribute");
                        xTerminalVoltage.SetAttribute("name", "TerminalVoltage");
                        setAttribute(xTerminalVoltage, data.TerminalVoltage);
                        xBatteryRoot.AppendChild(xTerminalVoltage);

                        xCurrent = xDoc.CreateElement("attribute");
                        xCurrent.SetAttribute("name", "Current");
                        setAttribute(xCurrent, data.Current);
                        xBatteryRoot.AppendChild(xCurrent);

                        xDesignVoltage = xDoc.CreateElement("attribute");
                        xDesignVoltage.SetAttribute("name", "DesignVoltage");
                        setAttribute(xDesignVoltage, data.DesignVoltage);
                        xBatteryRoot.AppendChild(xDesignVoltage);

                        xManfucatureName = xDoc.CreateElement("attribute");
                        xManfucatureName.SetAttribute("name", "BatteryManufactureName");
                        setAttribute(xManfucatureName, data.BatteryManufactureName);
                        xBatteryRoot.AppendChild(xManfucatureName);

                        xStatus = xDoc.CreateElement("attribute");
                        xStatus.SetAttribute("name", "Status");
                        setAttribute(xStatus, data.Status);
                        xBatteryRoot.AppendChild(xStatus);

                        xCell1Voltage = xDoc.CreateElement("attribute");
                        xCell1Voltage.SetAttribute("name", "CellVoltage1");
                        setAttribute(xCell1Voltage, data.CellVoltage1);
                        xBatteryRoot.AppendChild(xCell1Voltage);

                        xCell2Voltage = xDoc.CreateElement("attribute");
                        xCell2Voltage.SetAttribute("name", "CellVoltage2");
                        setAttribute(xCell2Voltage, data.CellVoltage2);
                        xBatteryRoot.AppendChild(xCell2Voltage);

                        xCell3Voltage = xDoc.CreateElement("attribute");
                        xCell3Voltage.SetAttribute("name", "CellVoltage3");
                        setAttribute(xCell3Voltage, data.CellVoltage3);
                        xBatteryRoot.AppendChild(xCell3Voltage);

                        xCell4Voltage = xDoc.CreateElement("attribute");
                        xCell4Voltage.SetAttribute("name", "CellVoltage4");
                        setAttribute(xCell4Voltage, data.CellVoltage4);
                        xBatteryRoot.AppendChild(xCell4Voltage);

                        xACPower = xDoc.CreateElement("attribute");
                        xACPower.SetAttribute("name", "BatteryACPower");
                        setAttribute(xACPower, data.BatteryACPower);
                        xBatteryRoot.AppendChild(xACPower);

                        xSupportedCount = xDoc.CreateElement("attribute");
                        xSupportedCount.SetAttribute("name", "BatterySupportedCount");
                        setAttribute(xSupportedCount, data.BatterySupportedCount);
                        xBatteryRoot.AppendChild(xSupportedCount);

                        xSerialNumber = xDoc.CreateElement("attribute");
                        xSerialNumber.SetAttribute("name", "SerialNumber");
                        setAttribute(xSerialNumber, data.SerialNumber);
                        xBatteryRoot.AppendChild(xSerialNumber);

                        xSatId = xDoc.CreateElement("attribute");
                        // This attribute name is lower camel case, unlike the others, so readers
                        // of the log must match it as written.
                        xSatId.SetAttribute("name", "satId");
                        setAttribute(xSatId, data.SatId);
                        xBatteryRoot.AppendChild(xSatId);
                        
                        xManufactureDate = xDoc.CreateElement("attribute");
                        xManufactureDate.SetAttribute("name", "ManufactureDate");
                        setAttribute(xManufactureDate, data.ManufactureDate);
                        xBatteryRoot.AppendChild(xManufactureDate);

                        //Log subtable
                        xSubtable = xDoc.CreateElement("attribute");
                        xSubtable.SetAttribute("name", "SubTable");
                        setAttribute(xSubtable, data.SubTable);
                        xBatteryRoot.AppendChild(xSubtable);

                        //Battery is in warranty or not
                        xInWarranty = xDoc.CreateElement("attribute");
                        xInWarranty.SetAttribute("name", "InWarranty");
                        setAttribute(xInWarranty, data.InWarranty);
                        xBatteryRoot.AppendChild(xInWarranty);

                        //Include cp number in the log file
                        xCTNumber = xDoc.CreateElement("attribute");
                        xCTNumber.SetAttribute("name", "CTNumber");
                        setAttribute(xCTNumber, data.CTNumber);
                        xBatteryRoot.AppendChild(xCTNumber);
                    }
                }
            }
            // The file name has one-second resolution, so two calls within the same second target
            // the same file and the later Save replaces the earlier one.
            string resultDate = getDateTimeStamp();
            // CreateDirectory does nothing if the folder already exists and also creates missing
            // parents, so no existence check is needed.
            Directory.CreateDirectory(applicationLog + "BatteryCheck");
            xDoc.Save(applicationLog + @"BatteryCheck\" + resultDate + ".xml");
        }


        /// <summary>
        /// Appends the session-tracking-info block under payload, which must already be the
        /// document element; it records the launch point, start and end times, and the offer
        /// locale.
        /// </summary>
        private void addBCSessionTrackingInfo(System.Xml.XmlDocument xDoc)
        {
            XmlNode xPayload = xDoc.SelectSingleNode("payload");
            XmlElement xSessionInfoRoot = xDoc.CreateElement("session-tracking-info");
            xSessionInfoRoot.SetAttribute("appName", "BatteryCheck2");
            xPayload.AppendChild(xSessionInfoRoot);

            XmlElement xSessionInfoLaunchPoint = xDoc.CreateElement("attribute");
            xSessionInfoLaunchPoint.SetAttribute("name", "LaunchPoint");
            xSessionInfoLaunchPoint.SetAttribute("value", "Battery Check");
            xSessionInfoRoot.AppendChild(xSessionInfoLaunchPoint);

            //add current date as a string
            DateTime curDate = getCurrentDate().ToUniversalTime();

            XmlElement xSessionInfoStart = xDoc.CreateElement("attribute");
            xSessionInfoStart.SetAttribute("name", "start");
            // Start and end both come from the same curDate, so they are always equal. ToString()
            // uses the current thread culture, so the text layout varies by machine, and UTC is
            // appended as a literal suffix after the conversion.
            xSessionInfoStart.SetAttribute("value", curDate.ToString() + " UTC");
            xSessionInfoRoot.AppendChild(xSessionInfoStart);

            XmlElement xSessionInfoEnd = xDoc.CreateElement("attribute");
            xSessionInfoEnd.SetAttribute("name", "end");
            xSessionInfoEnd.SetAttribute("value", curDate.ToString() + " UTC");
            xSessionInfoRoot.AppendChild(xSessionInfoEnd);

            // Trace: a UI culture of de-AT is lowercased to de-at and mapped to de-DE, whose LCID
            // 0x407 is logged as 0407. The lowercasing matters because getLocaleName compares
            // against lowercase literals.
            string localeName = getLocaleName(System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower());
            int lcid = getLCID(localeName);

            XmlElement xTrackingOfferLC = xDoc.CreateElement("attribute");
            xTrackingOfferLC.SetAttribute("name", "offerlocale");
            // x4 writes the LCID as lowercase hex padded to four digits, so the 0x409 fallback
            // becomes 0409.
            xTrackingOfferLC.SetAttribute("value", String.Format("{0:x4}", lcid));
            xSessionInfoRoot.AppendChild(xTrackingOfferLC);
        }

        /// <summary>
        /// Appends the Product description element; it refreshes the static system fields first, so
        /// each log reflects a fresh WMI read.
        /// </summary>
        private void addBCProductInfo(System.Xml.XmlDocument xDoc)
        {
            //Product Root
            XmlNode xPayLoad = xDoc.SelectSingleNode("payload");
            XmlElement xProductRoot = xDoc.CreateElement("element");
            xProductRoot.SetAttribute("name", "Product");
            xProductRoot.SetAttribute("type", "Description");
            xProductRoot.SetAttribute("sequence-id", "0");
            xPayLoad.AppendChild(xProductRoot);

            // Must run before the attributes below, since they read the static fields this call
            // sets.
            getSysInformation();

            XmlElement xSerialNumber = xDoc.CreateElement("attribute");
            xSerialNumber.SetAttribute("name", "SerialNumber");
            // Only characters 3 to 7 of the BIOS serial are logged, so a serial of ABCDEFGHIJ
            // gives DEFGH. Serials shorter than eight characters, or null, are logged as an empty
            // string.
            xSerialNumber.SetAttribute("value", (SerialNumber != null && SerialNumber.Length >= 8) ? SerialNumber.Substring(3, 5) : "");
            xProductRoot.AppendChild(xSerialNumber);
            
            XmlElement xProductNumber = xDoc.CreateElement("attribute");
            xProductNumber.SetAttribute("name", "ProductNumber");
            xProductNumber.SetAttribute("value", ProductNumber);
            xProductRoot.AppendChild(xProductNumber);

            XmlElement xProductName = xDoc.CreateElement("attribute");
            xProductName.SetAttribute("name", "ProductName");
            xProductName.SetAttribute("value", ProductName);
            xProductRoot.AppendChild(xProductName);

            XmlElement xVersion = xDoc.CreateElement("attribute");
            xVersion.SetAttribute("name", "ASLVersion");
            xVersion.SetAttribute("value", ProductVersion);
            xProductRoot.AppendChild(xVersion);
        }
        
        /// <summary>
        /// Converts a culture name to its numeric LCID, and any name CultureInfo rejects falls back
        /// to 0x409, the en-US identifier. The catch is bare, so every exception type maps to that
        /// fallback.
        /// </summary>
        public static int getLCID(string culture)
        {
            try
            {
                return new CultureInfo(culture).LCID;
            }
            catch
            {
                return 0x409;
            }
        }

        /// <summary>
        /// Maps a lowercase culture name to a fixed full culture by its first two letters, and
        /// picks a region only for pt and zh. For example, pt-br gives pt-BR and any other pt gives
        /// pt-PT, while no, nn and nb all give nb-NO. Empty input and unlisted languages give
        /// en-US.
        /// </summary>
        public static string getLocaleName(string strName)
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
                        return "ca-ES";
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
                    case "zh":
                        // Only zh-hk and zh-tw keep their own region; zh-cn and every other zh
                        // name, such as zh-sg, end at zh-CN.
                        if (strName != "zh-cn")
                        {
                            if (strName == "zh-hk")
                            {
                                return "zh-HK";
                            }
                            if (strName == "zh-tw")
                            {
                                return "zh-TW";
                            }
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
                }
            }
            return "en-US";
        }

        /// <summary>
        /// Fills the three static product fields from two WMI queries made through
        /// csSettings.wmiCall. When a query returns several objects the last one wins, and when it
        /// returns none the fields keep their earlier values.
        /// </summary>
        public static void getSysInformation()
        {
            csSettings wmiObj = new csSettings();
            try
            {
                // The first query runs against the wmi namespace for the SKU and product name; the
                // second runs against cimv2 for the BIOS serial.
                ManagementObjectCollection queryCollection = wmiObj.wmiCall("wmi","Select * from MS_SystemInformation");
                foreach (ManagementObject mo in queryCollection)
                {
                    productNumber = mo["SystemSKU"].ToString();
                    productName = mo["SystemProductName"].ToString();
                }
                queryCollection = wmiObj.wmiCall("cimv2", "Select * from Win32_BIOS");
                foreach (ManagementObject mo in queryCollection)
                {
                    serialNumber = mo["SerialNumber"].ToString();
                }
            }
            catch
            {
                // A failure in either query, including a property that is null or absent, clears
                // all three fields, even those the first query already set.
                serialNumber = "";
                productNumber = "";
                productName = "";
            }
        }
        //take date now
        public static DateTime getCurrentDate()
        {
            // Returns the local current time as a DateTime; text formatting happens later, with a
            // fixed pattern in getDateTimeStamp and with the thread culture in the session block.
            return Convert.ToDateTime(DateTime.Now, new System.Globalization.CultureInfo("en-US", true));
        }
        //get date time stamp for log file name
        public static string getDateTimeStamp()
        {
            DateTime curDate = getCurrentDate();
            // The pattern gives twelve digits (two-digit year, month, day, 24-hour hour, minute
            // and second), so file names sort in time order within a century.
            return curDate.ToString("yyMMddHHmmss");
        }
    }
}
