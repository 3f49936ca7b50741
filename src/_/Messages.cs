using System;

namespace 쳏
{
    // A message of the room; 쳏() gives its type.
    public interface 쳇
    {
        byte 쳏();
    }

    public delegate void 첍(float percent);
    public delegate void 첬(bool success);
    public delegate void 첦();
    public delegate void 쳤(string[] participantIds);
    public delegate void 첼(RoomPlayer player);
    public delegate void 챺(bool isReliable, string senderId, 쳇 message);

    // Serializes a message as [view byte][message type][struct bytes].
    public static class 쳖
    {
        public static byte[] 쳏(쳇 message, byte view)
        {
            byte[] body = Utils.StructToBytes(message);
            byte[] data = new byte[body.Length + 2];
            data[0] = view;
            data[1] = message.쳏();
            Array.Copy(body, 0, data, 2, body.Length);
            return data;
        }

        public static 쳇 쳏(byte[] data, ref byte view)
        {
            if (data == null || data.Length < 2)
                return null;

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
            if (body.Length < System.Runtime.InteropServices.Marshal.SizeOf(message))
                return null;

            Utils.BytesToStruct(body, ref message);
            view = data[0];
            return (쳇)message;
        }
    }
}
