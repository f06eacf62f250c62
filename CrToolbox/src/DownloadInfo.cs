/*
 * Holds what the program knows about one downloadable file: three version records (server,
 * international server and local), a primary and an international file name, and a directory split
 * into a base and a subdirectory. The constructors create all three version records, so none
 * starts out null, and Path joins the directory parts with one of the two file names.
 */
using System;
namespace NorteRex
{
	public class DownloadInfo
	{
		public MultiVersion ServerVersion
		{
			get{return m_serverVersion;}
		}

        public MultiVersion IntlSrvVersion
        {
            get { return m_intlSrvVersion; }
        }
        
        public MultiVersion LocalVersion
		{
			get{return m_localVersion;}
		}

		public String FileName
		{
			get{return m_fileName;}
			set{m_fileName = value;}
		}

        public String IntlFileName
        {
            get { return m_intlFileName; }
            set { m_intlFileName = value; }
        }

        public String Dir
		{
			get{return m_dir;}
			set{m_dir = value;}
		}

		public String SubDir
		{
			get{return m_subDir;}
			set{m_subDir = value;}
		}

		public FwPack PackType
		{
			get{return m_packType;}
			set{m_packType = value;}
		}

		private MultiVersion m_serverVersion;
		private MultiVersion m_intlSrvVersion;
		private MultiVersion m_localVersion;
		private String m_fileName = String.Empty;
        private String m_intlFileName = String.Empty;
		private String m_dir = String.Empty;
		private String m_subDir = String.Empty;
		private FwPack m_packType = FwPack.NONE;

		public DownloadInfo()
		{
			m_serverVersion = new MultiVersion();
            m_intlSrvVersion = new MultiVersion();
            m_localVersion = new MultiVersion();
		}

		public DownloadInfo(FwPack packType) : this()
		{
			m_packType = packType;
		}

		/// <summary>
		/// Only one slash is added, so Dir and SubDir must carry their own leading slashes; with
		/// Dir "/manuals", SubDir "/QMOD" and FileName "a.pdf" the result is "/manuals/QMOD/a.pdf",
		/// and an empty SubDir gives "/manuals/a.pdf".
		/// </summary>
		public String Path(bool forIntl)
		{
            String path = m_dir + m_subDir + "/";
            if (forIntl)
            {
                path += m_intlFileName;
            }
            else
            {
                path += m_fileName;
            }

            return path;
		}
	}
}
