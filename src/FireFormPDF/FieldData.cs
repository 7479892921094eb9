using System;

namespace FireFormPDF
{
    /// <summary>
    /// One named value for a form field of a PDF template. The printers clone it per slot and
    /// append the slot number to names containing "#".
    /// </summary>
    public abstract class FieldData
    {
        public string Name { get; set; }

        public FieldData Clone()
        {
            return (FieldData)MemberwiseClone();
        }
    }

    public class FieldDataString : FieldData
    {
        public string Value { get; set; }
    }

    public class FieldDataDate : FieldData
    {
        public DateTime? Value { get; set; }
    }

    public class FieldDataDecimal : FieldData
    {
        public decimal? Value { get; set; }
    }

    public class FieldDataBool : FieldData
    {
        public bool? Value { get; set; }
    }
}
