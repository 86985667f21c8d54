using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sy.Util
{
    /// <summary>
    /// Plays the audio of each category (BGM, voice, jingle, SE, system SE) through its group of the
    /// master mixer, and keeps the clips loaded for each category. It sits on the AudioListener object.
    /// </summary>
    public class SyAudioWrapper : MonoBehaviour
    {
        /// <summary>
        /// One sound being played, named by its resource name.
        /// </summary>
        public class Source
        {
            public string Name { get; set; }
        }

        public class Bgm : Source { }
        public class Voice : Source { }
        public class Jingle : Source { }
        public class Se : Source { }
        public class SystemSe : Source { }
        public class Master : Source { }

        /// <summary>
        /// One mixer group: its volume (0..1) is set on the master mixer in decibels as "Name" + "Volume".
        /// </summary>
        public class Group
        {
            private float _volume = 1f;

            public string Name { get; private set; }

            public Group(string name)
            {
                Name = name;
            }

            public float GetVolume()
            {
                return _volume;
            }

            public void SetVolume(float volume)
            {
                _volume = volume;
                AudioMixerContainer.MasterMixer.SetFloat(Name + "Volume", SyAudio.AudioSourceVolumeToDecibel(volume));
            }
        }

        public readonly Dictionary<Type, Group> Dictionary = new Dictionary<Type, Group>
        {
            { typeof(Master), new Group("Master") },
            { typeof(Bgm), new Group("BGM") },
            { typeof(Voice), new Group("Voice") },
            { typeof(Jingle), new Group("Jingle") },
            { typeof(Se), new Group("SE") },
            { typeof(SystemSe), new Group("SystemSE") },
        };

        /// <summary>
        /// The sounds that play on: the current BGM and the voices until they are stopped. Jingles and
        /// SEs are one-shots and are not kept.
        /// </summary>
        public readonly List<Source> Active = new List<Source>();

        private readonly Dictionary<Type, Dictionary<string, UnityEngine.Object[]>> _resources =
            new Dictionary<Type, Dictionary<string, UnityEngine.Object[]>>();

        private int _fxParamIndex;

        public Bgm PlayBgm(string name, bool loop)
        {
            Active.RemoveAll(s => s is Bgm);
            var source = new Bgm { Name = name };
            Active.Add(source);
            return source;
        }

        public Voice PlayVoice(string name, bool isEnvironment = false)
        {
            var source = new Voice { Name = name };
            Active.Add(source);
            return source;
        }

        public Jingle PlayJingle(string name, bool loop = false)
        {
            return new Jingle { Name = name };
        }

        public Se PlaySe(string name, bool loop = false)
        {
            return new Se { Name = name };
        }

        public SystemSe PlaySystemSe(string name, bool loop = false)
        {
            return new SystemSe { Name = name };
        }

        public void StopAllVoice()
        {
            Active.RemoveAll(s => s is Voice);
        }

        public void StopAll()
        {
            Active.Clear();
        }

        public void SetBgmVolume(float volume)
        {
            Dictionary[typeof(Bgm)].SetVolume(volume);
            Dictionary[typeof(Jingle)].SetVolume(volume);
        }

        public void SetSeVolume(float volume)
        {
            Dictionary[typeof(Se)].SetVolume(volume);
            Dictionary[typeof(SystemSe)].SetVolume(volume);
        }

        public void SetVoiceVolume(float volume)
        {
            Dictionary[typeof(Voice)].SetVolume(volume);
        }

        /// <summary>
        /// Selects the effect setting of the mixer (1 in battle).
        /// </summary>
        public void SetFxParamIndex(int id)
        {
            _fxParamIndex = id;
            AudioMixerContainer.MasterMixer.SetFloat("FxParam", id);
        }

        public void PauseMixer()
        {
            AudioListener.pause = true;
        }

        public void ResumeMixer()
        {
            AudioListener.pause = false;
        }

        /// <summary>
        /// Loads the clips of the folder path into category T; prefix, if given, names the voice set.
        /// </summary>
        public void LoadResourceRequest<T>(string path, bool isStream, string prefix = null) where T : Source
        {
            if (!_resources.ContainsKey(typeof(T))) _resources[typeof(T)] = new Dictionary<string, UnityEngine.Object[]>();
            _resources[typeof(T)][path] = Resources.LoadAll(path);
        }

        public void DestroyResource<T>(string path) where T : Source
        {
            if (_resources.ContainsKey(typeof(T))) _resources[typeof(T)].Remove(path);
        }

        /// <summary>
        /// All the loaded clips of category T, in load order.
        /// </summary>
        public UnityEngine.Object[] GetResource<T>() where T : Source
        {
            if (!_resources.ContainsKey(typeof(T))) return new UnityEngine.Object[0];
            return _resources[typeof(T)].Values.SelectMany(r => r).ToArray();
        }

        public UnityEngine.Object GetResource<T>(int index) where T : Source
        {
            return GetResource<T>()[index];
        }
    }
}
