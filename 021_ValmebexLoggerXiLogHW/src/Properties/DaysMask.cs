using System;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	/// <summary>
	/// The days a daily window (standby, event window) applies to, as the logger keeps them: seven characters
	/// Monday to Sunday, the day's letter when on and '_' when off ("MTWTF__": weekdays).
	/// </summary>
	public class DaysMask
	{
		private const string cfDayLetters = "MTWTFSS";
		private bool[] m_arDays = new bool[7];
		private bool m_bDirty;

		/// <summary>The seven-character mask. Setting it (a value read from the logger or a file) leaves the days clean.</summary>
		public string Mask
		{
			get
			{
				char[] arMask = new char[7];
				for (int i = 0; i < 7; i++)
				{
					arMask[i] = m_arDays[i] ? cfDayLetters[i] : '_';
				}
				return new string(arMask);
			}
			set
			{
				string strMask = value ?? "";
				for (int i = 0; i < 7; i++)
				{
					m_arDays[i] = i < strMask.Length && strMask[i] != '_' && strMask[i] != '0' && strMask[i] != ' ';
				}
			}
		}

		public bool IsDirty
		{
			get { return m_bDirty; }
			set { m_bDirty = value; }
		}

		public bool Monday { get { return m_arDays[0]; } set { SetDay(0, value); } }
		public bool Tuesday { get { return m_arDays[1]; } set { SetDay(1, value); } }
		public bool Wednesday { get { return m_arDays[2]; } set { SetDay(2, value); } }
		public bool Thursday { get { return m_arDays[3]; } set { SetDay(3, value); } }
		public bool Friday { get { return m_arDays[4]; } set { SetDay(4, value); } }
		public bool Saturday { get { return m_arDays[5]; } set { SetDay(5, value); } }
		public bool Sunday { get { return m_arDays[6]; } set { SetDay(6, value); } }

		/// <summary>A day switched on or off by the user is to be downloaded.</summary>
		private void SetDay(int i, bool bOn)
		{
			if (m_arDays[i] != bOn)
			{
				m_arDays[i] = bOn;
				m_bDirty = true;
			}
		}
	}
}
