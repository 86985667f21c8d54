/// <summary>
/// Defines an interface for observable objects.
/// In MonoBehaviours, this can be very handy. It requires an OnPhotonSerializeView implementation and gives you a PhotonStream that should be read or written to synchronize this object's state.
/// </summary>
public interface IPunObservable
{
    /// <summary>Called by PUN several times per second, so that your script can write and read synchronization data for the PhotonView.</summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
