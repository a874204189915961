/*
 * Keeps the program's per-user settings in one shared instance and stores them as an XML file in a
 * per-user folder under the common application data directory. The private constructor sets
 * defaults, adds a renderer entry for the built-in local player, then calls LoadSettings, which
 * overlays whatever the file holds. A missing or unreadable file is replaced by SaveSettings,
 * which writes the values in memory. Callers change properties through Instance and call
 * SaveSettings to write the whole file back. Separately, saveDMSLIST writes server ids, names and
 * addresses to a second file, and verifyDMSList checks requested ids against that file and the
 * user's Cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using DMCStack.Common;

namespace DMCStack.Utils
{
    /// <summary>
    /// The only instance is built by the static field initializer further down, so the constructor,
    /// including its file read or write, runs once during type initialization.
    /// </summary>
    public sealed class UserSettings
    {
        /// <summary>
        /// Defaults are set before LoadSettings so that any setting absent from the file, or not
        /// reached before a parse error, keeps these values.
        /// </summary>
        private UserSettings()
        {
            this.LogLevel = "ALL";
            // Four is also the lower bound that LoadSettings enforces on a loaded timeout.
            SlideShowTimeout = 4;
            ShowSharingOptions = true;
            LocalPlayerOn = true;
            InitialAggregationDelay = 3;
            ExpirationDaysOfCache = 30;
            // Semicolon-separated class names; a value read from the file replaces the whole
            // string rather than merging with it.
            ExcludingClassesFromAggregation =
                            "container.person;container.genre;album.photoAlbum";
            // Comma-separated protocolInfo entries of the form
            // protocol:network:contentFormat:additionalInfo. Entries naming a specific DLNA.ORG_PN
            // profile come first, followed by wildcard entries per MIME type and a few
            // rtsp-rtp-udp entries. A value in the settings file replaces this whole string.
            LocalPlayerProtocolInfo =
                "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPML_MP3," + 
                "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS_192," + 
                "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS_320," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPML_BASE," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPLL_BASE," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO_192," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO_192," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO_320," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO_320," + 
                "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_MULT5_ADTS," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_MULT5_ISO," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_MULT5_ISO," + 
                "http-get:*:video/3gpp:DLNA.ORG_PN=AVC_3GPP_BL_QCIF15_AAC," +
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_PRO," + 
                "http-get:*:video/3gpp:DLNA.ORG_PN=AVC_3GPP_BL_QCIF15_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_FULL," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC_350," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC_520," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_HEAAC_350," +
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_AAC_940," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_AAC_MULT5," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_HEAAC_L2," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_MPEG1_L3," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAAC," +
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAACv2," +
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAACv2_350," +
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L1B_QCIF15_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L1B_QCIF15_HEAACv2," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L2_CIF30_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L31_HD_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L32_HD_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3L_SD_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3L_SD_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3_SD_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_LC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_HEAAC_L2," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_HEAAC_L4," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_MPEG1_L3," +
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC," +
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_BASE," +
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540_ISO," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHM_BASE," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540_T," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_JP_AAC_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_AC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5_T," +
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_AC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3_T," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2_128," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2_128," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2_320," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2_320," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L3," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L3," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L4," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L4," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_MULT5," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_MULT5," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO_128," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO_128," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO_320," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO_320," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L3_ISO," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L3_ISO," + 
                "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_MULT5_ISO," + 
                "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_MULT5_ISO," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHIGH_PRO," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG_ICO," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_MED," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM_ICO," + 
                "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_TN," + 
                "http-get:*:audio/L16:DLNA.ORG_PN=LPCM," +
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHIGH_FULL," + 
                "http-get:*:audio/L16:DLNA.ORG_PN=LPCM_low," + 
                "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPML_MP3," + 
                "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3X," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG1," + 
                "http-get:*:video/3gpp:DLNA.ORG_PN=MPEG4_P2_3GPP_SP_L0B_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_HEAAC_MULT5," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_HEAAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_L2_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_VGA_AAC," + 
                "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_VGA_HEAAC," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2_T," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_NTSC," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_NTSC_XAC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL_XAC3," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_KO_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_NA_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_JP_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_EU," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_EU_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_EU_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_KO_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_NA_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_T," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3," + 
                "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3_ISO," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3_T," + 
                "http-get:*:image/png:DLNA.ORG_PN=PNG_LRG," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPML_BASE," +
                "http-get:*:image/png:DLNA.ORG_PN=PNG_LRG_ICO," + 
                "http-get:*:image/png:DLNA.ORG_PN=PNG_TN," +
                "http-get:*:video/x-ms-asf:DLNA.ORG_PN=VC1_ASF_AP_L1_WMA," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPLL_BASE," +
                "http-get:*:video/x-ms-asf:DLNA.ORG_PN=VC1_ASF_AP_L2_WMA," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMABASE," +
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_PRO," +
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMAFULL," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMALSL," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMALSL_MULT5," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMAPRO," + 
                "http-get:*:video/x-ms-asf:DLNA.ORG_PN=WMDRM_VC1_ASF_AP_L1_WMA," + 
                "http-get:*:video/x-ms-asf:DLNA.ORG_PN=WMDRM_VC1_ASF_AP_L2_WMA," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMABASE," +
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMAFULL," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMALSL," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMALSL_MULT5," + 
                "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMAPRO," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHIGH_FULL," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_FULL," +
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHIGH_PRO," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHM_BASE," + 
                "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_BASE," + 
                "http-get:*:video/x-ms-wmv:*," + 
                "http-get:*:audio/x-ms-wma:*," + 
                "http-get:*:video/x-ms-asf:*," + 
                "http-get:*:image/png:*," + 
                "http-get:*:audio/mpeg:*," + 
                "http-get:*:audio/L16:*," + 
                "http-get:*:image/jpeg:*," + 
                "http-get:*:video/mpeg:*," + 
                "http-get:*:video/vnd.dlna.mpeg-tts:*," + 
                "http-get:*:video/mp4:*," + 
                "http-get:*:video/3gpp:*," + 
                "http-get:*:audio/3gpp:*," + 
                "http-get:*:audio/mp4:*," + 
                "http-get:*:audio/vnd.dlna.adts:*," + 
                "http-get:*:application/vnd.ms-search:*," + 
                "http-get:*:application/vnd.ms-wpl:*," +                 
                "http-get:*:application/x-ms-wmd:*," + 
                "http-get:*:application/x-ms-wmz:*," + 
                "http-get:*:application/x-shockwave-flash:*," + 
                "http-get:*:audio/3gpp2:*," + 
                "http-get:*:audio/aiff:*," + 
                "http-get:*:audio/basic:*," + 
                "http-get:*:audio/l8:*," + 
                "http-get:*:audio/mid:*," + 
                "http-get:*:audio/wav:*," + 
                "http-get:*:audio/x-mpegurl:*," + 
                "http-get:*:audio/x-ms-wax:*," + 
                "http-get:*:image/bmp:*," + 
                "http-get:*:image/gif:*," + 
                "http-get:*:image/vnd.ms-photo:*," + 
                "http-get:*:video/3gpp2:*," + 
                "http-get:*:video/avi:*," + 
                "http-get:*:video/quicktime:*," + 
                "http-get:*:video/x-ms-wm:*," + 
                "http-get:*:video/x-ms-wmx:*," + 
                "http-get:*:video/x-ms-wvx:*," + 
                "http-get:*:video/x-msvideo:*," + 
                "rtsp-rtp-udp:*:audio/L16:*," + 
                "rtsp-rtp-udp:*:audio/L8:*," + 
                "rtsp-rtp-udp:*:audio/mpeg:*," + 
                "rtsp-rtp-udp:*:audio/x-ms-wma:*," + 
                "rtsp-rtp-udp:*:video/x-ms-wmv:*," + 
                "rtsp-rtp-udp:*:audio/x-asf-pf:*";
            // Starts empty until a caller sets a renderer id or one is read from the file.
            LastSelectedRendererID = string.Empty;
            // The local player starts as a renderer entry. A saved Renderer element with the same
            // UDN replaces it in LoadSettings rather than adding a second entry.
            RendererConfigList.Add(new DeviceConfig()
                                {
                                    UniqueDeviceName = LocalPlayerUDN,
                                    DisplayName = MEDIA_CONTROLLER,
                                    IsMarked = false ,
                                    Type = RendererType.LOCAL.ToString()
                                });
            // Called last so file values overwrite the defaults above. If the file is absent or
            // fails to parse, this call ends up writing the in-memory values to disk.
            LoadSettings();
        }

        /// <summary>
        /// Fixed pseudo-UDN that keys the local player entry. The replacement in LoadSettings only
        /// happens when a saved entry carries exactly this text.
        /// </summary>
        public string LocalPlayerUDN
        {
            get
            {
                return "_Media_Element_As_Local_Player__";
            }
        }

        /// <summary>
        /// Reads InstallLocation from a subkey of HKEY_USERS on every access and logs the result;
        /// there is no caching.
        /// </summary>
        public string SmartShareSetupPath
        {
            get
            {
                string keyname = ".DEFAULT\\\\Software\\\\GALRALIO\\\\SELSALIO Smart Share\\\\Parameters";
                string setupPath = "";
                RegistryKey baseKey;
                RegistryKey hive;

                // The registry view follows the operating system's bitness, not the process's, so
                // a 32-bit process on 64-bit Windows still reads the 64-bit view.
                if (Environment.Is64BitOperatingSystem)
                {
                    hive = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
                    baseKey = hive.OpenSubKey(keyname, false);
                }
                else //32 bit code
                {
                    hive = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry32);
                    baseKey = hive.OpenSubKey(keyname, false);
                }
                // OpenSubKey returns null for a missing key, and GetValue returns null for a
                // missing value; either makes this line throw, and the empty catch leaves the
                // empty-string default.
                try
                {
                    setupPath = baseKey.GetValue("InstallLocation").ToString();
                }
                catch 
                { 
                                
                }
                // baseKey is null when the subkey was not found, so it is closed only when it was
                // opened; the hive handle is closed in both cases.
                if (baseKey != null)
                    baseKey.Close();
                hive.Close();
                // The namespace-qualified name is needed because inside this class LogLevel alone
                // resolves to the string property.
                FileLogger.Instance.Log(DMCStack.Utils.LogLevel.INFO, "SmartShareSetupPath : " + setupPath);
                return setupPath;
            }
        }

        /// <summary>
        /// Values below 4 read from the file are raised to 4; values assigned directly are not
        /// checked.
        /// </summary>
        public int SlideShowTimeout
        {
            get;
            set;
        }

        public bool ShowSharingOptions
        {
            get;
            set;
        }

        public bool LocalPlayerOn
        {
            get;
            set;
        }

        /// <summary>
        /// SaveSettings writes these entries as Renderer elements in list order. Replacing the list
        /// also drops the local player default entry unless the new list contains one.
        /// </summary>
        public List<DeviceConfig> RendererConfigList
        {
            get
            {
                return _rendererConfigList;
            }
            set
            {
                _rendererConfigList = value;
            }
        }

        /// <summary>
        /// Filled from Server elements; LoadSettings only ever appends to this list.
        /// </summary>
        public List<DeviceConfig> ServerConfigList
        {
            get
            {
                return _serverConfigList;
            }
            set
            {
                _serverConfigList = value;
            }
        }

        /// <summary>
        /// Stored as text and never validated here; SaveSettings writes it back unchanged.
        /// </summary>
        public string LogLevel
        {
            get; set;
        }

        /// <summary>
        /// Read with Convert.ToInt32 and no range check. A non-numeric value in the file aborts the
        /// whole load and triggers a rewrite.
        /// </summary>
        public int InitialAggregationDelay
        {
            get;
            set;
        }

        public int ExpirationDaysOfCache
        {
            get;
            set;
        }

        public string ExcludingClassesFromAggregation
        {
            get;
            set;
        }

        /// <summary>
        /// Saved and loaded as plain text; nothing here checks it against RendererConfigList.
        /// </summary>
        public string LastSelectedRendererID
        {
            get;
            set;
        }

        public string LocalPlayerProtocolInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed on every get, with the user folder created as a side effect. The returned
        /// path always ends with a backslash, which the string concatenation below depends on.
        /// </summary>
        public string UserApplicationDirectory
        {
            get
            {
                string strPath = "";
                csCommon oProcess = new csCommon();
                // The two branches differ only in how the base folder is found; both append the
                // same program folder name.
                if (oProcess.g_Get_OSVersion().Contains("XP") == true)
                {
                    strPath = Environment.
                        GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    // Keeps only the drive root. For example, C:\Documents and Settings\All
                    // Users\Application Data becomes C:\, and the folder is then built under
                    // C:\ProgramData.
                    strPath = strPath.Substring(0, 3);
                    strPath += @"\ProgramData\SELSALIO Software\" + SMARTSHARE_PRG + "\\";
                }
                else
                {
                    // Other versions use the common application data folder directly.
                    strPath = Environment.
                        GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    strPath += @"\SELSALIO Software\" + SMARTSHARE_PRG + "\\";
                }

                // Creating the per-user folder here means every path built from this property
                // points into an existing folder. The Cache subfolder used by verifyDMSList is not
                // created here.
                if (!Directory.Exists(strPath + @"User\" + UserInfo.UserName))
                {
                    Directory.CreateDirectory(strPath + @"User\" + UserInfo.UserName);
                }

                return strPath;
            }
        }

        /// <summary>
        /// Each access runs UserApplicationDirectory again, including its folder check and
        /// creation.
        /// </summary>
        public string AppSettingsFileName
        {
            get
            {
                return Path.Combine(UserApplicationDirectory,
                    string.Format(@"User\{0}\" + SETTING_FILE, UserInfo.UserName));
            }
        }

        /// <summary>
        /// Streams the file element by element and dispatches on the element name. Element order
        /// therefore does not matter, and unknown elements are ignored, including the Settings,
        /// DeviceConfig and ServerConfig wrappers.
        /// </summary>
        public void LoadSettings()
        {
            // AppSettingsFileName is evaluated outside the try, so a failure while building the
            // path or creating the folder propagates to the caller.
            if (File.Exists(AppSettingsFileName))
            {
                XmlReader reader = null;
                try
                {
                    // DTD processing is prohibited, so a file containing a DOCTYPE throws and is
                    // handled by the catch like any other parse error.
                    reader = XmlReader.Create(AppSettingsFileName,
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case SET_LOGLEVEL_NODE:
                                    // ReadElementString consumes the element through its end tag
                                    // and leaves the reader on the next node, which the loop's
                                    // Read then steps past. With the indented output of
                                    // SaveSettings, that node is the whitespace between elements.
                                    this.LogLevel = reader.ReadElementString();
                                    break;
                                case SLIDESHOW_TIMEOUT_NODE:
                                    SlideShowTimeout = Convert.ToInt32(reader.ReadElementString());
                                    // Example: a stored 2 becomes 4 and a stored 10 stays 10.
                                    // Non-numeric text throws in Convert.ToInt32 and ends the
                                    // load.
                                    if (SlideShowTimeout < 4)
                                        SlideShowTimeout = 4;
                                    break;
                                case SHOW_SHARING_OPTIONS_NODE:
                                    bool showOptions;
                                    // TryParse accepts True or False in any letter case. Other
                                    // text leaves the current value in place instead of failing
                                    // the load.
                                    if(Boolean.TryParse(reader.ReadElementString(), out showOptions))
                                    {
                                        ShowSharingOptions = showOptions;
                                    }
                                    break;
                                case LOCALPLAYER_ON_NODE:
                                    bool localPlayer;
                                    if (Boolean.TryParse(reader.ReadElementString(), out localPlayer))
                                    {
                                        LocalPlayerOn = localPlayer;
                                    }
                                    break;
                                case INITIAL_AGGR_DELAY_NODE:
                                    // No range check here or for the cache expiration below; as
                                    // with the timeout, non-numeric text throws and ends the load.
                                    InitialAggregationDelay = Convert.ToInt32(reader.ReadElementString());
                                    break;
                                case CACHE_EXPIRATION_NODE:
                                    ExpirationDaysOfCache = Convert.ToInt32(reader.ReadElementString());
                                    break;
                                case EXCLUDED_CLASSES_NODE:
                                    ExcludingClassesFromAggregation = reader.ReadElementString();
                                    break;
                                case LAST_SELECTED_RENDERER_NODE:
                                    LastSelectedRendererID = reader.ReadElementString();
                                    break;
                                case LOCAL_PLAYER_PROTOCOL_INFO:
                                    LocalPlayerProtocolInfo = reader.ReadElementString();
                                    break;
                                // Renderer elements are empty elements that carry their data as
                                // attributes, so only GetAttribute is used and the reader is not
                                // advanced. Convert.ToBoolean gives false for a missing IsMarked
                                // attribute and throws for text other than True or False.
                                case RENDERER_NODE:
                                    DeviceConfig dc = new DeviceConfig();
                                    dc.UniqueDeviceName = reader.GetAttribute(UDN_ATTRIBUTE);
                                    dc.DisplayName = reader.GetAttribute(DISPLAY_NAME_ATTRIBUTE);
                                    dc.Type = reader.GetAttribute(TYPE_ATTRIBUTE);
                                    dc.IsMarked =
                                        Convert.ToBoolean(reader.GetAttribute(IS_MARKED_ATTRIBUTE));

                                    // An existing entry with the same UDN, such as the local
                                    // player default, is removed before the loaded one is added.
                                    // The loaded entry therefore wins and moves to the end of the
                                    // list.
                                    if (RendererConfigList.
                                        FirstOrDefault(r => r.UniqueDeviceName.Equals(dc.UniqueDeviceName)) 
                                        != null)
                                    {
                                        RendererConfigList.
                                        RemoveAll(r => r.UniqueDeviceName.Equals(dc.UniqueDeviceName));
                                    }
                                    RendererConfigList.Add(dc);
                                    break;
                                // Unlike renderers, servers are appended without any UDN check.
                                case SERVER_NODE:
                                    DeviceConfig serverDevice = new DeviceConfig();
                                    serverDevice.UniqueDeviceName = reader.GetAttribute(UDN_ATTRIBUTE);
                                    serverDevice.DisplayName = reader.GetAttribute(DISPLAY_NAME_ATTRIBUTE);
                                    serverDevice.Type = reader.GetAttribute(TYPE_ATTRIBUTE);
                                    serverDevice.IsMarked =
                                        Convert.ToBoolean(reader.GetAttribute(IS_MARKED_ATTRIBUTE));
                                    ServerConfigList.Add(serverDevice);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // Closing before leaving the try releases the file; the success path does not
                    // save again.
                    reader.Close();
                }
                catch (Exception)
                {
                    // The reader is closed first so SaveSettings can reopen the same path for
                    // writing. The rewrite then holds the values parsed before the failure plus
                    // defaults for the rest.
                    if (reader != null)
                        reader.Close();
                    SaveSettings();
                }
            }
            else
            {
                // With no file yet, the current defaults are written so later loads find one.
                SaveSettings();
            }
        }

        /// <summary>
        /// Rewrites the whole settings file from memory. Any exception, such as a null string
        /// property, is swallowed and the method returns false.
        /// </summary>
        public bool SaveSettings()
        {
            XmlTextWriter writer = null;
            try
            {
                // XmlTextWriter creates or overwrites the file. No XML declaration is written
                // because WriteStartDocument is never called.
                writer = new XmlTextWriter(AppSettingsFileName, new UTF8Encoding());
                writer.Formatting = Formatting.Indented;

                // Element names match the cases in LoadSettings. Renderers and servers go under
                // separate wrapper elements, which LoadSettings skips while it finds Renderer and
                // Server by name.
                writer.WriteStartElement(ROOT_NODE);
                writer.WriteElementString(SLIDESHOW_TIMEOUT_NODE, SlideShowTimeout.ToString());
                writer.WriteElementString(SHOW_SHARING_OPTIONS_NODE, ShowSharingOptions.ToString());
                writer.WriteElementString(LOCALPLAYER_ON_NODE, LocalPlayerOn.ToString());
                writer.WriteElementString(SET_LOGLEVEL_NODE, this.LogLevel);
                writer.WriteElementString(INITIAL_AGGR_DELAY_NODE, 
                    InitialAggregationDelay.ToString());
                writer.WriteElementString(CACHE_EXPIRATION_NODE, ExpirationDaysOfCache.ToString());
                writer.WriteElementString(EXCLUDED_CLASSES_NODE, ExcludingClassesFromAggregation);
                writer.WriteElementString(LAST_SELECTED_RENDERER_NODE, LastSelectedRendererID);
                writer.WriteElementString(LOCAL_PLAYER_PROTOCOL_INFO, LocalPlayerProtocolInfo);

                writer.WriteStartElement(DEVICE_CONFIG_NODE);

                foreach (DeviceConfig config in RendererConfigList)
                {
                    writer.WriteStartElement(RENDERER_NODE);
                    writer.WriteAttributeString(UDN_ATTRIBUTE, config.UniqueDeviceName);
                    writer.WriteAttributeString(DISPLAY_NAME_ATTRIBUTE, config.DisplayName);
                    writer.WriteAttributeString(TYPE_ATTRIBUTE, config.Type);
                    // bool.ToString writes True or False, which Convert.ToBoolean reads back in
                    // LoadSettings.
                    writer.WriteAttributeString(IS_MARKED_ATTRIBUTE, config.IsMarked.ToString());
                    writer.WriteEndElement();
                }    
                writer.WriteEndElement();

                writer.WriteStartElement(SERVER_CONFIG_NODE);

                foreach (DeviceConfig config in ServerConfigList)
                {
                    writer.WriteStartElement(SERVER_NODE);
                    writer.WriteAttributeString(UDN_ATTRIBUTE, config.UniqueDeviceName);
                    writer.WriteAttributeString(DISPLAY_NAME_ATTRIBUTE, config.DisplayName);
                    writer.WriteAttributeString(TYPE_ATTRIBUTE, config.Type);
                    writer.WriteAttributeString(IS_MARKED_ATTRIBUTE, config.IsMarked.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Closes the root element. true is returned only after the whole document is
                // written, and finally closes the writer on both the success and failure paths.
                writer.WriteEndElement();

                return true;
            }
            catch
            { 
                return false;
            }  
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// The three arrays are parallel: entry i of DMSNameLists and IPAddressList belongs to
        /// DMSLists[i]. Shorter name or address arrays throw inside the loop; any error makes the
        /// method return false.
        /// </summary>
        public bool saveDMSLIST(string[] DMSLists, string[] DMSNameLists, string[] IPAddressList)
        {
            // The list goes to DMSList.xml in the user folder, separate from the settings file,
            // and the file is replaced on each call.
            XmlTextWriter writer = null;

            // Position in DMSLists, used to read the matching name and address at the same index.
            int eachCount = 0;
           
            try
            {
                writer = new XmlTextWriter(Path.Combine(UserApplicationDirectory,
                    string.Format(@"User\{0}\"+DMSLIST_FILE, UserInfo.UserName)), Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartElement("DMSLIST");

                foreach (string each in DMSLists)
                {
                    writer.WriteStartElement("LIST");
                    writer.WriteAttributeString("UUID", each);
                    writer.WriteAttributeString("NAME", DMSNameLists[eachCount]);
                    writer.WriteAttributeString("IPADDR", 
                        (IPAddressList[eachCount] == "127.0.0.1" ? 
                        NetUtils.GetCurrentIPAddress().ToString() : IPAddressList[eachCount]));
                    writer.WriteEndElement();
                    eachCount++;
                }
                
                // An empty DMSLists writes an empty DMSLIST element, and the method still returns
                // true.
                writer.WriteEndElement();
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
            
            return true;
        }

        /// <summary>
        /// Returns true only when every id has a LIST entry in DMSList.xml and at least one file in
        /// the user's Cache folder whose name, up to the first underscore, equals the id with
        /// colons changed to hyphens. A missing list file, an empty Cache folder or an empty
        /// DMSLists array all give false.
        /// </summary>
        public bool verifyDMSList(string[] DMSLists)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing XmlResolver stops the load from resolving external resources.
            doc.XmlResolver = null;
            XmlNode node = null;
            bool verify = false;
            string[] files;
            string[] values;
            string filename;
            string deviceid;

            if (File.Exists(Path.Combine(UserApplicationDirectory, 
                string.Format(@"User\{0}\"+DMSLIST_FILE, UserInfo.UserName))))
            {
                 try
                 {
                     // Directory.GetFiles throws when the Cache folder does not exist, and the
                     // catch turns that into false.
                     files = Directory.GetFiles(Path.Combine(UserApplicationDirectory, 
                         string.Format(@"User\{0}\Cache", UserInfo.UserName)));

                     if(files.Length == 0)
                       return false;

                     doc.Load(Path.Combine(UserApplicationDirectory, 
                         string.Format(@"User\{0}\"+DMSLIST_FILE, UserInfo.UserName)));

                     // verify is reset for each id, so one id's match never carries over to the
                     // next.
                     foreach (string each in DMSLists)
                     {
                         verify = false;
                         // The id sits between single quotes in the XPath. An id that contains a
                         // single quote makes the expression invalid, and the catch turns that
                         // into false.
                         node = doc.SelectSingleNode("//DMSLIST/LIST[@UUID='" + each + "']");
                         if (node != null)
                         {
                             foreach (string file in files)
                             {
                                 // Example: id uuid:1234 becomes uuid-1234 and matches a cache
                                 // file named uuid-1234_root.xml, whose first part after
                                 // Split('_') is uuid-1234. A file name without an underscore is
                                 // compared whole, extension included.
                                 deviceid = each.Replace(":", "-");
                                 filename = Path.GetFileName(file);
                                 values = filename.Split('_');
                                 if (values[0] == deviceid)
                                 {
                                     verify = true;
                                 }
                             }
                         }

                         // The first id that lacks either a list entry or a matching cache file
                         // ends the check with false.
                         if (verify == false)
                         {
                             return verify;
                         }
                     }
                 }
                 catch
                 {
                     verify = false;
                 }        
              }
             
            return verify;
        }
        /// <summary>
        /// Running the private constructor from a static field initializer means an exception
        /// thrown there surfaces as a TypeInitializationException when the type is used.
        /// </summary>
        private static UserSettings instance = new UserSettings();

        public static UserSettings Instance
        {
            get
            {
                return instance;

            }
        }

        /// <summary>
        /// Initialized at declaration, which runs before the constructor body adds the local player
        /// entry.
        /// </summary>
        private List<DeviceConfig> _rendererConfigList = new List<DeviceConfig>();

        private List<DeviceConfig> _serverConfigList = new List<DeviceConfig>();

        /// <summary>
        /// Folder and file names used to build the per-user paths, plus the display name of the
        /// local player entry.
        /// </summary>
        private const string SMARTSHARE_PRG = "SELSALIO Smart Share";
        private const string SETTING_FILE = "SmartShareSettings.xml";
        private const string DMSLIST_FILE = "DMSList.xml";
        private const string MEDIA_CONTROLLER = "Media Controller";

        /// <summary>
        /// Element and attribute names shared by LoadSettings and SaveSettings. If one is renamed,
        /// existing files' values under the old name are ignored on load, and the defaults replace
        /// them at the next save.
        /// </summary>
        private const string ROOT_NODE = "Settings";
        private const string SET_LOGLEVEL_NODE = "LogLevel";
        private const string SLIDESHOW_TIMEOUT_NODE = "SlideShowTimeout";
        private const string SHOW_SHARING_OPTIONS_NODE = "ShowSharingOptions";
        private const string LOCALPLAYER_ON_NODE = "LocalPlayerOn";
        private const string INITIAL_AGGR_DELAY_NODE = "InitialAggregationDelay";
        private const string CACHE_EXPIRATION_NODE = "ExpirationDaysOfCache";
        private const string EXCLUDED_CLASSES_NODE = "ExcludingClassesFromAggregation";
        private const string LAST_SELECTED_RENDERER_NODE = "LastSelectedRendererID";
        private const string LOCAL_PLAYER_PROTOCOL_INFO = "LocalPlayerProtocolInfo";
        private const string DEVICE_CONFIG_NODE = "DeviceConfig";
        private const string SERVER_CONFIG_NODE = "ServerConfig";
        private const string RENDERER_NODE = "Renderer";
        private const string SERVER_NODE = "Server";
        private const string UDN_ATTRIBUTE = "UniqueDeviceName";
        private const string DISPLAY_NAME_ATTRIBUTE = "DisplayName";
        private const string TYPE_ATTRIBUTE = "Type";
        private const string IS_MARKED_ATTRIBUTE = "IsMarked";
    }
}
