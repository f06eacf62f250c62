/*
 * Turns a version embedded in a string into three integers and compares them part by part; parts
 * the string doesn't supply stay 0.
 */
using System;
using System.Text.RegularExpressions;

namespace NorteRex
{
	public class TriPartVersion
	{
		private int m_v1 = 0;
		private int m_v2 = 0;
		private int m_v3 = 0;

		private String m_original = String.Empty;

		public int V1
		{
			get{return m_v1;}
		}
		public int V2
		{
			get{return m_v2;}
		}
		public int V3
		{
			get{return (m_v3);}
		}
		public String Original
		{
			get{return m_original;}
		}
		
		/// <summary>
		/// Parse extracts the digits, which are then split on dots; "pack_2.10" gives 2, 10, 0, and
		/// null or a string with no digits leaves 0.0.0 while Original keeps the input.
		/// </summary>
		public TriPartVersion(String version)
		{
			String v = Parse(version);
			m_original = version;

			if(String.IsNullOrEmpty(v))
				return;

			String[] vParts = v.Split('.');

			if(vParts.Length >= 1)
				m_v1 = Convert.ToInt32(vParts[0]);
			if(vParts.Length >= 2)
				m_v2 = Convert.ToInt32(vParts[1]);
			if(vParts.Length >= 3)
				m_v3 = Convert.ToInt32(vParts[2]);
		}

		public bool Equals(TriPartVersion qVer)
		{
			return ((m_v1 == qVer.V1) && (m_v2 == qVer.V2) && (m_v3 == qVer.V3));
		}

		/// <summary>
		/// Compares from the first part down, so 2.0.0 beats 1.9.9 and equal versions give false.
		/// </summary>
		public bool GreaterThan(TriPartVersion qVer)
		{
			if(m_v1 > qVer.V1)
				return true;
			if((m_v1 == qVer.V1) && (m_v2 > qVer.V2))
				return true;
			if((m_v1 == qVer.V1) && (m_v2 == qVer.V2) && (m_v3 > qVer.V3))
				return true;
			return false;
		}

		/// <summary>
		/// Tries three, then two, then one dot-separated number group, each at its first match, so
		/// "a1.2b3.4.5" gives "3.4.5" and "v7" gives "7"; a string without digits gives an empty
		/// string.
		/// </summary>
		public static String Parse(String name)
		{
			if(null == name)
				return String.Empty;

			String version = String.Empty;
			Match m = Regex.Match(name, @"(\d+\.\d+\.\d+)");
			if(m.Success)
			{
				version = m.Groups[1].Captures[0].Value;
				return version;
			}
			m = Regex.Match(name, @"(\d+\.\d+)");
			if(m.Success)
			{
				version = m.Groups[1].Captures[0].Value;
				return version;
			}
			m = Regex.Match(name, @"(\d+)");
			if(m.Success)
			{
				version = m.Groups[1].Captures[0].Value;
				return version;
			}
			return version;
		}
	}
}
