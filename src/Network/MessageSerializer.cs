using System;

namespace Network
{
    // A message of the room; GetMessageType() gives its type.
    public interface IMessage
    {
        byte GetMessageType();
    }

    public delegate void RoomSetupProgressHandler(float percent);
    public delegate void RoomConnectedHandler(bool success);
    public delegate void NetworkEventHandler();
    public delegate void PeersHandler(string[] participantIds);
    public delegate void PlayerLeftHandler(RoomPlayer player);
    public delegate void MessageHandler(bool isReliable, string senderId, IMessage message);

    // Serializes a message as [view byte][message type][struct bytes].
    public static class MessageSerializer
    {
        /// <summary>
        /// ControlMessage is two ints, so a body of 8 bytes plus 2 header bytes is 10 bytes.
        /// </summary>
        public static byte[] Serialize(IMessage message, byte view)
        {
            byte[] body = Utils.StructToBytes(message);
            byte[] data = new byte[body.Length + 2];
            data[0] = view;
            data[1] = message.GetMessageType();
            Array.Copy(body, 0, data, 2, body.Length);
            return data;
        }

        /// <summary>
        /// Returns null, with view unchanged, for fewer than 2 bytes, an unknown type, or a body
        /// shorter than the struct. Bytes past the struct's size are allowed.
        /// </summary>
        public static IMessage Deserialize(byte[] data, ref byte view)
        {
            if (data == null || data.Length < 2)
                return null;

            // Boxed as object so BytesToStruct can fill it by ref.
            object message;
            switch (data[1])
            {
                case PlayerInfoMessage.MessageType: message = new PlayerInfoMessage(); break;
                case ControlMessage.MessageType: message = new ControlMessage(); break;
                case TransformMessage.MessageType: message = new TransformMessage(); break;
                case TextMessage.MessageType: message = new TextMessage(); break;
                default: return null;
            }

            byte[] body = new byte[data.Length - 2];
            Array.Copy(data, 2, body, 0, body.Length);
            // ControlMessage needs a body of 8 bytes, which is 10 on the wire.
            if (body.Length < System.Runtime.InteropServices.Marshal.SizeOf(message))
                return null;

            Utils.BytesToStruct(body, ref message);
            view = data[0];
            return (IMessage)message;
        }
    }
}
