using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace FireFormPDF
{
    /// <summary>
    /// Fills a PDF form template once per page and collects the flattened pages.
    /// </summary>
    public class Generate
    {
        private readonly byte[] _template;
        private readonly bool _isDraft;
        private readonly bool _isInternal;
        private readonly List<byte[]> _pages = new List<byte[]>();

        public Generate(Stream template, bool isDraft, bool isInternal)
        {
            using (var ms = new MemoryStream())
            {
                template.CopyTo(ms);
                _template = ms.ToArray();
            }

            _isDraft = isDraft;
            _isInternal = isInternal;
        }

        /// <summary>
        /// Adds one page: a fresh copy of the template with each named field filled and flattened.
        /// Names the template lacks and values that are null are skipped.
        /// </summary>
        public void ApplyDataToPage(List<FieldData> data)
        {
            var reader = new PdfReader(_template);
            using (var ms = new MemoryStream())
            {
                var stamper = new PdfStamper(reader, ms);
                AcroFields fields = stamper.AcroFields;
                foreach (var item in data)
                {
                    if (fields.GetFieldItem(item.Name) == null)
                    {
                        continue;
                    }

                    string value = FormatValue(item, fields);
                    if (value != null)
                    {
                        fields.SetField(item.Name, value);
                    }
                }

                stamper.FormFlattening = true;
                Rectangle size = reader.GetPageSize(1);
                BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, BaseFont.NOT_EMBEDDED);
                PdfContentByte over = stamper.GetOverContent(1);
                if (_isDraft)
                {
                    over.BeginText();
                    over.SetGrayFill(0.75f);
                    over.SetFontAndSize(font, 120);
                    over.ShowTextAligned(Element.ALIGN_CENTER, "DRAFT", size.Width / 2, size.Height / 2, 45);
                    over.EndText();
                }

                if (_isInternal)
                {
                    over.BeginText();
                    over.SetGrayFill(0.3f);
                    over.SetFontAndSize(font, 14);
                    over.ShowTextAligned(Element.ALIGN_CENTER, "INTERNAL", size.Width / 2, size.Height - 20, 0);
                    over.EndText();
                }

                stamper.Close();
                reader.Close();
                _pages.Add(ms.ToArray());
            }
        }

        /// <summary>
        /// Text as given, dates as MM/dd/yyyy, amounts as 1,234.50; a true bool gives the check
        /// box's on state. Null means the field stays empty.
        /// </summary>
        private static string FormatValue(FieldData item, AcroFields fields)
        {
            switch (item)
            {
                case FieldDataString s:
                    return s.Value;
                case FieldDataDate d:
                    return d.Value?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                case FieldDataDecimal m:
                    return m.Value?.ToString("#,##0.00", CultureInfo.InvariantCulture);
                case FieldDataBool b:
                    return b.Value == true ? fields.GetAppearanceStates(item.Name).FirstOrDefault(q => q != "Off") : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes every page added so far into one PDF file.
        /// </summary>
        public void Save(string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                var writer = PdfWriter.GetInstance(document, fs);
                foreach (var page in _pages)
                {
                    var reader = new PdfReader(page);
                    document.SetPageSize(reader.GetPageSize(1));
                    if (!document.IsOpen())
                    {
                        document.Open();
                    }

                    document.NewPage();
                    writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, 1), 0, 0);
                    reader.Close();
                }

                document.Close();
            }
        }

        /// <summary>
        /// Writes each page to its own temporary PDF file and returns the paths in page order.
        /// </summary>
        public List<string> SaveToFiles()
        {
            var paths = new List<string>();
            foreach (var page in _pages)
            {
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
                File.WriteAllBytes(path, page);
                paths.Add(path);
            }

            return paths;
        }
    }
}
