// Stand-in for I2 Localization: LocalizationManager, with the terms read from the text asset "I2Languages".
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	/// <summary>
	/// Holds the languages and terms and the current language. The data is the CSV text asset
	/// "I2Languages": a header row "Key,Language [code],..." and one row per term. A term that is
	/// missing, or has no text in the current language, translates to an empty string.
	/// </summary>
	public static class LocalizationManager
	{
		const string SavedLanguageKey = "I2 Language";

		static List<string> s_names;
		static List<string> s_codes;
		static Dictionary<string, string[]> s_terms;
		static int s_current = -1;

		public static string CurrentLanguage
		{
			get { Load(); return s_current < 0 ? string.Empty : s_names[s_current]; }
			set
			{
				Load();
				int index = IndexOf(value, true);
				if (index < 0)
					return;
				s_current = index;
				PlayerPrefs.SetString(SavedLanguageKey, s_names[index]);
				LocalizeAll();
			}
		}

		/// <summary>The code given in brackets in the language's header, or null.</summary>
		public static string CurrentLanguageCode
		{
			get { Load(); return s_current < 0 ? null : s_codes[s_current]; }
		}

		public static bool HasLanguage(string language, bool allowDiscardingRegion = true, bool initialize = true)
		{
			Load();
			return IndexOf(language, allowDiscardingRegion) >= 0;
		}

		public static string GetTermTranslation(string term, bool fixForRTL = true, int maxLineLengthForRTL = 0)
		{
			Load();
			string[] texts;
			if (s_current < 0 || string.IsNullOrEmpty(term) || !s_terms.TryGetValue(term, out texts))
				return string.Empty;
			return s_current < texts.Length ? texts[s_current] : string.Empty;
		}

		/// <summary>Forgets the chosen language and goes back to the device's one (else the first).</summary>
		public static void ResetLanguage()
		{
			Load();
			PlayerPrefs.DeleteKey(SavedLanguageKey);
			s_current = DefaultLanguage();
			LocalizeAll();
		}

		/// <summary>Localizes every Localize component in the loaded scenes again.</summary>
		public static void LocalizeAll()
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
				localize.OnLocalize();
		}

		static int DefaultLanguage()
		{
			int index = IndexOf(PlayerPrefs.GetString(SavedLanguageKey, string.Empty), false);
			if (index < 0)
				index = IndexOf(Application.systemLanguage.ToString(), true);
			if (index < 0 && s_names.Count > 0)
				index = 0;
			return index;
		}

		static int IndexOf(string language, bool allowDiscardingRegion)
		{
			if (string.IsNullOrEmpty(language))
				return -1;
			for (int i = 0; i < s_names.Count; i++)
				if (string.Equals(s_names[i], language, StringComparison.OrdinalIgnoreCase))
					return i;
			if (allowDiscardingRegion)
				for (int i = 0; i < s_names.Count; i++)
					if (string.Equals(WithoutRegion(s_names[i]), WithoutRegion(language), StringComparison.OrdinalIgnoreCase))
						return i;
			return -1;
		}

		/// <summary>"English (Canada)" gives "English".</summary>
		static string WithoutRegion(string language)
		{
			int cut = language.IndexOf('(');
			return (cut < 0 ? language : language.Substring(0, cut)).Trim();
		}

		static void Load()
		{
			if (s_names != null)
				return;
			s_names = new List<string>();
			s_codes = new List<string>();
			s_terms = new Dictionary<string, string[]>();
			TextAsset asset = Resources.Load<TextAsset>("I2Languages");
			List<List<string>> rows = asset == null ? new List<List<string>>() : ParseCsv(asset.text);
			if (rows.Count > 0)
			{
				for (int c = 1; c < rows[0].Count; c++)
				{
					string header = rows[0][c].Trim();
					int open = header.IndexOf('[');
					int close = header.IndexOf(']');
					bool hasCode = open >= 0 && close > open;
					s_names.Add(hasCode ? header.Substring(0, open).Trim() : header);
					s_codes.Add(hasCode ? header.Substring(open + 1, close - open - 1).Trim() : null);
				}
			}
			for (int r = 1; r < rows.Count; r++)
			{
				List<string> row = rows[r];
				if (row.Count == 0 || row[0].Length == 0)
					continue;
				string[] texts = new string[s_names.Count];
				for (int c = 0; c < texts.Length; c++)
					texts[c] = c + 1 < row.Count ? row[c + 1] : string.Empty;
				s_terms[row[0]] = texts;
			}
			s_current = DefaultLanguage();
		}

		/// <summary>Comma separated, fields may be quoted ("" for a quote, line breaks inside quotes).</summary>
		static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch != '"')
						field.Append(ch);
					else if (i + 1 < text.Length && text[i + 1] == '"')
						field.Append(text[++i]);
					else
						quoted = false;
				}
				else if (ch == '"')
					quoted = true;
				else if (ch == ',')
				{
					row.Add(field.ToString());
					field.Length = 0;
				}
				else if (ch == '\n' || ch == '\r')
				{
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					row.Add(field.ToString());
					field.Length = 0;
					rows.Add(row);
					row = new List<string>();
				}
				else
					field.Append(ch);
			}
			if (field.Length > 0 || row.Count > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}
}
