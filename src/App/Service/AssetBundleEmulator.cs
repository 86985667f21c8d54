/*
 * Loads a JSON list of asset bundle folders and their entries from a bundled resource into a
 * static array, next to a fixed list of folder paths. Read must run before Json is used, since
 * Json stays null until then.
 */
using UnityEngine;
using BattleServer.Shared.Util;

namespace App.Service
{
    public class AssetBundleEmulator
    {
        public static FileList[] Json = null;

        public class FileList
        {
            public class Entity
            {
                public string Name;
                public string Type;
            }
            public Entity[] entity;
            public string Path;
        }

        static readonly string jsonFileName = "assetbundle";

        public static string[] AbFolders = new[] { "mypage", "scenario/bg", "scenario/data", "questlobby", "panel", "artifact/prefab", "artifact/thumbnail", "audio/bgm", "audio/jingle", "audio/se", "audio/systemse", "audio/voice", "avatar/emotion/eye", "avatar/emotion/mouth", "avatar/hair", "avatar/face", "avatar/motion", "avatar/extramotion", "avatar/shadow", "effect", "item", "landscape", "monster/model", "monster/motion", "npc", "skill", "tips", "gacha", "worldmap", "master", "charamake", "offerwall", "guildevent", "feature", "labyrinth", "login", "dialog", "avatariconatlas", "font", "check" };
        public static void Read()
        {
            // A missing resource makes the as cast give null, and the .text access then throws.
            var textAsset = Resources.Load(jsonFileName) as TextAsset;

            // Each call replaces Json entirely.
            Json = JsonSerializer.Deserialize<FileList[]>(textAsset.text);
        }
    }
}
