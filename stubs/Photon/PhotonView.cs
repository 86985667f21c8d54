// Stand-in for Photon PUN's PhotonView, PunBehaviour, the PunRPC attribute and the types that
// src/IPunObservable.cs names (PhotonStream, PhotonMessageInfo). RPCs run through PhotonNetwork.
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute
{
}

public class PhotonStream
{
}

public class PhotonMessageInfo
{
}

public class PhotonView : MonoBehaviour
{
	public int viewID;

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, parameters);
	}
}

namespace Photon
{
	/// <summary>A MonoBehaviour with PUN's callbacks, each called by name from PhotonNetwork.</summary>
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView
		{
			get { return GetComponent<PhotonView>(); }
		}

		public virtual void OnConnectedToMaster() { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
	}
}
