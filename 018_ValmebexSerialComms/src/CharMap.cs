using System;

namespace Valmebex.SerialComms{

	/// <summary>
	/// One entry of a character set look up table: the byte a device uses and the ASCII (Latin-1) byte it stands for
	/// </summary>
	public class CharMap
		{
		private byte m_bMappedValue;
		private byte m_bASCIIValue;

		public CharMap(byte bMappedValue,byte bASCIIValue)
			{
			m_bMappedValue=bMappedValue;
			m_bASCIIValue=bASCIIValue;
			}

		public byte MappedValue{get{return m_bMappedValue;}}

		public byte ASCIIValue{get{return m_bASCIIValue;}}
		}

	/// <summary>
	/// The names of the ASCII control codes, used to show them in the diagnostics
	/// </summary>
	public enum ASCIIControlChar:byte
		{
		NUL,SOH,STX,ETX,EOT,ENQ,ACK,BEL,BS,HT,LF,VT,FF,CR,SO,SI,
		DLE,DC1,DC2,DC3,DC4,NAK,SYN,ETB,CAN,EM,SUB,ESC,FS,GS,RS,US
		}
}
