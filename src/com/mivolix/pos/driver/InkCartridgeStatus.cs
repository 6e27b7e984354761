/*
 * Holds a printer's ink and waste-ink status record as a packed managed struct, mirrored by an
 * unmanaged block in the same write-then-read pattern as the other Struct subclasses. Numeric
 * properties read and write fields of the managed copy directly. The two string properties copy
 * through fixed-length char arrays. After the block has been filled through StructPointer, Update
 * must be called before the properties show its contents.
 */
using System;
using System.Runtime.InteropServices;


namespace com.mivolix.pos.driver
{
    public class InkCartridgeStatus : Struct
    {
        #region Private Fields

        private STINKCRSTATUS m_Struct;

        #endregion
        #region Public Properties

        public ushort Cyan
        {
            get { return m_Struct.wCyan; }
            set { m_Struct.wCyan = value; }
        }

        public ushort Magenta
        {
            get { return m_Struct.wMagenta; }
            set { m_Struct.wMagenta = value; }
        }

        public ushort Yellow
        {
            get { return m_Struct.wYellow; }
            set { m_Struct.wYellow = value; }
        }

        public ushort Black
        {
            get { return m_Struct.wBlack; }
            set { m_Struct.wBlack = value; }
        }

        public ushort InkWaste
        {
            get { return m_Struct.wInkWaste; }
            set { m_Struct.wInkWaste = value; }
        }

        public bool BlankFlg
        {
            get { return m_Struct.cBlankFlg; }
            set { m_Struct.cBlankFlg = value; }
        }

        public byte BlankSpace
        {
            get { return m_Struct.cBlankSpace; }
            set { m_Struct.cBlankSpace = value; }
        }

        public ushort InitInkFillK
        {
            get { return m_Struct.wInitInkFillK; }
            set { m_Struct.wInitInkFillK = value; }
        }

        public ushort InitInkFillC
        {
            get { return m_Struct.wInitInkFillC; }
            set { m_Struct.wInitInkFillC = value; }
        }

        public ushort InitInkWaste
        {
            get { return m_Struct.wInitInkWaste; }
            set { m_Struct.wInitInkWaste = value; }
        }

        public byte InknearThreshold
        {
            get { return m_Struct.cInknearThreshold; }
            set { m_Struct.cInknearThreshold = value; }
        }

        public byte InkWastenearThrashhold
        {
            get { return m_Struct.cInkWastenearThrashhold; }
            set { m_Struct.cInkWastenearThrashhold = value; }
        }

        /// <summary>
        /// Backed by the 11-char szManufactureDate array. The getter turns all 11 chars into a
        /// string and trims the trailing '\0' padding, so a stored "AB" followed by nine nulls
        /// reads back as "AB".
        /// </summary>
        public String Model
        {
            get
            {
                return new String(this.m_Struct.szManufactureDate).TrimEnd('\0');
            }
            // Only values of up to 10 chars are accepted, so at least the last element stays '\0';
            // an 11-char value throws ArgumentException. The array is cleared first so a shorter
            // value leaves no tail of the previous one: writing "XY" over "ABCDE" gives "XY", not
            // "XYCDE".
            set
            {
                System.Array value_n = value.ToCharArray();

                if (value_n.GetLength(0) >= this.m_Struct.szManufactureDate.GetLength(0))
                {
                    throw new System.ArgumentException();
                }

                System.Array.Clear(this.m_Struct.szManufactureDate, 0, this.m_Struct.szManufactureDate.GetLength(0));
                value_n.CopyTo(this.m_Struct.szManufactureDate, 0);
            }
        }

        public byte Sirialnumber
        {
            get { return m_Struct.cSirialnumber; }
            set { m_Struct.cSirialnumber = value; }
        }

        public byte Linename
        {
            get { return m_Struct.cLinename; }
            set { m_Struct.cLinename = value; }
        }

        public byte Sequence
        {
            get { return m_Struct.cSequence; }
            set { m_Struct.cSequence = value; }
        }

        public byte IncLUT
        {
            get { return m_Struct.cIncLUT; }
            set { m_Struct.cIncLUT = value; }
        }

        public byte InkType
        {
            get { return m_Struct.cInkType; }
            set { m_Struct.cInkType = value; }
        }

        public byte expirationDate
        {
            get { return m_Struct.cexpirationDate; }
            set { m_Struct.cexpirationDate = value; }
        }
        public byte MemoryID
        {
            get { return m_Struct.cMemoryID; }
            set { m_Struct.cMemoryID = value; }
        }

        /// <summary>
        /// Same scheme as Model, over the 16-char szMaker array: up to 15 chars are accepted, and
        /// trailing nulls are trimmed on read.
        /// </summary>
        public String Maker
        {
            get
            {
                return new String(this.m_Struct.szMaker).TrimEnd('\0');
            }
            set
            {
                System.Array value_n = value.ToCharArray();

                if (value_n.GetLength(0) >= this.m_Struct.szMaker.GetLength(0))
                {
                    throw new System.ArgumentException();
                }

                System.Array.Clear(this.m_Struct.szMaker, 0, this.m_Struct.szMaker.GetLength(0));
                value_n.CopyTo(this.m_Struct.szMaker, 0);
            }
        }

        /// <summary>
        /// Computed from the marshaled layout, not the managed object. With Pack = 1, the 1-byte
        /// bool and the one-byte ANSI chars, this comes to 54 bytes.
        /// </summary>
        public override int Size
        {
            get { return Marshal.SizeOf(m_Struct); }
        }

        #endregion
        #region Constructors

        public InkCartridgeStatus()
        {
            // SizeOf is taken on the default struct value. The marshaled layout decides the size,
            // not the still-null arrays, so the block is 54 bytes.
            m_ptrToStruct = Marshal.AllocCoTaskMem(Marshal.SizeOf(m_Struct));
            m_Struct = new STINKCRSTATUS();
            m_Struct.wCyan = 0;
            m_Struct.wMagenta = 0;
            m_Struct.wYellow = 0;
            m_Struct.wBlack = 0;
            m_Struct.wInkWaste = 0;
            m_Struct.cInknearThreshold = 0;
            m_Struct.cInkWastenearThrashhold = 0;
            m_Struct.cSirialnumber = 0;
            m_Struct.cLinename = 0;
            m_Struct.cSequence = 0;
            m_Struct.cIncLUT = 0;
            m_Struct.cInkType = 0;
            m_Struct.cexpirationDate = 0;
            m_Struct.cMemoryID = 0;
            CreatePtrToStruct();
            // Reading the block back replaces m_Struct with one whose szManufactureDate and
            // szMaker arrays are allocated at their SizeConst lengths. The Model and Maker setters
            // call GetLength on these arrays.
            Update();
        }

        #endregion
        #region Internal Methods

        internal override void Update()
        {
            m_Struct = (STINKCRSTATUS)Marshal.PtrToStructure(m_ptrToStruct, typeof(STINKCRSTATUS));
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
        internal struct STINKCRSTATUS
        {
            internal ushort wCyan;
            internal ushort wMagenta;
            internal ushort wYellow;
            internal ushort wBlack;
            internal ushort wInkWaste;
            /// <summary>
            /// Marshaled as a single byte rather than a 4-byte Win32 BOOL, so cBlankSpace sits at
            /// offset 11.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            internal bool cBlankFlg;
            internal byte cBlankSpace;
            /// <summary>
            /// With Pack = 1 there is no alignment padding. The first five ushorts sit at offsets
            /// 0, 2, 4, 6 and 8, and the two bytes at 10 and 11, so this field starts at 12.
            /// </summary>
            internal ushort wInitInkFillK;
            internal ushort wInitInkFillC;
            internal ushort wInitInkWaste;
            internal byte cInknearThreshold;
            internal byte cInkWastenearThrashhold;

            /// <summary>
            /// 11 chars, marshaled one byte each under the default ANSI char set, occupying offsets
            /// 20 to 30.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            internal char[] szManufactureDate;

            internal byte cSirialnumber;
            internal byte cLinename;
            internal byte cSequence;
            internal byte cIncLUT;
            internal byte cInkType;
            internal byte cexpirationDate;
            internal byte cMemoryID;

            /// <summary>
            /// 16 chars, occupying offsets 38 to 53, the last byte of the record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal char[] szMaker;
        }

        #endregion
    }
}
