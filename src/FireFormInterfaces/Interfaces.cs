/*
 * Declares the contracts that join the caller, the form records, the database classes and the
 * printers. A caller hands IDatabaseOperations its encryption functions and an
 * IDatabaseConnection, then passes lists of records as plain objects. Printing goes through IPrint
 * for a PDF stream or IPhysicalPrint for the printer.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace FireFormInterfaces
{
	public interface IId {
		long Id { get; set; }
	}

	public interface IFormValidation {
		ValidationResult Validate();
	}

	public interface IFireFormPayer {
		string TinNumber { get; set; }
		string Name { get; set; }
		string StreetAddress { get; set; }
		string StreetAddress2 { get; set; }
		string City { get; set; }
		string State { get; set; }
		string PostalCode { get; set; }
		string Country { get; set; }
		string PhoneNumber { get; set; }
		string Email { get; set; }
	}

	public interface IFireFormPayerContact {
		string Contact { get; set; }
	}

	public interface IFireFormPayerNames {
		string FirstName { get; set; }
		string LastName { get; set; }
	}

	public interface IFireFormRecipient {
		string TinNumber { get; set; }
		string FirstName { get; set; }
		string MiddleName { get; set; }
		string LastName { get; set; }
		string Suffix { get; set; }
		string StreetAddress1 { get; set; }
		string StreetAddress2 { get; set; }
		string City { get; set; }
		string State { get; set; }
		string Country { get; set; }
		string PostalCode { get; set; }
		string PhoneNumber { get; set; }
		string Email { get; set; }
	}

	public interface IFireFormRecipientBusinessName {
		string BusinessName { get; set; }
	}

	/// <summary>
	/// The caller's open (or openable) connection, and its transaction when there is one. The
	/// filing program hands this in; the library never creates one.
	/// </summary>
	public interface IDatabaseConnection {
		SqlConnection Connection { get; }
		/// <summary>
		/// This may be null; the example's connection never sets one.
		/// </summary>
		SqlTransaction Transaction { get; }
	}

	public interface IDatabaseOperations {
		/// <summary>
		/// The example passes functions that return null for null and that undo each other, so a
		/// decrypted value equals the one that was encrypted.
		/// </summary>
		void SetEncryptionMethods(System.Func<string, string> encrypt, System.Func<string, string> decrypt);
		void SetConnection(IDatabaseConnection connection);
		/// <summary>
		/// Takes the items to fill in place; the example passes records that carry only an Id and
		/// reads the other fields afterwards.
		/// </summary>
		DatabaseOperationResult Select(List<object> dataItems);
		DatabaseOperationResult Insert(List<object> dataItems);
		DatabaseOperationResult Update(List<object> dataItems);
		DatabaseOperationResult Delete(List<object> dataItems);
		List<object> ExtractOperableItems(List<object> objects);
		List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName);
	}

	public interface IPrint {
		/// <summary>
		/// The caller owns the returned stream and disposes it once copied, as WritePdf does.
		/// </summary>
		Stream PrintToPDF(List<object> forms, PrintParameters parameters);
	}

	public interface IPhysicalPrint {
		void Print(List<object> forms, PrintParameters parameters);
	}
}
