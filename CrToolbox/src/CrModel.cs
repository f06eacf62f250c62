/*
 * Converts between ModelType values and the display strings used as unit model names. One switch
 * maps enum to text, and a chain of equality tests maps text back to enum. UnitInfo.ConstructName
 * calls ModelToStr and treats an empty result as a reason not to generate a name. A new model
 * needs the same literal added to both methods, because nothing checks that the two lists match.
 */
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
        public static string ModelToStr(ModelType mType)
        {
            // Unlisted models get the empty string because the result starts empty and the switch
            // has no default that assigns anything.
            string typeStr = string.Empty;
            // Each case yields one distinct literal. For example, ModelType.SDI_HDMI gives
            // "QMOD-SDI HDMI", and StrToModel turns that exact text back into SDI_HDMI.
            switch (mType)
            {
                // The QMOD-, QIP-, ATSC and IP- prefixes are part of the returned text, so a name
                // built from it, as in ConstructName, carries the prefix too.
                case ModelType.YPB2: typeStr = "QMOD-YPB2"; break;
                case ModelType.HDMI1_5: typeStr = "QMOD-HDMI1.5"; break;
                case ModelType.SDI1_5: typeStr = "QMOD-SDI1.5"; break;
                case ModelType.HDMI2: typeStr = "QMOD-HDMI2"; break;
                case ModelType.SDI2: typeStr = "QMOD-SDI2"; break;
                case ModelType.SDI_HDMI: typeStr = "QMOD-SDI HDMI"; break;
                case ModelType.HDMI_RGB: typeStr = "QMOD-HDMI RGB"; break;
                case ModelType.QIP_HDMI2: typeStr = "QIP-HDMI2"; break;
                case ModelType.QIP_SDI2: typeStr = "QIP-SDI2"; break;
                case ModelType.QIP_SDI_HDMI: typeStr = "QIP-SDI HDMI"; break;
                case ModelType.QIP_YPB2: typeStr = "QIP-YPB2"; break;
                case ModelType.DXL: typeStr = "ICE-HE-DXL"; break;
                case ModelType.ATSC_4: typeStr = "ATSC 4"; break;
                case ModelType.ATSC_SDI_4: typeStr = "ATSC-SDI 4"; break;
                case ModelType.ATSC_SDI_4_ASI: typeStr = "ATSC-SDI 4 ASI"; break;
                case ModelType.ATSCPLUS1: typeStr = "ATSC+1"; break;
                case ModelType.ATSCPLUSSDI: typeStr = "ATSC+SDI"; break;
                case ModelType.ATSC_4I: typeStr = "ATSC 4i"; break;
                case ModelType.ATSC_SDI_4I: typeStr = "ATSC-SDI 4i"; break;
                case ModelType.QIPD: typeStr = "QIP-D"; break;
                case ModelType.ATSC_4K: typeStr = "ATSC 4K"; break;
                case ModelType.IP_DXL: typeStr = "IP-DXL"; break;
                case ModelType.ATSC_SDI_4I_ASI: typeStr = "ATSC-SDI 4i ASI"; break;
                case ModelType.QIPDVX: typeStr = "QIP-DVX"; break;
                case ModelType.IPSDI4I: typeStr = "IP-SDI 4i"; break;
                case ModelType.ICC1TC: typeStr = "ICC1-TC"; break;
                case ModelType.ATSC_MINI: typeStr = "ATSC-mini"; break;
            }
            return typeStr;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, gives INVALID.
        /// </summary>
        public static ModelType StrToModel(string modelStr)
        {
            // INVALID is the starting value, so a string that fails every test returns it. A null
            // string compares unequal to every literal without throwing.
            ModelType mType = ModelType.INVALID;
            // Each test is whole-string equality, not a prefix match. Trying "QMOD-HDMI RGB"
            // before "QMOD-HDMI2" therefore does not matter, and the order of the tests never
            // changes the result. Spaces, dots and case must match ModelToStr exactly.
            if (modelStr == "QMOD-YPB2") mType = ModelType.YPB2;
            else if (modelStr == "QMOD-HDMI1.5") mType = ModelType.HDMI1_5;
            else if (modelStr == "QMOD-HDMI RGB") mType = ModelType.HDMI_RGB;
            else if (modelStr == "QMOD-HDMI2") mType = ModelType.HDMI2;
            else if (modelStr == "QMOD-SDI1.5") mType = ModelType.SDI1_5;
            else if (modelStr == "QMOD-SDI2") mType = ModelType.SDI2;
            else if (modelStr == "QMOD-SDI HDMI") mType = ModelType.SDI_HDMI;
            else if (modelStr == "QIP-SDI2") mType = ModelType.QIP_SDI2;
            else if (modelStr == "QIP-HDMI2") mType = ModelType.QIP_HDMI2;
            else if (modelStr == "QIP-SDI HDMI") mType = ModelType.QIP_SDI_HDMI;
            else if (modelStr == "QIP-YPB2") mType = ModelType.QIP_YPB2;
            else if (modelStr == "ICE-HE-DXL") mType = ModelType.DXL;
            else if (modelStr == "ATSC 4") mType = ModelType.ATSC_4;
            else if (modelStr == "ATSC-SDI 4") mType = ModelType.ATSC_SDI_4;
            else if (modelStr == "ATSC-SDI 4 ASI") mType = ModelType.ATSC_SDI_4_ASI;
            else if (modelStr == "ATSC+1") mType = ModelType.ATSCPLUS1;
            else if (modelStr == "ATSC+SDI") mType = ModelType.ATSCPLUSSDI;
            else if (modelStr == "ATSC 4i") mType = ModelType.ATSC_4I;
            else if (modelStr == "ATSC-SDI 4i") mType = ModelType.ATSC_SDI_4I;
            else if (modelStr == "QIP-D") mType = ModelType.QIPD;
            else if (modelStr == "ATSC 4K") mType = ModelType.ATSC_4K;
            else if (modelStr == "IP-DXL") mType = ModelType.IP_DXL;
            else if (modelStr == "ATSC-SDI 4i ASI") mType = ModelType.ATSC_SDI_4I_ASI;
            else if (modelStr == "QIP-DVX") mType = ModelType.QIPDVX;
            else if (modelStr == "IP-SDI 4i") mType = ModelType.IPSDI4I;
            else if (modelStr == "ICC1-TC") mType = ModelType.ICC1TC;
            else if (modelStr == "ATSC-mini") mType = ModelType.ATSC_MINI;
            // A trimmed or differently cased string, such as "qmod-sdi2" or "QMOD-SDI2 ", also
            // ends up here as INVALID.
            return mType;
        }
    }
}
