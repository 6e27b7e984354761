/*
 * Wraps one native MF_Base parameter block, held in CoTaskMem memory at the inherited
 * m_ptrToStruct, and keeps a managed copy in m_Struct for the properties. Property setters change
 * only that copy. CreatePtrToStruct must run before native code reads the block, and Update must
 * run afterwards to see what it wrote; an Update in between discards unsent changes. BuzzerHz and
 * BuzzerCount expose the two buzzer arrays through MfBuzzerType indexers that edit the same copy.
 */
using System;
using System.Runtime.InteropServices;

namespace com.mivolix.pos.driver
{
	public class MFBase : MF
	{
		#region Consts

		#region MF_BASE_VERSION

		private const int MF_BASE_VERSION01 = (0x0101);
		#endregion

		#region MF_BUZZER_TYPE
		private const int MF_BUZZER_TYPE_MAX = 3;
		#endregion

		#region MF_BASE_MESSAGE
		private const UInt32 MF_BASE_MESSAGE_NO_MESSAGE = 0x00000001;
		private const UInt32 MF_BASE_MESSAGE_EVENT = 0x00000002;
		#endregion
		#endregion

		#region Property

		#region Version
		public int Version
		{
			get
			{
				return (m_Struct.iVersion);
			}
		}
		#endregion

		#region Ret
		public ErrorCode Ret
		{
			get
			{
				return (ErrorCode)(m_Struct.iRet);
			}

		}
		#endregion

		#region Timeout
		public int Timeout
		{
			get
			{
				return (m_Struct.dwTimeout);
			}
			set
			{
				m_Struct.dwTimeout = value;
			}
		}
		#endregion

		#region NotifyEvent
		internal IntPtr NotifyEvent
		{
			get 
			{ 
				// Refreshes from unmanaged memory first so a natively written pointer is seen; a
				// zero pointer returns IntPtr.Zero instead of reading address zero.
				Update();
				if (m_Struct.lphNotifyEvent == IntPtr.Zero)
					return (IntPtr.Zero);

				// Reads 32 bits at the stored address and widens them to IntPtr.
				return ((IntPtr)Marshal.ReadInt32(m_Struct.lphNotifyEvent));
			}
		}
		#endregion

		#region ErrorEject
		public MfEjectType ErrorEject
		{
			get
			{
				return ((MfEjectType)m_Struct.wErrorEject);
			}
			set
			{
				m_Struct.wErrorEject = (UInt16)value;
			}
		}
		#endregion

		#region UseNVMemory
		public MfNVMemory UseNVMemory
		{
			get
			{
				return ((MfNVMemory)m_Struct.bUseNVMemory);
			}
			set
			{
				m_Struct.bUseNVMemory = (byte)value;
			}
		}
		#endregion

		#region BuzzerHz
		public class BuzzerHzClass
		{
			#region Constractor

			internal BuzzerHzClass(MFBase mf)

			{
				this.mf = mf;
			}

			#endregion

			#region Property

			#region Default
			/// <summary>
			/// (int)Type indexes a three-element array, so any type outside 0 to 2 throws
			/// IndexOutOfRangeException.
			/// </summary>
			public MfBuzzerHz this[MfBuzzerType Type]
			{
				get
				{
					return ((MfBuzzerHz)mf.m_Struct.bBuzzerHz[(int)Type]);
				}
				set
				{
					mf.m_Struct.bBuzzerHz[(int)Type] = (byte)value;
				}
			}

			#endregion
			#endregion
			#region data
			private MFBase mf;
			#endregion
		}
		#endregion

		#region BuzzerCount
		public class BuzzerCountClass
		{
			#region Constractor

			internal BuzzerCountClass(MFBase mf)
			{
				this.mf = mf;
			}

			#endregion

			#region Property

			#region Default
			public MfBuzzerCount this[MfBuzzerType Type]
			{
				get
				{
					return ((MfBuzzerCount)mf.m_Struct.bBuzzerCount[(int)Type]);
				}
				set
				{
					mf.m_Struct.bBuzzerCount[(int)Type] = (byte)value;
				}
			}

			#endregion
			#endregion
			#region data
			private MFBase mf;
			#endregion
		}
		#endregion

		public BuzzerHzClass BuzzerHz;
		public BuzzerCountClass BuzzerCount;

		#region PortName
		public string PortName
		{
			get
			{
				// cPortName marshals as 256 one-byte ANSI chars; trailing NULs are trimmed, so an
				// all-NUL name yields an empty string.
				return (new string(m_Struct.cPortName).TrimEnd('\0'));
			}
		}
		#endregion

		#region SuccessEject
		public MfEjectType SuccessEject
		{
			get
			{
				return ((MfEjectType)m_Struct.wSuccessEject);
			}
			set
			{
				m_Struct.wSuccessEject = (UInt16)value;
			}
		}
		#endregion

		#region Size
		/// <summary>
		/// With Pack = 1 there is no padding: 20 bytes of ints, two IntPtrs, 2 + 3 + 3 + 1 + 256 +
		/// 2 bytes, giving 303 in a 64-bit process and 295 in a 32-bit one.
		/// </summary>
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
		public MFBase()
		{
			// Marshal.SizeOf works from the type layout, so the block can be sized before m_Struct
			// is filled.
			m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));

			BuzzerHz   = new BuzzerHzClass(this);
			BuzzerCount = new BuzzerCountClass(this);

			m_Struct = new MF_Base();

			m_Struct.iSize = Marshal.SizeOf(m_Struct);
			m_Struct.iVersion = MF_BASE_VERSION01;
			m_Struct.iRet = 0;
			// Only the error eject gets a default; SuccessEject and UseNVMemory stay zero.
			m_Struct.wErrorEject = (UInt16)MfEjectType.MF_EJECT_DISCHARGE;
			m_Struct.dwNotifyType = MF_BASE_MESSAGE_EVENT;

			CreatePtrToStruct();

			// Reloads m_Struct from the block just written, so the buzzer arrays and port name
			// hold marshalled arrays of their fixed sizes.
			Update();
		}
		#endregion

		#region update
		internal override void Update()
		{
			m_Struct = (MF_Base)Marshal.PtrToStructure(m_ptrToStruct, typeof(MF_Base));
		}
		#endregion

		#region CreatePtrToStruct
		internal override void  CreatePtrToStruct()
		{
			// Reset on every push, so no other notify type ever reaches native memory.
			m_Struct.dwNotifyType = MF_BASE_MESSAGE_EVENT;

			// fDeleteOld is false, so nothing the block held before is freed first; every field is
			// inline or a raw IntPtr.
			Marshal.StructureToPtr(m_Struct, m_ptrToStruct, false);
		}
		#endregion

		#endregion

		#region Data
		private MF_Base m_Struct;

		/// <summary>
		/// Pack = 1 removes padding, so the field order and widths here fix the exact byte layout
		/// the native side reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct MF_Base
		{
			internal int iSize;
			internal int iVersion;
			internal int iRet;
			internal UInt32 dwNotifyType;
			internal int dwTimeout;
			internal IntPtr lphNotifyEvent;
			internal IntPtr hProgressWnd;
			internal UInt16 wErrorEject;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MF_BUZZER_TYPE_MAX)]
			internal byte[] bBuzzerHz;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MF_BUZZER_TYPE_MAX)]
			internal byte[] bBuzzerCount;
			internal byte bUseNVMemory;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			internal char[] cPortName;
			internal UInt16 wSuccessEject;
		}
		#endregion
	}
}
