using System;

namespace Garriria.RevitPlugin.Model.GarririaApiDefinitions.FourFlying
{
	/// <summary>
	/// Helper
	/// </summary>
	internal static class Value4FLext
	{
		/// <summary>
		/// Return the value associated to the language
		/// </summary>
		/// <param name="item"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static string GetValue(this IValue4FL item, string language)
		{
			// Language keys match case-insensitively, so "NL_nl" also returns the Dutch text.
			if (string.Equals("nl_NL", language, StringComparison.OrdinalIgnoreCase)) return item.nl_NL;
			if (string.Equals("fr_FR", language, StringComparison.OrdinalIgnoreCase)) return item.fr_FR;
			if (string.Equals("en_US", language, StringComparison.OrdinalIgnoreCase)) return item.en_US;

			// An unknown language gives an empty string, not null.
			return string.Empty;
		}
	}
}
