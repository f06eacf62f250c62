/*
 * Groups up to three version strings that are compared and copied as a unit; parts not given to a
 * constructor stay empty strings rather than null.
 */
using System;

namespace NorteRex
{
	public class MultiVersion
	{
		public String One
		{
			get{return m_verOne;}
			set{m_verOne = value;}
		}
		public String Two
		{
			get{return m_verTwo;}
			set{m_verTwo = value;}
		}
        public String Three
        {
            get { return m_verThree; }
            set { m_verThree = value; }
        }

		private String m_verOne = String.Empty;
		private String m_verTwo = String.Empty;
        private String m_verThree = String.Empty;

		public MultiVersion()
		{
		}

		public MultiVersion(String verOne)
		{
			m_verOne = verOne;
		}

		public MultiVersion(String verOne, String verTwo)
		{
			m_verOne = verOne;
			m_verTwo = verTwo;
		}

        public MultiVersion(String verOne, String verTwo, String verThree)
        {
            m_verOne = verOne;
            m_verTwo = verTwo;
            m_verThree = verThree;
        }

		public void Clear()
		{
			m_verOne = String.Empty;
			m_verTwo = String.Empty;
            m_verThree = String.Empty;
		}

		/// <summary>
		/// Uses string ==, an exact ordinal match, so "1.0" and "1.00" differ; mVer must not be
		/// null.
		/// </summary>
		public bool Equals(MultiVersion mVer)
		{
			return ((m_verOne == mVer.One) && (m_verTwo == mVer.Two) && (m_verThree == mVer.Three));
		}

		/// <summary>
		/// Overwrites all three parts, including with empty values taken from mVer.
		/// </summary>
		public void Copy(MultiVersion mVer)
		{
			m_verOne = mVer.One;
			m_verTwo = mVer.Two;
            m_verThree = mVer.Three;
		}

        /// <summary>
        /// Positions are 1-based: 1, 2 and 3 give the matching part and any other number gives an
        /// empty string.
        /// </summary>
        public String VerString(int num)
        {
            if (1 == num)
            {
                return m_verOne;
            }
            else if (2 == num)
            {
                return m_verTwo;
            }
            else if (3 == num)
            {
                return m_verThree;
            }
            else
            {
                return String.Empty;
            }
        }
	}
}
