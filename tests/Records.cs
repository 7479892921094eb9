/*
 * Builds _1099_B records for the tests. Complete fills the payer, recipient, sale, account, CUSIP
 * and state boxes, and Contracts clears the sale boxes of a Complete record and fills the contract
 * boxes instead.
 */
using FireFormData.Forms2026;
using System;

namespace FireForm.Tests
{
	/// <summary>
	/// Test data: a record that passes every rule, for the tests to change one thing in.
	/// </summary>
	static class Records {
		/// <summary>
		/// The payer TIN has the hyphenated 12-3456789 form and the recipient TIN the 123-45-6789
		/// form, which select the business-name and personal-name rules in validation.
		/// Account_number_ follows the id, so Complete(7) gets ACCT-7.
		/// </summary>
		public static _1099_B Complete(long id = 1) {
			return new _1099_B {
				Id = id,
				PAYERS_TIN_ = "12-3456789",
				PAYERS_name1_ = "Acme Brokerage LLC",
				PAYERS_address1_ = "1 Main Street",
				PAYERS_city_ = "New York",
				PAYERS_state_ = "NY",
				PAYERS_zip_ = "10001",
				PAYERS_phone_ = "212-321-4567",
				RECIPIENTS_TIN_ = "123-45-6789",
				RECIPIENTS_name1_ = "John",
				RECIPIENTS_middle_ = "Q",
				RECIPIENTS_name2_ = "Public",
				RECIPIENTS_address1_ = "22 Oak Avenue",
				RECIPIENTS_city_ = "Albany",
				RECIPIENTS_state_ = "NY",
				RECIPIENTS_ZIP_ = "12207",
				Description_property_ = "100 sh XYZ Corp",
				Date_acquired_ = new DateTime(2025, 3, 1),
				Date_sold_ = new DateTime(2026, 1, 15),
				Proceeds_ = 1234.50m,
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

		/// <summary>
		/// A record of contracts only (boxes 8 to 11), with no sale boxes filled.
		/// </summary>
		public static _1099_B Contracts(decimal? box11) {
			var record = Complete();
			record.Date_acquired_ = null;
			record.Date_sold_ = null;
			record.Proceeds_ = null;
			record.Cost_other_basis_ = null;
			record.Short_term_gain_or_loss_ = null;
			record.Gross_proceeds_ = null;
			// Boxes 8 to 10 are 100, -30 and 0, so box 11 matches only at 70. box11 is stored as
			// given, so a test can pass a matching or a wrong total.
			record.Profit_loss_closed_contracts_ = 100m;
			record.loss_open_contracts_17_ = -30m;
			record.loss_open_contracts_18_ = 0m;
			record.Aggregate_profit_loss_contracts_ = box11;
			return record;
		}
	}
}
