/*
 * Integration tests that run _1099_B_DatabaseOperations against the SQL Server endpoint
 * SqlServerFixture starts once for the whole class, with the 1099-B schema loaded. Each test gets
 * an operations object from Operations, writes records built by Records, reloads them by Id into
 * Fresh objects that carry only an Id, and compares every I_1099_B property. All tests share one
 * database, so each uses its own Ids to keep rows from different tests apart. The cases cover
 * insert, select, update and delete, TIN encryption, culture, chunking, caller transactions and
 * failure results.
 */
using FireFormData.Forms2026;
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace FireForm.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on a free port with the library's schema.
	/// </summary>
	public class SqlServerFixture {
		public string ConnectionString { get; }

		/// <summary>
		/// Climbs from the build output folder to the first parent that holds src/FireForm.csproj.
		/// It then runs the 1099-B schema script into a new Database and serves it through
		/// TdsServer, writing the port number Start returns into the connection string.
		/// </summary>
		public SqlServerFixture() {
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "src", "FireForm.csproj"))) dir = dir.Parent;
			var database = new Database();
			database.RunScript(File.ReadAllText(Path.Combine(dir.FullName, "src", "FireFormData", "Forms2026", "1099-B.sql")));
			ConnectionString = $"Server=127.0.0.1,{new TdsServer(database).Start(0)};User ID=sa;Password=stand-in";
		}
	}

	public class DatabaseTests : IClassFixture<SqlServerFixture> {
		readonly string _connectionString;

		public DatabaseTests(SqlServerFixture fixture) { _connectionString = fixture.ConnectionString; }

		/// <summary>
		/// Hands the operations whatever connection and transaction a test supplies; a null
		/// Transaction means the caller gives none.
		/// </summary>
		class CallerConnection : IDatabaseConnection {
			public SqlConnection Connection { get; set; }
			public SqlTransaction Transaction { get; set; }
		}

		_1099_B_DatabaseOperations Operations(SqlTransaction transaction = null, SqlConnection connection = null) {
			var operations = new _1099_B_DatabaseOperations();
			// With no connection argument, each call gets a new, unopened SqlConnection to the
			// fixture. A test that passes its own connection and transaction shares them with the
			// operations, so the test's commit or rollback decides what stays.
			operations.SetConnection(new CallerConnection { Connection = connection ?? new SqlConnection(_connectionString), Transaction = transaction });
			return operations;
		}

		/// <summary>
		/// Reversible encoding for the tests: it adds "enc:" in front of the reversed text, so
		/// "12-3456789" becomes "enc:9876543-21". Null passes through unchanged.
		/// </summary>
		static string Encrypt(string text) { return text == null ? null : "enc:" + new string(text.Reverse().ToArray()); }
		/// <summary>
		/// Drops the four characters of "enc:" and reverses the rest, undoing Encrypt.
		/// </summary>
		static string Decrypt(string text) { return text == null ? null : new string(text.Substring(4).Reverse().ToArray()); }

		/// <summary>
		/// Select and Delete take these Id-only objects. Select leaves an object untouched when no
		/// row matches, so a null PAYERS_TIN_ after a reload means the row was not found.
		/// </summary>
		static List<object> Fresh(params long[] ids) { return ids.Select(q => (object)new _1099_B { Id = q }).ToList(); }

		static void AssertSameFields(I_1099_B expected, I_1099_B actual) {
			foreach (var property in typeof(I_1099_B).GetProperties()) {
				// Equals on the boxed values compares decimals by value, so 1234.50m matches
				// 1234.5m, while null and an empty string do not match.
				Assert.True(Equals(property.GetValue(expected), property.GetValue(actual)), $"{property.Name}: {property.GetValue(expected)} != {property.GetValue(actual)}");
			}
		}

		[Fact]
		public void InsertStoresTheRecordsAndSkipsOtherItems() {
			var operations = Operations();
			// The string between the two records must be skipped without failing the insert.
			var result = operations.Insert(new List<object> { Records.Complete(101), "not a form", Records.Complete(102) });
			Assert.True(result.Success, result.Exception?.Message);
			var reloaded = Fresh(101, 102);
			Assert.True(operations.Select(reloaded).Success);
			AssertSameFields(Records.Complete(101), (_1099_B)reloaded[0]);
			AssertSameFields(Records.Complete(102), (_1099_B)reloaded[1]);
		}

		[Fact]
		public void SelectReloadsInPlaceByIdDecryptingTheTins() {
			var operations = Operations();
			operations.SetEncryptionMethods(Encrypt, Decrypt);
			Assert.True(operations.Insert(new List<object> { Records.Complete(201) }).Success);
			// Id 299 is never inserted.
			var reloaded = Fresh(201, 299);
			var result = operations.Select(reloaded);
			Assert.True(result.Success, result.Exception?.Message);
			Assert.Equal("", result.Sql);
			AssertSameFields(Records.Complete(201), (_1099_B)reloaded[0]);
			// No stored row: the object is left as it was.
			AssertSameFields(new _1099_B { Id = 299 }, (_1099_B)reloaded[1]);
		}

		[Fact]
		public void UpdateOverwritesTheStoredRow() {
			var operations = Operations();
			var record = Records.Complete(301);
			Assert.True(operations.Insert(new List<object> { record }).Success);
			// Changes a decimal, a string, a bool and a nullable value set to null, so Update must
			// write each kind, including clearing a column.
			record.Proceeds_ = 99.99m;
			record.Description_property_ = "changed";
			record.Cost_other_basis_ = null;
			record.CORRECTED_ = true;
			Assert.True(operations.Update(new List<object> { record }).Success);
			var reloaded = Fresh(301);
			Assert.True(operations.Select(reloaded).Success);
			AssertSameFields(record, (_1099_B)reloaded[0]);
		}

		[Fact]
		public void DeleteRemovesTheStoredRows() {
			var operations = Operations();
			Assert.True(operations.Insert(new List<object> { Records.Complete(401), Records.Complete(402) }).Success);
			// Delete needs only the Id, so a bare Fresh object is enough.
			Assert.True(operations.Delete(Fresh(401)).Success);
			var reloaded = Fresh(401, 402);
			Assert.True(operations.Select(reloaded).Success);
			Assert.Null(((_1099_B)reloaded[0]).PAYERS_TIN_);
			Assert.Equal("12-3456789", ((_1099_B)reloaded[1]).PAYERS_TIN_);
		}

		[Fact]
		public void EveryColumnTypeSurvivesARoundTrip() {
			var full = Records.Complete(501);
			// These are edge values each column type must keep: text with an apostrophe and an
			// ampersand, an 1800 date, a large negative amount, a zero amount, and both false and
			// true flags.
			full.PAYERS_email_ = "tax@acme.example";
			full.RECIPIENTS_businessname_ = "O'Neil & Sons, Inc.";
			full.Date_acquired_ = new DateTime(1800, 1, 1);
			full.Proceeds_ = -1234567890.12m;
			full.Aggregate_profit_loss_contracts_ = 0m;
			full.Long_term_gain_or_loss_ = false;
			full._2nd_TIN_not_ = true;
			full.VOID_ = false;
			// Null and empty strings must come back as they went in, so the storage must keep the
			// two apart.
			var empty = new _1099_B { Id = 502, PAYERS_country_ = null, RECIPIENTS_country_ = "" };
			var operations = Operations();
			Assert.True(operations.Insert(new List<object> { full, empty }).Success);
			var reloaded = Fresh(501, 502);
			Assert.True(operations.Select(reloaded).Success);
			AssertSameFields(full, (_1099_B)reloaded[0]);
			AssertSameFields(empty, (_1099_B)reloaded[1]);
		}

		[Fact]
		public void AmountsAndDatesAreStoredTheSameUnderADayFirstDecimalCommaCulture() {
			var culture = CultureInfo.CurrentCulture;
			// fr-FR writes decimals with a comma and dates day first, so 3 February appears as
			// 03/02/2026, which reads month first as 2 March. Restoring the culture in finally
			// keeps later tests on this thread unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
			try {
				var operations = Operations();
				var record = Records.Complete(1001);
				Assert.True(operations.Insert(new List<object> { record }).Success);
				record.Date_sold_ = new DateTime(2026, 2, 3);
				record.Proceeds_ = 7.25m;
				Assert.True(operations.Update(new List<object> { record }).Success);
				var reloaded = Fresh(1001);
				Assert.True(operations.Select(reloaded).Success);
				AssertSameFields(record, (_1099_B)reloaded[0]);
			}
			finally {
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void EncryptedTinsAreStoredOnlyInTheEncryptedColumn() {
			var writer = Operations();
			// This writer has only an encrypt method, so it stores the TINs encrypted; the reads
			// below expect empty plain TIN columns.
			writer.SetEncryptionMethods(Encrypt, null);
			Assert.True(writer.Insert(new List<object> { Records.Complete(601) }).Success);

			// Read without decrypt, the plain columns come back empty.
			var plain = Fresh(601);
			// A new operations object has no decrypt method, so the encrypted column is not used.
			Assert.True(Operations().Select(plain).Success);
			Assert.Equal("", ((_1099_B)plain[0]).PAYERS_TIN_);
			Assert.Equal("", ((_1099_B)plain[0]).RECIPIENTS_TIN_);

			var reader = Operations();
			reader.SetEncryptionMethods(null, Decrypt);
			var decrypted = Fresh(601);
			Assert.True(reader.Select(decrypted).Success);
			Assert.Equal("12-3456789", ((_1099_B)decrypted[0]).PAYERS_TIN_);
			Assert.Equal("123-45-6789", ((_1099_B)decrypted[0]).RECIPIENTS_TIN_);
		}

		[Fact]
		public void AThousandItemsOrMoreGoInChunksOf500() {
			// The 1200 Ids run from 10000 to 11199, giving chunks at indexes 0 to 499, 500 to 999
			// and 1000 to 1199.
			var records = Enumerable.Range(0, 1200).Select(q => (object)Records.Complete(10000 + q)).ToList();
			// A duplicate Id in the second chunk fails that chunk alone.
			((_1099_B)records[700]).Id = 10600;
			var operations = Operations();
			var result = operations.Insert(records);
			Assert.False(result.Success);
			Assert.Contains("duplicate key", result.Exception.Message);
			// The list is rebuilt from the range, so index 700 asks for Id 10700, which was never
			// written.
			var reloaded = Enumerable.Range(0, 1200).Select(q => (object)new _1099_B { Id = 10000 + q }).ToList();
			Assert.True(operations.Select(reloaded).Success);
			// A found row fills PAYERS_TIN_, while a missing row leaves it null.
			var stored = reloaded.Cast<_1099_B>().Select(q => q.PAYERS_TIN_ != null).ToList();
			Assert.All(stored.Take(500), Assert.True);
			Assert.All(stored.Skip(500).Take(500), Assert.False);
			Assert.All(stored.Skip(1000), Assert.True);
		}

		[Fact]
		public void TheCallersTransactionDecides() {
			using (var connection = new SqlConnection(_connectionString)) {
				connection.Open();
				var transaction = connection.BeginTransaction();
				var operations = Operations(transaction, connection);
				Assert.True(operations.Insert(new List<object> { Records.Complete(701) }).Success);
				// Id 702 does not exist yet; a delete that matches no row still counts as a
				// success.
				Assert.True(operations.Delete(Fresh(702)).Success);
				// The rollback must remove 701, so the operations must not commit the caller's
				// transaction themselves.
				transaction.Rollback();

				transaction = connection.BeginTransaction();
				operations = Operations(transaction, connection);
				Assert.True(operations.Insert(new List<object> { Records.Complete(702) }).Success);
				transaction.Commit();
			}
			var reloaded = Fresh(701, 702);
			// A new connection outside both transactions sees only what was committed.
			Assert.True(Operations().Select(reloaded).Success);
			Assert.Null(((_1099_B)reloaded[0]).PAYERS_TIN_);
			Assert.Equal("12-3456789", ((_1099_B)reloaded[1]).PAYERS_TIN_);
		}

		[Fact]
		public void ARefusedStatementGivesAFailureResultAndChangesNothing() {
			var operations = Operations();
			Assert.True(operations.Insert(new List<object> { Records.Complete(801) }).Success);
			// 801 is already stored, so the second row breaks the key. 2627 is SQL Server's error
			// number for a primary or unique key violation.
			var result = operations.Insert(new List<object> { Records.Complete(802), Records.Complete(801) });
			Assert.False(result.Success);
			Assert.Equal(2627, ((SqlException)result.Exception).Number);
			// On failure, Sql holds the text of the statement that was refused.
			Assert.StartsWith("INSERT INTO [Forms2026].[1099-B] ([Id], ", result.Sql);
			var reloaded = Fresh(802);
			Assert.True(operations.Select(reloaded).Success);
			// 802 came first in the same refused insert, yet it must not be stored.
			Assert.Null(((_1099_B)reloaded[0]).PAYERS_TIN_);
		}

		[Fact]
		public void EveryOperationNeedsAConnection() {
			var operations = new _1099_B_DatabaseOperations();
			var items = Fresh(901);
			// None of these objects had SetConnection called, so each of the four operations must
			// throw the same plain Exception before doing anything.
			foreach (Func<List<object>, DatabaseOperationResult> operation in new Func<List<object>, DatabaseOperationResult>[] { operations.Insert, operations.Select, operations.Update, operations.Delete }) {
				Assert.Equal("SetConnection must be called before other methods", Assert.Throws<Exception>(() => operation(items)).Message);
			}
		}
	}
}
