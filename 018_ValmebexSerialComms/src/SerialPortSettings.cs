using System;

namespace Valmebex.SerialComms{

	/// <summary>
	/// Baud rates. Each value is the rate itself, because it goes straight into DCB.BaudRate.
	/// </summary>
	public enum BaudRate
		{
		BAUDRATE_110=110,
		BAUDRATE_300=300,
		BAUDRATE_600=600,
		BAUDRATE_1200=1200,
		BAUDRATE_2400=2400,
		BAUDRATE_4800=4800,
		BAUDRATE_9600=9600,
		BAUDRATE_14400=14400,
		BAUDRATE_19200=19200,
		BAUDRATE_38400=38400,
		BAUDRATE_57600=57600,
		BAUDRATE_115200=115200
		}

	/// <summary>
	/// Parity, with the Win32 DCB codes. Both spellings in use name the same values.
	/// </summary>
	public enum Parity:byte
		{
		None=0,
		Odd=1,
		Even=2,
		Mark=3,
		Space=4,
		NONE=None,
		ODD=Odd,
		EVEN=Even,
		MARK=Mark,
		SPACE=Space
		}

	/// <summary>
	/// Stop bits, with the Win32 DCB codes. Both spellings in use name the same values.
	/// </summary>
	public enum StopBits:byte
		{
		OneStopBit=0,
		OnePt5StopBits=1,
		TwoStopBits=2,
		STOPBITS_1=OneStopBit,
		STOPBITS_1_5=OnePt5StopBits,
		STOPBITS_2=TwoStopBits
		}

	/// <summary>
	/// Flow control; the flags can be combined. Both spellings of "none" name the same value.
	/// </summary>
	[Flags]
	public enum FlowControl
		{
		NONE=0,
		None=NONE,
		RTSCTS=0x01,
		DTRDSR=0x02,
		XONXOFF=0x04
		}

	/// <summary>
	/// The port number and line settings of a serial port.
	/// </summary>
	public class SerialPortSettings
		{
		private byte m_bPort=1;
		private BaudRate m_eBaudRate=BaudRate.BAUDRATE_9600;
		private Parity m_eParity=Parity.None;
		private byte m_bDataBits=8;
		private StopBits m_eStopBits=StopBits.OneStopBit;
		private FlowControl m_eFlowControl=FlowControl.NONE;

		/// <summary>
		/// COM1, 9600 baud, no parity, 8 data bits, 1 stop bit, no flow control
		/// </summary>
		public SerialPortSettings(){}

		public SerialPortSettings(byte bPort,BaudRate eBaudRate,Parity eParity,byte bDataBits,StopBits eStopBits,FlowControl eFlowControl)
			{
			m_bPort=bPort;
			m_eBaudRate=eBaudRate;
			m_eParity=eParity;
			m_bDataBits=bDataBits;
			m_eStopBits=eStopBits;
			m_eFlowControl=eFlowControl;
			}

		/// <summary>
		/// The COM port number (1 is COM1)
		/// </summary>
		public byte Port
		{
			get{return m_bPort;}
			set{m_bPort=value;}
		}

		public BaudRate BaudRate
		{
			get{return m_eBaudRate;}
			set{m_eBaudRate=value;}
		}

		public Parity Parity
		{
			get{return m_eParity;}
			set{m_eParity=value;}
		}

		public byte DataBits
		{
			get{return m_bDataBits;}
			set{m_bDataBits=value;}
		}

		public StopBits StopBits
		{
			get{return m_eStopBits;}
			set{m_eStopBits=value;}
		}

		public FlowControl FlowControl
		{
			get{return m_eFlowControl;}
			set{m_eFlowControl=value;}
		}

		public SerialPortSettings Clone()
			{
			return (SerialPortSettings)MemberwiseClone();
			}
		}
}
