#if PHOTON_2_0_1 || (!UNITY_MIN && !UNITY_MAX && !UNITY_XBOXONE && !UNITY_PS4)
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    none = 4
}
#endif
