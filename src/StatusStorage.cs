using System;

namespace MultiplyChannel
{
    /// <summary>
    /// 旧输入系统的状态存储：按键、摇杆和追踪器各 16 个
    /// </summary>
    [Obsolete("This class is part of Old Input/Output System, the Old One has been Discard")]
    public static class StatusStorage
    {
        public static Button[] s_keys = new Button[16];
        public static Axis[] s_Axises = new Axis[16];
        public static CTransform[] s_Trackers = new CTransform[16];
    }

    public enum KeyState
    {
        None,
        Down,
        Hold,
        Up
    }

    [Obsolete("This class is part of Old Input/Output System, the Old One has been Discard")]
    public class Button
    {
        private float m_value;
        private KeyState m_state = KeyState.None;

        public float Value
        {
            get { return m_value; }
        }

        public KeyState State
        {
            get { return m_state; }
        }

        public void Set(float value, KeyState state)
        {
            m_value = value;
            m_state = state;
        }
    }

    /// <summary>
    /// 可以写入和读出字节流的数据
    /// </summary>
    public interface IStreamable
    {
        /// <summary>
        /// Reads from data at offset, at most len bytes, and returns how many were used; 0 when
        /// the input is too short.
        /// </summary>
        int FromStream(byte[] data, int offset, int len);

        byte[] ToStream();

        int StreamSize();
    }
}
