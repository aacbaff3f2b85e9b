using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's texts by key, in the language chosen with SetLanguage (a name from
/// Global.arStrLangName; until then the one at Global.iLanguage).
/// Source: the TextAsset "Localization" under Resources (Resources/Localization.txt), one text a
/// line, three fields separated by tabs:
///     language&lt;TAB&gt;key&lt;TAB&gt;text
/// e.g. "English	all_ok	OK". In the text, \n stands for a line break, \t for a tab and \\ for a
/// backslash. Empty lines and lines starting with # are skipped; a later line for the same
/// language and key replaces an earlier one. A key with no text in the current language takes
/// the first language's text, and with none there comes back as the key itself.
/// </summary>
public static class LocalizationText
{
	public const string STR_RESOURCE_PATH = "Localization";

	private static readonly object lockTable = new object();
	// language -> (key -> text)
	private static Dictionary<string, Dictionary<string, string>> dicTable = null;
	private static string strLanguage = null;
	private static Dictionary<string, string> dicCurrent = null;

	public static string GetText(string key)
	{
		if (key == null)
		{
			return null;
		}

		Dictionary<string, string> dic = GetCurrent();
		string text;
		if (dic != null && dic.TryGetValue(key, out text))
		{
			return text;
		}
		// A language without a text of its own falls back to the first one's (English).
		lock (lockTable)
		{
			if (dicTable.TryGetValue(Global.arStrLangName[0], out dic) && dic.TryGetValue(key, out text))
			{
				return text;
			}
		}
		return key;
	}

	public static void SetLanguage(string languageName)
	{
		lock (lockTable)
		{
			LoadTable();
			strLanguage = languageName;
			dicCurrent = null;
			if (languageName != null)
			{
				dicTable.TryGetValue(languageName, out dicCurrent);
			}
		}
	}

	private static Dictionary<string, string> GetCurrent()
	{
		lock (lockTable)
		{
			if (strLanguage == null)
			{
				LoadTable();
				int ilang = Global.iLanguage;
				if (ilang < 0 || ilang >= Global.arStrLangName.Length)
				{
					ilang = 0;
				}
				strLanguage = Global.arStrLangName[ilang];
				dicTable.TryGetValue(strLanguage, out dicCurrent);
			}
			return dicCurrent;
		}
	}

	private static void LoadTable()
	{
		if (dicTable != null)
		{
			return;
		}

		dicTable = new Dictionary<string, Dictionary<string, string>>();

		TextAsset ta = Resources.Load<TextAsset>(STR_RESOURCE_PATH);
		if (ta == null || string.IsNullOrEmpty(ta.text))
		{
			return;
		}

		string[] arlines = ta.text.Split('\n');
		for (int i = 0; i < arlines.Length; i++)
		{
			string line = arlines[i].TrimEnd('\r');
			if (line.Length == 0 || line[0] == '#')
			{
				continue;
			}

			int itab1 = line.IndexOf('\t');
			if (itab1 <= 0)
			{
				continue;
			}
			int itab2 = line.IndexOf('\t', itab1 + 1);
			if (itab2 <= itab1 + 1)
			{
				continue;
			}

			string lang = line.Substring(0, itab1);
			string key = line.Substring(itab1 + 1, itab2 - itab1 - 1);
			string text = Unescape(line.Substring(itab2 + 1));

			Dictionary<string, string> dic;
			if (!dicTable.TryGetValue(lang, out dic))
			{
				dic = new Dictionary<string, string>();
				dicTable.Add(lang, dic);
			}
			dic[key] = text;
		}
	}

	private static string Unescape(string s)
	{
		if (s.IndexOf('\\') < 0)
		{
			return s;
		}

		System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			if (c == '\\' && i + 1 < s.Length)
			{
				char n = s[i + 1];
				if (n == 'n') { sb.Append('\n'); i++; continue; }
				if (n == 't') { sb.Append('\t'); i++; continue; }
				if (n == '\\') { sb.Append('\\'); i++; continue; }
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
