// Stand-in for hpCasl, the maker's library through which the programs talk to the machine's BIOS (a device).
// It answers from a machine-state XML file: the one HPCASL_STATE names, else CaslMachineState.xml beside this assembly.
// Each <Command name="..."> holds the command's answer: an XML element, or a value of its type ("uint", "byte[]").
// index="n" picks the answer for Execute's input; rc="NAME" makes the command answer with that return code.
// Set keeps the value it is given in the file; Wireless.SetDeviceState changes CurrentState in Wireless.GlobalChanged.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace hpCasl
{
    public enum enReturnCode : uint
    {
        SUCCESS = 0,
        MESSAGE_COMMAND_SUCCESS = 0,
        MESSAGE_WMI_NOT_INSTALLED,
        MESSAGE_UNKNOWN_CASL_ERROR,
        MESSAGE_COMMAND_EXCEPTION,
        MESSAGE_COMMAND_NOT_VALID,
        MESSAGE_XML_IS_INVALID,
        MESSAGE_ACCESS_DENIED,
        MESSAGE_COMMAND_NOT_SUPPORTED,
        COMMAND_DATA_NOT_AVAILABLE,
        COMMAND_RETURNED_NULL,
        COMMAND_RETURNED_MISSING_COMPONENT,
        COMMAND_RETURNED_OUT_OF_RANGE,
        E_DEVICE_NOT_SUPPORTED,
        E_DEVICE_AUTHENTICATION_FAILED,
        E_TIMEOUT,
        E_UNABLE_TO_GET,
        W_DEVICE_BUSY,
        W_DEVICE_NOT_COMMUNICATING,
    }

    public static class Command
    {
        const string sSetDeviceState = "Wireless.SetDeviceState";
        const string sGlobalChanged = "Wireless.GlobalChanged";

        public static enReturnCode Get(string name, out object result)
        {
            return Execute(name, null, out result);
        }

        public static enReturnCode Execute(string name, object input, out object result)
        {
            result = null;
            XmlElement cmd;
            enReturnCode rc = Find(LoadState(), name, input, out cmd);
            if (rc != enReturnCode.SUCCESS)
                return rc;
            switch (cmd.GetAttribute("type"))
            {
                case "uint":
                    result = Convert.ToUInt32(cmd.InnerText.Trim());
                    break;
                case "byte[]":
                    result = cmd.InnerText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b)).ToArray();
                    break;
                default:
                    XmlElement answer = cmd.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                    if (answer == null)
                    {
                        result = cmd.InnerText;
                        break;
                    }
                    var document = new XmlDocument();
                    document.AppendChild(document.ImportNode(answer, true));
                    result = document;
                    break;
            }
            return enReturnCode.SUCCESS;
        }

        public static enReturnCode Set(string name, object value)
        {
            XmlDocument state = LoadState();
            XmlElement cmd;
            enReturnCode rc = Find(state, name == sSetDeviceState ? sGlobalChanged : name, null, out cmd);
            if (rc != enReturnCode.SUCCESS)
                return rc;
            if (name == sSetDeviceState)
            {
                var input = (XmlDocument)value;
                string powerSource = input.GetElementsByTagName("PowerSource")[0].InnerText;
                string requested = input.GetElementsByTagName("RequestedState")[0].InnerText;
                requested = char.ToUpperInvariant(requested[0]) + requested.Substring(1).ToLowerInvariant();
                foreach (XmlElement device in cmd.GetElementsByTagName("Devices")[0].ChildNodes.OfType<XmlElement>())
                {
                    if (powerSource == "254" || device["PowerSource"].InnerText == powerSource)
                        device["CurrentState"].InnerText = requested;
                }
            }
            else if (value is byte[])
                cmd.InnerText = string.Join(" ", (byte[])value);
            else if (value is XmlDocument)
                cmd.InnerXml = ((XmlDocument)value).DocumentElement.OuterXml;
            else
                cmd.InnerText = Convert.ToString(value);
            state.Save(StatePath());
            return enReturnCode.SUCCESS;
        }

        static enReturnCode Find(XmlDocument state, string name, object input, out XmlElement cmd)
        {
            cmd = state.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e =>
                e.GetAttribute("name") == name && (input == null || !e.HasAttribute("index") || e.GetAttribute("index") == input.ToString()));
            if (cmd == null)
                return enReturnCode.E_DEVICE_NOT_SUPPORTED;
            if (cmd.HasAttribute("rc"))
                return (enReturnCode)Enum.Parse(typeof(enReturnCode), cmd.GetAttribute("rc"));
            return enReturnCode.SUCCESS;
        }

        static string StatePath()
        {
            return Environment.GetEnvironmentVariable("HPCASL_STATE")
                ?? Path.Combine(Path.GetDirectoryName(typeof(Command).Assembly.Location), "CaslMachineState.xml");
        }

        static XmlDocument LoadState()
        {
            var state = new XmlDocument();
            state.Load(StatePath());
            return state;
        }
    }

    // Trace lines of the CASL callers, to the listeners of System.Diagnostics.Trace.
    public class CaslLogger
    {
        public void TraceInMessage(string module, string method, string message)
        {
            Trace.WriteLine(module + " " + method + ": " + message);
        }

        public void FormatTraceOutMessage(string module, string method, string format, params object[] args)
        {
            Trace.WriteLine(module + " " + method + ": " + Format(format, args));
        }

        public void FormatErrorMessage(string module, string method, string format, params object[] args)
        {
            Trace.TraceError(module + " " + method + ": " + Format(format, args));
        }

        // an error's message passed as the format may hold braces
        static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
