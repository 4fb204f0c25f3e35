/*
 * Finds a CultureInfo for an ISO 4217 currency code so store prices can be formatted. There are
 * two routes. One builds a culture from a fixed table of culture identifiers and checks that the
 * runtime gives it the expected name. The other searches every culture the runtime reports for a
 * region using that currency. Both return null when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Billing
{
	public class InAppPriceFormatter
	{
		public class CultureData
		{
			public CultureData(int code, string iso4217, string name)
			{
				this.Code = code;
				this.ISO4217 = iso4217;
				this.Name = name;
			}

			public int Code { get; private set; }
			public String ISO4217 { get; private set; }
			public String Name { get; private set; }
		}

		/// <summary>
		/// Keyed by currency code. Code is passed to CultureInfo(int), and Name is the culture name
		/// that result must report.
		/// </summary>
		private static readonly Dictionary <String, CultureData> GeneratedCultures = new Dictionary <string, CultureData>()
		{
			{"HKD", new CultureData(3076, "HKD", "zh-HK")},
			{"EUR", new CultureData(1031, "EUR", "de-DE")},
			{"USD", new CultureData(1033, "USD", "en-US")},
			{"HRK", new CultureData(1050, "HRK", "hr-HR")},
			{"HUF", new CultureData(1038, "HUF", "hu-HU")},
			{"IDR", new CultureData(1057, "IDR", "id-ID")},
			{"ILS", new CultureData(1037, "ILS", "he-IL")},
			{"ZAR", new CultureData(1078, "ZAR", "af-ZA")},
			{"AUD", new CultureData(3081, "AUD", "en-AU")},
			{"RON", new CultureData(1048, "RON", "ro-RO")},
			{"RUB", new CultureData(1049, "RUB", "ru-RU")},
			{"BGN", new CultureData(1026, "BGN", "bg-BG")},
			{"JPY", new CultureData(1041, "JPY", "ja-JP")},
			{"BRL", new CultureData(1046, "BRL", "pt-BR")},
			{"SEK", new CultureData(1053, "SEK", "sv-SE")},
			{"SGD", new CultureData(4100, "SGD", "zh-SG")},
			{"CAD", new CultureData(4105, "CAD", "en-CA")},
			{"CHF", new CultureData(2055, "CHF", "de-CH")},
			{"KRW", new CultureData(1042, "KRW", "ko-KR")},
			{"CLP", new CultureData(13322, "CLP", "es-CL")},
			{"CNY", new CultureData(2052, "CNY", "zh-CN")},
			{"COP", new CultureData(9226, "COP", "es-CO")},
			{"THB", new CultureData(1054, "THB", "th-TH")},
			{"CZK", new CultureData(1029, "CZK", "cs-CZ")},
			{"TRY", new CultureData(1055, "TRY", "tr-TR")},
			{"TWD", new CultureData(1028, "TWD", "zh-TW")},
			{"DKK", new CultureData(1030, "DKK", "da-DK")},
			{"MXN", new CultureData(2058, "MXN", "es-MX")},
			{"VND", new CultureData(1066, "VND", "vi-VN")},
			{"NOK", new CultureData(2068, "NOK", "nn-NO")},
			{"NZD", new CultureData(5129, "NZD", "en-NZ")},
			{"GBP", new CultureData(2057, "GBP", "en-GB")},
			{"PEN", new CultureData(10250, "PEN", "es-PE")},
			{"PHP", new CultureData(13321, "PHP", "en-PH")},
			{"PLN", new CultureData(1045, "PLN", "pl-PL")},
		};

		/// <summary>
		/// Constructing a RegionInfo throws for cultures that have no region, such as neutral ones;
		/// those pairs get a null region and are filtered out. The sequence is lazy and rebuilt on
		/// each enumeration.
		/// </summary>
		public static IEnumerable <KeyValuePair <CultureInfo, RegionInfo>> GetCultures()
		{
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);

			return cultures
				.Select(culture =>
				{
					RegionInfo regionInfo = null;
					try
					{
						regionInfo = new RegionInfo(culture.LCID);
					}
					catch
					{
					}

					return new KeyValuePair <CultureInfo, RegionInfo>(culture, regionInfo);
				})
				.Where(pair => pair.Value != null);
		}

		/// <summary>
		/// Returns null for codes not in the table. Construction failures and name mismatches are
		/// logged as warnings rather than thrown.
		/// </summary>
		public static CultureInfo GetGeneratedCultureByISO4217(string iso4217code)
		{
			if (!GeneratedCultures.ContainsKey(iso4217code))
			{
				return null;
			}

			CultureInfo result = null;
			try
			{
				CultureData data = GeneratedCultures[iso4217code];

				result = new CultureInfo(data.Code);
				// Guards against the runtime resolving the identifier to a different culture than
				// the table expects.
				if (!string.Equals(result.Name, data.Name, StringComparison.InvariantCulture))
				{
					throw new Exception("Culture generated, but name is invalid: " + result.Name + " " + data.Name);
				}
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Failed to get runtime culture: " + ex.Message);
			}

			return result;
		}

		/// <summary>
		/// The comparison ignores case. Many cultures can share one currency, such as EUR, so the
		/// first match in the runtime's ordering wins.
		/// </summary>
		public static CultureInfo SearchCultureByISO4217(string iso4217code)
		{
			CultureInfo result = null;

			var infoPairs = GetCultures();
			var relatedPairs = infoPairs.Where(r => string.Equals(r.Value.ISOCurrencySymbol, iso4217code, StringComparison.InvariantCultureIgnoreCase));
			if (relatedPairs.Any())
			{
				result = relatedPairs.First().Key;
			}

			return result;
		}
	}
}
