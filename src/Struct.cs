/*
 * Decodes replies from an operator interface into structs. Each Deserialize reads fixed-position
 * ASCII text from a received byte array, starting at an offset the caller gives, mostly as
 * hexadecimal digits, and fills the struct's properties. The Deserialize methods of PDPortInfo,
 * PDSystemInfo and PDUserDataInfo catch any exception and return false, but fields set before the
 * failure keep their new values. PDUserDataInfo can also be filled from a SystemInfoCDC through
 * SetLAInformation, which additionally writes a folder path into the shared FTPUtility instance.
 * Static helpers on PDUserDataInfo decode hex-encoded text and compare dotted version strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Communications.PD;

namespace Communications
{
    /// <summary>
    /// FTPファイル構造体
    /// </summary>
    public struct PDFile
    {
        /// <summary>FTPフォルダの種類</summary>
        /// <remarks>UserDataの場合、FTPのプロトコルに関係なくパスは"A:\"になる。</remarks>
        public PDFolderType Type;

        /// <summary>FTPのパス</summary>
        public string Path;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">FTPのフォルダ</param>
        /// <param name="path">パス</param>
        public PDFile(PDFolderType type, string path)
        {
            Type = type;
            Path = path;
        }
    }

    /// <summary>
    /// ポート情報
    /// </summary>
    /// <remarks>PortNoはPD-EXlink対応PLC使用時ポート番号のLSB8ビットを表す</remarks>
    public struct PDPortInfo
    {
        /// <summary>
        /// ポート種別
        /// </summary>
        public PDPortID PortID { get; set; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public UInt16 PortNo { get; set; }

        /// <summary>
        /// 受付待ち時間(timer_accept_wait)
        /// </summary>
        public int AcceptWaitTime { get; set; }

        /// <summary>
        /// Keepaliveを送る時間(keepalive_interval)
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>
        /// Kepalive送信しても応答がない回数(keepalive_count)
        /// </summary>
        public int KeepAliveCount { get; set; }

        /// <summary>
        /// データ解析を行います。
        /// </summary>
        /// <param name="serialData">シリアルデータ。</param>
        /// <param name="offset">バイトオフセット (0 から始まります)。</param>
        /// <returns>解析成否</returns>
        public bool Deserialize(byte[] serialData, int offset)
        {
            // Reads 14 ASCII characters after offset, all hexadecimal: 0-1 port kind, 2-3 not
            // read, 4-7 port number, 8-9 accept wait, 10-11 keepalive interval, 12-13 keepalive
            // count. Because this is a struct, the call changes only the variable it is made on. A
            // copy returned by a property or method is changed instead of the original.
            try
            {
                // The two hex digits are cast to PDPortID without checking that the enum defines
                // that value.
                PortID = (PDPortID)Byte.Parse(EncodingHelper.ASCII.GetString(serialData, offset, 2), NumberStyles.HexNumber);
                // Four hex digits cover the whole 16-bit range; for example "1F90" becomes 8080. A
                // non-hex character throws and ends in false.
                PortNo = UInt16.Parse(EncodingHelper.ASCII.GetString(serialData, offset + 4, 4), NumberStyles.HexNumber);
                // Two hex digits limit each of these three values to 0-255; for example "3C"
                // becomes 60.
                AcceptWaitTime = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, offset + 8, 2), NumberStyles.HexNumber);
                KeepAliveInterval = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, offset + 10, 2), NumberStyles.HexNumber);
                KeepAliveCount = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, offset + 12, 2), NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                // A GetString range error from a short array and a format error from a bad digit
                // both end here, with the earlier properties already overwritten.
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// SystemInfo情報クラス
    /// </summary>
    public struct PDSystemInfo
    {
        /// <summary>
        /// 機種シリーズ
        /// </summary>
        public PDSeriesID SeriesID { get; set; }

        /// <summary>
        /// OS機種ID
        /// </summary>
        public Byte MachineTypeID { get; set; }

        /// <summary>
        /// OSバージョン
        /// </summary>
        public UInt16 SystemSoftwareID { get; set; }

        /// <summary>
        /// ハードウェアバージョン
        /// </summary>
        public UInt16 HardwareID { get; set; }

        /// <summary>
        /// メモリ容量
        /// </summary>
        public UInt32 MemorySpace { get; set; }

        /// <summary>
        /// システムソフトバージョン
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// 通信ソフトバージョン
        /// </summary>
        public string CommunicationSoftwareVer { get; set; }

        /// <summary>
        /// Soc機種かどうか判定するかどうかのフラグ
        /// </summary>
        public bool IsLinuxSeries { get; set; }

        /// <summary>
        /// バイトデータをバージョン文字列に変換
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="offset">offset</param>
        /// <returns>バージョン文字列</returns>
        private string ByteToVersion(byte[] data, int offset)
        {
            // Reads four single hex characters: a machine digit, then the major, minor and
            // sub-minor digits, each in the range 0-15. Exceptions are not caught here; they reach
            // Deserialize, which catches them.
            string version;
            byte machineVersion = Byte.Parse(EncodingHelper.ASCII.GetString(data, offset, 1), NumberStyles.HexNumber);
            byte bigVersion = Byte.Parse(EncodingHelper.ASCII.GetString(data, offset + 1, 1), NumberStyles.HexNumber);
            byte smallVersion = Byte.Parse(EncodingHelper.ASCII.GetString(data, offset + 2, 1), NumberStyles.HexNumber);
            byte minorVersion = Byte.Parse(EncodingHelper.ASCII.GetString(data, offset + 3, 1), NumberStyles.HexNumber);

            // A machine digit of 0 adds no suffix, so "0123" gives "1.23". Any other machine digit
            // is appended as two decimal digits: "5123" gives "1.2305" and "A123" gives "1.2310".
            if (machineVersion == 0)
            {
                version = string.Format("{0}.{1}{2}", bigVersion, smallVersion, minorVersion);
            }
            else
            {
                version = string.Format("{0}.{1}{2}{3:D2}", bigVersion, smallVersion, minorVersion, machineVersion);
            }

            return version;
        }

        /// <summary>
        /// データ解析を行います。
        /// </summary>
        /// <param name="serialData">シリアルデータ。</param>
        /// <param name="offset">バイトオフセット (0 から始まります)。</param>
        /// <returns>解析成否</returns>
        public bool Deserialize(byte[] serialData, int offset)
        {
            // Expects 28 ASCII characters after offset: 0-1 series, 2-3 machine type, 4-7 system
            // software ID, 8-11 hardware ID, 12-19 memory size, 20-23 and 24-27 the two version
            // texts decoded by ByteToVersion. A failure part-way leaves the earlier properties
            // updated.
            try
            {
                SeriesID = (PDSeriesID)Byte.Parse(EncodingHelper.ASCII.GetString(serialData, offset, 2), NumberStyles.HexNumber);
                MachineTypeID = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 2 + offset, 2), NumberStyles.HexNumber);
                SystemSoftwareID = UInt16.Parse(EncodingHelper.ASCII.GetString(serialData, 4 + offset, 4), NumberStyles.HexNumber);
                HardwareID = UInt16.Parse(EncodingHelper.ASCII.GetString(serialData, 8 + offset, 4), NumberStyles.HexNumber);
                // Eight hex digits fill the whole 32-bit value; for example "00100000" is 1048576.
                MemorySpace = UInt32.Parse(EncodingHelper.ASCII.GetString(serialData, 12 + offset, 8), NumberStyles.HexNumber);
                SystemVersion = ByteToVersion(serialData, 20 + offset);
                CommunicationSoftwareVer = ByteToVersion(serialData, 24 + offset);
                // True only for these two series IDs. Every other value gives false, including
                // numbers the enum does not define.
                IsLinuxSeries = (SeriesID == PDSeriesID.HG2J_7U || SeriesID == PDSeriesID.FT2J_7U);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// ProjectInfo情報クラス
    /// </summary>
    public struct PDUserDataInfo
    {
        /// <summary>
        /// 所属フォント設定情報
        /// </summary>
        /// <remarks>bit位置と数字で定義。</remarks>
        public enum Font
        {
            /// <summary>Taiwanese</summary>
            Taiwanese,

            /// <summary>Korean</summary>
            Korean,

            /// <summary>Chinese</summary>
            Chinese,

            /// <summary>JapaneseHiResLV2</summary>
            JapaneseHiResLV2,

            /// <summary>JapaneseHiResLV1</summary>
            JapaneseHiResLV1,

            /// <summary>WestEuropeanHiRes16x32</summary>
            WestEuropeanHiRes16x32,

            /// <summary>WestEuropeanHiRes24x48</summary>
            WestEuropeanHiRes24x48,

            /// <summary>WestEuropeanHiRes32x64 </summary>
            WestEuropeanHiRes32x64,

            /// <summary>EastEuropean8x8</summary>
            EastEuropean8x8,

            /// <summary>EastEuropean8x16</summary>
            EastEuropean8x16,

            /// <summary>Baltic8x8</summary>
            Baltic8x8,

            /// <summary>Baltic8x16</summary>
            Baltic8x16,

            /// <summary>Cyrillic8x8</summary>
            Cyrillic8x8,

            /// <summary>Cyrillic8x16</summary>
            Cyrillic8x16,

            /// <summary>Japanese</summary>
            Japanese,

            /// <summary>WestEuropeanStroke</summary>
            WestEuropeanStroke,

            /// <summary>WestEuropeanOutline</summary>
            WestEuropeanOutline,

            /// <summary>WestEuropean7seg</summary>
            WestEuropean7seg
        }

        /// <summary>
        /// 通信番号
        /// </summary>
        private byte communicationNo;

        /// <summary>
        /// IF/UVダウン禁止
        /// </summary>
        private byte protocol1;

        /// <summary>
        /// ダウンロードの所有者情報
        /// </summary>
        private byte manufacture;

        /// <summary>
        /// 画面データダウンロード時にフォーマット実施の有無を判定
        /// </summary>
        private byte protocol2;

        /// <summary>
        /// 4byte
        /// </summary>
        private string oldPassword;

        /// <summary>
        /// 8byte
        /// </summary>
        private DateTime timestanp;

        /// <summary>
        /// 4byte
        /// </summary>
        private byte[] versionNo;

        /// <summary>
        /// 100byte
        /// </summary>
        private string projectName;

        /// <summary>
        /// 32byte
        /// </summary>
        private string password1;

        /// <summary>
        /// 16 byte
        /// </summary>
        private string userName1;

        /// <summary>
        /// 4byte
        /// </summary>
        private int passwordFlag2;

        /// <summary>
        /// 32byte
        /// </summary>
        private string password2;

        /// <summary>
        /// 16 byte
        /// </summary>
        private string userName2;

        /// <summary>
        /// 4byte
        /// </summary>
        private int passwordFlag3;

        /// <summary>
        /// 32byte
        /// </summary>
        private string password3;

        /// <summary>
        /// 16 byte
        /// </summary>
        private string userName3;

        /// <summary>
        /// 1byte
        /// </summary>
        private bool hasPassword;

        /// <summary>
        /// 32byte
        /// </summary>
        private byte[] hashCode;

        /// <summary>
        /// データ番号情報
        /// </summary>
        private UInt16 dataNo;

        /// <summary>
        /// 4byte
        /// </summary>
        private Int16 lkCapacity;

        /// <summary>
        /// 4byte
        /// </summary>
        private Int16 lkrCapacity;

        /// <summary>
        /// 8byte
        /// </summary>
        private UInt32 optionalFont;

        /// <summary>
        /// ZNVバージョン
        /// </summary>
        private string znvVersion;

        /// <summary>
        /// ProjectVersion
        /// </summary>
        private string projectVersion;

        /// <summary>
        /// システムソフトのバージョン
        /// </summary>
        private string systemSoftVersion;

        /// <summary>
        /// OSのバージョン 
        /// </summary>
        private string osVersion;

        /// <summary>
        /// OSの有無
        /// </summary>
        private bool isOSExist;

        /// <summary>
        /// 現在使用しているOS
        /// </summary>
        private int currentOS;

        /// <summary>
        /// Wi-FiのIPアドレス
        /// </summary>
        private string wifiIP;

        /// <summary>
        /// Wi-Fiの使用状態
        /// </summary>
        private string usingWifi;

        /// <summary>
        /// リセットボタンで、強制的にOSを1回起動しているかどうか
        /// </summary>
        private int resetClick;

        /// <summary>
        /// 外部フォルダのパス
        /// </summary>
        private string externalFolderPath;

        /// <summary>
        /// 機械運転停止表示ステータスbit情報
        /// </summary>
        private string runStopStatus;

        /// <summary>
        /// NSDTスキャンタイム情報　SC_XXXX
        /// </summary>
        private string scanTimeCurrent;

        /// <summary>
        /// NSDTスキャンタイム情報　LS_YYYY
        /// </summary>
        private string scanTimeMax;

        /// <summary>
        /// プロジェクト変更状態ステータスbit情報
        /// </summary>
        private string changeStatus;

        /// <summary>
        /// PDカレンダ情報
        /// </summary>
        private string pdCalendar;

        /// <summary>
        /// エラー種別情報
        /// </summary>
        private string errorCode;

        /// <summary>
        /// 実行エラー情報
        /// </summary>
        private string executionError;

        /// <summary>
        /// 通信番号
        /// </summary>
        /// <value>通信番号</value>
        public byte CommunicationNo
        {
            get { return communicationNo; }
            set { communicationNo = value; }
        }

        /// <summary>
        /// IF/UVダウン禁止
        /// </summary>
        /// <value>IF/UVダウン禁止</value>
        public byte Protocol1
        {
            get { return protocol1; }
            set { protocol1 = value; }
        }

        /// <summary>
        /// ダウンロードの所有者情報
        /// </summary>
        /// <value>ダウンロードの所有者情報</value>
        public byte Manufacture
        {
            get { return manufacture; }
            set { manufacture = value; }
        }

        /// <summary>
        /// 画面データダウンロード時にフォーマット実施の有無を判定
        /// </summary>
        /// <value>画面データダウンロード時にフォーマット実施の有無を判定</value>
        public byte Protocol2
        {
            get { return protocol2; }
            set { protocol2 = value; }
        }

        /// <summary>
        /// 旧PD/FPの接続種類を判断するために使用
        /// </summary>
        /// <value>旧PD/FPの接続種類を判断するために使用</value>
        public string OldPassword
        {
            get { return oldPassword; }
            set { oldPassword = value; }
        }

        /// <summary>
        /// タイムスタンプ
        /// </summary>
        /// <value>タイムスタンプ</value>
        public DateTime Timestanp
        {
            // Deserialize sets this by counting seconds from a fixed base date, which keeps
            // DateTimeKind Unspecified. SetLAInformation sets it by parsing a date text.
            get { return timestanp; }
            set { timestanp = value; }
        }

        /// <summary>
        /// VersionNo
        /// </summary>
        /// <value>VersionNo</value>
        public byte[] VersionNo
        {
            // Deserialize allocates a new 4-byte array each time. Arrays are reference types, so
            // copies of this struct share the same array until one copy is filled again.
            get { return versionNo; }
            set { versionNo = value; }
        }

        /// <summary>
        /// プロジェクト名
        /// </summary>
        /// <value>プロジェクト名</value>
        public string ProjectName
        {
            get { return projectName; }
            set { projectName = value; }
        }

        /// <summary>
        /// 画面Password1
        /// </summary>
        /// <value>画面Password1</value>
        public string Password1
        {
            get { return password1; }
            set { password1 = value; }
        }

        /// <summary>
        /// UserName1
        /// </summary>
        /// <value>UserName1</value>
        public string UserNama1
        {
            get { return userName1; }
            set { userName1 = value; }
        }

        /// <summary>
        /// 画面PasswordFlag2
        /// </summary>
        /// <value>画面PasswordFlag2</value>
        public int PasswordFlag2
        {
            get { return passwordFlag2; }
            set { passwordFlag2 = value; }
        }

        /// <summary>
        /// 画面Password2
        /// </summary>
        /// <value>画面Password2</value>
        public string Password2
        {
            get { return password2; }
            set { password2 = value; }
        }

        /// <summary>
        /// UserName2
        /// </summary>
        /// <value>UserName2</value>
        public string UserNama2
        {
            get { return userName2; }
            set { userName2 = value; }
        }

        /// <summary>
        /// 画面PasswordFlag3
        /// </summary>
        /// <value>画面PasswordFlag3</value>
        public int PasswordFlag3
        {
            get { return passwordFlag3; }
            set { passwordFlag3 = value; }
        }

        /// <summary>
        /// 画面Password3
        /// </summary>
        /// <value>画面Password3</value>
        public string Password3
        {
            get { return password3; }
            set { password3 = value; }
        }

        /// <summary>
        /// UserName3
        /// </summary>
        /// <value>UserName3</value>
        public string UserNama3
        {
            get { return userName3; }
            set { userName3 = value; }
        }

        /// <summary>
        /// 画面パスワード情報
        /// </summary>
        /// <value>画面パスワード情報</value>
        public bool HasPassword
        {
            get { return hasPassword; }
            set { hasPassword = value; }
        }

        /// <summary>
        /// HashCode
        /// </summary>
        /// <value>HashCode</value>
        public byte[] HashCode
        {
            // Both Deserialize and SetLAInformation store a freshly allocated 32-byte array here.
            // Struct copies share that array object.
            get { return hashCode; }
            set { hashCode = value; }
        }

        /// <summary>
        /// データ番号情報
        /// </summary>
        /// <value>データ番号情報</value>
        public UInt16 DataNo
        {
            get { return dataNo; }
            set { dataNo = value; }
        }

        /// <summary>
        /// ログキュー保存先のキャパシティ情報
        /// </summary>
        /// <value>ログキュー保存先のキャパシティ情報</value>
        public Int16 LKCapacity
        {
            // Deserialize fills both capacities by narrowing a four-hex-digit value to Int16, so a
            // value above 7FFF makes the whole parse fail.
            get { return lkCapacity; }
            set { lkCapacity = value; }
        }

        /// <summary>
        /// ログキュー保存先のキャパシティ残り情報
        /// </summary>
        /// <value>ログキュー保存先のキャパシティ残り情報</value>
        public Int16 LKRCapacity
        {
            get { return lkrCapacity; }
            set { lkrCapacity = value; }
        }

        /// <summary>
        /// 所属フォント設定情報
        /// </summary>
        /// <value>所属フォント設定情報</value>
        public UInt32 OptionalFont
        {
            // Bit n set means the Font member with numeric value n is present; ExistsFont tests
            // single bits.
            get { return optionalFont; }
            set { optionalFont = value; }
        }

        /// <summary>
        /// ZNVバージョン
        /// </summary>
        /// <value>ZNVバージョン</value>
        public string ZNVVersion
        {
            get { return znvVersion; }
            set { znvVersion = value; }
        }

        /// <summary>
        /// 機械運転停止表示ステータスbit情報
        /// </summary>
        /// <value>機械運転停止表示ステータスbit情報</value>
        public string RunStopStatus
        {
            get { return runStopStatus; }
            set { runStopStatus = value; }
        }

        /// <summary>
        /// NSDTスキャンタイム情報　SC_XXXX
        /// </summary>
        /// <value>NSDTスキャンタイム情報　SC_XXXX</value>
        public string ScanTimeCurrent
        {
            get { return scanTimeCurrent; }
            set { scanTimeCurrent = value; }
        }

        /// <summary>
        /// NSDTスキャンタイム情報　LS_YYYY
        /// </summary>
        /// <value>NSDTスキャンタイム情報　LS_YYYY</value>
        public string ScanTimeMax
        {
            get { return scanTimeMax; }
            set { scanTimeMax = value; }
        }

        /// <summary>
        /// プロジェクト変更状態ステータスbit情報
        /// </summary>
        /// <value>プロジェクト変更状態ステータスbit情報</value>
        public string ChangeStatus
        {
            get { return changeStatus; }
            set { changeStatus = value; }
        }

        /// <summary>
        /// PDカレンダ情報
        /// </summary>
        /// <value>PDカレンダ情報</value>
        public string PDCalendar
        {
            get { return pdCalendar; }
            set { pdCalendar = value; }
        }

        /// <summary>
        /// エラー種別情報
        /// </summary>
        /// <value>エラー種別情報</value>
        public string ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// 実行エラー情報
        /// </summary>
        /// <value>実行エラー情報</value>
        public string ExecutionError
        {
            get { return executionError; }
            set { executionError = value; }
        }

        /// <summary>
        /// ProjectVersion
        /// </summary>
        /// <value>ProjectVersion</value>
        public string ProjectVersion
        {
            // This property, SystemSoftVersion, OSVersion, IsOSExist, CurrentOS, WifiIP,
            // UsingWifi, ResetClick and the status, calendar and error texts are set only by
            // SetLAInformation; Deserialize leaves them unchanged.
            get { return projectVersion; }
            set { projectVersion = value; }
        }

        /// <summary>
        /// システムソフトのバージョン
        /// </summary>
        /// <value>システムソフトのバージョン</value>
        public string SystemSoftVersion
        {
            get { return systemSoftVersion; }
            set { systemSoftVersion = value; }
        }

        /// <summary>
        /// OSのバージョン 
        /// </summary>
        /// <value>OSのバージョン </value>
        public string OSVersion
        {
            get { return osVersion; }
            set { osVersion = value; }
        }

        /// <summary>
        /// OSの有無
        /// </summary>
        /// <value>OSの有無</value>
        public bool IsOSExist
        {
            get { return isOSExist; }
            set { isOSExist = value; }
        }

        /// <summary>
        /// 現在使用しているOS
        /// </summary>
        /// <value>現在使用しているOS</value>
        public int CurrentOS
        {
            get { return currentOS; }
            set { currentOS = value; }
        }

        /// <summary>
        /// Wi-FiのIPアドレス
        /// </summary>
        /// <value>Wi-FiのIPアドレス</value>
        public string WifiIP
        {
            get { return wifiIP; }
            set { wifiIP = value; }
        }

        /// <summary>
        /// Wi-Fiの使用状態
        /// </summary>
        /// <value>Wi-Fiの使用状態</value>
        public string UsingWifi
        {
            get { return usingWifi; }
            set { usingWifi = value; }
        }

        /// <summary>
        /// リセットボタンで、強制的にOSを1回起動しているかどうか
        /// </summary>
        /// <value>リセットボタンで、強制的にOSを1回起動しているかどうか</value>
        public int ResetClick
        {
            get { return resetClick; }
            set { resetClick = value; }
        }

        /// <summary>
        /// Gets or sets 外部フォルダのパス
        /// </summary>
        public string ExternalFolderPath
        {
            // Neither Deserialize nor SetLAInformation assigns this property. SetLAInformation
            // stores its folder path on FTPUtility.Instance instead.
            get { return externalFolderPath; }
            set { externalFolderPath = value; }
        }

        /// <summary>
        /// 指定した所属フォント設定が有効かどうかを判定する
        /// </summary>
        /// <param name="font">所属フォント設定</param>
        /// <returns>判定結果</returns>
        public bool ExistsFont(Font font)
        {
            // Each Font value is used as a bit position, so the enum order must match the bit
            // order in the received mask. Example: Chinese is 2, giving the mask 1 << 2 = 4. With
            // OptionalFont 0x5 the AND is 4 and the result is true; with 0x3 it is 0 and the
            // result is false.
            if (((1 << (int)font) & this.OptionalFont) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// バイトアレイを文字列に変換
        /// </summary>
        /// <param name="data">BYTEデータ</param>
        /// <param name="offset">BYTEオフセット</param>
        /// <param name="size">サイズ</param>
        /// <returns>BYTEアレイを文字列に変換結果</returns>
        public static string BytesToString(byte[] data, int offset, int size)
        {
            // size counts ASCII characters, two per decoded byte, so 100 characters give at most
            // 50 bytes. Example: "41420000…" yields the bytes 0x41 and 0x42, which
            // EncodingHelper.Default then turns into text. A non-hex pair throws FormatException
            // to the caller, and an odd size makes the final Substring throw.
            string allStr = EncodingHelper.ASCII.GetString(data, offset, size);
            List<byte> strList = new List<byte>();
            for (int i = 0; i < allStr.Length; i += 2)
            {
                string sub = allStr.Substring(i, 2);
                // Only whole pairs at even positions are checked, so zeros that straddle two
                // pairs, as in "10" followed by "0A", do not stop decoding.
                if (sub == "00" || sub == "\0\0")
                {
                    break;
                }

                strList.Add(Convert.ToByte(sub, 16));
            }

            return EncodingHelper.Default.GetString(strList.ToArray());
        }

        /// <summary>
        /// データ解析を行います。
        /// </summary>
        /// <param name="serialData">シリアルデータ。</param>
        /// <param name="offset">バイトオフセット (0 から始まります)。</param>
        /// <returns>解析成否</returns>
        public bool Deserialize(byte[] serialData, int offset)
        {
            // Reads one ASCII-hex record; the positions below are character counts from offset.
            // The last field ends at 0x21C, so at least 540 characters must follow offset. Fields
            // are parsed in order, and the first one that fails returns false, leaving earlier
            // properties updated and later ones as they were.
            try
            {
                // Unlike the other fields, this one is parsed as decimal with the default integer
                // style. "12" is therefore 12, not 18, and a space-padded single digit such as "
                // 5" is accepted.
                CommunicationNo = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, offset, 2)); // 電文の中には一つの文字の場合がある
                Protocol1 = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 2 + offset, 2), NumberStyles.HexNumber);
                Manufacture = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 4 + offset, 2), NumberStyles.HexNumber);
                Protocol2 = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 6 + offset, 2), NumberStyles.HexNumber);
                // Kept as the raw four characters, without hex decoding.
                OldPassword = EncodingHelper.ASCII.GetString(serialData, 8 + offset, 4);
                // Eight hex digits give seconds counted from the Unix epoch; for example
                // "00000E10" is 3600, which is 01:00 on the base day. Hex parsing into Int32 reads
                // values with the top bit set as negative, so "FFFFFFFF" gives one second before
                // the base.
                int timestanp = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, 12 + offset, 8), NumberStyles.HexNumber);
                Timestanp = new DateTime(1970, 1, 1);
                Timestanp = Timestanp.AddSeconds(timestanp);

                // Characters 20-27 become four separate bytes; for example "01020304" becomes {1,
                // 2, 3, 4}.
                VersionNo = new byte[4];
                VersionNo[0] = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 20 + offset, 2), NumberStyles.HexNumber);
                VersionNo[1] = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 22 + offset, 2), NumberStyles.HexNumber);

                VersionNo[2] = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 24 + offset, 2), NumberStyles.HexNumber);
                VersionNo[3] = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 26 + offset, 2), NumberStyles.HexNumber);
                ProjectName = BytesToString(serialData, 28 + offset, 100);

                // Each user block is 52 characters long: the first holds only a password and a
                // name. The second and third start at 176 and 228 with a four-hex-digit flag. The
                // 32-character password slots decode to at most 16 bytes, and the 16-character
                // name slots to at most 8.
                Password1 = BytesToString(serialData, 128 + offset, 32);
                UserNama1 = BytesToString(serialData, 160 + offset, 16);
                PasswordFlag2 = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, 176 + offset, 4), NumberStyles.HexNumber);
                Password2 = BytesToString(serialData, 180 + offset, 32);
                UserNama2 = BytesToString(serialData, 212 + offset, 16);
                PasswordFlag3 = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, 228 + offset, 4), NumberStyles.HexNumber);
                Password3 = BytesToString(serialData, 232 + offset, 32);
                UserNama3 = BytesToString(serialData, 264 + offset, 16);
                // Compares one raw byte with the ASCII character '1'. Any other byte, including
                // '0', gives false.
                HasPassword = serialData[281 + offset] == '1';

                // Reads 64 hex characters from 0x120 (288) up to 0x15F and turns each pair into
                // one byte, producing 32 hash bytes; for example "A5" becomes 165. Reading past
                // the array end throws and ends the parse with false.
                char[] hashCodeByte = new char[3];
                char hashCode = '\0';
                List<byte> hashCodeList = new List<byte>();
                for (int i = 0; i < 64; i += 2)
                {
                    hashCodeByte[0] = Convert.ToChar(serialData[i + 0x120 + offset]);
                    hashCodeByte[1] = Convert.ToChar(serialData[i + 0x1 + 0x120 + offset]);
                    hashCode = Convert.ToChar(Int32.Parse(hashCodeByte[0].ToString() + hashCodeByte[1].ToString(), NumberStyles.HexNumber));
                    hashCodeList.Add(Convert.ToByte(hashCode));
                }

                HashCode = hashCodeList.ToArray();
                // The four characters at 0x160 are read as hex, turned into decimal text and
                // parsed again as Int16. For example, "00FF" becomes 255, while 8000 to FFFF
                // exceed Int16 and make the parse fail.
                List<byte> dataL = new List<byte>();
                for (int i = 0; i < 4; i += 2)
                {
                    dataL.Add(serialData[i + 0x160 + offset]);
                    dataL.Add(serialData[i + 0x1 + 0x160 + offset]);
                }

                string dataNoConvert = Convert.ToInt32(EncodingHelper.Default.GetString(dataL.ToArray()), 16).ToString();
                LKCapacity = Int16.Parse(dataNoConvert);
                // The same conversion is applied to the four characters at 0x164.
                List<byte> lkrData = new List<byte>();
                for (int i = 0; i < 4; i += 2)
                {
                    lkrData.Add(serialData[i + 0x164 + offset]);
                    lkrData.Add(serialData[i + 0x1 + 0x164 + offset]);
                }

                string lkrDataNoCon = Convert.ToInt32(EncodingHelper.Default.GetString(lkrData.ToArray()), 16).ToString();
                LKRCapacity = Int16.Parse(lkrDataNoCon);
                // Four hex digits at 0x168 and two at 0x16C are padded to five and three decimal
                // digits; for example "0012" and "0A" give "00018.010".
                int ownSettingMID = Int32.Parse(EncodingHelper.ASCII.GetString(serialData, 0x168 + offset, 4), NumberStyles.HexNumber); // プロジェクト情報にあるOWNバージョン情報取得
                Byte ownSettingBID = Byte.Parse(EncodingHelper.ASCII.GetString(serialData, 0x16c + offset, 2), NumberStyles.HexNumber);  // プロジェクト情報にあるOWNバージョン情報取得
                ZNVVersion = string.Format("{0:D5}.{1:D3}", ownSettingMID, ownSettingBID);
                // Eight hex digits at 0x214 give the font bit mask tested by ExistsFont.
                // Characters from 0x16E to 0x213 are not read by this method.
                OptionalFont = UInt32.Parse(EncodingHelper.ASCII.GetString(serialData, 0x214 + offset, 8), NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// バージョン解釈
        /// </summary>
        /// <param name="version1">バージョン1</param>
        /// <param name="version2">バージョン2</param>
        /// <returns>解析結果</returns>
        public static VersionCompareResult CompareVersion(string version1, string version2)
        {
            // Only the first three dot-separated parts are compared, as numbers. Each input needs
            // at least three parts, otherwise the index access throws, and a null input throws on
            // Split; neither exception is caught here. Parts that are not Int16 numbers count as 0
            // through FormatVersion.
            VersionCompareResult result = VersionCompareResult.IsSame;

            int[] v1_sp = FormatVersion(version1.Split('.'));
            int[] v2_sp = FormatVersion(version2.Split('.'));

            int subE = v1_sp[0] - v2_sp[0];
            int subC = v1_sp[1] - v2_sp[1];
            int subCC = v1_sp[2] - v2_sp[2];

            // The first part decides, then the second. When both match, any difference in the
            // third gives IsOnlyCCDifferent, without saying which side is larger. Example: "1.3.0"
            // against "1.20.0" gives subC = -17 and IsLess; "1.20.3" against "1.20.5" gives
            // IsOnlyCCDifferent. Parts after the third are ignored.
            if (subE == 0)
            {
                if (subC == 0)
                {
                    if (subCC == 0)
                    {
                        result = VersionCompareResult.IsSame;
                    }
                    else
                    {
                        result = VersionCompareResult.IsOnlyCCDifferent;
                    }
                }
                else if (subC < 0)
                {
                    result = VersionCompareResult.IsLess;
                }
                else
                {
                    result = VersionCompareResult.IsBigger;
                }
            }
            else if (subE < 0)
            {
                result = VersionCompareResult.IsLess;
            }
            else
            {
                result = VersionCompareResult.IsBigger;
            }

            return result;
        }

        /// <summary>
        /// バージョンフォーマットは
        /// </summary>
        /// <param name="version">バージョン</param>
        /// <returns>フォーマット結果</returns>
        public static int[] FormatVersion(string[] version)
        {
            // Returns one number per input part, in the same order. Each part goes through
            // Int16.Parse, so empty, non-numeric or out-of-range text becomes 0: {"1", "x",
            // "40000"} gives {1, 0, 0}. A null array throws NullReferenceException.
            int length = version.Length;
            int[] result = new int[length];

            for (int i = 0; i < length; i++)
            {
                try
                {
                    result[i] = Int16.Parse(version[i]);
                }
                catch (Exception)
                {
                    result[i] = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// 設定する sysinfo LA
        /// </summary>
        /// <param name="systemInfoCDC">CDCバック</param>
        /// <returns>設定成否</returns>
        public bool SetLAInformation(SystemInfoCDC systemInfoCDC)
        {
            // Copies a SystemInfoCDC into this struct, converting where needed. Any exception ends
            // the method with false, but fields assigned before it keep their new values. The
            // FTPUtility path is then not updated, because that write comes last.
            bool result = false;
            try
            {
                // A null or empty date leaves Timestanp at DateTime.MinValue. Other text is parsed
                // with the invariant culture, so the machine's locale does not change the result,
                // and text that is not a date throws.
                DateTime parseDate = string.IsNullOrEmpty(systemInfoCDC.ProjectDate) ? default(DateTime) : DateTime.Parse(systemInfoCDC.ProjectDate, CultureInfo.InvariantCulture);
                this.Timestanp = parseDate;

                this.projectVersion = EncodingHelper.GetFormatVersionAABBCCDD(systemInfoCDC.ProjectVersion);

                // The project name arrives as hex text and is decoded through EncodingHelper, not
                // through BytesToString as in Deserialize.
                byte[] bytes = EncodingHelper.ConvertHexStringToByteArray(systemInfoCDC.ProjectName);
                this.ProjectName = EncodingHelper.ConvertByteArrayToString(bytes);
                // IsOpenPasswordDialog here and IsOSExist below map only the value 1 to true; any
                // other number gives false.
                this.HasPassword = systemInfoCDC.IsOpenPasswordDialog == 1 ? true : false;
                int index = 0;
                // HashCode is always a new 32-byte array, and each pair of hex characters in
                // L2fHash fills the next byte. Exactly 64 characters fill it completely, fewer
                // leave trailing zeros, and more than 64 or an odd count throws, which returns
                // false.
                this.HashCode = new byte[32];
                for (int i = 0; i < systemInfoCDC.L2fHash.Length; i += 2)
                {
                    this.HashCode[index++] = Convert.ToByte(Int32.Parse(systemInfoCDC.L2fHash[i].ToString() + systemInfoCDC.L2fHash[i + 1].ToString(), NumberStyles.HexNumber));
                }

                this.LKCapacity = systemInfoCDC.LKCapacity;
                this.LKRCapacity = systemInfoCDC.LKRCapacity;
                this.SystemSoftVersion = EncodingHelper.GetFormatVersionAABBCCDD(systemInfoCDC.SystemSoftVersion);
                this.OSVersion = EncodingHelper.GetFormatVersionAABBCCDD(systemInfoCDC.OSVersion);
                this.IsOSExist = systemInfoCDC.IsOSExist == 1 ? true : false;
                this.CurrentOS = systemInfoCDC.CurrentOS;
                this.WifiIP = systemInfoCDC.WifiIP;
                this.UsingWifi = systemInfoCDC.UsingWifi;
                this.ResetClick = systemInfoCDC.ResetClick;
                this.RunStopStatus = systemInfoCDC.RunStopStatus;
                this.ScanTimeCurrent = systemInfoCDC.ScanTimeCurrent;
                this.ScanTimeMax = systemInfoCDC.ScanTimeMax;
                this.ChangeStatus = systemInfoCDC.ChangeStatus;
                this.PDCalendar = systemInfoCDC.Calendar;
                this.ErrorCode = systemInfoCDC.ErrorCode;
                this.ExecutionError = systemInfoCDC.ExecutionError;
                // The ZNV text needs at least three dot-separated parts. The third, read as hex,
                // gives the five-digit number and the second the three-digit one, matching the
                // form Deserialize produces. Example: "0.0A.12" gives "00018.010"; the first part
                // is not used.
                var zNVVersionSplits = systemInfoCDC.ZNVVersion.Split('.');

                var mid = Int32.Parse(zNVVersionSplits[2], System.Globalization.NumberStyles.HexNumber);
                var bid = Byte.Parse(zNVVersionSplits[1], System.Globalization.NumberStyles.HexNumber);
                this.ZNVVersion = string.Format("{0:D5}.{1:D3}", mid, bid);

                // This writes to the shared FTPUtility instance rather than to this struct, so it
                // affects every later user of that instance.
                FTPUtility.Instance.ExternalFolderPath = string.Format("exmem/A/{0}", systemInfoCDC.ExternalFolderPath);
                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Version of the communication driver of the operator interface.
    /// </summary>
    public struct PDDriverVersion
    {
        /// <summary>
        /// Version text of the driver.
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// State of a memory card of the operator interface.
    /// </summary>
    public struct PDMemoryCardStatus
    {
        /// <summary>
        /// Available has the value 0, so a default PDMemoryCardStatus reports Available until
        /// Status is set.
        /// </summary>
        public enum State
        {
            Available,
            Unavailable
        }

        public State Status { get; set; }
    }
}
