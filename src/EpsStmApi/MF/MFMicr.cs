/*
 * Holds a versioned MICR header of three packed ints in a managed struct mirrored by a block of
 * COM task memory. CreatePtrToStruct copies the struct into that block and Update copies it back,
 * so a change on either side appears on the other only after the matching call.
 */
using System;
using System.Runtime.InteropServices;

namespace com.mivolix.pos.driver
{
	public class MFMicr : MF
	{
		#region Consts

		private const int MF_MICR_VERSION01 = (0x0101);
		#endregion

		#region Property

		#region Size
		public override int Size
		{
			get
			{
				return(Marshal.SizeOf(m_Struct));
			}
		}
		#endregion

		#endregion

		#region method

		#region constructor
		public MFMicr()
		{
			// Sizing from the still-default m_Struct works because SizeOf depends only on the
			// type: three ints with Pack 1 give 12 bytes.
			m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));

			m_Struct = new MF_Micr();

			m_Struct.iSize = Marshal.SizeOf(m_Struct);
			m_Struct.iVersion = MF_MICR_VERSION01;
			m_Struct.iRet = 0;

			CreatePtrToStruct();

			Update();
		}
		#endregion

		#region update
		internal override void Update()
		{
			m_Struct = (MF_Micr)Marshal.PtrToStructure(m_ptrToStruct, typeof(MF_Micr));
		}
		#endregion

		#region CreatePtrToStruct
		internal override void  CreatePtrToStruct()
		{
			Marshal.StructureToPtr(m_Struct, m_ptrToStruct, false);
		}
		#endregion

		#endregion

		#region Data
		private MF_Micr m_Struct;

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct MF_Micr
		{
			internal int iSize;
			internal int iVersion;
			internal int iRet;
		}
		#endregion
	}
}
