/*
 * Runs the library on three sample 1099-B records built by CompleteRecord. All three are
 * validated, but only the first two are printed and stored. They are written as PDF files in four
 * layouts plus one draft, then sent to the printer through the lp script found under
 * stubs/printer. When a connection string is the first argument, they also go through insert,
 * select, update and delete in the database. Files go to example-output under the current
 * directory, and each step reports to the console. The print step changes PATH and PRINTER_SPOOL
 * for this process, and processes started later inherit both.
 */
using FireFormData.Forms2026;
using FireFormInterfaces;
using FireFormPDF.Forms2026;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace FireFormExample
{
	/// <summary>
	/// What a caller of the library does: validate 1099-B records, print them to PDF files in the
	/// four layouts, print them on the printer (the stand-in stubs/printer/lp) and, given a
	/// connection string, store them in SQL Server.
	/// </summary>
	public static class Program {
		public static void Main(string[] args) {
			var first = CompleteRecord(1, "123-45-6789", "John", "Public", "100 sh XYZ Corp", 1234.50m);
			var second = CompleteRecord(2, "987-65-4321", "Mary", "Smith", "25 sh ABC Inc", 2500m);
			// The third record is only validated; its empty description gives the validation
			// output something to report, and it is left out of the list that is printed and
			// stored.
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
			// Each layout writes one file named after its class, so the four files sit side by
			// side, for example Print_1099B_Copy1_2026_FrVwng.pdf.
			var layouts = new List<IPrint> { new Print_1099B_Copy1_2026_FrVwng(), new Print_1099B_Copy2_2026_FrVwng(), new Print_1099B_Backer_2026_FrVwng(), new Print_1099B_Copy2_Backer_2026_FrVwng() };
			foreach (var layout in layouts) {
				WritePdf(layout, records, new PrintParameters(), Path.Combine(outputFolder, layout.GetType().Name + ".pdf"));
			}
			// Only the first layout is printed again with IsDraft set; the _draft suffix keeps it
			// from overwriting the plain copy.
			WritePdf(layouts[0], records, new PrintParameters { IsDraft = true }, Path.Combine(outputFolder, layouts[0].GetType().Name + "_draft.pdf"));

			Console.WriteLine("== Print");
			string printerStub = FindPrinterStub();
			// The folder holding lp goes in front of the existing PATH, so a process started by
			// the bare name lp finds that script before any system lp.
			Environment.SetEnvironmentVariable("PATH", printerStub + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			// A PRINTER_SPOOL that is already set, even by the caller's shell, is kept; only a
			// missing or empty one points at example-output/spool.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PRINTER_SPOOL"))) {
				Environment.SetEnvironmentVariable("PRINTER_SPOOL", Path.Combine(outputFolder, "spool"));
			}
			string spool = Environment.GetEnvironmentVariable("PRINTER_SPOOL");
			// Offsets are in points, so (18, 9) moves each printed page 18/72 = 0.25 inch right
			// and 9/72 = 0.125 inch down on pre-printed paper.
			var parameters = new PrintParameters { PrePrintedOffset = new PointF(18, 9) };
			// Files already in the spool are counted first, so the message below reports only
			// those added by this print, not leftovers from earlier runs.
			int spooled = Directory.Exists(spool) ? Directory.GetFiles(spool).Length : 0;
			new Print_1099B_Copy1_2026_FrVwng().Print(records, parameters);
			Console.WriteLine($"Print_1099B_Copy1_2026_FrVwng.Print with offset {parameters.PrePrintedOffset}: {Directory.GetFiles(spool).Length - spooled} new file(s) in the spool {spool}");

			if (args.Length > 0) {
				Store(args[0], first, second);
			}
			else {
				Console.WriteLine("== Database: skipped (give a connection string to store the records)");
			}
		}

		/// <summary>
		/// Inserts, reloads, updates and deletes the records, and shows a refused insert.
		/// </summary>
		static void Store(string connectionString, _1099_B first, _1099_B second) {
			Console.WriteLine("== Database");
			using (var connection = new SqlConnection(connectionString)) {
				var operations = new _1099_B_DatabaseOperations();
				// Transaction is left null, so the operations get a plain connection with no
				// transaction.
				operations.SetConnection(new ExampleConnection { Connection = connection });
				// Any reversible function will do for the example; a real caller encrypts.
				operations.SetEncryptionMethods(q => q == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(new string(q.Reverse().ToArray()))),
					q => q == null ? null : new string(Encoding.UTF8.GetString(Convert.FromBase64String(q)).Reverse().ToArray()));

				Show("Insert 1, 2", operations.Insert(new List<object> { first, second }));
				// These records carry only an Id; Select has to fill in the rest, and the loop
				// below shows how much of the inserted record came back.
				var reloaded = new List<object> { new _1099_B { Id = 1 }, new _1099_B { Id = 2 } };
				Show("Select 1, 2", operations.Select(reloaded));
				foreach (_1099_B record in reloaded) {
					var inserted = record.Id == 1 ? first : second;
					// Equals on the boxed values compares decimals by value, so 1234.50 and 1234.5
					// count as equal; a property that differs means the round trip changed or lost
					// it.
					var differences = typeof(FireFormInterfaces.Forms2026.I_1099_B).GetProperties().Where(q => !Equals(q.GetValue(record), q.GetValue(inserted))).Select(q => q.Name).ToList();
					Console.WriteLine($"  {Fields(record)}; fields that differ from the inserted record: {(differences.Count == 0 ? "none" : string.Join(", ", differences))}");
				}

				second.Proceeds_ = 2600.75m;
				second.Description_property_ = "30 sh ABC Inc";
				Show("Update 2 (box 1d 2600.75, box 1a '30 sh ABC Inc')", operations.Update(new List<object> { second }));
				var updated = new _1099_B { Id = 2 };
				Show("Select 2", operations.Select(new List<object> { updated }));
				Console.WriteLine($"  {Fields(updated)}");

				Show("Delete 1, 2", operations.Delete(new List<object> { first, second }));
				var gone = new List<object> { new _1099_B { Id = 1 }, new _1099_B { Id = 2 } };
				Show("Select 1, 2", operations.Select(gone));
				foreach (_1099_B record in gone) {
					// A record whose TIN and description are both still null after Select is
					// reported as not found.
					Console.WriteLine($"  record {record.Id}: {(record.PAYERS_TIN_ == null && record.Description_property_ == null ? "nothing found" : Fields(record))}");
				}

				Show("Insert 1", operations.Insert(new List<object> { first }));
				// The same Id is inserted a second time, so Show prints the exception that the
				// database raised instead of Success.
				Show("Insert 1 again", operations.Insert(new List<object> { first }));
				Show("Delete 1", operations.Delete(new List<object> { first }));
			}
		}

		static void Show(string step, DatabaseOperationResult result) {
			// Exception is only read when Success is false, so a successful result never touches
			// it.
			Console.WriteLine($"{step}: Success={result.Success}{(result.Success ? "" : $" Exception={result.Exception.Message}")}");
		}

		static string Fields(_1099_B record) {
			var names = new[] { "Id", "PAYERS_TIN_", "RECIPIENTS_TIN_", "RECIPIENTS_combined_name_", "Description_property_", "Date_acquired_", "Date_sold_", "Proceeds_", "Cost_other_basis_", "Short_term_gain_or_loss_", "State_tax_withheld_a_" };
			// Each name is looked up by reflection on _1099_B, so a renamed property makes
			// GetProperty return null and the call fails here; null values print as (null).
			return string.Join(", ", names.Select(q => $"{q}={typeof(_1099_B).GetProperty(q).GetValue(record) ?? "(null)"}"));
		}

		static void WritePdf(IPrint layout, List<object> records, PrintParameters parameters, string path) {
			// The PDF stream is copied and then disposed; File.Create replaces any file left by an
			// earlier run.
			using (var stream = layout.PrintToPDF(records, parameters))
			using (var file = File.Create(path)) {
				stream.CopyTo(file);
			}
			Console.WriteLine($"{layout.GetType().Name}.PrintToPDF{(parameters.IsDraft ? " (draft)" : "")}: {new FileInfo(path).Length} bytes -> {path}");
		}

		static string FindPrinterStub() {
			// Walks up from the build output folder to the file system root and returns the first
			// ancestor's stubs/printer that holds a file named lp.
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				string candidate = Path.Combine(dir.FullName, "stubs", "printer");
				if (File.Exists(Path.Combine(candidate, "lp"))) {
					return candidate;
				}
			}
			throw new Exception("stubs/printer/lp not found");
		}

		class ExampleConnection : IDatabaseConnection {
			public SqlConnection Connection { get; set; }
			public SqlTransaction Transaction { get; set; }
		}

		/// <summary>
		/// Payer, dates, basis and state data are the same for every record. Only Id, recipient TIN
		/// and name, description and proceeds vary, and Account_number_ follows the Id, for example
		/// ACCT-1.
		/// </summary>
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
