/*
 * Mirrors a versioned print header of three packed ints into COM task memory allocated once in the
 * constructor. Update reads the block back into the managed struct, and CreatePtrToStruct writes
 * the struct out to the block.
 */
using System;
using System.Runtime.InteropServices;

namespace com.mivolix.pos.driver
{
	public class MFPrint : MF
	{
		#region Consts

		private const int MF_PRINT_VERSION01 = (0x0101);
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
		public MFPrint()
		{
			m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));

			m_Struct = new MF_Print();

			// iSize records the 12-byte marshalled size and iVersion holds 0x0101. The header is
			// written out and read straight back before the constructor returns.
			m_Struct.iSize = Marshal.SizeOf(m_Struct);
			m_Struct.iVersion = MF_PRINT_VERSION01;
			m_Struct.iRet = 0;

			CreatePtrToStruct();

			Update();
		}
		#endregion

		#region update
		internal override void Update()
		{
			m_Struct = (MF_Print)Marshal.PtrToStructure(m_ptrToStruct, typeof(MF_Print));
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
		private MF_Print m_Struct;

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct MF_Print
		{
			internal int iSize;
			internal int iVersion;
			internal int iRet;
		}
		#endregion
	}
}
