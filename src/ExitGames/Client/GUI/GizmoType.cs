using UnityEngine;


namespace ExitGames.Client.GUI
{
    /// <summary>
    /// Describes the supported types of debug shape that can be drawn.
    /// </summary>
    public enum GizmoType
    {
        /// <summary>
        /// Wire and solid variants alternate: WireSphere 0, Sphere 1, WireCube 2, Cube 3.
        /// </summary>
        WireSphere,
        Sphere,
        WireCube,
        Cube
    }
}
