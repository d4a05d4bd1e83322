// Stand-in for the localisation package (Language, LanguageCode): strings read from plain text files, one per language.
// Data: Application.dataPath/Resources/Languages/<CODE>.txt (CODE a LanguageCode, e.g. EN.txt), one entry per line:
//   sheet|key=value
// The sheet ends at the first '|', the key at the first '=' after it; "\n" in a value is a line break.
// Blank lines and lines starting with "//" are skipped. A key missing from the sheet gives "#!#key#!#".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum LanguageCode { Invalid, DEFAULT, EN, DE, FR, ES, IT, PT, NL, PL, RU, UK, CS, HU, SV, DA, NO, FI, TR, JA, KO, ZH }

public static class Language
{
    private static LanguageCode current = LanguageCode.EN;
    private static Dictionary<string, string> entries;

    private static string Folder => Path.Combine(Application.dataPath, "Resources", "Languages");

    public static string[] GetLanguages()
    {
        if (!Directory.Exists(Folder))
            return new string[0];
        return Directory.GetFiles(Folder, "*.txt")
            .Select(Path.GetFileNameWithoutExtension)
            .Where(name => Parse(name) != LanguageCode.Invalid)
            .OrderBy(name => name, StringComparer.Ordinal)
            .ToArray();
    }

    public static LanguageCode CurrentLanguage() => current;

    public static void SwitchLanguage(string code)
    {
        LanguageCode language = Parse(code);
        if (language == LanguageCode.Invalid || !GetLanguages().Contains(language.ToString()))
            return;
        current = language;
        entries = null;
    }

    public static string Get(string key, string sheet)
    {
        if (entries == null)
            entries = Load(current);
        return entries.TryGetValue(sheet + "|" + key, out string value) ? value : "#!#" + key + "#!#";
    }

    private static LanguageCode Parse(string code) =>
        Enum.TryParse(code, out LanguageCode language) && language != LanguageCode.DEFAULT && Enum.IsDefined(language)
            ? language : LanguageCode.Invalid;

    private static Dictionary<string, string> Load(LanguageCode language)
    {
        var result = new Dictionary<string, string>();
        string file = Path.Combine(Folder, language + ".txt");
        if (!File.Exists(file))
            return result;
        foreach (string line in File.ReadAllLines(file))
        {
            int bar = line.IndexOf('|');
            int equals = bar < 0 ? -1 : line.IndexOf('=', bar);
            if (line.StartsWith("//") || equals < 0)
                continue;
            result[line.Substring(0, equals)] = line.Substring(equals + 1).Replace("\\n", "\n");
        }
        return result;
    }
}
