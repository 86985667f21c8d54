#if PHOTON_2_0_1 || (!UNITY_MIN && !UNITY_MAX && !UNITY_XBOXONE && !UNITY_PS4)
using System;

[Flags]
public enum CloudRegionFlag
{
    eu = 1,

    us = 2,

    asia = 4,

    jp = 8,

    au = 16
}

#endif
