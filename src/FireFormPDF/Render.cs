using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace FireFormPDF
{
    /// <summary>
    /// Sends PDF files to the default printer, each page moved and stretched so that it lines up
    /// with pre-printed paper. Offsets are in points; X moves right and Y moves down.
    /// </summary>
    public class Render
    {
        private readonly List<string> _filePaths;
        private readonly PointF _offset;
        private readonly SizeF _sizeOffset;

        public Render(List<string> filePaths, PointF offset, SizeF sizeOffset)
        {
            _filePaths = filePaths;
            _offset = offset;
            _sizeOffset = sizeOffset;
        }

        public void PrintPdf()
        {
            foreach (var filePath in _filePaths)
            {
                string placed = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
                PlacePages(filePath, placed);
                try
                {
                    SendToPrinter(placed);
                }
                finally
                {
                    File.Delete(placed);
                }
            }
        }

        /// <summary>
        /// Places each page on a page of the same size, keeping its top left corner at the offset.
        /// </summary>
        private void PlacePages(string source, string target)
        {
            var reader = new PdfReader(source);
            using (var fs = new FileStream(target, FileMode.Create))
            {
                var document = new Document(reader.GetPageSize(1), 0, 0, 0, 0);
                var writer = PdfWriter.GetInstance(document, fs);
                document.Open();
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    iTextSharp.text.Rectangle size = reader.GetPageSize(i);
                    document.SetPageSize(size);
                    document.NewPage();
                    float scaleX = (size.Width + _sizeOffset.Width) / size.Width;
                    float scaleY = (size.Height + _sizeOffset.Height) / size.Height;
                    PdfImportedPage page = writer.GetImportedPage(reader, i);
                    writer.DirectContent.AddTemplate(page, scaleX, 0, 0, scaleY, _offset.X, size.Height - size.Height * scaleY - _offset.Y);
                }

                document.Close();
            }

            reader.Close();
        }

        /// <summary>
        /// Runs the system's print command, lp, on the file and fails when it does.
        /// </summary>
        private static void SendToPrinter(string path)
        {
            var startInfo = new ProcessStartInfo("lp", new[] { path })
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("lp failed: " + error);
                }
            }
        }
    }
}
