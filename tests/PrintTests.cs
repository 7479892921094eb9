/*
 * Tests for the four 1099-B print layouts, which render records to a PDF or send them to a
 * printer. The tests search the decoded PDF streams for text-showing operators. Read turns a PDF
 * into a page count plus Latin-1 text, Count tallies occurrences, and Printer.Spool sends printed
 * output to a new folder so each test sees only its own files.
 */
using FireFormInterfaces;
using FireFormPDF;
using FireFormPDF.Forms2026;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FireForm.Tests
{
	public class PrintTests {
		public static IEnumerable<object[]> Layouts() {
			// Each layout comes with part of its title as written in the content stream. PDF
			// escapes a literal parenthesis with a backslash, so the C# "\\(F" is the text \(F.
			yield return new object[] { new Print_1099B_Copy1_2026_FrVwng(), "Copy 1 \\(F" };
			yield return new object[] { new Print_1099B_Copy2_2026_FrVwng(), "Copy 2 \\(F" };
			yield return new object[] { new Print_1099B_Backer_2026_FrVwng(), "- Backer \\(F" };
			yield return new object[] { new Print_1099B_Copy2_Backer_2026_FrVwng(), "Copy 2 Backer \\(F" };
		}

		/// <summary>
		/// The string between the two records checks that non-form items are skipped.
		/// </summary>
		static readonly List<object> TwoRecords = new List<object> { Records.Complete(1), "not a form", Records.Complete(2) };

		[Theory]
		[MemberData(nameof(Layouts))]
		public void PrintToPDFGivesOneFilledPagePerRecord(IPrint layout, string layoutName) {
			var second = Records.Complete(2);
			second.RECIPIENTS_name1_ = "Mary";
			second.Proceeds_ = -0.5m;
			// The name Mary and a negative amount below one make the second page differ from the
			// first.
			var pdf = Read(layout.PrintToPDF(new List<object> { Records.Complete(1), "not a form", second }, new PrintParameters()));
			Assert.Equal(2, pdf.pages);
			Assert.Equal(2, Count(pdf.text, layoutName));
			Assert.Equal(2, Count(pdf.text, "(12-3456789)Tj"));
			Assert.Contains("(John Q Public)Tj", pdf.text);
			Assert.Contains("(Mary Q Public)Tj", pdf.text);
			Assert.Equal(2, Count(pdf.text, "(100 sh XYZ Corp)Tj"));
			// Dates print month first with a four-digit year. Amounts get a thousands separator
			// and two decimals, so 1234.50m prints as 1,234.50 and -0.5m as -0.50.
			Assert.Equal(2, Count(pdf.text, "(01/15/2026)Tj"));
			Assert.Contains("(1,234.50)Tj", pdf.text);
			Assert.Contains("(-0.50)Tj", pdf.text);
			// Complete sets no payer country, yet the line is expected to end in US.
			Assert.Contains("(New York, NY 10001 US)Tj", pdf.text);
			// Two checked boxes a record (short term, gross proceeds), drawn as a ZapfDingbats cross.
			Assert.Equal(4, Count(pdf.text, "(8)Tj"));
			// Without IsDraft or INTERNAL, neither mark may appear.
			Assert.DoesNotContain("(DRAFT)", pdf.text);
			Assert.DoesNotContain("(INTERNAL)", pdf.text);
		}

		[Fact]
		public void DraftAndInternalMarkEveryPage() {
			var pdf = Read(new Print_1099B_Copy2_2026_FrVwng().PrintToPDF(TwoRecords, new PrintParameters { IsDraft = true, PrintType = PrintParameters.PrintTypeEnum.INTERNAL }));
			// One DRAFT and one INTERNAL mark are expected on each of the two pages.
			Assert.Equal(2, Count(pdf.text, "(DRAFT)Tj"));
			Assert.Equal(2, Count(pdf.text, "(INTERNAL)Tj"));
		}

		[Fact]
		public void DefaultDataFillsTheSlotsInBothFormKinds() {
			foreach (var kind in new[] { PrintParameters.FormKindEnum.SingleRecipientPerPage, PrintParameters.FormKindEnum.MultipleRecipientsPerPage }) {
				var parameters = new PrintParameters { FormKind = kind };
				// Slot names carry a #1 suffix. A FieldDataDate prints in the date format even in
				// a slot named for an email.
				parameters.DefaultData.Add(new FieldDataString { Name = "PAYERS_email_#1", Value = "desk@acme.example" });
				parameters.DefaultData.Add(new FieldDataDate { Name = "RECIPIENTS_email_#1", Value = new DateTime(2026, 2, 3) });
				var pdf = Read(new Print_1099B_Backer_2026_FrVwng().PrintToPDF(TwoRecords, parameters));
				Assert.Equal(2, pdf.pages);
				Assert.Equal(2, Count(pdf.text, "(desk@acme.example)Tj"));
				Assert.Equal(2, Count(pdf.text, "(02/03/2026)Tj"));
			}
		}

		[Fact]
		public void NothingToPrintIsAnError() {
			var layout = new Print_1099B_Copy1_2026_FrVwng();
			var notForms = new List<object> { "a", 1 };
			// Both entry points reject a list that holds no _1099_B rather than print nothing.
			Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => layout.PrintToPDF(notForms, new PrintParameters())).Message);
			Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => layout.Print(notForms, new PrintParameters())).Message);
		}

		[Theory]
		[MemberData(nameof(Layouts))]
		public void PrintSendsEachRecordToThePrinterMovedByTheOffset(IPhysicalPrint layout, string layoutName) {
			// Spool must run before Print so that lp, found first on PATH, writes into the new
			// folder.
			var spool = Printer.Spool();
			layout.Print(TwoRecords, new PrintParameters { PrePrintedOffset = new PointF(18, 9) });
			var files = Directory.GetFiles(spool);
			Assert.Equal(2, files.Length);
			foreach (var file in files) {
				var pdf = Read(File.OpenRead(file));
				Assert.Equal(1, pdf.pages);
				// An offset of (18, 9) becomes a cm translation of 18 and -9. PDF measures y
				// upward, so the y sign is flipped.
				Assert.Contains("1 0 0 1 18 -9 cm", pdf.text);
				Assert.Contains(layoutName, pdf.text);
			}
		}

		[Fact]
		public void SizeOffsetStretchesFromTheTopLeftCorner() {
			var spool = Printer.Spool();
			new Print_1099B_Copy2_Backer_2026_FrVwng().Print(new List<object> { Records.Complete() }, new PrintParameters { PrePrintedOffset = new PointF(-6, 0), PrePrintedSizeOffset = new SizeF(61.2f, 79.2f) });
			var pdf = Read(File.OpenRead(Directory.GetFiles(spool).Single()));
			// On a 612 by 792 point page, adding 61.2 and 79.2 scales both sides by 1.1. The -79.2
			// moves the grown page back down, so the top-left corner stays where the -6 x offset
			// puts it.
			Assert.Contains("1.1 0 0 1.1 -6 -79.2 cm", pdf.text);
		}

		/// <summary>
		/// The page count and every stream of the PDF, decoded, as Latin-1 text.
		/// </summary>
		static (int pages, string text) Read(Stream stream) {
			byte[] bytes;
			using (var ms = new MemoryStream()) {
				stream.CopyTo(ms);
				// Read disposes the stream it is given.
				stream.Dispose();
				bytes = ms.ToArray();
			}
			var reader = new PdfReader(bytes);
			var text = new StringBuilder();
			// Object numbers run from 1 to XrefSize - 1, and every stream object among them is
			// decoded, not only page content. Latin-1 maps each byte to one character, so the
			// operators come through unchanged.
			for (int i = 1; i < reader.XrefSize; i++) {
				if (reader.GetPdfObject(i) is PrStream prStream) {
					text.Append(Encoding.Latin1.GetString(PdfReader.GetStreamBytes(prStream)));
				}
			}
			return (reader.NumberOfPages, text.ToString());
		}

		static int Count(string text, string part) {
			// Counts non-overlapping matches from the drop in length: if removing "(8)Tj" (5
			// characters) shortens the text by 20, the count is 4.
			return (text.Length - text.Replace(part, "").Length) / part.Length;
		}
	}

	/// <summary>
	/// Puts the printer stand-in stubs/printer/lp first on PATH, with a fresh spool folder.
	/// </summary>
	static class Printer {
		public static string Spool() {
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "stubs", "printer", "lp"))) dir = dir.Parent;
			string stub = Path.Combine(dir.FullName, "stubs", "printer");
			string path = Environment.GetEnvironmentVariable("PATH");
			// The stubs/printer folder is added only when it is not already first, so repeated
			// calls do not keep growing PATH. PATH and PRINTER_SPOOL are process-wide settings.
			if (!path.StartsWith(stub)) Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);
			// A new Guid-named folder for each call keeps each test's spooled files apart.
			string spool = Path.Combine(Path.GetTempPath(), "spool-" + Guid.NewGuid());
			Environment.SetEnvironmentVariable("PRINTER_SPOOL", spool);
			return spool;
		}
	}
}
