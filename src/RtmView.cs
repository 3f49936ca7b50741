/*
 * Routes network messages for one object: components register handlers, Dispatch calls them with
 * incoming packets, and Send broadcasts a transform state tagged with this view's id. SetViewId
 * also registers the view with NetworkUtils.
 */
using System.Runtime.CompilerServices;
using Network;
using UnityEngine;
using UDebug = UnityEngine.Debug;

public class RtmView : MonoBehaviour
{
    public enum ViewId
    {
        None = 0x0,
        Invalid = 0xFF,
    }

    private byte viewId;
    private MessageHandler handlers;

    private RoomPlayer owner;

    /// <summary>
    /// Synchronized locks this instance for add and remove; Dispatch reads the delegate without
    /// that lock.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddHandler(MessageHandler handler) { handlers += handler; }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveHandler(MessageHandler handler) { handlers -= handler; }

    public byte GetViewId() { return viewId; }
    public void SetViewId(byte id) { viewId = id; NetworkUtils.Instance.RegisterOwnerView(this);  }

    public RoomPlayer GetOwner() { return owner; }
    public void SetOwner(RoomPlayer value) { owner = value; }

    void Start() {  }

    public void Dispatch(bool fromSelf, string senderId, IMessage packet) { if (handlers != null) handlers(fromSelf, senderId, packet); }

    void OnDestroy()  {  }
    
    public void Send(TransformMessage state) { NetworkUtils.Instance.SendToAll(false, state, GetViewId()); }
}
