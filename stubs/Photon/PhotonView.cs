// Stands in for Photon Unity Networking's PhotonView, the PhotonTargets of an RPC, the [RPC] attribute
// and Photon.MonoBehaviour (a MonoBehaviour with its GameObject's photonView).
using UnityEngine;

public enum PhotonTargets { All, Others }

public class RPC : System.Attribute
{
}

public class PhotonView : Component
{
	/// <summary>The player who instantiated it; null for a view that belongs to the level.</summary>
	public PhotonPlayer owner;

	/// <summary>Owned by the local player; a level's view is the master client's.</summary>
	public bool isMine { get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; } }

	/// <summary>All runs the method on this GameObject here;
	/// what must reach another client is recorded in PhotonNetwork.sentRPCs.</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.sentRPCs.Add(methodName);
		if (target == PhotonTargets.Others) return;

		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in gameObject.GetComponents(typeof(UnityEngine.MonoBehaviour)))
			found |= mb.InvokeMessage(methodName, parameters);
		if (!found) Debug.LogError("RPC " + methodName + ": no such method on " + gameObject.name);
	}

	// The GameObject's view; one that lacks a view gets one belonging to the level.
	internal static PhotonView Of(GameObject go)
	{
		PhotonView view = go.GetComponent(typeof(PhotonView)) as PhotonView;
		if (view == null) view = (PhotonView)go.AddComponent(typeof(PhotonView));
		return view;
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return PhotonView.Of(gameObject); } }
	}
}
