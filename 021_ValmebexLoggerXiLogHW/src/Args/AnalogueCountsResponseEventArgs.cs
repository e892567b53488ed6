/*
 * Holds up to three integer counts taken from an analogue counts response, read in order as the
 * value, the raw A-to-D reading and the reference A-to-D reading.
 */
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for AnalogueCountsResponseEventArgs.
	/// </summary>
	public class AnalogueCountsResponseEventArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs 
	{
		#region Member variables
		/// <summary>
		/// The three counts keep their earlier values until they are parsed again or reset to zero
		/// by Clear.
		/// </summary>
		private int m_iValue;
		private int m_iRAWAtoDValue;
		private int m_iReferenceAtoDValue;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AnalogueCountsResponseEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public AnalogueCountsResponseEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties

		public int Value
		{
			get{return m_iValue;}
		}

		public int RAWAtoDValue
		{
			get{return m_iRAWAtoDValue;}
		}

		public int ReferenceAtoDValue
		{
			get{return m_iReferenceAtoDValue;}
		}
		#endregion

		#region ILoggerResponseEventArgs Members

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			// The nested length checks let a response carry one, two or three numbers. Counts that
			// are missing keep their previous values.
			if (eArgs.Parameters.Length > 0)
			{
				// int.Parse throws on text that is not an integer, and that exception is passed up
				// to the caller unchanged.
				this.m_iValue=int.Parse(eArgs.Parameters[0]);
				if (eArgs.Parameters.Length > 1)
				{
					this.m_iRAWAtoDValue=int.Parse(eArgs.Parameters[1]);
					if (eArgs.Parameters.Length > 2)
					{
						this.m_iReferenceAtoDValue=int.Parse(eArgs.Parameters[2]);
					}
				}
			}
			else
			{
				// A response with no parameters at all counts as a wrongly formatted command. The
				// raw response is attached to the exception.
				throw new LoggerException(eArgs.SiteDesc,XiLogRes.GetResourceString("srIncorrectCommandFormat"),eArgs.Response);
			}
			return rValue;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			this.m_iValue=0;
			this.m_iRAWAtoDValue=0;
			this.m_iReferenceAtoDValue=0;
		}

		#endregion
	}
}
