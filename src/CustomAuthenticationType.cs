#if PHOTON_2_0_1 || (!UNITY_MIN && !UNITY_MAX && !UNITY_XBOXONE && !UNITY_PS4)

public enum CustomAuthenticationType : byte
{
    Custom = 0,

    Steam = 1,

    Facebook = 2,

    None = byte.MaxValue
}
#endif
