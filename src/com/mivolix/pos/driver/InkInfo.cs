/*
 * Exposes ink level, ink type, model and maker from a packed native ink record kept in COM task
 * memory. The constructor allocates the block, writes an empty record into it and reads it back.
 * Call Update after the block is filled, because every property reads only the managed copy.
 */
using System;
using System.Runtime.InteropServices;


namespace com.mivolix.pos.driver
{
    public class InkInfo : Struct
    {
        #region Private Fields

        private STINKINFO m_Struct;

        #endregion
        #region Public Properties

        public byte InkLevel
        {
            get { return m_Struct.cInkLevel; }
        }

        public InkType InkType
        {
            get { return (InkType)m_Struct.cInkType; }
        }

        public String Model
        {
            // TrimEnd drops only trailing NUL padding, so a 16-char field holding "AB" followed by
            // 14 NULs yields "AB".
            get { return new String(m_Struct.szModel).TrimEnd('\0'); }
        }

        public String Maker
        {
            get { return new String(m_Struct.szMaker).TrimEnd('\0'); }
        }

        public override int Size
        {
            get { return Marshal.SizeOf(m_Struct); }
        }

        #endregion
        #region Constructors

        public InkInfo()
        {
            m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));
            m_Struct = new STINKINFO();
            CreatePtrToStruct();
            Update();
        }

        #endregion
        #region Internal Methods

        internal override void Update()
        {
            m_Struct = (STINKINFO)Marshal.PtrToStructure(m_ptrToStruct, typeof(STINKINFO));
        }

        internal override void CreatePtrToStruct()
        {
            Marshal.StructureToPtr(m_Struct, m_ptrToStruct, false);
        }

        #endregion
        #region Structure

        // struct, in C++.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct STINKINFO
        {
            internal byte cInkLevel;
            internal byte cInkType;

            /// <summary>
            /// Under the default Ansi char set each char is marshalled as one byte, so the whole
            /// record is 2 + 16 + 16 = 34 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal char[] szModel;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal char[] szMaker;
        }

        #endregion
    }
}
