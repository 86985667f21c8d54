/*
 * Acts as a static front over a single SyAudioWrapper component placed on the AudioListener game
 * object. Create must run first, since every play, stop and volume call goes through the wrapper
 * it stores. Audio settings live in one Hashtable loaded lazily from SyPlayerPrefs. Getters fall
 * back to defaults when a key is absent, setters change the table in memory, and SaveConfig writes
 * it back.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections;

namespace Sy.Util
{
    public class SyAudio : SySingleton<SyAudio>
    {
        #region constant
        /// <summary>
        /// Prefs key under which the whole settings Hashtable is stored.
        /// </summary>
        const string CONFIG_KEY = "Audio.Config";

        /// <summary>
        /// Decibel range for AudioSourceVolumeToDecibel.
        /// </summary>
        const float MinDecibel = -40f;
        const float MaxDecibel = 0f;

        #endregion

        #region Config utility
        /// <summary>
        /// Null until LoadConfig first runs.
        /// </summary>
        static Hashtable config;

        /// <summary>
        /// AudioSourceのボリューム値をdbに変換する
        /// </summary>
        /// <returns>The source volume to decibel.</returns>
        /// <param name="volume">AudioSourceのボリューム値.</param>
        public static float AudioSourceVolumeToDecibel(float volume)
        {
            // Mathf.Lerp clamps volume to 0..1, so 0 gives -40 dB, 0.5 gives -20 dB, and 1 or more
            // gives 0 dB.
            return Mathf.Lerp(SyAudio.MinDecibel, SyAudio.MaxDecibel, volume);
        }

        #endregion

        #region Config getter/setter

        public static bool BGMEnable
        {
            // Absent keys default to enabled.
            get { return (bool)GetConfig("BGMEnable", true); }
            set { config["BGMEnable"] = value; }
        }

        public static bool SEEnable
        {
            get { return (bool)GetConfig("SEEnable", true); }
            set { SyAudio.config["SEEnable"] = value; }
        }

        public static bool CVEnable
        {
            get { return (bool)GetConfig("CVEnable", true); }
            set { SyAudio.config["CVEnable"] = value; }
        }

        public static float BGMVolume
        {
            // Converting through a string accepts whatever numeric type the stored table returns;
            // the default is full volume, 1.0.
            get { return Convert.ToSingle(GetConfig("BGMVolume", 1.0f).ToString()); }
            // Applied to the wrapper immediately but kept only in memory until SaveConfig runs.
            set { _audioWrapper.SetBgmVolume(value); config["BGMVolume"] = value; }
        }
        public static float SEVolume
        {
            get { return Convert.ToSingle(GetConfig("SEVolume", 1.0f).ToString()); }
            set { _audioWrapper.SetSeVolume(value); config["SEVolume"] = value; }
        }
        public static float CVVolume
        {
            get { return Convert.ToSingle(GetConfig("CVVolume", 1.0f).ToString()); }
            set { _audioWrapper.SetVoiceVolume(value); config["CVVolume"] = value; }
        }

		// Holds the main (only) valid audio listener used by most games
		protected static AudioListener AudioListener
		{
			// Each access finds or creates the game object named AudioListener and makes sure it
			// has an AudioListener component.
			get { return SyUtil.GetOrAddConponent<AudioListener>(SyUtil.GetOrCreateGameObject("AudioListener", true)); }
		}

        #endregion

        /// <summary>
        /// 音源管理クラスを作成します。
        /// </summary>
        public static void Create()
        {
            // After the first call the wrapper exists, so later calls do nothing.
            if ( _audioWrapper == null )
            {
                // Create a listener if none, and remember it.
                SetAudioListenerEnable(true);

                // 設定読み込み
                SyPlayerPrefs.Initialize();

                // The wrapper lives on the listener's game object and starts with the stored
                // volumes.
                _audioWrapper = AudioListener.gameObject.AddComponent<SyAudioWrapper>();
                _audioWrapper.SetBgmVolume(SyAudio.BGMVolume);
                _audioWrapper.SetSeVolume(SyAudio.SEVolume);
                _audioWrapper.SetVoiceVolume(SyAudio.CVVolume);
            }
        }

        protected static AudioMixer MasterMixer { get { return AudioMixerContainer.MasterMixer; } }

        private static void LoadConfig()
        {
            // Loads only once; a missing key yields an empty table, so every getter then returns
            // its default.
            if (SyAudio.config == null) SyAudio.config = SyPlayerPrefs.GetHash(SyAudio.CONFIG_KEY, new Hashtable());
        }
        public static void SaveConfig()
        {
            // Makes sure the table exists before it is written.
            SyAudio.LoadConfig();
            SyPlayerPrefs.SetHash(CONFIG_KEY, SyAudio.config);
            SyPlayerPrefs.Save();
        }
        private static object GetConfig(string name, object default_value)
        {
            LoadConfig();
            if ( config.Contains(name) ) return config[name];
            return default_value;
        }

        /// <summary>
        /// Source returned by the last PlayBGM; CurrentBGM reads its name.
        /// </summary>
        private static SyAudioWrapper.Source _bgmSource;
        static SyAudioWrapper _audioWrapper = null;

        public static void PlayBGM(string name, bool loop=true)
        {
            _bgmSource = _audioWrapper.PlayBgm(name, loop);
        }

        public static string CurrentBGM
        {
            get { return _bgmSource.Name; }
        }

        public static void StopBGM()
        {
        }

        public static void PlaySE(string name)
        {
            _audioWrapper.PlaySe(name, false);
        }

        /// <summary>
        /// ジングルを再生
        /// </summary>
        /// <param name="name"></param>
        public static void PlayJingle(string name)
        {
            _audioWrapper.PlayJingle(name, false);
        }

        /// <summary>
        /// システムSEを再生　ハードコードしている… バトル以外では
        /// </summary>
        /// <param name="name"></param>
        public static void PlaySystemSE(string name)
        {
            _audioWrapper.PlaySystemSe(name, false);
        }

        /// <summary>
        /// ボイスを再生
        /// </summary>
        public static Coroutine PlayCV(string voice, string type)
        {
            string name = AudioUtil.GetVoiceFileName(voice, type);
            return PlayCV(name);
        }

        /// <summary>
        /// ボイスを再生
        /// </summary>
        public static Coroutine PlayCV(string name)
        {
			// Checked before underscores become slashes, so a name like "enviroment_x" still
			// matches.
			bool isEnvironment = name.StartsWith("enviroment");

            // A name that starts with a slash is rejected with a warning.
            if ( name[0] == '/')
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogWarning(name + " is No Path Name.");
                return null;
            }
            // _xだとサブパスに見えるので、_をパス名として認識するように置き換える
            name = name.Replace("_", "/");

            // Underscores have become path separators by now, so "a_b_c" is played as "a/b/c".
            _audioWrapper.PlayVoice(name, isEnvironment);

            // Returns null in every case; no coroutine is started.
            return null;
        }

        public static Coroutine PlayBossAppear(string name)
        {
            // The name is passed unchanged, without underscore replacement, and is never treated
            // as environment sound.
            _audioWrapper.PlayVoice(name, false);

            return null;
        }


        public static void SetFxParam(int id)
        {
            _audioWrapper.SetFxParamIndex(id);
        }

        /// <summary>
        /// ボイス終了
        /// </summary>
        public static void StopCV()
        {
            _audioWrapper.StopAllVoice();
        }

		public static void SetAudioListenerEnable(bool enabled = true)
		{
			// Create calls this with true; passing false silences the listener.
			AudioListener.enabled = enabled;
		}
    }
}
