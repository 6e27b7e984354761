namespace com.mivolix.pos.driver
{
    using System;

    public enum PrintDirection
    {
        /// <summary>
        /// Perform bi-directional printing.
        /// Because of the same position of tab and HT, HT functions like LF.
        /// </summary>
        MF_PRINT_DIRECTION_DOUBLE,
        /// <summary>
        /// Perform uni-directional printing.
        /// Because of the same position of tab and HT, HT functions like LF.
        /// </summary>
        MF_PRINT_DIRECTION_SINGLE,
    }

    /// <summary>
    /// The values are implicit (0, 1, 2), so reordering changes them.
    /// </summary>
    public enum PrintSpeed
    {
        MF_PRINT_SPEED_NORMAL,
        MF_PRINT_SPEED_HIGH,
        MF_PRINT_SPEED_ECONOMY,
    }

    public enum Pulse
    {
        /// <summary>
        /// Numbering starts at 1, so PULSE_800 is 8 and zero names no member.
        /// </summary>
        EPS_BI_PULSE_100 = 1,
        EPS_BI_PULSE_200,
        EPS_BI_PULSE_300,
        EPS_BI_PULSE_400,
        EPS_BI_PULSE_500,
        EPS_BI_PULSE_600,
        EPS_BI_PULSE_700,
        EPS_BI_PULSE_800,
    }

    /// <summary>
    /// The zero member is DISABLE, so default(Rotate) and unset fields are unrotatable.
    /// </summary>
    public enum Rotate
    {
        /// <summary>
        /// Rotatable
        /// </summary>
        CROP_ROTATE_ENABLE = 1,
        /// <summary>
        /// Unrotatable
        /// <para>* default</para>
        /// </summary>
        CROP_ROTATE_DISABLE = 0,
    }

    /// <summary>
    /// These are separate codes, not bits, so compare them for equality only. A cast from an
    /// unlisted byte such as 0x42 gives a value with no name.
    /// </summary>
    public enum SCNDetail
    {
        /// <summary>
        /// Completed
        /// </summary>
        COMPLETE = 0x40,
        /// <summary>
        /// Unable to get the judgment of the sheet type.
        /// </summary>
        NO_RESULTS = 0x41,
        /// <summary>
        /// Cover opened
        /// </summary>
        COVER_OPEN_ERROR = 0x44,
        /// <summary>
        /// Scanning has been cancelled.
        /// <para>You can not use the image.</para>
        /// </summary>
        SCAN_INTERUPTED = 0x45,
        /// <summary>
        /// Sheet is too short.
        /// <para>You can not use the image.</para>
        /// </summary>
        INVALID_LENGTH = 0x46,
        /// <summary>
        /// Compression can not be done due to a shortage of memory caused by lack of memory or because of a very long sheet.
        /// </summary>
        COMPRESSION_ERROR = 0x47,
        /// <summary>
        /// Failed in paper feeding.
        /// <para>You can not use the image.</para>
        /// </summary>
        FEED_ERROR = 0x48,
        /// <summary>
        /// All the scanned image has been deleted due to NV memory full.
        /// </summary>
        NV_MEMORY_FULL = 0x60,
        /// <summary>
        /// NV memory could not be read.
        /// </summary>
        NV_READ_ERROR = 0x61,
        /// <summary>
        /// Can't remove it from main memory.
        /// </summary>
        MV_DELETE_ERROR = 0x62,
    }

    /// <summary>
    /// Zero-valued COMPLETE means HasFlag(COMPLETE) is always true; test the whole value against
    /// zero instead. The other members are single bits and may combine, e.g. 0x20 | 0x80 = 0xA0.
    /// </summary>
    [Flags]
    public enum SCNStatus
    {
        /// <summary>
        /// Completed
        /// </summary>
        COMPLETE = 0x00,
        /// <summary>
        /// Unable to re-read the image for an error in accepting the scanning data due to limitation of the internal buffer.
        /// </summary>
        REREAD_IMPOSSIBLE = 0x10,
        /// <summary>
        /// Can not continue scanning
        /// </summary>
        ABNORMAL_COMPLETION = 0x20,
        /// <summary>
        /// Data accepting error
        /// </summary>
        OVERFLOW_ERROR = 0x40,
        /// <summary>
        /// Translation error
        /// <para>There's still a communication error to host after data transfer, but the main memory has not been yet temporarily deleted.</para>
        /// <para>You can use the image. (Successful accepting of data via communication)</para>
        /// </summary>
        TRANSLATION_ERROR = 0x80,
    }

    public enum ScanSide
    {
        /// <summary>
        /// Front surface
        /// </summary>
        MF_SCAN_FACE_FRONT,
        /// <summary>
        /// Rear surface
        /// </summary>
        MF_SCAN_FACE_BACK,
    }

    public enum ScanUnit
    {
        EPS_BI_SCN_UNIT_CHECKPAPER = 0x30,
        EPS_BI_SCN_UNIT_CARD = 0x31,
    }

    /// <summary>
    /// Each member is a single bit, but the type has no Flags attribute, so JOURNAL | RECEIPT
    /// (0x03) has no name and ToString prints the number.
    /// </summary>
    public enum SelectSheet
    {
        EPS_BI_SCN_JOURNAL = 0x01,
        EPS_BI_SCN_RECEIPT = 0x02,
        EPS_BI_SCN_SLIP = 0x04,
        EPS_BI_SCN_CARD = 0x10,
        EPS_BI_SCN_CHECKPAPER = 0x20,
    }

    /// <summary>
    /// The zero member is MEMORY, so default(Storage) and unset fields mean CROP_STORE_MEMORY, not
    /// the file option.
    /// </summary>
    public enum Storage
    {
        /// <summary>
        /// Save to main memory
        /// </summary>
        CROP_STORE_MEMORY = 0,
        /// <summary>
        /// Save to a file
        /// <para>* default</para>
        /// </summary>
        CROP_STORE_FILE = 1,
    }

    public enum Timing
    {
        EPS_BI_SCN_TRANSMIT_BATCH = 0x30,
        EPS_BI_SCN_TRANSMIT_SEQUENCE = 0x31,
    }

    /// <summary>
    /// The first member is implicitly 0; the others step by 0x10.
    /// </summary>
    public enum UnderlineType
    {
        /// <summary>
        /// No underline
        /// </summary>
        MF_PRINT_NO_UNDERLINE,
        /// <summary>
        /// 1-dots thick underline
        /// </summary>
        MF_PRINT_UNDERLINE_1 = 0x10,
        /// <summary>
        /// 2-dots thick underline
        /// </summary>
        MF_PRINT_UNDERLINE_2 = 0x20,
    }
}
