// Stand-in for HP.SupportFramework.HPSFWarranty, the maker's warranty service. The system's warranty start
// date is the one HPSF_WARRANTY_START names (yyyy-MM-dd); without it the date is unknown (0001-01-01).
using System;
using System.Globalization;

namespace HP.SupportFramework.HPSFWarranty
{
    public class HPWarranty
    {
        public DateTime getSystemWSD()
        {
            string start = Environment.GetEnvironmentVariable("HPSF_WARRANTY_START");
            return start == null ? new DateTime(1, 1, 1) : DateTime.ParseExact(start, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        // The warranty ID of a product code and a warranty start date
        public string getWarrantyID(ushort productCode, ushort year, ushort month, ushort day)
        {
            return string.Format("{0:X4}{1:D4}{2:D2}{3:D2}", productCode, year, month, day);
        }
    }
}
