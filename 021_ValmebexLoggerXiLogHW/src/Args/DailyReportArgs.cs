/*
 * Decodes one day of binary readings into a sequential-layout structure. The layout is 96 flow
 * floats, then 96 pressure floats, then 4 bytes of flow total, then the maximum and minimum
 * pressure as floats. PopulateDay pins the raw bytes and marshals them into the structure, then
 * CheckValues replaces out-of-range flow and pressure samples with a no-value marker. The
 * properties give copies or converted views of that structure.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.CommonData;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for DailyReportArgs.
	/// </summary>
	public class DailyReportArgs
	{
		#region Member Variables
		private DAYS_READINGS m_DaysReadings;
		private DateTime m_Date;
		private BoardProperties m_Board;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public DailyReportArgs(DateTime dt)
		{
			m_Date = dt;
			m_DaysReadings=new DAYS_READINGS();
		}
		#endregion

		#region Properties

		public int FlowTotal
		{
			get
			{
				// BitConverter reads the four bytes in the machine's byte order.
				return BitConverter.ToInt32(this.m_DaysReadings.FlowRain,0); 
			}
			set
			{
				// The setter stores the bytes low byte first. For example, 0x01020304 is stored as
				// 04, 03, 02, 01.
				this.m_DaysReadings.FlowRain[0]=(byte)(value & 0xff);
				this.m_DaysReadings.FlowRain[1]=(byte)((value & 0xff00)>>8);
				this.m_DaysReadings.FlowRain[2]=(byte)((value & 0xff0000)>>16);
				this.m_DaysReadings.FlowRain[3]=(byte)((value & 0xff000000)>>24);
			}
		}

		public DateTime Date
		{
			get{return m_Date;}
		}

		public float Min
		{
			get{return this.m_DaysReadings.MinPressure;}
		}

		public float Max
		{
			get{return this.m_DaysReadings.MaxPressure;}
		}

		public double[] Pressure
		{
			get
			{
				// Returns a new double array widened from the floats, so callers cannot change the
				// stored readings.
				double[] values = new double[this.m_DaysReadings.Pressure.Length];
				Array.Copy(this.m_DaysReadings.Pressure,0,values,0,this.m_DaysReadings.Pressure.Length);
				return values;
			}
		}

		public double[] Flow
		{
			get
			{
				double[] values = new double[this.m_DaysReadings.Flow.Length];
				Array.Copy(this.m_DaysReadings.Flow,0,values,0,this.m_DaysReadings.Flow.Length);
				return values;
			}
		}

		public int BufferSize
		{
			get
			{
				// With the marshalled layout this is 96*4 + 96*4 + 4 + 4 + 4 = 780 bytes.
				return Marshal.SizeOf(this.m_DaysReadings);
			}
		}

		public BoardProperties Board
		{
			get{return m_Board;}
			set{m_Board = value;}
		}

		#endregion

		#region Methods
		public void PopulateDay(ArrayList rawData)
		{
			int bufferSize = this.BufferSize;
			// Input longer than the structure is rejected before anything is marshalled.
			if (rawData.Count > bufferSize)
			{
				throw new Exception(XiLogRes.GetResourceString("srInvalidSourceData"));
			}
			// The byte array is pinned so that its address stays fixed while PtrToStructure reads
			// from it. The handle is freed in the finally block even when marshalling throws.
			GCHandle handle = GCHandle.Alloc((byte[])rawData.ToArray(typeof(byte)), GCHandleType.Pinned);
			try
			{
				IntPtr ptr = handle.AddrOfPinnedObject();
				this.m_DaysReadings=(DAYS_READINGS)Marshal.PtrToStructure(ptr,typeof(DAYS_READINGS));
			}
			finally
			{
				handle.Free();
			}
			// Out-of-range samples are replaced only after the new structure is in place.
			this.CheckValues();
		}

		private static void MarshalCopy(byte[] sourceData, int sourceStart, int sourceLength, Array destination, Type arrayType)
		{
			if (arrayType == typeof(float))
			{
				float[] values = new float[destination.Length];
				int src=0;
				for (int i=sourceStart;i<sourceStart+sourceLength;i+=4)
				{
					if (src == sourceLength)
					{
						break;
					}
					values[src] = BitConverter.ToSingle(sourceData,i);
					src++;
				}
				Array.Copy(values,0,destination,0,destination.Length);
			}
			else if (arrayType == typeof(byte))
			{
				Array.Copy(sourceData,0,(byte[])destination,0,destination.Length);
			}
		}
		#endregion

		#region Private Methods
		private void CheckValues()
		{
			this.CheckValues(this.m_DaysReadings.Flow);
			this.CheckValues(this.m_DaysReadings.Pressure);
		}

		/// <summary>
		/// Changes the array in place. It uses LoggingFunction.NO_VALUE as the replacement, or
		/// -9999.99f if that conversion throws.
		/// </summary>
		private void CheckValues(float[] values)
		{

			float noValue = 0;
			try
			{
				noValue = (float)LoggingFunction.NO_VALUE;
			}
			catch
			{
				noValue = -9999.99f;
			}
			for (int i = 0;i<values.Length;i++)
			{
				try
				{
					// This catches float.MaxValue and positive infinity.
					if (values[i] >= float.MaxValue)
					{
						values[i] = noValue;
					}
					else
					{
						double doubleValue=double.Parse(values[i].ToString());
						long longValue=(long)values[i];
						// A positive reading whose conversion to long comes out negative is
						// treated as out of range and replaced.
						if (doubleValue > 0 && longValue < 0)
						{
							values[i] = noValue;
						}
					}
				}
				catch
				{
					values[i] = noValue;
				}

			}
		}
		#endregion

		#region Structures
		[StructLayout(LayoutKind.Sequential)] 
		public class DAYS_READINGS
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=96)]
			public float[] Flow = new float[96];
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=96)]
			public float[] Pressure = new float[96];
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte[] FlowRain=new byte[4];
			public float MaxPressure;
			public float MinPressure;
			public DAYS_READINGS()
			{
			}
		}
		#endregion
	}
}
