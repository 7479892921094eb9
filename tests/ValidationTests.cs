/*
 * Tests for _1099_B.Validate, whose result carries IsValid, Id and a JSON-like Text that maps each
 * failing field to its message, plus payer and recipient flags and a combined form entry. Failures
 * lists one case per rule: a change to a Complete record, the field expected to hold the message,
 * and the message itself. EachRuleReportsItsMessageUnderItsField applies each change and reads the
 * field's messages through FieldMessages. The other tests cover valid records, the flags, box 11
 * sums, corrected returns and code casing.
 */
using FireFormData.Forms2026;
using System;
using System.Collections.Generic;
using Xunit;

namespace FireForm.Tests
{
	public class ValidationTests {
		/// <summary>
		/// Each change runs on its own new Complete record, so a case needs only the edit that
		/// breaks its one rule.
		/// </summary>
		public static IEnumerable<object[]> Failures() {
			// Payer rules.
			yield return Case("EIN without business name", r => r.PAYERS_name1_ = null, "PAYERS_name1_", "Payer's business or entity name is required when TIN type is EIN.");
			// An SSN-form payer TIN switches the payer to personal-name rules, and Complete sets
			// no payer first name.
			yield return Case("SSN payer without first name", r => r.PAYERS_TIN_ = "111-22-3333", "PAYERS_firstname_", "Payer's first name is required if TIN type is SSN.");
			yield return Case("payer outside the US", r => r.PAYERS_country_ = "CA", "PAYERS_country_", "Only US is accepted for Payer country.");
			yield return Case("payer without phone", r => r.PAYERS_phone_ = "", "PAYERS_phone_", "Please enter a valid Payer Telephone no.");
			yield return Case("payer phone of one digit", r => r.PAYERS_phone_ = "555-555-5555", "PAYERS_phone_", "Please enter a valid phone number.");
			yield return Case("payer ZIP with a space", r => r.PAYERS_zip_ = "12345 6789", "PAYERS_zip_", "Please enter a valid ZIP code.");
			// Recipient rules.
			yield return Case("SSN recipient without last name", r => r.RECIPIENTS_name2_ = null, "RECIPIENTS_name2_", "Recipient's last name is required if TIN type is SSN.");
			// A TIN without hyphens is expected to need either a first and last name or a business
			// name; clearing the first name leaves neither.
			yield return Case("other TIN without any name", r => { r.RECIPIENTS_TIN_ = "123456789"; r.RECIPIENTS_name1_ = null; }, "RECIPIENTS_businessname_", "You must enter either both first and last name or business or entity name.");
			yield return Case("US recipient with unknown state", r => r.RECIPIENTS_state_ = "ZZ", "RECIPIENTS_state_", "Please enter a valid state code.");
			// RECIPIENTS_state_ stays NY, which is not a Canadian code, so the message is expected
			// under the state field rather than the country field.
			yield return Case("Canadian recipient with a US state", r => r.RECIPIENTS_country_ = "CA", "RECIPIENTS_state_", "Please enter a valid Canadian Province or Territory code in Recipient Box 'State or province'.");
			yield return Case("recipient country unknown", r => r.RECIPIENTS_country_ = "XX", "RECIPIENTS_country_", "Please enter a valid country code.");
			// Amount and date rules.
			yield return Case("negative cost", r => r.Cost_other_basis_ = -5m, "Cost_other_basis_", "Please enter a valid amount.");
			yield return Case("three decimals", r => r.Proceeds_ = 1.234m, "Proceeds_", "Please enter a valid amount.");
			yield return Case("eleven digit proceeds", r => r.Proceeds_ = 12345678901m, "Proceeds_", "You can only enter up to 12 numeric characters in Box 1d.");
			yield return Case("sold after the form year", r => r.Date_sold_ = new DateTime(2027, 1, 1), "Date_sold_", "Date in Box 1c must be between 1/1/1800 and 12/31/2026.");
			// The message contains a no-break space and is expected under Bartering_, not under
			// any of the amount fields.
			yield return Case("no amount at all", r => { r.Proceeds_ = null; r.Cost_other_basis_ = 0m; }, "Bartering_", "Boxes: 1d, 1e, 1g, 11, or 13 cannot all be blank. At least one box, other than box 11, requires a value greater than zero.\u00A0 Box 11 can be zero.");
			yield return Case("both short and long term", r => r.Long_term_gain_or_loss_ = true, "Long_term_gain_or_loss_", "Both “Short-term gain or loss” and “Long-term gain or loss” are True; please only have one as True.");
			yield return Case("8949 box letter", r => r.Applicable_checkbox_ = "c", "Applicable_checkbox_", "Only values A, B, D, E, or X allowed in the 'Applicable checkbox on Form 8949' field.");
			// Box 11.
			yield return Case("box 11 off the total", r => { var c = Records.Contracts(80m); Copy(c, r); }, "Aggregate_profit_loss_contracts_", "Box 11 must be equal to the total of Boxes 8, 9, and 10.");
			// Complete leaves boxes 8 to 10 empty, so setting box 11 to zero is enough to break
			// the rule.
			yield return Case("contracts beside a sale", r => r.Aggregate_profit_loss_contracts_ = 0m, "Profit_loss_closed_contracts_", "Box 8, 9, and 10 must have value when Box 11 is zero.");
			// Original returns.
			yield return Case("zero proceeds on an original", r => r.Proceeds_ = 0m, "Proceeds_", "Box 1d must be greater than zero when Box 1c has a date, Box 3 'Check if proceeds from: QOF' is not True, and Box 13 is blank.");
			yield return Case("negative proceeds on a correction", r => { r.CORRECTED_ = true; r.Proceeds_ = -1m; }, "Proceeds_", "Box 1d must have a value when Box 1c has a date, Box 3 'Check if proceeds from: QOF' is not True, and Box 13 is blank. Zero is accepted.");
			// Boxes 5 and 12 are noncovered_security_ and basis_reported_toIRS_; with both true, a
			// zero basis is expected to fail.
			yield return Case("zero basis with boxes 5 and 12", r => { r.Cost_other_basis_ = 0m; r.noncovered_security_ = true; r.basis_reported_toIRS_ = true; }, "Cost_other_basis_", "A value greater than zero is required in Box 1e when Box 5 and Box 12 are True.");
			// State, account and CUSIP.
			yield return Case("state tax without state ID", r => r.State_identification_a_ = null, "State_tax_withheld_a_", "You must enter values in Boxes 14 and 15 when Box 16 is filled out.");
			yield return Case("unknown state code", r => r.State_name1_ = "ZZ", "State_name1_", "Please enter a valid State Code.");
			// 123456789 is the payer TIN 12-3456789 without its hyphen, and it must still be
			// caught.
			yield return Case("account is the payer TIN", r => r.Account_number_ = "123456789", "Account_number_", "Account number cannot be the payer's TIN.");
			yield return Case("account is the recipient TIN", r => r.Account_number_ = "123-45-6789", "Account_number_", "Account number cannot be the recipient's TIN.");
			yield return Case("account starts with a hyphen", r => r.Account_number_ = "-A1", "Account_number_", "Only characters including A-Z, 0-9, hyphens ( - ), apostrophes ('), period (.), comma (,) and ampersand (&) can be used in Account Number. Must start with letter or number.");
			yield return Case("FATCA without account", r => { r.Account_number_ = null; r.FATCA_filiing_requirement_ = true; }, "FATCA_filiing_requirement_", "Account Number is required if FATCA Filing Requirement box is True.");
			yield return Case("CUSIP of ten characters", r => r.CUSIP_number_ = "0378331001", "CUSIP_number_", "You can only enter up to 9 characters on the CUSIP number field.");
			yield return Case("CUSIP with a hyphen", r => r.CUSIP_number_ = "037-83310", "CUSIP_number_", "You can only enter letters and numbers on the CUSIP number field.");
		}

		/// <summary>
		/// Packs the four theory arguments in the order of the theory's parameters.
		/// </summary>
		static object[] Case(string name, Action<_1099_B> change, string field, string message) {
			return new object[] { name, change, field, message };
		}

		/// <summary>
		/// Only writable properties are copied, so read-only ones on the target stay as they are.
		/// </summary>
		static void Copy(_1099_B from, _1099_B to) {
			foreach (var property in typeof(_1099_B).GetProperties()) {
				if (property.CanWrite) property.SetValue(to, property.GetValue(from));
			}
		}

		[Fact]
		public void ValidateReportsEachFailingFieldAndTheForm() {
			var complete = Records.Complete(7).Validate();
			Assert.True(complete.IsValid);
			Assert.Equal(7, complete.Id);
			// A valid record yields an empty object: braces with two spaces between them.
			Assert.Equal("{  }", complete.Text);

			var record = Records.Complete(8);
			record.Description_property_ = " ";
			record.RECIPIENTS_TIN_ = null;
			var result = record.Validate();
			Assert.False(result.IsValid);
			// A description of one space counts as missing. Field messages appear in field order,
			// then the recipient flag, then a form entry that joins the same messages with |.
			Assert.Equal("{ \"RECIPIENTS_TIN_\":\"This field is required.\", \"Description_property_\":\"Box 1a Property description is required.\", \"isRecipientValid\":\"false\", \"form\":\"This field is required.|Box 1a Property description is required.\" }", result.Text);

			// A second call reports the current values only.
			record.Description_property_ = "10 sh";
			record.RECIPIENTS_TIN_ = "123-45-6789";
			Assert.True(record.Validate().IsValid);
		}

		[Theory]
		[MemberData(nameof(Failures))]
		public void EachRuleReportsItsMessageUnderItsField(string name, Action<_1099_B> change, string field, string message) {
			var record = Records.Complete();
			change(record);
			var result = record.Validate();
			Assert.False(result.IsValid, name);
			// The field key is checked first, so FieldMessages never searches for a key that is
			// absent.
			Assert.Contains($"\"{field}\":\"", result.Text);
			Assert.Contains(message, FieldMessages(result.Text, field));
		}

		[Fact]
		public void PayerAndRecipientFlagsFollowTheirFields() {
			var record = Records.Complete();
			record.PAYERS_city_ = "";
			Assert.Contains("\"isPayerValid\":\"false\"", record.Validate().Text);
			// When a side is valid, its flag key is left out entirely rather than written as true.
			Assert.DoesNotContain("isRecipientValid", record.Validate().Text);

			record = Records.Complete();
			record.RECIPIENTS_city_ = "";
			Assert.Contains("\"isRecipientValid\":\"false\"", record.Validate().Text);
			Assert.DoesNotContain("isPayerValid", record.Validate().Text);
		}

		[Theory]
		[InlineData("70", true)]
		[InlineData("69.99", false)]
		[InlineData("-70", false)]
		public void Box11MustEqualBoxes8To10(string box11, bool valid) {
			// InvariantCulture makes "69.99" parse the same under any current culture. 70 = 100 -
			// 30 + 0 is the only passing value, and -70 shows that the sign counts.
			Assert.Equal(valid, Records.Contracts(decimal.Parse(box11, System.Globalization.CultureInfo.InvariantCulture)).Validate().IsValid);
		}

		[Fact]
		public void CorrectedReturnsAcceptZeroAndSkipTheStateLookup() {
			var record = Records.Complete();
			record.CORRECTED_ = true;
			record.Proceeds_ = 0m;
			record.Cost_other_basis_ = 0m;
			record.Wash_loss_disallowed_ = 10m;
			record.noncovered_security_ = true;
			record.basis_reported_toIRS_ = true;
			// On an original return, ZZ would fail the state lookup. The empty Text shows that a
			// corrected return skips that lookup and accepts zero amounts even with boxes 5 and 12
			// true.
			record.State_name1_ = "ZZ";
			Assert.Equal("{  }", record.Validate().Text);
		}

		[Fact]
		public void LowerCaseCodesAreUppercasedBeforeTheRules() {
			var record = Records.Complete();
			record.State_name1_ = "ny";
			// Lowercase "ny" and "a" must pass, so codes are compared after uppercasing.
			record.Applicable_checkbox_ = "a";
			Assert.True(record.Validate().IsValid);
		}

		static string FieldMessages(string text, string field) {
			// The + 4 skips the quote before the field name, the quote and colon after it, and the
			// quote that opens the value. For RECIPIENTS_TIN_ (15 characters), start lands 19
			// characters past the match, on the message's first character, and the message ends at
			// the next quote.
			int start = text.IndexOf($"\"{field}\":\"") + field.Length + 4;
			return text.Substring(start, text.IndexOf("\"", start) - start);
		}
	}
}
