/*
 * Wraps a two-integer job record (job ID and job status) in a managed struct mirrored by an
 * unmanaged memory block, so it can be passed by pointer. Property setters change only the managed
 * copy. The base class's StructPointer writes that copy into the block, and Update copies the
 * block back after it has been filled.
 */
using System;
using System.Runtime.InteropServices;


namespace com.mivolix.pos.driver
{
    public class EPSJobList : Struct
    {
        #region Private Fields

        private EPSJOBLIST m_Struct;

        #endregion
        #region Public Properties

        public Int32 JobID
        {
            get { return m_Struct.iJobID; }
            set { m_Struct.iJobID = value; }
        }

        public Int32 JobStatus
        {
            get { return m_Struct.dwJobStatus; }
            set { m_Struct.dwJobStatus = value; }
        }

        public override int Size
        {
            get { return Marshal.SizeOf(m_Struct); }
        }

        #endregion
        #region Constructors

        public EPSJobList()
        {
            // Marshal.SizeOf on the still-default struct gives 8 bytes, two Int32 fields with Pack
            // = 1. The block is allocated before anything is written to it.
            m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));
            m_Struct = new EPSJOBLIST();
            // Writing the struct and then reading it back leaves the managed copy and the block
            // holding the same zeroed values.
            CreatePtrToStruct();
            Update();
        }

        #endregion
        #region Internal Methods

        internal override void Update()
        {
            m_Struct = (EPSJOBLIST)Marshal.PtrToStructure(m_ptrToStruct, typeof(EPSJOBLIST));
        }

        internal override void CreatePtrToStruct()
        {
            // fDeleteOld is false, so nothing held by a structure already in the block is freed
            // before it is overwritten.
            Marshal.StructureToPtr(m_Struct, m_ptrToStruct, false);
        }

        #endregion
        #region Structure

        // struct, in C++.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EPSJOBLIST
        {
            internal Int32 iJobID;
            internal Int32 dwJobStatus;
        }

        #endregion
    }
}
