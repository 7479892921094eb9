using System.Linq;

namespace FireFormPDF
{
    /// <summary>
    /// Joins the name parts that have a value with single spaces, e.g. "John Public".
    /// </summary>
    public class PayerFullNameFormatter
    {
        public string First { get; set; }
        public string Last { get; set; }

        public string Format()
        {
            return Join(" ", First, Last);
        }

        internal static string Join(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(q => !string.IsNullOrWhiteSpace(q)).Select(q => q.Trim()));
        }
    }

    /// <summary>
    /// Joins the name parts that have a value with single spaces, e.g. "John Q Public Jr".
    /// </summary>
    public class FullNameFormatter
    {
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        public string Suffix { get; set; }

        public string Format()
        {
            return PayerFullNameFormatter.Join(" ", First, Middle, Last, Suffix);
        }
    }

    /// <summary>
    /// Formats an address line as "City, ST 12345 US", leaving out the parts that are empty.
    /// </summary>
    public class CityStateZipCountryFormatter
    {
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        public string Format()
        {
            return PayerFullNameFormatter.Join(", ", City, PayerFullNameFormatter.Join(" ", State, Zip, Country));
        }
    }
}
