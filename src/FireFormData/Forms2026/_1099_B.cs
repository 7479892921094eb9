/*
 * Holds one 2026 1099-B record, checks it against the form's box rules and flattens it into named
 * field values. Every string property stores and returns its value cut to a fixed length, and some
 * codes are also upper-cased. The payer and recipient parts are also exposed through shared payer
 * and recipient interfaces, which the generic payer and recipient rules read. Validate runs the
 * payer, recipient and form rules, which all append failures to one shared error list, and then
 * groups those failures by field into a brace-wrapped string of "field":"messages" pairs.
 * ToFieldData reads the same properties, so its output has the same length caps and casing.
 */
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using FireFormPDF;
using FireFormValidations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace FireFormData.Forms2026
{
	/// <summary>
	/// The attributes tag this class with form year 2026 and form type "1099-B" and name
	/// _1099_B_DatabaseOperations as its data operation class. They only take effect through code
	/// that reads them by reflection.
	/// </summary>
	[FormYear(2026)]
	[FormType("1099-B")]
	[DataObject][DataOperationClass(typeof(_1099_B_DatabaseOperations))]
	public class _1099_B : I_1099_B, IId, IFormValidation, IFireFormPayer, IFireFormPayerContact, IFireFormPayerNames, IFireFormRecipient, IFireFormRecipientBusinessName {
		/// <summary>
		/// Returns a new list each call, so a caller can change it without touching the static
		/// array. The array is empty, so the list has no entries.
		/// </summary>
		public List<string> StateFilingList() { return new List<string>(StateFiling); }
		private readonly static string[] StateFiling = new string[] { };

		/// <summary>
		/// Failing results from every rule of one Validate call. Validate clears it first, and
		/// ValidateTrue is the only method that adds to it.
		/// </summary>
		private List<ValidatorResult> _formErrors = new List<ValidatorResult>();
		/// <summary>
		/// Names of the payer properties. Validate uses it to decide whether a failing field flips
		/// the isPayerValid flag. It is refilled on every call, and since it is a set the repeats
		/// add nothing.
		/// </summary>
		private HashSet<string> _payerFields = new HashSet<string>();

		/// <summary>
		/// Recipient counterpart of _payerFields, used for the isRecipientValid flag.
		/// </summary>
		private HashSet<string> _recipientFields = new HashSet<string>();

		/// <summary>
		/// Both countries start as "US" and go through the setters. A new record therefore passes
		/// the payer rule that accepts only US, and the recipient ZIP and state checks that only
		/// run for US.
		/// </summary>
		public _1099_B() {
			PAYERS_country_ = "US";
			RECIPIENTS_country_ = "US";
		}

		#region I_1099_B
		/// <summary>
		/// Passed back inside the ValidationResult so the caller can match the result to the stored
		/// record.
		/// </summary>
		public long Id { get; set; }

		private string _PAYERS_TIN_;
		/// <summary>
		/// Pattern used by all string properties: the setter stores the value after Truncate(11),
		/// the getter applies it again, and the ?. keeps null as null. For example "12-34567890123"
		/// is stored as "12-34567890". Eleven characters fit the SSN shape "123-45-6789" and the
		/// EIN shape "12-3456789" that the payer rules test.
		/// </summary>
		public string PAYERS_TIN_ { get => _PAYERS_TIN_?.Truncate(11); set => _PAYERS_TIN_ = value?.Truncate(11); }

		private string _PAYERS_firstname_;
		public string PAYERS_firstname_ { get => _PAYERS_firstname_?.Truncate(20); set => _PAYERS_firstname_ = value?.Truncate(20); }

		private string _PAYERS_lastname_;
		public string PAYERS_lastname_ { get => _PAYERS_lastname_?.Truncate(20); set => _PAYERS_lastname_ = value?.Truncate(20); }

		private string _PAYERS_name1_;
		public string PAYERS_name1_ { get => _PAYERS_name1_?.Truncate(60); set => _PAYERS_name1_ = value?.Truncate(60); }

		private string _PAYERS_address1_;
		public string PAYERS_address1_ { get => _PAYERS_address1_?.Truncate(70); set => _PAYERS_address1_ = value?.Truncate(70); }

		private string _PAYERS_address2_;
		public string PAYERS_address2_ { get => _PAYERS_address2_?.Truncate(35); set => _PAYERS_address2_ = value?.Truncate(35); }

		private string _PAYERS_city_;
		public string PAYERS_city_ { get => _PAYERS_city_?.Truncate(35); set => _PAYERS_city_ = value?.Truncate(35); }

		private string _PAYERS_state_;
		/// <summary>
		/// Cut to two characters and upper-cased on both set and get. "ny" becomes "NY" before the
		/// payer state pattern runs, and that pattern matches upper case only.
		/// </summary>
		public string PAYERS_state_ { get => _PAYERS_state_?.Truncate(2).ToUpper(); set => _PAYERS_state_ = value?.Truncate(2).ToUpper(); }

		private string _PAYERS_zip_;
		public string PAYERS_zip_ { get => _PAYERS_zip_?.Truncate(12); set => _PAYERS_zip_ = value?.Truncate(12); }

		private string _PAYERS_country_;
		/// <summary>
		/// Twenty characters. The constructor sets "US", and PayerValidation accepts no other
		/// value.
		/// </summary>
		public string PAYERS_country_ { get => _PAYERS_country_?.Truncate(20); set => _PAYERS_country_ = value?.Truncate(20); }

		private string _PAYERS_phone_;
		public string PAYERS_phone_ { get => _PAYERS_phone_?.Truncate(25); set => _PAYERS_phone_ = value?.Truncate(25); }

		private string _PAYERS_email_;
		public string PAYERS_email_ { get => _PAYERS_email_?.Truncate(250); set => _PAYERS_email_ = value?.Truncate(250); }

		private string _PAYERS_contact_name_;
		public string PAYERS_contact_name_ { get => _PAYERS_contact_name_?.Truncate(60); set => _PAYERS_contact_name_ = value?.Truncate(60); }

		private string _RECIPIENTS_TIN_;
		/// <summary>
		/// Eleven characters, the length of the hyphenated SSN form. RecipientValidation uses the
		/// SSN and EIN shapes to choose which name fields are required.
		/// </summary>
		public string RECIPIENTS_TIN_ { get => _RECIPIENTS_TIN_?.Truncate(11); set => _RECIPIENTS_TIN_ = value?.Truncate(11); }

		private string _RECIPIENTS_name1_;
		public string RECIPIENTS_name1_ { get => _RECIPIENTS_name1_?.Truncate(40); set => _RECIPIENTS_name1_ = value?.Truncate(40); }

		private string _RECIPIENTS_middle_;
		/// <summary>
		/// One character. RecipientValidation also requires it to be a letter.
		/// </summary>
		public string RECIPIENTS_middle_ { get => _RECIPIENTS_middle_?.Truncate(1); set => _RECIPIENTS_middle_ = value?.Truncate(1); }

		private string _RECIPIENTS_name2_;
		public string RECIPIENTS_name2_ { get => _RECIPIENTS_name2_?.Truncate(40); set => _RECIPIENTS_name2_ = value?.Truncate(40); }

		private string _RECIPIENTS_suffix_;
		public string RECIPIENTS_suffix_ { get => _RECIPIENTS_suffix_?.Truncate(20); set => _RECIPIENTS_suffix_ = value?.Truncate(20); }

		private string _RECIPIENTS_businessname_;
		public string RECIPIENTS_businessname_ { get => _RECIPIENTS_businessname_?.Truncate(40); set => _RECIPIENTS_businessname_ = value?.Truncate(40); }

		private string _RECIPIENTS_address1_;
		public string RECIPIENTS_address1_ { get => _RECIPIENTS_address1_?.Truncate(40); set => _RECIPIENTS_address1_ = value?.Truncate(40); }

		private string _RECIPIENTS_address2_;
		public string RECIPIENTS_address2_ { get => _RECIPIENTS_address2_?.Truncate(70); set => _RECIPIENTS_address2_ = value?.Truncate(70); }

		private string _RECIPIENTS_city_;
		public string RECIPIENTS_city_ { get => _RECIPIENTS_city_?.Truncate(40); set => _RECIPIENTS_city_ = value?.Truncate(40); }

		private string _RECIPIENTS_state_;
		/// <summary>
		/// Unlike the payer state, this is not upper-cased. A lower-case "ny" therefore fails the
		/// US state pattern, and a lower-case province fails the Canadian province check in
		/// FormValidation.
		/// </summary>
		public string RECIPIENTS_state_ { get => _RECIPIENTS_state_?.Truncate(60); set => _RECIPIENTS_state_ = value?.Truncate(60); }

		private string _RECIPIENTS_country_;
		/// <summary>
		/// Not upper-cased either, while the country list in RecipientValidation holds upper-case
		/// codes only, so "us" is reported as an invalid country.
		/// </summary>
		public string RECIPIENTS_country_ { get => _RECIPIENTS_country_?.Truncate(60); set => _RECIPIENTS_country_ = value?.Truncate(60); }

		private string _RECIPIENTS_ZIP_;
		public string RECIPIENTS_ZIP_ { get => _RECIPIENTS_ZIP_?.Truncate(60); set => _RECIPIENTS_ZIP_ = value?.Truncate(60); }

		private string _RECIPIENTS_phone_;
		public string RECIPIENTS_phone_ { get => _RECIPIENTS_phone_?.Truncate(25); set => _RECIPIENTS_phone_ = value?.Truncate(25); }

		private string _RECIPIENTS_email_;
		public string RECIPIENTS_email_ { get => _RECIPIENTS_email_?.Truncate(250); set => _RECIPIENTS_email_ = value?.Truncate(250); }

		private string _Applicable_checkbox_;
		/// <summary>
		/// Upper-cased so that "a" is stored as "A" and passes the rule in FormValidation that
		/// allows only A, B, D, E or X. The six-character cap lets longer text through to that
		/// rule, which then rejects it.
		/// </summary>
		public string Applicable_checkbox_ { get => _Applicable_checkbox_?.Truncate(6).ToUpper(); set => _Applicable_checkbox_ = value?.Truncate(6).ToUpper(); }

		private string _Description_property_;
		/// <summary>
		/// Box 1a in the messages. FormValidation requires it for every record, and it is capped at
		/// 39 characters.
		/// </summary>
		public string Description_property_ { get => _Description_property_?.Truncate(39); set => _Description_property_ = value?.Truncate(39); }
		/// <summary>
		/// The date, amount and flag properties are nullable, so a blank box (null) can be told
		/// apart from zero or false. Several rules treat blank and zero differently, and the
		/// corrected-return variants rely on that.
		/// </summary>
		public DateTime? Date_acquired_ { get; set; }
		public DateTime? Date_sold_ { get; set; }
		public decimal? Proceeds_ { get; set; }
		public decimal? Cost_other_basis_ { get; set; }
		public decimal? Accrued_market_discount_ { get; set; }
		public decimal? Wash_loss_disallowed_ { get; set; }
		/// <summary>
		/// Short-term and long-term (the next property) may not both be true, and when Ordinary is
		/// true exactly one of them must be.
		/// </summary>
		public bool? Short_term_gain_or_loss_ { get; set; }
		public bool? Long_term_gain_or_loss_ { get; set; }
		public bool? Ordinary_ { get; set; }
		public bool? Collectibles_ { get; set; }
		/// <summary>
		/// When true, the rule requiring box 1d above zero is skipped, and a sale date in box 1c
		/// becomes required. It may not be set together with Collectibles.
		/// </summary>
		public bool? QOF_ { get; set; }
		public decimal? Federal_tax_withheld_ { get; set; }
		public bool? noncovered_security_ { get; set; }
		/// <summary>
		/// Gross and Net proceeds may not both be true.
		/// </summary>
		public bool? Gross_proceeds_ { get; set; }
		public bool? Net_proceeds_ { get; set; }
		public bool? loss_not_allowed_1d_ { get; set; }
		/// <summary>
		/// Boxes 8 to 11 in the messages. These four amounts accept a minus sign, while most other
		/// amount boxes do not.
		/// </summary>
		public decimal? Profit_loss_closed_contracts_ { get; set; }
		/// <summary>
		/// Reported as box 9 in the messages, and the next property as box 10.
		/// </summary>
		public decimal? loss_open_contracts_17_ { get; set; }
		public decimal? loss_open_contracts_18_ { get; set; }
		public decimal? Aggregate_profit_loss_contracts_ { get; set; }
		public bool? basis_reported_toIRS_ { get; set; }
		public decimal? Bartering_ { get; set; }


		private string _State_name1_;
		/// <summary>
		/// Two upper-case characters. Unless the record is corrected, it is checked with
		/// IsValidState, and it is required when the matching state tax amount is filled.
		/// </summary>
		public string State_name1_ { get => _State_name1_?.Truncate(2).ToUpper(); set => _State_name1_ = value?.Truncate(2).ToUpper(); }

		private string _State_identification_a_;
		public string State_identification_a_ { get => _State_identification_a_?.Truncate(20); set => _State_identification_a_ = value?.Truncate(20); }
		/// <summary>
		/// When filled, State_name1_ and State_identification_a_ are both required, and the amount
		/// must fit the unsigned, two-decimal, ten-integer-digit patterns.
		/// </summary>
		public decimal? State_tax_withheld_a_ { get; set; }


		private string _State_name2_;
		public string State_name2_ { get => _State_name2_?.Truncate(2).ToUpper(); set => _State_name2_ = value?.Truncate(2).ToUpper(); }

		private string _State_identification_b_;
		public string State_identification_b_ { get => _State_identification_b_?.Truncate(20); set => _State_identification_b_ = value?.Truncate(20); }
		public decimal? State_tax_withheld_b_ { get; set; }

		private string _Account_number_;
		public string Account_number_ { get => _Account_number_?.Truncate(20); set => _Account_number_ = value?.Truncate(20); }

		private string _CUSIP_number_;
		/// <summary>
		/// Holds up to 13 characters, but FormValidation rejects more than 9. Ten to thirteen
		/// characters are therefore kept and reported, not cut silently.
		/// </summary>
		public string CUSIP_number_ { get => _CUSIP_number_?.Truncate(13); set => _CUSIP_number_ = value?.Truncate(13); }
		/// <summary>
		/// When true, Account_number_ is required.
		/// </summary>
		public bool? FATCA_filiing_requirement_ { get; set; }
		public bool? _2nd_TIN_not_ { get; set; }
		/// <summary>
		/// Switches several rules between an original-return form and a corrected-return form in
		/// which zero amounts are accepted. It also turns off the state code checks.
		/// </summary>
		public bool? CORRECTED_ { get; set; }
		public bool? VOID_ { get; set; }
		/// <summary>
		/// Computed on every read from the already truncated first and last names. It has no setter
		/// and is not part of any payer interface, so only ToFieldData uses it.
		/// </summary>
		public string PAYERS_combined_name_ => new PayerFullNameFormatter {
			First = PAYERS_firstname_,
			Last = PAYERS_lastname_
		}.Format();
		/// <summary>
		/// Built from the recipient name parts in the order first, middle, last, suffix. The
		/// business name is not included.
		/// </summary>
		public string RECIPIENTS_combined_name_ => new FullNameFormatter {
			First = RECIPIENTS_name1_,
			Middle = RECIPIENTS_middle_,
			Last = RECIPIENTS_name2_,
			Suffix = RECIPIENTS_suffix_,
		}.Format();
		/// <summary>
		/// Formats one address line from the truncated payer city, state, ZIP and country, so a
		/// change in any of those shows up on the next read.
		/// </summary>
		public string PAYERS_city_state_country_zip_ => new CityStateZipCountryFormatter {
			City = PAYERS_city_,
			State = PAYERS_state_,
			Zip = PAYERS_zip_,
			Country = PAYERS_country_
		}.Format();
		public string RECIPIENTS_city_state_country_zip_ => new CityStateZipCountryFormatter {
			City = RECIPIENTS_city_,
			State = RECIPIENTS_state_,
			Zip = RECIPIENTS_ZIP_,
			Country = RECIPIENTS_country_
		}.Format();
		#endregion

		#region IFireFormPayer
		/// <summary>
		/// Explicit interface members are visible only through IFireFormPayer. Each one reads and
		/// writes the class property, so values set through the interface get the same length caps
		/// and casing.
		/// </summary>
		string IFireFormPayer.TinNumber { get => PAYERS_TIN_; set => PAYERS_TIN_ = value; }
		string IFireFormPayer.Name { get => PAYERS_name1_; set => PAYERS_name1_ = value; }
		string IFireFormPayer.StreetAddress { get => PAYERS_address1_; set => PAYERS_address1_ = value; }
		string IFireFormPayer.StreetAddress2 { get => PAYERS_address2_; set => PAYERS_address2_ = value; }
		string IFireFormPayer.City { get => PAYERS_city_; set => PAYERS_city_ = value; }
		string IFireFormPayer.State { get => PAYERS_state_; set => PAYERS_state_ = value; }
		string IFireFormPayer.PostalCode { get => PAYERS_zip_; set => PAYERS_zip_ = value; }
		string IFireFormPayer.Country { get => PAYERS_country_; set => PAYERS_country_ = value; }
		string IFireFormPayer.PhoneNumber { get => PAYERS_phone_; set => PAYERS_phone_ = value; }
		string IFireFormPayer.Email { get => PAYERS_email_; set => PAYERS_email_ = value; }
		#endregion IFireFormPayer

		#region IFireFormPayerContact
		/// <summary>
		/// Contact name for the payer, capped at 60 characters by the class property.
		/// </summary>
		string IFireFormPayerContact.Contact { get => PAYERS_contact_name_; set => PAYERS_contact_name_ = value; }
		#endregion

		#region IFireFormPayerNames
		/// <summary>
		/// Personal payer names. Because the class implements this interface, PayerValidation takes
		/// its SSN/EIN branch.
		/// </summary>
		string IFireFormPayerNames.FirstName { get => PAYERS_firstname_; set => PAYERS_firstname_ = value; }
		string IFireFormPayerNames.LastName { get => PAYERS_lastname_; set => PAYERS_lastname_ = value; }
		#endregion

		#region IFireFormRecipient
		/// <summary>
		/// Recipient view used by RecipientValidation. FirstName and LastName map to name1 and
		/// name2, and PostalCode maps to RECIPIENTS_ZIP_.
		/// </summary>
		string IFireFormRecipient.TinNumber { get => RECIPIENTS_TIN_; set => RECIPIENTS_TIN_ = value; }
		string IFireFormRecipient.FirstName { get => RECIPIENTS_name1_; set => RECIPIENTS_name1_ = value; }
		string IFireFormRecipient.MiddleName { get => RECIPIENTS_middle_; set => RECIPIENTS_middle_ = value; }
		string IFireFormRecipient.LastName { get => RECIPIENTS_name2_; set => RECIPIENTS_name2_ = value; }
		string IFireFormRecipient.Suffix { get => RECIPIENTS_suffix_; set => RECIPIENTS_suffix_ = value; }
		string IFireFormRecipient.StreetAddress1 { get => RECIPIENTS_address1_; set => RECIPIENTS_address1_ = value; }
		string IFireFormRecipient.StreetAddress2 { get => RECIPIENTS_address2_; set => RECIPIENTS_address2_ = value; }
		string IFireFormRecipient.City { get => RECIPIENTS_city_; set => RECIPIENTS_city_ = value; }
		string IFireFormRecipient.State { get => RECIPIENTS_state_; set => RECIPIENTS_state_ = value; }
		string IFireFormRecipient.Country { get => RECIPIENTS_country_; set => RECIPIENTS_country_ = value; }
		string IFireFormRecipient.PostalCode { get => RECIPIENTS_ZIP_; set => RECIPIENTS_ZIP_ = value; }
		string IFireFormRecipient.PhoneNumber { get => RECIPIENTS_phone_; set => RECIPIENTS_phone_ = value; }
		string IFireFormRecipient.Email { get => RECIPIENTS_email_; set => RECIPIENTS_email_ = value; }
		#endregion

		#region IFireFormRecipientBusinessName
		/// <summary>
		/// Implementing this interface makes RecipientValidation accept a business name as an
		/// alternative to personal names.
		/// </summary>
		string IFireFormRecipientBusinessName.BusinessName { get => RECIPIENTS_businessname_; set => RECIPIENTS_businessname_ = value; }
		#endregion

		/// <summary>
		/// Turns an interface member name into the class property name, so payer errors are keyed
		/// the same way as the form rules and can be found in _payerFields. For example
		/// "PostalCode" gives "PAYERS_zip_". A new payer field must be added here and in Validate's
		/// set together, or its errors will not flip isPayerValid.
		/// </summary>
		string PayerToField(string payerFieldName) {
			switch (payerFieldName) {
				case "TinNumber": return nameof(PAYERS_TIN_);
				case "FirstName": return nameof(PAYERS_firstname_);
				case "LastName": return nameof(PAYERS_lastname_);
				case "Name": return nameof(PAYERS_name1_);
				case "StreetAddress": return nameof(PAYERS_address1_);
				case "StreetAddress2": return nameof(PAYERS_address2_);
				case "City": return nameof(PAYERS_city_);
				case "State": return nameof(PAYERS_state_);
				case "PostalCode": return nameof(PAYERS_zip_);
				case "Country": return nameof(PAYERS_country_);
				case "PhoneNumber": return nameof(PAYERS_phone_);
				case "Email": return nameof(PAYERS_email_);
				case "Contact": return nameof(PAYERS_contact_name_);
				// An unknown name gives "", so the error is still recorded and fails isValid, but
				// it matches neither field set.
				default: return "";
			}
		}

		/// <summary>
		/// Recipient counterpart of PayerToField. For example "LastName" gives "RECIPIENTS_name2_"
		/// and "BusinessName" gives "RECIPIENTS_businessname_".
		/// </summary>
		string RecipientToField(string recipientFieldName) {
			switch (recipientFieldName) {
				case "TinNumber": return nameof(RECIPIENTS_TIN_);
				case "FirstName": return nameof(RECIPIENTS_name1_);
				case "MiddleName": return nameof(RECIPIENTS_middle_);
				case "LastName": return nameof(RECIPIENTS_name2_);
				case "Suffix": return nameof(RECIPIENTS_suffix_);
				case "BusinessName": return nameof(RECIPIENTS_businessname_);
				case "StreetAddress1": return nameof(RECIPIENTS_address1_);
				case "StreetAddress2": return nameof(RECIPIENTS_address2_);
				case "City": return nameof(RECIPIENTS_city_);
				case "State": return nameof(RECIPIENTS_state_);
				case "Country": return nameof(RECIPIENTS_country_);
				case "PostalCode": return nameof(RECIPIENTS_ZIP_);
				case "PhoneNumber": return nameof(RECIPIENTS_phone_);
				case "Email": return nameof(RECIPIENTS_email_);
				default: return "";
			}
		}

		/// <summary>
		/// Runs the payer rules, then the recipient rules, then the form rules. It then builds one
		/// entry per failing field, adds the payer and recipient flags when they are false, and
		/// adds a "form" entry listing every distinct message. The record is valid only when no
		/// rule recorded a failure.
		/// </summary>
		public ValidationResult Validate() {
			// Must come first. Without it, failures from an earlier call on the same object would
			// be reported again.
			_formErrors.Clear();
			_payerFields.Add(nameof(PAYERS_TIN_));
			_payerFields.Add(nameof(PAYERS_firstname_));
			_payerFields.Add(nameof(PAYERS_lastname_));
			_payerFields.Add(nameof(PAYERS_name1_));
			_payerFields.Add(nameof(PAYERS_address1_));
			_payerFields.Add(nameof(PAYERS_address2_));
			_payerFields.Add(nameof(PAYERS_city_));
			_payerFields.Add(nameof(PAYERS_state_));
			_payerFields.Add(nameof(PAYERS_zip_));
			_payerFields.Add(nameof(PAYERS_country_));
			_payerFields.Add(nameof(PAYERS_phone_));
			_payerFields.Add(nameof(PAYERS_email_));
			_payerFields.Add(nameof(PAYERS_contact_name_));

			_recipientFields.Add(nameof(RECIPIENTS_TIN_));
			_recipientFields.Add(nameof(RECIPIENTS_name1_));
			_recipientFields.Add(nameof(RECIPIENTS_middle_));
			_recipientFields.Add(nameof(RECIPIENTS_name2_));
			_recipientFields.Add(nameof(RECIPIENTS_suffix_));
			_recipientFields.Add(nameof(RECIPIENTS_businessname_));
			_recipientFields.Add(nameof(RECIPIENTS_address1_));
			_recipientFields.Add(nameof(RECIPIENTS_address2_));
			_recipientFields.Add(nameof(RECIPIENTS_city_));
			_recipientFields.Add(nameof(RECIPIENTS_state_));
			_recipientFields.Add(nameof(RECIPIENTS_country_));
			_recipientFields.Add(nameof(RECIPIENTS_ZIP_));
			_recipientFields.Add(nameof(RECIPIENTS_phone_));
			_recipientFields.Add(nameof(RECIPIENTS_email_));

			// The pattern match gives a variable typed as the interface, which is the only way to
			// reach the explicitly implemented members. This class declares both interfaces, so
			// both blocks run.
			if (this is IFireFormPayer payer) {
				PayerValidation(payer);
			}

			if (this is IFireFormRecipient recipient) {
				RecipientValidation(recipient);
			}

			// The form rules run last. GroupBy returns groups in the order their field first
			// appears, so payer fields come before recipient and form fields in the output.
			FormValidation();
			bool isValid = true;
			bool isPayerValid = true;
			bool isRecipientValid = true;
			var invalidFields = new List<string>();
			var uniqueErrorValues = new HashSet<string>();
			// Groups the failing results by field name, so a field that fails three rules becomes
			// one group holding three results.
			var invalids = _formErrors.Where(q => q.IsValid == false).GroupBy(q => q.Field, (key, g) => new { field = key, validators = g.ToList() });

			foreach (var invalid in invalids) {
				isValid = false;
				List<string> errors = new List<string>();
				// Distinct relies on ValidatorResult's own equality. The Contains check then drops
				// repeated messages, so a field that fails two rules with the same text lists that
				// text once.
				foreach (ValidatorResult item in invalid.validators.Distinct()) {
					if (!errors.Contains(item.Message)) {
						errors.Add(item.Message);
					}

					// Collects each distinct message once across all fields for the final "form"
					// entry.
					uniqueErrorValues.Add(item.Message);
				}
				// For example, Proceeds_ failing the box 1d size rule and the Collectibles rule
				// gives "You can only enter up to 12 numeric characters in Box 1d.|Box 1d is
				// required when Box 3 'Check if proceeds from: Collectibles' is True."
				string messagesJoined = string.Join("|", errors);

				// A field is checked against both sets. A field in neither set, such as Proceeds_,
				// changes neither flag.
				if (_payerFields.Contains(invalid.field)) {
					isPayerValid = false;
				}

				if (_recipientFields.Contains(invalid.field)) {
					isRecipientValid = false;
				}

				// Each entry has the form "PAYERS_TIN_":"This field is required.", with the field
				// name and the joined messages each in double quotes.
				invalidFields.Add($"\"{invalid.field}\":\"{messagesJoined}\"");
			}

			// The flags are written only when false, so a consumer should treat a missing key as
			// valid.
			if (!isPayerValid) {
				invalidFields.Add("\"isPayerValid\":\"false\"");
			}

			if (!isRecipientValid) {
				invalidFields.Add("\"isRecipientValid\":\"false\"");
			}

			// Empty when no rule failed, so the "form" entry is then left out.
			string form = string.Join("|", uniqueErrorValues);

			if (form.Length > 0)
				invalidFields.Add($"\"form\":\"{form}\"");

			// With no failures the result is "{  }", a brace, two spaces and a brace, while
			// isValid stays true.
			var invalidFieldsSerialized = "{ " + string.Join(", ", invalidFields) + " }";

			return new ValidationResult(Id, isValid, invalidFieldsSerialized);
		}

		/// <summary>
		/// Each ValidateTrue call states the failing condition. When it is true, the message is
		/// recorded once for each listed field. Rules never stop early, so one bad value can
		/// collect several messages, and a rule naming several fields marks all of them.
		/// </summary>
		void FormValidation() {
			// The first block checks the amount format. Signed boxes (1d and 8 to 11) allow an
			// optional minus sign, digits and up to two decimals, so -3.25 passes and 1.234 fails.
			// Unsigned boxes (1e, 1f, 1g, 4, 13) reject any minus sign.
			ValidateTrue(!Proceeds_.IsEmpty() && !Proceeds_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Proceeds_));
			ValidateTrue(!Cost_other_basis_.IsEmpty() && !Cost_other_basis_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Cost_other_basis_));
			ValidateTrue(!Accrued_market_discount_.IsEmpty() && !Accrued_market_discount_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Accrued_market_discount_));
			ValidateTrue(!Wash_loss_disallowed_.IsEmpty() && !Wash_loss_disallowed_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Wash_loss_disallowed_));
			ValidateTrue(!Federal_tax_withheld_.IsEmpty() && !Federal_tax_withheld_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Federal_tax_withheld_));
			ValidateTrue(!Profit_loss_closed_contracts_.IsEmpty() && !Profit_loss_closed_contracts_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Profit_loss_closed_contracts_));
			ValidateTrue(!loss_open_contracts_17_.IsEmpty() && !loss_open_contracts_17_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(loss_open_contracts_17_));
			ValidateTrue(!loss_open_contracts_18_.IsEmpty() && !loss_open_contracts_18_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(loss_open_contracts_18_));
			ValidateTrue(!Aggregate_profit_loss_contracts_.IsEmpty() && !Aggregate_profit_loss_contracts_.IsMatch(@"^-?\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Aggregate_profit_loss_contracts_));
			ValidateTrue(!Bartering_.IsEmpty() && !Bartering_.IsMatch(@"^\d+(\.?\d{1,2})?$"), "Please enter a valid amount.", nameof(Bartering_));
			// For the state tax amounts the decimal point is required before decimals, while the
			// \.? in the earlier patterns lets it be left out. A plain digit run passes either
			// way.
			ValidateTrue(!State_tax_withheld_a_.IsEmpty() && !State_tax_withheld_a_.IsMatch(@"^\d+(\.\d{1,2})?$"), "Please enter a valid amount.", nameof(State_tax_withheld_a_));
			ValidateTrue(!State_tax_withheld_b_.IsEmpty() && !State_tax_withheld_b_.IsMatch(@"^\d+(\.\d{1,2})?$"), "Please enter a valid amount.", nameof(State_tax_withheld_b_));
			// The second block limits size to at most 10 integer digits plus up to 2 decimals, the
			// twelve characters in the message. For example, 1234567890.12 passes and 12345678901
			// fails. Box 1d keeps its optional minus sign here.
			ValidateTrue(!Proceeds_.IsEmpty() && !Proceeds_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 1d.", nameof(Proceeds_));
			ValidateTrue(!Cost_other_basis_.IsEmpty() && !Cost_other_basis_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 1e.", nameof(Cost_other_basis_));
			ValidateTrue(!Accrued_market_discount_.IsEmpty() && !Accrued_market_discount_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 1f.", nameof(Accrued_market_discount_));
			ValidateTrue(!Wash_loss_disallowed_.IsEmpty() && !Wash_loss_disallowed_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 1g.", nameof(Wash_loss_disallowed_));
			ValidateTrue(!Federal_tax_withheld_.IsEmpty() && !Federal_tax_withheld_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 4.", nameof(Federal_tax_withheld_));
			ValidateTrue(!Profit_loss_closed_contracts_.IsEmpty() && !Profit_loss_closed_contracts_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 8.", nameof(Profit_loss_closed_contracts_));
			ValidateTrue(!loss_open_contracts_17_.IsEmpty() && !loss_open_contracts_17_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 9.", nameof(loss_open_contracts_17_));
			ValidateTrue(!loss_open_contracts_18_.IsEmpty() && !loss_open_contracts_18_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 10.", nameof(loss_open_contracts_18_));
			ValidateTrue(!Aggregate_profit_loss_contracts_.IsEmpty() && !Aggregate_profit_loss_contracts_.IsMatch(@"^-?([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 11.", nameof(Aggregate_profit_loss_contracts_));
			ValidateTrue(!Bartering_.IsEmpty() && !Bartering_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 13.", nameof(Bartering_));
			ValidateTrue(!State_tax_withheld_a_.IsEmpty() && !State_tax_withheld_a_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 16.", nameof(State_tax_withheld_a_));
			// Both state tax amounts report under "Box 16", so the field name is what tells them
			// apart in the output.
			ValidateTrue(!State_tax_withheld_b_.IsEmpty() && !State_tax_withheld_b_.IsMatch(@"^([0-9]{1,10}[.][0-9]{1,2}|[0-9]{1,10}|^$)$"), "You can only enter up to 12 numeric characters in Box 16.", nameof(State_tax_withheld_b_));
			// Dates outside 1 January 1800 to 31 December 2026 fail, with the range given to
			// IsBetween as month/day/year strings. A blank date is not checked.
			ValidateTrue(!Date_acquired_.IsEmpty() && !Date_acquired_.IsBetween(@"01/01/1800", @"12/31/2026"), "Date in Box 1b must be between 1/1/1800 and 12/31/2026.", nameof(Date_acquired_));
			ValidateTrue(!Date_sold_.IsEmpty() && !Date_sold_.IsBetween(@"01/01/1800", @"12/31/2026"), "Date in Box 1c must be between 1/1/1800 and 12/31/2026.", nameof(Date_sold_));
			// Fails when boxes 1d, 1e, 1g and 13 are each blank or zero and box 11 is blank, and
			// the message goes to all five fields. A zero in box 11 alone avoids it, because box
			// 11 is only tested for blank. For example, box 11 = 0 with everything else blank
			// passes this rule.
			ValidateTrue((Proceeds_.IsEmpty() || Proceeds_.IsZero()) && (Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsZero()) && (Wash_loss_disallowed_.IsEmpty() || Wash_loss_disallowed_.IsZero()) && Aggregate_profit_loss_contracts_.IsEmpty() && (Bartering_.IsEmpty() || Bartering_.IsZero()), "Boxes: 1d, 1e, 1g, 11, or 13 cannot all be blank. At least one box, other than box 11, requires a value greater than zero.\u00A0 Box 11 can be zero.", nameof(Proceeds_), nameof(Cost_other_basis_), nameof(Wash_loss_disallowed_), nameof(Aggregate_profit_loss_contracts_), nameof(Bartering_));
			// Applies only when box 11 holds zero. It fails unless boxes 8 and 9 both have values
			// and box 10 is not blank. For example, 11 = 0, 8 = 5, 9 = -5 with box 10 blank fails,
			// and adding 10 = 0 makes it pass.
			ValidateTrue(!Aggregate_profit_loss_contracts_.IsEmpty() && Aggregate_profit_loss_contracts_.IsZero() && (!(!Profit_loss_closed_contracts_.IsEmpty() && !loss_open_contracts_17_.IsEmpty()) || loss_open_contracts_18_.IsEmpty()), "Box 8, 9, and 10 must have value when Box 11 is zero.", nameof(Profit_loss_closed_contracts_), nameof(loss_open_contracts_17_), nameof(loss_open_contracts_18_), nameof(Aggregate_profit_loss_contracts_));
			// Rule for original returns: with a sale date, no QOF and no box 13, box 1d must be
			// above zero. The next rule is the corrected-return version, where zero is allowed and
			// only blank or negative fails.
			ValidateTrue(!CORRECTED_.IsTrue() && !Date_sold_.IsEmpty() && !QOF_.IsTrue() && Bartering_.IsEmpty() && (Proceeds_.IsEmpty() || Proceeds_.IsZero() || Proceeds_.IsLessThan(0)), "Box 1d must be greater than zero when Box 1c has a date, Box 3 'Check if proceeds from: QOF' is not True, and Box 13 is blank.", nameof(Date_sold_), nameof(Proceeds_), nameof(QOF_), nameof(Bartering_));
			// Traced for a corrected return with a sale date, no QOF, no box 13 and box 1d = 0:
			// the rule above is off because CORRECTED_ is true, and this one passes because zero
			// is neither blank nor negative.
			ValidateTrue(CORRECTED_.IsTrue() && !Date_sold_.IsEmpty() && !QOF_.IsTrue() && Bartering_.IsEmpty() && (Proceeds_.IsEmpty() || Proceeds_.IsLessThan(0)), "Box 1d must have a value when Box 1c has a date, Box 3 'Check if proceeds from: QOF' is not True, and Box 13 is blank. Zero is accepted.", nameof(Date_sold_), nameof(Proceeds_), nameof(QOF_), nameof(Bartering_));
			// Collectibles and box 7 (the next rule) each make box 1d required. Unlike the
			// sale-date rules, any value passes, including zero.
			ValidateTrue(Collectibles_.IsTrue() && Proceeds_.IsEmpty(), "Box 1d is required when Box 3 'Check if proceeds from: Collectibles' is True.", nameof(Collectibles_), nameof(Proceeds_));
			ValidateTrue(loss_not_allowed_1d_.IsTrue() && Proceeds_.IsEmpty(), "A value is required in Box 1d when Box 7 is True.", nameof(loss_not_allowed_1d_), nameof(Proceeds_));
			// Required for every record, whatever the other boxes hold.
			ValidateTrue(Description_property_.IsEmpty(), "Box 1a Property description is required.", nameof(Description_property_));
			// QOF needs a sale date. Because the box 1d rules above skip QOF records, a QOF sale
			// with a date and blank proceeds passes those rules.
			ValidateTrue(QOF_.IsTrue() && Date_sold_.IsEmpty(), "Box 1c is required when Box 3 'Check if proceeds from: QOF' is True.", nameof(QOF_), nameof(Date_sold_));
			// Same split between original and corrected returns for box 1e when boxes 5 and 12 are
			// both checked. Original returns need more than zero, and corrected returns (the next
			// rule) accept zero.
			ValidateTrue((Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsZero() || Cost_other_basis_.IsLessThan(0)) && noncovered_security_.IsTrue() && basis_reported_toIRS_.IsTrue() && !CORRECTED_.IsTrue(), "A value greater than zero is required in Box 1e when Box 5 and Box 12 are True.", nameof(Cost_other_basis_), nameof(noncovered_security_), nameof(basis_reported_toIRS_));
			// Traced for a corrected return with boxes 5 and 12 true and box 1e = 0: the rule
			// above is off and this one passes. A negative box 1e still fails in both forms.
			ValidateTrue((Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsLessThan(0)) && noncovered_security_.IsTrue() && basis_reported_toIRS_.IsTrue() && CORRECTED_.IsTrue(), "A value is required in Box 1e when Box 5 and Box 12 are True. Zero is accepted.", nameof(Cost_other_basis_), nameof(noncovered_security_), nameof(basis_reported_toIRS_));
			// Fails when box 11 compares greater or less than boxes 8, 9 and 10 as passed to the
			// comparison helpers. The message states the intended rule: box 11 equals their total.
			// For example, 8 = 100, 9 = -20, 10 = 5 calls for 11 = 85.
			ValidateTrue(Aggregate_profit_loss_contracts_.IsGreaterThan(Profit_loss_closed_contracts_, loss_open_contracts_17_, loss_open_contracts_18_) || Aggregate_profit_loss_contracts_.IsLessThan(Profit_loss_closed_contracts_, loss_open_contracts_17_, loss_open_contracts_18_), "Box 11 must be equal to the total of Boxes 8, 9, and 10.", nameof(Aggregate_profit_loss_contracts_), nameof(Profit_loss_closed_contracts_), nameof(loss_open_contracts_17_), nameof(loss_open_contracts_18_));
			// Contract boxes 8 to 11 exclude the sale boxes and the Form 8949 checkbox. On
			// original returns any entry in either group counts. The next rule is the
			// corrected-return version, where zero amounts count as unused.
			ValidateTrue(!CORRECTED_.IsTrue() && (!Profit_loss_closed_contracts_.IsEmpty() || !loss_open_contracts_17_.IsEmpty() || !loss_open_contracts_18_.IsEmpty() || !Aggregate_profit_loss_contracts_.IsEmpty()) && (!(Date_acquired_.IsEmpty() && Date_sold_.IsEmpty() && Proceeds_.IsEmpty() && Cost_other_basis_.IsEmpty() && Accrued_market_discount_.IsEmpty() && Wash_loss_disallowed_.IsEmpty() && !Short_term_gain_or_loss_.IsTrue() && !Long_term_gain_or_loss_.IsTrue() && !Ordinary_.IsTrue() && !Collectibles_.IsTrue() && !QOF_.IsTrue() && !noncovered_security_.IsTrue() && !Gross_proceeds_.IsTrue() && !Net_proceeds_.IsTrue() && !loss_not_allowed_1d_.IsTrue() && !basis_reported_toIRS_.IsTrue() && Bartering_.IsEmpty()) || !Applicable_checkbox_.IsEmpty()), "If Boxes 8, 9, 10, and 11 are filled, then Boxes 1b, 1c, 1d, 1e, 1f, 1g, 2, 3, 5, 6, 7, 12, 13 and “Applicable checkbox on Form 8949” should not be used.", nameof(Profit_loss_closed_contracts_), nameof(loss_open_contracts_17_), nameof(loss_open_contracts_18_), nameof(Aggregate_profit_loss_contracts_), nameof(Date_acquired_), nameof(Date_sold_), nameof(Proceeds_), nameof(Cost_other_basis_), nameof(Accrued_market_discount_), nameof(Wash_loss_disallowed_), nameof(Short_term_gain_or_loss_), nameof(Long_term_gain_or_loss_), nameof(Ordinary_), nameof(Collectibles_), nameof(QOF_), nameof(noncovered_security_), nameof(Gross_proceeds_), nameof(Net_proceeds_), nameof(loss_not_allowed_1d_), nameof(basis_reported_toIRS_), nameof(Bartering_), nameof(Applicable_checkbox_));
			// Traced with box 11 = 0 and box 1d = 50. On an original return box 11 counts as used,
			// so the rule fails for all 22 fields. On a corrected return the zero in box 11 counts
			// as unused, so the rule passes.
			ValidateTrue(CORRECTED_.IsTrue() && (!Profit_loss_closed_contracts_.IsEmpty() && !Profit_loss_closed_contracts_.IsZero() || !loss_open_contracts_17_.IsEmpty() && !loss_open_contracts_17_.IsZero() || !loss_open_contracts_18_.IsEmpty() && !loss_open_contracts_18_.IsZero() || !Aggregate_profit_loss_contracts_.IsEmpty() && !Aggregate_profit_loss_contracts_.IsZero()) && (!(Date_acquired_.IsEmpty() && Date_sold_.IsEmpty() && (Proceeds_.IsEmpty() || Proceeds_.IsZero()) && (Cost_other_basis_.IsEmpty() || Cost_other_basis_.IsZero()) && (Accrued_market_discount_.IsEmpty() || Accrued_market_discount_.IsZero()) && (Wash_loss_disallowed_.IsEmpty() || Wash_loss_disallowed_.IsZero()) && !Short_term_gain_or_loss_.IsTrue() && !Long_term_gain_or_loss_.IsTrue() && !Ordinary_.IsTrue() && !Collectibles_.IsTrue() && !QOF_.IsTrue() && !noncovered_security_.IsTrue() && !Gross_proceeds_.IsTrue() && !Net_proceeds_.IsTrue() && !loss_not_allowed_1d_.IsTrue() && !basis_reported_toIRS_.IsTrue() && (Bartering_.IsEmpty() || Bartering_.IsZero())) || !Applicable_checkbox_.IsEmpty()), "If Boxes 8, 9, 10, and 11 are filled, then Boxes 1b, 1c, 1d, 1e, 1f, 1g, 2, 3, 5, 6, 7, 12, 13 and “Applicable checkbox on Form 8949” should not be used. Zero is accepted in monetary boxes.", nameof(Profit_loss_closed_contracts_), nameof(loss_open_contracts_17_), nameof(loss_open_contracts_18_), nameof(Aggregate_profit_loss_contracts_), nameof(Date_acquired_), nameof(Date_sold_), nameof(Proceeds_), nameof(Cost_other_basis_), nameof(Accrued_market_discount_), nameof(Wash_loss_disallowed_), nameof(Short_term_gain_or_loss_), nameof(Long_term_gain_or_loss_), nameof(Ordinary_), nameof(Collectibles_), nameof(QOF_), nameof(noncovered_security_), nameof(Gross_proceeds_), nameof(Net_proceeds_), nameof(loss_not_allowed_1d_), nameof(basis_reported_toIRS_), nameof(Bartering_), nameof(Applicable_checkbox_));
			// A state tax amount needs both its state code and its state ID. The b set (the next
			// rule) is checked the same way against State_name2_ and State_identification_b_.
			ValidateTrue(!State_tax_withheld_a_.IsEmpty() && (State_name1_.IsEmpty() || State_identification_a_.IsEmpty()), "You must enter values in Boxes 14 and 15 when Box 16 is filled out.", nameof(State_tax_withheld_a_), nameof(State_name1_), nameof(State_identification_a_));
			ValidateTrue(!State_tax_withheld_b_.IsEmpty() && (State_name2_.IsEmpty() || State_identification_b_.IsEmpty()), "You must enter values in Boxes 14 and 15 when Box 16 is filled out.", nameof(State_tax_withheld_b_), nameof(State_name2_), nameof(State_identification_b_));
			// With Ordinary true, it fails when neither term flag is set and also when both are.
			// The both-set case also triggers the next rule, so those fields get two messages.
			ValidateTrue(Ordinary_.IsTrue() && (!(Short_term_gain_or_loss_.IsTrue() || Long_term_gain_or_loss_.IsTrue()) || Short_term_gain_or_loss_.IsTrue() && Long_term_gain_or_loss_.IsTrue()), "If “Ordinary” in Box 2 is True, then you must have either “Short-term gain or loss” or “Long-term gain or loss” as True but not both.", nameof(Ordinary_), nameof(Short_term_gain_or_loss_), nameof(Long_term_gain_or_loss_));
			ValidateTrue(Short_term_gain_or_loss_.IsTrue() && Long_term_gain_or_loss_.IsTrue(), "Both “Short-term gain or loss” and “Long-term gain or loss” are True; please only have one as True.", nameof(Short_term_gain_or_loss_), nameof(Long_term_gain_or_loss_));
			ValidateTrue(Gross_proceeds_.IsTrue() && Net_proceeds_.IsTrue(), "Both “Gross proceeds” and “Net proceeds” are True; only one can be True.", nameof(Gross_proceeds_), nameof(Net_proceeds_));
			// Runs on the upper-cased value. "x" is stored as "X" and passes, while "AB" or "C"
			// fails.
			ValidateTrue(!Applicable_checkbox_.IsEmpty() && (!Applicable_checkbox_.IsEqual(@"A") && !Applicable_checkbox_.IsEqual(@"B") && !Applicable_checkbox_.IsEqual(@"D") && !Applicable_checkbox_.IsEqual(@"E") && !Applicable_checkbox_.IsEqual(@"X")), "Only values A, B, D, E, or X allowed in the 'Applicable checkbox on Form 8949' field.", nameof(Applicable_checkbox_));
			// Skipped on corrected returns, so a corrected record can keep a state code that
			// IsValidState would reject.
			ValidateTrue(!CORRECTED_.IsTrue() && !State_name1_.IsEmpty() && !State_name1_.IsValidState(), "Please enter a valid State Code.", nameof(State_name1_));
			ValidateTrue(!CORRECTED_.IsTrue() && !State_name2_.IsEmpty() && !State_name2_.IsValidState(), "Please enter a valid State Code.", nameof(State_name2_));
			// Compares only the digits, so account "123456789" matches payer TIN "12-3456789" and
			// is rejected. The next rule applies the same rule to the recipient TIN.
			ValidateTrue(!Account_number_.IsEmpty() && !PAYERS_TIN_.IsEmpty() && Regex.Replace(Account_number_, @"[^0-9]+", "", RegexOptions.Compiled).IsEqual(Regex.Replace(PAYERS_TIN_, @"[^0-9]+", "", RegexOptions.Compiled)), "Account number cannot be the payer's TIN.", nameof(Account_number_));
			// The same digit-only comparison against the recipient TIN. An account number with no
			// digits reduces to an empty string, so the result depends on how IsEqual treats two
			// emptied values.
			ValidateTrue(!Account_number_.IsEmpty() && !RECIPIENTS_TIN_.IsEmpty() && Regex.Replace(Account_number_, @"[^0-9]+", "", RegexOptions.Compiled).IsEqual(Regex.Replace(RECIPIENTS_TIN_, @"[^0-9]+", "", RegexOptions.Compiled)), "Account number cannot be the recipient's TIN.", nameof(Account_number_));
			// The first pattern finds any character outside letters, digits and - ' . , &. The
			// second checks that the first character is a letter or digit. "-123" fails on the
			// first character, and "A-1&B" passes. The && means the first character is read only
			// when the value is not empty.
			ValidateTrue(!Account_number_.IsEmpty() && (Regex.IsMatch(Account_number_, @"[^A-Za-z0-9-'.,&]", RegexOptions.Compiled) || Regex.IsMatch(Account_number_[0].ToString(), @"[^A-Za-z0-9]", RegexOptions.Compiled)), "Only characters including A-Z, 0-9, hyphens ( - ), apostrophes ('), period (.), comma (,) and ampersand (&) can be used in Account Number. Must start with letter or number.", nameof(Account_number_));
			// FATCA true with a blank account number fails, and the message goes to both fields.
			ValidateTrue(Account_number_.IsEmpty() && FATCA_filiing_requirement_.IsTrue(), "Account Number is required if FATCA Filing Requirement box is True.", nameof(Account_number_), nameof(FATCA_filiing_requirement_));
			// Runs only when the recipient country matches "CA". The recipient state must then be
			// one of the listed province or territory codes, which are upper case, and a blank
			// state is left to the required-field rule.
			ValidateTrue(RECIPIENTS_country_.IsMatch("CA") && !RECIPIENTS_state_.IsEmpty() && !RECIPIENTS_state_.IsMatch(@"^(AB|BC|MB|NB|NL|NS|NT|NU|ON|PE|QC|SK|YT)$"), "Please enter a valid Canadian Province or Territory code in Recipient Box 'State or province'.", nameof(RECIPIENTS_state_));
			// Rejects 10 to 13 characters, since the setter already caps the value at 13.
			ValidateTrue(!CUSIP_number_.IsEmpty() && CUSIP_number_.Length > 9, "You can only enter up to 9 characters on the CUSIP number field.", nameof(CUSIP_number_));
			// Letters and digits only, so "12345 678" fails because of the space.
			ValidateTrue(!CUSIP_number_.IsEmpty() && CUSIP_number_.Length > 0 && !CUSIP_number_.IsMatch(@"^[a-zA-Z0-9]+$"), "You can only enter letters and numbers on the CUSIP number field.", nameof(CUSIP_number_));
			// The two Box 3 options exclude each other, and both fields get the message.
			ValidateTrue(Collectibles_.IsTrue() && QOF_.IsTrue(), "Box 3 either Collectibles or QOF is allowed to be checked, not both.", nameof(Collectibles_), nameof(QOF_));
		}

		/// <summary>
		/// Generic payer rules that read the record only through IFireFormPayer and the optional
		/// payer interfaces, so the same code works for any form class. Each rule's field name
		/// passes through PayerToField, so errors use this class's property names.
		/// </summary>
		void PayerValidation(IFireFormPayer payer) {
			//PAYERS_TIN_
			ValidateTrue(payer.TinNumber.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.TinNumber)));

			//PAYERS_name1_
			if (this is IFireFormPayerNames payerNames) {
				// The TIN's shape chooses the name rule. An EIN shape such as "12-3456789"
				// requires the business name. An SSN shape such as "123-45-6789" requires first
				// and last names instead, in the two rules below.
				ValidateTrue(payer.Name.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "Payer's business or entity name is required when TIN type is EIN.", PayerToField(nameof(IFireFormPayer.Name)));
				// A TIN in neither shape, such as "123456789" without hyphens, also requires the
				// business name, with a different message.
				ValidateTrue(payer.Name.IsEmpty() && !payer.TinNumber.IsMatch(@"^\d{2}-\d{7}$") && !payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer's business or entity name is required.", PayerToField(nameof(IFireFormPayer.Name)));
				ValidateTrue(payerNames.FirstName.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer's first name is required if TIN type is SSN.", PayerToField(nameof(IFireFormPayerNames.FirstName)));
				ValidateTrue(payerNames.LastName.IsEmpty() && payer.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Payer’s last name is required if TIN type is SSN.", PayerToField(nameof(IFireFormPayerNames.LastName)));
			}
			else {
				// Used only by form classes without personal payer names. This class implements
				// IFireFormPayerNames, so the branch above runs instead.
				ValidateTrue(payer.Name.IsEmpty(), "Payer's name is required.", PayerToField(nameof(IFireFormPayer.Name)));
			}
			// The name may hold only letters, digits, spaces and , . & ' -. The |^$ alternative
			// matches an empty name, but blank names are already excluded by the first test.
			ValidateTrue(!payer.Name.IsEmpty() && !payer.Name.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Payer name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", PayerToField(nameof(IFireFormPayer.Name)));

			//PAYERS_address1_
			ValidateTrue(payer.StreetAddress.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.StreetAddress)));

			// Rejects an address made only of zeros after trimming, such as " 000 ".
			ValidateTrue(!payer.StreetAddress.IsEmpty() && payer.StreetAddress.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", PayerToField(nameof(IFireFormPayer.StreetAddress)));

			//PAYERS_country_
			ValidateTrue(payer.Country.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.Country)));

			// The country must be exactly "US". Since the setter does not upper-case country, "us"
			// fails.
			ValidateTrue(!payer.Country.IsEmpty() && !payer.Country.IsMatch(@"^(US)$"), "Only US is accepted for Payer country.", PayerToField(nameof(IFireFormPayer.Country)));

			//PAYERS_state_
			ValidateTrue(payer.State.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.State)));

			// A fixed list of two-letter US state, district, territory and military codes. The
			// setter has already upper-cased the value.
			ValidateTrue(!payer.State.IsEmpty() && !payer.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", PayerToField(nameof(IFireFormPayer.State)));

			//PAYERS_city_
			ValidateTrue(payer.City.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.City)));

			// Trimmed before matching, so leading or trailing spaces do not matter.
			ValidateTrue(!payer.City.IsEmpty() && !payer.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Please enter a valid City.", PayerToField(nameof(IFireFormPayer.City)));

			//PAYERS_zip_
			ValidateTrue(payer.PostalCode.IsEmpty(), "This field is required.", PayerToField(nameof(IFireFormPayer.PostalCode)));

			// Accepts five digits, nine digits, or five and four digits joined by a hyphen: 12345,
			// 123456789 and 12345-6789 pass, while "12345 6789" fails. Forms implementing I_1042_S
			// skip it.
			if (!(this is I_1042_S)) {
				ValidateTrue(!payer.PostalCode.IsEmpty() && !payer.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"), "Please enter a valid ZIP code.", PayerToField(nameof(IFireFormPayer.PostalCode)));
			}

			// For US, CA or blank country: an optional bracketed area code, then optional hyphens
			// or spaces. The lookaheads reject a run of one repeated digit such as 555-555-5555,
			// the sequences 123-456-7890 and 987-654-3210, and area code or exchange 000. "(212)
			// 555-0100" passes. Other countries are not checked here.
			ValidateTrue(!payer.PhoneNumber.IsEmpty() && ((payer.Country.IsEmpty() || payer.Country.IsEqual(@"US") || payer.Country.IsEqual(@"CA")) && !payer.PhoneNumber.IsMatch(@"^(?!\(?111\)?-? *(111)-? *-?(1111))(?!\(?222\)?-? *(222)-? *-?(2222))(?!\(?333\)?-? *(333)-? *-?(3333))(?!\(?444\)?-? *(444)-? *-?(4444))(?!\(?555\)?-? *(555)-? *-?(5555))(?!\(?666\)?-? *(666)-? *-?(6666))(?!\(?777\)?-? *(777)-? *-?(7777))(?!\(?888\)?-? *(888)-? *-?(8888))(?!\(?999\)?-? *(999)-? *-?(9999))(?!\(?987\)?-? *(654)-? *-?(3210))(?!\(?123\)?-? *(456)-? *-?(7890))(?!\(?000\)?)\(?\d{3}\)?-? *(?!000)\d{3}-? *-?\d{4}$")), "Please enter a valid phone number.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));

			ValidateTrue(!payer.Email.IsEmpty() && !payer.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"), "Please enter a valid email.", PayerToField(nameof(IFireFormPayer.Email)));

			// This class declares I_1099_B, so a blank payer phone is reported with the Payer
			// wording. The blocks below differ only in the role name in the message, and a form
			// matching several blocks would record each message.
			if (this is I_1099_MISC || this is I_1099_NEC || this is I_1099_B || this is I_1099_DIV || this is I_1099_INT
				|| this is I_1099_R || this is I_1099_G) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Payer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is IW_2 || this is IW_2C || this is I_1094_C || this is I_1095_C) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_1098_T || this is I_1099_S || this is I_1099_K) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Filer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_1095_B || this is I_5498_QA) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Issuer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_5498) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee or Issuer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_5498_SA || this is I_941) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Trustee Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_1098) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Lender Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_1099_C) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Creditor Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_1042_S) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Witholding Agent Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
			if (this is I_940) {
				//PAYERS_phone_
				ValidateTrue(payer.PhoneNumber.IsEmpty(), "Please enter a valid Employer Telephone no.", PayerToField(nameof(IFireFormPayer.PhoneNumber)));
			}
		}

		/// <summary>
		/// Generic recipient rules, read through IFireFormRecipient, with field names mapped by
		/// RecipientToField. As with the payer, the optional business-name interface decides how
		/// the name rules work.
		/// </summary>
		void RecipientValidation(IFireFormRecipient recipient) {
			// The recipient TIN is required for every form except those implementing I_1095_B.
			if (!(this is I_1095_B)) {
				//RECIPIENTS_TIN_
				ValidateTrue(recipient.TinNumber.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.TinNumber)));
			}

			// Checked whenever a first name is given, whatever the TIN shape.
			ValidateTrue(!recipient.FirstName.IsEmpty() && !recipient.FirstName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient first name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.FirstName)));

			//RECIPIENTS_name2_
			if (this is IFireFormRecipientBusinessName recipientBusinessName) {
				// Same TIN-shape logic as for the payer. The difference is that a TIN in neither
				// the SSN nor the EIN pattern (the last rule here) accepts either both personal
				// names or a business name.
				ValidateTrue(recipientBusinessName.BusinessName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "Recipient's business or entity name is required when TIN type is EIN.", RecipientToField(nameof(IFireFormRecipientBusinessName.BusinessName)));
				ValidateTrue(recipient.FirstName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Recipient's first name is required if TIN type is SSN.", RecipientToField(nameof(IFireFormRecipient.FirstName)));
				ValidateTrue(recipient.LastName.IsEmpty() && recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$"), "Recipient's last name is required if TIN type is SSN.", RecipientToField(nameof(IFireFormRecipient.LastName)));
				// For example, TIN "123456789", first name "Ann", a blank last name and a blank
				// business name fail this rule, and the message goes to all three name fields.
				ValidateTrue(recipientBusinessName.BusinessName.IsEmpty() && (recipient.FirstName.IsEmpty() || recipient.LastName.IsEmpty()) && !recipient.TinNumber.IsMatch(@"^\d{3}-\d{2}-\d{4}$") && !recipient.TinNumber.IsMatch(@"^\d{2}-\d{7}$"), "You must enter either both first and last name or business or entity name.", RecipientToField(nameof(IFireFormRecipient.FirstName)), RecipientToField(nameof(IFireFormRecipient.LastName)), RecipientToField(nameof(IFireFormRecipientBusinessName.BusinessName)));
			}
			else {
				// Used only by forms without a recipient business name. This class implements
				// IFireFormRecipientBusinessName, so the branch above runs instead.
				ValidateTrue(recipient.LastName.IsEmpty(), "Recipient's last name is required.", RecipientToField(nameof(IFireFormRecipient.LastName)));
			}
			// The allowed characters match the payer name rule. This is checked whenever a last
			// name is present.
			ValidateTrue(!recipient.LastName.IsEmpty() && !recipient.LastName.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient last name may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.LastName)));

			//RECIPIENTS_middle_
			ValidateTrue(!recipient.MiddleName.IsEmpty() && !recipient.MiddleName.IsMatch(@"^[a-zA-Z]*$|^$"), "Recipient's Middle Initial may only contain 1 alpha character.", RecipientToField(nameof(IFireFormRecipient.MiddleName)));

			//RECIPIENTS_suffix_
			ValidateTrue(!recipient.Suffix.IsEmpty() && !recipient.Suffix.IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Recipient suffix may only contain A-Z, 0-9, hyphens, apostrophes, period, comma, and ampersand.", RecipientToField(nameof(IFireFormRecipient.Suffix)));

			//RECIPIENTS_address1_
			ValidateTrue(recipient.StreetAddress1.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.StreetAddress1)));

			// Like the payer address rule, this rejects an address made only of zeros.
			ValidateTrue(!recipient.StreetAddress1.IsEmpty() && recipient.StreetAddress1.Trim().IsMatch(@"^[0]+$"), "Please enter a valid Address.", RecipientToField(nameof(IFireFormRecipient.StreetAddress1)));

			//RECIPIENTS_country_
			ValidateTrue(recipient.Country.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.Country)));

			// A fixed list of two-letter country codes. Because the setter keeps case, the value
			// must already be in upper case.
			ValidateTrue(!recipient.Country.IsEmpty() && !recipient.Country.IsMatch(@"^(AF|AX|AL|AG|AQ|AN|AO|AV|AY|AC|AR|AM|AA|AT|AS|AU|AJ|BF|BA|FQ|BG|BB|BO|BE|BH|BN|BD|BT|BL|BK|BC|BV|BR|IO|VI|BX|BU|UV|BM|BY|CB|CM|CA|CV|CJ|CT|CD|CI|CH|KT|IP|CK|CO|CN|CF|CG|CW|CR|CS|IV|HR|CU|UC|CY|EZ|DA|DX|DJ|DO|DR|TT|EC|EG|ES|EK|ER|EN|ET|FK|FO|FM|FJ|FI|FR|FP|FS|GB|GA|GG|GM|GH|GI|GR|GL|GJ|GQ|GT|GK|GV|PU|GY|HA|HM|VT|HO|HK|HQ|HU|IC|IN|ID|IR|IZ|EI|IS|IT|JM|JN|JA|DQ|JE|JQ|JO|KZ|KE|KQ|KR|KN|KS|KV|KU|KG|LA|LG|LE|LT|LI|LY|LS|LH|LU|MC|MK|MA|MI|MY|MV|ML|MT|IM|RM|MR|MP|MF|MX|MQ|MD|MN|MG|MJ|MH|MO|MZ|WA|NR|BQ|NP|NL|NC|NZ|NU|NG|NI|NE|NF|CQ|NO|MU|OC|PK|PS|LQ|PM|PP|PF|PA|PE|RP|PC|PL|PO|RQ|QA|RO|RS|RW|TB|RN|WS|SM|TP|SA|SG|RI|SE|SL|SN|NN|LO|SI|BP|SO|SF|SX|SP|PG|CE|SH|SC|ST|SB|VC|SU|NS|SV|WZ|SW|SZ|SY|TW|TI|TZ|TH|TO|TL|TN|TD|TS|TU|TX|TK|TV|UG|UP|AE|UK|US|UY|UZ|NH|VE|VM|VQ|WQ|WF|WI|YM|ZA|ZI|OD)$"), "Please enter a valid country code.", RecipientToField(nameof(IFireFormRecipient.Country)));

			//RECIPIENTS_state_
			ValidateTrue(recipient.State.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.State)));

			// The state code is checked only when the country is exactly "US". Other countries
			// only need a non-blank state, apart from the Canadian province rule in
			// FormValidation.
			ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual(@"US") && !recipient.State.IsEmpty() && !recipient.State.IsMatch(@"^(AL|AK|AZ|AR|CA|CO|CT|DE|DC|FL|GA|HI|ID|IL|IN|IA|KS|KY|LA|ME|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|OH|OK|OR|PA|RI|SC|SD|TN|TX|UT|VT|VA|WA|WV|WI|WY|AS|GU|PR|VI|AA|AE|AP|FM|MP|MH|PW)$"), "Please enter a valid state code.", RecipientToField(nameof(IFireFormRecipient.State)));

			//RECIPIENTS_city_
			ValidateTrue(recipient.City.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.City)));

			// Trimmed before matching, with the same character set as the payer city.
			ValidateTrue(!recipient.City.IsEmpty() && !recipient.City.Trim().IsMatch(@"^[a-zA-Z0-9,.&'\- ]*$|^$"), "Please enter a valid City.", RecipientToField(nameof(IFireFormRecipient.City)));

			//RECIPIENTS_ZIP_
			ValidateTrue(recipient.PostalCode.IsEmpty(), "This field is required.", RecipientToField(nameof(IFireFormRecipient.PostalCode)));

			if (!(this is I_1042_S)) {
				// Unlike the payer rule, the ZIP format is checked only for a US recipient, so a
				// foreign postal code such as "K1A 0B1" passes.
				ValidateTrue(!recipient.Country.IsEmpty() && recipient.Country.IsEqual(@"US") && !recipient.PostalCode.IsEmpty() && !recipient.PostalCode.IsMatch(@"^(\d{5})$|^(\d{9})$|^(\d{5})-(\d{4})$"), "Please enter a valid ZIP code.", RecipientToField(nameof(IFireFormRecipient.PostalCode)));
			}

			// The same US/CA phone pattern as the payer, applied when the recipient country is US,
			// CA or blank.
			ValidateTrue(!recipient.PhoneNumber.IsEmpty() && ((recipient.Country.IsEmpty() || recipient.Country.IsEqual(@"US") || recipient.Country.IsEqual(@"CA")) && !recipient.PhoneNumber.IsMatch(@"^(?!\(?111\)?-? *(111)-? *-?(1111))(?!\(?222\)?-? *(222)-? *-?(2222))(?!\(?333\)?-? *(333)-? *-?(3333))(?!\(?444\)?-? *(444)-? *-?(4444))(?!\(?555\)?-? *(555)-? *-?(5555))(?!\(?666\)?-? *(666)-? *-?(6666))(?!\(?777\)?-? *(777)-? *-?(7777))(?!\(?888\)?-? *(888)-? *-?(8888))(?!\(?999\)?-? *(999)-? *-?(9999))(?!\(?987\)?-? *(654)-? *-?(3210))(?!\(?123\)?-? *(456)-? *-?(7890))(?!\(?000\)?)\(?\d{3}\)?-? *(?!000)\d{3}-? *-?\d{4}$")), "Please enter a valid phone number.", RecipientToField(nameof(IFireFormRecipient.PhoneNumber)));

			// For countries other than US or CA, the rule allows up to 20 digits, spaces,
			// parentheses or hyphens, or a "+" followed by up to 19 of them. With a blank country,
			// both this rule and the one above apply.
			ValidateTrue(!recipient.PhoneNumber.IsEmpty() && ((recipient.Country.IsEmpty() || (!recipient.Country.IsEqual(@"US") && !recipient.Country.IsEqual(@"CA"))) && !recipient.PhoneNumber.IsMatch(@"^([+][\d\s\(\)-]{1,19}|[\d\s\(\)-]{1,20})$")), "Please enter a valid phone number.", RecipientToField(nameof(IFireFormRecipient.PhoneNumber)));

			// Same email pattern as the payer email rule.
			ValidateTrue(!recipient.Email.IsEmpty() && !recipient.Email.IsMatch(@"^(([A-Za-z0-9~!#$%^&*_+{}|?’=/`](\.|-|\+){0,1})+[A-Za-z0-9~!#$%^&*_+{}|?’=/`]|[A-Za-z0-9])\@([A-Za-z0-9])+((-){0,1}[A-Za-z0-9]+)+((\.){1}[A-Za-z0-9]+)+$"), "Please enter a valid email.", RecipientToField(nameof(IFireFormRecipient.Email)));
		}

		/// <summary>
		/// Records one failing ValidatorResult per listed field when the expression is true.
		/// Listing no fields records nothing, even when the expression is true. Messages are not
		/// de-duplicated here, because Validate does that when grouping.
		/// </summary>
		void ValidateTrue(bool trueExpression, string message, params string[] fields) {
			if (true == trueExpression) {
				foreach (string field in fields) {
					_formErrors.Add(new ValidatorResult(false, message, field));
				}
			}
		}

		/// <summary>
		/// The reverse of ValidateTrue: records the failure for every listed field when the
		/// expression is false.
		/// </summary>
		void ValidateFalse(bool falseExpression, string message, params string[] fields) {
			if (false == falseExpression) {
				foreach (string field in fields) {
					_formErrors.Add(new ValidatorResult(false, message, field));
				}
			}
		}

		#region ToFieldData
		/// <summary>
		/// Builds the values in a fixed order, each named after its property with "#" added and
		/// typed as string, date, decimal or bool. Values are read through the getters, so they
		/// carry the same truncation and upper-casing, and the computed name and address lines come
		/// last.
		/// </summary>
		public List<FieldData> ToFieldData() {
			var fdl = new List<FieldData>();

			fdl.Add(new FieldDataString { Name = "PAYERS_TIN_#", Value = this.PAYERS_TIN_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_firstname_#", Value = this.PAYERS_firstname_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_lastname_#", Value = this.PAYERS_lastname_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_name1_#", Value = this.PAYERS_name1_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_address1_#", Value = this.PAYERS_address1_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_address2_#", Value = this.PAYERS_address2_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_city_#", Value = this.PAYERS_city_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_state_#", Value = this.PAYERS_state_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_zip_#", Value = this.PAYERS_zip_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_country_#", Value = this.PAYERS_country_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_phone_#", Value = this.PAYERS_phone_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_email_#", Value = this.PAYERS_email_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_contact_name_#", Value = this.PAYERS_contact_name_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_TIN_#", Value = this.RECIPIENTS_TIN_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_name1_#", Value = this.RECIPIENTS_name1_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_middle_#", Value = this.RECIPIENTS_middle_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_name2_#", Value = this.RECIPIENTS_name2_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_suffix_#", Value = this.RECIPIENTS_suffix_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_businessname_#", Value = this.RECIPIENTS_businessname_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_address1_#", Value = this.RECIPIENTS_address1_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_address2_#", Value = this.RECIPIENTS_address2_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_city_#", Value = this.RECIPIENTS_city_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_state_#", Value = this.RECIPIENTS_state_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_country_#", Value = this.RECIPIENTS_country_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_ZIP_#", Value = this.RECIPIENTS_ZIP_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_phone_#", Value = this.RECIPIENTS_phone_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_email_#", Value = this.RECIPIENTS_email_ });
			fdl.Add(new FieldDataString { Name = "Applicable_checkbox_#", Value = this.Applicable_checkbox_ });
			fdl.Add(new FieldDataString { Name = "Description_property_#", Value = this.Description_property_ });
			fdl.Add(new FieldDataDate { Name = "Date_acquired_#", Value = this.Date_acquired_ });
			fdl.Add(new FieldDataDate { Name = "Date_sold_#", Value = this.Date_sold_ });
			fdl.Add(new FieldDataDecimal { Name = "Proceeds_#", Value = this.Proceeds_ });
			fdl.Add(new FieldDataDecimal { Name = "Cost_other_basis_#", Value = this.Cost_other_basis_ });
			fdl.Add(new FieldDataDecimal { Name = "Accrued_market_discount_#", Value = this.Accrued_market_discount_ });
			fdl.Add(new FieldDataDecimal { Name = "Wash_loss_disallowed_#", Value = this.Wash_loss_disallowed_ });
			fdl.Add(new FieldDataBool { Name = "Short_term_gain_or_loss_#", Value = this.Short_term_gain_or_loss_ });
			fdl.Add(new FieldDataBool { Name = "Long_term_gain_or_loss_#", Value = this.Long_term_gain_or_loss_ });
			fdl.Add(new FieldDataBool { Name = "Ordinary_#", Value = this.Ordinary_ });
			fdl.Add(new FieldDataBool { Name = "Collectibles_#", Value = this.Collectibles_ });
			fdl.Add(new FieldDataBool { Name = "QOF_#", Value = this.QOF_ });
			fdl.Add(new FieldDataDecimal { Name = "Federal_tax_withheld_#", Value = this.Federal_tax_withheld_ });
			fdl.Add(new FieldDataBool { Name = "noncovered_security_#", Value = this.noncovered_security_ });
			fdl.Add(new FieldDataBool { Name = "Gross_proceeds_#", Value = this.Gross_proceeds_ });
			fdl.Add(new FieldDataBool { Name = "Net_proceeds_#", Value = this.Net_proceeds_ });
			fdl.Add(new FieldDataBool { Name = "loss_not_allowed_1d_#", Value = this.loss_not_allowed_1d_ });
			fdl.Add(new FieldDataDecimal { Name = "Profit_loss_closed_contracts_#", Value = this.Profit_loss_closed_contracts_ });
			fdl.Add(new FieldDataDecimal { Name = "loss_open_contracts_17_#", Value = this.loss_open_contracts_17_ });
			fdl.Add(new FieldDataDecimal { Name = "loss_open_contracts_18_#", Value = this.loss_open_contracts_18_ });
			fdl.Add(new FieldDataDecimal { Name = "Aggregate_profit_loss_contracts_#", Value = this.Aggregate_profit_loss_contracts_ });
			fdl.Add(new FieldDataBool { Name = "basis_reported_toIRS_#", Value = this.basis_reported_toIRS_ });
			fdl.Add(new FieldDataDecimal { Name = "Bartering_#", Value = this.Bartering_ });
			fdl.Add(new FieldDataString { Name = "State_name1_#", Value = this.State_name1_ });
			fdl.Add(new FieldDataString { Name = "State_identification_a_#", Value = this.State_identification_a_ });
			fdl.Add(new FieldDataDecimal { Name = "State_tax_withheld_a_#", Value = this.State_tax_withheld_a_ });
			fdl.Add(new FieldDataString { Name = "State_name2_#", Value = this.State_name2_ });
			fdl.Add(new FieldDataString { Name = "State_identification_b_#", Value = this.State_identification_b_ });
			fdl.Add(new FieldDataDecimal { Name = "State_tax_withheld_b_#", Value = this.State_tax_withheld_b_ });
			fdl.Add(new FieldDataString { Name = "Account_number_#", Value = this.Account_number_ });
			fdl.Add(new FieldDataString { Name = "CUSIP_number_#", Value = this.CUSIP_number_ });
			fdl.Add(new FieldDataBool { Name = "FATCA_filiing_requirement_#", Value = this.FATCA_filiing_requirement_ });
			// The name leaves out the property's leading underscore, giving "2nd_TIN_not_#". This
			// is the same result StripLeadingUnderscore produces for a name that starts with an
			// underscore and a digit.
			fdl.Add(new FieldDataBool { Name = "2nd_TIN_not_#", Value = this._2nd_TIN_not_ });
			fdl.Add(new FieldDataBool { Name = "CORRECTED_#", Value = this.CORRECTED_ });
			fdl.Add(new FieldDataBool { Name = "VOID_#", Value = this.VOID_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_combined_name_#", Value = this.PAYERS_combined_name_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_combined_name_#", Value = this.RECIPIENTS_combined_name_ });
			fdl.Add(new FieldDataString { Name = "PAYERS_city_state_country_zip_#", Value = this.PAYERS_city_state_country_zip_ });
			fdl.Add(new FieldDataString { Name = "RECIPIENTS_city_state_country_zip_#", Value = this.RECIPIENTS_city_state_country_zip_ });
			return fdl;
		}
		#endregion

		#region Remove Outbound Underscore
		/// <summary>
		/// Strip the starting underscore if it is followed by a digit
		/// </summary>
		/// <param name="value">The string to strip the underscore from</param>
		/// <returns>The string value without the underscore</returns>
		string StripLeadingUnderscore(string value) {
			// Strips only when there are at least two characters, the first is "_" and the second
			// is a digit. "_2nd" becomes "2nd", while "_x" and "_" are returned as they are. A
			// null value is not accepted, because Length is read first.
			if (value.Length >= 2) {
				if (value[0] == '_' && Char.IsDigit(value[1])) {
					return value.Substring(1);
				}
			}
			// Any other input, including the empty string, is returned unchanged.
			return value;
		}
		#endregion
	}
}
