using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Drawing;
using Microsoft.Win32;

namespace com.mivolix.pos.driver
{
	/// <summary>
	/// スキャンパラメータのクラスです
	/// </summary>
	public class MFScan : MF
	{
		/// <summary>
		/// Written into iVersion by the constructor before the structure is first copied to
		/// unmanaged memory. After any Update, Version reports what the unmanaged copy holds
		/// instead.
		/// </summary>
		private const int MF_SCAN_VERSION = 0x100;

		/// <summary>
		/// Field order, types and Pack=1 must match the unmanaged structure byte for byte, because
		/// the whole struct is copied with StructureToPtr and PtrToStructure. With no padding the
		/// size is 47 bytes in a 64-bit process (12 + 2 + 2 + 1 + 8 + 1 + 1 + 12 + 8). It is 39
		/// bytes in a 32-bit process, because the two IntPtr fields shrink to 4 bytes each.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal struct MF_Scan
		{
			/// <summary>
			/// Set from Marshal.SizeOf in the constructor, so it carries the 47 or 39 byte size of
			/// the running process.
			/// </summary>
			internal int            iSize;
			internal int            iVersion;
			/// <summary>
			/// Result code filled in on the unmanaged side. Ret casts it to ErrorCode without
			/// checking that the value is a defined member.
			/// </summary>
			internal int            iRet;
			internal ushort         wImageID;
			internal short          sResolution;
			internal byte           bAddInfoDataSize;
			/// <summary>
			/// Points at an AllocHGlobal block owned by this object that holds bAddInfoDataSize
			/// bytes. The AddInfoData setter and the finalizer release it with FreeHGlobal.
			/// </summary>
			internal IntPtr         pAddInfoData;
			internal byte           bStatus;
			internal byte           bDetail;
			internal uint           dwXSize;
			internal uint           dwYSize;
			internal uint           dwScanSize;
			/// <summary>
			/// Once Update has copied the scan bytes out, this block is released with FreeHGlobal
			/// and the field is zeroed. Whatever is stored here is therefore treated as an HGlobal
			/// allocation owned by this object.
			/// </summary>
			internal IntPtr         lpbScanData;
		}
		/// <summary>
		/// 構造体
		/// </summary>
		private MF_Scan m_Struct;
		/// <summary>
		/// スキャンイメージ
		/// </summary>
		private System.Drawing.Bitmap m_Image;
		/// <summary>
		/// スキャンデータ
		/// </summary>
		private byte[] m_RawData;

		/// <summary>
		/// バージョン情報。
		/// </summary>
		public int Version
		{
			get { return m_Struct.iVersion; }
		}
		/// <summary>
		/// 処理結果。
		/// </summary>
		public ErrorCode Ret
		{
			get
			{
				return (ErrorCode)m_Struct.iRet;
			}
		}
		/// <summary>
		/// スキャンしたイメージの ID。
		/// </summary>
		public int ImageID{
			get
			{
				return m_Struct.wImageID;
			}
			set
			{
				// Values outside 0–65535 are clamped rather than rejected: 70000 becomes 65535 and
				// -5 becomes 0. Like the other setters, this changes only the managed copy; the
				// unmanaged block sees it at the next CreatePtrToStruct.
				m_Struct.wImageID = (ushort)(value>ushort.MaxValue?ushort.MaxValue:value<0?0:value);
			}
		}
		/// <summary>
		/// スキャン解像度。
		/// </summary>
		public MfScanDpi Resolution{
			get
			{
				return (MfScanDpi)m_Struct.sResolution;
			}
			set
			{
				// Cast without a range check. Every MfScanDpi member (0–200) fits in a short, but
				// an arbitrary integer cast to MfScanDpi is cut to its low 16 bits.
				m_Struct.sResolution = (short)value;
			}
		}
		/// <summary>
		/// スキャン済チェックの付加情報。
		/// </summary>
		public byte[] AddInfoData{
			get
			{
				byte[] retval = null;
				// A zero pointer yields null, not an empty array, so callers must handle null.
				if(m_Struct.pAddInfoData != IntPtr.Zero)
				{
					// Copies into a new array on each read, so changes to the returned bytes do
					// not reach the unmanaged block. The length is at most 255 because the size
					// field is a byte.
					retval = new byte[m_Struct.bAddInfoDataSize];
					for (int i = 0;i<m_Struct.bAddInfoDataSize;i++)
					{
						retval[i] = System.Runtime.InteropServices.Marshal.ReadByte(m_Struct.pAddInfoData,i);
					}
				}
				return retval;
			}
			set
			{
				// The previous block is released first. Repeated assignments therefore do not keep
				// old blocks, and a rejected value leaves pointer and size both zero.
				if (m_Struct.pAddInfoData != IntPtr.Zero)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(m_Struct.pAddInfoData);
					m_Struct.pAddInfoData = IntPtr.Zero;
					m_Struct.bAddInfoDataSize = 0;
				}
				// Null, empty or longer than 255 bytes clears the data instead of failing. For
				// example, a 300-byte array leaves no additional information and raises no error.
				if(value != null && value.Length > 0 && value.Length <= byte.MaxValue)
				{
					m_Struct.bAddInfoDataSize = (byte)value.Length;
					// Allocated with AllocHGlobal to pair with FreeHGlobal in this setter and in
					// the finalizer.
					m_Struct.pAddInfoData = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.Length);
					for (int i = 0;i<value.Length;i++)
					{
						System.Runtime.InteropServices.Marshal.WriteByte(m_Struct.pAddInfoData, i, value[i]);
					}
				}
			}
		}
		/// <summary>ステータス</summary>
		public byte Status
		{
			get { return m_Struct.bStatus; }
		}
		/// <summary>ステータス 補足情報</summary>
		public byte Detail
		{
			get { return m_Struct.bDetail; }
		}
		/// <summary>
		/// スキャンイメージ
		/// </summary>
		public System.Drawing.Bitmap Image{
			get
			{
				if(m_Image == null)
				{
					return null;
				}
				else
				{
					// Returns a new Bitmap copied from the cached one on every read. Each caller
					// owns and should dispose its copy, and disposing it leaves the cached image
					// intact.
					return new System.Drawing.Bitmap(m_Image);
				}
			}
		}
		/// <summary>
		/// スキャンしたメモリストリーム
		/// </summary>
		public Stream Data{
			get
			{
				if(m_RawData == null)
				{
					return null;
				}
				else
				{
					// The stream wraps m_RawData itself without copying and is read-only, so
					// callers cannot alter the cached scan bytes through it.
					return new MemoryStream(m_RawData, false);
				}
			}
		}
		public override Int32 Size {
			get
			{
				// 47 bytes in a 64-bit process, 39 in a 32-bit one, as worked out at the struct.
				return Marshal.SizeOf(m_Struct);
			}
		}

		/// <summary>
		/// コンストラクタです
		/// </summary>
		public MFScan()
		{
			//アンマネージドポインタ作成
			m_ptrToStruct = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(m_Struct));

			//スキャン構造体を初期設定する
			m_Struct = new MF_Scan();
			// The size does not depend on field values, so computing it after new MF_Scan() gives
			// the same number used for the allocation above.
			m_Struct.iSize = System.Runtime.InteropServices.Marshal.SizeOf(m_Struct);
			m_Struct.iVersion = MF_SCAN_VERSION;
			// The image ID starts at 1. ImageID clamps later assignments to 0–65535.
			m_Struct.wImageID = 1;
			m_Struct.dwScanSize = 0;
			// Both pointers start at zero, so the finalizer, Update and the AddInfoData setter
			// find nothing to free.
			m_Struct.lpbScanData = IntPtr.Zero;
			m_Struct.bAddInfoDataSize = 0;
			m_Struct.pAddInfoData = IntPtr.Zero;

			//ポインタの作成
			CreatePtrToStruct();
			// Update must follow CreatePtrToStruct. It reloads m_Struct from the unmanaged block,
			// which would otherwise hold uninitialised memory. With lpbScanData zero this is only
			// a round trip.
			Update();
		}

		/// <summary>
		/// Runs on the finalizer thread and frees only the HGlobal blocks the managed copy still
		/// points at. After an Update the scan pointer is already zero.
		/// </summary>
		~MFScan()
		{
			if (m_Struct.lpbScanData != IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.FreeHGlobal(m_Struct.lpbScanData);
			if (m_Struct.pAddInfoData != IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.FreeHGlobal(m_Struct.pAddInfoData);
		}

		/// <summary>
		/// スキャンパラメータの値を、ポインタから取得します。
		/// </summary>
		internal override void Update() {
			// Replaces every field, including pAddInfoData, wImageID and iRet, with what the
			// unmanaged block holds. Values assigned through setters since the last
			// CreatePtrToStruct are lost.
			m_Struct = (MF_Scan)System.Runtime.InteropServices.Marshal.PtrToStructure(m_ptrToStruct, typeof(MF_Scan));
			// Exceptions while copying are swallowed. By then m_Struct has already been reloaded,
			// and m_RawData may hold a zero-filled array.
			try{
				if (m_Struct.lpbScanData != IntPtr.Zero) {
					m_RawData = new byte[m_Struct.dwScanSize];
					Marshal.Copy(m_Struct.lpbScanData,m_RawData,0,(int)m_Struct.dwScanSize);

					try{
						// If Bitmap cannot decode the stream, m_Image stays null while m_RawData
						// keeps the bytes. Data still returns them for formats GDI+ does not read.
						System.IO.Stream s = new MemoryStream(m_RawData,false);
						m_Image = new Bitmap(s);
					}
					catch(Exception){
						m_Image = null;
					}
					// Freed straight after copying and zeroed, so neither the finalizer nor
					// CreatePtrToStruct frees it again. The unmanaged block keeps the old pointer
					// until CreatePtrToStruct writes this copy back, which is why SCNMICRFunction
					// calls it right after Update.
					Marshal.FreeHGlobal(m_Struct.lpbScanData);
					m_Struct.lpbScanData = IntPtr.Zero;
					m_Struct.dwScanSize = 0;
				}
			}catch(Exception){
			}
		}

		/// <summary>
		/// 構造体を基に、ポインタを書き込みます。
		/// </summary>
		internal override void CreatePtrToStruct()
		{
			// Any scan buffer still referenced is released first, so the structure written out
			// always carries a zero scan pointer and size.
			if (m_Struct.lpbScanData != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(m_Struct.lpbScanData);
				m_Struct.lpbScanData = IntPtr.Zero;
				m_Struct.dwScanSize = 0;
			}
			// fDeleteOld is false, so this call releases nothing the previous contents pointed at.
			// The frees above and in the AddInfoData setter cover that.
			System.Runtime.InteropServices.Marshal.StructureToPtr(m_Struct, m_ptrToStruct, false);
		}
	}
	/// <summary>
	/// Many names share one bit because the meaning depends on the printer model. For example,
	/// 0x00000004 is ASB_DRAWER_KICK, ASB_BATTERY_OFFLINE and ASB_PRESENTER_COVER at once. ToString
	/// shows only one of them, so test the bit with whichever name fits the connected device.
	/// </summary>
	[Flags]
	public enum ASB : uint
	{
		/// <summary>
		/// StatusAPI preloads its status variables with this value before calling the native status
		/// functions.
		/// </summary>
		ASB_NO_RESPONSE                 = 0x00000001,                       // ステータス要求なし
		ASB_PRINT_SUCCESS               = 0x00000002,                       // レシート印字終了
		ASB_PRINT_SLIP                  = 0x02000000,                       // スリップ印字終了
		ASB_PRESENTER_TT                = 0x02000000,                       // プレゼンタTT
		ASB_SLIP_STATUS                 = 0x02000000,                       // スリップステータス
		ASB_DRAWER_KICK                 = 0x00000004,                       // ドロアキック１完了
		ASB_BATTERY_OFFLINE             = 0x00000004,                       // バッテリオフライン
		ASB_PRESENTER_COVER             = 0x00000004,                       // プレゼンタカバーオープン

		ASB_OFF_LINE                    = 0x00000008,                       // オフライン
		ASB_COVER_OPEN                  = 0x00000020,                       // カバーオープン
		ASB_PLATEN_OPEN                 = 0x00000020,                       // プラテンオープン
		ASB_PRINTER_FEED                = 0x00000040,                       // フィードボタン
		ASB_PAPER_FEED                  = 0x00000040,                       // ペーパフィードスイッチ
		ASB_WAIT_ON_LINE                = 0x00000100,                       // オンライン待ち
		ASB_WAIT_PEPRT_EJECT            = 0x00000100,                       // ペーパ排出待ち
		ASB_PANEL_SWITCH                = 0x00000200,                       // パネル表示
		ASB_MECHANICAL_ERR              = 0x00000400,                       // メカニカルエラー
		ASB_RECOVER_ERR                 = 0x00000400,                       // オートリカバリ可能エラー
		ASB_LABEL_ERR                   = 0x00000400,                       // ラベルエラー
		ASB_BLACKMARK_ERR               = 0x00000400,                       // ブラックマークエラー
		ASB_AUTOCUTTER_ERR              = 0x00000800,                       // オートカッターエラー
		ASB_UNRECOVER_ERR               = 0x00002000,                       // オートリカバリ不可能エラー
		ASB_AUTORECOVER_ERR             = 0x00004000,                       // オートリカバリ可能エラー
		ASB_HEAD_TEMPERATURE_ERR        = 0x00004000,                       // ヘッド温度異常

		ASB_JOURNAL_NEAR_END            = 0x00010000,                       // ジャーナル用紙ニアエンド
		ASB_JOURNAL_NEAR_END_FIRST      = 0x00010000,                       // ジャーナル用紙ニアエンド（40ライン前）
		ASB_NOT_CARD_INSERT             = 0x00010000,                       // カード挿入なし（カード印字）
		ASB_SLIP_INSERT_WAIT            = 0x00010000,                       // スリップ挿入待ち
		ASB_PAPER_JAM                   = 0x00010000,                       // 紙詰まり
		ASB_RECEIPT_NEAR_END            = 0x00020000,                       // レシート用紙ニアエンド
		ASB_RECEIPT_NEAR_END_FIRST      = 0x00020000,                       // レシート用紙ニアエンド（40ライン前）

		ASB_JOURNAL_END                 = 0x00040000,                       // ジャーナル用紙エンド
		ASB_PAPER_END                   = 0x00040000,                       // 紙切れ
		ASB_EJECT_SENSOR_NO_PAPER       = 0x00040000,                       // 排紙センサーなし
		ASB_SLIP_REMOVE_WAIT            = 0x00040000,                       // スリップ排出待ち
		ASB_RECEIPT_END                 = 0x00080000,                       // レシート用紙エンド

		ASB_SLIP_TOF                    = 0x00200000,                       // スリップTOF
		ASB_SLIP_BOF_2                  = 0x00200000,                       // スリップBOF（ｿﾚﾉｲﾄﾞ用）
		ASB_PSUPPLIER_END               = 0x00200000,                       // レシート供給（ｶﾖｳ）メジャーエンド
		ASB_SLIP_BOF                    = 0x00400000,                       // スリップBOF
		ASB_SLIP_TOF_2                  = 0x00400000,                       // スリップBOF（ｿﾚﾉｲﾄﾞ用）
		ASB_RECEIPT_NEAR_END_SECOND     = 0x00400000,                       // レシート供給（ｶﾖｳ）マイナーエンド
		ASB_ASF_PAPER                   = 0x00400000,					   // ASF用紙指定

		ASB_SLIP_SELECTED               = 0x01000000,                       // スリップ頁選択
		ASB_BM_ERR                      = 0x01000000,                       // ブラックマークエラー
		ASB_WAIT_REMOVE_LABEL           = 0x01000000,                       // ラベルはがし待ち状態（SJ-K3000/SJ-M3100対応）
		ASB_PRESENTER_TE                = 0x01000000,                       // プレゼンタTEストロークオーバー
		ASB_PAPER_SELECTED              = 0x01000000,                       // 用紙指定
		ASB_BUZZER                      = 0x01000000,                       // ブザー印字中

		ASB_VALIDATION_SELECTED         = 0x04000000,                       // 金融金額頁選択
		ASB_NO_LABEL                    = 0x04000000,                       // ラベル紙がありません
		ASB_ASF_SELECTED                = 0x04000000,                       // ASF機構選択
		ASB_RETRACTOR_R1JAM             = 0x04000000,                       // リトラクタ R1JAM

		ASB_PRINT_VALIDATION            = 0x08000000,                       // 金融金額印字終了
		ASB_RETRACTOR_BOX               = 0x08000000,                       // リトラクタ BOX

		ASB_VALIDATION_TOF              = 0x20000000,                       // 金融金額ＴＯＦ
		ASB_RETRACTOR_R2JAM             = 0x20000000,                       // リトラクタ R2JAM
		ASB_PAPER_INSWAIT               = 0x20000000,                       // 用紙挿入待ち状態
		ASB_WAIT_INSERT                 = 0x20000000,                       // スリップ挿入待ち
		ASB_EJECT_DETECT_NO_PAPER       = 0x20000000,                       // 排紙センサー紙なしエラー

		ASB_VALIDATION_BOF              = 0x40000000,                       // 金融金額ＢＯＦ
		ASB_VALIDATION_NO_PAPER         = 0x40000000,                       // 金融金額用紙なし
		ASB_RETRACTOR_SENSOR3           = 0x40000000,							   // リトラクタ sensor 3
		ASB_RELEASE_OPEN                = 0x40000000,							   // リリースレバーOpen検知
		ASB_BLACKMARK_SENSOR_STATE      = 0x40000000,                       // ブラックマークセンサ検知状態（ESC980のみ対応）

		/// <summary>
		/// ASBMASK in StatusAPI clears this bit, so Status, GetRealStatus and StatusCallback never
		/// report it.
		/// </summary>
		ASB_SPOOLER_IS_STOPPED          = 0x80000000,                       // スプーラ一時停止
	}

	/// <summary>
	/// オートサイズ機能を制御します
	/// </summary>
	public enum AutoSize
	{
		/// <summary>オートサイズ機能を使用します。</summary>
		CROP_AUTOSIZE_ENABLE = 1,

		/// <summary>オートサイズ機能を使用しません。</summary>
		CROP_AUTOSIZE_DISABLE = 0
	}

	/// <summary>
	/// 電池状態です
	/// </summary>
	public enum BatteryStatus
	{
		/// <summary>大容量</summary>
		LEVEL_H = '0',
		/// <summary>中容量</summary>
		LEVEL_M = '1',
		/// <summary>小容量</summary>
		LEVEL_L = '2',
		/// <summary>電池が少なくなっている。</summary>
		LEVEL_S = '3',
		/// <summary>利用できない。</summary>
		NOT_INSTALLED = '4'
	}

	/// <summary>
	/// StatusApi.MicrEx の引数
	/// </summary>
	public enum CharSelect
	{
		/// <summary>
		/// MF_INTERRUPT_ANALYSIS を指定すると、第 3 パラメータの lppScanCharDatas に指定したアドレスに、認識した文字情報の構造体アドレスが通知されます。
		/// </summary>
		MF_INTERRUPT_ANALYSIS = 0,
		/// <summary>MF_CONTINUE_ANALYSIS を指定すると、第 3 パラメータは、指定しないでください。</summary>
		MF_CONTINUE_ANALYSIS  = 1
	}

	/// <summary>枠付小切手の種類です</summary>
	public enum Check
	{
		/// <summary>枠付私用小切手</summary>
		CHECK_PERSONAL = 1,

		/// <summary>枠付商用小切手</summary>
		CHECK_BUSINESS = 2,

		/// <summary>枠付小切手</summary>
		CHECK_UNKNOWN = 99
	}

	/// <summary>
	/// イメージ情報のクリアをおこなう場合のフラグです
	/// </summary>
	[Flags()]
	public enum ClearImageFlag
	{
		/// <summary>すべてのイメージをクリアします。</summary>
		CROP_CLEAR_ALL_IMAGE = 0x00,
		/// <summary>ファイルインデックスでイメージ情報をクリアします。</summary>
		CROP_CLEAR_BY_FILEINDEX = 0x01,
		/// <summary>ファイル ID でイメージ情報をクリアします。</summary>
		CROP_CLEAR_BY_FILEID = 0x02,
		/// <summary>ファイルに付加した情報でイメージ情報をクリアをします。</summary>
		CROP_CLEAR_BY_IMAGETAGDATA = 0x04
	}

	/// <summary>
	/// スキャンする場合の画像の色を設定します
	/// </summary>
	public enum Color
	{
		/// <summary>モノクロ</summary>
		EPS_BI_SCN_MONOCHROME = '0',
		/// <summary>カラー</summary>
		EPS_BI_SCN_COLOR      = '1'
	}

	/// <summary>
	/// スキャンする場合の画像の階調を設定します
	/// </summary>
	public enum ColorDepth
	{
		/// <summary>白黒2値</summary>
		EPS_BI_SCN_1BIT = 1,
		/// <summary>白黒8値</summary>
		EPS_BI_SCN_8BIT = 8
	}

	/// <summary>
	/// StatusApi.ReadCounter で読み取るカウンタの番号を設定します。
	/// </summary>
	public enum CounterIndex
	{
		/// <summary>スリップ印字ラインカウンタ</summary>
		SLIP_FEED_LINES = 10,
		/// <summary>スリップ印字文字数カウンタ</summary>
		SLIP_CHARACTERS = 11,
		/// <summary>ロール紙印字ラインカウンタ</summary>
		ROLL_FEED_LINES = 20,
		/// <summary>ロール紙ヘッドチャージング回数</summary>
		ROLL_HEAD_CHARGE = 21,
		/// <summary>インクジェット印字ラインカウンタ</summary>
		INKJET_FEED_LINES = 30,
		/// <summary>色１のドット打ち回数</summary>
		COLOR1_SHOTS = 31,
		/// <summary>色２のドット打ち回数</summary>
		COLOR2_SHOTS = 32,
		/// <summary>キャリッジ駆動</summary>
		CARRIAGE_OPERATIONS = 33,
		/// <summary>フラッシング動作(ポンプ駆動)回数</summary>
		PUMP_MOTOR_OPERATIONS = 34,
		/// <summary>インクジェット印字ラインカウンタ（スリップ）</summary>
		INKJET_SLIP_FEED_LINES = 35,
		/// <summary>色３のドット打ち回数</summary>
		COLOR3_SHOTS = 36,
		/// <summary>色４のドット打ち回数</summary>
		COLOR4_SHOTS = 37,
		/// <summary>インクカートリッジの引張り</summary>
		CARTRIDGE_CHANGE = 38,
		/// <summary>手動インクメンテナンス</summary>
		MANUAL_CLEANING = 39,
		/// <summary>搬送センサが OFF から ON に変化した回数</summary>
		ENDORSE_CARRIAGE_TRIPS = 40,
		/// <summary>搬送センサが ON から OFF に変化した回数</summary>
		ENDORSE_CHARACTER_COUNT = 41,
		/// <summary>用紙のカット回数</summary>
		PAPER_CUT = 50,
		/// <summary>用紙の保持解除回数</summary>
		PAPER_RELEASE = 51,
		/// <summary>MICR(文字認識)を行った回数</summary>
		CHECK_READ = 60,
		/// <summary>スキャンを行った回数</summary>
		CHECK_SCAN = 61,
		/// <summary>カードスキャンを行った回数</summary>
		CARD_SCAN = 62,
		/// <summary>操作時間</summary>
		OPERATION_TIME = 70
	}

	/// <summary>MICR第２桁目の仕向け国記号の値です</summary>
	public enum Country
	{
		/// <summary>ＵＳＡ</summary>
		COUNTRY_USA = 1,

		/// <summary>カナダ</summary>
		COUNTRY_CANADA = 2,

		/// <summary>メキシコ</summary>
		COUNTRY_MEXICO = 3,

		/// <summary>不明</summary>
		COUNTRY_UNKNOWN = 99
	}

	/// <summary>
	/// オートサイズ機能を制御します
	/// </summary>
	public enum CropArea
	{
		/// <summary>CROP_AREA構造体がリセット、または生成されたときの設定値</summary>
		CROP_AREA_RESET_ALL = 0,
		/// <summary>
		/// オートサイズ機能を使用しないで、原稿全域のイメージを読み取ります。 
		/// CROP_AREA構造体で指定できる座標サイズを最大限に使用する場合にこの値は使用されます。
		/// </summary>
		CROP_AREA_ENTIRE_IMAGE = 1
	}

	/// <summary>
	/// StatusApi.Micr の第 2 パラメータの指定値です
	/// </summary>
	public enum DetailSelect
	{
		/// <summary>MFScanDetailInfo構造体以降の情報を不要</summary>
		MF_DETAILINFO_NOTADDED = 0,
		/// <summary>MFScanDetailInfo構造体以降の情報を必要</summary>
		MF_DETAILINFO_ADDED = 1
	}

	/// <summary>印字電源をＯＦＦにしたときにドロアキックをおこなうドロアを指定します</summary>
	public enum Drawer
	{
		/// <summary>ドロアキックを行わない</summary>
		EPS_BI_DRAWER_1                 = 1,

		/// <summary>２番ドロアをキックする</summary>
		EPS_BI_DRAWER_2                 = 2
	}

	/// <summary>オートサイズ機能のエリアを1列から128列以内で指定するとき、終点のx座標に指定する値です</summary>
	public enum EndX
	{
		/// <summary>オートサイズエリアの右一番端が参照される</summary>
		CROP_AREA_RIGHT = 65535
	}

	/// <summary>オートサイズ機能のエリアを1列から128列以内で指定するとき、終点のy座標に指定する値です</summary>
	public enum EndY
	{
		/// <summary>オートサイズエリアの下一番端が参照される</summary>
		CROP_AREA_BOTTOM = 65535
	}

	/// <summary>MICR 情報印字の行を指定する場合のパラメータ</summary>
	public enum EndorsementLine
	{
		/// <summary>MIVOLIX TM / MIVOLIX TM II のとき 0 番目の行（表面）</summary>
		MF_PRINT_LINE_1 = 0,

		/// <summary>MIVOLIX TM / MIVOLIX TM II のとき 3 番目の行（裏面）</summary>
		MF_PRINT_LINE_2 = 1,

		/// <summary>MIVOLIX TM II のみ対応（２次裏面）</summary>
		MF_PRINT_LINE_3 = 2
	}

	/// <summary>StatusApi.Micr の引数</summary>
	public enum EndorsementType
	{
		/// <summary>手動印鑑モードで印字</summary>
		MF_PRINT_TYPE_ENDORSE_ONLY       = 0,

		/// <summary>通常モードで印字</summary>
		MF_PRINT_TYPE_ENDORSE_NORMAL     = 1,

		/// <summary>電子印鑑がない場合、手動印鑑モードで印字</summary>
		MF_PRINT_TYPE_ELECTRIC_ENDORSE_ONLY=2,
		/// <summary>手動印鑑の高さを変えて印字</summary>
		MF_PRINT_TYPE_ENDORSE_EXTEND       =3,
		/// <summary>電子印鑑がない場合、手動印鑑モードで印字（印字時に高さを変える）</summary>
		MF_PRINT_TYPE_ELECTRIC_ENDORSE_EXTEND=4,
	}

	/// <summary>StatusApi、およびEpsonImageApi のエラーコード
	/// エラーコードは Int32 型ですので、代入する場合はキャストを行ってください
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>正常終了</summary>
		SUCCESS                 =   0,
		/// <summary>第 2 パラメータ値が利用不可</summary>
		ERR_TYPE                = -10,
		/// <summary>すでに DeviceOpen 状態である、または CloseAll 不要中</summary>
		ERR_OPENED              = -20,
		/// <summary>プリンタがない、またはプリンタが接続されているポートが間違っている</summary>
		ERR_NO_PRINTER          = -30,
		/// <summary>OPOSドライバーが未インストールまたはポートまたはプリンタ名が間違っている</summary>
		ERR_NO_TARGET           = -40,
		/// <summary>メモリ不足</summary>
		ERR_NO_MEMORY           = -50,
		/// <summary>無効なハンドル値</summary>
		ERR_HANDLE              = -60,
		/// <summary>入力オーバをタイムオーバしまた</summary>
		ERR_TIMEOUT             = -70,
		/// <summary>Execからではないアクセス、または非同期中の API 実行</summary>
		ERR_ACCESS              = -80,
		/// <summary>パラメーター値、またはバッファが設定範囲外</summary>
		ERR_PARAM               = -90,
		/// <summary>通信ポートでオープンした場合のみ発生</summary>
		ERR_NOT_SUPPORT         = -100,
		/// <summary>オフライン待ち</summary>
		ERR_OFFLINE             = -110,
		/// <summary>POSで使用不可</summary>
		ERR_NOT_MIVOLIX           = -120,
		/// <summary>プリンタから処理コールバック通知がない</summary>
		ERR_WITHOUT_CB          = -130,
		/// <summary>通信ポートで、前回の通信が終了していない</summary>
		ERR_BUFFER_OVER_FLOW    = -140,
		/// <summary>環境情報が不正</summary>
		ERR_REGISTRY            = -150,
		/// <summary>OPOS が禁止状態</summary>
		ERR_ENABLE              = -160,
		/// <summary>イメージ登録失敗（ディスク容量不足）</summary>
		ERR_DISK_FULL           = -170,
		/// <summary>イメージ登録されていない</summary>
		ERR_NO_IMAGE            = -180,
		/// <summary>付加情報の登録上限オーバー</summary>
		ERR_ENTRY_OVER          = -190,
		/// <summary>該当するイメージ管理 ID がない</summary>
		ERR_CROPAREAID          = -200,
		/// <summary>イメージ登録済</summary>
		ERR_EXIST               = -210,
		/// <summary>該当するイメージ情報なし</summary>
		ERR_NOT_FOUND           = -220,
		/// <summary>イメージファイルオープンエラー</summary>
		ERR_IMAGE_FILEOPEN      = -230,
		/// <summary>イメージ未対応フォーマット</summary>
		ERR_IMAGE_UNKNOWNFORMAT = -240,
		/// <summary>イメージ Open 内部エラー</summary>
		ERR_IMAGE_FAILED        = -250,
		/// <summary>イメージ情報取得用メモリ確保エラー</summary>
		ERR_WORKAREA_NO_MEMORY  = -260,
		/// <summary>イメージとして未対応フォーマットで登録</summary>
		ERR_WORKAREA_UNKNOWNFORMAT=-270,
		/// <summary>イメージ情報取得不能失敗</summary>
		ERR_WORKAREA_FAILED     = -280,
		/// <summary>イメージ登録済であるが、該当するイメージファイルがない</summary>
		ERR_IMAGE_FILEREAD      = -290,
		/// <summary>ユーザー指定時間内にペーパーが挿入されなかった</summary>
		ERR_PAPERINSERT_TIMEOUT = -300,
		/// <summary>他の API 正常終了済</summary>
		ERR_EXEC_FUNCTION       = -310,
		/// <summary>スリップ用紙を斜めに挿入した、または MICR 未対応プリンター</summary>
		ERR_EXEC_MICR           = -320,
		/// <summary>dpJIP/JRR, MICR 未対応プリンター</summary>
		ERR_EXEC_SCAN           = -330,
		/// <summary>スプーラに印刷ジョブがない</summary>
		ERR_SS_NOT_EXIST        = -340,
		/// <summary>EPSONで未対応</summary>
		ERR_PH_NOT_EXIST        = -340,
		/// <summary>印刷ドキュメントがない</summary>
		ERR_SPL_NOT_EXIST       = -350,
		/// <summary>保管状態（一時保管）</summary>
		ERR_SPL_PAUSED          = -370,
		/// <summary>リセットにより終了</summary>
		ERR_RESET               = -400,
		/// <summary>スキャンプロセスの異常終了</summary>
		ERR_THREAD              = -420,
		/// <summary>[EXIT BTN/Timeover]がサポートしていない</summary>
		ERR_ABORT               = -430,
		/// <summary>MICRエラー（チェックスキャンエラー）</summary>
		ERR_MICR                = -440,
		/// <summary>スキャナデータ受信エラー</summary>
		ERR_SCAN                = -450,
		/// <summary>指定印字行数を超えた</summary>
		ERR_LINE_OVERFLOW       = -460,
		/// <summary>パラメータ全体が一つも指定されていない</summary>
		ERR_NOT_EXEC            = -470,
		/// <summary>OPOSドライバーにより排他されている</summary>
		ERR_LOCKED              =-1000,
	}

	/// <summary>OCR リトライ要因をどのように処理するかを設定する場合のフラグです</summary>
	[Flags()]
	public enum ErrorSelect
	{
		/// <summary>
		/// リトライ要因が発生したらエラーリターンする。チェックが排出されず、プリンタ待機中となる。
		/// 次搬送のコマンド入力で、無効となる。2 度目のリトライ要因では、互換モードしかサポートしていない場合は、
		/// 必ず MF_CONTINUE_GIVEUP で繰り返しカウント 0 の場合と同じ動作をする。
		/// サポートしている場合は、新規データの中で繰り返しカウントが 0 の場合と同じ再試行動作をする。
		/// </summary>
		ES_STOP_ALL = 0,

		/// <summary>
		/// 全要因とも無効</summary>
		ES_CONTINUE_ALL = 1,

		/// <summary>
		/// 二枚送り検知時にのみ適用されます。互換モードしかサポートしていない場合は、必ずエラーリターンする
		/// </summary>
		ES_CONTINUE_DOUBLEFEED = 2,

		/// <summary>
		/// リトライ要因の「印刷データ未受信」発生時にのみ適用されます。互換モードしかサポートしていない場合は、
		/// 必ずエラーリターンする
		/// </summary>
		ES_CONTINUE_NODATA = 4,

		/// <summary>
		/// リトライ要因の「印刷データ不良」の発生時にのみ適用されます。互換モードしかサポートしていない場合は、
		/// 必ずエラーリターンする
		/// </summary>
		ES_CONTINUE_BADDATA = 8,

		/// <summary>
		/// 全文字を通じて 1 ドット以内の文字が 3 本、または近接した 2 文字に合わせて 1 ドット以内の文字が 1 本以上あった場合、
		/// それが 3 個所以上あったときにだけ発生する要因です。
		/// </summary>
		ES_CONTINUE_NOISE = 16,
	}

	/// <summary>ドットのしきい値を調整する場合のオプションを指定します</summary>
	public enum ExOption
	{
		/// <summary>ドットのしきい値をイメージ毎に調整</summary>
		EPS_BI_SCN_AUTO    = '0',

		/// <summary>ドットのしきい値をマニュアルで調整</summary>
		EPS_BI_SCN_MANUAL  = '1',

		/// <summary>ドットのしきい値をイメージ毎に調整し、しきい値を若干厳しく設定</summary>
		EPS_BI_SCN_SHARP   = '2'
	}

	/// <summary>
	/// StatusApi.ASBStatusEx の引数
	/// </summary>
	[Flags()]
	public enum ExtendASB
	{
		// レシートとジャーナルのオフラインｽﾃｰﾀｽ
//FT-V300Uでは、以下の論理分岐で切り替わるので注意
//   0x00000100 : レシートの場合
//   else       : パラレルの場合
		/// <summary>
		///  0x00000004 : ピーラでOFF
		///  0x00000400 : ショックレス,ノーマル,梱包用でOFF（ポンピングでのBUSYは含まず）
		///  0x00010000 : レシート（受取り用紙却下指定時のみ）／一ジャーナル
		///  0x00020000 : レシート（受取り用紙なし含む）
		///  0x00040000 : ショックレスで排出センサの紙なし
		///  0x00080000 : 排出センサの紙なし（受取り用紙なしのみ）
		///  0x00800000 : 発行カウントオーバー
		///  0x01000000 : ピーラ切り替え時の紙残り（２連モードのとき）
		///  0x08000000 : レシートBUSY
		///  0x10000000 : ジャーナルBUSY
		/// </summary>
		EXT_ASB_RECEIPT_OFFLINE = 0x00000004,

		// スリップのオフラインﾃｰﾀｽ
		/// <summary>
		///  0x00000004 : カバーオープン/非装着
		///  0x00000400 : 排紙センサ、または排紙カウンタによる紙なし
		///  0x00800000 : 非印字先選択
		///  0x01000000 : 紙なしによる非選択
		///  0x08000000 : BUSY
		///  0x10000000 : 認識文字なし
		///  0x40000000 : 認識不能文字のリードエラー
		/// </summary>
		EXT_ASB_SLIP_OFFLINE = 0x00000008,

		/// <summary>認識文字が異常時、リトライ設定とリトライ要因の対応</summary>
		EXT_ASB_COMMAND_ANALIZE = 0x00000010
	}

	/// <summary>文字の拡大比を指定します</summary>
	public enum FontScale
	{
		/// <summary>標準サイズ</summary>
		MF_PRINT_FONT_W1_H1 = 0x11,

		/// <summary>横１縦２倍角サイズ</summary>
		MF_PRINT_FONT_W1_H2 = 0x12,

		/// <summary>横２縦１倍角サイズ</summary>
		MF_PRINT_FONT_W2_H1 = 0x21,

		/// <summary>標準２倍サイズ</summary>
		MF_PRINT_FONT_W2_H2 = 0x22
	}

	/// <summary>文字の種類を指定します</summary>
	public enum FontType
	{
		/// <summary>フォントＡを使用する</summary>
		MF_PRINT_FONT_A = 0x1,

		/// <summary>フォントＢを使用する</summary>
		MF_PRINT_FONT_B = 0x2
	}

	/// <summary>
	/// スキャン画像のファイル形式
	/// </summary>
	public enum Format
	{
		/// <summary>TIFF 形式</summary>
		EPS_BI_SCN_TIFF = 1,

		/// <summary>GIF 形式</summary>
		EPS_BI_SCN_RASTER = 2,
		
		/// <summary>Bitmap 形式</summary>
		EPS_BI_SCN_BITMAP = 3,
		
		/// <summary>TIFF 形式（256 TIFF）</summary>
		EPS_BI_SCN_TIFF256 = 4,
		
		/// <summary>JPEG 形式（高圧縮）</summary>
		EPS_BI_SCN_JPEGHIGH = 5,

		/// <summary>JPEG 形式（標準）</summary>
		EPS_BI_SCN_JPEGNORMAL = 6,

		/// <summary>JPEG 形式（低圧縮）</summary>
		EPS_BI_SCN_JPEGLOW = 7
	}

	/// <summary>インクに関するステータスです</summary>
	[Flags()]
	public enum InkASB
	{
		/// <summary>正常</summary>
		INK_ASB_OK          = 0x00000000, 

		/// <summary>レシートインク近ではエンド</summary>
		INK_ASB_NEAR_END    = 0x00000001, 

		/// <summary>レシートインクエンド</summary>
		INK_ASB_END         = 0x00000002, 

		/// <summary>カートリッジなしではレシートインクエンド</summary>
		INK_ASB_NO_CARTRIDGE= 0x00000004, 

		/// <summary>カートリッジ２なしステータス</summary>
		INK_ASB_NO_CARTRIDGE2= 0x00000008, 
		/// <summary>レシートメンテナンス中</summary>
		INK_ASB_CLEANING     = 0x00000020,

		/// <summary>スリップインク近ではエンド</summary>
		INK_ASB_NEAR_END2    = 0x00000100,
		/// <summary>スリップインクエンド印字領域外</summary>
		INK_ASB_END2         = 0x00000200,
	}

	/// <summary>プリンタのインクの色です</summary>
	public enum InkType
	{
		/// <summary>単色プリンタ</summary>
		INK_MONO = 1,

		/// <summary>CMYK 色プリンタ</summary>
		INK_4COLOR = 2
	}

	/// <summary>印字文字の印字属性を指定します</summary>
	[Flags()]
	public enum MFPrintAttributes
	{
		/// <summary>印字属性を指定しない</summary>
		MF_PRINT_NO_ATTRIBUTE        = 0x0000,

		/// <summary>強調</summary>
		MF_PRINT_BOLD                = 0x0001,

		/// <summary>１回線アンダーライン</summary>
		MF_PRINT_UNDERLINE_1         = 0x0010,

		/// <summary>２回線アンダーライン</summary>
		MF_PRINT_UNDERLINE_2         = 0x0020,

		/// <summary>カラーリボン１文字目の色／カラーリボン使用時の標準色</summary>
		MF_PRINT_BLACK               = 0x0100,

		/// <summary>カラーリボン１文字目の色／カラーリボン使用時の標準色</summary>
		MF_PRINT_1ST_COLOR           = 0x0100,

		/// <summary>カラーリボン２文字目の色／カラー</summary>
		MF_PRINT_COLOR               = 0x0200,
		/// <summary>カラーリボン２文字目の色／カラー</summary>
		MF_PRINT_2ND_COLOR           = 0x0200,
		/// <summary>カラーリボン混色の色</summary>
		MF_PRINT_MIXED               = 0x0300,

		/// <summary>反転印字属性を指定する</summary>
		MF_PRINT_REVERSEVIDEO        = 0x1000
	}

	/// <summary>文字認識詳細情報を解析して、文字認識異常の詳細情報を返す場合の戻り値</summary>
	public enum MICRDetail : int
	{
		/// <summary>正常</summary>
		COMPLETE = 0x40, 

		/// <summary>認識結果無し</summary>
		NO_RESULTS = 0x41, 

		/// <summary>挿入キャンセル</summary>
		INSERT_CANCEL = 0x42, 

		/// <summary>挿入待ちタイムアウト</summary>
		INSERT_TIMEOUT = 0x43, 

		/// <summary>文字長（指定数）エラ－</summary>
		INVALID_LENGTH = 0x44, 

		/// <summary>リードスルーエラー</summary>
		NO_DATA_ERROR = 0x45, 

		/// <summary>不良文字エラー</summary>
		BAD_DATA_ERROR = 0x46, 

		/// <summary>１文字読み取り中にリージョン信号の取込を検出したときのエラ－</summary>
		PROCESSION_ERROR = 0x47, 

		/// <summary>0.5 ドット幅以下の MICR ノイズが混在したとき</summary>
		NOISE_ERROR = 0x48, 

		/// <summary>カバーオープンエラー</summary>
		COVER_OPEN_ERROR = 0x49
	}

	/// <summary>文字認識のステータスです</summary>
	[Flags()]
	public enum MICRStatus
	{
		/// <summary>正常終了</summary>
		COMPLETE = 0,

		/// <summary>認識フォントが ＣＭＣ－７</summary>
		FONT_CMC7 = 1,

		/// <summary>MICRの詳細ステータスが取得可能</summary>
		DETAIL_AVAILIBLE = 8,

		/// <summary>再印字の操作がプリンタ仕様と異なる</summary>
		REREAD_IMPOSSIBLE = 16,

		/// <summary>異常リターン（ＭＩＣＲ以外を同時に指定したとき）</summary>
		ABNORMAL_COMPLETION = 32,
		/// <summary>文字の先頭位置を判定できない可能性のあるデータをスキャンした</summary>
		OVERFLOW_ERROR = 64
	}

	public enum MfBuzzerCount
	{
		/// <summary>停止</summary>
		MF_BUZZER_DISABLE   = 0,
		/// <summary>1 回</summary>
		MF_BUZZER_COUNT_ONE = 1,
		/// <summary>2 回 </summary>
		MF_BUZZER_COUNT_TWO = 2,
		/// <summary>最大でブザーが鳴る </summary>
		MF_BUZZER_COUNT_MAX = 3,
	}

	public enum MfBuzzerHz
	{
		/// <summary>4000Hz 対応機種のみ</summary>
		MF_BUZZER_HZ_4000 = 0x00,

		/// <summary>440Hz 対応機種のみ</summary>
		MF_BUZZER_HZ_440 = 0x01,
		/// <summary>880Hz 対応機種のみ</summary>
		MF_BUZZER_HZ_880 = 0x02
	}

	public enum MfBuzzerType
	{
		MF_BUZZER_TYPE_SUCCESS = 0x00,
		/// <summary>エラー時</summary>
		MF_BUZZER_TYPE_ERROR   = 0x01,
		/// <summary>ニアエンド時</summary>
		MF_BUZZER_TYPE_WFEED   = 0x02
	}
	/// <summary>
	/// MF_EXIT_ERROR_* share the values 0 and 1 with MF_EJECT_*. Once SCNMICRFunction's cancel
	/// counterpart casts them to ushort, the two pairs cannot be told apart.
	/// </summary>
	public enum MfEjectType
	{
		/// <summary>印字後に排出する。</summary>
		MF_EJECT_DISCHARGE = 0x00,
		/// <summary>印字後に保持する。</summary>
		MF_EJECT_RELEASE   = 0x01,
		/// <summary>パラメータエラー時 印字後に排出する。</summary>
		MF_EXIT_ERROR_DISCHARGE = 0x00,
		/// <summary>パラメータエラー時 印字後に保持する。</summary>
		MF_EXIT_ERROR_RELEASE   = 0x01,
	}
	public enum MfMicrFont
	{
		/// <summary>認識フォントを E-13B とする</summary>
		MF_MICR_FONT_E13B = 0x00,
		/// <summary>認識フォントを CMC-7 とする</summary>
		MF_MICR_FONT_CMC7 = 0x01,
	}

	/// <summary>
	/// MF_MICR_USE_BOTH equals MF_MICR_USE_MICR | MF_MICR_USE_OCR (0x01 | 0x02 = 0x03), even though
	/// the enum has no Flags attribute.
	/// </summary>
	public enum MfMicrType
	{
		/// <summary>MICR認識を行う</summary>
		MF_MICR_USE_MICR = 0x01,
		/// <summary>OCR認識を行う</summary>
		MF_MICR_USE_OCR = 0x02,
		/// <summary>MICRとOCRの両方で認識を行う</summary>
		MF_MICR_USE_BOTH = 0x03,
	}

	public enum MfNVMemory
	{
		/// <summary>インクの購入情報は NV メモリに保存しない</summary>
		MF_BASE_NVMEMORY_NOT_USE = 0x0,
		/// <summary>インクの購入情報を NV メモリに保存する</summary>
		MF_BASE_NVMEMORY_USE     = 0x1
	}

	/// <summary>
	/// MFScan.Resolution stores this into a short. A value of 0 leaves the resolution to the device
	/// default.
	/// </summary>
	public enum MfScanDpi
	{
		/// <summary>デフォルトの解像度でイメージを取得する</summary>
		MF_SCAN_DPI_DEFAULT = 0,
		/// <summary>100DPI で画像を取得する</summary>
		MF_SCAN_DPI_100  = 100,
		/// <summary>120DPI で画像を取得する</summary>
		MF_SCAN_DPI_120  = 120,
		/// <summary>200DPI で画像を取得する</summary>
		MF_SCAN_DPI_200  = 200
	}

	/// <summary>文字認識時の認識フォントを指定します</summary>
	public enum MicrFont
	{
		/// <summary>認識フォントを E-13B とする</summary>
		MICR_FONT_E13B = 0,

		/// <summary>認識フォントを CMC-7 とする</summary>
		MICR_FONT_CMC7 = 1
	}

	/// <summary>スキャン画像を印字プリンタの NV メモリに保存するかを選択します</summary>
	public enum NVMemory
	{
		/// <summary>保存しない</summary>
		EPS_BI_SCN_NVMEMORY_NOTSAVE  = '0',

		/// <summary>保存する</summary>
		EPS_BI_SCN_NVMEMORY_SAVE     = '1'
	}

	/// <summary>StatusApi.DeviceOpen の引数にOpenTypeを指定する場合のオプション</summary>
	public enum OpenType
	{
		/// <summary>ドライバを介さずプリンタと直接通信</summary>
		TYPE_PORT    = 1,
		/// <summary>ドライバのプリンタ名を指定して通信</summary>
		TYPE_PRINTER = 2
	}

	/// <summary>StatusApi.PowerStatusEx で返す電源状態</summary>
	public enum PowerStatus
	{
		/// <summary>ACﾁｬｰｼﾞｬ動作状態</summary>
		AC_ADAPTER  = '0',
		/// <summary>ﾊﾞｯﾃﾘ動作状態</summary>
		BATTERY     = '1'
	}

	/// <summary>認識詳細ステータスの上位４ビット値を示します</summary>
	public enum PreScanResult
	{
		/// <summary>リトライなし状態で正常終了</summary>
		NORMAL_COMPLETETION = 0x40,
		/// <summary>内部リトライ等が発生し、異常終了</summary>
		ABNORMAL_COMPLETION = 0x60
	}

	/// <summary>印字パラメータのカラーについて指定します</summary>
	public enum PrintColor
	{
		/// <summary>プリンタ毎のデフォルトの色</summary>
		MF_PRINT_DEFAULT    = 0x0000,
		/// <summary>黒</summary>
		MF_PRINT_BLACK      = 0x0100,
		/// <summary>カラー</summary>
		MF_PRINT_COLOR      = 0x0200,
		/// <summary>混色</summary>
		MF_PRINT_MIXED      = 0x0300
	}
}
