// STAND-IN for SQL Server (see Program.cs): as much of the TDS protocol (7.4) as the real
// System.Data.SqlClient needs here. Pre-login without encryption, login with any user and
// password, SQL batches, RPC sp_executesql with nvarchar and table-valued parameters, and
// transaction begin / commit / rollback. Answers are typed result sets, row counts and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
	/// <summary>
	/// Accepts loopback TCP connections and serves each on its own task with a TdsConnection, which
	/// reads TDS messages, runs their statements against one shared Database under a per-connection
	/// Session, and answers with token streams built by TokenWriter; when a connection ends, its
	/// open transaction is rolled back.
	/// </summary>
	public class TdsServer {
		readonly Database _database;
		TcpListener _listener;

		public TdsServer(Database database) { _database = database; }

		/// <summary>Listens on 127.0.0.1 (port 0 picks a free one) and returns the port.</summary>
		public int Start(int port) {
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Task.Run(async () => {
				while (true) {
					var client = await _listener.AcceptTcpClientAsync();
					_ = Task.Run(() => new TdsConnection(client, _database).Run());
				}
			});
			return ((IPEndPoint)_listener.LocalEndpoint).Port;
		}
	}

	class TdsConnection {
		const byte Prelogin = 0x12, Login = 0x10, Batch = 0x01, Rpc = 0x03, TransactionManager = 0x0E, Attention = 0x06, Reply = 0x04;
		const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

		readonly TcpClient _client;
		readonly NetworkStream _stream;
		readonly Database _database;
		readonly Session _session = new Session();
		int _packetSize = 4096;
		long _transactionId;

		public TdsConnection(TcpClient client, Database database) {
			_client = client;
			_stream = client.GetStream();
			_database = database;
		}

		public void Run() {
			try {
				while (true) {
					var (type, status, payload) = ReadMessage();
					if (payload == null) break;
					// A pooled connection asks for a reset with its next request: an open
					// transaction ends, as it does on SQL Server.
					if ((status & 0x08) != 0) _database.Rollback(_session);
					var reader = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
					var writer = new TokenWriter();
					switch (type) {
						case Prelogin: SendPrelogin(); continue;
						case Login: OnLogin(reader, writer); break;
						case Batch: OnBatch(reader, writer); break;
						case Rpc: OnRpc(reader, writer); break;
						case TransactionManager: OnTransaction(reader, writer); break;
						// Attention gets only a done token with the attention bit, and no running
						// work is stopped, unlike SQL Server, which cancels the current request.
						case Attention: writer.Done(DoneAttention, 0); break;
						default: return;
					}
					Send(Reply, writer.ToArray());
				}
			}
			catch (IOException) {
			}
			catch (ObjectDisposedException) {
			}
			catch (Exception e) {
				Console.Error.WriteLine("SQL Server stand-in: connection dropped: " + e);
			}
			finally {
				_database.Rollback(_session);
				_client.Close();
			}
		}

		(byte type, byte status, byte[] payload) ReadMessage() {
			var message = new MemoryStream();
			byte type = 0, status = 0, first = 0;
			bool isFirst = true;
			while (true) {
				var header = ReadExactly(8);
				if (header == null) return (0, 0, null);
				type = header[0];
				if (isFirst) first = header[1];
				isFirst = false;
				status = header[1];
				int length = (header[2] << 8) | header[3];
				var body = ReadExactly(length - 8);
				if (body == null) return (0, 0, null);
				message.Write(body, 0, body.Length);
				if ((status & 0x01) != 0) return (type, first, message.ToArray());
			}
		}

		byte[] ReadExactly(int count) {
			var buffer = new byte[count];
			int read = 0;
			while (read < count) {
				int n = _stream.Read(buffer, read, count - read);
				if (n == 0) return null;
				read += n;
			}
			return buffer;
		}

		void Send(byte type, byte[] data) {
			int chunk = _packetSize - 8;
			byte packetId = 1;
			for (int offset = 0; offset < data.Length || offset == 0; offset += chunk) {
				int length = Math.Min(chunk, data.Length - offset);
				bool last = offset + length >= data.Length;
				// Every packet carries the same fixed session id, where SQL Server sends each
				// connection's own.
				var header = new byte[] { type, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0x33, packetId++, 0 };
				_stream.Write(header, 0, 8);
				_stream.Write(data, offset, length);
				if (last) break;
			}
			_stream.Flush();
		}

		void SendPrelogin() {
			// Options: version, encryption (not supported), instance (valid), MARS (off).
			var data = new List<byte>();
			byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
			int offset = values.Length * 5 + 1;
			for (int i = 0; i < values.Length; i++) {
				data.AddRange(new byte[] { (byte)(i == 3 ? 4 : i), (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
				offset += values[i].Length;
			}
			data.Add(0xFF);
			foreach (var value in values) data.AddRange(value);
			Send(Reply, data.ToArray());
		}

		void OnLogin(BinaryReader reader, TokenWriter writer) {
			reader.ReadUInt32();
			reader.ReadUInt32();
			int requested = reader.ReadInt32();
			if (requested >= 512 && requested <= 32767) _packetSize = requested;
			// The current database is always reported as master, whatever the login names; SQL
			// Server switches to the requested database.
			writer.EnvChange(1, "master", "master");
			writer.EnvChange(7, TokenWriter.Collation, new byte[0]);
			var ack = new TokenWriter();
			ack.Byte(1);
			ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			ack.BVarChar("Microsoft SQL Server");
			ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
			writer.Token(0xAD, ack.ToArray());
			writer.EnvChange(4, _packetSize.ToString(), "4096");
			writer.Done(0, 0);
		}

		static void SkipAllHeaders(BinaryReader reader) {
			int length = reader.ReadInt32();
			reader.ReadBytes(length - 4);
		}

		void OnBatch(BinaryReader reader, TokenWriter writer) {
			SkipAllHeaders(reader);
			var text = Encoding.Unicode.GetString(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
			Run(text, new Dictionary<string, object>(), writer, 0xFD);
			writer.Done(0, 0);
		}

		void OnRpc(BinaryReader reader, TokenWriter writer) {
			SkipAllHeaders(reader);
			ushort nameLength = reader.ReadUInt16();
			// A procedure sent by id counts as sp_executesql only for id 10; any other id, which
			// SQL Server would run, ends in the error below.
			string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "procedure id") : new string(reader.ReadChars(nameLength));
			reader.ReadUInt16();
			var arguments = new List<(string name, object value)>();
			try {
				while (reader.BaseStream.Position < reader.BaseStream.Length) {
					string name = new string(reader.ReadChars(reader.ReadByte()));
					reader.ReadByte();
					arguments.Add((name, ReadValue(reader, ReadType(reader))));
				}
				if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || arguments.Count < 1 || !(arguments[0].value is string)) {
					throw new SqlError(50000, 16, "The SQL Server stand-in runs no procedure but sp_executesql: " + procedure);
				}
			}
			catch (SqlError error) {
				writer.Error(error);
				writer.Done(DoneError, 0, 0xFE);
				return;
			}
			// The second argument, sp_executesql's parameter declaration, is skipped unread, so
			// values keep the types of their RPC type info; SQL Server binds them by that
			// declaration.
			var parameters = arguments.Skip(2).ToDictionary(q => q.name, q => q.value, StringComparer.OrdinalIgnoreCase);
			bool failed = !Run((string)arguments[0].value, parameters, writer, 0xFF);
			writer.Token(0x79, BitConverter.GetBytes(failed ? 1 : 0), false);
			writer.Done(failed ? DoneError : (ushort)0, 0, 0xFE);
		}

		/// <summary>Runs one statement and writes its result set or count, or its error.</summary>
		bool Run(string sql, Dictionary<string, object> parameters, TokenWriter writer, byte doneToken) {
			try {
				var result = _database.Execute(sql, parameters, _session);
				if (result.Set != null) writer.ResultSet(result.Set);
				writer.Done((ushort)(DoneCount | DoneMore), result.RowCount, doneToken);
				return true;
			}
			catch (SqlError error) {
				writer.Error(error);
				writer.Done((ushort)(DoneError | DoneMore), 0, doneToken);
				return false;
			}
		}

		void OnTransaction(BinaryReader reader, TokenWriter writer) {
			SkipAllHeaders(reader);
			ushort request = reader.ReadUInt16();
			var descriptor = BitConverter.GetBytes(_transactionId);
			// Only begin, commit and rollback are served, ignoring isolation level and names; SQL
			// Server also handles save and other requests.
			if (request == 5) {
				_database.Begin(_session);
				descriptor = BitConverter.GetBytes(++_transactionId);
				writer.EnvChange(8, descriptor, new byte[0]);
			}
			else if (request == 7) {
				_database.Commit(_session);
				writer.EnvChange(9, new byte[0], descriptor);
			}
			else if (request == 8) {
				_database.Rollback(_session);
				writer.EnvChange(10, new byte[0], descriptor);
			}
			else {
				writer.Error(new SqlError(50000, 16, "The SQL Server stand-in does not support this transaction request."));
				writer.Done(DoneError, 0);
				return;
			}
			writer.Done(0, 0);
		}

		class TypeInfo {
			public byte Type;
			public int Length;
			public byte Scale;
			public Table Columns;
			public List<(TypeInfo type, bool isDefault)> TableColumns;
		}

		TypeInfo ReadType(BinaryReader reader) {
			var info = new TypeInfo { Type = reader.ReadByte() };
			switch (info.Type) {
				case 0x30: case 0x32: info.Length = 1; break;
				case 0x34: info.Length = 2; break;
				case 0x38: info.Length = 4; break;
				case 0x7F: info.Length = 8; break;
				case 0x26: case 0x68: info.Length = reader.ReadByte(); break;
				case 0x6A: case 0x6C: info.Length = reader.ReadByte(); reader.ReadByte(); info.Scale = reader.ReadByte(); break;
				case 0x28: break;
				case 0xE7: case 0xEF: case 0xA7: case 0xAF: info.Length = reader.ReadUInt16(); reader.ReadBytes(5); break;
				case 0x63: case 0x23: info.Length = reader.ReadInt32(); reader.ReadBytes(5); break;
				case 0xF3: ReadTableType(reader, info); break;
				// Parameter types outside this list are refused with an error, though SQL Server
				// accepts them.
				default: throw new SqlError(50000, 16, $"The SQL Server stand-in does not support the parameter type 0x{info.Type:X2}.");
			}
			return info;
		}

		void ReadTableType(BinaryReader reader, TypeInfo info) {
			reader.ReadChars(reader.ReadByte());
			string schema = new string(reader.ReadChars(reader.ReadByte()));
			string name = new string(reader.ReadChars(reader.ReadByte()));
			info.TableColumns = new List<(TypeInfo, bool)>();
			ushort count = reader.ReadUInt16();
			for (int i = 0; count != 0xFFFF && i < count; i++) {
				reader.ReadUInt32();
				ushort flags = reader.ReadUInt16();
				var column = ReadType(reader);
				reader.ReadChars(reader.ReadByte());
				info.TableColumns.Add((column, (flags & 0x200) != 0));
			}
			for (byte token = reader.ReadByte(); token != 0; token = reader.ReadByte()) {
				ushort entries = reader.ReadUInt16();
				reader.ReadBytes(entries * (token == 0x10 ? 3 : 2));
			}
			info.Columns = _database.FindType(schema.Length > 0 ? schema : null, name);
		}

		object ReadValue(BinaryReader reader, TypeInfo info) {
			switch (info.Type) {
				case 0xF3:
					var rows = new TableValue { Type = info.Columns };
					if (info.TableColumns.Count != info.Columns.Columns.Count) throw new SqlError(8160, 16, $"The table-valued parameter has {info.TableColumns.Count} columns; its type {info.Columns.Schema}.{info.Columns.Name} has {info.Columns.Columns.Count}.");
					for (byte token = reader.ReadByte(); token == 0x01; token = reader.ReadByte()) {
						var row = new object[info.TableColumns.Count];
						for (int i = 0; i < row.Length; i++) {
							if (!info.TableColumns[i].isDefault) row[i] = Database.Convert(ReadValue(reader, info.TableColumns[i].type), info.Columns.Columns[i], info.Columns);
						}
						rows.Rows.Add(row);
					}
					return rows;
				case 0xE7: case 0xEF: case 0xA7: case 0xAF:
					var text = info.Length == 0xFFFF ? ReadPlp(reader) : ReadBytes(reader, reader.ReadUInt16(), 0xFFFF);
					return text == null ? null : (info.Type >= 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetString(text);
				case 0x63: case 0x23:
					var longText = ReadBytes(reader, reader.ReadInt32(), -1);
					return longText == null ? null : (info.Type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(longText);
				case 0x28:
					var days = ReadBytes(reader, reader.ReadByte(), 0);
					return days == null ? null : (object)new DateTime(1, 1, 1).AddDays(days[0] | days[1] << 8 | days[2] << 16);
				case 0x6A: case 0x6C:
					var number = ReadBytes(reader, reader.ReadByte(), 0);
					if (number == null) return null;
					var magnitude = (decimal)new BigInteger(number.Skip(1).ToArray(), isUnsigned: true) / (decimal)Math.Pow(10, info.Scale);
					return number[0] == 1 ? magnitude : -magnitude;
				default:
					var bytes = info.Type == 0x26 || info.Type == 0x68 ? ReadBytes(reader, reader.ReadByte(), 0) : reader.ReadBytes(info.Length);
					if (bytes == null) return null;
					long value = 0;
					for (int i = bytes.Length - 1; i >= 0; i--) value = value << 8 | bytes[i];
					if (info.Type == 0x68 || info.Type == 0x32) return value != 0;
					return bytes.Length < 8 ? value << (64 - 8 * bytes.Length) >> (64 - 8 * bytes.Length) : value;
			}
		}

		static byte[] ReadBytes(BinaryReader reader, int length, int nullLength) {
			return length == nullLength ? null : reader.ReadBytes(length);
		}

		static byte[] ReadPlp(BinaryReader reader) {
			if (reader.ReadUInt64() == ulong.MaxValue) return null;
			var data = new MemoryStream();
			for (int length = reader.ReadInt32(); length != 0; length = reader.ReadInt32()) data.Write(reader.ReadBytes(length));
			return data.ToArray();
		}
	}

	/// <summary>Writes TDS tokens, little-endian.</summary>
	class TokenWriter {
		/// <summary>SQL_Latin1_General_CP1_CI_AS, the server's and every text column's collation.</summary>
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		readonly MemoryStream _data = new MemoryStream();

		public byte[] ToArray() { return _data.ToArray(); }
		public void Byte(byte value) { _data.WriteByte(value); }
		public void Bytes(byte[] value) { _data.Write(value, 0, value.Length); }
		public void UShort(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
		public void BVarChar(string value) { Byte((byte)value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }
		public void USVarChar(string value) { UShort(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

		/// <summary>A token with its data, preceded by its length where the token has one.</summary>
		public void Token(byte token, byte[] data, bool withLength = true) {
			Byte(token);
			if (withLength) UShort(data.Length);
			Bytes(data);
		}

		public void EnvChange(byte type, string newValue, string oldValue) {
			var change = new TokenWriter();
			change.Byte(type);
			change.BVarChar(newValue);
			change.BVarChar(oldValue);
			Token(0xE3, change.ToArray());
		}

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue) {
			var change = new TokenWriter();
			change.Byte(type);
			change.Byte((byte)newValue.Length);
			change.Bytes(newValue);
			change.Byte((byte)oldValue.Length);
			change.Bytes(oldValue);
			Token(0xE3, change.ToArray());
		}

		public void Done(ushort status, long count, byte token = 0xFD) {
			Byte(token);
			UShort(status);
			// Every done token carries the same current-command value, where SQL Server names the
			// statement that ran.
			UShort(0xC1);
			Bytes(BitConverter.GetBytes(count));
		}

		public void Error(SqlError error) {
			var data = new TokenWriter();
			data.Bytes(BitConverter.GetBytes(error.Number));
			data.Byte(1);
			data.Byte(error.Class);
			data.USVarChar(error.Message);
			data.BVarChar("SqlServerStandIn");
			data.BVarChar("");
			data.Bytes(BitConverter.GetBytes(1));
			Token(0xAA, data.ToArray());
		}

		public void ResultSet(ResultSet set) {
			Byte(0x81);
			UShort(set.Columns.Count);
			foreach (var column in set.Columns) {
				Bytes(BitConverter.GetBytes(0));
				UShort(column.Nullable ? 1 : 0);
				switch (column.Type) {
					// SqlClient reads a NOT NULL bigint only in its fixed form, as SQL Server sends it.
					case "bigint": if (column.Nullable) { Byte(0x26); Byte(8); } else Byte(0x7F); break;
					case "bit": Byte(0x68); Byte(1); break;
					case "date": Byte(0x28); break;
					case "decimal": Byte(0x6A); Byte(DecimalLength(column.Precision)); Byte(column.Precision); Byte(column.Scale); break;
					// Any other column type goes out as nvarchar, where SQL Server sends the
					// column's declared type.
					default: Byte(0xE7); UShort(column.Length < 0 ? 8000 : column.Length * 2); Bytes(Collation); break;
				}
				BVarChar(column.Name);
			}
			foreach (var row in set.Rows) {
				Byte(0xD1);
				for (int i = 0; i < row.Length; i++) Value(set.Columns[i], row[i]);
			}
		}

		void Value(Column column, object value) {
			if (value == null) {
				if (column.Type == "bigint" || column.Type == "bit" || column.Type == "date" || column.Type == "decimal") Byte(0);
				else UShort(0xFFFF);
				return;
			}
			switch (column.Type) {
				case "bigint": if (column.Nullable) Byte(8); Bytes(BitConverter.GetBytes((long)value)); break;
				case "bit": Byte(1); Byte((byte)((bool)value ? 1 : 0)); break;
				case "date":
					int days = ((DateTime)value - new DateTime(1, 1, 1)).Days;
					Byte(3); Byte((byte)days); Byte((byte)(days >> 8)); Byte((byte)(days >> 16));
					break;
				case "decimal":
					decimal amount = (decimal)value;
					var magnitude = new BigInteger(Math.Abs(amount) * (decimal)Math.Pow(10, column.Scale)).ToByteArray(isUnsigned: true);
					int length = DecimalLength(column.Precision);
					Byte((byte)length);
					Byte((byte)(amount < 0 ? 0 : 1));
					Bytes(magnitude.Concat(new byte[length - 1 - magnitude.Length]).ToArray());
					break;
				default:
					var text = Encoding.Unicode.GetBytes((string)value);
					UShort(text.Length);
					Bytes(text);
					break;
			}
		}

		static byte DecimalLength(byte precision) {
			return (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);
		}
	}
}
