// Stand-in for Photon PUN classic's PhotonView, RPCs and view components (RPCs run in this process; what goes to others is recorded), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => PhotonView.Get(this);
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer sender, PhotonView view)
    {
        this.sender = sender;
        photonView = view;
    }
}

public class PhotonStream { }

public class PhotonView : Photon.MonoBehaviour
{
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents = new List<Component>();
    public PhotonPlayer owner { get; private set; }

    public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();

    /// <summary>
    /// Only sets owner on this client; PUN also tells the other clients about the new owner.
    /// </summary>
    public void TransferOwnership(PhotonPlayer newOwner) => owner = newOwner;

    /// <summary>All/AllBuffered (and MasterClient when this client is master) run here at once; whatever reaches other players is recorded for the host.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        // AllViaServer and AllBufferedViaServer count as local and run at once, whereas PUN runs
        // them only when the server sends them back.
        bool local = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered && (target != PhotonTargets.MasterClient || PhotonNetwork.player.IsMasterClient);
        if (target != PhotonTargets.MasterClient || !local)
            PhotonHost.SentToOthers.Add(new PhotonHost.Sent(this, methodName, 0, parameters, target));
        if (local) Execute(methodName, parameters, PhotonNetwork.player);
    }

    /// <summary>Calls every [PunRPC] method of that name on this GameObject's components whose parameters take the arguments, with an optional trailing PhotonMessageInfo.</summary>
    internal void Execute(string methodName, object[] args, PhotonPlayer sender)
    {
        args = args ?? new object[0];
        bool found = false;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                var ps = m.GetParameters();
                var call = ps.Length == args.Length ? args
                    : ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo) ? args.Append(new PhotonMessageInfo(sender, this)).ToArray()
                    : null;
                if (call == null || ps.Where((p, i) => call[i] == null ? p.ParameterType.IsValueType : !p.ParameterType.IsInstanceOfType(call[i])).Any()) continue;
                found = true;
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, call, null);
            }
        if (!found) Debug.LogError("PhotonView of \"" + name + "\" has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes these arguments.");
    }
}

/// <summary>
/// Holds settings only and moves nothing, unlike PUN's component, which serializes the transform
/// through the observing PhotonView.
/// </summary>
public class PhotonTransformView : MonoBehaviour
{
    public PhotonView m_PhotonView;
    public PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
    public PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();
    public PhotonTransformViewScaleModel m_ScaleModel = new PhotonTransformViewScaleModel();
}

[Serializable] public class PhotonTransformViewPositionModel { public bool SynchronizeEnabled; }
[Serializable] public class PhotonTransformViewRotationModel { public bool SynchronizeEnabled; }
[Serializable] public class PhotonTransformViewScaleModel { public bool SynchronizeEnabled; }

public class PhotonRigidbody2DView : MonoBehaviour { }
