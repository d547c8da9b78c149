using System;
using System.Collections.Generic;

namespace LanmeRo.DancerProfile
{
	public static class CountryDatabase
	{
		/// <summary>
		/// One table row. The dictionary holds it by value, so reading Countries[id] hands back a
		/// copy. Editing that copy leaves the stored entry unchanged; to change a row, assign a
		/// whole new CountryEntry to the key.
		/// </summary>
		public struct CountryEntry
		{
			/// <summary>
			/// Human-readable label. Neither lookup method reads it.
			/// </summary>
			public string Name;

			/// <summary>
			/// The only field the lookups use. It becomes the last segment of the flag URI and is
			/// the string FindCountryCode matches against. Most entries hold two uppercase letters,
			/// but the fallback entry holds a longer value, so code that reads it should not assume
			/// a fixed length.
			/// </summary>
			public string Code;
		}

		/// <summary>
		/// Shared by both lookup methods and read fresh on every call. Whatever it holds at that
		/// moment decides every result, including what FindCountryCode can return. The static
		/// constructor assigns it before any other member of the class can run.
		/// </summary>
		public static Dictionary<int, CountryEntry> Countries;

		/// <summary>
		/// Runs once, the first time the class is touched, and builds the whole table before any
		/// lookup. Add throws on a duplicate key, and an exception here fails the type's
		/// initialization. After that, every use of the class throws TypeInitializationException,
		/// so a new entry must use an id not already present.
		/// </summary>
		static CountryDatabase()
		{
			// The table is filled in a local and only published to Countries at the end. Lookups
			// never see a half-built table.
			Dictionary<int, CountryEntry> dictionary = new Dictionary<int, CountryEntry>();
			// Keys are arbitrary integers with gaps between them, and the insertion order has no
			// meaning. Each lookup goes by key or by Code, never by position.
			dictionary.Add(8521, new CountryEntry
			{
				Name = "United States",
				Code = "US"
			});
			dictionary.Add(8399, new CountryEntry
			{
				Name = "France",
				Code = "FR"
			});
			dictionary.Add(8459, new CountryEntry
			{
				Name = "Italy",
				Code = "IT"
			});
			dictionary.Add(8758, new CountryEntry
			{
				Name = "United Kingdom",
				Code = "GB"
			});
			dictionary.Add(8422, new CountryEntry
			{
				Name = "Canada",
				Code = "CA"
			});
			dictionary.Add(8438, new CountryEntry
			{
				Name = "Spain",
				Code = "ES"
			});
			dictionary.Add(8429, new CountryEntry
			{
				Name = "Germany",
				Code = "DE"
			});
			dictionary.Add(8490, new CountryEntry
			{
				Name = "Netherlands",
				Code = "NL"
			});
			dictionary.Add(8483, new CountryEntry
			{
				Name = "Mexico",
				Code = "MX"
			});
			dictionary.Add(8413, new CountryEntry
			{
				Name = "Belgium",
				Code = "BE"
			});
			dictionary.Add(8418, new CountryEntry
			{
				Name = "Brazil",
				Code = "BR"
			});
			dictionary.Add(8424, new CountryEntry
			{
				Name = "Chile",
				Code = "CL"
			});
			dictionary.Add(8408, new CountryEntry
			{
				Name = "Australia",
				Code = "AU"
			});
			dictionary.Add(8829, new CountryEntry
			{
				Name = "Switzerland",
				Code = "CH"
			});
			dictionary.Add(8431, new CountryEntry
			{
				Name = "Denmark",
				Code = "DK"
			});
			dictionary.Add(8434, new CountryEntry
			{
				Name = "Ecuador",
				Code = "EC"
			});
			dictionary.Add(8461, new CountryEntry
			{
				Name = "Jamaica",
				Code = "JM"
			});
			dictionary.Add(8421, new CountryEntry
			{
				Name = "Belize",
				Code = "BZ"
			});
			dictionary.Add(8462, new CountryEntry
			{
				Name = "Jordan",
				Code = "JO"
			});
			dictionary.Add(8435, new CountryEntry
			{
				Name = "Estonia",
				Code = "EE"
			});
			dictionary.Add(8463, new CountryEntry
			{
				Name = "Japan",
				Code = "JP"
			});
			dictionary.Add(8411, new CountryEntry
			{
				Name = "Bosnia and Herzegovina",
				Code = "BA"
			});
			dictionary.Add(8464, new CountryEntry
			{
				Name = "Saint Kitts and Nevis",
				Code = "KN"
			});
			dictionary.Add(8436, new CountryEntry
			{
				Name = "Egypt",
				Code = "EG"
			});
			dictionary.Add(8465, new CountryEntry
			{
				Name = "South Korea",
				Code = "KR"
			});
			dictionary.Add(8402, new CountryEntry
			{
				Name = "Austria",
				Code = "AT"
			});
			dictionary.Add(8466, new CountryEntry
			{
				Name = "Kuwait",
				Code = "KW"
			});
			dictionary.Add(8437, new CountryEntry
			{
				Name = "Eritrea",
				Code = "ER"
			});
			dictionary.Add(8467, new CountryEntry
			{
				Name = "Cayman Islands",
				Code = "KY"
			});
			dictionary.Add(8415, new CountryEntry
			{
				Name = "Bahrain",
				Code = "BH"
			});
			dictionary.Add(8468, new CountryEntry
			{
				Name = "Saint Lucia",
				Code = "LC"
			});
			dictionary.Add(8409, new CountryEntry
			{
				Name = "Aruba",
				Code = "AW"
			});
			dictionary.Add(8469, new CountryEntry
			{
				Name = "Liechtenstein",
				Code = "LI"
			});
			dictionary.Add(8423, new CountryEntry
			{
				Name = "China",
				Code = "CN"
			});
			dictionary.Add(8470, new CountryEntry
			{
				Name = "Lesotho",
				Code = "LS"
			});
			dictionary.Add(8439, new CountryEntry
			{
				Name = "Finland",
				Code = "FI"
			});
			dictionary.Add(8471, new CountryEntry
			{
				Name = "Lithuania",
				Code = "LT"
			});
			dictionary.Add(8401, new CountryEntry
			{
				Name = "Andorra",
				Code = "AD"
			});
			dictionary.Add(8472, new CountryEntry
			{
				Name = "Luxembourg",
				Code = "LU"
			});
			dictionary.Add(8440, new CountryEntry
			{
				Name = "French Guiana",
				Code = "GF"
			});
			dictionary.Add(8473, new CountryEntry
			{
				Name = "Latvia",
				Code = "LV"
			});
			dictionary.Add(8433, new CountryEntry
			{
				Name = "Dominican Republic",
				Code = "DO"
			});
			dictionary.Add(8474, new CountryEntry
			{
				Name = "Monaco",
				Code = "MC"
			});
			dictionary.Add(8441, new CountryEntry
			{
				Name = "Grenada",
				Code = "GD"
			});
			dictionary.Add(8475, new CountryEntry
			{
				Name = "Montenegro",
				Code = "ME"
			});
			dictionary.Add(8416, new CountryEntry
			{
				Name = "Bermuda",
				Code = "BM"
			});
			dictionary.Add(8476, new CountryEntry
			{
				Name = "Macedonia",
				Code = "MK"
			});
			dictionary.Add(8442, new CountryEntry
			{
				Name = "Guernsey",
				Code = "GG"
			});
			dictionary.Add(8477, new CountryEntry
			{
				Name = "Mali",
				Code = "ML"
			});
			dictionary.Add(8425, new CountryEntry
			{
				Name = "Colombia",
				Code = "CO"
			});
			dictionary.Add(8478, new CountryEntry
			{
				Name = "Macao",
				Code = "MO"
			});
			dictionary.Add(8443, new CountryEntry
			{
				Name = "Ghana",
				Code = "GH"
			});
			dictionary.Add(8479, new CountryEntry
			{
				Name = "Martinique",
				Code = "MQ"
			});
			dictionary.Add(8412, new CountryEntry
			{
				Name = "Barbados",
				Code = "BB"
			});
			dictionary.Add(8480, new CountryEntry
			{
				Name = "Mauritania",
				Code = "MR"
			});
			dictionary.Add(8510, new CountryEntry
			{
				Name = "San Marino",
				Code = "SM"
			});
			dictionary.Add(8481, new CountryEntry
			{
				Name = "Montserrat",
				Code = "MS"
			});
			dictionary.Add(8426, new CountryEntry
			{
				Name = "Costa Rica",
				Code = "CR"
			});
			dictionary.Add(8482, new CountryEntry
			{
				Name = "Malta",
				Code = "MT"
			});
			dictionary.Add(8445, new CountryEntry
			{
				Name = "Guadeloupe",
				Code = "GP"
			});
			dictionary.Add(8457, new CountryEntry
			{
				Name = "India",
				Code = "IN"
			});
			dictionary.Add(8417, new CountryEntry
			{
				Name = "Bolivia",
				Code = "BO"
			});
			dictionary.Add(8484, new CountryEntry
			{
				Name = "Malaysia",
				Code = "MY"
			});
			dictionary.Add(8446, new CountryEntry
			{
				Name = "Greece",
				Code = "GR"
			});
			dictionary.Add(8485, new CountryEntry
			{
				Name = "Mozambique",
				Code = "MZ"
			});
			dictionary.Add(8427, new CountryEntry
			{
				Name = "Cyprus",
				Code = "CY"
			});
			dictionary.Add(8486, new CountryEntry
			{
				Name = "Namibia",
				Code = "NA"
			});
			dictionary.Add(8447, new CountryEntry
			{
				Name = "Guatemala",
				Code = "GT"
			});
			dictionary.Add(8487, new CountryEntry
			{
				Name = "Niger",
				Code = "NE"
			});
			dictionary.Add(8410, new CountryEntry
			{
				Name = "Azerbaijan",
				Code = "AZ"
			});
			dictionary.Add(8488, new CountryEntry
			{
				Name = "Nigeria",
				Code = "NG"
			});
			dictionary.Add(8448, new CountryEntry
			{
				Name = "Guyana",
				Code = "GY"
			});
			dictionary.Add(8489, new CountryEntry
			{
				Name = "Nicaragua",
				Code = "NI"
			});
			dictionary.Add(8428, new CountryEntry
			{
				Name = "Czech Republic",
				Code = "CZ"
			});
			dictionary.Add(8432, new CountryEntry
			{
				Name = "Dominica",
				Code = "DM"
			});
			dictionary.Add(8449, new CountryEntry
			{
				Name = "Hong Kong",
				Code = "HK"
			});
			dictionary.Add(8491, new CountryEntry
			{
				Name = "Norway",
				Code = "NO"
			});
			dictionary.Add(8458, new CountryEntry
			{
				Name = "Iceland",
				Code = "IS"
			});
			dictionary.Add(8492, new CountryEntry
			{
				Name = "New Zealand",
				Code = "NZ"
			});
			dictionary.Add(8450, new CountryEntry
			{
				Name = "Honduras",
				Code = "HN"
			});
			dictionary.Add(8493, new CountryEntry
			{
				Name = "Oman",
				Code = "OM"
			});
			dictionary.Add(8831, new CountryEntry
			{
				Name = "Netherlands Antilles",
				Code = "AN"
			});
			dictionary.Add(8494, new CountryEntry
			{
				Name = "Panama",
				Code = "PA"
			});
			dictionary.Add(8451, new CountryEntry
			{
				Name = "Croatia",
				Code = "HR"
			});
			dictionary.Add(8495, new CountryEntry
			{
				Name = "Peru",
				Code = "PE"
			});
			dictionary.Add(8420, new CountryEntry
			{
				Name = "Botswana",
				Code = "BW"
			});
			dictionary.Add(8496, new CountryEntry
			{
				Name = "Philippines",
				Code = "PH"
			});
			dictionary.Add(8452, new CountryEntry
			{
				Name = "Haiti",
				Code = "HT"
			});
			dictionary.Add(8497, new CountryEntry
			{
				Name = "Poland",
				Code = "PL"
			});
			dictionary.Add(8511, new CountryEntry
			{
				Name = "Somalia",
				Code = "SO"
			});
			dictionary.Add(8504, new CountryEntry
			{
				Name = "Saudi Arabia",
				Code = "SA"
			});
			dictionary.Add(8512, new CountryEntry
			{
				Name = "Suriname",
				Code = "SR"
			});
			dictionary.Add(8430, new CountryEntry
			{
				Name = "Djibouti",
				Code = "DJ"
			});
			dictionary.Add(8498, new CountryEntry
			{
				Name = "Portugal",
				Code = "PT"
			});
			dictionary.Add(8513, new CountryEntry
			{
				Name = "El Salvador",
				Code = "SV"
			});
			dictionary.Add(8505, new CountryEntry
			{
				Name = "Sudan",
				Code = "SD"
			});
			dictionary.Add(8514, new CountryEntry
			{
				Name = "Syrian Arab Republic",
				Code = "SY"
			});
			dictionary.Add(8453, new CountryEntry
			{
				Name = "Hungary",
				Code = "HU"
			});
			dictionary.Add(8499, new CountryEntry
			{
				Name = "Paraguay",
				Code = "PY"
			});
			dictionary.Add(8460, new CountryEntry
			{
				Name = "Jersey",
				Code = "JE"
			});
			dictionary.Add(8506, new CountryEntry
			{
				Name = "Sweden",
				Code = "SE"
			});
			dictionary.Add(8419, new CountryEntry
			{
				Name = "Bahamas",
				Code = "BS"
			});
			dictionary.Add(8500, new CountryEntry
			{
				Name = "Qatar",
				Code = "QA"
			});
			dictionary.Add(8520, new CountryEntry
			{
				Name = "Trinidad and Tobago",
				Code = "TT"
			});
			dictionary.Add(8524, new CountryEntry
			{
				Name = "Saint Vincent and the Grenadines",
				Code = "VC"
			});
			dictionary.Add(8522, new CountryEntry
			{
				Name = "Uruguay",
				Code = "UY"
			});
			dictionary.Add(8525, new CountryEntry
			{
				Name = "Venezuela",
				Code = "VE"
			});
			dictionary.Add(8528, new CountryEntry
			{
				Name = "United States Virgin Islands",
				Code = "VI"
			});
			dictionary.Add(8529, new CountryEntry
			{
				Name = "South Africa",
				Code = "ZA"
			});
			dictionary.Add(8530, new CountryEntry
			{
				Name = "Zambia",
				Code = "ZM"
			});
			dictionary.Add(8531, new CountryEntry
			{
				Name = "Zimbabwe",
				Code = "ZW"
			});
			dictionary.Add(8404, new CountryEntry
			{
				Name = "Argentina",
				Code = "AR"
			});
			dictionary.Add(8526, new CountryEntry
			{
				Name = "Turks and Caicos Islands",
				Code = "TC"
			});
			dictionary.Add(8523, new CountryEntry
			{
				Name = "Holy See (Vatican City State)",
				Code = "VA"
			});
			dictionary.Add(8405, new CountryEntry
			{
				Name = "Anguilla",
				Code = "AI"
			});
			dictionary.Add(8507, new CountryEntry
			{
				Name = "Singapore",
				Code = "SG"
			});
			dictionary.Add(8454, new CountryEntry
			{
				Name = "Indonesia",
				Code = "ID"
			});
			dictionary.Add(8501, new CountryEntry
			{
				Name = "Romania",
				Code = "RO"
			});
			dictionary.Add(8517, new CountryEntry
			{
				Name = "Chad",
				Code = "TD"
			});
			dictionary.Add(8508, new CountryEntry
			{
				Name = "Slovenia",
				Code = "SI"
			});
			dictionary.Add(8414, new CountryEntry
			{
				Name = "Bulgaria",
				Code = "BG"
			});
			dictionary.Add(8502, new CountryEntry
			{
				Name = "Serbia",
				Code = "RS"
			});
			dictionary.Add(8518, new CountryEntry
			{
				Name = "Thailand",
				Code = "TH"
			});
			dictionary.Add(8509, new CountryEntry
			{
				Name = "Slovakia",
				Code = "SK"
			});
			dictionary.Add(8455, new CountryEntry
			{
				Name = "Ireland",
				Code = "IE"
			});
			dictionary.Add(8503, new CountryEntry
			{
				Name = "Russian Federation",
				Code = "RU"
			});
			dictionary.Add(8519, new CountryEntry
			{
				Name = "Turkey",
				Code = "TR"
			});
			dictionary.Add(8407, new CountryEntry
			{
				Name = "Angola",
				Code = "AO"
			});
			dictionary.Add(8403, new CountryEntry
			{
				Name = "Antigua and Barbuda",
				Code = "AG"
			});
			dictionary.Add(8406, new CountryEntry
			{
				Name = "Albania",
				Code = "AL"
			});
			dictionary.Add(8830, new CountryEntry
			{
				Name = "United Arab Emirates",
				Code = "AE"
			});
			dictionary.Add(8833, new CountryEntry
			{
				Name = "British Virgin Islands",
				Code = "VG"
			});
			dictionary.Add(8515, new CountryEntry
			{
				Name = "Swaziland",
				Code = "SZ"
			});
			// These ids sit outside the range used by most entries. Lookups treat them like any
			// other key, so their distance from the rest changes nothing.
			dictionary.Add(11863, new CountryEntry
			{
				Name = "Israel",
				Code = "IL"
			});
			dictionary.Add(11864, new CountryEntry
			{
				Name = "Lebanon",
				Code = "LB"
			});
			dictionary.Add(11865, new CountryEntry
			{
				Name = "Ukraine",
				Code = "UA"
			});
			// The fallback entry, reached by both methods. FindCountryCode returns this key when
			// nothing matches, and GetFlagUri redirects id 8516 here. Removing it or changing its
			// key means unmatched codes get an id with no entry, and GetFlagUri then returns an
			// empty string for it.
			dictionary.Add(9627, new CountryEntry
			{
				Name = "Valdemex",
				Code = "VALLARA"
			});
			// Publishing the finished table in one assignment keeps the table complete whenever a
			// lookup reads it.
			Countries = dictionary;
		}

		public static string GetFlagUri(int countryId)
		{
			if (countryId == 8516)
				countryId = 9627;
			// Checked before indexing because the Countries indexer throws KeyNotFoundException on
			// a missing key.
			if (!Countries.ContainsKey(countryId))
			{
				return string.Empty;
			}
			return "local://Flags/" + Countries[countryId].Code;
		}

		/// <summary>
		/// Reverse lookup from code to id. It always returns an id and never signals failure,
		/// because a miss returns the fallback id. A caller cannot tell a real match on "VALLARA"
		/// apart from no match at all.
		/// </summary>
		public static int FindCountryCode(string isoRegionName)
		{
			// Linear scan over every entry, so the cost grows with the table. If two entries ever
			// shared a Code, which key is returned would depend on the dictionary's enumeration
			// order.
			foreach (KeyValuePair<int, CountryEntry> country in Countries)
			{
				// String == is an ordinal, case-sensitive comparison. "FR" returns 8399, while
				// "fr" or " FR" find nothing and fall through to the fallback. A null argument
				// matches no entry, since every stored Code is non-null, and also ends at the
				// fallback.
				if (country.Value.Code == isoRegionName)
				{
					return country.Key;
				}
			}
			// Returned for any code not in the table. It is the key of the fallback entry, so
			// passing the result to GetFlagUri still produces a flag URI rather than an empty
			// string.
			return 9627;
		}
	}
}
