/*
 * Holds per-channel settings as plain objects: AnaChannel groups a sensor byte, a float range and
 * four signed 16-bit values, and DigChannel groups a sensor byte with two float values. Each
 * property reads or writes its backing field directly, with no range check or conversion, so
 * callers own any validation.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class AnaChannel
    {
        private byte m_bytSensor;
        private float m_fltRange;
        /// <summary>
        /// These four Int16 fields accept any value from -32768 to 32767, including negatives.
        /// </summary>
        private Int16 m_shtCalib;
        private Int16 m_shtZeroReading;
        private Int16 m_shtNonLinear;
        private Int16 m_shtGroundLevel;

        public byte Sensor
        {
            get { return m_bytSensor; }
            set { m_bytSensor = value; }
        }
        public float Range
        {
            get { return m_fltRange; }
            set { m_fltRange = value; }
        }
        public Int16 Calib
        {
            get { return m_shtCalib; }
            set { m_shtCalib = value; }
        }
        public Int16 ZeroReading
        {
            get { return m_shtZeroReading; }
            set { m_shtZeroReading = value; }
        }
        public Int16 NonLinear
        {
            get { return m_shtNonLinear; }
            set { m_shtNonLinear = value; }
        }
        public Int16 GroundLevel
        {
            get { return m_shtGroundLevel; }
            set { m_shtGroundLevel = value; }
        }
        /// <summary>
        /// Assigns nothing, so a new channel has every number at zero until a caller sets it.
        /// </summary>
        public AnaChannel()
        {
        }
    }

    public class DigChannel
    {
        private byte m_bytSensor;
        private float m_fltCalib;
        private float m_fltByPassCalib;

        public byte Sensor
        {
            get { return m_bytSensor; }
            set { m_bytSensor = value; }
        }
        public float Calib
        {
            get { return m_fltCalib; }
            set { m_fltCalib = value; }
        }
        public float ByPassCalib
        {
            get { return m_fltByPassCalib; }
            set { m_fltByPassCalib = value; }
        }

        /// <summary>
        /// Likewise leaves the sensor byte at 0 and both floats at 0.0.
        /// </summary>
        public DigChannel()
        {
        }
    }
}
