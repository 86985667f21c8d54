/// <summary>
/// Possible choices for synchronization patterns supported by PUN.
/// </summary>
public enum ViewSynchronization
{
    /// <summary>
    /// Off is the zero value, so an unassigned field of this type reads as Off.
    /// </summary>
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}


public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}


public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}


public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}


/// <summary>
/// Backed by a byte, and the values skip 1, so casting a byte 1 gives a LobbyType that matches no
/// member.
/// </summary>
public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}


public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}


public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}
