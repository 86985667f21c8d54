using UnityEngine.Audio;

namespace Sy.Util
{
    /// <summary>
    /// The one master mixer whose groups (Master, BGM, Voice, Jingle, SE, SystemSE) carry the volumes.
    /// </summary>
    public static class AudioMixerContainer
    {
        static AudioMixer _masterMixer;

        public static AudioMixer MasterMixer
        {
            get
            {
                if (_masterMixer == null) _masterMixer = new AudioMixer();
                return _masterMixer;
            }
        }
    }
}
