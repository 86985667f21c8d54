/*
 * Keeps one case-insensitive key-to-text dictionary for the current language and builds the asset
 * paths of language files for the AssetBundle and InBuild locations. Setting the language property
 * rebuilds the dictionary only when it already holds entries. In that case Initialize empties it,
 * and Load reads the InBuild LanguageDictionaryAsset for the new language from Resources and
 * merges it through Add. Get and Exists put "Label_" in front of every key before looking it up.
 * Path helpers join fixed directory constants, and GetPath picks the right one for each location.
 */
using App.Model.MasterAssets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;


/// <summary>
/// 静的なクラスです
/// 
/// 多言語化に関する機能を定義しています
/// 
/// AssetBundleとInBuildでは多言語ファイルの保存場所が異なります
/// </summary>
public static class Localization
{
    public enum AssetLocation
    {
        AssetBundle,
        InBuild,
    }

    private static readonly string dataPath = "Assets/Data";
    private static readonly string resourcesPath = "Assets/Data/Resources";
    private static readonly string inBuildResourcesPath = "Assets/Data/InBuild/Resources";

    public static readonly string masterLanguageDirectoryPath = "Master";
    private static readonly string languagesDirectoryPath = "Languages";
    private static readonly string inBuildLanguagesDirectoryPath = "InBuild/Languages";

    public static readonly string languageFileName = "Language";

    /// <summary>
    /// OrdinalIgnoreCase makes "Label_Title" and "label_title" the same key, and Initialize
    /// recreates the dictionary with the same comparer.
    /// </summary>
    private static Dictionary<string, string> languageDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static readonly string defaultLanguage = SystemLanguage.Japanese.ToString();
    /// <summary>
    /// The language starts as Japanese whatever the device language is, until the setter or
    /// ChangeLanguage changes it.
    /// </summary>
    private static string mLanguage = defaultLanguage;
    private static readonly string[] languageList = new string[]
    {
        SystemLanguage.ChineseTraditional.ToString(),
        SystemLanguage.Japanese.ToString(),
        SystemLanguage.English.ToString(),
        SystemLanguage.ChineseSimplified.ToString(),
        SystemLanguage.Korean.ToString(),
    };

    public static string[] LanguageList { get { return languageList; } }

    //言語の設定
    public static string language
    {
        get { return mLanguage; }
        set
        {
            mLanguage = value;

            // IsReady is true only when the dictionary has at least one entry. Setting the
            // language on an empty dictionary just stores the name. A reload keeps only the
            // InBuild entries and drops anything added earlier from other assets.
            if (IsReady())
            {
                Initialize();
                Load();
            }
        }
    }

    public static string DefaultLanguage { get { return defaultLanguage; } }

    //AssetLocation の列挙型変数がいくつあるか取得
    public static int GetNumOfAssetLocation()
    {
        return Enum.GetValues(typeof(AssetLocation)).Length;
    }

    //AssetLocation の各値を取得するリストを生成
    public static List<AssetLocation> GetAssetLocationList()
    {
        return Enum.GetValues(typeof(AssetLocation)).Cast<AssetLocation>().ToList();
    }

    //言語切り替え
    public static void ChangeLanguage(int languageIndex)
    {
        // For example, index 2 gives English, while -1 or 5 falls back to Japanese; the setter
        // runs in both cases.
        language = Enumerable.Range(0, languageList.Length).Contains(languageIndex) ? LanguageList[languageIndex] : DefaultLanguage;
    }

    /// <summary>
    /// 初期化を行います。
    /// </summary>
    public static void Initialize()
    {
        languageDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 辞書を追加します。
    /// </summary>
    /// <param name="languageDictionaryAsset">辞書。</param>
    public static void Add(LanguageDictionaryAsset languageDictionaryAsset)
    {
        // The dictionary is passed by ref, so RegisterDictionary may replace the instance this
        // class holds, and that method decides how duplicate keys are handled.
        languageDictionaryAsset.RegisterDictionary(ref languageDictionary);
    }

    /// <summary>
    /// キーに対応する値を取得します。
    /// </summary>
    /// <param name="key">キー。</param>
    /// <returns>キーに対応する値。</returns>
    public static string Get(string key)
    {
        var preprocessedKey = AddPrefix(key);

        string value;
        if (languageDictionary.TryGetValue(preprocessedKey, out value))
        {
            // Only on a hit, each literal backslash-n pair in the stored text becomes the platform
            // newline.
            value = value.Replace("\\n", Environment.NewLine);
            return value;
        }
        // On a miss the caller's unprefixed key comes back, so a missing entry shows as its key.
        return key;
    }

    /// <summary>
    /// キーが存在するかどうかを調べます。
    /// </summary>
    /// <param name="key">調べるキー。</param>
    /// <returns>存在するかどうか。</returns>
    public static bool Exists(string key)
    {
        key = AddPrefix(key);

        return languageDictionary.ContainsKey(key);
    }

    //インスペクター上の表示に影響を与えない様に、Key値に対して接頭辞を付ける
    public static string AddPrefix(string key)
    {
        // A null key yields just "Label_", because string concatenation treats null as empty.
        return "Label_" + key;
    }

    //接頭辞を外す
    public static string SubPrefix(string key)
    {
        // The pattern is anchored, so only one leading prefix is removed: "Label_Label_x" becomes
        // "Label_x".
        string pattern = "^Label_";
        return Regex.Replace(key, pattern, string.Empty);
    }

    public static string GetMasterLanguageDirectory()
    {
        var directory = GetResourcesPath(AssetLocation.AssetBundle);
        return Path.Combine(directory, masterLanguageDirectoryPath);
    }

    public static string GetMasterLanguageDictionaryAssetPath()
    {
        var directory = GetMasterLanguageDirectory();
        var path = Path.Combine(directory, languageFileName);
        // This gives Assets/Data/Resources/Master/Language.asset, using the platform's path
        // separators.
        return Path.ChangeExtension(path, "asset");
    }

    public static string GetImportDirectory(string language, AssetLocation location)
    {
        var directory = GetImportParentDirectory(location);
        var languagesDirectory = Path.Combine(directory, GetLanguagesDirectoryPath(location));
        // For English, InBuild gives Assets/Data/InBuild/Resources/InBuild/Languages/English, and
        // AssetBundle gives Assets/Data/Languages/English.
        return Path.Combine(languagesDirectory, language);
    }

    public static string GetImportPath(string language, AssetLocation location)
    {
        var directory = GetImportDirectory(language, location);
        var path = Path.Combine(directory, languageFileName);
        return Path.ChangeExtension(path, "asset");
    }

    private static string GetLoadPathAtResources(AssetLocation location)
    {
        // The path is relative to a Resources folder and has no extension, as Resources.Load
        // expects, e.g. InBuild/Languages/Japanese/Language.
        var languageDirectory = Path.Combine(GetLanguagesDirectoryPath(location), language);
        return Path.Combine(languageDirectory, languageFileName);
    }

    //InBuildの言語ファイルを読み込む
    public static void Load()
    {
        var assetName = GetLoadPathAtResources(AssetLocation.InBuild);

        var languageDictionaryAsset = Resources.Load<LanguageDictionaryAsset>(assetName);
        // If the asset is missing the dictionary stays empty after Initialize, so IsReady turns
        // false and later language changes stop reloading.
        if (languageDictionaryAsset != null)
        {
            Add(languageDictionaryAsset);
        }
    }

    public static bool IsReady()
    {
        return languageDictionary.Any();
    }

    //assetBundle版とInBuild版で異なるパスを返す
    private static string GetLanguagesDirectoryPath(AssetLocation location)
    {
        return GetPath(location, languagesDirectoryPath, inBuildLanguagesDirectoryPath);
    }

    //assetBundle版とInBuild版で異なるパスを返す
    private static string GetResourcesPath(AssetLocation location)
    {
        return GetPath(location, resourcesPath, inBuildResourcesPath);
    }

    private static string GetImportParentDirectory(AssetLocation location)
    {
        return GetPath(location, dataPath, inBuildResourcesPath);
    }

    private static string GetPath(AssetLocation location, string assetBundlePath, string inBuildPath)
    {
        switch (location)
        {
            case AssetLocation.AssetBundle: return assetBundlePath;
            case AssetLocation.InBuild: return inBuildPath;
            default:
                Debug.LogWarning("予期せぬAssetLocationが指定されました。");
                // Any other enum value returns null, and the Path.Combine calls in the callers
                // then throw ArgumentNullException.
                return null;
        }
    }
}
