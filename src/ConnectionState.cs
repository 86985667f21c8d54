#if PHOTON_2_0_1 || (!UNITY_MIN && !UNITY_MAX && !UNITY_XBOXONE && !UNITY_PS4)
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
#endif
