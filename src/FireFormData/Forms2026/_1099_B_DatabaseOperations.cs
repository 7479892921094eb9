/*
 * Moves 1099-B form objects between the program and SQL Server. It packs a batch into a
 * table-valued parameter, @rows, and runs one set-based INSERT, UPDATE, DELETE or SELECT that
 * joins on Id. SetConnection must be called first. Each operation then builds its SQL and its
 * DataTable from the column list of the table type Forms2026.1099-B_tbl, which is read from the
 * catalog and cached in a static field. Select writes the fetched values back onto the caller's
 * own objects through an Id-keyed dictionary. Each TIN is stored either in a plain column or in an
 * _enc companion column, depending on the optional encrypt and decrypt delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;
using System.Data.SqlClient;
using System.Data.Common;
using FireFormInterfaces.Forms2026;
using System.Data;
using System.Globalization;
namespace FireFormData.Forms2026
{
    /// <summary>
    /// An instance holds one connection, one optional transaction, the encryption delegates and the
    /// Id lookup from the most recent Select, Update or Delete. That lookup is replaced on each of
    /// those calls, so it only ever describes the batch currently being processed.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2026)]
    [DataOperations]
    public class _1099_B_DatabaseOperations : IDatabaseOperations
    {
        /// <summary>
        /// Maps each object's Id to the object itself, so SELECT result rows can be written back
        /// onto the caller's instances rather than onto new objects. FillDictionary rebuilds it
        /// from scratch on every Select, Update and Delete, so it only reflects the latest batch.
        /// </summary>
        private Dictionary<long, I_1099_B> _IdDataObjectDict = new Dictionary<long, I_1099_B>();
        private Dictionary<Guid, I_1099_B> _ObjectIdDataObjectDict = new Dictionary<Guid, I_1099_B>();
        /// <summary>
        /// Set by SetConnection. ExecuteData, ExecuteSql and GetTableParameterColumnNames open it
        /// when it is closed, but nothing here closes or disposes it, so its lifetime stays with
        /// whoever supplied it.
        /// </summary>
        private SqlConnection _connection;
        /// <summary>
        /// May be null. Commands are enlisted only when it is set; in that case every insert,
        /// update, delete, select and catalog query runs inside it and commits or rolls back with
        /// it.
        /// </summary>
        private SqlTransaction _transaction;
        /// <summary>
        /// Optional delegates for the two TIN fields. A null _encrypt means TINs are written to the
        /// plain column, and a null _decrypt means reads take the plain column as it is. They are
        /// checked independently, so with only _encrypt set, a write stores an empty plain column
        /// and a later read returns that empty string.
        /// </summary>
        private Func<string, string> _encrypt;
        private Func<string, string> _decrypt;

        /// <summary>
        /// The delegates are read each time a row is packed or mapped, so changing them between
        /// calls changes how the next batch is stored or read. Passing null for either one turns
        /// that direction off.
        /// </summary>
        public void SetEncryptionMethods(Func<string, string> encrypt, Func<string, string> decrypt)
        {
            _encrypt = encrypt;
            _decrypt = decrypt;
        }

        private delegate void SetSqlParameters(SqlParameterCollection parameters, I_1099_B data);

        /// <summary>
        /// Copies the connection and the transaction out of the wrapper. Only the connection is
        /// validated later, by CheckConnection, so a null transaction is allowed, while a null
        /// connection makes every data operation throw.
        /// </summary>
        public void SetConnection(IDatabaseConnection connection)
        {
            _connection = connection.Connection;
            _transaction = connection.Transaction;
        }

        /// <summary>
        /// Reads the current database values for the given objects and writes them onto those same
        /// objects; the returned result only reports success or failure. The lookup must be built
        /// before ExecuteData runs, because mapping finds each result row's object by Id. Items
        /// that share an Id make ToDictionary throw outside any catch, so that exception reaches
        /// the caller instead of becoming a failed result. Objects whose Id has no row in the table
        /// are left untouched.
        /// </summary>
        public DatabaseOperationResult Select(List<object> dataItems)
        {
            CheckConnection();
            var query = GetSelectSql();
            // changeListType is called twice, giving two lists over the same object references.
            // The objects stored in the lookup are therefore the ones ExecuteData receives, and
            // the ones that mapping writes into.
            FillDictionary(changeListType(dataItems));
            return ExecuteData(changeListType(dataItems), query);
        }

        public DatabaseOperationResult Insert(List<object> dataItems)
        {
            CheckConnection();
            var query = GetInsertSql();
	    // The threshold counts every element of dataItems, including ones that changeListType
	    // later drops, while only matching items are sent. Example: 999 items take this
	    // single-statement path, and 1000 items take the chunked path even if some of them are not
	    // I_1099_B objects.
	    if (dataItems.Count < 1000)
	    {
            return this.ExecuteSql(changeListType(dataItems), query, _connection, _transaction);
	    }

            // Large batches are split by ChunkBy with 500 as its size argument. Each chunk is sent
            // as its own statement, one after another on the same connection and transaction.
            // Every chunk runs even after an earlier one fails; success is judged only once all
            // have run.
            var results = new ConcurrentBag<DatabaseOperationResult>();
            var chunks = SplitItemsByFormtype.ChunkBy(dataItems, 500);
            foreach (var chunk in chunks)
            {
                results.Add(this.ExecuteSql(changeListType(chunk), query, _connection, _transaction));
            }

            // Returns the first failed result found while enumerating the bag. ConcurrentBag keeps
            // no insertion order, so when several chunks failed, the one reported is not tied to
            // chunk position. Chunks that succeeded are not undone here; whether their rows
            // persist depends on the caller's transaction.
            foreach (var result in results)
            {
                if (!result.Success)
                {
                    return result;
                }
            }

            // With no failures, every result means the same thing, so any one taken from the bag
            // stands for the whole batch.
            results.TryTake(out var success);
            return success;
        }

        /// <summary>
        /// Overwrites every named column for each matching Id with the object's current value, so a
        /// property left null on the object becomes NULL in the database; there is no partial
        /// update. Ids with no row are ignored by the join and still count as success.
        /// FillDictionary rebuilds the lookup here and throws on duplicate Ids before any SQL is
        /// sent.
        /// </summary>
        public DatabaseOperationResult Update(List<object> dataItems)
        {
            CheckConnection();
            var query = GetUpdateSql();
            FillDictionary(changeListType(dataItems));
            return ExecuteSql(changeListType(dataItems), query, _connection, _transaction);
        }

        public DatabaseOperationResult Delete(List<object> dataItems)
        {
            CheckConnection();
            var query = GetDeleteSql();
            FillDictionary(changeListType(dataItems));
            return this.ExecuteSql(changeListType(dataItems), query, _connection, _transaction);
        }

        /// <summary>
        /// Keeps the items whose runtime type implements I_1099_B and casts them. Anything else is
        /// dropped without error, so a list with no matching items yields no rows. A null element
        /// makes GetType throw.
        /// </summary>
        private List<I_1099_B> changeListType(List<object> objects)
        {
            var type = typeof(I_1099_B);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_B)q).ToList();
        }

        /// <summary>
        /// Applies the same type filter as changeListType but leaves the items typed as object, so
        /// a caller can pick out the elements this class acts on. The kept items stay in their
        /// input order.
        /// </summary>
        public List<object> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_B);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).ToList();
        }

        /// <summary>
        /// Guards only the four public data operations. GetTableParameterColumnNames does not call
        /// it, so calling that method directly before SetConnection, while the cache is empty,
        /// fails on _connection itself instead of with this message.
        /// </summary>
        private void CheckConnection()
        {
            if (_connection == null)
            {
                throw new Exception("SetConnection must be called before other methods");
            }
        }

        private void ClearDictionaries()
        {
            _IdDataObjectDict.Clear();
        }

        /// <summary>
        /// Replaces the Id lookup with one built from this batch. ToDictionary throws
        /// ArgumentException on a repeated Id (for example, two objects that both have Id 42). That
        /// throw comes after the clear, so the previous contents are gone in every case.
        /// </summary>
        private void FillDictionary(List<I_1099_B> dataItems)
        {
            ClearDictionaries();
            _IdDataObjectDict = dataItems.ToDictionary(x => x.Id, x => x);
        }

        private DatabaseOperationResult ExecuteData(List<I_1099_B> dataItems, string sql)
        {
            if (_connection.State == ConnectionState.Closed) _connection.Open();

            using (var command = new SqlCommand())
            {
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command's Transaction is set, so this enlistment is required whenever
                // SetConnection supplied one.
                if (_transaction != null) command.Transaction = _transaction;
                command.Connection = _connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                var dataTable = GetDataIntoTableValue(dataItems);
                // TypeName must name the same server table type whose columns
                // GetTableParameterColumnNames read. The DataTable columns are built from that
                // list, and SqlClient passes them to the type by position.
                var param = new SqlParameter("@rows", SqlDbType.Structured)
                {
                    Value = dataTable,
                    TypeName = "Forms2026.1099-B_tbl"
                };

                command.Parameters.Add(param);

                try
                {
                    using (var adapter = new SqlDataAdapter(command))
                    {
                        var ds = new DataSet();
                        // Fill loads the whole result set into memory before mapping starts, so
                        // mapping reads a DataSet rather than a live reader. The single SELECT
                        // produces one table, taken as Tables[0].
                        adapter.Fill(ds);
                        var dt = ds.Tables[0];
                        foreach (DataRow row in dt.Rows)
                        {
                            // A row whose Id is not in the lookup throws here and ends the loop.
                            // The catch below turns it into a failed result, and the rows after it
                            // are not mapped.
                            var dataObject = FindDataObjectUsingDataRow(row);
                            if (dataObject == null)
                            {
                                throw new Exception("Value not found when mapping results");
                            }
                            FillObjectFromDataRow(row, dataObject);
                        }
                    }

                    return new DatabaseOperationResult(true, null, "");
                }
                catch (Exception ex)
                {
                    return new DatabaseOperationResult(false, ex, sql);
                }
            }
        }

        /// <summary>
        /// The cast to long needs the Id column to come back as bigint. Any other server type makes
        /// the unboxing cast throw InvalidCastException, which ExecuteData reports as a failure.
        /// </summary>
        private I_1099_B FindDataObjectUsingDataRow(DataRow row)
        {
            var id = (long)row["Id"];
            if (_IdDataObjectDict.ContainsKey(id)) return _IdDataObjectDict[id];
            return null;
        }

        /// <summary>
        /// Copies each column named in the table type from the result row onto the object. The
        /// checks use the table type's column list rather than the result's columns. This works
        /// because GetSelectSql selects the same names from that same list; a name mapped here but
        /// absent from the row would make Field throw. Field&lt;T&gt; turns DBNull into null for
        /// the string and nullable types used below.
        /// </summary>
        private void FillObjectFromDataRow(DataRow row, I_1099_B dataObject)
        {
            // Called once per row, but after the first fill this returns the static cached list,
            // so only the HashSet is rebuilt each time.
            var columnNames = this.GetTableParameterColumnNames("Forms2026", "1099-B_tbl");
            var columnNamesHash = new HashSet<string>();
            foreach (var columnName in columnNames)
            {
                columnNamesHash.Add(columnName);
            }

            dataObject.Id = (long)row["Id"];
            // With a decryptor set, a non-blank plain column wins, and _enc is decrypted only when
            // the plain column is null, empty or whitespace. This pairs with
            // GetDataIntoTableValue: a row written with _encrypt set has an empty plain column and
            // is read back through _decrypt, while a row written without it keeps the TIN in plain
            // text and is returned as it is. Without a decryptor, the plain column is returned,
            // which is empty for encrypted rows.
            if (columnNamesHash.Contains("PAYERS_TIN_"))
            {
			if (_decrypt != null)
			{
		            if (!string.IsNullOrWhiteSpace(row.Field<string>("PAYERS_TIN_")))
		            {
			            dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
		            }
		            else
		            {
			            // When both columns are blank, whatever the _enc column holds, possibly
			            // null, is passed to _decrypt.
			            dataObject.PAYERS_TIN_ = _decrypt(row.Field<string>("PAYERS_TIN__enc"));
		            }
			}
			else
			{
				dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
			}
            }

            // Names are matched against the table type with the HashSet's default case-sensitive
            // comparer, while SQL Server names are usually case-insensitive. A column renamed only
            // in case on the server stops being mapped here and is skipped without error.
            if (columnNamesHash.Contains("PAYERS_firstname_"))
            {
                dataObject.PAYERS_firstname_ = row.Field<string>("PAYERS_firstname_");
            }

            if (columnNamesHash.Contains("PAYERS_lastname_"))
            {
                dataObject.PAYERS_lastname_ = row.Field<string>("PAYERS_lastname_");
            }

            if (columnNamesHash.Contains("PAYERS_name1_"))
            {
                dataObject.PAYERS_name1_ = row.Field<string>("PAYERS_name1_");
            }

            if (columnNamesHash.Contains("PAYERS_address1_"))
            {
                dataObject.PAYERS_address1_ = row.Field<string>("PAYERS_address1_");
            }

            if (columnNamesHash.Contains("PAYERS_address2_"))
            {
                dataObject.PAYERS_address2_ = row.Field<string>("PAYERS_address2_");
            }

            if (columnNamesHash.Contains("PAYERS_city_"))
            {
                dataObject.PAYERS_city_ = row.Field<string>("PAYERS_city_");
            }

            if (columnNamesHash.Contains("PAYERS_state_"))
            {
                dataObject.PAYERS_state_ = row.Field<string>("PAYERS_state_");
            }

            if (columnNamesHash.Contains("PAYERS_zip_"))
            {
                dataObject.PAYERS_zip_ = row.Field<string>("PAYERS_zip_");
            }

            if (columnNamesHash.Contains("PAYERS_country_"))
            {
                dataObject.PAYERS_country_ = row.Field<string>("PAYERS_country_");
            }

            if (columnNamesHash.Contains("PAYERS_phone_"))
            {
                dataObject.PAYERS_phone_ = row.Field<string>("PAYERS_phone_");
            }

            if (columnNamesHash.Contains("PAYERS_email_"))
            {
                dataObject.PAYERS_email_ = row.Field<string>("PAYERS_email_");
            }

            if (columnNamesHash.Contains("PAYERS_contact_name_"))
            {
                dataObject.PAYERS_contact_name_ = row.Field<string>("PAYERS_contact_name_");
            }

            // Follows the same plain-first-then-decrypt rule as the payer TIN. Each TIN is judged
            // on its own, so a single row can hold a plain payer TIN alongside an encrypted
            // recipient TIN.
            if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
            {
			if (_decrypt != null)
			{
		            if (!string.IsNullOrWhiteSpace(row.Field<string>("RECIPIENTS_TIN_")))
		            {
			            dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
		            }
		            else
		            {
			            dataObject.RECIPIENTS_TIN_ = _decrypt(row.Field<string>("RECIPIENTS_TIN__enc"));
		            }
			}
			else
			{
				dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
			}
            }

            if (columnNamesHash.Contains("RECIPIENTS_name1_"))
            {
                dataObject.RECIPIENTS_name1_ = row.Field<string>("RECIPIENTS_name1_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_middle_"))
            {
                dataObject.RECIPIENTS_middle_ = row.Field<string>("RECIPIENTS_middle_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_name2_"))
            {
                dataObject.RECIPIENTS_name2_ = row.Field<string>("RECIPIENTS_name2_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_suffix_"))
            {
                dataObject.RECIPIENTS_suffix_ = row.Field<string>("RECIPIENTS_suffix_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_businessname_"))
            {
                dataObject.RECIPIENTS_businessname_ = row.Field<string>("RECIPIENTS_businessname_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_address1_"))
            {
                dataObject.RECIPIENTS_address1_ = row.Field<string>("RECIPIENTS_address1_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_address2_"))
            {
                dataObject.RECIPIENTS_address2_ = row.Field<string>("RECIPIENTS_address2_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_city_"))
            {
                dataObject.RECIPIENTS_city_ = row.Field<string>("RECIPIENTS_city_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_state_"))
            {
                dataObject.RECIPIENTS_state_ = row.Field<string>("RECIPIENTS_state_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_country_"))
            {
                dataObject.RECIPIENTS_country_ = row.Field<string>("RECIPIENTS_country_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_ZIP_"))
            {
                dataObject.RECIPIENTS_ZIP_ = row.Field<string>("RECIPIENTS_ZIP_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_phone_"))
            {
                dataObject.RECIPIENTS_phone_ = row.Field<string>("RECIPIENTS_phone_");
            }

            if (columnNamesHash.Contains("RECIPIENTS_email_"))
            {
                dataObject.RECIPIENTS_email_ = row.Field<string>("RECIPIENTS_email_");
            }

            // Read as a string, unlike the bool? flags below it, so the server column must come
            // back as a character type for Field<string> to succeed; the write side also sends it
            // as a plain string.
            if (columnNamesHash.Contains("Applicable_checkbox_"))
            {
                dataObject.Applicable_checkbox_ = row.Field<string>("Applicable_checkbox_");
            }

            if (columnNamesHash.Contains("Description_property_"))
            {
                dataObject.Description_property_ = row.Field<string>("Description_property_");
            }

            // Dates come back as DateTime? with whatever time the column holds. Writes send only
            // the calendar day, so a value that went through this class has midnight as its time.
            if (columnNamesHash.Contains("Date_acquired_"))
            {
                dataObject.Date_acquired_ = row.Field<DateTime?>("Date_acquired_");
            }

            if (columnNamesHash.Contains("Date_sold_"))
            {
                dataObject.Date_sold_ = row.Field<DateTime?>("Date_sold_");
            }

            // Field<decimal?> needs the server column to come back as decimal, numeric or money.
            // Any other type, such as float, makes Field throw InvalidCastException, which fails
            // the whole Select.
            if (columnNamesHash.Contains("Proceeds_"))
            {
                dataObject.Proceeds_ = row.Field<decimal?>("Proceeds_");
            }

            if (columnNamesHash.Contains("Cost_other_basis_"))
            {
                dataObject.Cost_other_basis_ = row.Field<decimal?>("Cost_other_basis_");
            }

            if (columnNamesHash.Contains("Accrued_market_discount_"))
            {
                dataObject.Accrued_market_discount_ = row.Field<decimal?>("Accrued_market_discount_");
            }

            if (columnNamesHash.Contains("Wash_loss_disallowed_"))
            {
                dataObject.Wash_loss_disallowed_ = row.Field<decimal?>("Wash_loss_disallowed_");
            }

            // Flags are read as bool?, so a NULL column stays distinct from false. This matches
            // the write side, which sends DBNull for a null flag instead of false.
            if (columnNamesHash.Contains("Short_term_gain_or_loss_"))
            {
                dataObject.Short_term_gain_or_loss_ = row.Field<bool?>("Short_term_gain_or_loss_");
            }

            if (columnNamesHash.Contains("Long_term_gain_or_loss_"))
            {
                dataObject.Long_term_gain_or_loss_ = row.Field<bool?>("Long_term_gain_or_loss_");
            }

            if (columnNamesHash.Contains("Ordinary_"))
            {
                dataObject.Ordinary_ = row.Field<bool?>("Ordinary_");
            }

            if (columnNamesHash.Contains("Collectibles_"))
            {
                dataObject.Collectibles_ = row.Field<bool?>("Collectibles_");
            }

            if (columnNamesHash.Contains("QOF_"))
            {
                dataObject.QOF_ = row.Field<bool?>("QOF_");
            }

            if (columnNamesHash.Contains("Federal_tax_withheld_"))
            {
                dataObject.Federal_tax_withheld_ = row.Field<decimal?>("Federal_tax_withheld_");
            }

            if (columnNamesHash.Contains("noncovered_security_"))
            {
                dataObject.noncovered_security_ = row.Field<bool?>("noncovered_security_");
            }

            if (columnNamesHash.Contains("Gross_proceeds_"))
            {
                dataObject.Gross_proceeds_ = row.Field<bool?>("Gross_proceeds_");
            }

            if (columnNamesHash.Contains("Net_proceeds_"))
            {
                dataObject.Net_proceeds_ = row.Field<bool?>("Net_proceeds_");
            }

            if (columnNamesHash.Contains("loss_not_allowed_1d_"))
            {
                dataObject.loss_not_allowed_1d_ = row.Field<bool?>("loss_not_allowed_1d_");
            }

            if (columnNamesHash.Contains("Profit_loss_closed_contracts_"))
            {
                dataObject.Profit_loss_closed_contracts_ = row.Field<decimal?>("Profit_loss_closed_contracts_");
            }

            if (columnNamesHash.Contains("loss_open_contracts_17_"))
            {
                dataObject.loss_open_contracts_17_ = row.Field<decimal?>("loss_open_contracts_17_");
            }

            if (columnNamesHash.Contains("loss_open_contracts_18_"))
            {
                dataObject.loss_open_contracts_18_ = row.Field<decimal?>("loss_open_contracts_18_");
            }

            // Read straight from its own column. Nothing here recomputes it from the closed and
            // open contract amounts above, so the object carries whatever was last stored.
            if (columnNamesHash.Contains("Aggregate_profit_loss_contracts_"))
            {
                dataObject.Aggregate_profit_loss_contracts_ = row.Field<decimal?>("Aggregate_profit_loss_contracts_");
            }

            if (columnNamesHash.Contains("basis_reported_toIRS_"))
            {
                dataObject.basis_reported_toIRS_ = row.Field<bool?>("basis_reported_toIRS_");
            }

            if (columnNamesHash.Contains("Bartering_"))
            {
                dataObject.Bartering_ = row.Field<decimal?>("Bartering_");
            }

            if (columnNamesHash.Contains("State_name1_"))
            {
                dataObject.State_name1_ = row.Field<string>("State_name1_");
            }

            if (columnNamesHash.Contains("State_identification_a_"))
            {
                dataObject.State_identification_a_ = row.Field<string>("State_identification_a_");
            }

            if (columnNamesHash.Contains("State_tax_withheld_a_"))
            {
                dataObject.State_tax_withheld_a_ = row.Field<decimal?>("State_tax_withheld_a_");
            }

            if (columnNamesHash.Contains("State_name2_"))
            {
                dataObject.State_name2_ = row.Field<string>("State_name2_");
            }

            if (columnNamesHash.Contains("State_identification_b_"))
            {
                dataObject.State_identification_b_ = row.Field<string>("State_identification_b_");
            }

            if (columnNamesHash.Contains("State_tax_withheld_b_"))
            {
                dataObject.State_tax_withheld_b_ = row.Field<decimal?>("State_tax_withheld_b_");
            }

            if (columnNamesHash.Contains("Account_number_"))
            {
                dataObject.Account_number_ = row.Field<string>("Account_number_");
            }

            if (columnNamesHash.Contains("CUSIP_number_"))
            {
                dataObject.CUSIP_number_ = row.Field<string>("CUSIP_number_");
            }

            if (columnNamesHash.Contains("FATCA_filiing_requirement_"))
            {
                dataObject.FATCA_filiing_requirement_ = row.Field<bool?>("FATCA_filiing_requirement_");
            }

            if (columnNamesHash.Contains("_2nd_TIN_not_"))
            {
                dataObject._2nd_TIN_not_ = row.Field<bool?>("_2nd_TIN_not_");
            }

            // The two flags end the mapping. The field order here differs from the order in the
            // writers and SQL builders, which does no harm because every access is by column name.
            if (columnNamesHash.Contains("CORRECTED_"))
            {
                dataObject.CORRECTED_ = row.Field<bool?>("CORRECTED_");
            }

            if (columnNamesHash.Contains("VOID_"))
            {
                dataObject.VOID_ = row.Field<bool?>("VOID_");
            }
        }

        /// <summary>
        /// Shared by Insert, Update and Delete. It sends the whole batch as one statement and
        /// reports only success or failure. ExecuteNonQuery's affected-row count is discarded, so
        /// an update or delete that matched no rows still succeeds. It takes the connection and
        /// transaction as arguments, but every caller passes the instance fields.
        /// </summary>
        private DatabaseOperationResult ExecuteSql(List<I_1099_B> dataItems, string sql, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection.State == ConnectionState.Closed) connection.Open();

            using (var command = new SqlCommand())
            {
                if (transaction != null) command.Transaction = transaction;
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                // Built outside the try, so a missing table-type column such as Id, or a TIN's
                // _enc companion, throws from here straight to the caller instead of becoming a
                // failed result.
                var dataTable = GetDataIntoTableValue(dataItems);
                var param = new SqlParameter("@rows", SqlDbType.Structured)
                {
                    Value = dataTable,
                    TypeName = "Forms2026.1099-B_tbl"
                };
                command.Parameters.Add(param);

                try
                {
                    // Server errors, such as key violations or values the table type cannot
                    // convert, are caught and returned as a failed result that carries the SQL
                    // text. Under an outer transaction, rolling back is left to the transaction's
                    // owner.
                    command.ExecuteNonQuery();
                    return new DatabaseOperationResult(true, null, "");
                }
                catch (Exception ex)
                {
                    return new DatabaseOperationResult(false, ex, sql);
                }
            }
        }

        /// <summary>
        /// Builds one DataRow per object, with the table type's columns in the type's declared
        /// order. Only columns the type defines are written, so a property with no matching type
        /// column is skipped. A type column that no block below writes stays DBNull in every row.
        /// </summary>
        private DataTable GetDataIntoTableValue(List<I_1099_B> dataItems)
        {
            var table = new DataTable();
            var columnNames = this.GetTableParameterColumnNames("Forms2026", "1099-B_tbl");
            var columnNamesHash = new HashSet<string>();

            foreach (var columnName in columnNames)
            {
                // Columns are added by name only, so each one gets DataColumn's default type of
                // string. Values assigned later are stored in that column type, amounts and dates
                // as invariant and ISO text, and the server converts them to the type's column
                // types when the parameter is sent.
                table.Columns.Add(columnName);
                columnNamesHash.Add(columnName);
            }

            foreach (var dataObject in dataItems)
            {
                var dataRow = table.NewRow();
                // Written unconditionally, so the table type must have a column named Id;
                // otherwise the DataRow indexer throws ArgumentException.
                dataRow["Id"] = dataObject.Id;
                // A null flag is stored as DBNull, so the server receives NULL rather than false;
                // the same null check guards every bool? and most decimal? properties below.
                if (columnNamesHash.Contains("VOID_"))
                {
                    if (dataObject.VOID_ != null)
                    {
                        dataRow["VOID_"] = dataObject.VOID_;
                    }
                    else
                    {
                        dataRow["VOID_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("CORRECTED_"))
                {
                    if (dataObject.CORRECTED_ != null)
                    {
                        dataRow["CORRECTED_"] = dataObject.CORRECTED_;
                    }
                    else
                    {
                        dataRow["CORRECTED_"] = System.DBNull.Value;
                    }
                }

                // Strings are assigned as they are, with no null check or trimming; an empty
                // string stays an empty string rather than becoming NULL.
                if (columnNamesHash.Contains("PAYERS_city_"))
                {
                    dataRow["PAYERS_city_"] = dataObject.PAYERS_city_;
                }

                // Exactly one of the two TIN columns carries the value, and the other gets an
                // empty string, never NULL. With _encrypt set, the plain column is blanked and the
                // ciphertext goes to PAYERS_TIN__enc; without it, the reverse. Writing
                // PAYERS_TIN__enc needs that column in the table type as well, even though only
                // PAYERS_TIN_ is checked here.
                if (columnNamesHash.Contains("PAYERS_TIN_"))
	            {
		            if (_encrypt != null)
		            {
			            dataRow["PAYERS_TIN_"] = string.Empty;
			            // _encrypt receives the property as it stands, including a null or empty
			            // TIN.
			            dataRow["PAYERS_TIN__enc"] = _encrypt(dataObject.PAYERS_TIN_);
			        }
			        else
			        {
			            dataRow["PAYERS_TIN_"] = dataObject.PAYERS_TIN_;
			            dataRow["PAYERS_TIN__enc"] = string.Empty;
			        }
                }

                // Mirrors the payer block and reads the same delegate, so in any one write both
                // TINs are either encrypted or plain together.
                if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
	            {
		            if (_encrypt != null)
		            {
			            dataRow["RECIPIENTS_TIN_"] = string.Empty;
			            dataRow["RECIPIENTS_TIN__enc"] = _encrypt(dataObject.RECIPIENTS_TIN_);
			        }
			        else
			        {
			            dataRow["RECIPIENTS_TIN_"] = dataObject.RECIPIENTS_TIN_;
			            dataRow["RECIPIENTS_TIN__enc"] = string.Empty;
			        }
                }

                if (columnNamesHash.Contains("RECIPIENTS_name1_"))
                {
                    dataRow["RECIPIENTS_name1_"] = dataObject.RECIPIENTS_name1_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_name2_"))
                {
                    dataRow["RECIPIENTS_name2_"] = dataObject.RECIPIENTS_name2_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_address1_"))
                {
                    dataRow["RECIPIENTS_address1_"] = dataObject.RECIPIENTS_address1_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_address2_"))
                {
                    dataRow["RECIPIENTS_address2_"] = dataObject.RECIPIENTS_address2_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_city_"))
                {
                    dataRow["RECIPIENTS_city_"] = dataObject.RECIPIENTS_city_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_state_"))
                {
                    dataRow["RECIPIENTS_state_"] = dataObject.RECIPIENTS_state_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_country_"))
                {
                    dataRow["RECIPIENTS_country_"] = dataObject.RECIPIENTS_country_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_ZIP_"))
                {
                    dataRow["RECIPIENTS_ZIP_"] = dataObject.RECIPIENTS_ZIP_;
                }

                if (columnNamesHash.Contains("FATCA_filiing_requirement_"))
                {
                    if (dataObject.FATCA_filiing_requirement_ != null)
                    {
                        dataRow["FATCA_filiing_requirement_"] = dataObject.FATCA_filiing_requirement_;
                    }
                    else
                    {
                        dataRow["FATCA_filiing_requirement_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("_2nd_TIN_not_"))
                {
                    if (dataObject._2nd_TIN_not_ != null)
                    {
                        dataRow["_2nd_TIN_not_"] = dataObject._2nd_TIN_not_;
                    }
                    else
                    {
                        dataRow["_2nd_TIN_not_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("State_identification_a_"))
                {
                    dataRow["State_identification_a_"] = dataObject.State_identification_a_;
                }

                if (columnNamesHash.Contains("State_tax_withheld_a_"))
                {
                    if (dataObject.State_tax_withheld_a_ != null)
                    {
                        // Amounts are turned into invariant-culture text, so the decimal separator
                        // is always a dot: 1234.5m becomes "1234.5" even where the current culture
                        // would write "1234,5", which the server could misread.
                        dataRow["State_tax_withheld_a_"] = dataObject.State_tax_withheld_a_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["State_tax_withheld_a_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("State_identification_b_"))
                {
                    dataRow["State_identification_b_"] = dataObject.State_identification_b_;
                }

                if (columnNamesHash.Contains("State_tax_withheld_b_"))
                {
                    if (dataObject.State_tax_withheld_b_ != null)
                    {
                        dataRow["State_tax_withheld_b_"] = dataObject.State_tax_withheld_b_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["State_tax_withheld_b_"] = System.DBNull.Value;
                    }
                }

                // Account and CUSIP values are plain strings on the object and are sent as they
                // are, so leading zeros and letters survive unchanged.
                if (columnNamesHash.Contains("Account_number_"))
                {
                    dataRow["Account_number_"] = dataObject.Account_number_;
                }

                if (columnNamesHash.Contains("CUSIP_number_"))
                {
                    dataRow["CUSIP_number_"] = dataObject.CUSIP_number_;
                }

                if (columnNamesHash.Contains("Cost_other_basis_"))
                {
                    // The ?. form yields null for a missing amount rather than the explicit DBNull
                    // used by the checked amounts above; a present amount still becomes invariant
                    // text.
                    dataRow["Cost_other_basis_"] = dataObject.Cost_other_basis_?.ToString(CultureInfo.InvariantCulture);
                }

                if (columnNamesHash.Contains("Profit_loss_closed_contracts_"))
                {
                    if (dataObject.Profit_loss_closed_contracts_ != null)
                    {
                        dataRow["Profit_loss_closed_contracts_"] = dataObject.Profit_loss_closed_contracts_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["Profit_loss_closed_contracts_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("loss_open_contracts_17_"))
                {
                    if (dataObject.loss_open_contracts_17_ != null)
                    {
                        dataRow["loss_open_contracts_17_"] = dataObject.loss_open_contracts_17_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["loss_open_contracts_17_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("loss_open_contracts_18_"))
                {
                    if (dataObject.loss_open_contracts_18_ != null)
                    {
                        dataRow["loss_open_contracts_18_"] = dataObject.loss_open_contracts_18_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["loss_open_contracts_18_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Aggregate_profit_loss_contracts_"))
                {
                    dataRow["Aggregate_profit_loss_contracts_"] = dataObject.Aggregate_profit_loss_contracts_?.ToString(CultureInfo.InvariantCulture);
                }

                if (columnNamesHash.Contains("Bartering_"))
                {
                    dataRow["Bartering_"] = dataObject.Bartering_?.ToString(CultureInfo.InvariantCulture);
                }

                if (columnNamesHash.Contains("noncovered_security_"))
                {
                    if (dataObject.noncovered_security_ != null)
                    {
                        dataRow["noncovered_security_"] = dataObject.noncovered_security_;
                    }
                    else
                    {
                        dataRow["noncovered_security_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("loss_not_allowed_1d_"))
                {
                    if (dataObject.loss_not_allowed_1d_ != null)
                    {
                        dataRow["loss_not_allowed_1d_"] = dataObject.loss_not_allowed_1d_;
                    }
                    else
                    {
                        dataRow["loss_not_allowed_1d_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Proceeds_"))
                {
                    dataRow["Proceeds_"] = dataObject.Proceeds_?.ToString(CultureInfo.InvariantCulture);
                }

                if (columnNamesHash.Contains("Date_sold_"))
                {
                    if (dataObject.Date_sold_ != null)
                    {
                        // Formatting with yyyy-MM-dd drops the time of day, so an object holding
                        // an afternoon timestamp is stored as that calendar day alone, and reading
                        // it back gives midnight.
                        dataRow["Date_sold_"] = dataObject.Date_sold_.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["Date_sold_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("State_name2_"))
                {
                    dataRow["State_name2_"] = dataObject.State_name2_;
                }

                if (columnNamesHash.Contains("State_name1_"))
                {
                    dataRow["State_name1_"] = dataObject.State_name1_;
                }

                if (columnNamesHash.Contains("Date_acquired_"))
                {
                    if (dataObject.Date_acquired_ != null)
                    {
                        dataRow["Date_acquired_"] = dataObject.Date_acquired_.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["Date_acquired_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Description_property_"))
                {
                    dataRow["Description_property_"] = dataObject.Description_property_;
                }

                if (columnNamesHash.Contains("Accrued_market_discount_"))
                {
                    if (dataObject.Accrued_market_discount_ != null)
                    {
                        dataRow["Accrued_market_discount_"] = dataObject.Accrued_market_discount_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["Accrued_market_discount_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Wash_loss_disallowed_"))
                {
                    dataRow["Wash_loss_disallowed_"] = dataObject.Wash_loss_disallowed_?.ToString(CultureInfo.InvariantCulture);
                }

                if (columnNamesHash.Contains("Federal_tax_withheld_"))
                {
                    if (dataObject.Federal_tax_withheld_ != null)
                    {
                        dataRow["Federal_tax_withheld_"] = dataObject.Federal_tax_withheld_.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataRow["Federal_tax_withheld_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("QOF_"))
                {
                    if (dataObject.QOF_ != null)
                    {
                        dataRow["QOF_"] = dataObject.QOF_;
                    }
                    else
                    {
                        dataRow["QOF_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Collectibles_"))
                {
                    if (dataObject.Collectibles_ != null)
                    {
                        dataRow["Collectibles_"] = dataObject.Collectibles_;
                    }
                    else
                    {
                        dataRow["Collectibles_"] = System.DBNull.Value;
                    }
                }

                // Sent as a string, matching the string read in FillObjectFromDataRow.
                if (columnNamesHash.Contains("Applicable_checkbox_"))
                {
                    dataRow["Applicable_checkbox_"] = dataObject.Applicable_checkbox_;
                }

                if (columnNamesHash.Contains("basis_reported_toIRS_"))
                {
                    if (dataObject.basis_reported_toIRS_ != null)
                    {
                        dataRow["basis_reported_toIRS_"] = dataObject.basis_reported_toIRS_;
                    }
                    else
                    {
                        dataRow["basis_reported_toIRS_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("PAYERS_name1_"))
                {
                    dataRow["PAYERS_name1_"] = dataObject.PAYERS_name1_;
                }

                if (columnNamesHash.Contains("PAYERS_state_"))
                {
                    dataRow["PAYERS_state_"] = dataObject.PAYERS_state_;
                }

                if (columnNamesHash.Contains("PAYERS_country_"))
                {
                    dataRow["PAYERS_country_"] = dataObject.PAYERS_country_;
                }

                // The short-term, long-term and ordinary flags are three independent nullable
                // columns; nothing here stops more than one from being true in a single row.
                if (columnNamesHash.Contains("Short_term_gain_or_loss_"))
                {
                    if (dataObject.Short_term_gain_or_loss_ != null)
                    {
                        dataRow["Short_term_gain_or_loss_"] = dataObject.Short_term_gain_or_loss_;
                    }
                    else
                    {
                        dataRow["Short_term_gain_or_loss_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Long_term_gain_or_loss_"))
                {
                    if (dataObject.Long_term_gain_or_loss_ != null)
                    {
                        dataRow["Long_term_gain_or_loss_"] = dataObject.Long_term_gain_or_loss_;
                    }
                    else
                    {
                        dataRow["Long_term_gain_or_loss_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Ordinary_"))
                {
                    if (dataObject.Ordinary_ != null)
                    {
                        dataRow["Ordinary_"] = dataObject.Ordinary_;
                    }
                    else
                    {
                        dataRow["Ordinary_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Gross_proceeds_"))
                {
                    if (dataObject.Gross_proceeds_ != null)
                    {
                        dataRow["Gross_proceeds_"] = dataObject.Gross_proceeds_;
                    }
                    else
                    {
                        dataRow["Gross_proceeds_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("Net_proceeds_"))
                {
                    if (dataObject.Net_proceeds_ != null)
                    {
                        dataRow["Net_proceeds_"] = dataObject.Net_proceeds_;
                    }
                    else
                    {
                        dataRow["Net_proceeds_"] = System.DBNull.Value;
                    }
                }

                if (columnNamesHash.Contains("PAYERS_phone_"))
                {
                    dataRow["PAYERS_phone_"] = dataObject.PAYERS_phone_;
                }

                if (columnNamesHash.Contains("PAYERS_email_"))
                {
                    dataRow["PAYERS_email_"] = dataObject.PAYERS_email_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_phone_"))
                {
                    dataRow["RECIPIENTS_phone_"] = dataObject.RECIPIENTS_phone_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_email_"))
                {
                    dataRow["RECIPIENTS_email_"] = dataObject.RECIPIENTS_email_;
                }

                if (columnNamesHash.Contains("PAYERS_zip_"))
                {
                    dataRow["PAYERS_zip_"] = dataObject.PAYERS_zip_;
                }

                if (columnNamesHash.Contains("PAYERS_firstname_"))
                {
                    dataRow["PAYERS_firstname_"] = dataObject.PAYERS_firstname_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_businessname_"))
                {
                    dataRow["RECIPIENTS_businessname_"] = dataObject.RECIPIENTS_businessname_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_middle_"))
                {
                    dataRow["RECIPIENTS_middle_"] = dataObject.RECIPIENTS_middle_;
                }

                if (columnNamesHash.Contains("RECIPIENTS_suffix_"))
                {
                    dataRow["RECIPIENTS_suffix_"] = dataObject.RECIPIENTS_suffix_;
                }

                if (columnNamesHash.Contains("PAYERS_lastname_"))
                {
                    dataRow["PAYERS_lastname_"] = dataObject.PAYERS_lastname_;
                }

                if (columnNamesHash.Contains("PAYERS_contact_name_"))
                {
                    dataRow["PAYERS_contact_name_"] = dataObject.PAYERS_contact_name_;
                }

                if (columnNamesHash.Contains("PAYERS_address1_"))
                {
                    dataRow["PAYERS_address1_"] = dataObject.PAYERS_address1_;
                }

                if (columnNamesHash.Contains("PAYERS_address2_"))
                {
                    dataRow["PAYERS_address2_"] = dataObject.PAYERS_address2_;
                }

                // Rows are added in list order. The statements match on Id or insert as a set, so
                // that order carries no meaning on the server.
                table.Rows.Add(dataRow);
            }

            return table;
        }

        private string GetInsertSql()
        {
            var columnNames = this.GetTableParameterColumnNames("Forms2026", "1099-B_tbl");
            var columnNamesHash = new HashSet<string>();
            foreach (var columnName in columnNames)
            {
                columnNamesHash.Add(columnName);
            }
            
            var sql = "INSERT INTO [Forms2026].[1099-B] (";
            var selectSql = ") SELECT ";
            // Id opens both lists unconditionally, so each string always ends in a trailing comma
            // and space before trimming, and the Substring below never runs on a string that is
            // too short.
            sql += "[Id], ";
	        selectSql += "[Id], ";

            if (columnNamesHash.Contains("VOID_"))
            {
                sql += "[VOID_], ";
                selectSql += "[VOID_], ";
            }

            if (columnNamesHash.Contains("CORRECTED_"))
            {
                sql += "[CORRECTED_], ";
                selectSql += "[CORRECTED_], ";
            }

            if (columnNamesHash.Contains("PAYERS_city_"))
            {
                sql += "[PAYERS_city_], ";
                selectSql += "[PAYERS_city_], ";
            }

            // A TIN column brings its _enc companion into both lists, so the table type and the
            // target table both need the pair.
            if (columnNamesHash.Contains("PAYERS_TIN_"))
            {
                sql += "[PAYERS_TIN_], ";
                selectSql += "[PAYERS_TIN_], ";
                sql += "[PAYERS_TIN__enc], ";
                selectSql += "[PAYERS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
            {
                sql += "[RECIPIENTS_TIN_], ";
                selectSql += "[RECIPIENTS_TIN_], ";
                sql += "[RECIPIENTS_TIN__enc], ";
                selectSql += "[RECIPIENTS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name1_"))
            {
                sql += "[RECIPIENTS_name1_], ";
                selectSql += "[RECIPIENTS_name1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name2_"))
            {
                sql += "[RECIPIENTS_name2_], ";
                selectSql += "[RECIPIENTS_name2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address1_"))
            {
                sql += "[RECIPIENTS_address1_], ";
                selectSql += "[RECIPIENTS_address1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address2_"))
            {
                sql += "[RECIPIENTS_address2_], ";
                selectSql += "[RECIPIENTS_address2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_city_"))
            {
                sql += "[RECIPIENTS_city_], ";
                selectSql += "[RECIPIENTS_city_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_state_"))
            {
                sql += "[RECIPIENTS_state_], ";
                selectSql += "[RECIPIENTS_state_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_country_"))
            {
                sql += "[RECIPIENTS_country_], ";
                selectSql += "[RECIPIENTS_country_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_ZIP_"))
            {
                sql += "[RECIPIENTS_ZIP_], ";
                selectSql += "[RECIPIENTS_ZIP_], ";
            }

            if (columnNamesHash.Contains("FATCA_filiing_requirement_"))
            {
                sql += "[FATCA_filiing_requirement_], ";
                selectSql += "[FATCA_filiing_requirement_], ";
            }

            if (columnNamesHash.Contains("_2nd_TIN_not_"))
            {
                sql += "[_2nd_TIN_not_], ";
                selectSql += "[_2nd_TIN_not_], ";
            }

            if (columnNamesHash.Contains("State_identification_a_"))
            {
                sql += "[State_identification_a_], ";
                selectSql += "[State_identification_a_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_a_"))
            {
                sql += "[State_tax_withheld_a_], ";
                selectSql += "[State_tax_withheld_a_], ";
            }

            if (columnNamesHash.Contains("State_identification_b_"))
            {
                sql += "[State_identification_b_], ";
                selectSql += "[State_identification_b_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_b_"))
            {
                sql += "[State_tax_withheld_b_], ";
                selectSql += "[State_tax_withheld_b_], ";
            }

            if (columnNamesHash.Contains("Account_number_"))
            {
                sql += "[Account_number_], ";
                selectSql += "[Account_number_], ";
            }

            if (columnNamesHash.Contains("CUSIP_number_"))
            {
                sql += "[CUSIP_number_], ";
                selectSql += "[CUSIP_number_], ";
            }

            if (columnNamesHash.Contains("Cost_other_basis_"))
            {
                sql += "[Cost_other_basis_], ";
                selectSql += "[Cost_other_basis_], ";
            }

            if (columnNamesHash.Contains("Profit_loss_closed_contracts_"))
            {
                sql += "[Profit_loss_closed_contracts_], ";
                selectSql += "[Profit_loss_closed_contracts_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_17_"))
            {
                sql += "[loss_open_contracts_17_], ";
                selectSql += "[loss_open_contracts_17_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_18_"))
            {
                sql += "[loss_open_contracts_18_], ";
                selectSql += "[loss_open_contracts_18_], ";
            }

            if (columnNamesHash.Contains("Aggregate_profit_loss_contracts_"))
            {
                sql += "[Aggregate_profit_loss_contracts_], ";
                selectSql += "[Aggregate_profit_loss_contracts_], ";
            }

            if (columnNamesHash.Contains("Bartering_"))
            {
                sql += "[Bartering_], ";
                selectSql += "[Bartering_], ";
            }

            if (columnNamesHash.Contains("noncovered_security_"))
            {
                sql += "[noncovered_security_], ";
                selectSql += "[noncovered_security_], ";
            }

            if (columnNamesHash.Contains("loss_not_allowed_1d_"))
            {
                sql += "[loss_not_allowed_1d_], ";
                selectSql += "[loss_not_allowed_1d_], ";
            }

            // Amount and date values reach @rows as text. A value the table type cannot convert
            // fails the whole statement, not just one row, and the batch is reported as failed.
            if (columnNamesHash.Contains("Proceeds_"))
            {
                sql += "[Proceeds_], ";
                selectSql += "[Proceeds_], ";
            }

            if (columnNamesHash.Contains("Date_sold_"))
            {
                sql += "[Date_sold_], ";
                selectSql += "[Date_sold_], ";
            }

            if (columnNamesHash.Contains("State_name2_"))
            {
                sql += "[State_name2_], ";
                selectSql += "[State_name2_], ";
            }

            if (columnNamesHash.Contains("State_name1_"))
            {
                sql += "[State_name1_], ";
                selectSql += "[State_name1_], ";
            }

            if (columnNamesHash.Contains("Date_acquired_"))
            {
                sql += "[Date_acquired_], ";
                selectSql += "[Date_acquired_], ";
            }

            if (columnNamesHash.Contains("Description_property_"))
            {
                sql += "[Description_property_], ";
                selectSql += "[Description_property_], ";
            }

            if (columnNamesHash.Contains("Accrued_market_discount_"))
            {
                sql += "[Accrued_market_discount_], ";
                selectSql += "[Accrued_market_discount_], ";
            }

            if (columnNamesHash.Contains("Wash_loss_disallowed_"))
            {
                sql += "[Wash_loss_disallowed_], ";
                selectSql += "[Wash_loss_disallowed_], ";
            }

            if (columnNamesHash.Contains("Federal_tax_withheld_"))
            {
                sql += "[Federal_tax_withheld_], ";
                selectSql += "[Federal_tax_withheld_], ";
            }

            if (columnNamesHash.Contains("QOF_"))
            {
                sql += "[QOF_], ";
                selectSql += "[QOF_], ";
            }

            if (columnNamesHash.Contains("Collectibles_"))
            {
                sql += "[Collectibles_], ";
                selectSql += "[Collectibles_], ";
            }

            if (columnNamesHash.Contains("Applicable_checkbox_"))
            {
                sql += "[Applicable_checkbox_], ";
                selectSql += "[Applicable_checkbox_], ";
            }

            if (columnNamesHash.Contains("basis_reported_toIRS_"))
            {
                sql += "[basis_reported_toIRS_], ";
                selectSql += "[basis_reported_toIRS_], ";
            }

            if (columnNamesHash.Contains("PAYERS_name1_"))
            {
                sql += "[PAYERS_name1_], ";
                selectSql += "[PAYERS_name1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_state_"))
            {
                sql += "[PAYERS_state_], ";
                selectSql += "[PAYERS_state_], ";
            }

            if (columnNamesHash.Contains("PAYERS_country_"))
            {
                sql += "[PAYERS_country_], ";
                selectSql += "[PAYERS_country_], ";
            }

            if (columnNamesHash.Contains("Short_term_gain_or_loss_"))
            {
                sql += "[Short_term_gain_or_loss_], ";
                selectSql += "[Short_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Long_term_gain_or_loss_"))
            {
                sql += "[Long_term_gain_or_loss_], ";
                selectSql += "[Long_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Ordinary_"))
            {
                sql += "[Ordinary_], ";
                selectSql += "[Ordinary_], ";
            }

            if (columnNamesHash.Contains("Gross_proceeds_"))
            {
                sql += "[Gross_proceeds_], ";
                selectSql += "[Gross_proceeds_], ";
            }

            if (columnNamesHash.Contains("Net_proceeds_"))
            {
                sql += "[Net_proceeds_], ";
                selectSql += "[Net_proceeds_], ";
            }

            if (columnNamesHash.Contains("PAYERS_phone_"))
            {
                sql += "[PAYERS_phone_], ";
                selectSql += "[PAYERS_phone_], ";
            }

            if (columnNamesHash.Contains("PAYERS_email_"))
            {
                sql += "[PAYERS_email_], ";
                selectSql += "[PAYERS_email_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_phone_"))
            {
                sql += "[RECIPIENTS_phone_], ";
                selectSql += "[RECIPIENTS_phone_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_email_"))
            {
                sql += "[RECIPIENTS_email_], ";
                selectSql += "[RECIPIENTS_email_], ";
            }

            if (columnNamesHash.Contains("PAYERS_zip_"))
            {
                sql += "[PAYERS_zip_], ";
                selectSql += "[PAYERS_zip_], ";
            }

            if (columnNamesHash.Contains("PAYERS_firstname_"))
            {
                sql += "[PAYERS_firstname_], ";
                selectSql += "[PAYERS_firstname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_businessname_"))
            {
                sql += "[RECIPIENTS_businessname_], ";
                selectSql += "[RECIPIENTS_businessname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_middle_"))
            {
                sql += "[RECIPIENTS_middle_], ";
                selectSql += "[RECIPIENTS_middle_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_suffix_"))
            {
                sql += "[RECIPIENTS_suffix_], ";
                selectSql += "[RECIPIENTS_suffix_], ";
            }

            if (columnNamesHash.Contains("PAYERS_lastname_"))
            {
                sql += "[PAYERS_lastname_], ";
                selectSql += "[PAYERS_lastname_], ";
            }

            if (columnNamesHash.Contains("PAYERS_contact_name_"))
            {
                sql += "[PAYERS_contact_name_], ";
                selectSql += "[PAYERS_contact_name_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address1_"))
            {
                sql += "[PAYERS_address1_], ";
                selectSql += "[PAYERS_address1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address2_"))
            {
                sql += "[PAYERS_address2_], ";
                selectSql += "[PAYERS_address2_], ";
            }

            // Trimming two characters removes the last comma and space. Example, with only Id and
            // VOID_ in the type: "INSERT INTO [Forms2026].[1099-B] ([Id], [VOID_]) SELECT [Id],
            // [VOID_] FROM @rows".
            sql = sql.Substring(0, sql.Length - 2);
            selectSql = selectSql.Substring(0, selectSql.Length - 2);
            return sql + selectSql + " FROM @rows";
        }

        private string GetUpdateSql()
        {
            var columnNames = this.GetTableParameterColumnNames("Forms2026", "1099-B_tbl");
            var columnNamesHash = new HashSet<string>();
            foreach (var columnName in columnNames)
            {
                columnNamesHash.Add(columnName);
            }
            
            var sql = "UPDATE a SET ";
            var fromSql = " FROM [Forms2026].[1099-B] a INNER JOIN @rows b ";
            var onSql = "ON a.[Id] = b.Id";
            if (columnNamesHash.Contains("VOID_"))
            {
                sql += "a.[VOID_] = b.[VOID_], ";
            }

            if (columnNamesHash.Contains("CORRECTED_"))
            {
                sql += "a.[CORRECTED_] = b.[CORRECTED_], ";
            }

            if (columnNamesHash.Contains("PAYERS_city_"))
            {
                sql += "a.[PAYERS_city_] = b.[PAYERS_city_], ";
            }

            // Both TIN columns are overwritten together. An update written under a different
            // encryption setting than the original insert therefore switches the row to the new
            // form and blanks the column it no longer uses.
            if (columnNamesHash.Contains("PAYERS_TIN_"))
            {
                sql += "a.[PAYERS_TIN_] = b.[PAYERS_TIN_], ";
                sql += "a.[PAYERS_TIN__enc] = b.[PAYERS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
            {
                sql += "a.[RECIPIENTS_TIN_] = b.[RECIPIENTS_TIN_], ";
                sql += "a.[RECIPIENTS_TIN__enc] = b.[RECIPIENTS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name1_"))
            {
                sql += "a.[RECIPIENTS_name1_] = b.[RECIPIENTS_name1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name2_"))
            {
                sql += "a.[RECIPIENTS_name2_] = b.[RECIPIENTS_name2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address1_"))
            {
                sql += "a.[RECIPIENTS_address1_] = b.[RECIPIENTS_address1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address2_"))
            {
                sql += "a.[RECIPIENTS_address2_] = b.[RECIPIENTS_address2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_city_"))
            {
                sql += "a.[RECIPIENTS_city_] = b.[RECIPIENTS_city_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_state_"))
            {
                sql += "a.[RECIPIENTS_state_] = b.[RECIPIENTS_state_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_country_"))
            {
                sql += "a.[RECIPIENTS_country_] = b.[RECIPIENTS_country_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_ZIP_"))
            {
                sql += "a.[RECIPIENTS_ZIP_] = b.[RECIPIENTS_ZIP_], ";
            }

            if (columnNamesHash.Contains("FATCA_filiing_requirement_"))
            {
                sql += "a.[FATCA_filiing_requirement_] = b.[FATCA_filiing_requirement_], ";
            }

            if (columnNamesHash.Contains("_2nd_TIN_not_"))
            {
                sql += "a.[_2nd_TIN_not_] = b.[_2nd_TIN_not_], ";
            }

            if (columnNamesHash.Contains("State_identification_a_"))
            {
                sql += "a.[State_identification_a_] = b.[State_identification_a_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_a_"))
            {
                sql += "a.[State_tax_withheld_a_] = b.[State_tax_withheld_a_], ";
            }

            if (columnNamesHash.Contains("State_identification_b_"))
            {
                sql += "a.[State_identification_b_] = b.[State_identification_b_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_b_"))
            {
                sql += "a.[State_tax_withheld_b_] = b.[State_tax_withheld_b_], ";
            }

            if (columnNamesHash.Contains("Account_number_"))
            {
                sql += "a.[Account_number_] = b.[Account_number_], ";
            }

            if (columnNamesHash.Contains("CUSIP_number_"))
            {
                sql += "a.[CUSIP_number_] = b.[CUSIP_number_], ";
            }

            if (columnNamesHash.Contains("Cost_other_basis_"))
            {
                sql += "a.[Cost_other_basis_] = b.[Cost_other_basis_], ";
            }

            if (columnNamesHash.Contains("Profit_loss_closed_contracts_"))
            {
                sql += "a.[Profit_loss_closed_contracts_] = b.[Profit_loss_closed_contracts_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_17_"))
            {
                sql += "a.[loss_open_contracts_17_] = b.[loss_open_contracts_17_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_18_"))
            {
                sql += "a.[loss_open_contracts_18_] = b.[loss_open_contracts_18_], ";
            }

            if (columnNamesHash.Contains("Aggregate_profit_loss_contracts_"))
            {
                sql += "a.[Aggregate_profit_loss_contracts_] = b.[Aggregate_profit_loss_contracts_], ";
            }

            if (columnNamesHash.Contains("Bartering_"))
            {
                sql += "a.[Bartering_] = b.[Bartering_], ";
            }

            if (columnNamesHash.Contains("noncovered_security_"))
            {
                sql += "a.[noncovered_security_] = b.[noncovered_security_], ";
            }

            if (columnNamesHash.Contains("loss_not_allowed_1d_"))
            {
                sql += "a.[loss_not_allowed_1d_] = b.[loss_not_allowed_1d_], ";
            }

            if (columnNamesHash.Contains("Proceeds_"))
            {
                sql += "a.[Proceeds_] = b.[Proceeds_], ";
            }

            if (columnNamesHash.Contains("Date_sold_"))
            {
                sql += "a.[Date_sold_] = b.[Date_sold_], ";
            }

            if (columnNamesHash.Contains("State_name2_"))
            {
                sql += "a.[State_name2_] = b.[State_name2_], ";
            }

            if (columnNamesHash.Contains("State_name1_"))
            {
                sql += "a.[State_name1_] = b.[State_name1_], ";
            }

            if (columnNamesHash.Contains("Date_acquired_"))
            {
                sql += "a.[Date_acquired_] = b.[Date_acquired_], ";
            }

            if (columnNamesHash.Contains("Description_property_"))
            {
                sql += "a.[Description_property_] = b.[Description_property_], ";
            }

            if (columnNamesHash.Contains("Accrued_market_discount_"))
            {
                sql += "a.[Accrued_market_discount_] = b.[Accrued_market_discount_], ";
            }

            if (columnNamesHash.Contains("Wash_loss_disallowed_"))
            {
                sql += "a.[Wash_loss_disallowed_] = b.[Wash_loss_disallowed_], ";
            }

            if (columnNamesHash.Contains("Federal_tax_withheld_"))
            {
                sql += "a.[Federal_tax_withheld_] = b.[Federal_tax_withheld_], ";
            }

            if (columnNamesHash.Contains("QOF_"))
            {
                sql += "a.[QOF_] = b.[QOF_], ";
            }

            if (columnNamesHash.Contains("Collectibles_"))
            {
                sql += "a.[Collectibles_] = b.[Collectibles_], ";
            }

            if (columnNamesHash.Contains("Applicable_checkbox_"))
            {
                sql += "a.[Applicable_checkbox_] = b.[Applicable_checkbox_], ";
            }

            if (columnNamesHash.Contains("basis_reported_toIRS_"))
            {
                sql += "a.[basis_reported_toIRS_] = b.[basis_reported_toIRS_], ";
            }

            if (columnNamesHash.Contains("PAYERS_name1_"))
            {
                sql += "a.[PAYERS_name1_] = b.[PAYERS_name1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_state_"))
            {
                sql += "a.[PAYERS_state_] = b.[PAYERS_state_], ";
            }

            if (columnNamesHash.Contains("PAYERS_country_"))
            {
                sql += "a.[PAYERS_country_] = b.[PAYERS_country_], ";
            }

            if (columnNamesHash.Contains("Short_term_gain_or_loss_"))
            {
                sql += "a.[Short_term_gain_or_loss_] = b.[Short_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Long_term_gain_or_loss_"))
            {
                sql += "a.[Long_term_gain_or_loss_] = b.[Long_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Ordinary_"))
            {
                sql += "a.[Ordinary_] = b.[Ordinary_], ";
            }

            if (columnNamesHash.Contains("Gross_proceeds_"))
            {
                sql += "a.[Gross_proceeds_] = b.[Gross_proceeds_], ";
            }

            if (columnNamesHash.Contains("Net_proceeds_"))
            {
                sql += "a.[Net_proceeds_] = b.[Net_proceeds_], ";
            }

            if (columnNamesHash.Contains("PAYERS_phone_"))
            {
                sql += "a.[PAYERS_phone_] = b.[PAYERS_phone_], ";
            }

            if (columnNamesHash.Contains("PAYERS_email_"))
            {
                sql += "a.[PAYERS_email_] = b.[PAYERS_email_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_phone_"))
            {
                sql += "a.[RECIPIENTS_phone_] = b.[RECIPIENTS_phone_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_email_"))
            {
                sql += "a.[RECIPIENTS_email_] = b.[RECIPIENTS_email_], ";
            }

            if (columnNamesHash.Contains("PAYERS_zip_"))
            {
                sql += "a.[PAYERS_zip_] = b.[PAYERS_zip_], ";
            }

            if (columnNamesHash.Contains("PAYERS_firstname_"))
            {
                sql += "a.[PAYERS_firstname_] = b.[PAYERS_firstname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_businessname_"))
            {
                sql += "a.[RECIPIENTS_businessname_] = b.[RECIPIENTS_businessname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_middle_"))
            {
                sql += "a.[RECIPIENTS_middle_] = b.[RECIPIENTS_middle_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_suffix_"))
            {
                sql += "a.[RECIPIENTS_suffix_] = b.[RECIPIENTS_suffix_], ";
            }

            if (columnNamesHash.Contains("PAYERS_lastname_"))
            {
                sql += "a.[PAYERS_lastname_] = b.[PAYERS_lastname_], ";
            }

            if (columnNamesHash.Contains("PAYERS_contact_name_"))
            {
                sql += "a.[PAYERS_contact_name_] = b.[PAYERS_contact_name_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address1_"))
            {
                sql += "a.[PAYERS_address1_] = b.[PAYERS_address1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address2_"))
            {
                sql += "a.[PAYERS_address2_] = b.[PAYERS_address2_], ";
            }

            // Removes the trailing comma and space from the last assignment before the FROM and ON
            // parts are appended.
            sql = sql.Substring(0, sql.Length - 2);
            return sql + fromSql + onSql;
        }

        private string GetSelectSql()
        {
            var columnNames = this.GetTableParameterColumnNames("Forms2026", "1099-B_tbl");
            var columnNamesHash = new HashSet<string>();
            foreach (var columnName in columnNames)
            {
                columnNamesHash.Add(columnName);
            }
            
            var sql = "SELECT a.[Id], ";
            var fromSql = " FROM [Forms2026].[1099-B] a INNER JOIN @rows b ";
            var onSql = "ON a.[Id] = b.Id";
            if (columnNamesHash.Contains("VOID_"))
            {
                sql += "a.[VOID_], ";
            }

            if (columnNamesHash.Contains("CORRECTED_"))
            {
                sql += "a.[CORRECTED_], ";
            }

            if (columnNamesHash.Contains("PAYERS_city_"))
            {
                sql += "a.[PAYERS_city_], ";
            }

            // The _enc column is selected alongside the plain TIN, so the read side can fall back
            // to it when a decryptor is set.
            if (columnNamesHash.Contains("PAYERS_TIN_"))
            {
                sql += "a.[PAYERS_TIN_], ";
                sql += "a.[PAYERS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
            {
                sql += "a.[RECIPIENTS_TIN_], ";
                sql += "a.[RECIPIENTS_TIN__enc], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name1_"))
            {
                sql += "a.[RECIPIENTS_name1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_name2_"))
            {
                sql += "a.[RECIPIENTS_name2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address1_"))
            {
                sql += "a.[RECIPIENTS_address1_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_address2_"))
            {
                sql += "a.[RECIPIENTS_address2_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_city_"))
            {
                sql += "a.[RECIPIENTS_city_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_state_"))
            {
                sql += "a.[RECIPIENTS_state_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_country_"))
            {
                sql += "a.[RECIPIENTS_country_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_ZIP_"))
            {
                sql += "a.[RECIPIENTS_ZIP_], ";
            }

            if (columnNamesHash.Contains("FATCA_filiing_requirement_"))
            {
                sql += "a.[FATCA_filiing_requirement_], ";
            }

            if (columnNamesHash.Contains("_2nd_TIN_not_"))
            {
                sql += "a.[_2nd_TIN_not_], ";
            }

            if (columnNamesHash.Contains("State_identification_a_"))
            {
                sql += "a.[State_identification_a_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_a_"))
            {
                sql += "a.[State_tax_withheld_a_], ";
            }

            if (columnNamesHash.Contains("State_identification_b_"))
            {
                sql += "a.[State_identification_b_], ";
            }

            if (columnNamesHash.Contains("State_tax_withheld_b_"))
            {
                sql += "a.[State_tax_withheld_b_], ";
            }

            if (columnNamesHash.Contains("Account_number_"))
            {
                sql += "a.[Account_number_], ";
            }

            if (columnNamesHash.Contains("CUSIP_number_"))
            {
                sql += "a.[CUSIP_number_], ";
            }

            if (columnNamesHash.Contains("Cost_other_basis_"))
            {
                sql += "a.[Cost_other_basis_], ";
            }

            if (columnNamesHash.Contains("Profit_loss_closed_contracts_"))
            {
                sql += "a.[Profit_loss_closed_contracts_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_17_"))
            {
                sql += "a.[loss_open_contracts_17_], ";
            }

            if (columnNamesHash.Contains("loss_open_contracts_18_"))
            {
                sql += "a.[loss_open_contracts_18_], ";
            }

            if (columnNamesHash.Contains("Aggregate_profit_loss_contracts_"))
            {
                sql += "a.[Aggregate_profit_loss_contracts_], ";
            }

            if (columnNamesHash.Contains("Bartering_"))
            {
                sql += "a.[Bartering_], ";
            }

            if (columnNamesHash.Contains("noncovered_security_"))
            {
                sql += "a.[noncovered_security_], ";
            }

            if (columnNamesHash.Contains("loss_not_allowed_1d_"))
            {
                sql += "a.[loss_not_allowed_1d_], ";
            }

            if (columnNamesHash.Contains("Proceeds_"))
            {
                sql += "a.[Proceeds_], ";
            }

            if (columnNamesHash.Contains("Date_sold_"))
            {
                sql += "a.[Date_sold_], ";
            }

            if (columnNamesHash.Contains("State_name2_"))
            {
                sql += "a.[State_name2_], ";
            }

            if (columnNamesHash.Contains("State_name1_"))
            {
                sql += "a.[State_name1_], ";
            }

            if (columnNamesHash.Contains("Date_acquired_"))
            {
                sql += "a.[Date_acquired_], ";
            }

            if (columnNamesHash.Contains("Description_property_"))
            {
                sql += "a.[Description_property_], ";
            }

            if (columnNamesHash.Contains("Accrued_market_discount_"))
            {
                sql += "a.[Accrued_market_discount_], ";
            }

            if (columnNamesHash.Contains("Wash_loss_disallowed_"))
            {
                sql += "a.[Wash_loss_disallowed_], ";
            }

            if (columnNamesHash.Contains("Federal_tax_withheld_"))
            {
                sql += "a.[Federal_tax_withheld_], ";
            }

            if (columnNamesHash.Contains("QOF_"))
            {
                sql += "a.[QOF_], ";
            }

            if (columnNamesHash.Contains("Collectibles_"))
            {
                sql += "a.[Collectibles_], ";
            }

            if (columnNamesHash.Contains("Applicable_checkbox_"))
            {
                sql += "a.[Applicable_checkbox_], ";
            }

            if (columnNamesHash.Contains("basis_reported_toIRS_"))
            {
                sql += "a.[basis_reported_toIRS_], ";
            }

            if (columnNamesHash.Contains("PAYERS_name1_"))
            {
                sql += "a.[PAYERS_name1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_state_"))
            {
                sql += "a.[PAYERS_state_], ";
            }

            if (columnNamesHash.Contains("PAYERS_country_"))
            {
                sql += "a.[PAYERS_country_], ";
            }

            if (columnNamesHash.Contains("Short_term_gain_or_loss_"))
            {
                sql += "a.[Short_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Long_term_gain_or_loss_"))
            {
                sql += "a.[Long_term_gain_or_loss_], ";
            }

            if (columnNamesHash.Contains("Ordinary_"))
            {
                sql += "a.[Ordinary_], ";
            }

            if (columnNamesHash.Contains("Gross_proceeds_"))
            {
                sql += "a.[Gross_proceeds_], ";
            }

            if (columnNamesHash.Contains("Net_proceeds_"))
            {
                sql += "a.[Net_proceeds_], ";
            }

            if (columnNamesHash.Contains("PAYERS_phone_"))
            {
                sql += "a.[PAYERS_phone_], ";
            }

            if (columnNamesHash.Contains("PAYERS_email_"))
            {
                sql += "a.[PAYERS_email_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_phone_"))
            {
                sql += "a.[RECIPIENTS_phone_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_email_"))
            {
                sql += "a.[RECIPIENTS_email_], ";
            }

            if (columnNamesHash.Contains("PAYERS_zip_"))
            {
                sql += "a.[PAYERS_zip_], ";
            }

            if (columnNamesHash.Contains("PAYERS_firstname_"))
            {
                sql += "a.[PAYERS_firstname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_businessname_"))
            {
                sql += "a.[RECIPIENTS_businessname_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_middle_"))
            {
                sql += "a.[RECIPIENTS_middle_], ";
            }

            if (columnNamesHash.Contains("RECIPIENTS_suffix_"))
            {
                sql += "a.[RECIPIENTS_suffix_], ";
            }

            if (columnNamesHash.Contains("PAYERS_lastname_"))
            {
                sql += "a.[PAYERS_lastname_], ";
            }

            if (columnNamesHash.Contains("PAYERS_contact_name_"))
            {
                sql += "a.[PAYERS_contact_name_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address1_"))
            {
                sql += "a.[PAYERS_address1_], ";
            }

            if (columnNamesHash.Contains("PAYERS_address2_"))
            {
                sql += "a.[PAYERS_address2_], ";
            }

            sql = sql.Substring(0, sql.Length - 2);
            // Column order here does not matter to the mapping, because FillObjectFromDataRow
            // reads each value by name.
            return sql + fromSql + onSql;
        }

        private string GetDeleteSql()
        {
            var sql = "DELETE a ";
            var fromSql = "FROM [Forms2026].[1099-B] a INNER JOIN @rows b ";
            var onSql = "ON a.[Id] = b.Id";
            return sql + fromSql + onSql;
        }


        /// <summary>
        /// Static, so one list is shared by every instance of this class in the process, across
        /// connections. It is kept only once it holds at least one column; an empty result is not
        /// reused, so each later call queries again until the type exists.
        /// </summary>
        private static List<string> _tableColumnNames = new List<string>();
        /// <summary>
        /// The arguments only matter while the cache is empty; once it is filled, any schema and
        /// type name get the same cached list. Every caller here passes Forms2026 and 1099-B_tbl.
        /// </summary>
        public List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName)
        {
            if (_tableColumnNames.Count > 0)
            {
                return _tableColumnNames;
            }

            // Runs on the same connection as the data statements, and inside the same transaction
            // when one is set, so it needs SetConnection first whenever the cache is empty.
            if (_connection.State == ConnectionState.Closed) _connection.Open();
            var columnNames = new List<string>();
            // Reads the columns of the user-defined table type from the catalog views. Schema and
            // type name together match one type, and ordering by column_id makes the list, and
            // every DataTable built from it, follow the type's declared column order.
            var sql = @"SELECT c.name AS ColumnName
                FROM sys.table_types tt
                	INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id
                	INNER JOIN sys.schemas s ON tt.schema_id=s.schema_id
                WHERE tt.name=@tableTypeName
                	AND s.name=@schemaName
                	ORDER BY tt.name, c.column_id";

            using (var command = new SqlCommand())
            {
                if (_transaction != null) command.Transaction = _transaction;
                command.Connection = _connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                command.Parameters.AddWithValue("tableTypeName", tableTypeName);
                command.Parameters.AddWithValue("schemaName", schemaName);
                using (var adapter = new SqlDataAdapter(command))
                {
                    var ds = new DataSet();
                    adapter.Fill(ds);
                    var dt = ds.Tables[0];
                    foreach (DataRow row in dt.Rows)
                    {
                        columnNames.Add(row["ColumnName"].ToString());
                    }
                }
                
                // The freshly read list replaces the cache even when it is empty; the Count check
                // at the top decides whether the next call reuses it.
                _tableColumnNames = columnNames;
                return columnNames;
            }
        }
    }

}
