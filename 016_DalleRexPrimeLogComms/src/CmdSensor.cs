/*
 * Reads and writes a sensor configuration record: two digital settings with a pair of 16-bit
 * values each, then an analogue setup byte. Decode fills the fields from a good read reply and
 * also derives SensorType from the analogue byte. SetCommand writes the same fields in the same
 * order. SensorType changes only through Decode, so setting Ana by hand leaves it as last decoded.
 */
using System;

namespace DalleRex.PrimeLogComms
{
   public  class CmdSensor:Command
    {
        byte m_bytdiga;
        int m_intM1a;
        int m_intC1a;
        byte m_bytDigb;
        int m_intM1b;
        int m_intC1b;
        byte m_bytAna;
        public const int BIT12_GAIN_DIVIDER = 4;
        public const int BIT8_GAIN_DIVIDER = 64;
        public enum enSensorType { NO_SENSOR, VOLTAGE_mV, VOLTAGE_V, CURRENT, RATIOMETRIC };

        

        public byte DigA
        {
            get { return m_bytdiga; }
            set { m_bytdiga = value; }
        }
        public int M1a
        {
            get { return m_intM1a; }
            set { m_intM1a = value; }
        }
        public int C1a
        {
            get { return m_intC1a; }
            set { m_intC1a = value; }
        }

        public byte DigB
        {
            get { return m_bytDigb; }
            set { m_bytDigb = value; }
        }
        public int M1b
        {
            get { return m_intM1b; }
            set { m_intM1b = value; }
        }
        public int C1b
        {
            get { return m_intC1b; }
            set { m_intC1b = value; }
        }

        public byte Ana
        {
            get { return m_bytAna; }
            set { m_bytAna = value; }
        }
        /// <summary>
        /// Starts as NO_SENSOR, the enum's zero value, until a reply is decoded.
        /// </summary>
        enSensorType m_SensorType;
        public enSensorType SensorType
        {
            get
            {
                return m_SensorType;
            }
        }

        public CmdSensor()
            : base(CommandByte.Read_Sensor_Configuration, 
            CommandByte.Set_Sensor_Configuration)
        {
            
            setcommandLength = 15;
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer,
            bool blnRead)
        {
			RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {
                // Layout read here: DigA 3, M1a 4 to 5, C1a 6 to 7, DigB 8, M1b 9 to 10, C1b 11 to
                // 12 and Ana 13, so the reply needs at least 14 bytes.
                int inx = 3; //+2 for length high and low
                m_bytdiga = receivebuffer[inx++];
                // Each 16-bit value is assembled low byte first whatever the host byte order. The
                // result is never negative and ranges from 0 to 65535.
                m_intM1a = receivebuffer[inx++];
                m_intM1a |= receivebuffer[inx++] << 8;
                m_intC1a = receivebuffer[inx++];
                m_intC1a |= receivebuffer[inx++] << 8;

                m_bytDigb = receivebuffer[inx++];
                m_intM1b = receivebuffer[inx++];
                m_intM1b |= receivebuffer[inx++] << 8;
                m_intC1b = receivebuffer[inx++];
                m_intC1b |= receivebuffer[inx++] << 8;
                m_bytAna = receivebuffer[inx++];

                // Bits 1 to 4 of Ana select the type. For example, Ana 0x06 gives (0x06 & 0x1E) >>
                // 1 = 3, which is CURRENT. Codes 5 to 15 match no case and leave SensorType as it
                // was.
                switch((m_bytAna & 0x1E) >> 1)
                {
                        case(0):
                            m_SensorType = enSensorType.NO_SENSOR;
                            break;
                        case(1):
                            m_SensorType = enSensorType.VOLTAGE_mV;
                            break;
                        case(2):
                            m_SensorType = enSensorType.VOLTAGE_V;
                            break;
                        case(3):
                            m_SensorType = enSensorType.CURRENT;
                            break;
                       case(4):
                            m_SensorType = enSensorType.RATIOMETRIC;
                            break;
                       default:
                           break;
                }
            }
            return (resp);

        }
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int i = 4;
            SetByte(i++, m_bytdiga);
            // Convert.ToUInt16 throws OverflowException if a value set through the properties is
            // negative or above 65535.
            UIntToByte(ref i, Convert.ToUInt16(m_intM1a));
            UIntToByte(ref i, Convert.ToUInt16(m_intC1a));
            SetByte(i++, m_bytDigb);
            UIntToByte(ref i, Convert.ToUInt16(m_intM1b));
            UIntToByte(ref i, Convert.ToUInt16(m_intC1b));
            SetByte(i++, m_bytAna);
            return base.SetCommand(commandAdd);

        }
        
    }
}
