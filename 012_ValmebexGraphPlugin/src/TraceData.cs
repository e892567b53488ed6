/*
 * Links a chart Trace to the LoggingFunction it plots and exposes bindable summaries: date range,
 * value range, min, max and an accumulated total. The constructor subscribes to the trace's
 * BoundsChanged and runs that handler once, so every summary is filled before the first change.
 * ParseLoggingFunction reads all readings into PointBlocks and swaps them into the trace.
 * CalculateMetrics walks the readings inside the x-axis's current range. DataRange and a
 * string-to-visibility converter are declared alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.Graph.DataModel.EventArgs;
using DalleRex.CommonData;
using Valmebex.Graph.DataModel;
using System.Windows;
using System.Windows.Data;
using Valmebex.Graph;

namespace Valmebex.GraphPlugin
{
    public class TraceData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor sets this false as its last step, and no code in this class sets it
        /// true.
        /// </summary>
        public bool NeedsSaving { get; set; }

        private Trace m_Trace;
        private LoggingFunction m_LoggedData;

        /// <summary>
        /// The bounds handler changes this one Range in place, so ValueRange always returns the
        /// same object, and no notification is raised for it.
        /// </summary>
        Range m_ValueRange = new Range();
        /// <summary>
        /// These hold a short date plus short time, for example the start and end of the trace's x
        /// bounds, and are empty only until the constructor runs.
        /// </summary>
        string m_DateStart = "";
        string m_DateEnd = "";
        string m_AdditionalInfo = "";
        DataUnitsType m_Units = new DataUnitsType(DataUnitsEnum.Default);
        public LoggingFunction LoggedData { get { return m_LoggedData; } }
        public DataUnitsType Units 
        { 
            get { return m_Units; } 
            set
            { 
                m_Units = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Units"));
            }
        }

        /// <summary>
        /// This is recomputed on every get from the logging function currently held, so it follows
        /// any later ParseLoggingFunction call.
        /// </summary>
        public string DataTypeKey { get { return GetDataTypeKey(m_LoggedData); } }

        public string AdditionalInfo
        {
            get { return m_AdditionalInfo; }
            set
            {
                m_AdditionalInfo = value;
                NotifyPropertyChanged("AdditionalInfo");
            }
        }

        

        public Trace Trace { get { return m_Trace; } }
        public string DateStart { get { return m_DateStart; } }
        public string DateEnd { get { return m_DateEnd; } }
        public Range ValueRange { get { return m_ValueRange; } }

        double m_Total = 0.0;
        public double Total 
        { 
            get { return m_Total; } 
            set 
            { 
                m_Total = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Total"));
            } 
        }
        double m_Min = 0.0;
        public double Min
        {
            get { return m_Min; }
            set
            {
                m_Min = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Min"));
            }
        }
        double m_Max = 0.0;
        public double Max 
        { 
            get { return m_Max; } 
            set 
            { 
                m_Max = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Max"));
            } 
        }
        /// <summary>
        /// The setter recalculates before notifying, so Total is already in the new units when
        /// listeners hear that TotalUnits changed.
        /// </summary>
        DataUnitsEnum m_TotalUnits = DataUnitsEnum.Metres;
        public DataUnitsEnum TotalUnits 
        {
            get { return m_TotalUnits; }
            set
            {
                m_TotalUnits = value;

                CalculateMetrics();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TotalUnits"));
            }
        }
        /// <summary>
        /// CalculateMetrics overwrites this on every run that gets past its chart and axis checks,
        /// so a value set from outside lasts only until the next run.
        /// </summary>
        bool m_IsTotalable = false;
        public bool IsTotalable 
        {
            get { return m_IsTotalable; }
            set
            {
                m_IsTotalable = value;

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTotalable"));
            }
        }
       

        /// <summary>
        /// Both fields must be set before TotalUnits is assigned, because its setter calls
        /// CalculateMetrics, which reads m_Trace and LoggedData.
        /// </summary>
        public TraceData(Trace a_Trace, LoggingFunction a_LoggedData)
        {
            m_Trace = a_Trace;
            m_LoggedData = a_LoggedData;

            m_Trace.BoundsChanged += new Trace.BoundsChangedDelegate(m_Trace_BoundsChanged);

            TotalUnits = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.ACCUMULATOR, DalleRex.CommonData.DataUnitsEnum.Metres);
            CalculateMetrics();


            InitialiseData();
            NeedsSaving = false;
        }


        /// <summary>
        /// Reparses the logging function already held, for example to redraw the same readings in
        /// other units.
        /// </summary>
        public void ReparseExistingLoggingFunction(DateTimeAxisCalculator a_AxisCalc, DataUnitsType a_UnitsToParse)
        {
            ParseLoggingFunction(m_LoggedData, a_AxisCalc, a_UnitsToParse);
        }
        public void ParseLoggingFunction(LoggingFunction a_LoggedData, DateTimeAxisCalculator a_AxisCalc, DataUnitsType a_UnitsToParse)
        {
            List<PointBlock> pointBlocks = new List<PointBlock>();
            PointBlock curBlock = new PointBlock();

            double dataPoint = 0.0;
            DateTime dataDate = DateTime.Now;

            // Readings are fetched in the requested units, and the starting values of dataPoint
            // and dataDate are overwritten by the call.
            bool hasMore = a_LoggedData.GetFirstReading(ref dataPoint, ref dataDate, a_UnitsToParse.DataUnitsEnum);
            while (hasMore)
            {
                // A reading of -9999.99 closes the current block. For example, readings 1, 2,
                // -9999.99, -9999.99, 3 give two blocks, [1,2] and [3], because an empty block is
                // never kept.
                if (dataPoint == -9999.99)
                {
                    if (curBlock.PointList.Count > 0)
                    {
                        pointBlocks.Add(curBlock);
                    }
                    curBlock = new PointBlock();
                }
                else
                {
                    // X is the reading's date mapped through the axis calculator, and Y is the raw
                    // value.
                    curBlock.PointList.Add(new System.Windows.Point(a_AxisCalc.DateTimeToDouble(dataDate), dataPoint));
                }

                // Get next one
                hasMore = a_LoggedData.GetNextReading(out dataPoint, out dataDate);
            }

            // This flushes the last block, since the loop only adds a block when it meets a
            // separator.
            if (curBlock.PointList.Count > 0)
            {
                pointBlocks.Add(curBlock);
            }

            Units = a_UnitsToParse;
            NotifyPropertyChanged("Units");

            // All readings have been read into new blocks before the trace's list is cleared, so
            // the old points stay until the new set is complete.
            Trace.SuspendRedraw();

            Trace.PointBlockList.Clear();

            foreach (PointBlock pb in pointBlocks)
            {
                Trace.PointBlockList.Add(pb);
            }


            Trace.ResumeRedraw();

            // The stored logging function changes only after the trace holds its data, and metrics
            // are not recalculated here.
            m_LoggedData = a_LoggedData;
        }

        public static string GetDataTypeKey(LoggingFunction loggingFunction)
        {
            // For Instant or Average readings the key is the readings type's string followed by
            // Type, and for any other readings type it is Type alone.
            string dataTypeKey = String.Format(((loggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Instant || loggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Average) ? "{0}" : string.Empty) + "{1}",
                                               loggingFunction.ReadingsType,
                                               loggingFunction.Type);

            // Only a Fault event type changes the key, by adding "Fault". Every other type, None
            // included, leaves it as it is.
            var eventType = GetEventBlockType(loggingFunction);
            switch (eventType)
            {
                case EventDataBlockTypes.Fault:
                    dataTypeKey += EventDataBlockTypes.Fault.ToString();
                    break;
            }

            return dataTypeKey;
        }

        public EventDataBlockTypes GetEventBlockType()
        {
            return GetEventBlockType(LoggedData);
        }
        /// <summary>
        /// This walks back through DerivedDataOrigin and returns the type of the first
        /// DerivedEventDataBlock it finds. It returns None for null input, or when the chain ends
        /// or its origin is not a LoggingFunction.
        /// </summary>
        public static EventDataBlockTypes GetEventBlockType(LoggingFunction loggingFunction)
        {
            EventDataBlockTypes eventType = EventDataBlockTypes.None;

            LoggingFunction lf = loggingFunction;
            while (lf != null)
            {
                if (lf.DerivedEventDataBlock != null)
                {
                    eventType = lf.DerivedEventDataBlock.Type;
                    break;
                }
                lf = lf.DerivedDataOrigin as LoggingFunction;
            }

            return eventType;
        }

        public void CalculateMetrics()
        {
            // Nothing changes when the trace has no parent chart or its x-axis is not date-based,
            // so earlier Min, Max and Total values stay.
            if (m_Trace.ParentChart != null)
            {
                double total = 0.0;
                double min = 0.0;
                double max = 0.0;

                int DP = 3; // set accuracy of reading to 3dp

                DateTimeAxisCalculator dtAxis = m_Trace.XAxis.AxisCalculator as DateTimeAxisCalculator;
                if (dtAxis == null)
                    return;
                Range axisRange = m_Trace.XAxis.GetCurrentRange();
                DateTime start = dtAxis.DoubleToDateTime(axisRange.Start);
                DateTime end = dtAxis.DoubleToDateTime(axisRange.End);

                double value = 0.0;
                DateTime readingDate = start;

                // A trace is totalable only when it is INST, its readings are Normal or Average,
                // and its units convert to the default INST units. The conversion of 1 is only a
                // check, and its result is overwritten by the next reading.
                IsTotalable = LoggedData.Type == LoggingFunctionEnum.INST && 
                    (LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Normal || LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Average) &&
                    DataUnitsType.TryConvertUnits(1, Units.DataUnitsEnum, DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.INST, DataUnitsEnum.Default), out value);



                if (m_LoggedData.GetFirstReading(out value, out readingDate, start, Units, true))
                {
                    bool firstTime = true;
                    do
                    {
                        if (value != LoggingFunction.NO_VALUE)
                        {
                            // Min and max use only readings from start to end inclusive, while the
                            // total below adds every non-NO_VALUE reading the iterator returns.
                            if (readingDate >= start && readingDate <= end)
                            {
                                // The first reading in range seeds both min and max. If no reading
                                // falls in range, both stay 0.
                                if (firstTime)
                                {
                                    min = System.Math.Round(value, DP);
                                    max = System.Math.Round(value, DP);
                                }
                                else
                                {
                                    if (value < min)
                                        min = System.Math.Round(value, DP);
                                    if (value > max)
                                        max = System.Math.Round(value, DP);
                                }

                                firstTime = false;
                            }


                            if (IsTotalable)
                            {
                                // Each reading is taken to millimetres, multiplied by the logging
                                // interval in seconds, then converted to TotalUnits. For example,
                                // a reading equal to 2 mm over a 60 s interval adds 120 mm, which
                                // is 0.12 when TotalUnits is Metres.
                                value = DataUnitsType.ConvertUnits(value, Units.DataUnitsEnum, DataUnitsEnum.Millimetres);

                                total += DataUnitsType.ConvertUnits(value * LoggedData.DataInterval.TotalSeconds, DataUnitsEnum.Millimetres, TotalUnits);
                            }
                        }
                    } while (m_LoggedData.GetNextReading(out value, out readingDate, end));
                }

                // NaN is used for a trace that cannot be totalled, and the total is rounded to the
                // same 3 decimal places as min and max.
                if (IsTotalable)
                    Total = System.Math.Round(total, DP);
                else
                    Total = double.NaN;

                // These setters raise PropertyChanged even when the value is unchanged.
                Min = min;
                Max = max;
            }
        }

        private void InitialiseData()
        {
            // This feeds the trace's current DataBounds through the same path as a live bounds
            // change.
            m_Trace_BoundsChanged(m_Trace, new RangeChangedEventArgs(m_Trace.DataBounds));
        }


        void m_Trace_BoundsChanged(Trace a_ModfiedTrace, RangeChangedEventArgs e)
        {
            DateTimeAxisCalculator dtAxis = m_Trace.XAxis.AxisCalculator as DateTimeAxisCalculator;

            DateTime rangeStart = DateTime.Now;
            DateTime rangeEnd = DateTime.Now;
            // When the x-axis is not date-based, both ends fall back to the current time.
            if (dtAxis != null)
            {
                rangeStart = dtAxis.DoubleToDateTime(e.X.Start);
                rangeEnd = dtAxis.DoubleToDateTime(e.X.End);
            }
            m_DateStart = String.Format("{0} {1}", rangeStart.ToShortDateString(), rangeStart.ToShortTimeString());
            m_DateEnd = String.Format("{0} {1}", rangeEnd.ToShortDateString(), rangeEnd.ToShortTimeString());

            // The y bounds are rounded to 2 decimal places, for example 12.3456 becomes 12.35,
            // while metrics use 3.
            m_ValueRange.Start = System.Math.Round(e.Y.Start, 2);
            m_ValueRange.End = System.Math.Round(e.Y.End, 2);

            
            CalculateMetrics();

            // Only the date strings are announced here. Min, Max and Total were already announced
            // by their setters inside CalculateMetrics.
            if (PropertyChanged != null)
            {
                // Send off our property changed notifications
                PropertyChanged(this, new PropertyChangedEventArgs("DateStart"));
                PropertyChanged(this, new PropertyChangedEventArgs("DateEnd"));
            }
        }



        private void NotifyPropertyChanged(string a_Property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(a_Property));
            }
        }
    }



    public enum DataRange
    {
        Custom,
        Last24Hours,
        Last7Days,
        ThisWeek,
        LastWeek,
        Last2Weeks,
        Last30Days,
        ThisMonth,
        LastMonth,
        ThisYear,
        LastYear
    }

    [ValueConversion(typeof(String), typeof(Visibility))]
    public class StringToVisibilityConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast to string. An empty string collapses the element, and any other
            // string shows it.
            if (((string)value).Length == 0)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only, from string to Visibility.
            throw new NotImplementedException("ConvertBack is not supported on StringToVisibilityConverter");
        }
    }
}
