/*
 * Lists the fields of one 2026 Form 1099-B record, to be read and set by the database operations,
 * the printers and, by reflection, the example program. Each amount, date and check box is
 * nullable, so a value that was never given stays distinct from 0 or false. Id is the only member
 * the example relies on to find a stored record again.
 */
using System;

namespace FireFormInterfaces.Forms2026
{
	/// <summary>
	/// A 2026 Form 1099-B record as the database operations and the printers see it.
	/// </summary>
	public interface I_1099_B {
		/// <summary>
		/// The example reloads, updates and deletes records by this value alone, so it has to be
		/// unique among stored records.
		/// </summary>
		long Id { get; set; }
		string PAYERS_TIN_ { get; set; }
		string PAYERS_firstname_ { get; set; }
		string PAYERS_lastname_ { get; set; }
		string PAYERS_name1_ { get; set; }
		string PAYERS_address1_ { get; set; }
		string PAYERS_address2_ { get; set; }
		string PAYERS_city_ { get; set; }
		string PAYERS_state_ { get; set; }
		string PAYERS_zip_ { get; set; }
		string PAYERS_country_ { get; set; }
		string PAYERS_phone_ { get; set; }
		string PAYERS_email_ { get; set; }
		string PAYERS_contact_name_ { get; set; }
		string RECIPIENTS_TIN_ { get; set; }
		string RECIPIENTS_name1_ { get; set; }
		string RECIPIENTS_middle_ { get; set; }
		string RECIPIENTS_name2_ { get; set; }
		string RECIPIENTS_suffix_ { get; set; }
		string RECIPIENTS_businessname_ { get; set; }
		string RECIPIENTS_address1_ { get; set; }
		string RECIPIENTS_address2_ { get; set; }
		string RECIPIENTS_city_ { get; set; }
		string RECIPIENTS_state_ { get; set; }
		string RECIPIENTS_country_ { get; set; }
		string RECIPIENTS_ZIP_ { get; set; }
		string RECIPIENTS_phone_ { get; set; }
		string RECIPIENTS_email_ { get; set; }
		string Applicable_checkbox_ { get; set; }
		string Description_property_ { get; set; }
		/// <summary>
		/// Both dates are nullable; IsBetween returns false for a missing date, and Generate leaves
		/// the field blank instead of printing a date.
		/// </summary>
		DateTime? Date_acquired_ { get; set; }
		DateTime? Date_sold_ { get; set; }
		/// <summary>
		/// For amounts, null means not given. IsLessThan and IsGreaterThan treat a null among the
		/// values compared against as 0, but a null value being tested never passes.
		/// </summary>
		decimal? Proceeds_ { get; set; }
		decimal? Cost_other_basis_ { get; set; }
		decimal? Accrued_market_discount_ { get; set; }
		decimal? Wash_loss_disallowed_ { get; set; }
		/// <summary>
		/// Only true checks the box when printed; false and null both leave it empty, and IsTrue
		/// treats them alike.
		/// </summary>
		bool? Short_term_gain_or_loss_ { get; set; }
		bool? Long_term_gain_or_loss_ { get; set; }
		bool? Ordinary_ { get; set; }
		bool? Collectibles_ { get; set; }
		bool? QOF_ { get; set; }
		decimal? Federal_tax_withheld_ { get; set; }
		bool? noncovered_security_ { get; set; }
		bool? Gross_proceeds_ { get; set; }
		bool? Net_proceeds_ { get; set; }
		bool? loss_not_allowed_1d_ { get; set; }
		decimal? Profit_loss_closed_contracts_ { get; set; }
		decimal? loss_open_contracts_17_ { get; set; }
		decimal? loss_open_contracts_18_ { get; set; }
		decimal? Aggregate_profit_loss_contracts_ { get; set; }
		bool? basis_reported_toIRS_ { get; set; }
		decimal? Bartering_ { get; set; }
		string State_name1_ { get; set; }
		string State_identification_a_ { get; set; }
		decimal? State_tax_withheld_a_ { get; set; }
		string State_name2_ { get; set; }
		string State_identification_b_ { get; set; }
		decimal? State_tax_withheld_b_ { get; set; }
		string Account_number_ { get; set; }
		string CUSIP_number_ { get; set; }
		bool? FATCA_filiing_requirement_ { get; set; }
		bool? _2nd_TIN_not_ { get; set; }
		bool? CORRECTED_ { get; set; }
		bool? VOID_ { get; set; }
	}
}
