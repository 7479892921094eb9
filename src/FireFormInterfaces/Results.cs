using System;

namespace FireFormInterfaces
{
	/// <summary>
	/// One rule's outcome for one field.
	/// </summary>
	public class ValidatorResult {
		public bool IsValid { get; }
		public string Message { get; }
		public string Field { get; }

		public ValidatorResult(bool isValid, string message, string field) {
			IsValid = isValid;
			Message = message;
			Field = field;
		}
	}

	/// <summary>
	/// A record's validation: its Id, whether every rule passed, and the per-field messages.
	/// </summary>
	public class ValidationResult {
		public long Id { get; }
		public bool IsValid { get; }
		public string Text { get; }

		public ValidationResult(long id, bool isValid, string text) {
			Id = id;
			IsValid = isValid;
			Text = text;
		}
	}

	/// <summary>
	/// The outcome of a database operation; on failure it carries the exception and the SQL text.
	/// </summary>
	public class DatabaseOperationResult {
		public bool Success { get; }
		public Exception Exception { get; }
		public string Sql { get; }

		public DatabaseOperationResult(bool success, Exception exception, string sql) {
			Success = success;
			Exception = exception;
			Sql = sql;
		}
	}
}
