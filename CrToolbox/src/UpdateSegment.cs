/*
 * Base for one step of an update run, holding its segment type, a description, the update thread
 * and log it shares with subclasses, and a flag for whether it needs updating. The default hooks
 * report nothing to update and return success, so a subclass overrides only the steps it performs.
 */
using System;
namespace NorteRex
{
	public abstract class UpdateSegment
	{
		public SegmentType SegType
		{
			get{return m_segType;}
			set{m_segType = value;}
		}

		public bool NeedsUpdate
		{
			get{return m_needsUpdate;}
			set{m_needsUpdate = value;}
		}

	    public String Description
        {
            get { return m_description; }
        }

		protected UpdateThread m_updateTh = null;
		protected SegmentType m_segType = SegmentType.NONE;
		protected UpdateLog m_updateLog = null;
		protected bool m_needsUpdate = false;
		
		protected String m_description = String.Empty;

		public UpdateSegment(SegmentType segType, UpdateThread updateThread, String description, UpdateLog log)
		{
			m_updateTh = updateThread;
			m_segType = segType;
			m_updateLog = log;
            m_description = description;
		}

		public virtual bool UpdateNeeded()
		{
			return false;
		}

		public virtual bool TftpFiles()
		{
			return true;
		}

		public virtual bool CopyToNand()
		{
			return true;
		}
	}
}
