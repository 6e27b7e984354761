/*
 * Declares the managed entry points into EpsStmApi.dll: delegate types the library calls back
 * into, and static extern functions grouped into monitoring, printer command, information, MICR,
 * scanner and ESCN sections. A session starts with BiOpenMonPrinter, whose int result is what most
 * other functions take as iHandle, and ends with BiCloseMonPrinter. Nearly every function reports
 * its outcome as an ErrorCode, marshalled as the enum's underlying integer. Parameters typed
 * IntPtr are bare addresses, so the caller allocates, fills, reads and frees that memory. Each
 * callback delegate is registered by a SetXxxBackFunctionEx call and paired with a matching Cancel
 * call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;

namespace com.mivolix.pos.driver
{
	/// <summary>
	/// Holds nothing but the library name, so nothing here tracks open handles, locks or registered
	/// callbacks; callers must pair each open, lock and registration with its close, unlock or
	/// cancel themselves.
	/// </summary>
	internal class LibWrapper
	{
		/// <summary>
		/// Every import names this constant, so the DLL is located by the normal Windows search on
		/// the first call to any of them, and a missing DLL surfaces then as DllNotFoundException.
		/// </summary>
		private const string m_strLibrary = "EpsStmApi.dll";

		//Callback for Status monitoring function
		public delegate int StatusCallback(int dwTransactionNumber, short wMainStatus, short wSubStatus,
			[MarshalAs(UnmanagedType.LPStr)]string lpcPortName);

		// Callback for printer status
		public delegate int Callback(int asb,
			[MarshalAs(UnmanagedType.LPStr)]string portName);

		// Callback for ink status
		public delegate short InkCallback(short ink,
			[MarshalAs(UnmanagedType.LPStr)]string portName);

		// Callback for read statuses
		public delegate int ReadCallback(
			[MarshalAs(UnmanagedType.LPStr)]string portName);

		// Callback for battery statuses
		public delegate int BatteryCallback(byte bPowerStatus, byte bBatteryStatus, 
			[MarshalAs(UnmanagedType.LPStr)]string lpcPortName);

		// Callback for Button events for the Automatic Ticket Issuing Machine 
		public delegate int PresenterCallback(byte returncode,
			[MarshalAs(UnmanagedType.LPStr)]string lpcPortName);


		#region Monitor

		// MonClass
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern int BiOpenMonPrinter(
			Int32 nType,
			string pName);

		/// <summary>
		/// BiOpenMonPrinter returns a plain int rather than an ErrorCode, and that int is the only
		/// value this class offers to pass back here as iHandle.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCloseMonPrinter(
			int iHandle);            

		// Exclusive Control
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiLockPrinter(
			int iHandle,
			int timeout);

		/// <summary>
		/// Counterpart of BiLockPrinter; release the lock on every path, including failed calls
		/// made while it is held.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiUnlockPrinter(
			int iHandle);        

		// Other

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetMonInterval(
			int iHandle,
			UInt16 wNoPrnInterval,
			UInt16 wPrnInterval);

		/// <summary>
		/// Takes a single Ethernet interval, unlike BiSetMonInterval, which takes two separate
		/// UInt16 intervals (each 0 to 65535).
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetMonEtherInterval(
			int iHandle,
			UInt16 wEtherInterval);
		#endregion

		#region Printer Command

		/// <summary>
		/// Both buffers are raw addresses, so the caller allocates them (for example with
		/// Marshal.AllocHGlobal) and copies bytes in and out with Marshal.Copy. The bool is
		/// marshalled as a 4-byte Win32 BOOL by default.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiDirectIOEx(
			int iHandle,        // in : Handle
			int writeLen,       // int : Response writing data length (1-16)
			IntPtr writeCmd,    // byte[]  : Response writing data
			ref int readLen,    // in : Response data read buffer size and lresponse data length out
			IntPtr readBuff,    // buffer byte[]    : Response data read buffer
			int timeout,        // in : Timeout
			bool nullTerminate, // in : Terminate response data NULL
			byte option);       // in : Parameter option

		/// <summary>
		/// Like the calls that follow, this takes only the handle and reports solely through the
		/// returned ErrorCode.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiResetPrinter(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiForceResetPrinter(
			int iHandle);
        [DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiStampImprint(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCancelError(
			int iHandle);



		#endregion



		#region Information Acquisition Command

		/// <summary>
		/// The four bytes are written through pointers to the caller's variables; use them only
		/// after checking the returned ErrorCode.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetType(
			int iHandle,
            out byte typeid, out byte font, out byte exrom, out byte euspecial);

		/// <summary>
		/// No length travels with offlinecode, so the caller's buffer must already be as large as
		/// anything the native side writes there.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetOfflineCode(
			int iHandle,
			IntPtr offlinecode);

		/// <summary>
		/// Same signature as BiGetRealStatus below; the int filled here has the same type as the
		/// asb argument that Callback receives.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetStatus(
			int iHandle,
			out int asb);

		/// <summary>
		/// Unlike asb, the extended status is a 16-bit short.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetExtendStatus(
			int iHandle,
            out short extendasb);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetRealStatus(
			int iHandle,
			out int asb);

		/// <summary>
		/// The delegate becomes a native function pointer only for the length of this call, and the
		/// marshaller does not keep it reachable. The caller must hold a reference, for example in
		/// a field, until BiCancelStatusBack returns; otherwise the garbage collector may collect
		/// it and a later callback would jump into freed code. The same holds for every
		/// SetXxxBackFunctionEx import below.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetStatusBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)] 
				Callback callback);

		/// <summary>
		/// Release the delegate passed to BiSetStatusBackFunctionEx only after this returns.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCancelStatusBack(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetInkStatus(
			int iHandle,
			out short Status);

		/// <summary>
		/// pstInkInfo points to caller-allocated memory; after a successful call, read it with
		/// Marshal.PtrToStructure using a layout that matches the native one.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetInkInformation(
			int iHandle,
			IntPtr pstInkInfo);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetInkCartridgeStatus(
			int iHandle,
			IntPtr pstInkStatus);


		/// <summary>
		/// InkCallback returns short, unlike the other callbacks, which return int; a handler of
		/// the wrong shape will not compile against this parameter.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetInkStatusBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)] 
                InkCallback callback);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCancelInkStatusBack(
			int iHandle);

		/// <summary>
		/// The two bytes arrive in the same order as the first two parameters of BatteryCallback.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetBatteryStatus(
			int iHandle,
			out byte lpbPowerStatus,
			out byte lpbBatteryStatus);


		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetBatteryStatusBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)] 
                BatteryCallback callback);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCancelBatteryStatusBack(
			int iHandle);


		/// <summary>
		/// PresenterCallback receives one byte return code plus the port name; keep the delegate
		/// alive until BiCancelPresenterEventBack.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetPresenterEventBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)]
                PresenterCallback callback);



		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiCancelPresenterEventBack(
			int iHandle);



		/// <summary>
		/// Both values are single bytes, so each is limited to 0 to 255.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetPresenterTimeOut(
			int iHandle,
			Byte timeout,
			Byte option);

		/// <summary>
		/// ref passes the byte's address, so the native side can read the value the caller puts in
		/// and also overwrite it; after the call, the variable holds whatever the library left
		/// there.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiAutoPowerOffTime(
			int iHandle,
			Byte bMode,
			ref Byte lpbTime);
			
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiPowerOff(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
        public static extern ErrorCode BiCheckPrint(
            int iHandle,
            out byte result);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiEjectSheet(
			int iHandle);

		/// <summary>
		/// readno selects which counter to read, and BiResetCounter takes a byte selector of the
		/// same width; the value comes back as a 32-bit int.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetCounter(
			int iHandle,
			byte readno,
			out int readcounter);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiResetCounter(
			int iHandle,
			byte writeno);

		/// <summary>
		/// pBuffSize is a single byte passed both ways, so a buffer described through it can be at
		/// most 255 bytes.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiGetPrnCapability(
			int iHandle,
			byte prnID,
			ref Byte pBuffSize,
			IntPtr pBuff);

		/// <summary>
		/// Both the drawer selector and the pulse value are bytes passed unchanged.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiOpenDrawer(
			int iHandle,
			byte drawer,
			byte pulse);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiPreparePaperChange(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiRetractSheet(
			int iHandle);

		/// <summary>
		/// The file name is marshalled as an ANSI string by default, so characters outside the
		/// current code page are not preserved.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSendDataFile(
			int iHandle,
            string lpcFileName);

		/// <summary>
		/// Works like BiDirectIOEx, but names the command and read targets as ANSI strings instead
		/// of passing raw bytes; lpdwLength is passed by reference, like readLen there.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiDirectSendRead(
			int iHandle,
            string lpcCmdName,
            string lpcReadName,
			ref int lpdwLength,
			IntPtr lpbReadBuf,
			int dwTimeout,
			bool blNullTerminate);

		/// <summary>
		/// Takes no handle, so it is not tied to any opened session.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetDefaultEchoTime(
			Byte Count,
			UInt16 Timeout);

		/// <summary>
		/// The timeout here is a 32-bit UInt32, whereas BiSetDefaultEchoTime takes a 16-bit UInt16.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetEtherEchoTime(					// Ethernet model exclusive use
			int iHandle,
			Byte Count,
			UInt32 Timeout);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSetReadWaitTimeOut(				// Ethernet model exclusive use
			int iHandle,
			UInt16 wTimeOut);
		#endregion

		#region MICR Command
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRCleaning(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRGetStatus(
			int iHandle,
			out byte pStatus);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRLoadCheck(
			int iHandle);

		/// <summary>
		/// Both the font selector and the insertion wait are bytes, so each is limited to 0 to 255.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRReadCheck(
			int iHandle,
			byte readFont,
			byte waitInsertionTime);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICREjectCheck(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRCancelWaitCheckInsertion(
			int iHandle);

		/// <summary>
		/// The read size is a single ref byte, which caps the character buffer at 255; status and
		/// detail come back as separate bytes.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRRetransmissionCheckData(
			int iHandle,
			ref Byte pReadBuffSize,
			IntPtr readCharBuff,
			out byte pStatus,
			out byte pDetail,
			int timeout);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRSelectDataHandling(
			int iHandle,
			byte charSelect,
			byte detailSelect,
			byte errorSelect);

		/// <summary>
		/// ReadCallback receives only the port name, so the read results can only reach the caller
		/// through the size, buffer, status and detail addresses given here. That memory must stay
		/// allocated and unmoved (unmanaged, or pinned with GCHandle) until BiMICRCancelReadBack
		/// returns, along with the delegate itself.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRSetReadBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)]
                ReadCallback callback,
			IntPtr size,
			IntPtr buff,
			IntPtr status,
			IntPtr detail);

		/// <summary>
		/// Call this before freeing the memory or delegate given to BiMICRSetReadBackFunctionEx.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiMICRCancelReadBack(
			int iHandle);
		#endregion

		#region Scanner Command
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNClumpPaper(
			int iHandle);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetClumpStatus(
			int iHandle,
			out byte pStatus);

		/// <summary>
		/// pBuffSize is a ref UInt16: the caller's buffer size goes in, and the variable holds
		/// whatever the library wrote there afterwards.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetCroppingArea(
			int iHandle,
			ref UInt16 pBuffSize,
			IntPtr pBuff);

		/// <summary>
		/// Scanner cropping coordinates are bytes (0 to 255), whereas BiESCNDefineCropArea uses
		/// UInt16 coordinates.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSetCroppingArea(
			int iHandle,
			byte bAreaNo,
			byte bStartX,
			byte bStartY,
			byte bEndX,
			byte bEndY);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNDeleteCroppingArea(
			int iHandle,
			byte AreaNo);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetImageFormat(
			int iHandle,
			out byte pFormat);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSetImageFormat(
			int iHandle,
			byte bFormat);

		/// <summary>
		/// pListNum is passed by reference alongside the raw pIDList buffer, so size that buffer to
		/// match the count passed in.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetImageList(
			int iHandle,
			ref UInt16 pListNum,
			IntPtr pIDList);

		/// <summary>
		/// The threshold is a signed sbyte (-128 to 127), while the other three values are unsigned
		/// bytes; BiSCNSetImageQuality takes the same four types in the same order.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetImageQuality(
			int iHandle,
			out byte pColorDepth,
			out sbyte pThreshold,
			out byte pColor,
			out byte pExOption);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSetImageQuality(
			int iHandle,
			byte bColorDepth,
			sbyte bThreshold,
			byte bColor,
			byte bExOption);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetImageRemainingCapacity(
			int iHandle,
			out int pSize);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNGetScanArea(
			int iHandle,
			out byte pStartX,
			out byte pStartY,
			out byte pEndX,
			out byte pEndY);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSetScanArea(
			int iHandle,
			byte bStartX,
			byte bStartY,
			byte bEndX,
			byte bEndY);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNPreScan(
			int iHandle,
			out byte pResultStatus,
			out sbyte pThreshold);

		/// <summary>
		/// The byte bAddInforDataSize limits the additional data at pAddInforData to 255 bytes.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNReadImage(
			int iHandle,
			UInt16 wId,
			byte bSelectSheet,
			byte bWaitInsertionTime,
			byte bAddInforDataSize,
			IntPtr pAddInforData,
			byte bMemory);

		/// <summary>
		/// The buffer size is an int passed by reference, wider than the byte and UInt16 sizes used
		/// elsewhere.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNRetransmissionImage(
			int iHandle,
			UInt16 wId,
			ref int pBuffSize,
			IntPtr pBuff,
			out byte pImageXsize,
			out byte pStatus,
			out byte pDetail,
			int dwTimeout);
		/// <summary>
		/// Takes the image id as a 32-bit uint, while BiSCNReadImage and BiSCNRetransmissionImage
		/// use UInt16, so any id from those fits here without loss.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNDeleteImage(
			int iHandle,
			uint wID);


		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSelectScanFace(
			int iHandle,
			byte bFace);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSelectScanUnit(
			int iHandle,
			byte bSelectUnit);

		/// <summary>
		/// Same registration pattern as BiMICRSetReadBackFunctionEx, with one more address for the
		/// image width; every address and the delegate must stay valid until BiSCNCancelReadBack
		/// returns.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNSetReadBackFunctionEx(
			int iHandle,
			[MarshalAs(UnmanagedType.FunctionPtr)]
                ReadCallback callback,
			IntPtr size,
			IntPtr buffer,
			IntPtr xSize,
			IntPtr status,
			IntPtr detail);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNCancelReadBack(
			int iHandle);

		/// <summary>
		/// ptr is a bare address passed alongside wFunction; the caller supplies whatever memory
		/// block that function code expects.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNMICRFunction(
			int iHandle,
			IntPtr ptr,
			UInt16 wFunction);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiSCNMICRCancelFunction(
			int iHandle,
			UInt16 wEjectType);
		#endregion

		#region ESCN Functions

		/// <summary>
		/// Takes only a storage-type byte and no handle.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNEnable(
			byte bStoreType);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetAutoSize(
			int iHandle,
			out byte pCapAutoSize);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNSetAutoSize(
			int iHandle,
			byte bCapAutoSize);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetCutSize(
			int iHandle,
			out UInt16 pCutSize);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNSetCutSize(
			int iHandle,
			UInt16 wCutSize);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetDocumentSize(
			int iHandle,
			out UInt16 pDocumentWidth,
			out UInt16 pDocumentHeight);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNSetDocumentSize(
			int iHandle,
			UInt16 wDocumentWidth,
			UInt16 wDocumentHeight);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetRotate(
			int iHandle,
			out byte pCapRotate);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNSetRotate(
			int iHandle,
			byte bCapRotate);

		/// <summary>
		/// Coordinates are UInt16 (0 to 65535); bCropAreaID is the id that BiESCNStoreImage later
		/// takes.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNDefineCropArea(
			int iHandle,
			byte bCropAreaID,
			UInt16 wStartX,
			UInt16 wStartY,
			UInt16 wEndX,
			UInt16 wEndY);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetMaxCropAreas(
			int iHandle,
			out byte pMaxCropAreas);

		/// <summary>
		/// pFileID and pImageTagData are marshalled as ANSI strings; dwFileIndex is a 32-bit int.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNClearImage(
			int iHandle,
			byte bFlag,
			int dwFileIndex,
			string pFileID,
			string pImageTagData);

		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNGetRemainingImages(
			int iHandle,
			out byte pRemainingImages);

		/// <summary>
		/// pImageSize is passed both ways as an int, together with the caller's raw pImageData
		/// buffer.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNRetrieveImage(
			int iHandle,
			int dwFileIndex,
			string pFileID,
			string pImageTagData,
			ref int pImageSize,
			IntPtr pImageData);

		/// <summary>
		/// Selects an area previously set up through BiESCNDefineCropArea by its byte id.
		/// </summary>
		[DllImport(LibWrapper.m_strLibrary)]
		public static extern ErrorCode BiESCNStoreImage(
			int iHandle,
			int dwFileIndex,
			string pFileID,
			string pImageTagData,
			byte bCropAreaID);

		#endregion

	}
}
