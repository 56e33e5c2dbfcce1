/*
 * Builds a 12-character identifier for the machine. getUniqueID asks getSrcStr to join the WMI and
 * Win32 values chosen by the flag bits with a seed, hashes that string's UTF-8 bytes with SHA1 or
 * SHA256 depending on checkOSVer, and turns the hash into letters through byteToStr and
 * halfByteToStr. Each source getter runs its own WMI query against root\CIMV2 and throws an
 * Exception whose message is a code such as E0107 when a value is missing or the OS is rejected.
 * The same machine, flags and seed give the same ID as long as the queried values do not change.
 */
using System;
using System.Management;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace UniqueID
{

    /// <summary>
    ///パソコン一台ごとに固有のIDを作成して返します。
    /// </summary>
    public class GetUniqueID
    {
        #region 公開定数
        /// <summary>
        /// Flag bits for getUniqueID, combined with OR; for example F_OS_NAME | F_PC_UUID = 5
        /// selects the OS name and the UUID but not the serial number.
        /// </summary>
        public static int F_OS_NAME        = 0x00000001;    //OS名
        public static int F_OS_SERIALNUMBER= 0x00000002;    //OSのシリアル番号
        public static int F_PC_UUID        = 0x00000004;    //PCのUUID

        /// <summary>
        /// Starting value for the product type that GetProductInfo writes in getOSName.
        /// </summary>
        public const uint PRODUCT_UNDEFINED = 0x00000000;   //不明なOS
        /// <summary>
        /// Compared with OSVERSIONINFOEX.wProductType; getOSName rejects either of these two values
        /// with E0107.
        /// </summary>
        private const uint VER_NT_DOMAIN_CONTROLLER = 0x00000002;   //ドメインコントローラ
        private const uint VER_NT_SERVER = 0x00000003;              //サーバ  
        #endregion
        #region grobal

        //参考資料 https://msdn.microsoft.com/ja-jp/library/ms724429
        [StructLayout(LayoutKind.Sequential)]
        public struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the struct's marshalled size before GetVersionEx is called, which
            /// getOSName sets with Marshal.SizeOf.
            /// </summary>
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;
            /// <summary>
            /// Fixed 128-character inline buffer, so the marshalled layout keeps the following
            /// fields at the offsets the Win32 structure uses.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            /// <summary>
            /// Read by getOSName to detect domain controllers and servers.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Fills the version fields of the struct passed by reference.
        /// </summary>
        [DllImport("kernel32")]
        public static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);
        
        /// <summary>
        /// Writes a product type number for the given version numbers; getOSName appends it as hex.
        /// </summary>
        [DllImport("kernel32")]
        public static extern bool GetProductInfo(
            uint dwOSMajorVersion,
            uint dwOSMinorVersion,
            Int32 dwSpMajorVersion,
            Int32 dwSpMinorVersion,
            out uint pdwReturnedProductType
            );

        #endregion

        #region 公開プロトタイプメソッド群
        /// <summary>
        /// UIカルチャのLCIDを文字列で返します。
        /// </summary>
        public string testGetOSName(){
            return (CultureInfo.CurrentUICulture.LCID.ToString());
        }

        // フラグと文字列を指定してユニークなIDを返します。
        public string getUniqueID(int flags , string seed)
        {
            string sourceStr="";

            // Any exception from the source getters, such as one carrying an E01xx code, reaches
            // the caller unchanged.
            try
            {
                sourceStr = getSrcStr(flags, seed);
            }
            catch(Exception) 
            {
                throw;
            }

            byte[] resultHash = null;
            // The check runs its own WMI query on each call to getUniqueID.
            if (checkOSVer())
            {
                resultHash = getHashSha1(Encoding.UTF8.GetBytes(sourceStr));
            }
            else
            {
                resultHash = getHash(Encoding.UTF8.GetBytes(sourceStr));
            }

            // SHA1 gives 20 bytes and SHA256 gives 32 bytes, so 40 or 64 letters; the 12 letters
            // kept come from the first 6 hash bytes only.
            string strHash = byteToStr(resultHash);

            //12桁の文字列に整形する
            return (strHash.Substring(0, 12));
        }
#endregion

#region 内部処理
        /// <summary>
        /// ソース文字列の作成ロジックをここに入れま
        /// </summary>
        private string getSrcStr(int flags , string seed)
        {
            // Parts are appended in a fixed order (OS name, serial number, UUID, then seed) with
            // no separator, so reordering them would change every ID.
            string strAppendix = "";

            // A flag counts as set only if its bit is present in flags; bits outside the three
            // flags are ignored.
            if( F_OS_NAME == (flags & F_OS_NAME) ) {
                try
                {
                    strAppendix += getOSName();
                }
                catch (Exception){ throw; }
            }

            if( F_OS_SERIALNUMBER == (flags & F_OS_SERIALNUMBER) ) {
                strAppendix += getOSSerialNumber();
            }

            if( F_PC_UUID == (flags & F_PC_UUID) ) {
                strAppendix += getUUIDstr();
            }

            // A null seed falls back to a fixed string, while an empty seed adds nothing, so the
            // two give different IDs.
            if ( seed != null ){
                strAppendix += seed;
            }else{
                strAppendix += "GetUniqueID"; //暗黙のシード
            }

            return (strAppendix);
        }

        /// <summary>
        /// OSの名称を取得。
        /// </summary>
        private string getOSName()
        {
            string strOsName = null;
            // Codes compared as decimal strings with the OSLanguage property of each
            // Win32_OperatingSystem object.
            ArrayList lstSkipCodeOS = new ArrayList();
            lstSkipCodeOS.Add("1041");
            lstSkipCodeOS.Add("3081");
            lstSkipCodeOS.Add("10249");
            lstSkipCodeOS.Add("4105");
            lstSkipCodeOS.Add("6153");
            lstSkipCodeOS.Add("8201");
            lstSkipCodeOS.Add("5129");
            lstSkipCodeOS.Add("7177");
            lstSkipCodeOS.Add("11273");
            lstSkipCodeOS.Add("2057");
            lstSkipCodeOS.Add("1033");

            // WMIオブジェクトを作成
            try{
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                OSVERSIONINFOEX structOsvi = new OSVERSIONINFOEX();
                structOsvi.dwOSVersionInfoSize = (uint)Marshal.SizeOf(structOsvi);
                // Version data comes from GetVersionEx rather than WMI. The checks below reject a
                // major version of 5 or lower, and the domain-controller or server product types,
                // with E0107 before the WMI query runs at searcher.Get.
                GetVersionEx(ref structOsvi);
                if (5 >= structOsvi.dwMajorVersion)
                {
                    throw new Exception("E0107");
                }
                if (VER_NT_DOMAIN_CONTROLLER == structOsvi.wProductType)//ドメインコントローラ
                {
                    throw new Exception("E0107");
                }
                if (VER_NT_SERVER == structOsvi.wProductType)//サーバ 
                {
                    throw new Exception("E0107");
                }

                uint uiReturnedProductType;
                // マネージメントオブジェクトからプロパティ値をコピー
                // 選択されたオブジェクト変数に、OSのバージョン情報が格納
                using ManagementObjectCollection results = searcher.Get();
                foreach (ManagementObject ManageObject in results) {
                    // For a listed language, the Caption replaces strOsName. Otherwise four
                    // 8-digit hex values (32 characters) are appended; for example, major 6 and
                    // minor 1 start the text with 00000006 then 00000001.
                    if ( lstSkipCodeOS.Contains(ManageObject["OSLanguage"].ToString()) ){
                        strOsName = ("" + ManageObject["Caption"]);
                    }else{
                        uiReturnedProductType = PRODUCT_UNDEFINED;
                        GetProductInfo(structOsvi.dwMajorVersion , structOsvi.dwMinorVersion , structOsvi.wServicePackMajor , structOsvi.wServicePackMinor , out uiReturnedProductType  );
                        strOsName += structOsvi.dwMajorVersion.ToString("X8");
                        strOsName += structOsvi.dwMinorVersion.ToString("X8");
                        strOsName += structOsvi.wProductType.ToString("X8");
                        strOsName += uiReturnedProductType.ToString("X8");
                    }
                }
            }catch (Exception){throw;}

            // Null means the query returned no objects; empty means the Caption was null or empty,
            // since "" + null yields "".
            if (strOsName == null){
                throw new Exception("E0108");
            }

            if (strOsName.Equals("")){
                throw new Exception("E0109");
            }
            return strOsName;
        }

        /// <summary>
        /// OSのシリアル番号を取得する。
        /// </summary>
        private string getOSSerialNumber()
        {
            string strOSSerialNumber = null;

            // WMIオブジェクトを作成
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                using ManagementObjectCollection results = searcher.Get();

                // マネージメントオブジェクトからプロパティ値をコピー
                // 選択されたオブジェクト変数に、OSのバージョン情報が格納
                foreach (ManagementObject ManageObject in results)
                {
                    // With several objects the last one wins; a null property becomes an empty
                    // string and so ends in E0111 rather than E0110.
                    strOSSerialNumber = "" + ManageObject["SerialNumber"];
                }
            }catch (Exception){throw;}

            if (strOSSerialNumber == null){
                throw new Exception("E0110");
            }

            if (strOSSerialNumber.Equals("")){
                throw new Exception("E0111");
            }
            return strOSSerialNumber;
        }


        /// <summary>
        /// NTインスタンスに一つしか存在しないワールドワイドで一意のIDを取得する
        /// </summary>
        private string getUUIDstr()
        {
            string strUUID = null;

            try
            {
                // WMIオブジェクトを作成
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                using ManagementObjectCollection results = searcher.Get();

                foreach (ManagementObject ManageObject in results)
                {
                    // As in getOSSerialNumber, the last object wins and a null UUID becomes an
                    // empty string, which ends in E0113.
                    strUUID = "" + ManageObject["UUID"];
                }
            }catch (Exception){throw;}

            if (strUUID == null){
                throw new Exception("E0112");
            }

            if (strUUID.Equals("")){
                throw new Exception("E0113");
            }

            // These two fixed UUID values are refused as well, each with its own code.
            if (strUUID.Equals("00000000-0000-0000-0000-000000000000")){
                throw new Exception("E0114");
            }

            if (strUUID.Equals("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF")){
                throw new Exception("E0115");
            }

            return strUUID;
        }

        /// <summary>
        /// 渡されたバイト列のSHA256ハッシュを返す。
        /// </summary>
        /// <param name="bSrc">取得対象</param>
        /// <returns>32byteのHash</returns>
        private byte[] getHash(byte[] bSrc)
        {
            byte[] bResult = null;
            using var sha256 = new SHA256CryptoServiceProvider();

            // A null input is logged and yields null instead of throwing; getUniqueID always
            // passes the array returned by Encoding.GetBytes.
            if (bSrc != null)
            {
                bResult = sha256.ComputeHash(bSrc);
            }else{
                System.Console.WriteLine("[getHash]Input data is null.");
                bResult = null;
            }
            return (bResult);
        }

        /// <summary>
        /// 渡されたバイト列のSHA1ハッシュを返す。
        /// </summary>
        /// <param name="bSrc">取得対象</param>
        /// <returns>20byteのHash</returns>
        private byte[] getHashSha1(byte[] bSrc)
        {
            byte[] bResult = null;
            using var sha1 = new SHA1CryptoServiceProvider();

            // Same null handling as getHash, with a 20-byte result.
            if (bSrc != null)
            {
                bResult = sha1.ComputeHash(bSrc);
            }else{
                System.Console.WriteLine("[getHashSha1]Input data is null.");
                bResult = null;
            }
            return (bResult);
        }

        /// <summary>
        /// WindowsXPであるかをチェックする関数
        /// </summary>
        private bool checkOSVer()
        {
            string strVerResult = null;

            try{
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                using ManagementObjectCollection results = searcher.Get();
                foreach (ManagementObject Obj in results)
                {
                    // The last object's Version string is kept; ManagementException is the only
                    // exception type caught and logged here.
                    strVerResult = "" + Obj["Version"];
                }
            }catch (ManagementException e){
                System.Console.WriteLine("[getUUIDstr]An error occurred while querying for WMI data: " + e.Message);
                throw;
            }
            // Returns true only when the WMI Version string starts with "5.1". In that case
            // getUniqueID hashes with SHA1; otherwise it uses SHA256. A ManagementException is
            // logged and rethrown, so no ID is made with a guessed hash.
            return(strVerResult.StartsWith("5.1"));
        }

        /// <summary>
        /// byte配列を文字列に変換するメソッド
        /// </summary>
        /// <param name="bSrc">文字列に変換する配列の参照</param>
        /// <returns>変換済み文字列</returns>
        private string byteToStr(byte[] bSrc) 
        {
            StringBuilder sBuilder = new StringBuilder();

            // A null input is logged and returns null rather than an empty string.
            if (bSrc == null){
                System.Console.WriteLine("[byteToStr]Input data is null.");
                return null;
            }else{
                // Each byte yields two letters, high nibble first; for example, 0x3A gives n = 3 →
                // 'D' and m = 10 → 'L', so "DL".
                for (int i = 0; i < bSrc.Length; i++) {
                    // 上位・下位4ビットに分ける
                    int n = (bSrc[i] & 0xF0) >> 4;
                    int m = bSrc[i] & 0x0F;

                    sBuilder.AppendFormat("{0:c}", halfByteToStr(n));
                    sBuilder.AppendFormat("{0:c}", halfByteToStr(m));
                }
            }
            return (sBuilder.ToString());
        }

        private char halfByteToStr(int halfByte) {
            char cResult = '0';

            switch ( halfByte )
            {
                case 0 : cResult = 'A';break;
                case 1 : cResult = 'B';break;
                case 2 : cResult = 'C';break;
                case 3 : cResult = 'D';break;
                case 4 : cResult = 'E';break;
                case 5 : cResult = 'F';break;
                case 6 : cResult = 'G';break;
                case 7 : cResult = 'H';break;
                case 8 : cResult = 'J';break;
                case 9 : cResult = 'K';break;
                case 10: cResult = 'L';break;
                case 11: cResult = 'M';break;
                case 12: cResult = 'N';break;
                case 13: cResult = 'P';break;
                case 14: cResult = 'Q';break;
                case 15: cResult = 'R';break;
                default: cResult = '_';break;
            }

            return (cResult);
        }
        #endregion

    }
}
