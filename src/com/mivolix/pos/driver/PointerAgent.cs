/*
 * Owns one zeroed block of global unmanaged memory that a native call can fill or read. Helpers
 * write bytes or an int into the block and read back bytes, a byte, an int or an ANSI string. Only
 * the finalizer frees the block, so Pointer must not be used once the agent is unreachable.
 */
using System;
using System.Runtime.InteropServices;


namespace com.mivolix.pos.driver
{
    internal class PointerAgent
    {
        #region Private Fields

        private IntPtr m_Pointer;
        private int m_Size;

        #endregion
        #region Public Properties

        public IntPtr Pointer
        {
            get { return m_Pointer; }
        }

        public int Size
        {
            get { return m_Size; }
        }

        #endregion
        #region Constructors

        // One byte more than asked, so that a string read from a full buffer still ends.
        public PointerAgent(int size)
        {
            // Size reports the requested size and leaves out the extra terminator byte.
            m_Size = size;
            m_Pointer = Marshal.AllocHGlobal(size + 1);
            InitializeBuffer();
        }

        ~PointerAgent()
        {
            Marshal.FreeHGlobal(m_Pointer);
        }

        #endregion
        #region Public Methods

        public void SetValue(byte[] value)
        {
            Marshal.Copy(value, 0, m_Pointer, value.Length);
        }

        public void SetValue(int value)
        {
            Marshal.WriteInt32(m_Pointer, value);
        }

        public byte[] ToByteArray(int length)
        {
            byte[] value = new byte[length];
            Marshal.Copy(m_Pointer, value, 0, length);
            return value;
        }

        public string ToStringValue()
        {
            // Reads up to the first zero byte. While the extra byte at index Size still holds
            // zero, a 4-byte agent yields at most 4 characters.
            return Marshal.PtrToStringAnsi(m_Pointer);
        }

        public byte ToByte()
        {
            return Marshal.ReadByte(m_Pointer);
        }

        public int ToInt()
        {
            return Marshal.ReadInt32(m_Pointer);
        }

        public void InitializeBuffer()
        {
            Marshal.Copy(new byte[m_Size + 1], 0, m_Pointer, m_Size + 1);
        }

        #endregion
    }
}
