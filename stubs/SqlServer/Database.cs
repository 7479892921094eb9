// STAND-IN for SQL Server (see Program.cs): the in-memory database and the few statements that
// the 1099-B schema script and _1099_B_DatabaseOperations send. Anything else is refused with an
// error that says so.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	/// <summary>
	/// In System.Data.SqlClient, SqlError is a plain record carried inside a thrown SqlException;
	/// here it is itself the exception, so catching SqlException does not catch it.
	/// </summary>
	public class SqlError : Exception {
		public int Number { get; }
		public byte Class { get; }
		public SqlError(int number, byte errorClass, string message) : base(message) { Number = number; Class = errorClass; }
	}

	public class Column {
		public string Name;
		public string Type;
		public int Length;
		public byte Precision;
		public byte Scale;
		public bool Nullable = true;
	}

	public class Table {
		public string Schema;
		public string Name;
		public List<Column> Columns = new List<Column>();
		public int Key = -1;
		public List<object[]> Rows = new List<object[]>();

		public int IndexOf(string column) {
			int index = Columns.FindIndex(q => string.Equals(q.Name, column, StringComparison.OrdinalIgnoreCase));
			if (index < 0) throw new SqlError(207, 16, $"Invalid column name '{column}'.");
			return index;
		}
	}

	/// <summary>A table-valued parameter: its rows, already converted to the table type's columns.</summary>
	public class TableValue {
		public Table Type;
		public List<object[]> Rows = new List<object[]>();
	}

	public class ResultSet {
		public List<Column> Columns = new List<Column>();
		public List<object[]> Rows = new List<object[]>();
	}

	public class Result {
		public ResultSet Set;
		public long RowCount;
	}

	/// <summary>One connection's state: the undo steps of its open transaction, if any.</summary>
	public class Session {
		public List<Action> Undo;
	}

	public class Database {
		readonly object _lock = new object();
		readonly HashSet<string> _schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "dbo", "sys" };
		readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Table> _types = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

		const string Name = @"(?:\[[^\]]+\]|[\w@#$]+)";
		const string TwoPart = Name + @"(?:\s*\.\s*" + Name + ")?";
		const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

		/// <summary>Runs a script whose batches are split by GO lines.</summary>
		public void RunScript(string script) {
			foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)) {
				string sql = Regex.Replace(batch, @"--[^\n]*", "").Trim();
				if (sql.Length > 0) Execute(sql, new Dictionary<string, object>(), new Session());
			}
		}

		public Table FindType(string schema, string name) {
			lock (_lock) {
				if (_types.TryGetValue(Key(schema ?? "dbo", name), out var type)) return type;
			}
			throw new SqlError(2715, 16, $"Column, parameter, or variable: cannot find data type {schema}.{name}.");
		}

		/// <summary>
		/// Sessions share one set of tables and take no locks on rows. A change made inside an open
		/// transaction is seen by every other session at once, where SQL Server under its default
		/// isolation keeps readers waiting until commit or rollback.
		/// </summary>
		public void Begin(Session session) { session.Undo = session.Undo ?? new List<Action>(); }

		public void Commit(Session session) { session.Undo = null; }

		public void Rollback(Session session) {
			lock (_lock) {
				if (session.Undo == null) return;
				for (int i = session.Undo.Count - 1; i >= 0; i--) session.Undo[i]();
				session.Undo = null;
			}
		}

		/// <summary>
		/// Runs one statement. Every change is worked out before any is made, so a statement that
		/// fails changes nothing.
		/// </summary>
		public Result Execute(string sql, Dictionary<string, object> parameters, Session session) {
			sql = sql.Trim().TrimEnd(';').Trim();
			Match m;
			lock (_lock) {
				if ((m = Regex.Match(sql, @"^CREATE\s+SCHEMA\s+(" + Name + @")$", Options)).Success) {
					if (!_schemas.Add(Unquote(m.Groups[1].Value))) throw new SqlError(2714, 16, $"There is already an object named '{Unquote(m.Groups[1].Value)}' in the database.");
					return new Result();
				}
				if ((m = Regex.Match(sql, @"^CREATE\s+(TABLE|TYPE)\s+(" + TwoPart + @")\s+(AS\s+TABLE\s*)?\((.*)\)$", Options)).Success) {
					return Create(m.Groups[1].Value.ToUpperInvariant() == "TYPE", m.Groups[2].Value, m.Groups[4].Value);
				}
				if ((m = Regex.Match(sql, @"^SELECT\s+c\.name\s+AS\s+(\w+)\s+FROM\s+sys\.table_types\s+tt\s+.*\btt\.name\s*=\s*(@\w+).*\bs\.name\s*=\s*(@\w+)", Options)).Success) {
					return TableTypeColumns(m.Groups[1].Value, Parameter(parameters, m.Groups[2].Value) as string, Parameter(parameters, m.Groups[3].Value) as string);
				}
				if ((m = Regex.Match(sql, @"^INSERT\s+INTO\s+(" + TwoPart + @")\s*\((.*?)\)\s*SELECT\s+(.*?)\s+FROM\s+(@\w+)$", Options)).Success) {
					return Insert(FindTable(m.Groups[1].Value), List(m.Groups[2].Value), List(m.Groups[3].Value), Rows(parameters, m.Groups[4].Value), session);
				}
				string join = @"\s+FROM\s+(" + TwoPart + @")\s+(\w+)\s+INNER\s+JOIN\s+(@\w+)\s+(\w+)\s+ON\s+(\w+)\s*\.\s*(" + Name + @")\s*=\s*(\w+)\s*\.\s*(" + Name + @")$";
				if ((m = Regex.Match(sql, @"^(SELECT|DELETE|UPDATE)\s+(.*?)" + join, Options)).Success) {
					return Join(m, parameters, session);
				}
			}
			throw new SqlError(50000, 16, "The SQL Server stand-in does not support this statement: " + sql);
		}

		Result Create(bool isType, string name, string body) {
			var (schema, tableName) = Split(name);
			if (!_schemas.Contains(schema)) throw new SqlError(2760, 16, $"The specified schema name \"{schema}\" either does not exist or you do not have permission to use it.");
			var target = isType ? _types : _tables;
			if (target.ContainsKey(Key(schema, tableName))) throw new SqlError(2714, 16, $"There is already an object named '{tableName}' in the database.");
			var table = new Table { Schema = schema, Name = tableName };
			foreach (var definition in List(body)) {
				Match m;
				if ((m = Regex.Match(definition, @"^(?:CONSTRAINT\s+" + Name + @"\s+)?PRIMARY\s+KEY(?:\s+(?:NON)?CLUSTERED)?\s*\(\s*(" + Name + @")(?:\s+ASC)?\s*\)$", Options)).Success) {
					table.Key = table.IndexOf(Unquote(m.Groups[1].Value));
					table.Columns[table.Key].Nullable = false;
				}
				else if ((m = Regex.Match(definition, @"^(" + Name + @")\s+(\w+)\s*(?:\(\s*(\d+|max)\s*(?:,\s*(\d+)\s*)?\))?((?:\s+NOT)?\s+NULL)?(\s+PRIMARY\s+KEY(?:\s+(?:NON)?CLUSTERED)?)?$", Options)).Success) {
					string type = m.Groups[2].Value.ToLowerInvariant();
					var column = new Column { Name = Unquote(m.Groups[1].Value), Type = type, Nullable = !m.Groups[5].Value.ToUpperInvariant().Contains("NOT") && !m.Groups[6].Success };
					if (type == "nvarchar") column.Length = m.Groups[3].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(m.Groups[3].Success ? m.Groups[3].Value : "1");
					else if (type == "decimal" || type == "numeric") {
						column.Type = "decimal";
						column.Precision = byte.Parse(m.Groups[3].Success ? m.Groups[3].Value : "18");
						column.Scale = byte.Parse(m.Groups[4].Success ? m.Groups[4].Value : "0");
					}
					else if (type != "bigint" && type != "bit" && type != "date") throw new SqlError(50000, 16, $"The SQL Server stand-in does not support the type {type}.");
					table.Columns.Add(column);
					if (m.Groups[6].Success) table.Key = table.Columns.Count - 1;
				}
				else throw new SqlError(50000, 16, "The SQL Server stand-in does not support this column definition: " + definition);
			}
			target[Key(schema, tableName)] = table;
			return new Result();
		}

		Result TableTypeColumns(string alias, string typeName, string schema) {
			var set = new ResultSet();
			set.Columns.Add(new Column { Name = alias, Type = "nvarchar", Length = 128, Nullable = false });
			if (typeName != null && schema != null && _types.TryGetValue(Key(schema, typeName), out var type)) {
				set.Rows.AddRange(type.Columns.Select(q => new object[] { q.Name }));
			}
			return new Result { Set = set, RowCount = set.Rows.Count };
		}

		Result Insert(Table table, List<string> columns, List<string> sources, TableValue rows, Session session) {
			if (columns.Count != sources.Count) throw new SqlError(121, 15, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
			var targets = columns.Select(q => table.IndexOf(Unquote(q))).ToList();
			var origins = sources.Select(q => rows.Type.IndexOf(Unquote(Regex.Replace(q, @"^\w+\s*\.\s*", "")))).ToList();
			var added = new List<object[]>();
			var keys = new HashSet<object>(table.Key < 0 ? new object[0] : table.Rows.Select(q => q[table.Key]));
			foreach (var source in rows.Rows) {
				var row = new object[table.Columns.Count];
				for (int i = 0; i < targets.Count; i++) row[targets[i]] = Convert(source[origins[i]], table.Columns[targets[i]], table);
				for (int i = 0; i < row.Length; i++) {
					if (row[i] == null && !table.Columns[i].Nullable) throw new SqlError(515, 16, $"Cannot insert the value NULL into column '{table.Columns[i].Name}', table 'master.{table.Schema}.{table.Name}'; column does not allow nulls. INSERT fails.");
				}
				// Keys are compared by object equality, which is case-sensitive for text. Under
				// SQL Server's default case-insensitive collation, 'a' and 'A' would count as the
				// same key.
				if (table.Key >= 0 && !keys.Add(row[table.Key])) throw new SqlError(2627, 14, $"Violation of PRIMARY KEY constraint 'PK_{table.Name}'. Cannot insert duplicate key in object '{table.Schema}.{table.Name}'. The duplicate key value is ({Text(row[table.Key])}).");
				added.Add(row);
			}
			table.Rows.AddRange(added);
			session.Undo?.Add(() => table.Rows.RemoveAll(q => added.Contains(q)));
			return new Result { RowCount = added.Count };
		}

		/// <summary>
		/// SELECT, UPDATE and DELETE of a table joined to a table-valued parameter on one column
		/// of each.
		/// </summary>
		Result Join(Match m, Dictionary<string, object> parameters, Session session) {
			string verb = m.Groups[1].Value.ToUpperInvariant();
			var table = FindTable(m.Groups[3].Value);
			string tableAlias = m.Groups[4].Value;
			var rows = Rows(parameters, m.Groups[5].Value);
			string rowsAlias = m.Groups[6].Value;
			bool leftIsTable = m.Groups[7].Value.Equals(tableAlias, StringComparison.OrdinalIgnoreCase);
			int tableColumn = table.IndexOf(Unquote(m.Groups[leftIsTable ? 8 : 10].Value));
			int rowsColumn = rows.Type.IndexOf(Unquote(m.Groups[leftIsTable ? 10 : 8].Value));
			if (!m.Groups[leftIsTable ? 9 : 7].Value.Equals(rowsAlias, StringComparison.OrdinalIgnoreCase)) throw new SqlError(4104, 16, "The multi-part identifier in the ON clause could not be bound.");
			var pairs = new List<(object[] row, object[] value)>();
			foreach (var row in table.Rows) {
				foreach (var value in rows.Rows) {
					var key = Convert(value[rowsColumn], table.Columns[tableColumn], table);
					// Rows match only when the converted values are exactly equal, so nvarchar
					// keys differing only in case do not join. SQL Server's default collation
					// would join them.
					if (key != null && key.Equals(row[tableColumn])) pairs.Add((row, value));
				}
			}

			if (verb == "SELECT") {
				var set = new ResultSet();
				var picks = List(m.Groups[2].Value).Select(q => Reference(q, table, tableAlias, rows.Type, rowsAlias)).ToList();
				set.Columns.AddRange(picks.Select(q => q.column));
				foreach (var (row, value) in pairs) set.Rows.Add(picks.Select(q => q.fromTable ? row[q.index] : value[q.index]).ToArray());
				return new Result { Set = set, RowCount = set.Rows.Count };
			}

			if (verb == "DELETE") {
				if (!Unquote(m.Groups[2].Value.Trim()).Equals(tableAlias, StringComparison.OrdinalIgnoreCase)) throw new SqlError(50000, 16, "The SQL Server stand-in deletes only from the joined table's alias.");
				var deleted = pairs.Select(q => q.row).Distinct().ToList();
				var before = table.Rows.ToList();
				table.Rows.RemoveAll(q => deleted.Contains(q));
				// Rolling back puts back the whole table as it stood before this statement, which
				// also removes rows that other sessions changed in the meantime. SQL Server undoes
				// only this transaction's own rows.
				session.Undo?.Add(() => { table.Rows.Clear(); table.Rows.AddRange(before); });
				return new Result { RowCount = deleted.Count };
			}

			var setMatch = Regex.Match(m.Groups[2].Value, @"^(\w+)\s+SET\s+(.*)$", Options);
			if (!setMatch.Success || !setMatch.Groups[1].Value.Equals(tableAlias, StringComparison.OrdinalIgnoreCase)) throw new SqlError(50000, 16, "The SQL Server stand-in updates only the joined table's alias.");
			var assignments = List(setMatch.Groups[2].Value).Select(q => q.Split('=')).Select(q => (target: Reference(q[0], table, tableAlias, rows.Type, rowsAlias), source: Reference(q[1], table, tableAlias, rows.Type, rowsAlias))).ToList();
			var updated = new Dictionary<object[], object[]>();
			foreach (var (row, value) in pairs) {
				var copy = (object[])row.Clone();
				foreach (var (target, source) in assignments) {
					if (!target.fromTable) throw new SqlError(50000, 16, "The SQL Server stand-in updates only the joined table's columns.");
					var newValue = Convert(source.fromTable ? row[source.index] : value[source.index], table.Columns[target.index], table);
					if (newValue == null && !table.Columns[target.index].Nullable) throw new SqlError(515, 16, $"Cannot insert the value NULL into column '{table.Columns[target.index].Name}', table 'master.{table.Schema}.{table.Name}'; column does not allow nulls. UPDATE fails.");
					copy[target.index] = newValue;
				}
				updated[row] = copy;
			}
			var old = table.Rows.ToList();
			for (int i = 0; i < table.Rows.Count; i++) {
				if (updated.TryGetValue(table.Rows[i], out var copy)) table.Rows[i] = copy;
			}
			session.Undo?.Add(() => { table.Rows.Clear(); table.Rows.AddRange(old); });
			return new Result { RowCount = updated.Count };
		}

		(bool fromTable, int index, Column column) Reference(string text, Table table, string tableAlias, Table rowsType, string rowsAlias) {
			var m = Regex.Match(text.Trim(), @"^(?:(\w+)\s*\.\s*)?(" + Name + @")$", Options);
			if (!m.Success) throw new SqlError(50000, 16, "The SQL Server stand-in does not support this expression: " + text.Trim());
			bool fromTable = !m.Groups[1].Success || m.Groups[1].Value.Equals(tableAlias, StringComparison.OrdinalIgnoreCase);
			if (!fromTable && !m.Groups[1].Value.Equals(rowsAlias, StringComparison.OrdinalIgnoreCase)) throw new SqlError(4104, 16, $"The multi-part identifier \"{text.Trim()}\" could not be bound.");
			var source = fromTable ? table : rowsType;
			int index = source.IndexOf(Unquote(m.Groups[2].Value));
			return (fromTable, index, source.Columns[index]);
		}

		/// <summary>
		/// Converts a value to a column's type as SQL Server converts text: 'True' to 1,
		/// '01/15/2026 00:00:00' to a date, '12.50' to a decimal.
		/// </summary>
		public static object Convert(object value, Column column, Table table) {
			if (value == null || value is DBNull) return null;
			string text = value is string s ? s : System.Convert.ToString(value, CultureInfo.InvariantCulture);
			switch (column.Type) {
				case "nvarchar":
					if (column.Length >= 0 && text.Length > column.Length) throw new SqlError(2628, 16, $"String or binary data would be truncated in table 'master.{table.Schema}.{table.Name}', column '{column.Name}'. Truncated value: '{text.Substring(0, column.Length)}'.");
					return text;
				case "bigint":
					if (long.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number)) return number;
					throw new SqlError(8114, 16, "Error converting data type nvarchar to bigint.");
				case "bit":
					if (bool.TryParse(text.Trim(), out var flag)) return flag;
					if (long.TryParse(text.Trim(), out var bit)) return bit != 0;
					throw new SqlError(245, 16, $"Conversion failed when converting the nvarchar value '{text}' to data type bit.");
				case "date":
					if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date.Date;
					throw new SqlError(241, 16, "Conversion failed when converting date and/or time from character string.");
				default:
					if (!decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var amount)) throw new SqlError(8114, 16, "Error converting data type nvarchar to numeric.");
					amount = Math.Round(amount, column.Scale, MidpointRounding.AwayFromZero);
					if (Math.Abs(Math.Truncate(amount)).ToString(CultureInfo.InvariantCulture).TrimStart('0').Length > column.Precision - column.Scale) throw new SqlError(8115, 16, "Arithmetic overflow error converting nvarchar to data type numeric.");
					return amount;
			}
		}

		Table FindTable(string name) {
			var (schema, tableName) = Split(name);
			if (_tables.TryGetValue(Key(schema, tableName), out var table)) return table;
			throw new SqlError(208, 16, $"Invalid object name '{schema}.{tableName}'.");
		}

		static TableValue Rows(Dictionary<string, object> parameters, string name) {
			if (Parameter(parameters, name) is TableValue rows) return rows;
			throw new SqlError(1087, 16, $"Must declare the table variable \"{name}\".");
		}

		static object Parameter(Dictionary<string, object> parameters, string name) {
			if (parameters.TryGetValue(name, out var value)) return value;
			throw new SqlError(137, 15, $"Must declare the scalar variable \"{name}\".");
		}

		/// <summary>Splits a list at the commas that are not inside parentheses.</summary>
		static List<string> List(string text) {
			var items = new List<string>();
			int depth = 0, start = 0;
			for (int i = 0; i < text.Length; i++) {
				if (text[i] == '(') depth++;
				else if (text[i] == ')') depth--;
				else if (text[i] == ',' && depth == 0) {
					items.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			items.Add(text.Substring(start).Trim());
			return items.Where(q => q.Length > 0).ToList();
		}

		static (string schema, string name) Split(string name) {
			var parts = Regex.Matches(name, Name).Select(q => Unquote(q.Value)).ToList();
			return parts.Count == 1 ? ("dbo", parts[0]) : (parts[0], parts[1]);
		}

		static string Unquote(string name) { return name.Trim().TrimStart('[').TrimEnd(']'); }

		static string Key(string schema, string name) { return schema + "." + name; }

		static string Text(object value) { return value is bool b ? (b ? "1" : "0") : System.Convert.ToString(value, CultureInfo.InvariantCulture); }
	}
}
