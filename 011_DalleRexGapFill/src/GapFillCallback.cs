using System.Threading;

namespace DalleRex.GapFill
{
	/// <summary>
	///		State passed to the background gap filling routine: the settings to process 
	///		and the event that is set when sending has completed.
	/// </summary>
	public class GapFillCallback
	{
		#region Fields
		/// <summary>
		/// it contains the AutoGapSetting that is being passed from its invoker. 
		/// </summary>
		private AutoGapSettings m_AutoGapSetting;

		/// <summary>
		/// This event is always set when the worker finishes, even when no object is assigned, so a
		/// waiting thread is released.
		/// </summary>
		private ManualResetEvent m_SendingCompleted;
		#endregion

		#region Properties
		public AutoGapSettings AssignedAutoGapSetting
		{
			get { return m_AutoGapSetting; }
			set { m_AutoGapSetting = value; }
		}

		public ManualResetEvent SendingCompleted
		{
			get { return m_SendingCompleted; }
			set { m_SendingCompleted = value; }
		}
		#endregion 

		
		#region Public Methods
		/// <summary>
		/// The settings and the event are kept by reference, and the worker updates this settings
		/// object in place.
		/// </summary>
		public GapFillCallback(AutoGapSettings a_AutoGapSetting, ManualResetEvent a_SendingCompleted)
		{
			m_AutoGapSetting = a_AutoGapSetting;
			m_SendingCompleted = a_SendingCompleted;
		}
		#endregion
	}
}
