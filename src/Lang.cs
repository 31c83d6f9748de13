using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's texts, looked up by key. They ship as one English data file, Resources/Lang.txt, of
/// KEY=Text lines ("\n" in a text is a line break); other languages fall back to English.
/// </summary>
public static class Lang
{
    public enum Language { English, French, German, Italian, Portuguese, Spanish, Arabic, Chinese, Japanese, Korean, Russian }

    /// <summary>The language the UI is shown in; it follows the system language.</summary>
    public static Language LANGUAGE = SystemLanguage();

    static Dictionary<string, string> s_Texts;

    /// <summary>
    /// Called every frame, so a change of the system language while the app runs is picked up.
    /// </summary>
    public static void Update()
    {
        LANGUAGE = SystemLanguage();
    }

    /// <summary>
    /// The text for the key, or the key itself when the data file has no such line.
    /// </summary>
    public static string Get(string key)
    {
        if (s_Texts == null) s_Texts = Load();
        return s_Texts.TryGetValue(key, out string text) ? text : key;
    }

    static Language SystemLanguage()
    {
        // The engine has ChineseSimplified and ChineseTraditional besides Chinese; all are Chinese here.
        string name = Application.systemLanguage.ToString();
        if (name.StartsWith("Chinese")) name = "Chinese";
        return Enum.TryParse(name, out Language language) ? language : Language.English;
    }

    static Dictionary<string, string> Load()
    {
        var texts = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>("Lang");
        if (asset == null)
        {
            Debug.LogError("Lang: Resources/Lang.txt is missing");
            return texts;
        }

        // Blank lines and lines starting with # are skipped.
        foreach (string line in asset.text.Split('\n'))
        {
            string trimmed = line.Trim();
            int split = trimmed.IndexOf('=');
            if (trimmed.Length == 0 || trimmed[0] == '#' || split < 1) continue;
            texts[trimmed.Substring(0, split).Trim()] = trimmed.Substring(split + 1).Trim().Replace("\\n", "\n");
        }
        return texts;
    }
}
