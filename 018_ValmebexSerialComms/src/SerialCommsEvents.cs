using System;

namespace Valmebex.SerialComms{

	/// <summary>
	/// What a comms event reports
	/// </summary>
	public enum CommsEventType
		{
		Transmit,
		Receive,
		DuplexResponse,
		Description
		}

	public delegate void CommsEventHandler(object sender,SerialCommsEventArgs e);

	/// <summary>
	/// The port and the bytes of a connect, disconnect or traffic event
	/// </summary>
	public class SerialCommsEventArgs:EventArgs
		{
		private SerialPort m_objSerialPort;
		private CommsEventType m_eCommsEventType;
		private byte[] m_arBuffer;

		/// <summary>
		/// A connect or disconnect event: a description with no bytes
		/// </summary>
		public SerialCommsEventArgs(SerialPort objSerialPort):this(objSerialPort,CommsEventType.Description,new byte[0]){}

		public SerialCommsEventArgs(SerialPort objSerialPort,CommsEventType eCommsEventType,byte[] arBuffer)
			{
			m_objSerialPort=objSerialPort;
			m_eCommsEventType=eCommsEventType;
			m_arBuffer=arBuffer;
			}

		public SerialPort SerialPort{get{return m_objSerialPort;}}

		public CommsEventType CommsEventType{get{return m_eCommsEventType;}}

		public byte[] Buffer{get{return m_arBuffer;}}
		}
}
