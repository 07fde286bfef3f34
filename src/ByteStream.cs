using System;

namespace Utility
{
    /// <summary>
    /// 依次写入给定的字节数组，每个值接在上一个之后
    /// </summary>
    public class ByteStream
    {
        private readonly byte[] m_buffer;
        private int m_offset;

        public ByteStream(byte[] buffer)
        {
            m_buffer = buffer;
        }

        /// <summary>
        /// Writes the value's 4 bytes in the machine's byte order and returns this stream, so calls
        /// chain.
        /// </summary>
        public ByteStream StreamIn(float value)
        {
            BitConverter.GetBytes(value).CopyTo(m_buffer, m_offset);
            m_offset += sizeof(float);
            return this;
        }
    }
}
