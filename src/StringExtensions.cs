// String helpers used across the game.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

public static class StringExtensions
{
	//-------------------------------------------------------------
	// At most max characters; a cut string ends with suffix.
	public static string Clamp(this string s, int max, string suffix = "")
	{
		return s.Length <= max ? s : s.Substring(0, max) + suffix;
	}

	//-------------------------------------------------------------
	// MD5 of the UTF-8 bytes as lower-case hex.
	public static string md5(this string s)
	{
		using (MD5 hasher = MD5.Create())
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in hasher.ComputeHash(Encoding.UTF8.GetBytes(s)))
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}

	//-------------------------------------------------------------
	// Facebook ids are all digits; game ids (e-mail, user names) are not.
	public static bool IsFbId(this string s)
	{
		if (string.IsNullOrEmpty(s))
			return false;
		foreach (char c in s)
			if (!char.IsDigit(c))
				return false;
		return true;
	}

	//-------------------------------------------------------------
	// A date from the server: seconds since 1970 (UTC), or a date text.
	public static DateTime ToDateTime(this string s)
	{
		long seconds;
		if (long.TryParse(s, out seconds))
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
		return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
	}

	//-------------------------------------------------------------
	public static string ToEscapeURL(this string s)
	{
		return Uri.EscapeDataString(s);
	}

	//-------------------------------------------------------------
	// Throws on a non-number, so GetFieldValue falls back to its default.
	public static int ToInt(this string s)
	{
		return int.Parse(s, CultureInfo.InvariantCulture);
	}
}
