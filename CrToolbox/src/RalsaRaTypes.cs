namespace NorteRex
{
	public enum UnitStatus : int 
	{
		/// <summary>
		/// NONE is the default value, so a new status starts as neither success nor failure.
		/// </summary>
		NONE,
		SUCCESS,
		FAILED,
		RUNNING,
		STOPPED
	};

	public enum TbDecSegments : int
	{
		APP,
		BL,
		DEC_BL,
		DEC_KERNEL,
		DEC_LIB,
		DEC_APP,
		
		/// <summary>
		/// MAX counts the segments before it and NONE lies past it, so NONE is never a valid index
		/// into an array sized by MAX.
		/// </summary>
		MAX,
		NONE
	};

	public enum SegmentType : int 
	{
		UPDATE_UBOOT,
		UPDATE_KERNEL,
		UPDATE_UBI_AUX,
		UPDATE_UBI,
		UPDATE_EDID,
		UPDATE_LCD,
		UPDATE_FPGA,
		/// <summary>
		/// Same layout as TbDecSegments: MAX is the count of update segments, NONE marks no
		/// segment.
		/// </summary>
		MAX,
		NONE
	};

	public enum ModelType : int 
	{
        /// <summary>
        /// INVALID is pinned to zero, so a default or unset model reads as invalid rather than as a
        /// real model.
        /// </summary>
        INVALID=0,
        YPB2,
        HDMI1_5,
        SDI1_5,
        HDMI2,
        SDI2,
        SDI_HDMI,
        HDMI_RGB,
        QIP_HDMI2,
        QIP_SDI2,
        QIP_SDI_HDMI,
        QIP_HDMI_RGB,
        QIP_YPB2,
        DXL,
        ATSC_4,
        ATSC_SDI_4,
        ATSC_SDI_4_ASI,
        ATSCPLUS1,
        ATSCPLUSSDI,
        ATSC_4I,
        ATSC_SDI_4I,
        QIPD,
        ATSC_4K,
		DX,
		ATSC_SDI_4I_ASI,
		IP_DXL,
		QIPDVX,
		IPSDI4I,
        ICC1TC,
		ATSC_MINI,
		/// <summary>
		/// MAX gives one past the last model; new models go before it to keep it a count.
		/// </summary>
		MAX,
	};

	public enum TermSequence : int 
	{
		ANY,
		DO_UPDATE,
		DO_QIPD_UPDATE,
		GET_DBG_FILE,
		CREATE_DBG_CLONE_FILE,
		SEND_CLONE_FILE,
		READ_CLONE_FILE,
		CREATE_CLONE_FILE,
		GET_QMOD_INFO,
		GET_TUNER_INFO,
		GET_DXL_INFO,
		GET_QIPD_INFO,
		GET_ATSC4K_INFO,
		GET_ATSCSDI4I_INFO,
		GET_IPSDI4I_INFO,
		GET_ICC1TC_INFO,
		GET_ATSCMINI_INFO,
		GET_DX_INFO,
		SEND_CMD,
		SEND_CH_MAP,
		CHANGE_CH_MAP,
		GET_DEC_VERSIONS,
		UPDATE_DEC,
		HE_CMD,
	};

	public enum SftpCmd : int
	{
		NONE,
		DOWNLOAD_FILES_LIST,
		DOWNLOAD_FILE,
		DOWNLOAD_OPEN_FILE,
		CONNECT,
		END_LOOP
	};

	// For what destination is this firmware intended?
	public enum DeviceType : int 
	{
		/// <summary>
		/// INVALID is the default value, so an unset destination reads as invalid.
		/// </summary>
		INVALID,
		QMOD,
        TUNER,
        DXL,
        QIPD,
		DX,
		IPSDI4I,
		ICC1TC,
		QMOD_HDMI_RGB,
};

	public enum SerialSequence : int 
	{
		NONE,
		GET_UNIT_INFO,
		SEND_CMD,
		SEND_CH_MAP,
		CHANGE_CH_MAP,
		HE_CMD
	};

	public enum UdpSequence : int
	{
		NONE,
		GET_DX_INFO,
		GET_QMOD_INFO,
		GET_QIPD_INFO,
		GET_QIPD_BU_RESPONSE,
		GET_ATSC4K_BU_RESPONSE,
		GET_ATSCSDI4I_BU_RESPONSE,
		GET_IPSDI4I_BU_RESPONSE,
		GET_ATSCMINI_BU_RESPONSE
	};

    public enum MemoryLoc: int
    {
        LO,
        HI,
    };

    public enum DlFilesType: int
    {
        NONE,
        FW_PACK,
        MANUALS,
        SOFTWARE,
    };


	/*
	 * NOTE: the order must match "FwPackPrefixes" table in "RalsaRa.cs"
	 * since the entire PCC_SW and TB_PCC_SW packages will be downloaded,
	 * there is no need for file patterns (as "PL_", "LT_").
	 * The order is used when checking updateStatuses array.
	 */
	public enum FwPack: int 
	{
		// Firmware packages
		ATSC_4,
		/// <summary>
		/// Members take their default values in order, so each value doubles as an index into the
		/// prefix table and the update-status array; insert new packs only in step with that table.
		/// </summary>
		ATSC_SDI_4,
		ATSCPLUS1,
		ATSCPLUSSDI,
		QMOD_QIP,
		TOOLBOX,

		DXL,
		QIPD_DEC,
		QIPD_DEC_FULL,

		ATSC_4K_DEC,
		ATSC_4K_DEC_FULL,

		ATSC_SDI_4I,
		IP_SDI_4I,
        ICC1TC,

		ATSC_MINI,

		/// <summary>
		/// MAX and NONE stay after every real pack, so MAX equals the number of packs and can size
		/// arrays indexed by this enum.
		/// </summary>
		MANUALS,
		MAX,
		NONE
	};

	/*
	 * NOTE: the order must match "DirPrefix" table in "RalsaRa.cs" (not enforced)
	 * since there is need in pattern matching (as "PL_", "LT_")
	*/ 
	public enum DirType: int 
	{
		QMOD_PACK,
		TUNER_PACK,
		DXL_PACK,
		QIPD_PACK,
		DATA,
		APP_DATA,
		MANUALS,

		ATSC_4K_PACK,
		ATSC_SDI_4I_PACK,
		IP_SDI_4I_PACK,
        ICC1TC_PACK,

		ATSC_MINI_PACK,
		/// <summary>
		/// MAX equals the number of directory types; a new type added after MAX would fall outside
		/// arrays sized by it.
		/// </summary>
		MAX,
		// The full decoder images lie in their decoder pack folders
		QIPD_FULL_PACK = QIPD_PACK,
		ATSC_4K_FULL_PACK = ATSC_4K_PACK
	};

    // "qmod.log" - logExt.0_FULL.tia3521
    // "lan.log" - logExt.0_FULL.tia3532
    // "error.log" - logExt.t.xxx.tia3521/36
    public enum LogFileType: int
    {
        NONE,
        QMOD_LOG,
        LAN_LOG,
        ERROR_LOG
    };

	public enum TkCtrlId: int 
	{
		NONE,
		// Firmware packages in Modulators
		PB_QMOD_UPDATE, 
		PB_TUNER_DOWNLOAD,
		PB_DXL_UPDATE,

		PB_MANUALS,

		// Firmware packages in Decoders
		PB_QIPD_UPDATE,
		PB_QIPD_SEND_TO,
		PB_QIPD_ADV_UPDATE,
		PB_QIPD_DEC_FULL,

		LBL_SEND_CLONE,
		LBL_CREATE_CLONE,
		LBL_UPDATE_STATUS,
		LBL_GET_DBG_PKG,
		LBL_QMOD_DOWNLOAD,
		LBL_TUNER_DOWNLOAD,
		LBL_WARNINGS,

		LBL_ELAPSED,
		LBL_DXL_ELAPSED,
		LBL_QIPD_ELAPSED,
		LBL_TC_ELAPSED,
		LBL_QIPD_ADV_ELAPSED,

		LBL_DXL_UPDATE_DEVICE,
		LBL_QIPD_UPDATE_DEVICE,
		LBL_QIPD_ADV_UPDATE_DEVICE,
		LBL_TC_UPDATE,
		LBL_DXL_DOWNLOAD,
		LBL_QIPD_DOWNLOAD,
		LBL_QIPD_DEC_FULL_DOWNLOAD,

		LBL_QIPD_SEND_TO,
		LBL_TC_DOWNLOAD,

		LBL_SFTP_SRV_STATUS,
	    LBL_TFTP_SRV_STATUS,
		LBL_MANUALS,

		TB_STATUS,
		TB_TX,
	    TB_RX,
		TB_CMD,
		TB_SFTP_STATUS,
	    TB_TFTP_STATUS,
		TB_QIPD_STATUS,

		PB_TC_UPDATE
	};

	
    public enum SessionType : int
    {
        STYPE_TERMINAL,
        STYPE_LINUX
    };

    // Index of the status column in the QMOD list view
    public enum DevStatusIndex : int
    {
        STATUS = 2
    };

    // Column of the unit lists that TkForm.SetUnitField writes
    public static class UnitFieldId
    {
        public const int VERSION1 = 1;
    }

    // Page of tabControlActions
    public enum ActionTab : int
    {
        QMOD_UPDATE = 0,
        COMMAND = 1,
        QMOD_DEBUG = 2,
        QMOD_ADVANCED = 3,
        TUNER_FW_PACK = 4,
        DXL_UPDATE = 5,
        DRIVER = 6,
        MANUALS = 7,
        SERVER = 8,
        APP_BL_RECOMMEND = 9,
        TB_DEC_ADV_UPDATE = 10,
        QIPD_CH_MAP = 11,
        TB_DEC_UPDATE = 12,
        TC_UPDATE = 13,
        TFTP = 14,
        MAX = 15
    };

    public static class TkMisc
    {
        public const string TOOLBOX_CAPTION = "CR Toolbox";
        public const string MAIN_FOLDER = @"CR\ToolKit";
        public const string TXT = ".txt";
        public const string NEW_LINE = "\r\n";
        public const string ZIP = ".zip";
        public const string VERSION_2_3_1 = "2.3.1";
        public const string VERSION_2_4_0 = "2.4.0";
    }
}
