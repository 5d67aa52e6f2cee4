// Stand-in for System.Management (WMI, a Windows service), with only the members the programs call.
// It answers "Select * from Class" and "Select * from Class WHERE Prop='value'" from a WMI data file:
// the one WMI_DATA names, else WmiData.xml beside this assembly; each element there is an instance of the
// class it is named after, its attributes the instance's properties. Names match without regard to case.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored here, unlike System.Management, where it names the WMI namespace to
        /// connect to.
        /// </summary>
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        // nothing of WMI's to release here
        public void Dispose()
        {
        }

        static readonly Regex select = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);

        readonly ObjectQuery query;

        public ManagementObjectSearcher(string queryString) : this(null, new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = select.Match(query.QueryString);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            string path = Environment.GetEnvironmentVariable("WMI_DATA")
                ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ManagementObjectSearcher).Assembly.Location), "WmiData.xml");
            var data = new XmlDocument();
            data.Load(path);
            var instances = data.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(e => string.Equals(e.Name, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Select(e => new ManagementObject(e))
                .Where(o => !match.Groups[2].Success || Convert.ToString(o[match.Groups[2].Value]) == match.Groups[3].Value);
            return new ManagementObjectCollection(instances.ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        // nothing of WMI's to release here
        public void Dispose()
        {
        }

        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject : IDisposable
    {
        // nothing of WMI's to release here
        public void Dispose()
        {
        }

        internal ManagementObject(XmlElement instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class PropertyDataCollection
    {
        readonly XmlElement instance;

        internal PropertyDataCollection(XmlElement instance)
        {
            this.instance = instance;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                XmlAttribute attribute = instance.Attributes.OfType<XmlAttribute>()
                    .FirstOrDefault(a => string.Equals(a.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                // A missing property gives null here, where System.Management throws
                // ManagementException; found values are always strings, not WMI's typed values.
                return new PropertyData(attribute == null ? null : attribute.Value);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
