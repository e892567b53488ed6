using System;
using Valmebex.SerialComms;

namespace Valmebex.Logger
{
	/// <summary>
	/// What a logger family tells the base about itself. The base registers LoggerResponses and creates the
	/// command builder when it is constructed.
	/// </summary>
	public interface ILogger
	{
		/// <summary>The model as the logger reports it (e.g. "XiLog 2i").</summary>
		string LoggerDescription { get; }
		/// <summary>The family name (e.g. "XiLog").</summary>
		string LoggerFamilyName { get; }
		/// <summary>The replies specific to the family.</summary>
		LoggerResponse[] LoggerResponses { get; }
		/// <summary>The site name stored in the logger.</summary>
		string SiteDesc { get; }
		LoggerCommandBuilder CreateCommandBuilder();
	}

	/// <summary>
	/// The link-level part of a logger protocol: how a sleeping logger is woken, how one reply is read off the
	/// link and told apart from noise and echo.
	/// </summary>
	public interface ILoggerComms
	{
		/// <summary>Wakes the logger; true when it answered.</summary>
		bool SendLoggerWakeUp();
		/// <summary>Reads the next reply; an empty array when nothing arrived.</summary>
		byte[] GetNextResponse(TimeoutFlag objTimeoutFlag);
		byte[] GetNextResponse(ref TimeoutFlag objTimeoutFlag, bool a_blnKnownResponseSize);
		/// <summary>Cuts an echo of the command off the front of a reply; false when the reply holds no reply.</summary>
		bool RemoveSendCommand(ref byte[] arResponse);
		/// <summary>True when the bytes are a reply (or an error reply) of the logger.</summary>
		bool IsCommandResponse(byte[] arResponse);
	}

	/// <summary>
	/// A reply's typed arguments: they fill themselves from the received reply.
	/// </summary>
	public interface ILoggerResponseEventArgs
	{
		/// <summary>Reads the values from the reply; false when the reply does not hold them.</summary>
		bool ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger);
		/// <summary>Sets the values back to their defaults.</summary>
		void Clear();
	}

	/// <summary>
	/// Builds the text of a logger family's commands. The transmit prefix and terminator are added when a
	/// command is sent.
	/// </summary>
	public class LoggerCommandBuilder
	{
		//----------------------------------------------------------------
		private Logger m_objLogger;

		//----------------------------------------------------------------
		public LoggerCommandBuilder(Logger objLogger)
		{
			m_objLogger = objLogger;
		}

		//----------------------------------------------------------------
		/// <summary>The logger the commands are built for.</summary>
		public Logger Logger
		{
			get { return m_objLogger; }
		}
	}
}
