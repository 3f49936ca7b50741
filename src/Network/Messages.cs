/*
 * Declares the fixed-layout message structs exchanged through NetworkService; each implements
 * IMessage by returning its own constant type number, 1 to 4, from GetMessageType.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Network
{
    public struct PlayerInfoMessage : IMessage
    {
        public const byte MessageType = 1;

        public byte Option1;
        public byte Option2;
        public byte Option3;
        public byte Option4;

        /// <summary>
        /// ByValTStr with SizeConst 12 marshals the name as an inline 12-character buffer that
        /// includes the terminating null, so at most 11 characters survive marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string PlayerName;

        public byte GetMessageType()
        {
            return MessageType;
        }
    }

    public struct ControlMessage : IMessage
    {
        public const byte MessageType = 2;

        /// <summary>
        /// Values 1 and 2 occupy separate bits, so Flags can hold both at once as 3.
        /// </summary>
        public enum ControlFlags
        {
            FixedControl = 1,
            Handbrake = 2
        }

        public int Controls;
        public int Flags;

        public byte GetMessageType()
        {
            return MessageType;
        }
    }

    public struct TransformMessage : IMessage
    {
        public const byte MessageType = 3;

        public float time;
        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
        public float rpm;

        public int flags;

        public byte GetMessageType()
        {
            return MessageType;
        }
    }

    public struct TextMessage : IMessage
    {
        public const byte MessageType = 4;

        /// <summary>
        /// Same inline marshaling as PlayerName, with room for 15 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Text;

        public byte GetMessageType()
        {
            return MessageType;
        }
    }
}
