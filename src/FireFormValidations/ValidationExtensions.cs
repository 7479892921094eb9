using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FireFormValidations
{
	/// <summary>
	/// The small checks that the form rules are written with. A missing value never matches and
	/// never compares true.
	/// </summary>
	public static class ValidationExtensions {
		private static readonly string[] States = new string[] { "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS", "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC", "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY", "AS", "GU", "PR", "VI", "AA", "AE", "AP", "FM", "MP", "MH", "PW" };

		public static string Truncate(this string value, int length) {
			return value.Length <= length ? value : value.Substring(0, length);
		}

		public static bool IsEmpty(this string value) {
			return string.IsNullOrWhiteSpace(value);
		}

		public static bool IsEmpty<T>(this T? value) where T : struct {
			return !value.HasValue;
		}

		public static bool IsMatch(this string value, string pattern) {
			return value != null && Regex.IsMatch(value, pattern);
		}

		public static bool IsMatch(this decimal? value, string pattern) {
			return value.HasValue && Regex.IsMatch(value.Value.ToString(CultureInfo.InvariantCulture), pattern);
		}

		public static bool IsEqual(this string value, string text) {
			return string.Equals(value, text, StringComparison.Ordinal);
		}

		public static bool IsTrue(this bool? value) {
			return value == true;
		}

		/// <summary>
		/// The date lies within both bounds (MM/dd/yyyy), inclusive; the time of day is ignored.
		/// </summary>
		public static bool IsBetween(this DateTime? value, string from, string to) {
			if (!value.HasValue) return false;
			var start = DateTime.ParseExact(from, "MM/dd/yyyy", CultureInfo.InvariantCulture);
			var end = DateTime.ParseExact(to, "MM/dd/yyyy", CultureInfo.InvariantCulture);
			return value.Value.Date >= start && value.Value.Date <= end;
		}

		public static bool IsZero(this decimal? value) {
			return value == 0m;
		}

		/// <summary>
		/// Compares the value with the sum of the others, a missing one counting as zero.
		/// </summary>
		public static bool IsLessThan(this decimal? value, params decimal?[] others) {
			return value.HasValue && value.Value < others.Sum(q => q ?? 0m);
		}

		public static bool IsGreaterThan(this decimal? value, params decimal?[] others) {
			return value.HasValue && value.Value > others.Sum(q => q ?? 0m);
		}

		public static bool IsValidState(this string value) {
			return value != null && States.Contains(value);
		}
	}
}
