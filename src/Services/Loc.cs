/*
 * Looks up UI texts by key from a fixed table of English and Japanese pairs through one shared
 * Instance; a change of Language affects only later lookups.
 */
using System.Collections.Generic;

namespace SynapseMediaEncoder.App.Services;

/// <summary>
/// The texts of the current language, "en" or "ja"; an unknown key is returned as it is.
/// </summary>
public sealed class Loc
{
    public static Loc Instance { get; } = new();

    public string Language { get; set; } = "en";

    private static readonly Dictionary<string, (string En, string Ja)> Texts = new()
    {
        ["Terms"] = ("Terms of Use", "利用規約"),
        ["ThirdParty"] = ("Third-Party Notices", "サードパーティ通知"),
        ["Close"] = ("Close", "閉じる"),
        ["SelectVideo"] = ("Select a video file to begin", "動画ファイルを選択してください"),
        ["Added"] = ("added", "追加しました"),
        ["NotVideo"] = ("not a video file", "動画ファイルではありません"),
        ["Encoding"] = ("encoding", "エンコード中"),
        ["Done"] = ("done", "完了"),
        ["Failed"] = ("failed", "失敗しました"),
        ["Cancelled"] = ("cancelled", "キャンセルしました"),
    };

    /// <summary>
    /// Any Language other than "ja" picks the English text, e.g. "fr" gives "done" for "Done".
    /// </summary>
    public string this[string key] =>
        Texts.TryGetValue(key, out var text) ? (Language == "ja" ? text.Ja : text.En) : key;
}
