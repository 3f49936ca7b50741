using System.Runtime.CompilerServices;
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
    private RtmMessageHandler handlers;

    private RtmViewOwner owner;

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddHandler(RtmMessageHandler handler) { handlers += handler; }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveHandler(RtmMessageHandler handler) { handlers -= handler; }

    public byte GetViewId() { return viewId; }
    public void SetViewId(byte id) { viewId = id; NetworkUtils.Instance().Register(this);  }

    public RtmViewOwner GetOwner() { return owner; }
    public void SetOwner(RtmViewOwner value) { owner = value; }

    void Start() {  }

    public void Dispatch(bool fromSelf, string senderId, RtmPacket.Header packet) { if (handlers != null) handlers(fromSelf, senderId, packet); }

    void OnDestroy()  {  }
    
    public void Send(RtmPlayerState state) { NetworkUtils.Instance().Send(false, state, GetViewId()); }
}
