/*
 * Collects facts about the Windows environment for the rest of the program: OS version and
 * edition, service pack, 64-bit status, locale and language IDs, directories, hardware maker and
 * model, and INI values. It can also reboot the machine through WMI. g_Get_OSVersion is the main
 * entry point. It calls g_Get_OSMainVersion, which names a platform from Environment.OSVersion and
 * from whether Win_SysWOWdir finds a WOW64 directory, then adds an edition from get_OSSKU or the
 * WMI caption and a service-pack suffix from getOSServicePack. The version string and the SKU are
 * cached in static fields after the first call that completes. The language helpers pack and
 * unpack Windows LANGID and LCID bit fields with arithmetic instead of shift operators, and map a
 * language to a GDI character set.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DMCStack.Utils
{
    /// <summary>
    /// All fields are static or constant, so the instance methods (getOSFullName, g_Get_OSVersion,
    /// getModel, check_systemtype, HWType, g_Get_UserSelectedLanguage) share the same cached
    /// results across every instance. Only the instance is needed to call them.
    /// </summary>
    public class csCommon
    {
        // Microsoft Windows 64bit API
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetSystemWow64Directory([In, Out] char[] lpBuffer, [MarshalAs(UnmanagedType.U4)] uint size);

        // Microsoft Windows API
        [DllImport("user32")]
        public extern static int GetSystemMetrics(int nIndex);
        /// <summary>
        /// Index values for GetSystemMetrics. For SM_TABLETPC, a nonzero return means Windows
        /// reports the machine as a Tablet PC; SM_MEDIACENTER works the same way for Media Center.
        /// </summary>
        public const int SM_TABLETPC = 86;
        public const int SM_MEDIACENTER = 87;

        /// <summary>
        /// Full Windows locale IDs. The low 10 bits hold the primary language and the next 6 bits
        /// hold the sublanguage, so 2057 is 2 * 1024 + 9: sublanguage 2 with primary language 9
        /// (LANG_ENGLISH).
        /// </summary>
        public const short LCID_ENGLISH_UK = 2057;
        public const short LCID_ENGLICH_CANADA = 4105;
        public const short LCID_ENGLISH_NZ = 5129;
        public const short LCID_ENGLISH_AUSTRALIA = 3081;
        public const short LCID_ENGLISH_IRELAND = 6153;
        public const short LCID_ENGLISH_SOUTHAFRICA = 7177;
        public const short LCID_PORTUGUESE_STANDARD = 2070;
        public const short LCID_PORTUGUESE_BRAZIL = 1046;
        public const short LCID_US = 1033;
        public const short LCID_KK = 1041;
        public const short LCID_TC = 1028;
        public const short LCID_CH = 1042;
        public const short LCID_PRC = 2052;
        /// <summary>
        /// Primary language IDs, the low 10 bits of a LANGID that PrimaryLangId extracts.
        /// LANG_POR_BRA through LANG_CHI_MAC are full LCIDs placed in this list, so they must not
        /// be compared with a value from PrimaryLangId.
        /// </summary>
        public const short LANG_ARABIC = 1;
        public const short LANG_HEBREW = 13;
        public const short LANG_RUSSIAN = 25;
        public const short LANG_FARSI = 41;
        public const short LANG_ENGLISH = 9;
        public const short LANG_KOREAN = 18;
        public const short LANG_PORTUGUESE = 22;
        public const short LANG_SPANISH = 10;
        public const short LANG_CHINESE = 4;
        public const short LANG_POR_BRA = 1046;
        public const short LANG_POR_STD = 2070;
        public const short LANG_CHI_SIM = 2052;
        public const short LANG_CHI_TRA = 1028;
        public const short LANG_CHI_HK = 3076;
        public const short LANG_CHI_SING = 4100;
        public const short LANG_CHI_MAC = 5124;
        public const short LANG_NEUTRAL = 0;
        public const short LANG_AFRIKAANS = 54;
        public const short LANG_ALBANIAN = 28;
        public const short LANG_ARMENIAN = 43;
        public const short LANG_ASSAMESE = 77;
        public const short LANG_AZERI = 44;
        public const short LANG_BASQUE = 45;
        public const short LANG_BELARUSIAN = 35;
        public const short LANG_BENGALI = 69;
        public const short LANG_BULGARIAN = 2;
        public const short LANG_CATALAN = 3;
        /// <summary>
        /// LANG_CROATIAN and LANG_SERBIAN share 26. Windows separates them only by sublanguage, so
        /// a primary-ID check alone cannot tell them apart.
        /// </summary>
        public const short LANG_CROATIAN = 26;
        public const short LANG_CZECH = 5;
        public const short LANG_DANISH = 6;
        public const short LANG_DUTCH = 19;
        public const short LANG_ESTONIAN = 37;
        public const short LANG_FAEROESE = 56;
        public const short LANG_FINNISH = 11;
        public const short LANG_FRENCH = 12;
        public const short LANG_GEORGIAN = 55;
        public const short LANG_GERMAN = 7;
        public const short LANG_GREEK = 8;
        public const short LANG_GUJARATI = 71;
        public const short LANG_HINDI = 57;
        public const short LANG_HUNGARIAN = 14;
        public const short LANG_ICELANDIC = 15;
        public const short LANG_INDONESIAN = 33;
        public const short LANG_ITALIAN = 16;
        public const short LANG_JAPANESE = 17;
        public const short LANG_KANNADA = 75;
        public const short LANG_KASHMIRI = 96;
        public const short LANG_KAZAK = 63;
        public const short LANG_KONKANI = 87;
        public const short LANG_LATVIAN = 38;
        public const short LANG_LITHUANIAN = 39;
        public const short LANG_MACEDONIAN = 47;
        public const short LANG_MALAY = 62;
        public const short LANG_MALAYALAM = 76;
        public const short LANG_MANIPURI = 88;
        public const short LANG_MARATHI = 78;
        public const short LANG_NEPALI = 97;
        public const short LANG_NORWEGIAN = 20;
        public const short LANG_ORIYA = 72;
        public const short LANG_POLISH = 21;
        public const short LANG_PUNJABI = 70;
        public const short LANG_ROMANIAN = 24;
        public const short LANG_SANSKRIT = 79;
        public const short LANG_SERBIAN = 26;
        public const short LANG_SINDHI = 89;
        public const short LANG_SLOVAK = 27;
        public const short LANG_SLOVENIAN = 36;
        public const short LANG_SWAHILI = 65;
        public const short LANG_SWEDISH = 29;
        public const short LANG_TAMIL = 73;
        public const short LANG_TATAR = 68;
        public const short LANG_TELUGU = 74;
        public const short LANG_THAI = 30;
        public const short LANG_TURKISH = 31;
        public const short LANG_UKRAINIAN = 34;
        public const short LANG_URDU = 32;
        public const short LANG_UZBEK = 67;
        public const short LANG_VIETNAMESE = 42;
        public const short LANG_YIDDISH = 61;
        /// <summary>
        /// Sublanguage values only mean something together with their primary language. That is why
        /// the same number repeats across languages, for example SUBLANG_DUTCH and
        /// SUBLANG_ENGLISH_US are both 1. MakeLangId combines a pair into a LANGID.
        /// </summary>
        public const short SUBLANG_NEUTRAL = 0;
        public const short SUBLANG_DEFAULT = 1;
        public const short SUBLANG_SYS_DEFAULT = 2;
        public const short SUBLANG_ARABIC_SAUDI_ARABIA = 1;
        public const short SUBLANG_ARABIC_IRAQ = 2;
        public const short SUBLANG_ARABIC_EGYPT = 3;
        public const short SUBLANG_ARABIC_LIBYA = 4;
        public const short SUBLANG_ARABIC_ALGERIA = 5;
        public const short SUBLANG_ARABIC_MOROCCO = 6;
        public const short SUBLANG_ARABIC_TUNISIA = 7;
        public const short SUBLANG_ARABIC_OMAN = 8;
        public const short SUBLANG_ARABIC_YEMEN = 9;
        public const short SUBLANG_ARABIC_SYRIA = 10;
        public const short SUBLANG_ARABIC_JORDAN = 11;
        public const short SUBLANG_ARABIC_LEBANON = 12;
        public const short SUBLANG_ARABIC_KUWAIT = 13;
        public const short SUBLANG_ARABIC_UAE = 14;
        public const short SUBLANG_ARABIC_BAHRAIN = 15;
        public const short SUBLANG_ARABIC_QATAR = 16;
        public const short SUBLANG_AZERI_LATIN = 1;
        public const short SUBLANG_AZERI_CYRILLIC = 2;
        public const short SUBLANG_CHINESE_TRADITIONAL = 1;
        public const short SUBLANG_CHINESE_SIMPLIFIED = 2;
        public const short SUBLANG_CHINESE_HONGKONG = 3;
        public const short SUBLANG_CHINESE_SINGAPORE = 4;
        public const short SUBLANG_CHINESE_MACAU = 5;
        public const short SUBLANG_DUTCH = 1;
        public const short SUBLANG_DUTCH_BELGIAN = 2;
        public const short SUBLANG_ENGLISH_US = 1;
        public const short SUBLANG_ENGLISH_UK = 2;
        public const short SUBLANG_ENGLISH_AUS = 3;
        public const short SUBLANG_ENGLISH_CAN = 4;
        public const short SUBLANG_ENGLISH_NZ = 5;
        public const short SUBLANG_ENGLISH_EIRE = 6;
        public const short SUBLANG_ENGLISH_SOUTH_AFRICA = 7;
        public const short SUBLANG_ENGLISH_JAMAICA = 8;
        public const short SUBLANG_ENGLISH_CARIBBEAN = 9;
        public const short SUBLANG_ENGLISH_BELIZE = 10;
        public const short SUBLANG_ENGLISH_TRINIDAD = 11;
        public const short SUBLANG_ENGLISH_ZIMBABWE = 12;
        public const short SUBLANG_ENGLISH_PHILIPPINES = 13;
        public const short SUBLANG_FRENCH = 1;
        public const short SUBLANG_FRENCH_BELGIAN = 2;
        public const short SUBLANG_FRENCH_CANADIAN = 3;
        public const short SUBLANG_FRENCH_SWISS = 4;
        public const short SUBLANG_FRENCH_LUXEMBOURG = 5;
        public const short SUBLANG_FRENCH_MONACO = 6;
        public const short SUBLANG_GERMAN = 1;
        public const short SUBLANG_GERMAN_SWISS = 2;
        public const short SUBLANG_GERMAN_AUSTRIAN = 3;
        public const short SUBLANG_GERMAN_LUXEMBOURG = 4;
        public const short SUBLANG_GERMAN_LIECHTENSTEIN = 5;
        public const short SUBLANG_ITALIAN = 1;
        public const short SUBLANG_ITALIAN_SWISS = 2;
        public const short SUBLANG_KASHMIRI_INDIA = 2;
        public const short SUBLANG_KOREAN = 1;
        public const short SUBLANG_LITHUANIAN = 1;
        public const short SUBLANG_MALAY_MALAYSIA = 1;
        public const short SUBLANG_MALAY_BRUNEI_DARUSSALAM = 2;
        public const short SUBLANG_NEPALI_INDIA = 2;
        public const short SUBLANG_NORWEGIAN_BOKMAL = 1;
        public const short SUBLANG_NORWEGIAN_NYNORSK = 2;
        public const short SUBLANG_PORTUGUESE = 2;
        public const short SUBLANG_PORTUGUESE_BRAZILIAN = 1;
        public const short SUBLANG_SERBIAN_LATIN = 2;
        public const short SUBLANG_SERBIAN_CYRILLIC = 3;
        public const short SUBLANG_SPANISH = 1;
        public const short SUBLANG_SPANISH_MEXICAN = 2;
        public const short SUBLANG_SPANISH_MODERN = 3;
        public const short SUBLANG_SPANISH_GUATEMALA = 4;
        public const short SUBLANG_SPANISH_COSTA_RICA = 5;
        public const short SUBLANG_SPANISH_PANAMA = 6;
        public const short SUBLANG_SPANISH_DOMINICAN_REPUBLIC = 7;
        public const short SUBLANG_SPANISH_VENEZUELA = 8;
        public const short SUBLANG_SPANISH_COLOMBIA = 9;
        public const short SUBLANG_SPANISH_PERU = 10;
        public const short SUBLANG_SPANISH_ARGENTINA = 11;
        public const short SUBLANG_SPANISH_ECUADOR = 12;
        public const short SUBLANG_SPANISH_CHILE = 13;
        public const short SUBLANG_SPANISH_URUGUAY = 14;
        public const short SUBLANG_SPANISH_PARAGUAY = 15;
        public const short SUBLANG_SPANISH_BOLIVIA = 16;
        public const short SUBLANG_SPANISH_EL_SALVADOR = 17;
        public const short SUBLANG_SPANISH_HONDURAS = 18;
        public const short SUBLANG_SPANISH_NICARAGUA = 19;
        public const short SUBLANG_SPANISH_PUERTO_RICO = 20;
        public const short SUBLANG_SWEDISH = 1;
        public const short SUBLANG_SWEDISH_FINLAND = 2;
        public const short SUBLANG_URDU_PAKISTAN = 1;
        public const short SUBLANG_URDU_INDIA = 2;
        public const short SUBLANG_UZBEK_LATIN = 1;
        public const short SUBLANG_UZBEK_CYRILLIC = 2;
        /// <summary>
        /// Equals 0xFFFFF and keeps the low 20 bits of an LCID: the 16-bit LANGID plus the 4-bit
        /// sort ID that SortIdFromLcid reads.
        /// </summary>
        public const int NLS_VALID_LOCALE_MASK = 1048575;
        public const short SORT_DEFAULT = 0;
        public const short SORT_JAPANESE_XJIS = 0;
        public const short SORT_JAPANESE_UNICODE = 1;
        public const short SORT_CHINESE_BIG5 = 0;
        public const short SORT_CHINESE_PRCP = 0;
        public const short SORT_CHINESE_UNICODE = 1;
        public const short SORT_CHINESE_PRC = 2;
        public const short SORT_KOREAN_KSC = 0;
        public const short SORT_KOREAN_UNICODE = 1;
        public const short SORT_GERMAN_PHONE_BOOK = 1;
        public const short SORT_HUNGARIAN_DEFAULT = 0;
        public const short SORT_HUNGARIAN_TECHNICAL = 1;
        public const short SORT_GEORGIAN_TRADITIONAL = 0;
        public const short SORT_GEORGIAN_MODERN = 1;
        public const short LANG_SYSTEM_DEFAULT = 40;
        public const short LANG_USER_DEFAULT = 20;
        public const short LOCALE_SYSTEM_DEFAULT = 40;
        public const short LOCALE_USER_DEFAULT = 20;
        public const short LOCALE_NEUTRAL = 0;
        /// <summary>
        /// GDI character-set codes. CharSetOfLid returns these; ANSI_CHARSET is 0, which is also
        /// the value for any language it does not list.
        /// </summary>
        public const short ANSI_CHARSET = 0;
        public const short SHIFTJIS_CHARSET = 128;
        public const short CHINESEBIG5_CHARSET = 136;
        public const short HANGEUL_CHARSET = 129;
        public const short GB2312_CHARSET = 134;
        public const short DEFAULT_CHARSET = 1;
        public const short SYMBOL_CHARSET = 2;
        public const short OEM_CHARSET = 255;
        public const short JOHAB_CHARSET = 130;
        public const short HEBREW_CHARSET = 177;
        public const short ARABIC_CHARSET = 178;
        public const short GREEK_CHARSET = 161;
        public const short TURKISH_CHARSET = 162;
        public const short VIETNAMESE_CHARSET = 163;
        public const short THAI_CHARSET = 222;
        public const short EASTEUROPE_CHARSET = 238;
        public const short RUSSIAN_CHARSET = 204;
        public const short MAC_CHARSET = 77;
        public const short BALTIC_CHARSET = 186;
        /// <summary>
        /// Full LANGIDs used as case labels in CharSetOfLid. LidUnknown is 65535 (0xFFFF), and
        /// LangIdFromLcid also uses it as the mask that keeps an LCID's low 16 bits.
        /// LidDutchPreferred is 19, a bare primary ID rather than a full LANGID.
        /// </summary>
        public const int LidUnknown = 65535;
        public const short LidNone = 0;
        public const short LidNoProof = 1024;
        public const short LidArabic = 1025;
        public const short LidDanish = 1030;
        public const short LidGerman = 1031;
        public const short LidSwissGerman = 2055;
        public const short LidAmerican = 1033;
        public const short LidBritish = 2057;
        public const short LidAustralian = 3081;
        public const short LidSpanish = 1034;
        public const short LidFinnish = 1035;
        public const short LidFrench = 1036;
        public const short LidFrenchCanadian = 3084;
        public const short LidHebrew = 1037;
        public const short LidItalian = 1040;
        public const short LidDutch = 1043;
        public const short LidDutchPreferred = 19;
        public const short LidDutchBelgian = 2067;
        public const short LidNorskBokmal = 1044;
        public const short LidNorskNynorsk = 2068;
        public const short LidPortBrazil = 1046;
        public const short LidPortIberian = 2070;
        public const short LidSwedish = 1053;
        public const short LidCatalan = 1027;
        public const short LidRussian = 1049;
        public const short LidCzech = 1029;
        public const short LidHungarian = 1038;
        public const short LidPolish = 1045;
        public const short LidJapanese = 1041;
        public const short LidKorean = 1042;
        public const short LidTaiwan = 1028;
        public const short LidChina = 2052;
        public const short LidTurkish = 1055;
        public const short LidGreek = 1032;
        public const short LidBasque = 1069;
        public const short LidSlovenian = 1060;
        public const short LidMalaysian = 1086;
        public const short LidAfrikaans = 1078;
        public const short LidBulgarian = 1026;
        public const short LidCroatian = 1050;
        public const short LidEstonian = 1061;
        public const short LidLatvian = 1062;
        public const short LidLithuanian = 1063;
        public const short LidMacedonian = 1071;
        public const short LidRomanian = 1048;
        public const short LidSerbianCyrillic = 3098;
        public const short LidSerbianLatin = 2074;
        public const short LidByelorussian = 1059;
        public const short LidSlovak = 1051;
        public const short LidUkrainian = 1058;
        public const short LidIcelandic = 1039;
        public const short LidVietnamese = 1066;
        public const short LidThai = 1054;

        /// <summary>
        /// Wrapped by get_inifile. Windows copies the value into the StringBuilder and returns the
        /// number of characters copied.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, UInt32 nSize, string lpFileName);

        /// <summary>
        /// ANSI overload taking a string buffer. Win_SysWOWdir calls the char[] overload declared
        /// above instead.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetSystemWow64DirectoryA", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int GetSystemWow64Directory(string lpBuffer, int uSize);

        /// <summary>
        /// Exposes GetUserDefaultLCID under a shorter name. GetPLId, GetLId and CharSetOfLid read
        /// the user locale through it.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetUserDefaultLCID", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int GetUserDefLCID();

        /// <summary>
        /// Returns the system-wide default locale rather than the current user's.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetSystemDefaultLCID", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int GetSystemDefLCID();

        /// <summary>
        /// Written by HWType from the result of check_systemtype.
        /// </summary>
        public static bool tablet_system;

        public static string Win_Sys64dir;
        public static string Win_Dir;
        public static string Win_Dir_V;
        public static string Win_Sysdir;
        public static string User_Def_Lang_ID;
        public static string User_Lang;
        public static string User_Lang_ID;
        public static string User_Os;
        public static string User_Type;
        public static string User_Ver;
        public static string User_LastDate;
        public static string User_Giljabi_Model;
        public static string User_Giljabi_SubModel;
        public static string User_Giljabi_Subsys;
        public static string User_Giljabi_Ver;
        public static string User_Get_Option;
        public static string User_Get_Option_Date;
        public static string User_Get_Option_Time;
        public static string User_Get_Option_Opt;
        public static string User_Current_Ing;
        public static string User_Later_Frm;
        public static bool User_Update_Reboot;
        public static string User_Process_Current;
        public static short User_Install_Total_Count;
        public static bool Declined_ClickCheck;
        public static short User_Total_Install_Answer;
        public static bool User_Process_Pause;
        public static string User_Msg_Click;
        public static bool Total_Download_Cancel;
        public static string First_User_Process_Current;
        public static string User_Download_ErrStr;
        public static bool User_Download_OK_Check;
        public static string User_Temp_Dir;
        public static bool User_Priority_Run_Check;
        public static string win_lang;

        /// <summary>
        /// Returns the WOW64 system directory path, or an empty string when Windows reports none.
        /// g_Get_OSMainVersion uses this as its 64-bit test for NT 6.x.
        /// </summary>
        public static string Win_SysWOWdir()
        {
            string strBuffer;

            // Makes a 128-character buffer to match the size passed to the native call below.
            strBuffer = Strings.Space(128);
            int iRet;
            // A char array is written back by the native call, whereas a string is passed as a
            // copy.
            char[] buffer = strBuffer.ToCharArray();
            iRet = GetSystemWow64Directory(buffer, 128);
            // The return value is the number of characters written, so only the path is kept and
            // the space padding dropped. On a 32-bit system the call returns 0, which
            // yields an empty string; g_Get_OSMainVersion treats that empty result as "not
            // 64-bit".
            return new string(buffer, 0, iRet);

        }

        /// <summary>
        /// Returns only the number from the service-pack text. "Service Pack 3" splits on spaces
        /// into "Service", "Pack", "3", and element 2 is "3". Any text with fewer than three
        /// space-separated parts, including an empty one, throws IndexOutOfRangeException, which is
        /// caught and turned into an empty string.
        /// </summary>
        public static string getOSServicePack()
        {
            var os = System.Environment.OSVersion;
            try
            {
                string[] ServicePack;
                ServicePack = Microsoft.VisualBasic.Strings.Split(os.ServicePack, " ");
                return ServicePack[2];
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the OS full name through the Visual Basic Computer.Info helper on each call;
        /// unlike g_Get_OSVersion, nothing is cached.
        /// </summary>
        public string getOSFullName()
        {
            return (new Microsoft.VisualBasic.Devices.Computer()).Info.OSFullName;
          
        }

        /// <summary>
        /// Cache for g_Get_OSVersion, where an empty string means not yet computed. Because it is
        /// public, setting it back to "" forces the next call to work the result out again.
        /// </summary>
        public static string osVersion = "";
        /// <summary>
        /// Cache for get_OSSKU, where -1 means not yet read from WMI.
        /// </summary>
        private static int ossku = -1;

        /// <summary>
        /// Builds a short code of the form base, then edition, then service pack: "XP-HOME-SP2",
        /// "VS-ENT64-SP1", "W7-PRO-SP0". Windows 8 is just "W8". On 64-bit Vista and Windows 7 the
        /// "64" goes on the edition, not the base. The first result is kept in osVersion and
        /// returned by every later call.
        /// </summary>
        public string g_Get_OSVersion()
        {
            // The cache check comes first, so none of the WMI queries below run again once a
            // result exists.
            if( osVersion != "" )
            {
                return osVersion;
            }
            string WV;
            string WinOSName = "";
            string OSSP = "";
            short I_Major = 0;
            short I_Minor = 0;
            string Platform = "";
            
            // Default code. It is kept for any platform name not matched below, including "Windows
            // 95", "Windows XP64" without a match, and the empty name g_Get_OSMainVersion sets
            // when it fails.
            WV = "XP";

            //OS
            g_Get_OSMainVersion(ref I_Major, ref I_Minor, ref Platform);
            // Platform is filled only by g_Get_OSMainVersion. Its exact spellings, such as
            // "Windows 764" for 64-bit Windows 7, must match these case labels.
            switch (Platform)
            {
                case "Windows ME":
                    WV = "ME";
                    break;
                case "Windows 98SE":
                    WV = "98";
                    break;
                case "Windows 98":
                    WV = "98";
                    break;
                case "Windows 2000":
                    WV = "2K";
                    break;
                case "Windows XP":
                    WinOSName = new Microsoft.VisualBasic.Devices.Computer().Info.OSFullName;
                    OSSP = getOSServicePack();
                    // IndexOf returns -1 when the text is absent, so adding 1 makes the test a
                    // plain "contains". Any XP full name without "Windows XP Home Edition" is
                    // reported as professional.
                    if (WinOSName.IndexOf( "Windows XP Home Edition") + 1 > 0)
                    {
                        WV = "XP-HOME";
                    }
                    else
                    {
                        WV = "XP-PRO";
                    }
                    // A service pack of "" (none or unreadable) or "0" both give "-SP0", so every
                    // XP, Vista and Windows 7 code ends with an SP part.
                    if (OSSP != "" && OSSP != "0")
                    {
                        WV = WV + "-SP" + OSSP;
                    }
                    else
                    {
                        WV = WV + "-SP0";
                    }
                    break;
                case "Windows XP64":
                    WinOSName = new Microsoft.VisualBasic.Devices.Computer().Info.OSFullName;
                    OSSP = getOSServicePack();
                    if (WinOSName.IndexOf("Windows XP Home 64 Edition") + 1 > 0)
                    {
                        WV = "XP-HOME64";
                    }
                    else
                    {
                        WV = "XP-PRO64";
                    }
                    if (OSSP != "" && OSSP != "0")
                    {
                        WV = WV + "-SP" + OSSP;
                    }
                    else
                    {
                        WV = WV + "-SP0";
                    }
                    break;

                // For 32-bit Vista, the edition comes only from the numeric SKU. A SKU not listed
                // here adds no edition part, giving codes such as "VS-SP1".
                case "Windows VS":
                    {
                        // OS Version
                        WV = "VS";

                        // The SKU is read once per process and cached by get_OSSKU. If the WMI
                        // query yields no rows, int.Parse throws out of this method and osVersion
                        // stays empty.
                        var osSku = get_OSSKU();
                        switch (osSku)
                        {
                            case 0x6:  // Business
                            case 0x10:  // Business
                                WV = WV + "-BUS";
                                break;
                            case 0x4:  // Enterprise
                                WV = WV + "-ENT";
                                break;
                            case 0x3:  // Home Premium
                                WV = WV + "-HOMP";
                                break;
                            case 0x1:  // Ultimate
                                WV = WV + "-ULT";
                                break;
                            case 0x2:  // Home Basic
                            case 0x5:  // Home Basic
                                WV = WV + "-HOMB";
                                break;
                            case 0xB:  // Starter 
                                WV = WV + "-STA";
                                break;
                        }

                        //SP
                        OSSP = getOSServicePack();
                        if (OSSP != "" && OSSP != "0")
                        {
                            WV = WV + "-SP" + OSSP;
                        }
                        else
                        {
                            WV = WV + "-SP0";
                        }

                    }
                    break;

                // Same SKU table as 32-bit Vista, with "64" added to each edition, so 64-bit
                // Enterprise with SP2 becomes "VS-ENT64-SP2".
                case "Windows VS64":
                    {
                        WV = "VS";

                        var osSku = get_OSSKU();
                        switch (osSku)
                        {
                            case 0x6:  // Business
                            case 0x10:  // Business
                                WV = WV + "-BUS64";
                                break;
                            case 0x4:  // Enterprise
                                WV = WV + "-ENT64";
                                break;
                            case 0x3:  // Home Premium
                                WV = WV + "-HOMP64";
                                break;
                            case 0x1:  // Ultimate
                                WV = WV + "-ULT64";
                                break;
                            case 0x2:  // Home Basic
                            case 0x5:  // Home Basic
                                WV = WV + "-HOMB64";
                                break;
                            case 0xB:  // Starter
                                WV = WV + "-STA64";
                                break;
                        }
                        //SP
                        OSSP = getOSServicePack();
                        if (OSSP != "" && OSSP != "0")
                        {
                            WV = WV + "-SP" + OSSP;
                        }
                        else
                        {
                            WV = WV + "-SP0";
                        }

                    }
                    break;

                // Windows 7 adds Professional (0x30) to the SKU table. Any other SKU falls back to
                // reading the edition from the WMI OS caption.
                case "Windows 7":
                    {
                        WV = "W7";

                        var osSku = get_OSSKU();
                        switch (osSku)
                        {
                            case 0x5:
                            // Home Basic
                            case 0x2:  // Home Basic
                                WV = WV + "-HOMB";
                                break;
                            case 0x1:  // Ultimate
                                WV = WV + "-ULT";
                                break;
                            case 0x3:  // Home Premium
                                WV = WV + "-HOMP";
                                break;
                            case 0x4:  // Enterprise
                                WV = WV + "-ENT";
                                break;
                            case 0x0B:  // Starter
                                WV = WV + "-STA";
                                break;

                            case 0x0030:  //Professional
                                WV = WV + "-PRO";
                                break;

                            case 0x0006:  //Business
                            case 0x0010:  //Business
                                WV = WV + "-BUS";
                                break;
                            // Takes the caption of the last Win32_OperatingSystem row; with no
                            // rows the caption stays empty and no edition is added.
                            default:
                                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_operatingsystem");
                                string caption = "";
                                foreach (ManagementObject row in searcher.Get())
                                {
                                    caption = row["caption"].ToString();
                                }

                                // The checks run in order and the first match wins. "enter"
                                // matches "Enterprise" as a substring. A caption matching none of
                                // these words leaves only "W7" before the service-pack part.
                                if (caption.ToLowerInvariant().Contains("business"))
                                    WV = WV + "-BUS";
                                else if (caption.ToLowerInvariant().Contains("enter"))
                                    WV = WV + "-ENT";
                                else if (caption.ToLowerInvariant().Contains("home premium"))
                                    WV = WV + "-HOMP";
                                else if (caption.ToLowerInvariant().Contains("ultimate"))
                                    WV = WV + "-ULT";
                                else if (caption.ToLowerInvariant().Contains("home basic"))
                                    WV = WV + "-HOMB";
                                else if (caption.ToLowerInvariant().Contains("starter"))
                                    WV = WV + "-STA";
                                break;
                        }

                        //SP
                        OSSP = getOSServicePack();
                        if (OSSP != "" && OSSP != "0")
                        {
                            WV = WV + "-SP" + OSSP;
                        }
                        else
                        {
                            WV = WV + "-SP0";
                        }

                    }
                    break;

                // Mirrors the 32-bit Windows 7 branch, with "64" added to every edition, including
                // the caption fallback; for example, SKU 0x30 with no service pack gives
                // "W7-PRO64-SP0".
                case "Windows 764":
                    {
                        WV = "W7";

                        var osSku = get_OSSKU();
                        switch (osSku)
                        {
                            case 0x5:
                            // Home Basic
                            case 0x2:  // Home Basic
                                WV = WV + "-HOMB64";
                                break;
                            case 0x1:  // Ultimate
                                WV = WV + "-ULT64";
                                break;
                            case 0x3:  // Home Premium
                                WV = WV + "-HOMP64";
                                break;
                            case 0x4:  // Enterprise
                                WV = WV + "-ENT64";
                                break;
                            case 0x0B:  // Starter
                                WV = WV + "-STA64";
                                break;

                            case 0x0030:  //Professional
                                WV = WV + "-PRO64";
                                break;

                            case 0x0006:  //Business
                            case 0x0010:  //Business
                                WV = WV + "-BUS64";
                                break;
                            default:
                                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_operatingsystem");
                                string caption = "";
                                foreach (ManagementObject row in searcher.Get())
                                {
                                    caption = row["caption"].ToString();
                                }

                                if (caption.ToLowerInvariant().Contains("business"))
                                    WV = WV + "-BUS64";
                                else if (caption.ToLowerInvariant().Contains("enter"))
                                    WV = WV + "-ENT64";
                                else if (caption.ToLowerInvariant().Contains("home premium"))
                                    WV = WV + "-HOMP64";
                                else if (caption.ToLowerInvariant().Contains("ultimate"))
                                    WV = WV + "-ULT64";
                                else if (caption.ToLowerInvariant().Contains("home basic"))
                                    WV = WV + "-HOMB64";
                                else if (caption.ToLowerInvariant().Contains("starter"))
                                    WV = WV + "-STA64";
                                break;
                        }

                        //SP
                        OSSP = getOSServicePack();
                        if (OSSP != "" && OSSP != "0")
                        {
                            WV = WV + "-SP" + OSSP;
                        }
                        else
                        {
                            WV = WV + "-SP0";
                        }

                    }
                    break;

                // Windows 8, 32-bit or 64-bit, is reported as "W8" with no edition, bitness or
                // service-pack part.
                case "Windows 8":
                case "Windows 864":
                    {
                        WV = "W8";
                        break;
                    }
            }

            // The cache is written only here, after a case has completed, so an exception earlier
            // in the method leaves osVersion empty for the next call.
            osVersion = WV;
            return WV;
        }

        /// <summary>
        /// Returns the operating-system SKU number from WMI. Once the first read succeeds, the
        /// value stays cached in ossku for the rest of the process.
        /// </summary>
        public static int get_OSSKU()
        {
            // Any value other than -1 counts as already read, including 0.
            if (ossku != -1)
            {
                return ossku;
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_operatingsystem");
            string sku = "";

            // Only the last row's value survives. If there are no rows, sku stays empty and
            // int.Parse throws, which is not caught here.
            foreach (ManagementObject row in searcher.Get())
            {
                sku = row["operatingsystemsku"].ToString();
            }
            // The WMI property text is parsed as a decimal integer, for example "48" gives 48,
            // which g_Get_OSVersion matches as 0x30.
            ossku = int.Parse(sku);
            return ossku;
        }

        /// <summary>
        /// Reports the version through the ref parameters and names the platform for
        /// g_Get_OSVersion's switch. For NT 6.x, 64-bit status comes from Win_SysWOWdir. If no
        /// branch matches, for example NT major 6 minor 3 or major 10, strPlatform keeps the value
        /// the caller passed in. Major and minor are still set.
        /// </summary>
        public static void g_Get_OSMainVersion(ref short intMajor, ref short intMinor, ref string strPlatform)
        {
            var os = System.Environment.OSVersion;
            try
            {
                // Major and minor are narrowed to short so they can be passed back through the
                // short ref parameters.
                intMajor = (short)os.Version.Major;
                intMinor = (short)os.Version.Minor;
                // The PlatformID enum is cast to short so the case labels can compare plain
                // numbers.
                switch ((short)os.Platform)
                {
                    case (short)PlatformID.Win32S:
                        strPlatform = "Windows " + intMajor + "." + intMinor;
                        break;
                    case (short)PlatformID.Win32Windows:
                        // On the Win32Windows platform, minor 10 is Windows 98 and minor 90 is
                        // Windows ME; any other minor, including 0, is named Windows 95.
                        if (intMinor == 10)
                        {
                            strPlatform = "Windows 98";
                        }
                        else if (intMinor == 90)
                        {
                            strPlatform = "Windows ME";
                        }
                        else
                        {
                            strPlatform = "Windows 95";
                        }
                        break;
                    case (short)PlatformID.Win32NT:
                        switch (intMajor)
                        {
                            // NT 5.0 is Windows 2000 and 5.1 is XP. Any minor of 2 or more is
                            // named "Windows XP64" without a bitness check.
                            case 5:
                                if (intMinor == 0)
                                {
                                    strPlatform = "Windows 2000";
                                }
                                else if (intMinor == 1)
                                {
                                    strPlatform = "Windows XP";
                                }
                                else if(intMinor >= 2 )
                                {
                                    strPlatform = "Windows XP64";
                                }
                                break;

                            // NT 6.0, 6.1 and 6.2 map to Vista, 7 and 8. The WOW64 check picks the
                            // 64-bit spelling: 6.1 on a 64-bit system gives "Windows 764".
                            case 6:
                                // Win_SysWOWdir returns an empty string when no WOW64 directory
                                // exists, so a non-empty path is taken to mean 64-bit Windows.
                                if (Win_SysWOWdir() != "")
                                {
                                    if (intMinor == 0)
                                    {
                                        strPlatform = "Windows VS64";
                                    }
                                    else if (intMinor == 1)
                                    {
                                        strPlatform = "Windows 764";
                                    }
                                    else if (intMinor == 2)
                                    {
                                        strPlatform = "Windows 864";
                                    }
                                }
                                else
                                {
                                    if (intMinor == 0)
                                    {
                                        strPlatform = "Windows VS";
                                    }
                                    else if (intMinor == 1)
                                    {
                                        strPlatform = "Windows 7";
                                    }
                                    else if (intMinor == 2)
                                    {
                                        strPlatform = "Windows 8";
                                    }
                                }
                                break;

                        }
                        break;
                }
            }
            catch (System.Exception)
            {
                // Any exception while reading the version clears the platform name.
                // g_Get_OSVersion then keeps its "XP" default for that name.
                strPlatform = "";
            }
        }

        /// <summary>
        /// Takes the LCID of the default keyboard input language, not the user locale that
        /// GetUserDefLCID returns. The two can differ when the keyboard layout's culture is not the
        /// same as the regional settings.
        /// </summary>
        public static int g_Get_UserDefLCID()
        {
            var sysLang = InputLanguage.DefaultInputLanguage;
            return sysLang.Culture.LCID;
        }

        /// <summary>
        /// Returns the trimmed WindowsDirectory value of the last Win32_OperatingSystem row, or an
        /// empty string if WMI returns no rows.
        /// </summary>
        public static string g_Get_WindowsDir()
        {
            string windowsDir;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

            windowsDir = "";
            foreach (ManagementObject row in searcher.Get())
            {
                windowsDir = Strings.Trim(row["windowsdirectory"].ToString());
            }
            return windowsDir;
        }

        /// <summary>
        /// Returns the Program Files folder that the Visual Basic SpecialDirectories helper
        /// reports.
        /// </summary>
        public static string g_Get_ProgramDir()
        {
            return new Microsoft.VisualBasic.Devices.ServerComputer().FileSystem.SpecialDirectories.ProgramFiles;
        }

        /// <summary>
        /// Returns the system directory as reported by the .NET Environment class.
        /// </summary>
        public static string g_Get_SystemDir()
        {
            return System.Environment.SystemDirectory;
        }

        public static string Get_Language_Change()
        {
            string language;
            // The UI culture LCID is compared against LidKorean (1042). Any other culture gives
            // "english", and the result is always lowercase.
            if (new Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase().UICulture.LCID == LidKorean)
            {
                language = "Korean";
            }
            else
            {
                language = "English";
            }
            return language.ToLowerInvariant();
        }

        /// <summary>
        /// Asks the local WMI service to restart Windows. The result is true as soon as Reboot has
        /// been invoked on the first Win32_OperatingSystem instance, and false only when the query
        /// returns no instance.
        /// </summary>
        public static bool g_RebootSystem()
        {
            // Reboot takes no input parameters, so an empty argument array is passed.
            string[] line = { };
            ConnectionOptions oConn = new ConnectionOptions();
            // Impersonation and EnablePrivileges let WMI turn on the caller's shutdown privilege
            // for the Reboot call. This only works if the account holds that privilege.
            oConn.Impersonation = System.Management.ImpersonationLevel.Impersonate;
            oConn.EnablePrivileges = true;
            ManagementScope mgmtScope = new ManagementScope(@"\\localhost\root\cimv2", oConn);
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgmtScope, query);
            ManagementObjectCollection resultCollection = searcher.Get();
            // The method returns inside the loop, so at most one instance is rebooted.
            foreach (ManagementObject queryObj in resultCollection)
            {
                queryObj.InvokeMethod("Reboot", line);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs a LANGID as sublanguage times 1024 plus primary. For example,
        /// MakeLangId(LANG_ENGLISH, SUBLANG_ENGLISH_UK) is 2 * 1024 = 2048, OR 9, giving 2057,
        /// equal to LCID_ENGLISH_UK. The OR assumes lgidPrimary fits in 10 bits.
        /// </summary>
        public static int MakeLangId(int lgidPrimary, int lgidSub)
        {
            return LLeftShift(lgidSub, 10) | lgidPrimary;
        }

        /// <summary>
        /// Keeps the low 10 bits. 2057 &amp; 0x3FF = 9, and 1042 &amp; 0x3FF = 18, which is
        /// LANG_KOREAN.
        /// </summary>
        public static long PrimaryLangId(long lgid)
        {
            return lgid & 0x3FF;
        }

        /// <summary>
        /// Divides by 1024 with integer truncation: 2057 gives 2. Any bits above the LANGID are not
        /// masked off first, so pass a LANGID rather than a full LCID.
        /// </summary>
        public static int SubLangId(int lgid)
        {
            return LRightShift(lgid, 10);
        }

        /// <summary>
        /// Masks to 20 bits, then divides by 65536 to read bits 16 to 19. A plain LCID such as 2057
        /// has sort ID 0.
        /// </summary>
        public static int SortIdFromLcid(int lcid)
        {
            return LRightShift(lcid & NLS_VALID_LOCALE_MASK, 16);
        }

        /// <summary>
        /// Keeps the low 16 bits, dropping sort information: an LCID of 0x20804 gives 0x0804, which
        /// is 2052.
        /// </summary>
        public static int LangIdFromLcid(int lcid)
        {
            return lcid & LidUnknown;
        }

        /// <summary>
        /// Shifts by multiplying with a power of two in double arithmetic and casting back to int.
        /// LLeftShift(2, 10) = 2048.
        /// </summary>
        public static int LLeftShift(int lNum, int lShift)
        {
            return (int)(lNum * System.Math.Pow(2, lShift));
        }

        /// <summary>
        /// Shifts by dividing with a power of two. The cast truncates toward zero, so negative
        /// inputs do not match the &gt;&gt; operator: -1 gives 0 here but -1 with &gt;&gt; gives
        /// -1.
        /// </summary>
        public static int LRightShift(int lNum, int lShift)
        {
            return (int)(lNum / System.Math.Pow(2, lShift));
        }

        /// <summary>
        /// Returns the primary language of the user locale, for example a user LCID of 1042 gives
        /// 18.
        /// </summary>
        public static long GetPLId()
        {
            return PrimaryLangId(LangIdFromLcid(GetUserDefLCID()));
        }

        /// <summary>
        /// Returns the user locale's 16-bit LANGID, for example 2057 for UK English.
        /// </summary>
        public static int GetLId()
        {
            return LangIdFromLcid(GetUserDefLCID());
        }

        /// <summary>
        /// Maps the LANGID part of an LCID to a GDI character-set code. For example, 1049 (Russian)
        /// gives RUSSIAN_CHARSET, 204. Languages without a case label fall through to the initial
        /// 0, which equals ANSI_CHARSET.
        /// </summary>
        public static int CharSetOfLid(int lcid)
        {
            int returnCharSet = 0;
            int Lid = LangIdFromLcid(lcid);
            //if the new languages are selected, hen use the windows language's character set 
            //when target system's language is English, this is not change here
            if (Lid == LidAmerican)
                Lid = LangIdFromLcid(GetUserDefLCID());
            // Cases are LANGID values; 65535 (LidUnknown) is reachable because LangIdFromLcid
            // keeps all 16 low bits. If the user locale is also US English after the substitution
            // above, the result is still ANSI.
            switch (Lid)
            {
                case LidNone:
                case LidBritish:
                case LidAmerican:
                case LidAustralian:
                case LidSpanish:
                case LidFrench:
                case LidFrenchCanadian:
                case LidDanish:
                case LidGerman:
                case LidSwissGerman:
                case LidDutch:
                case LidDutchPreferred:
                case LidDutchBelgian:
                case LidFinnish:
                case LidItalian:
                case LidNorskBokmal:
                case LidNorskNynorsk:
                case LidPortBrazil:
                case LidPortIberian:
                case LidSwedish:
                case LidCatalan:
                case LidBasque:
                case LidAfrikaans:
                case LidMalaysian:
                case LidIcelandic:
                    returnCharSet = ANSI_CHARSET;
                    break;
                case LidEstonian:
                case LidLatvian:
                case LidLithuanian:
                    returnCharSet = BALTIC_CHARSET;
                    break;
                case LidArabic:
                    returnCharSet = ARABIC_CHARSET;
                    break;
                case LidHebrew:
                    returnCharSet = HEBREW_CHARSET;
                    break;
                case LidRussian:
                case LidBulgarian:
                case LidSerbianCyrillic:
                case LidByelorussian:
                case LidUkrainian:
                    returnCharSet = RUSSIAN_CHARSET;
                    break;
                case LidCroatian:
                case LidMacedonian:
                case LidSerbianLatin:
                case LidRomanian:
                case LidCzech:
                case LidHungarian:
                case LidPolish:
                case LidSlovenian:
                case LidSlovak:
                    returnCharSet = EASTEUROPE_CHARSET;
                    break;
                case LidTurkish:
                    returnCharSet = TURKISH_CHARSET;
                    break;
                case LidGreek:
                    returnCharSet = GREEK_CHARSET;
                    break;
                case LidJapanese:
                    returnCharSet = SHIFTJIS_CHARSET;
                    break;
                case LidKorean:
                    returnCharSet = HANGEUL_CHARSET;
                    break;
                case LidChina:
                    returnCharSet = GB2312_CHARSET;
                    break;
                case LidTaiwan:
                    returnCharSet = CHINESEBIG5_CHARSET;
                    break;
                case LidVietnamese:
                    returnCharSet = VIETNAMESE_CHARSET;
                    break;
                case LidNoProof:
                case LidUnknown:
                    returnCharSet = DEFAULT_CHARSET;
                    break;
                default:
                    break;
            }
            return returnCharSet;
        }

        /// <summary>
        /// Returns the manufacturer of the last Win32_ComputerSystem row, or an empty string when
        /// WMI returns none.
        /// </summary>
        public static string getManufacturer()
        {
            string result;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");

            result = "";

            foreach (ManagementObject reg in searcher.Get())
            {
                result = reg["manufacturer"].ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns the model of the last Win32_ComputerSystem row, or an empty string when WMI
        /// returns none.
        /// </summary>
        public string getModel()
        {
            string model;
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            model = "";
            foreach (ManagementObject reg in searcher.Get())
            {
                model = reg["model"].ToString();
            }

            return model;
        }

        /// <summary>
        /// Calls g_Get_OSVersion, which fills the static osVersion cache as a side effect; the
        /// answer starts as false and is set true only inside the loops.
        /// </summary>
        private bool check_systemtype()
        {
            int tmp;
            string tablet_check_value;
            long gST;
            string tmp_osv = "";

            tablet_check_value = string.Empty;
            gST = 0;

            var result = false;
            tmp_osv = g_Get_OSVersion();

            switch (tmp_osv)
            {
                case "Windows XP":
                case "Windows XP64":
                    //T Detect SM_TABLETPC
                    gST = GetSystemMetrics(SM_TABLETPC);
                    break;
                case "Windows VS":
                case "Windows VS64":
                    string winDir = g_Get_WindowsDir();
                    for (tmp = 0; tmp <= 99; tmp++)
                    {
                        tablet_check_value = tablet_check_value.ToUpperInvariant();
                        if (string.Compare(tablet_check_value, "ACPI\\LTS0001") == 0)
                        {
                            result = true;
                        }
                        else if (tablet_check_value.Trim() == "")
                        {
                            break;
                        }
                    }

                    // required for Desktop
                    for (tmp = 0; tmp <= 99; tmp++)
                    {
                        tablet_check_value = tablet_check_value.ToUpperInvariant();
                        if (string.Compare(tablet_check_value, "ACPI\\LTS0001") == 0)
                        {
                            result = true;
                        }
                        else if (tablet_check_value.Trim() == "")
                        {
                            break;
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Runs check_systemtype first and stores its answer in the static tablet_system before
        /// choosing the one-letter hardware code.
        /// </summary>
        public string HWType()
        {
            string hwType;
            var i = 0;
            tablet_system = check_systemtype();
            if (i == 1)
            {
                if (tablet_system == true)
                {
                    hwType = "t";
                }
                else
                {
                    hwType = "n";
                }
            }
            else
            {
                hwType = "d";
            }

            return hwType;
        }

        /// <summary>
        /// Tests whether item_str matches any comma-separated entry of arr_str, ignoring case
        /// through ToUpperInvariant. With p_cnt &gt; 0 only the first p_cnt characters are
        /// compared: item "KB123456" with list "kb12,xx" and p_cnt 4 matches, because both sides
        /// become "KB12". Strings.Left returns the whole string when it is shorter than p_cnt.
        /// </summary>
        public static bool ItemInArray(string item_str, string arr_str, int p_cnt)
        {
            string[] arr;
            var found = false;
            // Split returns at most 100 parts. Anything after the 99th comma stays joined in the
            // last part, so entries past that point cannot be matched on their own. Spaces around
            // commas are kept, so " b" does not equal "b".
            arr = Microsoft.VisualBasic.Strings.Split(arr_str, ",", 100, Microsoft.VisualBasic.CompareMethod.Text);
            for (int i = 0; i <= arr.Length - 1; i++)
            {
                // A zero or negative p_cnt means whole-string comparison.
                if (p_cnt > 0)
                {
                    if (Microsoft.VisualBasic.Strings.Left(item_str, p_cnt).ToUpperInvariant() == Microsoft.VisualBasic.Strings.Left(arr[i], p_cnt).ToUpperInvariant())
                    {
                        found = true;
                        break;
                    }
                }
                else
                {
                    if (item_str.ToUpperInvariant() == arr[i].ToUpperInvariant())
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Reads key sec_2 from section sec_1 of the INI file fname. A missing file, section or key
        /// gives an empty string, because that is the default passed in.
        /// </summary>
        public static string get_inifile(string sec_1, string sec_2, string fname)
        {
            var strResult = new System.Text.StringBuilder(128);
            // The buffer holds 128 characters including the terminating null, so Windows cuts
            // longer values to 127 characters.
            GetPrivateProfileString(sec_1, sec_2, "", strResult, 128, fname);
            return strResult.ToString();
        }

        /// <summary>
        /// Maps the current UI culture to one of a fixed set of culture names, falling back to
        /// "en-US". Only full culture names match, so a neutral culture such as "ko" also gets
        /// "en-US".
        /// </summary>
        public string g_Get_UserSelectedLanguage()
        {
            string strSysLang;
            string strSysUpperLang;
            strSysLang = "en-US";

            // The name is uppercased so the case labels match no matter how the culture name is
            // cased.
            strSysUpperLang = System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpperInvariant();

            // The case labels rewrite the name into the usual mixed case, such as "KO-KR" to
            // "ko-KR".
            switch (strSysUpperLang)
            {
                case "KO-KR":
                    strSysLang = "ko-KR";
                    break;
                case "PT-BR":
                    strSysLang = "pt-BR";
                    break;
                case "PT-PT":
                    strSysLang = "pt-PT";
                    break;
                case "DA-DK":
                    strSysLang = "da-DK";
                    break;
                case "DE-DE":
                    strSysLang = "de-DE";
                    break;
                case "ES-ES":
                    strSysLang = "es-ES";
                    break;
                case "FI-FI":
                    strSysLang = "fi-FI";
                    break;
                case "FR-FR":
                    strSysLang = "fr-FR";
                    break;
                case "NB-NO":
                    strSysLang = "nb-NO";
                    break;
                case "SV-SE":
                    strSysLang = "sv-SE";
                    break;
                case "TR-TR":
                    strSysLang = "tr-TR";
                    break;
                case "ZH-CN":
                    strSysLang = "zh-CN";
                    break;
                case "ZH-TW":
                    strSysLang = "zh-TW";
                    break;
                case "CS-CZ":
                    strSysLang = "cs-CZ";
                    break;
                case "NL-NL":
                    strSysLang = "nl-NL";
                    break;
                case "EL-GR":
                    strSysLang = "el-GR";
                    break;
                case "HU-HU":
                    strSysLang = "hu-HU";
                    break;
                case "IT-IT":
                    strSysLang = "it-IT";
                    break;
                case "JA-JP":
                    strSysLang = "ja-JP";
                    break;
                case "PL-PL":
                    strSysLang = "pl-PL";
                    break;
                // Russian and Thai are returned in the uppercase form "RU-RU" and "TH-TH", so
                // callers comparing with case sensitivity must use those spellings.
                case "RU-RU":
                    strSysLang = "RU-RU";
                    break;
                case "TH-TH":
                    strSysLang = "TH-TH";
                    break;
                default:
                    strSysLang = "en-US";
                    break;
            }
            return strSysLang;
        }
    }
}
