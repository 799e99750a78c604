/*
 * Turns scraped price text into a plain numeric string and formats numbers back into a display
 * price. GetValue takes the first run that starts with a digit, or strips known currency markers
 * when there is none. It then removes the thousands separator for the given nation. FormatPrice
 * picks a currency prefix from a domain-like area string and regroups the number.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MiroLix.Search
{
	/// <summary>
	/// 通貨単位
	/// </summary>
	public class Currency
	{
		/// <summary>
		/// Maps each nation to the thousands separator removed by GetValue; a nation missing from
		/// this table falls back to a comma.
		/// </summary>
		static private IDictionary<Nation, string> _sIgnoreList = new Dictionary<Nation, string>()
		{
			//国別の3桁区切り文字の除去
			{ Nation.UnitedKingdom, @"," },
			{ Nation.UnitedStates, @"," },
			{ Nation.Japan, @"," },
			{ Nation.Canada, @"," },
			{ Nation.France, @"." },
			{ Nation.Germany, @"." },
			{ Nation.India, @"," },
			{ Nation.Argentina, @"," },
			{ Nation.Australia, @"," },
			{ Nation.Austria, @"." },
			{ Nation.Belgium, @"," },
			{ Nation.Brazil, @"," },
			{ Nation.China, @"," },
			{ Nation.CzechRepublic, @"," },		//Czech Republic
			{ Nation.Denmark, @"," },
			{ Nation.Finland, @"," },
			{ Nation.Greece, @"," },
			{ Nation.HongKong, @"," },
			{ Nation.Hungary, @"," },
			{ Nation.Ireland, @"," },
			{ Nation.Italy, @"." },
			{ Nation.Korea, @"," },
			{ Nation.Malaysia, @"," },
			{ Nation.Mexico, @"," },
			{ Nation.Netherlands, @"," },
			{ Nation.NewZealand, @"," },		//New Zealand
			{ Nation.Norway, @"," },
			{ Nation.Philippines, @"," },
			{ Nation.Poland, @"," },
			{ Nation.Portugal, @"," },
			{ Nation.Russia, @"," },
			{ Nation.Singapore, @"," },
			{ Nation.Spain, @"," },
			{ Nation.Sweden, @"," },
			{ Nation.Switzerland, @"," },
			{ Nation.Taiwan, @"," },
			{ Nation.Thailand, @"," },
			{ Nation.Turkey, @"," },
			{ Nation.Vietnam, @"," }
		};

		static public string GetValue(string str, Nation nation = Nation.UnitedStates)
		{
			// Spaces are removed before matching. For "US $1,234.50" the input becomes
			// "US$1,234.50", the match is "1,234.50", and stripping "," for UnitedStates gives
			// "1234.50". For France, "1.234,50" becomes "1234,50".
			Regex _regex = new Regex(@"[0-9][0-9,\.]*");
			Match match = _regex.Match(str.Replace(" ", ""));

			// This branch is used only when the text has no digit at all, so its result is the
			// text with the listed currency markers removed and then trimmed.
			string _base = match.Success ? match.Value : (str.Replace("￥", "").
																Replace("JPY", "").
																Replace("￡", "").
																Replace("£", "").
																Replace("＄", "").
																Replace("$", "").
																Replace("€", "").
																Replace("EUR", "").
																Replace("CDN", "").
																Replace("Rs.", "").
																Trim());

			_base = _base.Replace(_sIgnoreList.ContainsKey(nation) ? _sIgnoreList[nation] : @",", "");

			return _base;
		}

		/// <summary>
		/// The area checks run in order and the first substring hit wins, so "co.jp" gives yen
		/// before "com" is tested. Any area matching none of them gets the euro sign.
		/// </summary>
		static public string FormatPrice(string value, string area)
		{
			string prefix = string.Empty;

			if (area.Contains("jp")) { prefix = @"￥"; }
			else if (area.Contains("com")) { prefix = @"＄"; }
			else if (area.Contains("uk")) { prefix = @"￡"; }
			else if (area.Contains("ca")) { prefix = @"CDN＄"; }
			else { prefix = @"€"; }
			// double.Parse uses the current culture. The "#,0.##" format adds group separators and
			// keeps at most two decimals, so 1234.567 becomes "1,234.57".
			return string.Format(@"{0} {1}", prefix, double.Parse(value).ToString(@"#,0.##"));
		}
	}
}
