using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;

namespace com.mivolix.pos.driver
{
    // Parameters for the BiSetPowerOffTime API
    public enum Power
    {
        NOW         = 0,
        DIRECT_IO   = 1
    };

    // Parameters for the BiGetRealStatus API
    public enum ReadMode
    {
        NON_BLOCKING    = 0x00,
        BLOCKING        = 0x01
    };

    // Parameters for the BiSetStatusBackFunctionEx API
    public enum AlarmMode
    {
        NON_ALARM   = 0x00,
        ALARM       = 0x01
    };

    // Parameters for the BiGetInkStatusBackFunctionEx API
    public enum InkAlarmMode
    {
        INK_NON_ALARM = 0x00,
        INK_ALARM     = 0x02
    }

    //Parameters for the BiGetBatteryStatus API
    public enum DeviceType : byte
    {
        AC_POWER_SUPPLY_STATUS                 = 0,
        PS_BATTERY_STATUS                      = 1
    };

    //Parameters for the BiSetBatteryStatusBackFunctionEx APIs
    public enum BatteryAlarmMode : byte
    {
        BATTERY_ALARM_OFF                      = 0,
        BATTERY_ALARM_ON                       = 1
    };

    // Parameters for the BiPreparePaperChange API
    // Parameters for the BiRetractSheet API
    public enum Control
    {
        START   = 0,
        COMPLETE= 1
    };

    //Parameters for the BiPresenterEj and BiSetPresenterEventBackFunctionEx API
    public enum Mode
    {
        NON_ALARM   = 0x00,
        ALARM       = 0x01
    };

    // Parameters for the BiMICRReadCheck API
    public enum InsertionTime
    {
        NO_WAIT             = 0x00,
        /// <summary>
        /// MICRReadCheck takes the wait as an int and accepts 0–255, so this member must be cast to
        /// int when passed. 0xFF is the largest value its range check lets through.
        /// </summary>
        WAIT_UNTIL_INSERTED = 0xFF
    };

    // Parameters for the BiSCNMICRFunction APIs
    public enum FunctionType
    {
        /// <summary>
        /// Values group by their second hex digit: 0x001x set, 0x002x clear, 0x003x get, 0x004x
        /// other. SCNMICRFunction casts them to ushort for the native call and handles each group
        /// differently.
        /// </summary>
        START               = 0x0000,
        SET_BASE_PARAM      = 0x0010,
        SET_MICR_PARAM      = 0x0011,
        SET_FRONT_PARAM     = 0x0012,
        SET_BACK_PARAM      = 0x0013,
        SET_PRINT_PARAM     = 0x0014,
        CLEAR_BASE_PARAM    = 0x0020,
        CLEAR_MICR_PARAM    = 0x0021,
        CLEAR_FRONT_PARAM   = 0x0022,
        CLEAR_BACK_PARAM    = 0x0023,
        CLEAR_PRINT_PARAM   = 0x0024,
        GET_BASE_PARAM      = 0x0030,
        GET_MICR_PARAM      = 0x0031,
        GET_FRONT_STATUS    = 0x0032,
        GET_BACK_STATUS     = 0x0033,
        GET_PRINT_INFO      = 0x0034,
        DATA_RETRANS        = 0x0040,
        READ_HEAD_CLEANING  = 0x0041
    }

    /// <summary>
    /// Wraps one native monitor handle. Each method passes the native result through
    /// updateLastError, so a failure stays in LastError until ResetLastError or a successful
    /// OpenMonPrinter; a later successful call does not clear it.
    /// </summary>
    public class StatusAPI
    {
        /// <summary>
        /// Capacity of the text and MICR buffers. MICRLength and rdatasize hold it in a single
        /// byte, so it must stay at or below 255.
        /// </summary>
        private const int SIZE = 250;
        /// <summary>
        /// 4 MiB (4 × 1024 × 1024) image buffer. SCNRetransmissionImage allocates one per call;
        /// SCNSetReadBack allocates one that stays in SCNBuffer while registered.
        /// </summary>
        private const int IMAGESIZE = 4194304;
        /// <summary>
        /// Clears bits 0x10 and 0x80 of every byte of the status word before it is cast to ASB. For
        /// example, 0x80000019 becomes 0x00000009.
        /// </summary>
        private const int ASBMASK = 0x6F6F6F6F;
        /// <summary>
        /// Keeps exactly the bits defined in InkASB (0x001, 0x002, 0x004, 0x008, 0x020, 0x100,
        /// 0x200). For example, 0x0030 becomes 0x0020.
        /// </summary>
        private const short INKASBMASK = 0x032F;

		/// <summary>
		/// 0 means not open. OpenMonPrinter only ever stores a positive handle here, and IsValid
		/// relies on that.
		/// </summary>
		private int m_iHandle = 0;
		private ErrorCode m_LastError = ErrorCode.SUCCESS;

        /// <summary>
        /// Delegates handed to native code are kept in fields so the garbage collector cannot
        /// collect them while the native side may still call them. A collected delegate would leave
        /// native code calling a dangling function pointer.
        /// </summary>
        private LibWrapper.Callback         myCallback = null;
        private LibWrapper.InkCallback      myInkCallback = null;
        private LibWrapper.BatteryCallback  myBatteryCallback = null;
        private LibWrapper.PresenterCallback myPresenterCallback = null;

        /// <summary>
        /// The PointerAgent buffers registered together with a read callback are held here for the
        /// same reason: the native side writes into them after the registering call has returned.
        /// </summary>
        private LibWrapper.ReadCallback     myMicrCallback = null;
        private PointerAgent MICRLength = null;
        private PointerAgent MICRBuffer = null;
        private PointerAgent MICRStatus = null;
        private PointerAgent MICRDetail = null;
        private LibWrapper.ReadCallback     myScanCallback = null;
        private PointerAgent SCNLength = null;
        private PointerAgent SCNBuffer = null;
        private PointerAgent SCNImageX = null;
        private PointerAgent SCNStatus = null;
        private PointerAgent SCNDetail = null;

        /// <summary>
        /// The MF objects whose unmanaged structures were handed to SCNMICRFunction. Holding them
        /// keeps that memory reachable, and ScanWait calls Update on each one when scanning ends.
        /// </summary>
        private MFMicr m_Micr = null;
        private MFScan m_MfScanFront = null;
        private MFScan m_MfScanBack = null;
        private MFBase m_Base = null;
        private MFPrint m_Print = null;
        
        /// <summary>
        /// ScanWait passes this so the wait for the scan notification never times out.
        /// </summary>
        internal const uint INFINITE = 0xffffffff;
        [DllImport("Kernel32.dll")]
        internal extern static uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);
        internal const uint STATUS_WAIT_0 = 0x00000000;
        internal const uint STATUS_ABANDONED_WAIT_0 = 0x00000080;
        internal const uint WAIT_FAILED = 0xffffffff;
        internal const uint WAIT_OBJECT_0 = 0x00000000;
        internal const uint WAIT_ABANDONED = 0x00000080;
        [DllImport("Kernel32.dll")]
        internal extern static uint GetLastError();

        public StatusAPI()
        {
            init();
        }

        /// <summary>
        /// A constructor cannot return the result of OpenMonPrinter; check IsValid or LastError
        /// afterwards.
        /// </summary>
        public StatusAPI(OpenType type, string name)
        {
            init();
            OpenMonPrinter(type, name);
        }

        /// <summary>
        /// Closes a handle that is still open when the object is collected. Any exception is
        /// swallowed, since nothing can catch it on the finalizer thread.
        /// </summary>
        ~StatusAPI()
        {
            try
            {
                if (IsValid){CloseMonPrinter();}
                MICRBuffer = null;
                MICRLength = null;
                MICRStatus = null;
                MICRDetail = null;
                SCNLength = null;
                SCNBuffer = null;
                SCNImageX = null;
                SCNStatus = null;
                SCNDetail = null;
            }
            catch {}
        }

        private void init()
        {
            m_LastError = ErrorCode.SUCCESS;
            m_iHandle = 0;
            MICRBuffer = null;
            MICRLength = null;
            MICRStatus = null;
            MICRDetail = null;
            SCNLength = null;
            SCNBuffer = null;
            SCNImageX = null;
            SCNStatus = null;
            SCNDetail = null;
        }

        internal int Handle
        {
            get{return m_iHandle;}
        }

        public bool IsValid
        {
            get{return m_iHandle > 0;}
        }

        public ErrorCode LastError
        {
            get{return m_LastError;}
        }

        public void ResetLastError()
        {
            m_LastError = ErrorCode.SUCCESS;
        }

        /// <summary>
        /// A success never overwrites a stored failure. The argument is returned unchanged so calls
        /// can be wrapped inline.
        /// </summary>
        private ErrorCode updateLastError(ErrorCode error)
        {
            if(error != ErrorCode.SUCCESS)
            {
                m_LastError = error;
            }
            return error;
        }

        /// <summary>
        /// Accepts 0–65535 inclusive, the range of the ushort the value is cast to.
        /// </summary>
        private static bool InvalidUShort(int val)
        {
            return val < 0 || val > ushort.MaxValue;
        }

        /// <summary>
        /// Only negatives are rejected; every non-negative int fits in a uint.
        /// </summary>
        private static bool InvalidUInt(int val)
        {
            return val < 0;
        }

        /// <summary>
        /// Accepts 0–255 inclusive, so a value that passes survives the byte cast unchanged.
        /// </summary>
        private static bool InvalidByte(int val)
        {
            return val < 0 || val > byte.MaxValue;
        }

        /************************************************************/
        /* Method name  : OpenMonPrinter                            */
        /* Outline      :                                           */
        /* Arguments    : type      [I]  Connection method          */
        /*              : name      [I]  Printer model name         */
        /************************************************************/
        public ErrorCode OpenMonPrinter(OpenType type, string name)
        {
            // A second open on the same instance fails without touching the existing handle.
            if(IsValid){return updateLastError(ErrorCode.ERR_OPENED);}
            m_iHandle = LibWrapper.BiOpenMonPrinter((int)type, name);
            // A negative return is an error code, not a handle. For example, -30 is stored as
            // ERR_NO_PRINTER and the handle is reset to 0 so IsValid stays false.
            if(m_iHandle < 0)
            {
                m_LastError = (ErrorCode)m_iHandle;
                m_iHandle = 0;
            }
            else
            {
                // Unlike the other methods, a successful open clears LastError.
                m_LastError = ErrorCode.SUCCESS;
            }
            return m_LastError;
        }

        /*****************************************************/
        /* Method name  : CloseMonPrinter                    */
        /* Outline      :                                    */
        /* Arguments    : none                               */
        /*****************************************************/
        public ErrorCode CloseMonPrinter()
        {
            // The MF references and the handle are dropped whatever the close returns, so the
            // instance can be opened again afterwards.
            ErrorCode ret = updateLastError(LibWrapper.BiCloseMonPrinter(m_iHandle));
            m_Micr = null;
            m_MfScanFront = null;
            m_MfScanBack = null;
            m_Base = null;
            m_Print = null;
            m_iHandle = 0;
			return ret;
        }

        /********************************************************************/
        /* Method name  : LockPrinter                                       */
        /* Outline      : Exclude control with the other processes.         */
        /* Arguments    : timeout   [I]  Time-out value (ms)                */
        /********************************************************************/
        public ErrorCode LockPrinter(int timeout)
        {
            return updateLastError(LibWrapper.BiLockPrinter(m_iHandle, timeout));
        }

        /********************************************************************/
        /* Method name  : UnlockPrinter                                     */
        /* Outline      : Cancels a lock state.                             */
        /* Arguments    : none                                              */
        /********************************************************************/
        public ErrorCode UnlockPrinter()
        {
            return updateLastError(LibWrapper.BiUnlockPrinter(m_iHandle));
        }

        /********************************************************************/
        /* Method name  : Status                                            */
        /* Outline      : Return value of A/S Status                        */
        /* Arguments    : none                                              */
        /********************************************************************/
        public ASB Status
        {
            get
            {
                // The status is masked and returned whatever the native call reports. A failure
                // shows only in LastError, since a property cannot return the code.
                int status = (int)ASB.ASB_NO_RESPONSE;
                updateLastError(LibWrapper.BiGetStatus(m_iHandle, out status));
                return (ASB)(status & ASBMASK);
            }
        }

        /********************************************************************/
        /* Method name  : GetRealStatus                                     */
        /* Outline      : Return value of A/S Status                        */
        /* Arguments    : asb       [O] Read Status                         */
        /********************************************************************/
        public ErrorCode GetRealStatus(out ASB asb)
        {
            int status = (int)ASB.ASB_NO_RESPONSE;
            ErrorCode ret = LibWrapper.BiGetRealStatus(m_iHandle, out status);
            // asb is assigned even when the call fails, from whatever status holds.
            asb = (ASB)(status & ASBMASK);
            return updateLastError(ret);
        }

        /************************************************************************/
        /* Method name  : SetStatusBack                                         */
        /* Outline      : Starts monitoring by using StatusCallback.            */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode SetStatusBack()
        {
            // The delegate is created once and reused. When it already exists, the earlier
            // registration is cancelled first (that result is ignored) and the same delegate is
            // registered again.
            if (myCallback == null)
	    {
                myCallback  = new LibWrapper.Callback(asbUpdate);
	    }
	    else
	    {
		LibWrapper.BiCancelStatusBack(m_iHandle);
	    }
            return updateLastError(LibWrapper.BiSetStatusBackFunctionEx(m_iHandle, myCallback));
        }

        public delegate void StatusCallbackHandler(ASB asb);
        public delegate void StatusCallbackHandlerEx(ASB asb, string portName);

        public event StatusCallbackHandler StatusCallback;
        public event StatusCallbackHandlerEx StatusCallbackEx;


        /* Private method for StatusCallback   */
        private int asbUpdate(int status, string portName)
        {
            // Same mask as Status, so handlers see the same bits as a polled read. The plain event
            // is raised before the Ex event.
            status &= ASBMASK;
            if(StatusCallback != null) {StatusCallback((ASB)status);}
            if(StatusCallbackEx != null) {StatusCallbackEx((ASB)status, portName);}
            return 1;
        }

        /************************************************************************/
        /* Method name  : CancelStatusBack                                      */
        /* Outline      : Cancels the callback function that receives ASB.      */
        /* Arguments    : none.                                                 */
        /************************************************************************/
        public ErrorCode CancelStatusBack()
        {
            return updateLastError(LibWrapper.BiCancelStatusBack(m_iHandle));
		}
        
        /*****************************************************************************/
        /* Method name  : DirectIOEx function                                        */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : writeCmd       [I]  write command                          */
        /*              : writeSize      [I]  size of write                          */
        /*              : readBuff       [O]  read buffer                            */
        /*              : *readSize(IN)  [I]  size of read buffer                    */
        /*              : *readSize(OUT) [O]  size of read buffer                    */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*              : nullTerminate  [I]  readBuf NULL term flag                 */
        /*              : option         [I]  write option                           */
        /*****************************************************************************/
        public ErrorCode DirectIOEx(byte[] writeCmd, ref byte[] readBuff,
                                    int timeout, bool nullTerminate, byte option)
        {
            // Null inputs become empty arrays so the lengths below are defined.
            if(writeCmd == null){writeCmd = new byte[0];}
            if(readBuff == null){readBuff = new byte[0];}
            // Goes in as the buffer capacity and comes back as the number of bytes received.
            int readSize = readBuff.Length;
            PointerAgent pReadBuff = new PointerAgent(readSize);
            PointerAgent pWriteCmd = new PointerAgent(writeCmd.Length);
            pWriteCmd.SetValue(writeCmd);
            ErrorCode ret = LibWrapper.BiDirectIOEx(m_iHandle, writeCmd.Length, pWriteCmd.Pointer,
                                                          ref readSize, pReadBuff.Pointer,
                                                          timeout, nullTerminate, option);
            // On failure readBuff keeps the caller's array. On success it is replaced by a new
            // array of exactly readSize bytes.
            if(ret == ErrorCode.SUCCESS){readBuff = pReadBuff.ToByteArray(readSize);}
            pReadBuff.InitializeBuffer();
            pWriteCmd.InitializeBuffer();
            return updateLastError(ret);
        }

        /*****************************************************************************/
        /* Method name  : DirectIOEx function                                        */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : writeCmd       [I]  write command                          */
        /*              : response       [O]  echo from command                      */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*              : option         [I]  write option                           */
        /*****************************************************************************/
        public ErrorCode DirectIOEx(byte[] writeCmd, out string response,
                                    int timeout, byte option)
        {
            // The response is limited to SIZE (250) bytes and requested null-terminated.
            byte[] readBuf = new byte[SIZE];
            ErrorCode ret = DirectIOEx(writeCmd, ref readBuf,
                                                       timeout, true ,option);
            response = "";
            // Stops at the first zero byte. Each byte becomes the char with the same code, e.g.
            // 0x41 → 'A' and 0xB1 → U+00B1, with no text decoding. If the call failed, the buffer
            // is still all zeros and the response is empty.
            for(int cnt = 0; cnt < readBuf.Length; cnt++)
            {
                if(readBuf[cnt] == 0){break;}
                response += ((char)readBuf[cnt]).ToString();
            }
            return ret;
        }

        /*****************************************************************************/
        /* Method name  : DirectIOEx function                                        */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : writeCmd       [I]  write command                          */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*****************************************************************************/
        public ErrorCode DirectIOEx(byte[] writeCmd, int timeout)
        {
            if(writeCmd == null){writeCmd = new byte[0];}
            // With a zero read size no response is read back. The write option is fixed at 1 and
            // null termination is off.
            int readSize = 0;
            PointerAgent pReadBuff = new PointerAgent(readSize);
            PointerAgent pWriteCmd = new PointerAgent(writeCmd.Length);
            pWriteCmd.SetValue(writeCmd);
            ErrorCode ret = LibWrapper.BiDirectIOEx(m_iHandle, writeCmd.Length, pWriteCmd.Pointer,
                                                          ref readSize, pReadBuff.Pointer,
                                                          timeout, false, 1);
            pReadBuff.InitializeBuffer();
            pWriteCmd.InitializeBuffer();
            return updateLastError(ret);
        }

        /***********************************************************************/
        /* Method name  : Send data file                                       */
        /* Outline      : Send data file(sample)                               */
        /* Arguments    : filename [I] Name of the sending file                */
        /***********************************************************************/
        public ErrorCode SendDataFile(string filename)
        {
            return updateLastError(LibWrapper.BiSendDataFile(m_iHandle, filename));
        }

        /*****************************************************************************/
        /* Method name  : DirectSendRead function                                    */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : cmdName        [I]  write file name                       */
        /*              : readName       [I]  receive file name                     */
        /*              : pReadBuf       [O]  pointer to response buffer            */
        /*              : *readSize(IN)  [I]  size of read buffer                    */
        /*              : *readSize(OUT) [O]  size of response buffer                */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*              : nullTerminate  [I]  readBuf NULL term flag                 */
        /*****************************************************************************/
        public ErrorCode DirectSendRead(string cmdName, string readName, ref byte[] readBuf, int timeout, bool nullTerminate)
        {
            // Same in/out size handling as DirectIOEx.
            if(readBuf == null){readBuf = new byte[0];}
            int readSize = readBuf.Length;
            PointerAgent pReadBuf = new PointerAgent(readSize);
            ErrorCode ret = LibWrapper.BiDirectSendRead(m_iHandle, cmdName, readName, ref readSize, pReadBuf.Pointer, timeout, nullTerminate);
            // On failure readBuf keeps the caller's array.
            if(ret == ErrorCode.SUCCESS){readBuf = pReadBuf.ToByteArray(readSize);}
            pReadBuf.InitializeBuffer();
            return updateLastError(ret);
        }

        /*****************************************************************************/
        /* Method name  : DirectSendRead function                                    */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : cmdName        [I]  write file name                       */
        /*              : readName       [I]  receive file name                     */
        /*              : response       [O]  Response from printer                 */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*****************************************************************************/
        public ErrorCode DirectSendRead(string cmdName, string readName, out string response, int timeout)
        {
            byte[] readBuf = new byte[SIZE];
            ErrorCode ret = DirectSendRead(cmdName, readName, ref readBuf, timeout, true);
            response = "";
            // Same zero-terminated byte-to-char conversion as the DirectIOEx string overload.
            for(int cnt = 0; cnt < readBuf.Length; cnt++)
            {
                if(readBuf[cnt] == 0){break;}
                response += ((char)readBuf[cnt]).ToString();
            }
            return updateLastError(ret);
        }

        /*****************************************************************************/
        /* Method name  : DirectSendRead function                                    */
        /* Outline      : Sends/receives raw byte data                               */
        /* Arguments    : cmdName        [I]  write file name                       */
        /*              : readName       [I]  receive file name                     */
        /*              : timeout        [I]  time limit for echo back and retry (ms)*/
        /*****************************************************************************/
        public ErrorCode DirectSendRead(string cmdName, string readName, int timeout)
        {
            // No response bytes are read back.
            int readSize = 0;
            PointerAgent pReadBuf = new PointerAgent(readSize);
            ErrorCode ret = LibWrapper.BiDirectSendRead(m_iHandle, cmdName, readName, ref readSize, pReadBuf.Pointer, timeout, false);
            pReadBuf.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : ResetPrinter                                             */
        /* Outline      : Reset the printer.                                       */
        /* Argument     : none                                                     */
        /***************************************************************************/
        public ErrorCode ResetPrinter()
        {
            return updateLastError(LibWrapper.BiResetPrinter(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : ForceResetPrinter                                        */
        /* Outline      : Reset the printer.                                       */
        /* Argument     : none                                                     */
        /***************************************************************************/
        public ErrorCode ForceResetPrinter()
        {
            return updateLastError(LibWrapper.BiForceResetPrinter(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : GetExtendStatus                                          */
        /* Outline      : Get the ASB E information.                               */
        /* Argument     : *pExtTasb [O] Pointer to the storage destination.        */
        /***************************************************************************/
        public ErrorCode GetExtendStatus(out short extendasb)
        {
            return updateLastError(LibWrapper.BiGetExtendStatus(m_iHandle, out extendasb));
        }

        /***************************************************************************/
        /* Method name  : StampImprint                                             */
        /* Outline      : Executes stamp image again.                              */
        /* Argument     : none                                                     */
        /***************************************************************************/
        public ErrorCode StampImprint()
        {
            return updateLastError(LibWrapper.BiStampImprint(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : CancelError                                              */
        /* Outline      : Executes error state cancel.                             */
        /* Argument     : none                                                     */
        /***************************************************************************/
        public ErrorCode CancelError()
        {
            return updateLastError(LibWrapper.BiCancelError(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : GetType                                                  */
        /* Outline      : Gets the printer type information.                       */
        /* Arguments    : typeid    [O] Printer model discrimination ID            */
        /*              : font      [O] Font information                           */
        /*              : exrom     [O] Expansion ROM service                      */
        /*              : eusepcial [O] European special font information         */
        /***************************************************************************/
        public ErrorCode GetType(out byte typeid, out byte font, out byte exrom, out byte euspecial)
        {
            return updateLastError(LibWrapper.BiGetType(m_iHandle, out typeid, out   font,
                                                                   out exrom,  out euspecial));
        }

        /***************************************************************************/
        /* Method name  : OfflineCode                                              */
        /* Outline      : Gets the offline Status of printer.                      */
        /***************************************************************************/
        public byte[] OfflineCode
        {
            get
            {
                // The offline code is five bytes. On failure null is returned, not an empty array.
                PointerAgent offlineCode = new PointerAgent(5);
                if(updateLastError(LibWrapper.BiGetOfflineCode(m_iHandle, offlineCode.Pointer)) != ErrorCode.SUCCESS){return null;}
                byte[] code = offlineCode.ToByteArray(offlineCode.Size);
                offlineCode.InitializeBuffer();
                return code;
            }
        }


        /***************************************************************************/
        /* Method name  : printer unjustified counter function                     */
        /* Outline      : Refers to or resets the printer unjustified counter.     */
        /*              : And if   is set, it changes to the default setting       */
        /*              :  of every printer.                                       */
        /*              : The composition of a counter value is as follows.        */
        /*              : Each counter value is specified by 2byte.                */
        /*              : [Most significant 2byte]  Past total counter value       */
        /*              : [Least significant 2byte] Print count from reset         */
        /*              : The maximum value of each counter value is 65535.        */
        /* Arguments    : counter   [I]  counter kind                              */
        /*              : count     [I]  The condition of a cumulative counter     */
        /*                               0: don't care                             */
        /*                               1: Present counter                        */
        /*                               2: Past total counter                     */
        /*              : value     [0]  The value of a counter                    */
        /***************************************************************************/
        public ErrorCode GetCounter(CounterIndex counter,  bool cumulative, out int value)
        {
            byte counterIndex = (byte)counter;
            // Cumulative sets the high bit: CHECK_SCAN (61) becomes 189. Every CounterIndex value
            // is at most 70, so the sum stays below 256.
            if(cumulative){counterIndex += 128;}
            return updateLastError(LibWrapper.BiGetCounter(m_iHandle, counterIndex, out value));
        }

        /// <summary>
        /// The raw byte goes through as given, so the caller sets the 128 bit itself for a
        /// cumulative counter.
        /// </summary>
        public ErrorCode GetCounter(byte counter, out int value)
        {
            return updateLastError(LibWrapper.BiGetCounter(m_iHandle, counter, out value));
        }

        public ErrorCode ResetCounter(CounterIndex counter)
        {
            return updateLastError(LibWrapper.BiResetCounter(m_iHandle, (byte)counter));
        }

        public ErrorCode ResetCounter(byte counter)
        {
            return updateLastError(LibWrapper.BiResetCounter(m_iHandle, counter));
        }

        /**************************************************************************/
        /* Method name  : GetPrnCapability                                        */
        /* Outline      : Gets the printer capability.                            */
        /* Arguments    : printerID     [I] Printer type                          */
        /*              :                    PRN_TM_H  = 0x00                     */
        /*              :                    PRN_TM_U  = 0x01                     */
        /*              :                    PRN_STAR  = 0x02                     */
        /*              : size(IN)      [I] Buffer size                           */
        /*              : data          [0] Return data                           */
        /*              : size(OUT)     [0] Return data size                      */
        /**************************************************************************/
        public ErrorCode GetPrnCapability(byte printerID, out byte[] data)
        {
            // 80-byte buffer. readSize goes in as capacity and comes back as the length received.
            byte readSize = 80;
            PointerAgent pData = new PointerAgent(readSize);
            ErrorCode ret = LibWrapper.BiGetPrnCapability(m_iHandle, printerID, ref readSize, pData.Pointer);
            // On failure an empty array is returned instead of the buffer contents.
            if(ret != ErrorCode.SUCCESS){readSize = 0;}
            data = pData.ToByteArray(readSize);
            pData.InitializeBuffer();
            return updateLastError(ret);
        }

        public ErrorCode GetPrnCapability(byte printerID, out string data)
        {
            byte readSize = 80;
            PointerAgent pData = new PointerAgent(readSize);
            ErrorCode ret = LibWrapper.BiGetPrnCapability(m_iHandle, printerID, ref readSize, pData.Pointer);
            // Read from the buffer whatever the result, unlike the byte-array overload.
            data = pData.ToStringValue();
            pData.InitializeBuffer();
            return updateLastError(ret);
        }

        /***********************************************************************/
        /* Method name  :BiOpenDrawer                                          */
        /* Outline      :Executes the drawer open instruction.                 */
        /* Arguments    : bType [I]   Drawer select flag                       */
        /*              :     = BI_MC_OPENDRAWER_1  : Opens drawer1(PIN2).     */
        /*              :     = BI_MC_OPENDRAWER_2  : Opens drawer2(PIN5).     */
        /*              :     = BI_MC_BUZZER_ON     : Buzzer sounds(PIN7).     */
        /*              : bTime [I]   Pulse waiting time                       */
        /***********************************************************************/
        public ErrorCode OpenDrawer(Drawer drawer, Pulse pulse)
        {
            return updateLastError(LibWrapper.BiOpenDrawer(m_iHandle, (byte)drawer, (byte)pulse));
        }

        /*********************************************************/
        /* Method name  : BiPreparePaperChange                   */
        /* Outline      : preparations for roll paper exchange   */
        /* Arguments    : none                                   */
        /*********************************************************/
        public ErrorCode PreparePaperChange()
        {
            return updateLastError(LibWrapper.BiPreparePaperChange(m_iHandle));
        }

        /***********************************************************************/
        /* Method name  : monitoring interval setting function                 */
        /* Outline      : Sets the BmMonitor1 monitoring interval (nonprinting)*/
        /*              : and BmMonitor2 monitoring interval (printing).       */
        /*              : Default is 3000 ms and 1000 ms.                      */
        /* Arguments    : WaitTimeNoPrn [I] Interval time (nonprinting)        */
        /*              :     =   1 - 65535 (ms) : After the monitoring time,  */
        /*              :                          ASB processing will occur.  */
        /*              : WaitTimePrn   [I] Interval time (printing)           */
        /*              :     =   1 - 65535 (ms) : After the monitoring time,  */
        /*              :                          ASB processing will occur.  */
        /***********************************************************************/
        public ErrorCode SetMonInterval(int noPrnInterval, int prnInterval)
        {
            // Accepts 0–65535 so the ushort casts below cannot wrap.
            if(InvalidUShort(noPrnInterval)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidUShort(prnInterval)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSetMonInterval(m_iHandle, (ushort)noPrnInterval, (ushort)prnInterval));
        }

        /****************************************************************/
        /* Method name  : SetEtherMonInterval()                         */
        /* Outline      : Set the monitoring interval when Ethernet     */
        /*              : connection.                                   */
        /* Arguments    : EtherInterval [I] Ethernet monitoring interval*/
        /*              :    =  1 - 65535 (ms)                          */
        /****************************************************************/
        public ErrorCode SetMonEtherInterval(int EtherInterval)
        {
            if(InvalidUShort(EtherInterval)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSetMonEtherInterval(m_iHandle, (ushort)EtherInterval));
        }

        /*********************************************************************/
        /* Method name  : BiSetDefaultEchoTime function                      */
        /* Outline      : Resets the time-out time that waits for the return */
        /*              : from the printer between a driver and printer to   */
        /*              : the default value.                                 */
        /* Arguments    : count    [I] retry count (1 - 255) =0: time-out switch function is invalidated.*/
        /*              : timeout  [I] Time-out time(ms) (1 - 65535)         */
        /*********************************************************************/
        public static ErrorCode SetDefaultEchoTime(int count, int timeout)
        {
            // Static and not tied to a handle, so errors are returned but not stored in any
            // LastError.
            if(InvalidByte(count)){return ErrorCode.ERR_PARAM;}
            if(InvalidUShort(timeout)){return ErrorCode.ERR_PARAM;}
            return LibWrapper.BiSetDefaultEchoTime((byte)count, (ushort)timeout);
        }

        /*************************************************************/
        /* Method name  : SetEtherEchoTime()                         */
        /* Outline      : Set the retry count and retry interval for */
        /*              : Ethernet connection.                       */
        /* Arguments    : count    [I] retry count (1 - 255)         */
        /*              :      =0: time-out switch function is       */
        /*              :          invalidated.                      */
        /*              : timeout  [I] retry interval (1 - 65535) ms */
        /*                                                           */
        /*************************************************************/
        public ErrorCode SetEtherEchoTime(int count, int timeout)
        {
            if(InvalidByte(count)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidUShort(timeout)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSetEtherEchoTime(m_iHandle, (byte)count, (ushort)timeout));
        }

        /************************************************************/
        /* Method name  : InkStatus                                 */
        /* Outline      : Return value of Ink End Detection Status  */
        /* Arguments    : none                                      */
        /************************************************************/
        public InkASB InkStatus
        {
            get
            {
                short inkasb = 0;
                updateLastError(LibWrapper.BiGetInkStatus(m_iHandle, out inkasb));
                // Bits outside INKASBMASK are dropped before the cast.
                return ((InkASB)(inkasb & INKASBMASK));
            }
        }

        /***************************************************************************/
        /* Method name  : GetInkInformation function                               */
        /* Outline      : Gets the ink cartridge information.                      */
        /* Arguments    : StrInkInfo [O] Pointer to the structure                  */
        /*              :                of the ink cartridge information          */
        /***************************************************************************/
        public ErrorCode GetInkInformation(ref InkInfo pstInkInfo)
        {
            // A null argument returns ERR_PARAM without recording it in LastError.
            if(pstInkInfo == null){return ErrorCode.ERR_PARAM;}
            ErrorCode ret = updateLastError(LibWrapper.BiGetInkInformation(m_iHandle, pstInkInfo.StructPointer));
            // Update runs whatever the native result, so the object reflects the unmanaged
            // structure even after a failure.
            pstInkInfo.Update();
            return ret;
        }

        /************************************************************************/
        /* Method name  : BiSetInkStatusBack                                    */
        /* Outline      : Starts monitoring by using StatusCallback.            */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode SetInkStatusBack()
        {
            // Same create-once, cancel-and-reregister pattern as SetStatusBack.
            if (myInkCallback == null)
	    {
                myInkCallback  = new LibWrapper.InkCallback(inkUpdate);
	    }
	    else
	    {
	    	LibWrapper.BiCancelInkStatusBack(m_iHandle);
	    }
            return updateLastError(LibWrapper.BiSetInkStatusBackFunctionEx(m_iHandle, myInkCallback));
        }

        public delegate void InkStatusCallbackHandler(InkASB ink);
        public delegate void InkStatusCallbackHandlerEx(InkASB ink, string portName);

        public event InkStatusCallbackHandler InkStatusCallback;
        public event InkStatusCallbackHandlerEx InkStatusCallbackEx;


        /* Private method for InkStatusCallback   */
        private short inkUpdate(short status, string portName)
        {
            // Same mask as InkStatus.
            status &= INKASBMASK;
            if(InkStatusCallback != null) {InkStatusCallback((InkASB)status);}
            if(InkStatusCallbackEx != null) {InkStatusCallbackEx((InkASB)status, portName);}
            return 1;
        }

        /************************************************************************/
        /* Method name  : BiCancelInkStatusBack                                 */
        /* Outline      : Cancels the callback function that receives ASB.      */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode CancelInkStatusBack()
        {
            return updateLastError(LibWrapper.BiCancelInkStatusBack(m_iHandle));
		}

        /***************************************************************************/
        /* Method name  : GetBatteryStatus function                                */
        /* Outline      : Gets the battery status.  V2.1(TM-J7500/J7200)           */
        /* Arguments    : lpbPowerStatus    [O] Power status.  See PowerStatus    */
        /*              : lpbBatteryStatus  [O] Battery status.  See BatteryStatus*/
        /***************************************************************************/
        public ErrorCode GetBatteryStatus(ref PowerStatus lpbPowerStatus, ref BatteryStatus lpbBatteryStatus)
        {
            byte powerStatus = 0;
            byte batteryStatus = 0;
            ErrorCode ret = updateLastError(LibWrapper.BiGetBatteryStatus(m_iHandle, out powerStatus, out batteryStatus));
            // The ref arguments are written only on success; on failure they keep the caller's
            // values. The raw bytes are character codes such as '0' (48), matching the PowerStatus
            // and BatteryStatus members.
            if(ret == ErrorCode.SUCCESS)
            {
                lpbPowerStatus = (PowerStatus)powerStatus;
                lpbBatteryStatus = (BatteryStatus)batteryStatus;
            }
            return ret;
        }

        /************************************************************************/
        /* Method name  : BiSetBatteryStatusBackFunction                        */
        /* Outline      : Starts monitoring by using StatusCallback.  V2.1      */
        /* Arguments    :                                (TM-J7500/J7200)       */
        /************************************************************************/
        public ErrorCode SetBatteryStatusBack()
        {
            if (myBatteryCallback == null)
	    {
                myBatteryCallback  = new LibWrapper.BatteryCallback(batteryUpdate);
	    }
	    else
	    {
	    	LibWrapper.BiCancelBatteryStatusBack(m_iHandle);
	    }
            return updateLastError(LibWrapper.BiSetBatteryStatusBackFunctionEx(m_iHandle, myBatteryCallback));
        }

        public delegate void BatteryStatusCallbackHandlerEx(byte bPowerStatus, byte bBatteryStatus, string lpcPortName);
        public event BatteryStatusCallbackHandlerEx BatteryStatusCallbackEx;

        /* Private method for BatteryStatusCallback   */
        private int batteryUpdate(byte bPowerStatus, byte bBatteryStatus, string portName)
        {
            // The battery values are passed on as raw bytes, not cast to PowerStatus or
            // BatteryStatus.
            if(BatteryStatusCallbackEx != null) {BatteryStatusCallbackEx(bPowerStatus, bBatteryStatus, portName);}
           return 1;
        }

        /************************************************************************/
        /* Method name  : BiCancelBatteryStatusBack                             */
        /* Outline      : Cancels the callback function that receives ASB.  V2.1*/
        /* Arguments    :                                   (TM-J7500/J7200)    */
        /************************************************************************/
        public ErrorCode CancelBatteryStatusBack()
        {
            return updateLastError(LibWrapper.BiCancelBatteryStatusBack(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : AutoPowerOffTime property                                */
        /* Outline      : Get/Set the auto power off time function.  V2.1          */
        /***************************************************************************/
        public int AutoPowerOffTime
        {
            get
            {
                byte time = 0;
                // Mode 0 reads the time; mode 1, used by the setter, writes it.
                updateLastError(LibWrapper.BiAutoPowerOffTime(m_iHandle, 0, ref time));
                return time;
            }
            set
            {
                // The cast keeps only the low 8 bits: 300 becomes 44 and -1 becomes 255, with no
                // ERR_PARAM.
                byte time = (byte)value;
                updateLastError(LibWrapper.BiAutoPowerOffTime(m_iHandle, 1, ref time));
            }
        }

        /***************************************************************************/
        /* Method name  : PowerOff function                                        */
        /* Outline      : Cancels power off.  V2.1                                 */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode PowerOff()
        {
            return updateLastError(LibWrapper.BiPowerOff(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : EjectSheet function                                      */
        /* Outline      : Cancels card.  V2.1                                      */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode EjectSheet()
        {
            return updateLastError(LibWrapper.BiEjectSheet(m_iHandle));
        }

        /************************************************************************/
        /* Method name  : BiSetPresenterEvent                                   */
        /* Outline      : Starts monitoring by using StatusCallback.            */
        /* Arguments    :                                             V2.1      */
        /************************************************************************/
        public ErrorCode SetPresenterEvent()
        {
            if (myPresenterCallback == null)
	    {
                myPresenterCallback  = new LibWrapper.PresenterCallback(presenterUpdate);
	    }
	    else
	    {
	    	LibWrapper.BiCancelPresenterEventBack(m_iHandle);
	    }
            return updateLastError(LibWrapper.BiSetPresenterEventBackFunctionEx(m_iHandle, myPresenterCallback));
        }

        public delegate void PresenterCallbackHandler(byte returncode);
        public delegate void PresenterCallbackHandlerEx(byte returncode, string lpcPortName);

        public event PresenterCallbackHandler PresenterCallback;
        public event PresenterCallbackHandlerEx PresenterCallbackEx;

        /* Private method for PresenterCallback   */
        private int presenterUpdate(byte returncode, string portName)
        {
            if(PresenterCallback != null) {PresenterCallback(returncode);}
            if(PresenterCallbackEx != null) {PresenterCallbackEx(returncode, portName);}
            return 1;
        }

        /************************************************************************/
        /* Method name  : BiCancelPresenterEvent                                */
        /* Outline      : Cancels the callback function                         */
        /*              : that receives event notification.  V2.1               */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode CancelPresenterEvent()
        {
            return updateLastError(LibWrapper.BiCancelPresenterEventBack(m_iHandle));
		}

        /***************************************************************************/
        /* Method name  : RetractSheet function                                    */
        /* Outline      : Cancels card again.  V2.1                                */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode RetractSheet()
        {
            return updateLastError(LibWrapper.BiRetractSheet(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : MICRCleaning function                                    */
        /* Outline      : Requests the card reader head cleaning.                  */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode MICRCleaning()
        {
            return updateLastError(LibWrapper.BiMICRCleaning(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : MICRGetStatus function                                   */
        /* Outline      : Gets the card reader specification information.          */
        /* Arguments    : status    [O] Pointer to the storage destination.        */
        /***************************************************************************/
        public ErrorCode MICRGetStatus(out byte status)
        {
            return updateLastError(LibWrapper.BiMICRGetStatus(m_iHandle, out status));
        }

        /***************************************************************************/
        /* Method name  : MICRLoadCheck function                                   */
        /* Outline      : Get the card.                                            */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode MICRLoadCheck()
        {
            return updateLastError(LibWrapper.BiMICRLoadCheck(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : MICRReadCheck function                                   */
        /* Outline      : Reads the MICR.                                          */
        /* Arguments    : readFont  [I] MICR readout character                     */
        /*              : waitingTime   [I] Insertion waiting time                 */
        /***************************************************************************/
        public ErrorCode MICRReadCheck(MicrFont readFont, int waitInsertionTime)
        {
            if(InvalidByte(waitInsertionTime)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiMICRReadCheck(m_iHandle, (byte)readFont, (byte)waitInsertionTime));
        }

        /***************************************************************************/
        /* Method name  : MICREjectCheck function                                  */
        /* Outline      : Completes the card.                                      */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode MICREjectCheck()
        {
            return updateLastError(LibWrapper.BiMICREjectCheck(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : MICRCancelWaitCheckInsertion function                    */
        /* Outline      : Completes waiting state.                                 */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode MICRCancelWaitCheckInsertion()
        {
            return updateLastError(LibWrapper.BiMICRCancelWaitCheckInsertion(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : MICRRetransmissionCheckData function                     */
        /* Outline      : Retransmit the MICR readout result.                      */
        /* Arguments    : response[O] Pointer to the storage destination.          */
        /*              : status    [O] Status                                     */
        /*              : detail    [O] Details                                    */
        /***************************************************************************/
        public ErrorCode MICRRetransmissionCheckData(out string response, out MICRStatus status, out MICRDetail detail, int timeout)
        {
            PointerAgent pReadData = new PointerAgent(SIZE);
            // Capacity in, length out. It fits the byte only because SIZE is at most 255.
            byte rdatasize = SIZE;
            byte s = 0x00;
            byte d = (byte)com.mivolix.pos.driver.MICRDetail.COMPLETE;
            ErrorCode ret = LibWrapper.BiMICRRetransmissionCheckData(m_iHandle, ref rdatasize, pReadData.Pointer, out s, out d, timeout);
            status = (MICRStatus)s;
            detail = (MICRDetail)d;
            // The response is read whether or not the call succeeded.
            response = pReadData.ToStringValue();
            pReadData.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : MICRSelectDataHandling function                          */
        /* Outline      : Sets the output method of MICR information.              */
        /* Arguments    : charSel   [I] Outputs contents selection                 */
        /*              : detailSel [I] Trouble detail outputs selection           */
        /*              : errorSel  [I] Error processing selection                 */
        /***************************************************************************/
        public ErrorCode MICRSelectDataHandling(CharSelect charSel, DetailSelect detailSel, ErrorSelect errorSel)
        {
            // Casting ErrorSelect to byte keeps every combination of its flags, whose sum is 31.
            return updateLastError(LibWrapper.BiMICRSelectDataHandling(m_iHandle, (byte)charSel, (byte)detailSel, (byte)errorSel));
        }

        /************************************************************************/
        /* Method name  : BiMICRSetReadBack                                     */
        /* Outline      : Starts monitoring by using MICRReadCallback.          */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode MICRSetReadBack()
        {
            // Buffers are allocated only at the first registration. MICRLength is a single byte
            // preset to the capacity.
            if (myMicrCallback == null)
            {
                myMicrCallback  = new LibWrapper.ReadCallback(micrUpdate);
                MICRBuffer = new PointerAgent(SIZE);
                MICRLength = new PointerAgent(1);
                MICRStatus = new PointerAgent(1);
                MICRDetail = new PointerAgent(1);
                Marshal.WriteByte(MICRLength.Pointer, (byte)SIZE);
            }
            ErrorCode ret = LibWrapper.BiMICRSetReadBackFunctionEx(m_iHandle, myMicrCallback,
                                                                            MICRLength.Pointer, MICRBuffer.Pointer,
                                                                            MICRStatus.Pointer, MICRDetail.Pointer);
            // On failure everything is dropped, so the next call allocates afresh.
            if(ret != ErrorCode.SUCCESS)
            {
                myMicrCallback = null;
                MICRBuffer = null;
                MICRLength = null;
                MICRStatus = null;
                MICRDetail = null;
            }
            return updateLastError(ret);
        }

        public delegate void MICRReadCallbackHandler(string data, MICRStatus status, MICRDetail detail);
        public delegate void MICRReadCallbackHandlerEx(string data, MICRStatus status, MICRDetail detail, string portName);

        public event MICRReadCallbackHandler MICRReadCallback;
        public event MICRReadCallbackHandlerEx MICRReadCallbackEx;


        /* Private method for MICRReadCallback   */
        private int micrUpdate(string portName)
        {
            // Reads the buffers the native side filled. Status and detail are raw bytes cast to
            // the enums.
            string              data      = MICRBuffer.ToStringValue();
            MICRStatus          status    = (MICRStatus)MICRStatus.ToByte();
            MICRDetail          detail    = (MICRDetail)MICRDetail.ToByte();
            if(MICRReadCallback != null) {MICRReadCallback(data, status, detail);}
            if(MICRReadCallbackEx != null) {MICRReadCallbackEx(data, status, detail, portName);}
            // The buffers are reset after both events, and the length cell is rewritten to SIZE so
            // the next read starts with the full capacity.
            MICRBuffer.InitializeBuffer();
            Marshal.WriteByte(MICRLength.Pointer, (byte)SIZE);
            MICRStatus.InitializeBuffer();
            MICRDetail.InitializeBuffer();
            return 1;
        }

        /************************************************************************/
        /* Method name  : MICRCancelReadBack                                    */
        /* Outline      : Cancels the callback function that                    */
        /*              : receives MICRReadback event.                          */
        /* Arguments    : none                                                  */
        /************************************************************************/
        public ErrorCode MICRCancelReadBack()
        {
            return updateLastError(LibWrapper.BiMICRCancelReadBack(m_iHandle));
		}

        /***************************************************************************/
        /* Method name  : SCNClampPaper function                                   */
        /* Outline      : Acquires the error state.                                */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode SCNClampPaper()
        {
            return updateLastError(LibWrapper.BiSCNClumpPaper(m_iHandle));
        }

        /***************************************************************************/
        /* Method name  : SCNGetClampStatus function                               */
        /* Outline      : Acquires the sheet holding state.                        */
        /* Arguments    : none                                                     */
        /***************************************************************************/
        public ErrorCode SCNGetClampStatus(out byte status)
        {
            return updateLastError(LibWrapper.BiSCNGetClumpStatus(m_iHandle, out status));
        }

        /***************************************************************************/
        /* Method name  : SCNGetCroppingAreas function                             */
        /* Outline      : Acquires the cropping area of the scanner image.         */
        /* Arguments    : areas [O] Pointer to the storage destination             */
        /***************************************************************************/
        public ErrorCode SCNGetCroppingAreas(out byte[] areas)
        {
            // 1270 bytes hold 254 five-byte area records.
            ushort size = 1270;
            PointerAgent pArea = new PointerAgent(size);
            ErrorCode ret = LibWrapper.BiSCNGetCroppingArea(m_iHandle, ref size, pArea.Pointer);
            areas = pArea.ToByteArray(size);
            pArea.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNGetCroppingAreas function                             */
        /* Outline      : Acquires the cropping area of the scanner image.         */
        /* Arguments    : areas [O] Pointer to the storage destination             */
        /***************************************************************************/
        public ErrorCode SCNGetCroppingAreas(out Hashtable areas)
        {
            ushort size = 1270;
            PointerAgent pArea = new PointerAgent(size);
            ErrorCode ret = LibWrapper.BiSCNGetCroppingArea(m_iHandle, ref size, pArea.Pointer);
            if(ret == ErrorCode.SUCCESS)
            {
                // Capacity of one slot per five-byte record.
                areas = new Hashtable(size / 5);
                byte[] b = pArea.ToByteArray(size);
                for(int cnt = 0; (cnt < size ) && (cnt < 1270); cnt += 5)
                {
                    // A record is area number, startX, startY, endX, endY. For example, {3, 10,
                    // 20, 110, 70} becomes key 3 with Rectangle(10, 20, 100, 50); width and height
                    // are end minus start.
                    Rectangle rec = new Rectangle(b[cnt + 1], b[cnt + 2], b[cnt + 3] - b[cnt + 1], b[cnt + 4] - b[cnt + 2]);
                    // Keys are boxed bytes, so lookups need a byte key: areas[(byte)3] finds the
                    // entry, areas[3] does not. A repeated area number makes Hashtable.Add throw
                    // ArgumentException.
                    areas.Add(b[cnt], rec);
                }
            }
            else
            {
                areas = new Hashtable();
            }
            pArea.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNSetCroppingArea function                              */
        /* Outline      : Sets the cropping area of the sacnner image              */
        /*              : (MICR acquisition unit).                                 */
        /* Arguments    : areaNo    [I] Cropping area number                       */
        /*              : startX    [I] Horizontal starting point                  */
        /*              : startY    [I] Vertical starting point                    */
        /*              : endX      [I] Width                                      */
        /*              : endY      [I] Height                                     */
        /***************************************************************************/
        public ErrorCode SCNSetCroppingArea(byte areaNo, int startX, int startY, int endX, int endY)
        {
            // Each coordinate must fit 0–255; areaNo is already a byte.
            if(InvalidByte(startX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(startY)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(endX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(endY)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSCNSetCroppingArea(m_iHandle, areaNo,
                                                                                                   (byte)startX, (byte)startY, (byte)endX, (byte)endY));
        }

        public ErrorCode SCNSetCroppingArea(byte areaNo, Rectangle area)
        {
            // Right and Bottom become the end coordinates, the inverse of the reading overload.
            // Rectangle(10, 20, 100, 50) sends ends 110 and 70, which must stay at or below 255.
            return SCNSetCroppingArea(areaNo, area.Left, area.Top, area.Right, area.Bottom);
        }

        /***************************************************************************/
        /* Method name  : SCNDeleteCroppingArea function                           */
        /* Outline      : Deletes the cropping area of the scanner image           */
        /*              : (MICR acquisition unit).                                 */
        /* Arguments    : areaNo    [I] Cropping area number                       */
        /***************************************************************************/
        public ErrorCode SCNDeleteCroppingArea(byte areaNo)
        {
            return updateLastError(LibWrapper.BiSCNDeleteCroppingArea(m_iHandle, areaNo));
        }

        /***************************************************************************/
        /* Method name  : SCNGetImageFormat function                               */
        /* Outline      : Acquires the format of the scanned image.                */
        /* Arguments    : format    [O] Pointer to the storage destination         */
        /***************************************************************************/
        public ErrorCode SCNGetImageFormat(out Format format)
        {
            byte tmpFormat = (byte)Format.EPS_BI_SCN_BITMAP;
            ErrorCode ret = LibWrapper.BiSCNGetImageFormat(m_iHandle, out tmpFormat);
            format = (Format)tmpFormat;
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNSetImageFormat function                               */
        /* Outline      : Sets the format of the scanned image.                    */
        /* Arguments    : format    [I] Format type of the scan image              */
        /***************************************************************************/
        public ErrorCode SCNSetImageFormat(Format format)
        {
            return updateLastError(LibWrapper.BiSCNSetImageFormat(m_iHandle, (byte)format));
        }

        /***************************************************************************/
        /* Method name  : SCNGetImageList function                                 */
        /* Outline      : Acquires the serial number information of the scanned   */
        /*              : image.                                                   */
        /* Arguments    : idList    [O] Pointer to the storage destination         */
        /***************************************************************************/
        public ErrorCode SCNGetImageList(out int[] idList)
        {
            // The first call asks for one entry only to learn the count; its result is not
            // checked.
            ushort size = 1;
            PointerAgent pID = new PointerAgent(size * Marshal.SizeOf(typeof(ushort)));
            LibWrapper.BiSCNGetImageList(m_iHandle, ref size, pID.Pointer);
            idList = new int[0];
            ErrorCode ret = ErrorCode.SUCCESS;
            if(size > 0)
            {
                // The second call gets size × 2 bytes, enough for every ID.
                pID = new PointerAgent(size * Marshal.SizeOf(typeof(ushort)));
                ret = LibWrapper.BiSCNGetImageList(m_iHandle, ref size, pID.Pointer);
                short[] ids = new short[size];
                Marshal.Copy(pID.Pointer, ids, 0, ids.Length);
                idList = new int[size];
                // IDs arrive as signed shorts and are reinterpreted as unsigned: -1 becomes 65535.
                for(int cnt = 0; cnt < ids.Length; cnt++){idList[cnt] = (ushort)ids[cnt];}
            }
            pID.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNGetImageQuality function                              */
        /* Outline      : Acquires the quality of the scanned image.               */
        /* Arguments    : colorDepth    [O] Pointer to the color depth             */
        /*              : threshold     [O] Pointer to the threshold value         */
        /*              : color         [O] Pointer to the color method            */
        /*              : exOption      [O] Pointer to the exend option             */
        /***************************************************************************/
        public ErrorCode SCNGetImageQuality(out ColorDepth colorDepth, out double threshold, out Color color, out ExOption exOption)
        {
            byte tmpColorDepth, tmpColor, tmpExOption;
            sbyte tmpThreshold;
            ErrorCode ret = LibWrapper.BiSCNGetImageQuality(m_iHandle, out tmpColorDepth, out tmpThreshold, out tmpColor, out tmpExOption);
            colorDepth = (ColorDepth)tmpColorDepth;
            // -128 (sbyte.MinValue) means no threshold and maps to NaN. Other values are scaled to
            // -1..1, e.g. 64 → 0.504 and 127 → 1.0.
            if(tmpThreshold == sbyte.MinValue){threshold = Double.NaN;}
            else{threshold = ((double)tmpThreshold) / 127;}
            color = (Color)tmpColor;
            exOption = (ExOption)tmpExOption;
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNSetImageQuality function                              */
        /* Outline      : Sets the quality of the scanned image.                   */
        /* Arguments    : colorDepth [I] Color depth value                         */
        /*              : threshold  [I] Threshold value                           */
        /*              : color      [I] Color method                              */
        /*              : exOption   [I] Extended option                           */
        /***************************************************************************/
        public ErrorCode SCNSetImageQuality(ColorDepth colorDepth, double threshold, Color color, ExOption exOption)
        {
            // Accepts -1..1 or NaN. NaN fails both comparisons, so it reaches the special case
            // below.
            if(Double.IsInfinity(threshold) || (threshold < -1) || (threshold > 1)){return updateLastError(ErrorCode.ERR_PARAM);}
            sbyte threshold_t;
            if(Double.IsNaN(threshold)){threshold_t = sbyte.MinValue;}
            else{threshold_t = (sbyte)(threshold * 127);}
            return updateLastError(LibWrapper.BiSCNSetImageQuality(m_iHandle, (byte)colorDepth, threshold_t, (byte)color, (byte)exOption));
        }

        /***************************************************************************/
        /* Method name  : SCNGetImageRemainingCapacity function                    */
        /* Outline      : Acquires the maximum data quantity that can be held.     */
        /* Arguments    : size  [O] Pointer to the storage destination.            */
        /***************************************************************************/
        public ErrorCode SCNGetImageRemainingCapacity(out int size)
        {
            return updateLastError(LibWrapper.BiSCNGetImageRemainingCapacity(m_iHandle, out size));
        }

        /***************************************************************************/
        /* Method name  : SCNGetScanArea function                                  */
        /* Outline      : Acquires the scan available area.                        */
        /* Arguments    : area      [O] Rectangular area of the scanning area      */
        /***************************************************************************/
        public ErrorCode SCNGetScanArea(out Rectangle area)
        {
            byte startX, startY, endX, endY;
            ErrorCode ret = LibWrapper.BiSCNGetScanArea(m_iHandle, out startX, out startY, out endX, out endY);
            // Converted to width and height as end minus start; an end below the start gives a
            // negative size.
            area = new Rectangle(startX, startY, endX - startX, endY - startY);
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNGetScanArea function                                  */
        /* Outline      : Acquires the scan available area.                        */
        /* Arguments    : startX    [O] Horizontal starting point                  */
        /*              : startY    [O] Vertical starting point                    */
        /*              : endX      [O] Horizontal width                           */
        /*              : endY      [O] Vertical width                             */
        /***************************************************************************/
        public ErrorCode SCNGetScanArea(out int startX, out int startY, out int endX, out int endY)
        {
            byte tmpStartX, tmpStartY, tmpEndX, tmpEndY;
            ErrorCode ret = LibWrapper.BiSCNGetScanArea(m_iHandle, out tmpStartX, out tmpStartY, out tmpEndX, out tmpEndY);
            // Copied as given, with no conversion to width and height.
            startX = tmpStartX;
            startY = tmpStartY;
            endX = tmpEndX;
            endY = tmpEndY;
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNSetScanArea function                                  */
        /* Outline      : Sets the scan available area.                            */
        /* Arguments    : area  [I] Rectangular area of the scanning available area*/
        /***************************************************************************/
        public ErrorCode SCNSetScanArea(Rectangle area)
        {
            // Right and Bottom become the end coordinates, as in SCNSetCroppingArea.
            return SCNSetScanArea(area.Left, area.Top, area.Right, area.Bottom);
        }

        /***************************************************************************/
        /* Method name  : SCNSetScanArea function                                  */
        /* Outline      : Sets the scan available area.                            */
        /* Arguments    : startX    [I] Horizontal starting point                  */
        /*              : startY    [I] Vertical starting point                    */
        /*              : endX      [I] Horizontal width                           */
        /*              : endY      [I] Vertical height                            */
        /***************************************************************************/
        public ErrorCode SCNSetScanArea(int startX, int startY, int endX, int endY)
        {
            // Each value must fit 0–255.
            if(InvalidByte(startX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(startY)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(endX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(endY)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSCNSetScanArea(m_iHandle, (byte)startX, (byte)startY, (byte)endX, (byte)endY));
        }

        /***************************************************************************/
        /* Method name  : SCNPreScan function                                      */
        /* Outline      : Implements the pre-scanning operation.                   */
        /* Arguments    : result    [O] Result of pre-scanning                     */
        /*              : threshold [O] Threshold value for pre-scandata           */
        /***************************************************************************/
        public ErrorCode SCNPreScan(out PreScanResult result, out double threshold)
        {
            sbyte tmpThreshold = 0x00;
            byte tmpResult = (byte)PreScanResult.NORMAL_COMPLETETION;
            ErrorCode ret = LibWrapper.BiSCNPreScan(m_iHandle, out tmpResult, out tmpThreshold);
            result = (PreScanResult)tmpResult;
            // Same threshold decoding as SCNGetImageQuality.
            if(tmpThreshold == sbyte.MinValue){threshold = Double.NaN;}
            else{threshold = ((double)tmpThreshold) / 127;}
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNReadImage function                                    */
        /* Outline      : Starts scanning image reading.                           */
        /* Arguments    : id        [I] Serial number of the image                 */
        /*              : selSheet  [I] Document source selection for scanning     */
        /*              : waitTime  [I] Document source selection waiting time     */
        /*              : addInfor  [I] Additional information                     */
        /* inforSize    : size      [I] Additional information size                */
        /*              : memory    [I] Memory selection                           */
        /***************************************************************************/
        public ErrorCode SCNReadImage(int id, SelectSheet selectSheet, byte waitInsertionTime, byte[] addInforData, NVMemory memory)
        {
            if(InvalidUShort(id)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidByte(waitInsertionTime)){return updateLastError(ErrorCode.ERR_PARAM);}
            // Null means no additional information and is sent as a zero-length block.
            if(addInforData == null){addInforData = new byte[0];}
            // The byte cast happens before the length check but is used only once the check has
            // passed. A 256-byte array returns ERR_PARAM.
            byte inforSize = (byte)addInforData.Length;
            if(InvalidByte(addInforData.Length)){return updateLastError(ErrorCode.ERR_PARAM);}
            PointerAgent pAddInfor = new PointerAgent(addInforData.Length);
            pAddInfor.SetValue(addInforData);
            ErrorCode ret = LibWrapper.BiSCNReadImage(m_iHandle, (ushort)id, (byte)selectSheet, waitInsertionTime,
                                                                                                   inforSize, pAddInfor.Pointer, (byte)memory);
            pAddInfor.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNRetransmissionImage function                          */
        /* Outline      : Retransmits the scanned image data.                      */
        /* Arguments    : ImageID   [I] Serial number of the image                 */
        /*              : data      [O] Pointer to the storage destination         */
        /*              : imageX    [O] Horizontal transfer position of image      */
        /*              : status    [O] Status                                     */
        /*              : detail    [O] Trouble detail                             */
        /***************************************************************************/
        public ErrorCode SCNRetransmissionImage(int id, out byte[] data, out int imageX, out SCNStatus status, out SCNDetail detail, int timeout)
        {
            // Outputs are assigned first so every return path, including ERR_PARAM, leaves them
            // defined.
            imageX = 0;
            status = com.mivolix.pos.driver.SCNStatus.COMPLETE;
            detail = (SCNDetail)0;
            data = new byte[0];
            if(InvalidUShort(id)){return updateLastError(ErrorCode.ERR_PARAM);}
            // A fresh 4 MiB buffer is allocated for every call.
            PointerAgent pReadData = new PointerAgent(IMAGESIZE);
            int rDataSize = IMAGESIZE;
            byte wImageX;
            byte retstatus = 0;
            byte retdetail = (byte)com.mivolix.pos.driver.SCNDetail.COMPLETE;
            ErrorCode ret = LibWrapper.BiSCNRetransmissionImage(m_iHandle, (ushort)id, ref rDataSize, pReadData.Pointer,
                                                                            out wImageX, out retstatus, out retdetail, timeout);
            // Status and detail are set from the native values even when the call fails.
            status = (SCNStatus)retstatus;
            detail = (SCNDetail)retdetail;
            if(ret == ErrorCode.SUCCESS)
            {
                data  = pReadData.ToByteArray(rDataSize);
                // Raw positions below 0x80 are used as they are. From 0x80 up, the excess over
                // 0x80 is multiplied by 8: 0x7F → 127, 0x85 → 40.
                imageX = (wImageX < 0x80 ? wImageX : (wImageX - 0x80) * 8);
            }
            pReadData.InitializeBuffer();
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNDeleteImage function                                  */
        /* Outline      : Deletes an image.                                        */
        /* Arguments    : id    [I] Serial number of the image                     */
        /***************************************************************************/
        public ErrorCode SCNDeleteImage(int id)
        {
            if(InvalidUShort(id)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSCNDeleteImage(m_iHandle, (ushort)id));
        }

        /***************************************************************************/
        /* Method name  : SCNSelectScanFace function                               */
        /* Outline      : Sets the scanning side.                                  */
        /* Arguments    : scanFace  [I] Side to be handled for scanning operation  */
        /***************************************************************************/
        public ErrorCode SCNSelectScanFace(ScanSide scanFace)
        {
            return updateLastError(LibWrapper.BiSCNSelectScanFace(m_iHandle, (byte)scanFace));
        }

        /***************************************************************************/
        /* Method name  : SCNSelectScanUnit function                               */
        /* Outline      : Sets the unit of the scanned image.                      */
        /* Arguments    : scanUnit  [I] Scanned image unit                         */
        /***************************************************************************/
        public ErrorCode SCNSelectScanUnit(ScanUnit scanUnit)
        {
            return updateLastError(LibWrapper.BiSCNSelectScanUnit(m_iHandle, (byte)scanUnit));
        }

        /************************************************************************/
        /* Method name  : BiSCNSetReadBack                                      */
        /* Outline      : Starts monitoring by using SCNReadCallback.           */
        /* Arguments    :                                                       */
        /************************************************************************/
        public ErrorCode SCNSetReadBack()
        {
            // The first registration allocates the 4 MiB buffer and a 4-byte length cell preset to
            // IMAGESIZE.
            if (myScanCallback == null)
            {
                myScanCallback  = new LibWrapper.ReadCallback(scanUpdate);
                SCNBuffer = new PointerAgent(IMAGESIZE);
                SCNLength = new PointerAgent(4);
                SCNImageX = new PointerAgent(1);
                SCNStatus = new PointerAgent(1);
                SCNDetail = new PointerAgent(1);
                SCNLength.SetValue(IMAGESIZE);
            }
            ErrorCode ret = LibWrapper.BiSCNSetReadBackFunctionEx(m_iHandle, myScanCallback,
                                                                                   SCNLength.Pointer, SCNBuffer.Pointer, SCNImageX.Pointer,
                                                                                   SCNStatus.Pointer, SCNDetail.Pointer);
            // On failure the buffers are dropped, so the next call allocates afresh.
            if(ret != ErrorCode.SUCCESS)
            {
                myScanCallback = null;
                SCNLength = null;
                SCNBuffer = null;
                SCNImageX = null;
                SCNStatus = null;
                SCNDetail = null;
            }
            return updateLastError(ret);
        }

        public delegate void SCNReadCallbackHandler(byte[] data, int imageX, SCNStatus status, SCNDetail detail);
        public delegate void SCNReadCallbackHandlerEx(byte[] data, int imageX, SCNStatus status, SCNDetail detail, string portName);

        public event SCNReadCallbackHandler     SCNReadCallback;
        public event SCNReadCallbackHandlerEx   SCNReadCallbackEx;

        /* Private method for SCNReadCallback   */
        private int scanUpdate(string portName)
        {
            // The length cell holds the byte count the native side wrote, and only that many bytes
            // are copied.
            int     size        = SCNLength.ToInt();
            byte[]  read        = SCNBuffer.ToByteArray(size);
            int     x           = SCNImageX.ToByte();
            // Same position decoding as SCNRetransmissionImage.
            x                   = (x < 0x80 ? x : (x - 0x80) * 8);
            SCNStatus status    = (SCNStatus)SCNStatus.ToByte();
            SCNDetail detail    = (SCNDetail)SCNDetail.ToByte();
            if(SCNReadCallback != null) {SCNReadCallback(read, x, status, detail);}
            if(SCNReadCallbackEx != null) {SCNReadCallbackEx(read, x, status, detail, portName);}
            SCNBuffer.InitializeBuffer();
            // The length cell is restored to the full capacity after each delivery.
            SCNLength.SetValue(IMAGESIZE);
            SCNImageX.InitializeBuffer();
            SCNStatus.InitializeBuffer();
            SCNDetail.InitializeBuffer();
            return 1;
        }

        /************************************************************************/
        /* Method name  : SCNCancelReadBack                                     */
        /* Outline      : Cancels the callback function that                    */
        /*              : receives the image reading result.                    */
        /* Arguments    : none                                                  */
        /************************************************************************/
        public ErrorCode SCNCancelReadBack()
        {
            return updateLastError(LibWrapper.BiSCNCancelReadBack(m_iHandle));
		}

        /***************************************************************************/
        /* Method name  : ESCNEnable function                                      */
        /* Outline      : Sets the E-SCN mode.                                     */
        /* Arguments    : mode  [I] Storage mode                                   */
        /***************************************************************************/
        public static ErrorCode ESCNEnable(Storage storage)
        {
            // Static; the result is returned without touching any LastError.
            return LibWrapper.BiESCNEnable((byte)storage);
        }

        /***************************************************************************/
        /* Method name  : ESCNDefineCropArea function                              */
        /* Outline      : Sets the cropping area.                                  */
        /* Arguments    : areaNo    [I] Cropping area number                       */
        /*              : startX    [I] Horizontal position of cropping area(start)*/
        /*              : startY    [I] Vertical position of cropping area(start)  */
        /*              : endX      [I] Horizontal position of cropping area(start)*/
        /*              : endY      [I] Vertical position of cropping area(start)  */
        /***************************************************************************/
        public ErrorCode ESCNDefineCropArea(byte areaNo, int startX, int startY, int endX, int endY)
        {
            // Coordinates here are 0–65535, wider than the 0–255 allowed by SCNSetCroppingArea.
            if(InvalidUShort(startX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidUShort(startY)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidUShort(endX)){return updateLastError(ErrorCode.ERR_PARAM);}
            if(InvalidUShort(endY)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiESCNDefineCropArea(m_iHandle, areaNo,
                                                                                                   (ushort)startX, (ushort)startY, (ushort)endX, (ushort)endY));
        }

        public ErrorCode ESCNDefineCropArea(byte areaNo, Rectangle area)
        {
            // Right and Bottom are sent as end coordinates.
            return ESCNDefineCropArea(areaNo, area.Left, area.Top, area.Right, area.Bottom);
        }

        /***************************************************************************/
        /* Method name  : ESCNGetMaxCropAreas function                             */
        /* Outline      : Acquires the number of defining cropping areas.          */
        /* Arguments    : count [O] Pointer to the storage destination             */
        /***************************************************************************/
        public ErrorCode ESCNGetMaxCropAreas(out int count)
        {
            byte tmpCount;
            ErrorCode ret =LibWrapper.BiESCNGetMaxCropAreas(m_iHandle, out tmpCount);
            count = tmpCount;
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : ESCNClearImage function                                  */
        /* Outline      : Deletes a specific scanner image.                        */
        /* Arguments    : flag  [I] Specific image flag                            */
        /*              : fileIndex [I] File index No. of a E-SCN accumulated image*/
        /*              : fileID[I] File ID of a E-SCN accumulated image           */
        /*              : imageTagData [I] Image Acquiring ID of a E-SCN accumulated image*/
        /***************************************************************************/
        public ErrorCode ESCNClearImage(ClearImageFlag flag, int fileIndex, string fileID, string imageTagData)
        {
            // Any combination of ClearImageFlag (at most 0x07) passes. CROP_CLEAR_ALL_IMAGE is 0,
            // so HasFlag reports it as set for every value.
            if(InvalidByte((int)flag)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiESCNClearImage(m_iHandle, (byte)flag, fileIndex, fileID, imageTagData));
        }

        /***************************************************************************/
        /* Method name  : ESCNRetrieveImage function                               */
        /* Outline      : Gets an image. (Execution by reference)                  */
        /* Arguments    : index [I] E-SCN accumulated image index                  */
        /*              : fileID[I] File ID of a E-SCN accumulated image           */
        /*              : tagData [I] Image Acquiring ID of a E-SCN accumulated image*/
        /*              : data [O]  Pointer to the storage destination             */
        /***************************************************************************/
        public ErrorCode ESCNRetrieveImage(int fileIndex, string fileID, string imageTagData, out byte[] data)
        {
            // Probes with a one-byte buffer to learn the image size.
            int size = 1;
            PointerAgent pData = new PointerAgent(1);
            ErrorCode ret = LibWrapper.BiESCNRetrieveImage(m_iHandle, fileIndex, fileID, imageTagData, ref size, pData.Pointer);
            // A zero size returns an empty array together with the first call's result.
            if(size == 0)
            {
                data = new byte[0];
            }
            else
            {
                pData = new PointerAgent(size);
                // The second call's result replaces the first.
                ret = updateLastError(LibWrapper.BiESCNRetrieveImage(m_iHandle, fileIndex, fileID, imageTagData, ref size, pData.Pointer));
                if(ret == ErrorCode.SUCCESS){data = pData.ToByteArray(size);}
                else{data = new byte[0];}
            }
            pData.InitializeBuffer();
            return updateLastError(ret);
        }

        public ErrorCode ESCNRetrieveImage(int fileIndex, string fileID, string imageTagData, out Image image)
        {
            byte[] data;
            ErrorCode ret = ESCNRetrieveImage(fileIndex, fileID, imageTagData, out data);
            // On success the stream is left open, because a Bitmap built from a stream needs that
            // stream for its whole lifetime.
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream(data, false);
                image = new Bitmap(ms);
                Size decoded = image.Size; // Mono's libgdiplus reports a stream that it can't decode only here
            }
            catch(Exception)
            {
                image = null;
                if(ms != null){ms.Close();}
                // A decoding failure turns a success into ERR_IMAGE_UNKNOWNFORMAT; an earlier
                // retrieval error is kept as it is. An empty array from a failed or empty
                // retrieval also ends up here.
                if(ret == ErrorCode.SUCCESS){ret = updateLastError(ErrorCode.ERR_IMAGE_UNKNOWNFORMAT);}
            }
            return ret;
        }

        /***************************************************************************/
        /* Method name  : ESCNStoreImage function                                  */
        /* Outline      : Stores a scanned image.                                  */
        /* Arguments    : index [I] E-SCN accumulated image index                  */
        /*              : fileID[I] File ID of a E-SCN accumulated image           */
        /*              : tagData [I] Image Acquiring ID of a E-SCN accumulated image*/
        /* areaID       : area ID   [I] Clipping area ID                           */
        /***************************************************************************/
        public ErrorCode ESCNStoreImage(int fileIndex, string fileID, string imageTagData, byte cropAreaID)
        {
            return updateLastError(LibWrapper.BiESCNStoreImage(m_iHandle, fileIndex, fileID, imageTagData, cropAreaID));
        }

        /***************************************************************************/
        /* Method name  : MfDone event                                             */
        /* Outline      : It occurs when scanning ended.                           */
        /***************************************************************************/
        public delegate void MfDoneHandler();
        /// <summary>
        /// Raised on the thread that runs ScanWait, not on the thread that called SCNMICRFunction.
        /// </summary>
        public event MfDoneHandler MfDone;

        /***************************************************************************/
        /* Method name  : SCNMICRFunction                                          */
        /* Outline      : Executes MICR/Scan processing.                           */
        /* Arguments    : functionType [I] Function code for processing execution. */
        /*              : param       [IO] Input/output parameter.                 */
        /***************************************************************************/
        public ErrorCode SCNMICRFunction(FunctionType functionType)
        {
            return SCNMICRFunction(null, functionType);
        }

        /// <summary>
        /// Each SET case stores the MF reference before the native call so ScanWait can refresh it
        /// later. The cast throws InvalidCastException when the object does not match the function,
        /// e.g. an MFScan passed with SET_BASE_PARAM. A value outside FunctionType returns SUCCESS
        /// without any native call.
        /// </summary>
        public ErrorCode SCNMICRFunction(MF mf, FunctionType functionType)
        {
            ErrorCode ret = ErrorCode.SUCCESS;
            switch(functionType)
            {
                /* Start polling of the MICR/Scan device    */
                case FunctionType.START:
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    if(ret != ErrorCode.SUCCESS){break;}
                    // A new thread is started only after the native start succeeds, one per START
                    // call. Threads are foreground by default, so a pending wait keeps the process
                    // running.
                    new System.Threading.Thread(ScanWait).Start();
                    break;
                /* Set the base setup parameter */
                case FunctionType.SET_BASE_PARAM:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    m_Base = (MFBase)mf;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    break;
                /* Set the setup parameter for MICR preprocessing   */
                case FunctionType.SET_MICR_PARAM:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    m_Micr = (MFMicr)mf;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    break;
                /* Set the setup parameter for Scan preprocessing (Front)   */
                case FunctionType.SET_FRONT_PARAM:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    m_MfScanFront = (MFScan)mf;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    break;
                /* Set the setup parameter for Scan preprocessing (Back)    */
                case FunctionType.SET_BACK_PARAM:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    m_MfScanBack = (MFScan)mf;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    break;
                /* Set the setup parameter for print preprocessing  */
                case FunctionType.SET_PRINT_PARAM:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    m_Print = (MFPrint)mf;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    break;
                // Clearing the base parameters also drops every other stored parameter object.
                case FunctionType.CLEAR_BASE_PARAM:
                    m_Base = null;
                    m_Micr = null;
                    m_MfScanFront = null;
                    m_MfScanBack = null;
                    m_Print = null;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    break;
                case FunctionType.CLEAR_MICR_PARAM:
                    m_Micr = null;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    break;
                case FunctionType.CLEAR_FRONT_PARAM:
                    m_MfScanFront = null;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    break;
                case FunctionType.CLEAR_BACK_PARAM:
                    m_MfScanBack = null;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    break;
                case FunctionType.CLEAR_PRINT_PARAM:
                    m_Print = null;
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, IntPtr.Zero, (ushort)functionType);
                    break;
                case FunctionType.GET_BASE_PARAM:
                case FunctionType.GET_MICR_PARAM:
                case FunctionType.GET_FRONT_STATUS:
                case FunctionType.GET_BACK_STATUS:
                case FunctionType.GET_PRINT_INFO:
                case FunctionType.DATA_RETRANS:
                case FunctionType.READ_HEAD_CLEANING:
                    if(mf == null){ret = ErrorCode.ERR_PARAM; break;}
                    ret = LibWrapper.BiSCNMICRFunction(m_iHandle, mf.StructPointer, (ushort)functionType);
                    // Update pulls the results out of the unmanaged structure, and
                    // CreatePtrToStruct writes the managed copy back; for MFScan that frees the
                    // copied scan buffer and zeroes its pointer. Both run even when the native
                    // call failed.
                    mf.Update();
                    mf.CreatePtrToStruct();
                    break;
            }
            return updateLastError(ret);
        }

        /***************************************************************************/
        /* Method name  : SCNMICRCancelFunction                                    */
        /* Outline      : Cancels the processing from scanning to printing.        */
        /* Arguments    : ejectType [I] Accepting/Processing selection at network.*/
        /***************************************************************************/
        public ErrorCode SCNMICRCancelFunction(MfEjectType ejectType)
        {
            return updateLastError(LibWrapper.BiSCNMICRCancelFunction(m_iHandle, (ushort)ejectType));
        }

        /* Private method for the SCNMICRFunction   */
        internal void ScanWait()
        {
            // Takes a snapshot because the field can be cleared while the thread waits. Without a
            // base object there is no event to wait on, and MfDone is never raised.
            MFBase mfBase = m_Base;
            if(mfBase == null){return;}
            // Waits with no timeout and ignores the wait result.
            WaitForSingleObject(mfBase.NotifyEvent, INFINITE);
            // The fields are read again with ?. because CLEAR calls or CloseMonPrinter may have
            // nulled them during the wait.
            m_Base?.Update();
            m_Micr?.Update();
            m_MfScanFront?.Update();
            m_MfScanBack?.Update();
            m_Print?.Update();
            if(MfDone != null){MfDone();}
        }

        /***************************************************************************/
        /* Method name  : ESCNAutoSize property                                    */
        /* Outline      : Set/Get the Auto-size function (E-SCN). V2.1             */
        /*              :                                       (TM/H60)           */
        /***************************************************************************/
        public AutoSize ESCNAutoSize
        {
            get
            {
                byte value;
                updateLastError(LibWrapper.BiESCNGetAutoSize(m_iHandle, out value));
                // Cast without checking that the byte is a defined AutoSize member.
                return (AutoSize)value;
            }
            set
            {
                updateLastError(LibWrapper.BiESCNSetAutoSize(m_iHandle, (byte)value));
            }
        }

        /***************************************************************************/
        /* Method name  : ESCNCutSize property                                     */
        /* Outline      : Set/Get the E-SCN recorded image size (TM-T88IV only).   */
        /*              : We get updated value by BiGetExtendStatus after ESCNClearImage.*/
        /***************************************************************************/
        public int ESCNCutSize
        {
            get
            {
                ushort value;
                updateLastError(LibWrapper.BiESCNGetCutSize(m_iHandle, out value));
                return value;
            }
            set
            {
                // An out-of-range value records ERR_PARAM in LastError, since a setter cannot
                // return it.
                if(InvalidUShort(value)){updateLastError(ErrorCode.ERR_PARAM); return;}
                updateLastError(LibWrapper.BiESCNSetCutSize(m_iHandle, (ushort)value));
            }
        }

        /***************************************************************************/
        /* Method name  : ESCNRotate property                                      */
        /* Outline      : Set/Get the image rotation function of a scanned image.  */
        /*                (TM-H6000II, TM-T88IV)                                   */
        /***************************************************************************/
        public Rotate ESCNRotate
        {
            get
            {
                byte value;
                updateLastError(LibWrapper.BiESCNGetRotate(m_iHandle, out value));
                return (Rotate)value;
            }
            set
            {
                updateLastError(LibWrapper.BiESCNSetRotate(m_iHandle, (byte)value));
            }
        }

        /***************************************************************************/
        /* Method name  : ESCNDocumentSize property                                */
        /* Outline      : Set/Get the image document size (TM-T88IV only).         */
        /***************************************************************************/
        public Size ESCNDocumentSize
        {
            get
            {
                ushort width = 0, height = 0;
                updateLastError(LibWrapper.BiESCNGetDocumentSize(m_iHandle, out width, out height));
                return new Size(width, height);
            }
            set
            {
                // Width and height must each fit 0–65535.
                if(InvalidUShort(value.Width) || InvalidUShort(value.Height)){updateLastError(ErrorCode.ERR_PARAM); return;}
                updateLastError(LibWrapper.BiESCNSetDocumentSize(m_iHandle, (ushort)value.Width, (ushort)value.Height));
            }
        }

        /***************************************************************************/
        /* Method name  : ESCNRemainingImages property                             */
        /* Outline      : Get the number of remaining images (TM-T88IV only).      */
        /***************************************************************************/
        public int ESCNRemainingImages
        {
            get
            {
                byte value;
                updateLastError(LibWrapper.BiESCNGetRemainingImages(m_iHandle, out value));
                return value;

            }
        }

        /***************************************************************************/
        /* Method name  : SetReadWaitTimeOut function to setup                    */
        /* Outline      :                                                          */
        /* Arguments    : timeout [I] Wait time                                    */
        /***************************************************************************/
        public ErrorCode SetReadWaitTimeOut(int timeout)
        {
            // Accepts 0–65535 only, so the ushort cast cannot wrap.
            if(InvalidUShort(timeout)){return updateLastError(ErrorCode.ERR_PARAM);}
            return updateLastError(LibWrapper.BiSetReadWaitTimeOut(m_iHandle, (ushort)timeout));
        }

        /***************************************************************************/
        /* Method name  : CheckPrint function to setup                             */
        /* Arguments    : result [O] Result                                        */
        /***************************************************************************/
        public ErrorCode CheckPrint(out byte result)
        {
            return updateLastError(LibWrapper.BiCheckPrint(m_iHandle, out result));
        }

    }
}
