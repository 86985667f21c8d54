/*
 * Test harness for the audio wrapper. After app initialization it finds the wrapper on the
 * "AudioListener" object. It draws buttons to load or destroy five audio categories, volume bars,
 * a category browser whose buttons play a clip, pause and resume, and a panel showing memory use
 * and active sources. A "Random Scene" mode makes Update play random BGM, SE, system SE and voice
 * clips on separate countdown timers. OnGUI draws nothing until Start has set AudioWrapperClass,
 * and the category arrays and the _categoryIndex switches share one index order.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sy.Util;

public class AudioTest : MonoBehaviour
{
    /// <summary>
    /// Browser category in the shared order 0 to 4: BGM, Voice, Jingle, SE, SystemSE.
    /// </summary>
    private int _categoryIndex;
    private DebugTimers _dbTimers;
    private int _fxIndex;
    private bool _isLoading;
    private bool _isPause;
    private bool _isStreamLoading;
    private int _loadVoiceIndex;
    public SyAudioWrapper AudioWrapperClass;

    private uint defaultMonoSize;

    private uint defaultTotalSize;

    /// <summary>
    /// Index-aligned with _serachInFolderCategory: entry i is the type whose resources load from
    /// folder name i, and the active-source labels rely on this pairing.
    /// </summary>
    private readonly Type[] _searchInTypes = new[]
                                             {
                                                 typeof(SyAudioWrapper.Bgm), typeof(SyAudioWrapper.Voice),
                                                 typeof(SyAudioWrapper.Jingle), typeof(SyAudioWrapper.Se),
                                                 typeof(SyAudioWrapper.SystemSe)
                                             };

    private readonly string[] _serachInFolderCategory = new[] { "BGM", "Voice", "Jingle", "SE", "SystemSE" };

    /// <summary>
    /// Per-category random pickers and countdowns in seconds. It is held in a struct field, so
    /// Update and OnGUI change its members in place.
    /// </summary>
    public struct DebugTimers
    {
        public RandomList Bgm;

        public float BgmTimer;

        public bool Enable;

        public RandomList Se;

        public float SeTimer;

        public RandomList SystemSe;

        public float SystemSeTimer;

        public RandomList Voice;

        public float VoiceTimer;
    }

    /// <summary>
    /// Each entry names one voice subfolder; Load and Destroy both use the entry at
    /// _loadVoiceIndex, so they act on the same path.
    /// </summary>
    private readonly string[] voicetbl =  { "oam000000os", "on000010" };

    private void Update()
    {
        if (_dbTimers.Enable)
        {
            // The countdowns run on smoothed frame time; the system SE timer counts down too.
            _dbTimers.BgmTimer -= UnityEngine.Time.smoothDeltaTime;
            _dbTimers.SeTimer -= UnityEngine.Time.smoothDeltaTime;
            _dbTimers.VoiceTimer -= UnityEngine.Time.smoothDeltaTime;
            _dbTimers.SystemSeTimer -= UnityEngine.Time.smoothDeltaTime;
            // A picker stays null until Random Scene is first pressed. On expiry, each category
            // picks its own new random interval (BGM 10 to 20 seconds) and plays the clip at the
            // picker's next index.
            if (_dbTimers.Bgm != null && _dbTimers.BgmTimer <= 0.0f)
            {
                _dbTimers.BgmTimer = UnityEngine.Random.Range(10f, 20f);
                AudioWrapperClass.PlayBgm(AudioWrapperClass.GetResource<SyAudioWrapper.Bgm>(_dbTimers.Bgm.Next()).name,
                                          true);
            }
            if (_dbTimers.Se != null && _dbTimers.SeTimer <= 0.0f)
            {
                _dbTimers.SeTimer = UnityEngine.Random.Range(0.1f, 1f);
                AudioWrapperClass.PlaySe(AudioWrapperClass.GetResource<SyAudioWrapper.Se>(_dbTimers.Se.Next()).name);
            }
            if (_dbTimers.SystemSe != null && _dbTimers.SystemSeTimer <= 0.0f)
            {
                _dbTimers.SystemSeTimer = UnityEngine.Random.Range(1.5f, 3);
                AudioWrapperClass.PlaySystemSe(
                    AudioWrapperClass.GetResource<SyAudioWrapper.SystemSe>(_dbTimers.SystemSe.Next()).name);
            }
            if (_dbTimers.Voice != null && _dbTimers.VoiceTimer <= 0.0f)
            {
                _dbTimers.VoiceTimer = UnityEngine.Random.Range(0.5f, 2f);
                AudioWrapperClass.PlayVoice(AudioWrapperClass.GetResource<SyAudioWrapper.Voice>(_dbTimers.Voice.Next()).name);
            }
        }
    }

    private IEnumerator Start()
    {
        // These baselines are taken before initialization, so the memory panel shows growth since
        // startup.
        defaultMonoSize = Profiler.GetMonoUsedSize();
        defaultTotalSize = Profiler.GetTotalAllocatedMemory();

        yield return App.Util.CoroutineWrapper.BeginCoroutine(App.AppInitialize.Setting());
        yield return App.AppInitialize.Initialize();

        AudioWrapperClass = GameObject.Find("AudioListener").GetComponent<SyAudioWrapper>();

        // The browser opens on the Jingle category, index 2 in the shared order.
        _categoryIndex = 2;

        // Scales the resolution so the height is at most 600, keeping the aspect ratio. A
        // 1920x1200 safe area gives rate 0.5 and 960x600. A safe area 480 high would give 1.25,
        // which is clamped to 1, so the resolution is never enlarged.
        var screenRate = 600f / SafeScreen.height;
        if (screenRate > 1.0f)
        {
            screenRate = 1.0f;
        }
        var width = (int)(SafeScreen.width * screenRate);
        var height = (int)(SafeScreen.height * screenRate);
        // Fullscreen, with 15 passed as the preferred refresh rate.
        Screen.SetResolution(width, height, true, 15);
        yield return null;
    }

    private void OnGUI()
    {
        // XOR with true flips a bool; ai is used only for those toggles below.
        bool ai = true;

        if (AudioWrapperClass != null)
        {
            string rootFolder = "Audio/";

            GUILayout.BeginArea(new Rect(10, 16, 800, 300));
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Load :" + _isLoading))
            {
                // _isLoading blocks a second set of requests until Destroy clears it.
                if (_isLoading == false)
                {
                    AudioWrapperClass.LoadResourceRequest<SyAudioWrapper.Bgm>(rootFolder + _serachInFolderCategory[0],
                                                                              false);
                    // The voice path adds the current voicetbl entry as a subfolder, and the same
                    // entry is passed as an extra argument.
                    AudioWrapperClass.LoadResourceRequest<SyAudioWrapper.Voice>(
                        rootFolder + _serachInFolderCategory[1] + "/" + voicetbl[_loadVoiceIndex],
                        false, voicetbl[_loadVoiceIndex]);
                    AudioWrapperClass.LoadResourceRequest<SyAudioWrapper.Jingle>(
                        rootFolder + _serachInFolderCategory[2],
                        false);
                    AudioWrapperClass.LoadResourceRequest<SyAudioWrapper.Se>(rootFolder + _serachInFolderCategory[3],
                                                                             false);
                    AudioWrapperClass.LoadResourceRequest<SyAudioWrapper.SystemSe>(
                        rootFolder + _serachInFolderCategory[4],
                        false);
                    _isLoading = true;
                }
            }
            string streamOrMemory = _isStreamLoading ? "abstream" : "memory";
            if (GUILayout.Button("Destroy"))
            {
                AudioWrapperClass.DestroyResource<SyAudioWrapper.Bgm>(rootFolder + _serachInFolderCategory[0]);
                AudioWrapperClass.DestroyResource<SyAudioWrapper.Voice>(rootFolder + _serachInFolderCategory[1] + "/" +
                                                                        voicetbl[_loadVoiceIndex]);
                AudioWrapperClass.DestroyResource<SyAudioWrapper.Jingle>(rootFolder + _serachInFolderCategory[2]);
                AudioWrapperClass.DestroyResource<SyAudioWrapper.Se>(rootFolder + _serachInFolderCategory[3]);
                AudioWrapperClass.DestroyResource<SyAudioWrapper.SystemSe>(rootFolder + _serachInFolderCategory[4]);
                _isLoading = false;

                // Advancing after Destroy makes the next Load use the next voice entry, wrapping
                // to the first after the last.
                _loadVoiceIndex++;

                if (_loadVoiceIndex >= voicetbl.Length)
                {
                    _loadVoiceIndex = 0;
                }

            }
            if (GUILayout.Button(streamOrMemory))
            {
                // Flips the flag, which decides this button's label text.
                _isStreamLoading ^= ai;
            }
            GUILayout.EndHorizontal();
            if (GUILayout.Button("Random Scene:" + (_dbTimers.Enable ? "ON" : "OFF")))
            {
                _dbTimers.Enable ^= ai;
                // The pickers are rebuilt on every press, from the number of resources loaded at
                // that moment in each category.
                _dbTimers.Bgm = new RandomList(0, AudioWrapperClass.GetResource<SyAudioWrapper.Bgm>().Length);
                _dbTimers.Voice = new RandomList(0, AudioWrapperClass.GetResource<SyAudioWrapper.Voice>().Length, 128);
                _dbTimers.Se = new RandomList(0, AudioWrapperClass.GetResource<SyAudioWrapper.Se>().Length);
                _dbTimers.SystemSe = new RandomList(0, AudioWrapperClass.GetResource<SyAudioWrapper.SystemSe>().Length);
                // Turning the mode off stops all audio and zeroes the BGM, SE and voice
                // countdowns, so those fire on the first frame after it is turned back on.
                if (_dbTimers.Enable == false)
                {
                    AudioWrapperClass.StopAll();
                    _dbTimers.BgmTimer = _dbTimers.SeTimer = _dbTimers.VoiceTimer = 0f;
                }
            }
            
            // Master volume first, then one bar for each category type, in the shared order.
            ShowScrollBarVolume(typeof(SyAudioWrapper.Master));
            foreach (Type typ in _searchInTypes)
            {
                ShowScrollBarVolume(typ);
            }

            if (GUILayout.Button("Category:" + _serachInFolderCategory[_categoryIndex]))
            {
                _categoryIndex++;
                // Wraps around: pressing on SystemSE (4) goes back to BGM (0).
                if (_categoryIndex >= _serachInFolderCategory.Length)
                {
                    _categoryIndex = 0;
                }
            }

            if (GUILayout.Button(_isPause ? "Resume" : "Pause"))
            {
                _isPause ^= ai;
                // The bool is flipped first, so true here means the user just asked to pause.
                if (_isPause)
                    AudioWrapperClass.PauseMixer();
                else
                    AudioWrapperClass.ResumeMixer();
            }
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(10, 320, 1200, 600));
            UnityEngine.Object[] selectedResource = null;
            switch (_categoryIndex)
            {
                case 0:
                    selectedResource = AudioWrapperClass.GetResource<SyAudioWrapper.Bgm>();
                    break;
                case 1:
                    selectedResource = AudioWrapperClass.GetResource<SyAudioWrapper.Voice>();
                    break;
                case 2:
                    selectedResource = AudioWrapperClass.GetResource<SyAudioWrapper.Jingle>();
                    break;
                case 3:
                    selectedResource = AudioWrapperClass.GetResource<SyAudioWrapper.Se>();
                    break;
                case 4:
                    selectedResource = AudioWrapperClass.GetResource<SyAudioWrapper.SystemSe>();
                    break;
            }
            if (selectedResource != null)
            {
                // ShowList returns the index of the clicked button, or -1 if none was clicked.
                // That index picks the clip from the same category's resource list.
                int ret = ShowList(selectedResource);
                if (ret >= 0)
                {
                    switch (_categoryIndex)
                    {
                        case 0:
                            AudioWrapperClass.PlayBgm(AudioWrapperClass.GetResource<SyAudioWrapper.Bgm>(ret).name, true);
                            break;
                        case 1:
                            AudioWrapperClass.PlayVoice(AudioWrapperClass.GetResource<SyAudioWrapper.Voice>(ret).name);
                            break;
                        case 2:
                            AudioWrapperClass.PlayJingle(AudioWrapperClass.GetResource<SyAudioWrapper.Jingle>(ret).name);
                            break;
                        case 3:
                            AudioWrapperClass.PlaySe(AudioWrapperClass.GetResource<SyAudioWrapper.Se>(ret).name);
                            break;
                        case 4:
                            AudioWrapperClass.PlaySystemSe(AudioWrapperClass.GetResource<SyAudioWrapper.SystemSe>(ret).name);
                            break;
                    }
                }
            }
            GUILayout.EndArea();
            GUILayout.BeginArea(new Rect(820, 16, 1000, 180));
			GUILayout.BeginVertical();
            // Subtracting the Start baselines can go negative after memory is freed, so both
            // results are clamped to 0 below.
            int usedMonoSize = (int)(Profiler.GetMonoUsedSize() - defaultMonoSize);
            int useableMonoSize = (int)(Profiler.GetMonoHeapSize());
            int usedTotalSize = (int)(Profiler.GetTotalAllocatedMemory() - defaultTotalSize);
            int useableTotalSize = (int)(Profiler.GetTotalReservedMemory());

            if (usedMonoSize < 0)
            {
                usedMonoSize = 0;
            }
            if (usedTotalSize < 0)
            {
                usedTotalSize = 0;
            }

            // Example: 50 MB used of a 200 MB mono heap prints "mono :50 / 200 mb (25.0%)".
            var Mb = 1024 * 1024;
            var usageValue = string.Format("mono :{0} / {1} mb ({2:f1}%)" +
                "\ntotal:{3} / {4} mb ({5:f1}%)\n",
                (long)usedMonoSize / Mb, (long)(useableMonoSize / Mb), 100d * usedMonoSize / useableMonoSize,
                (long)usedTotalSize / Mb, (long)(useableTotalSize / Mb), 100d * usedTotalSize / useableTotalSize);
            GUILayout.Label(usageValue);
            GUILayout.Label("Max Active;" + AudioWrapperClass.Active.Count);

			foreach (SyAudioWrapper.Source s in AudioWrapperClass.Active)
			{
                string typ_str = "voice";
                // The label comes from the shared index order; a source whose type matches none of
                // the five keeps "voice".
                for (var idx = 0; idx < _searchInTypes.Length; ++idx)
                {
                    if (s.GetType() == _searchInTypes[idx])
                    {
                        typ_str = _serachInFolderCategory[idx];
                    }
                }
				GUILayout.Label(typ_str + ":" + s.Name);
			}
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }

    private void ShowScrollBarVolume(Type t)
    {
        // Types with no dictionary entry draw no bar.
        if (AudioWrapperClass != null && AudioWrapperClass.Dictionary.ContainsKey(t))
        {
            var volume = AudioWrapperClass.Dictionary[t].GetVolume();
            GUILayout.BeginHorizontal();
            GUILayout.Label(AudioWrapperClass.Dictionary[t].Name);
            // Scrollbar over 0 to 1 with a thumb size of 0.01. The value is written back on every
            // GUI call, even when unchanged.
            volume = GUILayout.HorizontalScrollbar(volume, 0.01f, 0f, 1f,
                                                   GUILayout.MinWidth(200f));
            GUILayout.EndHorizontal();
            AudioWrapperClass.Dictionary[t].SetVolume(volume);
        }
    }

    private int ShowList(ICollection<UnityEngine.Object> lists)
    {
        // Stays -1 unless a button reports a click during this GUI event.
        var ret = -1;

        GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();

		var counter = 0;
        foreach (var list in lists)
        {
			// Starts a new column every 30 buttons: 65 items give columns 0–29, 30–59 and 60–64.
			if( 0 < counter && counter % 30 == 0)
			{
		        GUILayout.EndVertical();
        		GUILayout.BeginVertical();
			}
            if (GUILayout.Button(list.name))
            {
				// counter is the item's position in the collection, which the caller uses as the
				// resource index.
				ret = counter;
            }
			++counter;
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
		return ret;
    }
}
