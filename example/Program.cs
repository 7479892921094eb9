using FireFormData.Forms2026;
using FireFormInterfaces;
using FireFormPDF.Forms2026;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace FireFormExample
{
	/// <summary>
	/// What a caller of the library does: validate 1099-B records, print them to PDF files in the
	/// four layouts, and print them on the printer (the stand-in stubs/printer/lp).
	/// </summary>
	public static class Program {
		public static void Main(string[] args) {
			var first = CompleteRecord(1, "123-45-6789", "John", "Public", "100 sh XYZ Corp", 1234.50m);
			var second = CompleteRecord(2, "987-65-4321", "Mary", "Smith", "25 sh ABC Inc", 2500m);
			var third = CompleteRecord(3, "111-22-3333", "Ann", "Lee", "", 10m);

			Console.WriteLine("== Validate");
			foreach (var record in new[] { first, second, third }) {
				var result = record.Validate();
				Console.WriteLine($"record {result.Id}: IsValid={result.IsValid} {result.Text}");
			}

			var records = new List<object> { first, second };
			string outputFolder = Path.Combine(Directory.GetCurrentDirectory(), "example-output");
			Directory.CreateDirectory(outputFolder);

			Console.WriteLine("== PrintToPDF");
			var layouts = new List<IPrint> { new Print_1099B_Copy1_2026_FrVwng(), new Print_1099B_Copy2_2026_FrVwng(), new Print_1099B_Backer_2026_FrVwng(), new Print_1099B_Copy2_Backer_2026_FrVwng() };
			foreach (var layout in layouts) {
				WritePdf(layout, records, new PrintParameters(), Path.Combine(outputFolder, layout.GetType().Name + ".pdf"));
			}
			WritePdf(layouts[0], records, new PrintParameters { IsDraft = true }, Path.Combine(outputFolder, layouts[0].GetType().Name + "_draft.pdf"));

			Console.WriteLine("== Print");
			string printerStub = FindPrinterStub();
			Environment.SetEnvironmentVariable("PATH", printerStub + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PRINTER_SPOOL"))) {
				Environment.SetEnvironmentVariable("PRINTER_SPOOL", Path.Combine(outputFolder, "spool"));
			}
			string spool = Environment.GetEnvironmentVariable("PRINTER_SPOOL");
			var parameters = new PrintParameters { PrePrintedOffset = new PointF(18, 9) };
			new Print_1099B_Copy1_2026_FrVwng().Print(records, parameters);
			Console.WriteLine($"Print_1099B_Copy1_2026_FrVwng.Print with offset {parameters.PrePrintedOffset}: spool {spool} holds {Directory.GetFiles(spool).Length} file(s)");
		}

		static void WritePdf(IPrint layout, List<object> records, PrintParameters parameters, string path) {
			using (var stream = layout.PrintToPDF(records, parameters))
			using (var file = File.Create(path)) {
				stream.CopyTo(file);
			}
			Console.WriteLine($"{layout.GetType().Name}.PrintToPDF{(parameters.IsDraft ? " (draft)" : "")}: {new FileInfo(path).Length} bytes -> {path}");
		}

		static string FindPrinterStub() {
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				string candidate = Path.Combine(dir.FullName, "stubs", "printer");
				if (File.Exists(Path.Combine(candidate, "lp"))) {
					return candidate;
				}
			}
			throw new Exception("stubs/printer/lp not found");
		}

		static _1099_B CompleteRecord(long id, string recipientTin, string first, string last, string description, decimal proceeds) {
			return new _1099_B {
				Id = id,
				PAYERS_TIN_ = "12-3456789",
				PAYERS_name1_ = "Acme Brokerage LLC",
				PAYERS_address1_ = "1 Main Street",
				PAYERS_city_ = "New York",
				PAYERS_state_ = "NY",
				PAYERS_zip_ = "10001",
				PAYERS_phone_ = "212-321-4567",
				RECIPIENTS_TIN_ = recipientTin,
				RECIPIENTS_name1_ = first,
				RECIPIENTS_middle_ = "Q",
				RECIPIENTS_name2_ = last,
				RECIPIENTS_address1_ = "22 Oak Avenue",
				RECIPIENTS_city_ = "Albany",
				RECIPIENTS_state_ = "NY",
				RECIPIENTS_ZIP_ = "12207",
				Description_property_ = description,
				Date_acquired_ = new DateTime(2025, 3, 1),
				Date_sold_ = new DateTime(2026, 1, 15),
				Proceeds_ = proceeds,
				Cost_other_basis_ = 1000m,
				Short_term_gain_or_loss_ = true,
				Gross_proceeds_ = true,
				Account_number_ = "ACCT-" + id,
				CUSIP_number_ = "037833100",
				State_name1_ = "NY",
				State_identification_a_ = "NY-998877",
				State_tax_withheld_a_ = 12.50m,
			};
		}
	}
}
