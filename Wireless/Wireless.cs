/*
 * Reports and switches the power state of wireless devices through the Command.Get and Command.Set
 * calls of the hpCasl library. Main reads the arguments, and both the status path and the switch
 * path call loadWirelessGlobalChangedDeviceInfoList, which walks the returned XML and rebuilds
 * m_listWirelessDevices, the one piece of state the instance methods share. Status output prints
 * that list as a padded table. A switch request first validates the device name, which loads the
 * list. turnOnOffWirelessDevice then reads the same list to skip devices already in the requested
 * state, sends a SetDeviceState document, waits three seconds and reloads to show the new state.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using hpCasl;


namespace Wireless
{
    #region WirelessDeviceInfo
    /// <summary>
    /// Holds what was read for one child of the Devices element. Device, PowerSource and
    /// CurrentState are copied from XML inner text, keep the casing the command returned, and stay
    /// null when their element is absent. DeviceManagerState is one of three fixed sentences or
    /// null.
    /// </summary>
    public class WirelessDeviceInfo
    {
        public string Device { get; set; }
        public string PowerSource { get; set; }
        public string CurrentState { get; set; }
        /// <summary>
        /// Set only when the device has a LastRequestedState element, to the enabled, disabled or
        /// not-available sentence; otherwise it stays null and the status row ends after the second
        /// bar.
        /// </summary>
        public string DeviceManagerState { get; set; }
    }
    #endregion

    public class Wireless
    {
        #region Member variables
        /// <summary>
        /// Arguments are uppercased with ToUpperInvariant before they are compared with these, so
        /// help, Help and HELP all match.
        /// </summary>
        const string sHelp = "HELP";
        const string sStatus = "STATUS";
        const string sOn = "ON";
        const string sOff = "OFF";

        /// <summary>
        /// Main accepts the first of three arguments only when it is exactly these two characters
        /// after uppercasing, that is -d or -D.
        /// </summary>
        const string sHyphenDevice = "-D";
        const string sAll = "ALL";

        /// <summary>
        /// Namespace given to the Data, PowerSource and RequestedState elements built in
        /// turnOnOffWirelessDevice.
        /// </summary>
        const string sNamespaceURI = "schemas-hp-com.casl";
        const string sWirelessDeviceInfoGetCmd = "Wireless.DeviceInfo";
        const string sWirelessGlobalChangedGetCmd = "Wireless.GlobalChanged";

        /// <summary>
        /// Element names along the path loadWirelessGlobalChangedDeviceInfoList descends: root,
        /// then Output, then Data, then Devices, whose children are the individual devices.
        /// </summary>
        const string sOutputNode = "Output";
        const string sDataNode = "Data";
        const string sDevices = "Devices";

        /// <summary>
        /// Child elements of one device entry; LastRequestedState holds a DeviceManager element
        /// whose first child carries the State used for the Device Manager note.
        /// </summary>
        const string sTechnologyTypeNode = "TechnologyType";
        const string sPowerSourceNode = "PowerSource";
        const string sCurrentStateNode = "CurrentState";
        const string sRequestedStateNode = "RequestedState";
        const string sLastRequestedStateNode = "LastRequestedState";
        const string sDeviceManagerNode = "DeviceManager";
        const string sDeviceNode = "Device";
        const string sStateNode = "State";

        const string sWirelessSetDeviceStateSetCmd = "Wireless.SetDeviceState";
        /// <summary>
        /// Sent as the PowerSource value when the device argument is ALL, instead of the value of
        /// one listed device.
        /// </summary>
        const string sAllPowerSource = "254";

        /// <summary>
        /// Note column text; the not-available sentence is the default whenever a
        /// LastRequestedState element exists but no On or Off State is found under it.
        /// </summary>
        const string sDeviceManagerEnabled = "Enabled in Device Manager";
        const string sDeviceManagerDisabled = "Disabled in Device Manager";
        const string sDeviceManagerNotAvailable = "Unable to access Device Manager Info";

        /// <summary>
        /// Milliseconds turnOnOffWirelessDevice sleeps after a successful set before reading the
        /// states again for the closing table.
        /// </summary>
        const int iThreadSleepWaitTime = 3000;

        /// <summary>
        /// Shared by the instance methods. It is replaced with a new list each time a load finds a
        /// non-empty Devices element, and left as it was otherwise, so it is null until the first
        /// such load. turnOnOffWirelessDevice reads it without loading, so it depends on an earlier
        /// load.
        /// </summary>
        List<WirelessDeviceInfo> m_listWirelessDevices = null;

        #endregion

        #region generate message for error codes from CASL Command

        /// <summary>
        /// Turns a CASL return code into a console message: a fixed sentence chosen by the switch,
        /// followed by the enum name. For example MESSAGE_ACCESS_DENIED gives "Access denied error.
        /// Return code : MESSAGE_ACCESS_DENIED"; a code with no case gets "CASL error" plus its
        /// name.
        /// </summary>
        private string generateMessageForCASLreturnCodes(enReturnCode eRetCd)
        {

            m_wirelesslog.TraceInMessage("Wireless.exe", "generateMessageForCASLreturnCodes", "Started");
            string sRetCd = "";

            // Enum ToString gives the member name, or the number for a value without a name, so
            // the code itself appears in the message either way.
            string sMsg = ". Return code : " + eRetCd.ToString();

            switch (eRetCd)
            {

                case enReturnCode.MESSAGE_COMMAND_SUCCESS:
                    sRetCd = "Command executed successfully";
                    break;

                case enReturnCode.MESSAGE_WMI_NOT_INSTALLED:
                    sRetCd = "BIOS WMI not supported error";
                    break;

                case enReturnCode.MESSAGE_UNKNOWN_CASL_ERROR:
                    sRetCd = "Unknown CASL error occured";
                    break;

                case enReturnCode.MESSAGE_COMMAND_EXCEPTION:
                    sRetCd = "General exception error";
                    break;

                
                case enReturnCode.MESSAGE_COMMAND_NOT_VALID:
                    sRetCd = "Command not valid error";
                    break;

                case enReturnCode.MESSAGE_XML_IS_INVALID:
                    sRetCd = "Invalid XML error";
                    break;

                case enReturnCode.MESSAGE_ACCESS_DENIED:
                    sRetCd = "Access denied error";
                    break;

                case enReturnCode.MESSAGE_COMMAND_NOT_SUPPORTED:
                    sRetCd = "Command not supported error";
                    break;

                case enReturnCode.COMMAND_DATA_NOT_AVAILABLE:
                    sRetCd = "Data not available error";
                    break;

                case enReturnCode.COMMAND_RETURNED_NULL:
                    sRetCd = "Returned NULL value error";
                    break;

                case enReturnCode.COMMAND_RETURNED_MISSING_COMPONENT:
                    sRetCd = "Missing component error";
                    break;

                case enReturnCode.COMMAND_RETURNED_OUT_OF_RANGE:
                    sRetCd = "Value out of range error";
                    break;

                default:
                    sRetCd = "CASL error";
                    break;
            }

            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "generateMessageForCASLreturnCodes", "Completed");
            return sRetCd + sMsg;
        }

        /// <summary>
        /// Display message in console.
        /// </summary>
        /// <param name="sMessage">message</param>
        private void displayMessageInConsole(string sMessage)
        {

            m_wirelesslog.TraceInMessage("Wireless.exe", "displayMessageInConsole", "Started");
            Console.WriteLine(sMessage);
            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "displayMessageInConsole", "Completed");
        }
        #endregion

        #region main is here
        /// <summary>
        /// Dispatches on the argument count alone: no arguments shows status, one argument is a
        /// keyword, three arguments are a switch request, and any other count, including two,
        /// prints the syntax text.
        /// </summary>
        static void Main(string[] args)
        {

            string sArg0;
            string sArg1;
            string sArg2;

            // One instance serves the whole run, so the list loaded by isValidDevice is still
            // there when turnOnOffWirelessDevice reads it.
            Wireless obj = new Wireless();

            bool bWirelessDevice;
            bool bValidDevice;
            bool bOnOff;

            int iNumOfArgs = args.Length;

            switch (iNumOfArgs)
            {

               // With no arguments it behaves like STATUS: every device, with the header.
               case 0:
                    //No args: display status of all devices
                    //Device<tab>|<tab/>Status<tab/>|<tab/>Note 

                    //------------------------------------------------------
                    //WWAN	    |   OFF     |
                    //WLAN      |   OFF     |   Disabled in Device Manager    
                    //Bluetooth |   ON      |   Disabled in Device Manager
                    //GPS       |   ON      |
                    //------------------------------------------------------

                    obj.displayWirelessDeviceStatus(sAll, true);
                    break;
                case 1:
                    // Only the uppercased first argument is matched, so the keywords are
                    // case-insensitive; anything else, including -d on its own, falls to the
                    // syntax text.
                    sArg0 = args[0].ToUpperInvariant();
                    switch (sArg0)
                    {
                        case sHelp:
                            obj.displayHelp();
                            break;

                        case sStatus:
                            obj.displayWirelessDeviceStatus(sAll, true);
                            break;

                        default:
                            //display command line syntax
                            obj.displayCommandLineSyntax();
                            break;
                    }
                    break;

                case 3:
                    //-d <wlan|wwan|bluetooth|gps|all> <on|off>
                    sArg0 = args[0].ToUpperInvariant();
                    // All three arguments are uppercased, so the device name reaching
                    // isValidDevice and turnOnOffWirelessDevice is upper case and is compared with
                    // device names uppercased the same way. For example bluetooth becomes
                    // BLUETOOTH and matches a device reported as Bluetooth.
                    sArg1 = args[1].ToUpperInvariant();
                    sArg2 = args[2].ToUpperInvariant();

                    // Each flag records one argument's check. All three checks run before any
                    // decision, so the device list is loaded even when the first argument is
                    // wrong.
                    bWirelessDevice = false;
                    bValidDevice = false;
                    bOnOff = false;

                    // The length test comes first so Substring cannot throw on a one-character
                    // argument; with the length fixed at 2, the test amounts to equality with -D.
                    if (sArg0.Length == 2 && sArg0.Substring(0, 2) == sHyphenDevice)
                    {
                        //first argument is -D device
                        bWirelessDevice = true;
                    }

                    //second argument is valid device
                    if (sArg1.Length > 1 && obj.isValidDevice(sArg1))
                    {
                        // isValidDevice runs for any device argument longer than one character,
                        // even when the first argument is not -D. It loads m_listWirelessDevices
                        // and may print its own message before the syntax text.
                        bValidDevice = true;
                    }

                    //third argument is on or off
                    if (sArg2 == sOn || sArg2 == sOff)
                    {
                        bOnOff = true;
                    }


                    // The request goes through only when all three flags hold; the break inside
                    // skips the syntax text, and every other combination falls through to it.
                    if (bWirelessDevice)
                    {
                        if (bValidDevice)
                        {
                            if (bOnOff)
                            {
                                // Relies on the device list loaded by the isValidDevice call
                                // above; nothing reloads it between the two calls.
                                obj.turnOnOffWirelessDevice(sArg1, sArg2);
                                break;
                            }
                        }
                    }

                    //display command line syntax
                    obj.displayCommandLineSyntax();
                    break;

                default:
                    //display command line syntax
                    obj.displayCommandLineSyntax();
                    break;
            }

        }
        #endregion

        #region Display CopyRightInfo

        private void displayCopyRightFooterInConsole()
        {
            m_wirelesslog.TraceInMessage("Wireless.exe", "displayCopyRightFooterInConsole", "Started");

            Console.WriteLine();
            Console.WriteLine("Copyright (c) 2010 MellaDor Development Company L.P.");
            Console.WriteLine();

            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "displayCopyRightFooterInConsole", "Completed");
        }
        #endregion

        #region Display Command Line Usage
        /// <summary>
        /// Display command line syntax
        /// </summary>
        /// 
        public void displayCommandLineSyntax()
        {

            // Opens with "Invalid arguments" because Main calls it only for arguments it cannot
            // use.
            m_wirelesslog.TraceInMessage("Wireless.exe", "displayCommandLineSyntax", "Started");
            Console.WriteLine("Invalid arguments");
            Console.WriteLine();
            Console.WriteLine("Command Line Syntax is:");
            Console.WriteLine("Wireless <help> | <status> | [-d <device> <on|off>]");
            Console.WriteLine();
            displayCopyRightFooterInConsole();
            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "displayCommandLineSyntax", "Completed");
        }
        #endregion


        #region Display Help
        /// <summary>
        /// display help
        /// </summary>
        /// 
        public void displayHelp()
        {

            // Prints static text only and makes no Command call, so it prints even when the CASL
            // query would fail.
            m_wirelesslog.TraceInMessage("Wireless.exe", "displayHelp", "Started");
            Console.WriteLine("Usage:");
            Console.WriteLine("Wireless <help> | <status> | [-d <device> <on|off]>");
            Console.WriteLine();
            Console.WriteLine("  where 'help' provides useful information on usage of Wireless.exe");
            Console.WriteLine("  and 'status' provides status on available wireless devices and their current status");
            Console.WriteLine("  and -d refers to a device.");
            Console.WriteLine("  Valid values for <device> are: ");
            Console.WriteLine("  WWAN        : Mobile Broadband");
            Console.WriteLine("  WLAN        : Wi-Fi (Wireless LAN)");
            Console.WriteLine("  Bluetooth   : Bluetooth®");
            Console.WriteLine("  GPS         : GPS");
            Console.WriteLine("  ALL         : all of the above");
            Console.WriteLine("  and on or off lets you set the power state of the particular wireless device");

            displayCopyRightFooterInConsole();

            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "displayHelp", "Completed");

        }
        #endregion


        #region Display Wireless Device Status
        // loadWirelessGlobalChangedDeviceInfoList
        private enReturnCode loadWirelessGlobalChangedDeviceInfoList()
        {

            // Runs the GlobalChanged get and, on success, rebuilds m_listWirelessDevices from the
            // XML. The return code is passed back unchanged, so a success code can come with the
            // list untouched when no non-empty Devices element is found.
            m_wirelesslog.TraceInMessage("Wireless.exe", "loadWirelessGlobalChangedDeviceInfoList", "Started");
            enReturnCode ret = enReturnCode.MESSAGE_UNKNOWN_CASL_ERROR;

            Object result;

            // result is cast only when the call succeeds; the cast expects an XmlDocument.
            ret = Command.Get(sWirelessGlobalChangedGetCmd, out result);

            if (ret == enReturnCode.MESSAGE_COMMAND_SUCCESS)
            {
                XmlDocument document = (XmlDocument)result;
                XmlNode root = document.DocumentElement;//CaslOutput

                if (root.HasChildNodes == true)
                {
                    XmlNodeList nodelist = root.ChildNodes;//CaslOutput->child nodes list
                    // The nested loops go down one level at a time. Only the first Output with
                    // children, the first Data with children inside it and the first Devices with
                    // children inside that are read: the breaks after each level's work end the
                    // loop one level up.
                    foreach (XmlNode node in nodelist)
                    {
                        if (node.Name == sOutputNode)
                        {
                            if (node.HasChildNodes == true)
                            {
                                XmlNodeList nodelistOutput = node.ChildNodes;

                                foreach (XmlNode nodeOutput in nodelistOutput)
                                {
                                    if (nodeOutput.Name == sDataNode)
                                    {
                                        if (nodeOutput.HasChildNodes == true)
                                        {
                                            XmlNodeList nodelistData = nodeOutput.ChildNodes;

                                            foreach (XmlNode nodeData in nodelistData)
                                            {
                                                if (nodeData.Name == sDevices)
                                                {
                                                    if (nodeData.HasChildNodes == true)
                                                    {

                                                        // The old list is dropped, not cleared, so a loop
                                                        // still enumerating it, as in
                                                        // turnOnOffWirelessDevice, keeps its own items.
                                                        if (m_listWirelessDevices != null)
                                                        {
                                                            m_listWirelessDevices = null;

                                                        }

                                                        m_listWirelessDevices = new List<WirelessDeviceInfo>();

                                                        XmlNodeList nodelistDevices = nodeData.ChildNodes;

                                                        // Every child of Devices becomes an entry, whatever
                                                        // its name; fields whose element is missing stay
                                                        // null.
                                                        foreach (XmlNode nodeDevice in nodelistDevices)
                                                        {
                                                            WirelessDeviceInfo wlanDevInfoObj = new WirelessDeviceInfo();

                                                            // Each child element is tested against all four
                                                            // names independently; a repeated element overwrites
                                                            // the earlier value.
                                                            foreach (XmlNode OneOfChildeNodes in nodeDevice.ChildNodes)
                                                            {
                                                                if (OneOfChildeNodes.Name == sTechnologyTypeNode)
                                                                    wlanDevInfoObj.Device = OneOfChildeNodes.InnerText;


                                                                if (OneOfChildeNodes.Name == sPowerSourceNode)
                                                                    wlanDevInfoObj.PowerSource = OneOfChildeNodes.InnerText;


                                                                if (OneOfChildeNodes.Name == sCurrentStateNode)
                                                                    wlanDevInfoObj.CurrentState = OneOfChildeNodes.InnerText;


                                                                if (OneOfChildeNodes.Name == sLastRequestedStateNode)
                                                                {
                                                                    // The default is set before the search, so a
                                                                    // LastRequestedState without a usable DeviceManager
                                                                    // State still yields the not-available text.
                                                                    wlanDevInfoObj.DeviceManagerState = sDeviceManagerNotAvailable;
                                                                    XmlNodeList nodelistState = OneOfChildeNodes.ChildNodes;

                                                                    foreach (XmlNode nodeState in nodelistState)
                                                                    {
                                                                        if (nodeState.Name == sDeviceManagerNode)
                                                                        {
                                                                            // Only the first child of DeviceManager is searched,
                                                                            // and the search stops at the first State element:
                                                                            // Off in any case gives Disabled, On gives Enabled,
                                                                            // and any other text leaves the default.
                                                                            XmlNode dmnode = nodeState.FirstChild;

                                                                            foreach (XmlNode simplenode in dmnode.ChildNodes)
                                                                            {
                                                                                if (simplenode.Name == sStateNode)
                                                                                {
                                                                                    if (simplenode.InnerText.ToUpperInvariant() == sOff)
                                                                                    {
                                                                                        wlanDevInfoObj.DeviceManagerState = sDeviceManagerDisabled;
                                                                                        break;
                                                                                    }
                                                                                    else if (simplenode.InnerText.ToUpperInvariant() == sOn)
                                                                                    {
                                                                                        wlanDevInfoObj.DeviceManagerState = sDeviceManagerEnabled;
                                                                                        break;
                                                                                    }
                                                                                    else
                                                                                        break;
                                                                                }

                                                                            }
                                                                            // Only the first DeviceManager element under
                                                                            // LastRequestedState is used.
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                            }

                                                            m_listWirelessDevices.Add(wlanDevInfoObj);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }


            // The trace records the command's return code, not whether a list was built.
            this.m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "loadWirelessGlobalChangedDeviceInfoList", "Completed with {0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Writes the column titles and a 56-dash rule; widths come from displaySingle counts,
        /// where a count of 0 still writes the text once.
        /// </summary>
        private void displayStatusHeader()
        {
                          //------------------------------------------------------
                          //WWAN	    |   OFF     |
                          //WLAN      |   OFF     |   Disabled in Device Manager    
                          //Bluetooth |   ON      |   Disabled in Device Manager
                          //GPS       |   ON      |
                          //------------------------------------------------------

            displaySingle("\n", 0);
            // One space, Device and five spaces make 12 characters before the bar, the same width
            // each row gives its device name, so the bars line up; Status with one space before
            // and five after also totals 12.
            displaySingle(" ", 0);
            Console.Write(sDeviceNode);
            displaySingle(" ", 5);
            displaySingle("|", 0);
            displaySingle(" ", 0);
            Console.Write("Status");
            displaySingle(" ", 5);
            displaySingle("|", 0);
            displaySingle(" ", 0);
            Console.Write("Note");
            displaySingle(" ", 25);
            displaySingle("\n", 0);
            displaySingle("-", 56);
            displaySingle("\n", 0);
        }

        /// <summary>
        /// A count of 0 writes the text once, a positive count writes it that many times, and a
        /// negative count writes nothing. The rows rely on this: WLAN gets 12 - 4 = 8 spaces, a
        /// 12-character name still gets one space, and a longer name gets none.
        /// </summary>
        private void displaySingle(string sSingle, int iNumTimes)
        {
            if (iNumTimes == 0)
                Console.Write(sSingle);
            else
                for (int i = 0; i < iNumTimes; i++)
                    Console.Write(sSingle);
        }

        /// <summary>
        /// display device status
        /// </summary>
        public void displayWirelessDeviceStatus(string sDevice, bool bDisplayStatusHeader)
        {

            // Reloads the list on every call, then prints rows for devices whose uppercased name
            // equals sDevice, or for every device when sDevice is ALL, so sDevice must already be
            // upper case. A failed load or an empty list prints a message instead of a table, and
            // the header appears only for a non-empty list.
            m_wirelesslog.TraceInMessage("Wireless.exe", "displayWirelessDeviceStatus", "Started");
            enReturnCode ret = enReturnCode.MESSAGE_UNKNOWN_CASL_ERROR;

            ret = loadWirelessGlobalChangedDeviceInfoList();
            if (ret == enReturnCode.MESSAGE_COMMAND_SUCCESS)
            {
                if (m_listWirelessDevices.Count > 0)
                {
                    if (bDisplayStatusHeader)
                        displayStatusHeader();

                    foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                    {

                        if (wlanDevObj.Device.ToUpperInvariant() == sDevice || sDevice == sAll)
                        {
                            Console.Write(wlanDevObj.Device);
                            // Pads the name to 12 characters; see displaySingle for names of 12
                            // characters or more.
                            displaySingle(" ", 12 - wlanDevObj.Device.Length);
                            displaySingle("|", 0);

                            Console.Write(wlanDevObj.CurrentState);
                            displaySingle(" ", 12 - wlanDevObj.CurrentState.Length);
                            displaySingle("|", 0);
                            // DeviceManagerState is null when no LastRequestedState element was
                            // read; Console.Write then prints nothing and the row ends after the
                            // bar.
                            Console.Write(wlanDevObj.DeviceManagerState);

                            Console.Write("\n");
                            // For a single device the first match ends the loop, so a duplicate
                            // name prints once; for ALL the loop runs to the end.
                            if (wlanDevObj.Device.ToUpperInvariant() == sDevice)
                                break;
                        }
                    }
                }
                else
                {
                    displayMessageInConsole("No wireless device found");
                }
            }
            else
            {
                //display error message and exit
                displayMessageInConsole(generateMessageForCASLreturnCodes(ret));
            }

            m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "displayWirelessDeviceStatus", "Completed");
        }
        #endregion

        /// <summary>
        /// check if wireless device is valid
        /// </summary>
        public bool isValidDevice(string sWirelessDevice)
        {

            // Loads the list and accepts ALL in any case, or a name equal to some device's
            // uppercased name. The name itself is not uppercased here, so callers pass it
            // uppercased as Main does. It prints why a name is rejected, and the load it performs
            // is the one turnOnOffWirelessDevice depends on.
            m_wirelesslog.TraceInMessage("Wireless.exe", "isValidDevice", "Started");
            bool validDevice = false; //invalid

            enReturnCode ret = enReturnCode.MESSAGE_UNKNOWN_CASL_ERROR;

            ret = loadWirelessGlobalChangedDeviceInfoList();
            if (ret == enReturnCode.MESSAGE_COMMAND_SUCCESS)
            {
                if (m_listWirelessDevices.Count > 0)
                {
                    // ALL is accepted only when at least one device was found.
                    if (sWirelessDevice.ToUpperInvariant() == (sAll))
                    {
                        validDevice = true;
                    }
                    else
                    {
                        foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                        {

                            if (sWirelessDevice == wlanDevObj.Device.ToUpperInvariant())
                            {
                                validDevice = true;
                                break;
                            }
                        }

                        if (!validDevice)
                        {
                            displayMessageInConsole("Invalid wireless device type");
                        }
                    }
                }
                else
                {
                    displayMessageInConsole("No wireless device found");
                }
            }
            else
            {
                //display error message and exit
                displayMessageInConsole(generateMessageForCASLreturnCodes(ret));
            }

            this.m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "isValidDevice", "Completed with Valid : {0}", validDevice.ToString());
            return validDevice;
        }

        /// <summary>
        /// turn on/off wireless device
        /// </summary>
        public void turnOnOffWirelessDevice(string sWirelessDevice, string sOnOff)
        {

            // Expects sWirelessDevice and sOnOff in upper case and m_listWirelessDevices already
            // loaded by isValidDevice. It decides from that list whether anything needs changing,
            // sends one SetDeviceState request keyed by power source, then reloads and shows the
            // result.
            m_wirelesslog.TraceInMessage("Wireless.exe", "turnOnOffWirelessDevice", "Started");
            enReturnCode ret = enReturnCode.MESSAGE_UNKNOWN_CASL_ERROR;

            bool bAlreadyOnOffStateBool = false;

            // For ALL, the flag ends true only if every device already reports the requested
            // state: the first device that differs breaks out with false, and an empty list leaves
            // it false. For one device, it turns true only when that device is found in the
            // requested state.
            foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
            {
                if (sWirelessDevice == sAll)
                {
                    if (wlanDevObj.CurrentState.ToUpperInvariant() == sOnOff)
                    {

                        bAlreadyOnOffStateBool = true;
                        continue;
                    }
                    else
                    {
                        bAlreadyOnOffStateBool = false;
                        break;
                    }

                }
                else
                {
                    if (sWirelessDevice == wlanDevObj.Device.ToUpperInvariant() &&
                        wlanDevObj.CurrentState.ToUpperInvariant() == sOnOff)
                    {
                        //currently on -->cannot turn on
                        //currently off -->cannot turn off
                        bAlreadyOnOffStateBool = true;
                        break;
                    }

                }
            }

            if (bAlreadyOnOffStateBool)
            {
                if (sWirelessDevice == sAll)
                {
                    Console.WriteLine(sWirelessDevice + " devices " + "are already turned " + sOnOff.ToLowerInvariant());
                }
                else
                {
                    // Devices are grouped by PowerSource: the message is printed for every device
                    // whose PowerSource equals that of the named device, so two devices sharing a
                    // PowerSource value are both reported.
                    string sPowerSourceValue = "";

                    foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                    {

                        if (sWirelessDevice == wlanDevObj.Device.ToUpperInvariant())
                        {
                            sPowerSourceValue = wlanDevObj.PowerSource;
                            break;
                        }
                    }

                    foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                    {
                        if (sPowerSourceValue == wlanDevObj.PowerSource)
                        {
                            Console.WriteLine(wlanDevObj.Device + " device " + "is already turned " + sOnOff.ToLowerInvariant());

                        }
                    }
                }

            }
            else
            {

                // The request names a power source, not a device. ALL sends sAllPowerSource, a
                // single device sends its own PowerSource, and the later messages treat every
                // device with the same PowerSource as part of the request.
                string sPowerSourceValue = "";
                if (sWirelessDevice == sAll)
                {
                    sPowerSourceValue = sAllPowerSource;
                }
                else
                {
                    foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                    {
                        if (sWirelessDevice == wlanDevObj.Device.ToUpperInvariant())
                        {
                            sPowerSourceValue = wlanDevObj.PowerSource;
                            break;
                        }
                    }
                }
                //<CaslInput>
                //    <Command>Wireless.SetDeviceState</Command>
                // <Data>
                //            <PowerSource>1</PowerSource>
                //            <RequestedState>On</RequestedState>
                //            <!--permitted values: Off, On-->
                //        </Data>
                //  </CaslInput>
                //
                try
                {
                    var xmlDoc = new XmlDocument();
                    // WirelessResource.SetWirelessStateInput supplies the starting XML; malformed
                    // text throws XmlException, which the catch below reports.
                    xmlDoc.LoadXml(WirelessResource.SetWirelessStateInput);


                    XmlNode xmlRootElement = xmlDoc.DocumentElement;
                    // The new Data element is attached under the root's first child, so the
                    // template's first child decides where Data ends up.
                    XmlNode xmlCommandElement = xmlRootElement.FirstChild;

                    // CreateNode only creates the nodes; they join the document when appended
                    // below.
                    XmlNode xmlDataElement = xmlDoc.CreateNode(XmlNodeType.Element, sDataNode, sNamespaceURI);
                    XmlNode xmlPowerSourceElement = xmlDoc.CreateNode(XmlNodeType.Element, sPowerSourceNode, sNamespaceURI);
                    XmlNode xmlRequestedStateElement = xmlDoc.CreateNode(XmlNodeType.Element, sRequestedStateNode, sNamespaceURI);

                    xmlPowerSourceElement.InnerText = sPowerSourceValue;
                    // RequestedState is sent in lower case, on or off, from the uppercased
                    // argument.
                    xmlRequestedStateElement.InnerText = sOnOff.ToLowerInvariant();

                    xmlDataElement.AppendChild(xmlPowerSourceElement);
                    xmlDataElement.AppendChild(xmlRequestedStateElement);

                    xmlCommandElement.AppendChild(xmlDataElement);


                    Object xmlinput = xmlDoc;

                    // Only a success code leads to the wait and reload; any other code is turned
                    // into a message and nothing is reloaded.
                    ret = Command.Set(sWirelessSetDeviceStateSetCmd, xmlinput);
                    if (ret == enReturnCode.MESSAGE_COMMAND_SUCCESS)
                    {
                        //wait, then get the latest status
                        displaySingle("\n", 0);
                        if (sWirelessDevice == sAll)
                        {
                            Console.WriteLine("Requested " + sWirelessDevice + " devices to be turned " + sOnOff.ToLowerInvariant());
                        }
                        else
                        {
                            foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                            {
                                if (sPowerSourceValue == wlanDevObj.PowerSource)
                                {
                                    Console.WriteLine("Requested " + wlanDevObj.Device + " device to be turned " + sOnOff.ToLowerInvariant());
                                }
                            }
                        }

                        // Blocks the thread for iThreadSleepWaitTime, 3000 ms, before querying the
                        // states again.
                        System.Threading.Thread.Sleep(iThreadSleepWaitTime);

                        // This reload replaces the list used for the power-source matching that
                        // follows; the ALL branch and each single-device call then reload again
                        // inside displayWirelessDeviceStatus.
                        ret = loadWirelessGlobalChangedDeviceInfoList();
                        if (ret == enReturnCode.MESSAGE_COMMAND_SUCCESS)
                        {

                            if (sWirelessDevice == sAll)
                            {
                                displayWirelessDeviceStatus(sAll, true);
                            }
                            else
                            {
                                int i = 0;
                                // The loop keeps enumerating the list loaded just above, even
                                // though each displayWirelessDeviceStatus call replaces the field,
                                // because the old list is not modified. The first device with the
                                // matching PowerSource prints the header and the rest add rows
                                // under it; two devices sharing a PowerSource give one header and
                                // two rows.
                                foreach (WirelessDeviceInfo wlanDevObj in m_listWirelessDevices)
                                {

                                    if (sPowerSourceValue == wlanDevObj.PowerSource)
                                    {

                                        if (i == 0)
                                        {
                                            displayWirelessDeviceStatus(wlanDevObj.Device.ToUpperInvariant(), true);
                                        }
                                        else
                                        {
                                            displayWirelessDeviceStatus(wlanDevObj.Device.ToUpperInvariant(), false);
                                        }
                                        i++;

                                    }
                                }
                            }

                        }

                    }
                    else
                    {
                        //display error message and exit
                        displayMessageInConsole(generateMessageForCASLreturnCodes(ret));
                    }

                }
                catch (XmlException e)
                {
                    // Only XmlException is caught here. It is shown on the console and logged as
                    // an error, and ret keeps its last value for the closing trace.
                    displayMessageInConsole(e.Message);
                    m_wirelesslog.FormatErrorMessage("Wireless.exe", "turnOnOffWirelessDevice", e.Message);
                }
            }


            this.m_wirelesslog.FormatTraceOutMessage("Wireless.exe", "isValidDevice", "Completed with {0}", ret.ToString());

        }

        #region Local variable for logging
        /// <summary>
        /// Created by the field initializer, so it exists before any instance method runs; Main is
        /// static and logs nothing itself.
        /// </summary>
        private CaslLogger m_wirelesslog = new CaslLogger();
        #endregion
    }
}
