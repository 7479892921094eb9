// STAND-IN for SQL Server, which can't be had here: a small working replacement server that the
// real System.Data.SqlClient talks to over TCP. It listens on 127.0.0.1, applies a schema script
// at its start, keeps its rows in memory, and runs the statements that the 1099-B library sends.
//
//     dotnet run --project stubs/SqlServer -- PORT SCHEMA.sql
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
	public static class Program {
		public static void Main(string[] args) {
			if (args.Length != 2) {
				Console.Error.WriteLine("usage: SqlServer PORT SCHEMA.sql");
				Environment.Exit(2);
			}
			var database = new Database();
			database.RunScript(File.ReadAllText(args[1]));
			int port = new TdsServer(database).Start(int.Parse(args[0]));
			Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (schema {args[1]})");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
