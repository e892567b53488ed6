/*
 * Holds export options: flow and pressure units, how many days to export, and whether file names
 * carry a timestamp. The constructor sets the default flow-volume and pressure units, 7 days and
 * timestamped names, while the two export flags start false.
 */
using DalleRex.CommonData;

namespace TelbeNo
{
    public class GALNOZOFormatPluginSettings
    {
        public DataUnitsType FlowUnit { get; set; }
        public DataUnitsType PressureUnit { get; set; }
        //Option exists but hidden
        public bool ExportAllData { get; set; }
        public bool ExportNewDataOnly { get; set; }
        public int DayCount { get; set; }
        public bool IsFilenameTimestamp { get; set; }

        public GALNOZOFormatPluginSettings()
        {
            FlowUnit = new DataUnitsType(DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Flow, DataUnitsEnum.Volume));
            PressureUnit = new DataUnitsType(DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Derived_Pressure_1));

            //Set some defaults
            DayCount = 7;
            // GetFileName reads this flag to pick between "time.site.csv" and "site_extra.csv"
            // names.
            IsFilenameTimestamp = true;
        }
    }
}
