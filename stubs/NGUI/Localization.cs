// Stand-in for NGUI's Localization (NGUI 2.x): "KEY = Value" language files from `languages` or Resources; a missing key returns the key.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
    public TextAsset[] languages;

    Dictionary<string, string> mDictionary = new Dictionary<string, string>();
    string mLanguage;

    public string currentLanguage
    {
        get { return mLanguage; }
        set
        {
            if (mLanguage == value) return;
            if (string.IsNullOrEmpty(value))
            {
                mLanguage = value;
                mDictionary.Clear();
                return;
            }
            TextAsset asset = null;
            if (languages != null)
                foreach (TextAsset ta in languages)
                    if (ta != null && ta.name == value) { asset = ta; break; }
            if (asset == null) asset = Resources.Load(value, typeof(TextAsset)) as TextAsset;
            // A language with no asset leaves the current language and its dictionary in place in
            // this stub, where NGUI clears the dictionary.
            if (asset == null) return;
            mLanguage = value;
            mDictionary = Parse(asset.text);
            UIRoot.Broadcast("OnLocalize", this);
        }
    }

    public string Get(string key)
    {
        string val;
        if (key != null && mDictionary.TryGetValue(key, out val)) return val;
        return key;
    }

    static Dictionary<string, string> Parse(string text)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(text)) return dict;
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            string key = line.Substring(0, eq).Trim();
            if (key.Length > 0) dict[key] = line.Substring(eq + 1).Trim();
        }
        return dict;
    }
}
