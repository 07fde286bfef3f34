/*
 * Holds the input and tracking state of the input/output layer marked obsolete here, kept in the
 * shared StatusStorage arrays whose slots 0 to 15 Init fills with buttons, axes and trackers.
 * MessageHandler's static setters write into those slots by index, and its LateSyncUpdate override
 * ages button edges once per synchronised update. Axis and CTransform implement IStreamable:
 * ToStream and FromStream share one byte layout, and FromStream returns the bytes consumed, or 0
 * when the buffer is too short. CTransform also carries a one-shot change flag that its setters
 * raise and reading IsChange clears.
 */
using System;
using UnityEngine;
using Utility;
namespace MultiplyChannel
{
    /// <summary>
    /// 当时的一个旧的输入和输出封装类，已经被弃用
    /// </summary>
    [Obsolete("MessageHandler is part of Old Input/Output System, the Old One has been Discard")]
    public class MessageHandler : SynchronizeBehavior
    {

        /// <summary>
        /// Puts a fresh Axis, Button and CTransform in slots 0 to 15. The static setters below
        /// dereference these slots, so they rely on the slots being filled.
        /// </summary>
        protected override void Init()
        {
            for (int i = 0; i < 16; ++i)
            {
                StatusStorage.s_Axises[i] = new Axis();
                StatusStorage.s_keys[i] = new Button();
                StatusStorage.s_Trackers[i] = new CTransform();
            }
        }

        /// <summary>
        /// Turns edge states into level states once per sync step: Down becomes Hold with value 1,
        /// and Up becomes None with value 0. A press or release therefore reads as Down or Up only
        /// until the next call.
        /// </summary>
        protected override void LateSyncUpdate()
        {
            for (int i = 0; i < 16; ++i)
            {
                if (StatusStorage.s_keys[i].State == KeyState.Down)
                {
                    StatusStorage.s_keys[i].Set(1, KeyState.Hold);
                }
                else if (StatusStorage.s_keys[i].State == KeyState.Up)
                {
                    StatusStorage.s_keys[i].Set(0, KeyState.None);
                }
            }
        }

        /// <summary>
        /// keyid indexes StatusStorage.s_keys directly, so it must be one of the slots Init filled,
        /// 0 to 15.
        /// </summary>
        public static void SetKey(int keyid, KeyState state, float value)
        {
            StatusStorage.s_keys[keyid].Set(value, state);
        }

        /// <summary>
        /// Derives the value from the state: Down or Hold give 1, and any other state gives 0.
        /// </summary>
        public static void SetKey(int keyid, KeyState state)
        {
            float value = 0;
            if (state == KeyState.Down || state == KeyState.Hold)
                value = 1;

            StatusStorage.s_keys[keyid].Set(value, state);
        }

        /// <summary>
        /// Writes into the slot's existing Axis, and Axis.Set replaces the whole vector.
        /// </summary>
        public static void SetAxis(int id, float hOffset, float vOffset)
        {
            StatusStorage.s_Axises[id].Set(hOffset, vOffset);
        }

        public static void SetAxis(int id, Vector2 axis)
        {
            StatusStorage.s_Axises[id].Set(axis);
        }

        public static void SetTrackerPosition(int id, Vector3 pos)
        {
            StatusStorage.s_Trackers[id].SetPosition(pos);
        }

        public static void SetTrackerRotation(int id, Quaternion quat)
        {
            StatusStorage.s_Trackers[id].SetRotation(quat);
        }

        /// <summary>
        /// Stores the given object itself in the slot, so later calls through the other tracker
        /// setters change the caller's instance.
        /// </summary>
        public static void SetTrackerTransform(int id, CTransform transform)
        {
            StatusStorage.s_Trackers[id] = transform;
        }

        /// <summary>
        /// Each call raises the tracker's change flag only if the new value differs from the stored
        /// one.
        /// </summary>
        public static void SetTrackerTransform(int id, Vector3 pos, Quaternion quat)
        {
            StatusStorage.s_Trackers[id].SetPosition(pos);
            StatusStorage.s_Trackers[id].SetRotation(quat);
        }

        public static void SetTrackerMoveVelocity(int id, Vector3 velocity)
        {
            StatusStorage.s_Trackers[id].SetMoveVelocity(velocity);
        }

        public static void SetTrackerRotationVelocity(int id, Quaternion velocity)
        {
            StatusStorage.s_Trackers[id].SetRotationVelocity(velocity);
        }

        public static void SetTrackerDeltaTimeVelocity(int id, float velocity)
        {
            // The delta-time values are plain public fields, so writing them here or in the
            // acceleration variant does not raise the change flag.
            StatusStorage.s_Trackers[id].DeltaTimeVelocity = velocity;
        }

        public static void SetTrackerMoveAcceleration(int id, Vector3 acc)
        {
            StatusStorage.s_Trackers[id].SetMoveAcceleration(acc);
        }

        public static void SetTrackerRotationAcceleration(int id, Quaternion acc)
        {
            StatusStorage.s_Trackers[id].SetRotationAcceleration(acc);
        }

        public static void SetTrackerDeltaTimeAcceleration(int id, float acc)
        {
            StatusStorage.s_Trackers[id].DeltaTimeAcceleration = acc;
        }
    }

    [Obsolete("This class is part of Old Input/Output System, the Old One has been Discard")]
    public class Axis : IStreamable
    {
        private Vector2 m_axis = Vector2.zero;
        /// <summary>
        /// Starts true, so a first IsRelease on a centred axis reports released.
        /// </summary>
        private bool m_lastRelease = true;
        /// <summary>
        /// Both dead-zone components are zero, so IsRelease treats the axis as released only when
        /// both components are exactly zero.
        /// </summary>
        private static readonly Vector2 m_deadZone = new Vector2(0.0f, 0.0f);

        public Vector2 axis
        {
            get { return m_axis; }
        }

        public void Set(float x, float y)
        {
            Set(new Vector2(x, y));
        }

        public void Set(Vector2 axis)
        {
            if (m_axis != axis)
            {
                m_axis = axis;
            }
        }

        /// <summary>
        /// Reports a release only when the axis is centred now and was centred at the previous
        /// call, and it records the current state on every call, so each call changes what the next
        /// one returns. Example: (0.5, 0) gives false, then (0, 0) still gives false, and a second
        /// (0, 0) gives true.
        /// </summary>
        public bool IsRelease()
        {
            var releaseHorizontal = Math.Abs(m_axis.x) <= m_deadZone.x;
            var releaseVertical = Math.Abs(m_axis.y) <= m_deadZone.y;
            var releaseNow = releaseHorizontal && releaseVertical;
            var ret = releaseNow && m_lastRelease;
            m_lastRelease = releaseNow;
            return ret;
        }

        public void Clear()
        {
            m_axis = Vector2.zero;
        }

        /// <summary>
        /// Expects two 4-byte floats, x then y, in BitConverter's platform byte order. Returns 0
        /// when fewer than 8 bytes are offered or the span runs past the array, and 8 otherwise.
        /// </summary>
        public int FromStream(byte[] data, int offset, int len)
        {
            if (len < 8 || offset + len > data.Length)
                return 0;
            //控制器摇杆x，y数据
            float hx = BitConverter.ToSingle(data, offset);
            float vy = BitConverter.ToSingle(data, offset + 4);
            Set(hx, vy);
            return 8;
        }

        public byte[] ToStream()
        {
            byte[] ret = new byte[8];
            // Writes x into bytes 0 to 3 and y into bytes 4 to 7, the layout FromStream reads
            // back.
            Array.Copy(BitConverter.GetBytes(m_axis.x), ret, 4);
            Array.Copy(BitConverter.GetBytes(m_axis.y), 0, ret, 4, 4);
            return ret;
        }

        public int StreamSize()
        {
            return 8;
        }
    }

    [Obsolete("This class is part of Old Input/Output System, the Old One has been Discard")]
    public class CTransform : IStreamable
    {
        /// <summary>
        /// The two delta-time values are read and written directly and travel at the end of the
        /// stream.
        /// </summary>
        public float DeltaTimeVelocity;
        public float DeltaTimeAcceleration;
        private Vector3 m_pos;
        private Vector3 m_mvV;
        private Vector3 m_mvA;
        private Quaternion m_rot;
        private Quaternion m_rotV;
        private Quaternion m_rotA;

        /// <summary>
        /// Starts true, so the first IsChange read on a new instance reports a change.
        /// </summary>
        private bool m_change = true;

        /// <summary>
        /// 位置
        /// </summary>
        public Vector3 Position
        {
            get { return m_pos; }
        }


        /// <summary>
        /// 速度
        /// </summary>
        public Vector3 MoveVelocity
        {
            get { return m_mvV; }
        }

        /// <summary>
        /// 加速度
        /// </summary>
        public Vector3 MoveAcceleration
        {
            get { return m_mvA; }
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public Quaternion Rotation
        {
            get { return m_rot; }
        }

        /// <summary>
        /// 角速度
        /// </summary>
        public Quaternion RotationVelocity
        {
            get { return m_rotV; }
        }

        /// <summary>
        /// 角加速度
        /// </summary>
        public Quaternion RotationAcceleration
        {
            get { return m_rotA; }
        }

        /// <summary>
        /// Reading this clears the flag, so it returns true at most once per change and only one
        /// reader sees each change.
        /// </summary>
        public bool IsChange
        {
            get
            {
                if (m_change)
                {
                    m_change = false;
                    return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Rotations and their rates start at identity instead of the all-zero default quaternion.
        /// </summary>
        public CTransform()
        {
            m_pos = Vector3.zero;
            m_rot = Quaternion.identity;
            m_mvV = Vector3.zero;
            m_rotV = Quaternion.identity;
            DeltaTimeVelocity = 0.0f;
            m_mvA = Vector3.zero;
            m_rotA = Quaternion.identity;
            DeltaTimeAcceleration = 0.0f;
        }

        /// <summary>
        /// 92 bytes are three Vector3 values (3 × 12 = 36), three quaternions (3 × 16 = 48) and two
        /// floats (8).
        /// </summary>
        public int StreamSize()
        {
            return 92;
        }

        /// <summary>
        /// Each setter compares with the stored value and raises m_change only on an actual
        /// difference, so writing the same position every frame does not signal a change.
        /// </summary>
        public void SetPosition(Vector3 v3)
        {
            if (m_pos != v3)
            {
                m_pos = v3;
                m_change = true;
            }
        }

        public void SetPosition(float x, float y, float z)
        {
            SetPosition(new Vector3(x, y, z));
        }

        public void SetRotation(Quaternion quat)
        {
            if (m_rot != quat)
            {
                m_rot = quat;
                m_change = true;
            }
        }

        public void SetRotation(float x, float y, float z, float w)
        {
            SetRotation(new Quaternion(x, y, z, w));
        }
        public void SetMoveVelocity(Vector3 v)
        {
            if (v != m_mvV)
            {
                m_mvV = v;
                m_change = true;
            }
        }
        public void SetRotationVelocity(Quaternion v)
        {
            if (v != m_rotV)
            {
                m_rotV = v;
                m_change = true;
            }
        }
        public void SetMoveAcceleration(Vector3 a)
        {
            if (a != m_mvA)
            {
                m_mvA = a;
                m_change = true;
            }
        }

        public void SetRotationAcceleration(Quaternion a)
        {
            if (a != m_rotA)
            {
                m_rotA = a;
                m_change = true;
            }
        }

        /// <summary>
        /// Writes position, move velocity and move acceleration, then rotation, rotation velocity
        /// and rotation acceleration, and last the two delta times, the order in which FromStream
        /// reads them.
        /// </summary>
        public byte[] ToStream()
        {
            byte[] ret = new byte[96];
            ByteStream stream = new ByteStream(ret);
            stream.StreamIn(m_pos.x).StreamIn(m_pos.y).StreamIn(m_pos.z);
            stream.StreamIn(m_mvV.x).StreamIn(m_mvV.y).StreamIn(m_mvV.z);
            stream.StreamIn(m_mvA.x).StreamIn(m_mvA.y).StreamIn(m_mvA.z);
            stream.StreamIn(m_rot.x).StreamIn(m_rot.y).StreamIn(m_rot.z).StreamIn(m_rot.w);
            stream.StreamIn(m_rotV.x).StreamIn(m_rotV.y).StreamIn(m_rotV.z).StreamIn(m_rotV.w);
            stream.StreamIn(m_rotA.x).StreamIn(m_rotA.y).StreamIn(m_rotA.z).StreamIn(m_rotA.w);

            stream.StreamIn(DeltaTimeVelocity).StreamIn(DeltaTimeAcceleration);
            return ret;
        }

        public int FromStream(byte[] data, int offset, int len)
        {
            // Returns 0 and leaves the object unchanged when fewer than 92 bytes are offered or
            // the span runs past the array.
            if (len < 92 || offset + len > data.Length)
                return 0;

            // Offsets follow the StreamSize layout: vectors at 0, 12 and 24, quaternions at 36, 52
            // and 68, and delta times at 84 and 88.
            read_v3(ref m_pos, data, offset);
            read_v3(ref m_mvV, data, offset + 12);
            read_v3(ref m_mvA, data, offset + 24);

            read_quat(ref m_rot, data, offset + 36);
            read_quat(ref m_rotV, data, offset + 52);
            read_quat(ref m_rotA, data, offset + 68);

            DeltaTimeVelocity = BitConverter.ToSingle(data, offset + 84);
            DeltaTimeAcceleration = BitConverter.ToSingle(data, offset + 88);
            // The change flag is raised after every successful read, even when the incoming values
            // equal the stored ones.
            m_change = true;
            return 92;
        }

        /// <summary>
        /// Writes through ref straight into the given field. offset must leave 12 bytes in data,
        /// which FromStream's length check ensures.
        /// </summary>
        private void read_v3(ref Vector3 v3, byte[] data, int offset)
        {
            v3.x = BitConverter.ToSingle(data, offset);
            v3.y = BitConverter.ToSingle(data, offset + 4);
            v3.z = BitConverter.ToSingle(data, offset + 8);
        }

        private void read_quat(ref Quaternion quat, byte[] data, int offset)
        {
            quat.x = BitConverter.ToSingle(data, offset);
            quat.y = BitConverter.ToSingle(data, offset + 4);
            quat.z = BitConverter.ToSingle(data, offset + 8);
            quat.w = BitConverter.ToSingle(data, offset + 12);
        }
    }
}
