// Stand-in: a PrimeLog data logger on a serial line, speaking the binary protocol of 016 DalleRex.PrimeLogComms
// (SOH, address word, command, payload, check byte, ETX; DLE stuffing; little-endian values).
//   mono DeviceSimulator.exe PrimeLog /tmp/dalrex/dev3
// Its line echoes every byte it is sent, as the logger's link does. It keeps a clock, a sensor configuration, two
// logging channels (CVR 1: pulses of digital input A, CVR 2: analogue input) with their logging functions and the
// readings logged since, and answers from them.
using System;
using System.Collections.Generic;
using System.IO;

namespace DeviceSimulator
{
	/// <summary>A simulated PrimeLog logger (one digital and one analogue channel).</summary>
	public class PrimeLog : ISimulatedDevice
	{
		private const byte SOH = 0x81, ETX = 0x83, DLE = 0x10, DLE_VALUE = 0x20;
		// answers in place of the command byte when a request is refused
		private const byte INVALID_CMD = 0xF8, INVALID_PARAMS = 0xF9;
		private const int LOG_RECORD_SIZE = 32, SENSOR_RECORD_SIZE = 11, DEFAULT_CAPACITY = 4096, MAX_VALUES = 60;
		private static readonly DateTime s_dtEpoch = new DateTime(2000, 1, 1);
		// seconds of each measurement interval code
		private static readonly uint[] s_nIntervalSeconds = { 0, 1, 2, 3, 4, 5, 10, 15, 20, 30, 60, 120, 180, 240, 300, 600,
			900, 1200, 1800, 3600, 7200, 10800, 14400, 21600, 43200, 86400 };

		/// <summary>A logging function and the readings it has logged (a ring of Capacity values).</summary>
		private class LogFunction
		{
			public byte[] Record = new byte[LOG_RECORD_SIZE];
			public ushort[] Values = new ushort[DEFAULT_CAPACITY];
			public uint Count;
			public uint Next;
			public long LastSample;
		}

		private readonly ushort m_usAddress = 0x0000;
		private readonly byte m_bySoftwareVersion = 0x23, m_byHardwareVersion = 0x12;
		// channel code 2 (one digital, one analogue), GSM modem
		private readonly ushort m_usOptions = 0x0002 | (2 << 4);
		private readonly uint m_nSerialNo = 40123;
		private long m_lClockOffset;
		private readonly byte[] m_bySensor = { 0x01, 100, 0, 0, 0, 0x00, 0, 0, 0, 0, 3 << 1 };
		private readonly Dictionary<byte, LogFunction> m_objFunctions = new Dictionary<byte, LogFunction>();

		//----------------------------------------------------------------
		public PrimeLog()
		{
			foreach (byte byCVR in new byte[] { 1, 2 })
			{
				LogFunction objFunction = new LogFunction();
				objFunction.Record[0] = byCVR;
				objFunction.Record[4] = 0x10;
				m_objFunctions[byCVR] = objFunction;
			}
		}

		//----------------------------------------------------------------
		public void Run(string a_sPortPath, string[] a_sOptions)
		{
			using (PtyPort objPort = new PtyPort(a_sPortPath))
			{
				Serve(objPort.Input, objPort.Output);
			}
		}

		//----------------------------------------------------------------
		/// <summary>Echoes what comes in and answers every whole frame, until the line closes.</summary>
		public void Serve(Stream a_objInput, Stream a_objOutput)
		{
			byte[] byBuffer = new byte[256];
			List<byte> lstFrame = null;
			int nRead;
			try
			{
				while ((nRead = a_objInput.Read(byBuffer, 0, byBuffer.Length)) > 0)
				{
					a_objOutput.Write(byBuffer, 0, nRead);
					for (int i = 0; i < nRead; i++)
					{
						if (byBuffer[i] == SOH)
						{
							lstFrame = new List<byte>();
						}
						else if (lstFrame != null && byBuffer[i] == ETX)
						{
							byte[] byReply = Answer(lstFrame);
							lstFrame = null;
							if (byReply != null)
							{
								a_objOutput.Write(byReply, 0, byReply.Length);
							}
						}
						else if (lstFrame != null)
						{
							lstFrame.Add(byBuffer[i]);
						}
					}
					a_objOutput.Flush();
				}
			}
			catch (IOException)
			{
				// the other end of the line has gone
			}
		}

		//----------------------------------------------------------------
		/// <summary>The reply frame to a stuffed frame body; null (no answer) for a damaged frame.</summary>
		private byte[] Answer(List<byte> a_lstStuffed)
		{
			List<byte> lstBody = new List<byte>();
			for (int i = 0; i < a_lstStuffed.Count; i++)
			{
				if (a_lstStuffed[i] == DLE)
				{
					if (++i == a_lstStuffed.Count) return null;
					lstBody.Add((byte)(a_lstStuffed[i] ^ DLE_VALUE));
				}
				else
				{
					lstBody.Add(a_lstStuffed[i]);
				}
			}
			// address, command, check byte
			if (lstBody.Count < 4) return null;
			int nSum = 0;
			foreach (byte by in lstBody) nSum += by;
			if ((nSum & 0xFF) != 0) return null;

			byte byCommand = lstBody[2];
			byte[] byPayload = lstBody.GetRange(3, lstBody.Count - 4).ToArray();
			long lNow = Now();
			foreach (LogFunction objFunction in m_objFunctions.Values) Sample(objFunction, lNow);

			List<byte> lstReply = new List<byte>();
			byte byResult = Execute(byCommand, byPayload, lNow, lstReply);
			return Frame(byResult, lstReply);
		}

		//----------------------------------------------------------------
		/// <summary>Carries out one request; returns the command byte to answer with and fills the reply payload.</summary>
		private byte Execute(byte a_byCommand, byte[] a_byPayload, long a_lNow, List<byte> a_lstReply)
		{
			LogFunction objFunction = null;
			switch (a_byCommand)
			{
				case 0x04: // logger information
					a_lstReply.Add(m_bySoftwareVersion);
					a_lstReply.Add(m_byHardwareVersion);
					AddUInt16(a_lstReply, m_usOptions);
					AddUInt32(a_lstReply, m_nSerialNo);
					return a_byCommand;
				case 0x6F: // clear logging memory
					foreach (LogFunction objEach in m_objFunctions.Values) Clear(objEach, a_lNow);
					return a_byCommand;
				case 0x06: // read time and date
					AddUInt32(a_lstReply, Pack(a_lNow));
					return a_byCommand;
				case 0x05: // set time and date
					if (a_byPayload.Length < 4) return INVALID_PARAMS;
					m_lClockOffset += Unpack(BitConverter.ToUInt32(a_byPayload, 0)) - a_lNow;
					return a_byCommand;
				case 0x21: // read sensor configuration
					a_lstReply.AddRange(m_bySensor);
					return a_byCommand;
				case 0x20: // set sensor configuration
					if (a_byPayload.Length < SENSOR_RECORD_SIZE) return INVALID_PARAMS;
					Array.Copy(a_byPayload, m_bySensor, SENSOR_RECORD_SIZE);
					return a_byCommand;
				case 0x40: // set logging function
					if (a_byPayload.Length < LOG_RECORD_SIZE || !m_objFunctions.TryGetValue(a_byPayload[0], out objFunction)) return INVALID_PARAMS;
					if (a_byPayload[3] == 0 || a_byPayload[3] >= s_nIntervalSeconds.Length) return INVALID_PARAMS;
					Array.Copy(a_byPayload, objFunction.Record, LOG_RECORD_SIZE);
					Clear(objFunction, a_lNow);
					return a_byCommand;
				case 0x41: // read logging function
					if (a_byPayload.Length < 1 || !m_objFunctions.TryGetValue(a_byPayload[0], out objFunction)) return INVALID_PARAMS;
					a_lstReply.AddRange(objFunction.Record);
					a_lstReply.Add(objFunction.Record[3]);
					uint nCapacity = (uint)objFunction.Values.Length;
					AddUInt32(a_lstReply, (objFunction.Next + nCapacity - objFunction.Count) % nCapacity);
					AddUInt32(a_lstReply, objFunction.Next);
					AddUInt32(a_lstReply, (objFunction.Next + nCapacity - 1) % nCapacity);
					AddUInt32(a_lstReply, Pack(a_lNow));
					return a_byCommand;
				case 0x44: // stop logging function
					if (a_byPayload.Length < 1 || !m_objFunctions.TryGetValue(a_byPayload[0], out objFunction)) return INVALID_PARAMS;
					objFunction.Record[4] |= 0x10;
					return a_byCommand;
				case 0x45: // read logged data: CVR, position, number of values
					if (a_byPayload.Length < 6 || !m_objFunctions.TryGetValue(a_byPayload[0], out objFunction)) return INVALID_PARAMS;
					uint nPosition = BitConverter.ToUInt32(a_byPayload, 1);
					uint nSize = (uint)objFunction.Values.Length;
					if (nPosition >= nSize) return INVALID_PARAMS;
					// values from the position up to the newest
					uint nAhead = (objFunction.Next + nSize - nPosition) % nSize;
					if (nAhead > objFunction.Count) nAhead = 0;
					int nValues = (int)Math.Min(Math.Min(a_byPayload[5], nAhead), MAX_VALUES);
					a_lstReply.Add(a_byPayload[0]);
					AddUInt32(a_lstReply, nPosition);
					a_lstReply.Add((byte)nValues);
					for (int i = 0; i < nValues; i++) AddUInt16(a_lstReply, objFunction.Values[(nPosition + i) % nSize]);
					return a_byCommand;
				default:
					return INVALID_CMD;
			}
		}

		//----------------------------------------------------------------
		/// <summary>Empties a function's memory and starts it again from now (sized by its value count).</summary>
		private void Clear(LogFunction a_objFunction, long a_lNow)
		{
			uint nCount = BitConverter.ToUInt32(a_objFunction.Record, 17);
			a_objFunction.Values = new ushort[nCount > 0 && nCount < 65536 ? nCount : DEFAULT_CAPACITY];
			a_objFunction.Count = 0;
			a_objFunction.Next = 0;
			uint nInterval = Interval(a_objFunction);
			long lStart = Math.Max(a_lNow, Unpack(BitConverter.ToUInt32(a_objFunction.Record, 9)));
			a_objFunction.LastSample = nInterval > 0 ? lStart - lStart % nInterval : lStart;
		}

		//----------------------------------------------------------------
		/// <summary>Logs the readings due since the last one, at the function's interval boundaries.</summary>
		private void Sample(LogFunction a_objFunction, long a_lNow)
		{
			uint nInterval = Interval(a_objFunction);
			if ((a_objFunction.Record[4] & 0x10) != 0 || nInterval == 0) return;
			uint nStop = BitConverter.ToUInt32(a_objFunction.Record, 13);
			long lEnd = nStop != 0 ? Math.Min(a_lNow, Unpack(nStop)) : a_lNow;
			uint nSize = (uint)a_objFunction.Values.Length;
			// a clock set far forward skips what the memory could not hold anyway
			if ((lEnd - a_objFunction.LastSample) / nInterval > nSize)
			{
				a_objFunction.LastSample = lEnd - (lEnd - a_objFunction.LastSample) % nInterval - nSize * nInterval;
			}
			while (a_objFunction.LastSample + nInterval <= lEnd)
			{
				a_objFunction.LastSample += nInterval;
				a_objFunction.Values[a_objFunction.Next] = Reading(a_objFunction.Record[0], a_objFunction.LastSample, nInterval);
				a_objFunction.Next = (a_objFunction.Next + 1) % nSize;
				if (a_objFunction.Count < nSize) a_objFunction.Count++;
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The reading of a channel for the interval that ends at a time: CVR 1 counts flow pulses (3 to 9 a minute
		/// over the day), CVR 2 is the 12-bit analogue input (a pressure swinging over the day).
		/// </summary>
		private ushort Reading(byte a_byCVR, long a_lTime, uint a_nInterval)
		{
			if (a_byCVR == 1)
			{
				return (ushort)Math.Min(65535, Pulses(a_lTime) - Pulses(a_lTime - a_nInterval));
			}
			return (ushort)Math.Round(2048 + 1024 * Math.Sin(2 * Math.PI * (a_lTime % 86400) / 86400.0));
		}

		/// <summary>Pulses counted on input A from the start of the clock to a time (6 a minute, 3 more or less over the day).</summary>
		private static long Pulses(long a_lTime)
		{
			return (long)Math.Floor(a_lTime / 10.0 + 3 / 60.0 * 86400 / (2 * Math.PI) * (1 - Math.Cos(2 * Math.PI * (a_lTime % 86400) / 86400.0)));
		}

		//----------------------------------------------------------------
		private static uint Interval(LogFunction a_objFunction)
		{
			byte byCode = a_objFunction.Record[3];
			return byCode < s_nIntervalSeconds.Length ? s_nIntervalSeconds[byCode] : 0;
		}

		//----------------------------------------------------------------
		/// <summary>The logger's clock: seconds since 1 January 2000.</summary>
		private long Now()
		{
			return (long)(DateTime.Now - s_dtEpoch).TotalSeconds + m_lClockOffset;
		}

		/// <summary>Logger date-time word: days since 2000 in bits 17 and up, seconds of the day below.</summary>
		private static uint Pack(long a_lSeconds)
		{
			return (uint)((a_lSeconds / 86400) << 17) | (uint)(a_lSeconds % 86400);
		}

		private static long Unpack(uint a_nPacked)
		{
			return (long)(a_nPacked >> 17) * 86400 + (a_nPacked & 0x1FFFF);
		}

		//----------------------------------------------------------------
		private byte[] Frame(byte a_byCommand, List<byte> a_lstPayload)
		{
			List<byte> lstBody = new List<byte>();
			AddUInt16(lstBody, m_usAddress);
			lstBody.Add(a_byCommand);
			lstBody.AddRange(a_lstPayload);
			int nSum = 0;
			foreach (byte by in lstBody) nSum += by;
			lstBody.Add((byte)(-nSum));

			List<byte> lstFrame = new List<byte>();
			lstFrame.Add(SOH);
			foreach (byte by in lstBody)
			{
				if (by == SOH || by == ETX || by == DLE)
				{
					lstFrame.Add(DLE);
					lstFrame.Add((byte)(by ^ DLE_VALUE));
				}
				else
				{
					lstFrame.Add(by);
				}
			}
			lstFrame.Add(ETX);
			return lstFrame.ToArray();
		}

		private static void AddUInt16(List<byte> a_lstBytes, ushort a_usValue)
		{
			a_lstBytes.Add((byte)a_usValue);
			a_lstBytes.Add((byte)(a_usValue >> 8));
		}

		private static void AddUInt32(List<byte> a_lstBytes, uint a_nValue)
		{
			for (int i = 0; i < 4; i++) a_lstBytes.Add((byte)(a_nValue >> (8 * i)));
		}
	}
}
