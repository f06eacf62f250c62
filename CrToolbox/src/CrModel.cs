namespace NorteRex
{
    /// <summary>
    /// Maps between model enums and their display strings. The two directions must stay in step, or
    /// a name would not read back to its model.
    /// </summary>
    public static class CrModel
    {
        /// <summary>
        /// Models without a case, including INVALID, return an empty string. ConstructName relies
        /// on this to skip naming.
        /// </summary>
        public static string ModelToStr(LormeNia mType)
        {
            string typeStr = string.Empty;
            switch (mType)
            {
                case LormeNia.YPB2: typeStr = "QMOD-YPB2"; break;
                case LormeNia.HDMI1_5: typeStr = "QMOD-HDMI1.5"; break;
                case LormeNia.SDI1_5: typeStr = "QMOD-SDI1.5"; break;
                case LormeNia.HDMI2: typeStr = "QMOD-HDMI2"; break;
                case LormeNia.SDI2: typeStr = "QMOD-SDI2"; break;
                case LormeNia.SDI_HDMI: typeStr = "QMOD-SDI HDMI"; break;
                case LormeNia.HDMI_RGB: typeStr = "QMOD-HDMI RGB"; break;
                case LormeNia.QIP_HDMI2: typeStr = "QIP-HDMI2"; break;
                case LormeNia.QIP_SDI2: typeStr = "QIP-SDI2"; break;
                case LormeNia.QIP_SDI_HDMI: typeStr = "QIP-SDI HDMI"; break;
                case LormeNia.QIP_YPB2: typeStr = "QIP-YPB2"; break;
                case LormeNia.DXL: typeStr = "ICE-HE-DXL"; break;
                case LormeNia.ATSC_4: typeStr = "ATSC 4"; break;
                case LormeNia.ATSC_SDI_4: typeStr = "ATSC-SDI 4"; break;
                case LormeNia.ATSC_SDI_4_ASI: typeStr = "ATSC-SDI 4 ASI"; break;
                case LormeNia.ATSCPLUS1: typeStr = "ATSC+1"; break;
                case LormeNia.ATSCPLUSSDI: typeStr = "ATSC+SDI"; break;
                case LormeNia.ATSC_4I: typeStr = "ATSC 4i"; break;
                case LormeNia.ATSC_SDI_4I: typeStr = "ATSC-SDI 4i"; break;
                case LormeNia.QIPD: typeStr = "QIP-D"; break;
                case LormeNia.ATSC_4K: typeStr = "ATSC 4K"; break;
                case LormeNia.IP_DXL: typeStr = "IP-DXL"; break;
                case LormeNia.ATSC_SDI_4I_ASI: typeStr = "ATSC-SDI 4i ASI"; break;
                case LormeNia.QIPDVX: typeStr = "QIP-DVX"; break;
                case LormeNia.IPSDI4I: typeStr = "IP-SDI 4i"; break;
                case LormeNia.ICC1TC: typeStr = "ICC1-TC"; break;
                case LormeNia.ATSC_MINI: typeStr = "ATSC-mini"; break;
            }
            return typeStr;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, gives INVALID.
        /// </summary>
        public static LormeNia StrToModel(string modelStr)
        {
            LormeNia mType = LormeNia.INVALID;
            if (modelStr == "QMOD-YPB2") mType = LormeNia.YPB2;
            else if (modelStr == "QMOD-HDMI1.5") mType = LormeNia.HDMI1_5;
            else if (modelStr == "QMOD-HDMI RGB") mType = LormeNia.HDMI_RGB;
            else if (modelStr == "QMOD-HDMI2") mType = LormeNia.HDMI2;
            else if (modelStr == "QMOD-SDI1.5") mType = LormeNia.SDI1_5;
            else if (modelStr == "QMOD-SDI2") mType = LormeNia.SDI2;
            else if (modelStr == "QMOD-SDI HDMI") mType = LormeNia.SDI_HDMI;
            else if (modelStr == "QIP-SDI2") mType = LormeNia.QIP_SDI2;
            else if (modelStr == "QIP-HDMI2") mType = LormeNia.QIP_HDMI2;
            else if (modelStr == "QIP-SDI HDMI") mType = LormeNia.QIP_SDI_HDMI;
            else if (modelStr == "QIP-YPB2") mType = LormeNia.QIP_YPB2;
            else if (modelStr == "ICE-HE-DXL") mType = LormeNia.DXL;
            else if (modelStr == "ATSC 4") mType = LormeNia.ATSC_4;
            else if (modelStr == "ATSC-SDI 4") mType = LormeNia.ATSC_SDI_4;
            else if (modelStr == "ATSC-SDI 4 ASI") mType = LormeNia.ATSC_SDI_4_ASI;
            else if (modelStr == "ATSC+1") mType = LormeNia.ATSCPLUS1;
            else if (modelStr == "ATSC+SDI") mType = LormeNia.ATSCPLUSSDI;
            else if (modelStr == "ATSC 4i") mType = LormeNia.ATSC_4I;
            else if (modelStr == "ATSC-SDI 4i") mType = LormeNia.ATSC_SDI_4I;
            else if (modelStr == "QIP-D") mType = LormeNia.QIPD;
            else if (modelStr == "ATSC 4K") mType = LormeNia.ATSC_4K;
            else if (modelStr == "IP-DXL") mType = LormeNia.IP_DXL;
            else if (modelStr == "ATSC-SDI 4i ASI") mType = LormeNia.ATSC_SDI_4I_ASI;
            else if (modelStr == "QIP-DVX") mType = LormeNia.QIPDVX;
            else if (modelStr == "IP-SDI 4i") mType = LormeNia.IPSDI4I;
            else if (modelStr == "ICC1-TC") mType = LormeNia.ICC1TC;
            else if (modelStr == "ATSC-mini") mType = LormeNia.ATSC_MINI;
            return mType;
        }
    }
}
