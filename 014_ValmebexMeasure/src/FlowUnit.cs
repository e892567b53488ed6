using DalleRex.CommonData;

namespace Valmebex.Measure
{
	/// <summary>
	/// Flow units, each one holding how many of itself make one litre per second, so litres per
	/// second has base value 1.
	/// </summary>
	public class FlowUnit : Unit
	{

		/// <summary>
		/// Numeric values are what Index returns and what GetIndexString prints by name;
		/// renumbering changes anything stored by number.
		/// </summary>
		public enum Units
		{
			/// <summary>
			/// Mega Litres per day
			/// </summary>
			MLperday = 0,					// MLperday
			/// <summary>
			/// Mega Litres per hour
			/// </summary>
			MLperhour = 1,					// MLperhour
			/// <summary>
			/// Mega Litres per minute
			/// </summary>
			MLperminute = 2,				// MLperminute
			/// <summary>
			/// Mega Litres per second
			/// </summary>
			MLpersecond = 3,				// MLpersecond
			/// <summary>
			/// Centimetre Cubed per day
			/// </summary>
			cm3perday = 4,					// cm3perday
			/// <summary>
			/// Centimetre Cubed per hour
			/// </summary>
			cm3perhour = 5,					// cm3perhour
			/// <summary>
			/// Centimetre Cubed per minute
			/// </summary>
			cm3perminute = 6,				// cm3perminute
			/// <summary>
			/// Centimetre Cubed per second
			/// </summary>
			cm3persecond = 7,				// cm3persecond
			/// <summary>
			/// Litres per day
			/// </summary>
			lperday = 8,					// lperday
			/// <summary>
			/// Litres per hour
			/// </summary>
			lperhour = 9,					// lperhour
			/// <summary>
			/// Litres per minute
			/// </summary>
			lperminute = 10,				// lperminute
			/// <summary>
			/// Litres per second
			/// </summary>
			lpersecond = 11,				// lpersecond

			/// <summary>
			/// Decimetres cubed per day
			/// </summary>
			dm3perday = 12,					// dm3perday
			/// <summary>
			/// Decimetres cubed per hour
			/// </summary>
			dm3perhour = 13,				// dm3perhour
			/// <summary>
			/// Decimetres cubed per minute
			/// </summary>
			dm3perminute = 14,				// dm3perminute
			/// <summary>
			/// Decimetres cubed per second
			/// </summary>
			dm3persecond = 15,				// dm3persecond

			/// <summary>
			/// DecaLitres per day
			/// </summary>
			dalperday = 16,					// dalperday
			/// <summary>
			/// DecaLitres per hour
			/// </summary>
			dalperhour = 17,				// dalperhour
			/// <summary>
			/// DecaLitres per minute
			/// </summary>
			dalperminute = 18,				// dalperminute
			/// <summary>
			/// DecaLitres per second
			/// </summary>
			dalpersecond = 19,				// dalpersecond

			/// <summary>
			/// HectoLitres per day
			/// </summary>
			hlperday = 20,					// hlperday
			/// <summary>
			/// HectoLitres per hour
			/// </summary>
			hlperhour = 21,					// hlperhour
			/// <summary>
			/// HectoLitres per minute
			/// </summary>
			hlperminute = 22,				// hlperminute
			/// <summary>
			/// HectoLitres per second
			/// </summary>
			hlpersecond = 23,				// hlpersecond

			/// <summary>
			/// Metres cubed per day
			/// </summary>
			m3perday = 24,					// m3perday
			/// <summary>
			/// Metres cubed per hour
			/// </summary>
			m3perhour = 25,					// m3perhour
			/// <summary>
			/// Metres cubed per minute
			/// </summary>
			m3perminute = 26,				// m3perminute
			/// <summary>
			/// Metres cubed per second
			/// </summary>
			m3persecond = 27,				// m3persecond

			/// <summary>
			/// US gallons per day
			/// </summary>
			usgalperday = 28,				// usgalperday
			/// <summary>
			/// US gallons per hour
			/// </summary>
			usgalperhour = 29,				// usgalperhour
			/// <summary>
			/// US gallons per minute
			/// </summary>
			usgalperminute = 30,			// usgalperminute
			/// <summary>
			/// US gallons per second
			/// </summary>
			usgalpersecond = 31,			// usgalpersecond

			/// <summary>
			/// US Mega Gallons per day
			/// </summary>
			usmegagalperday = 32,			// usmegagalperday

			/// <summary>
			/// Cubic feet per day
			/// </summary>
			feet3perday = 33,			    // feet3perday
			/// <summary>
			/// Cubic feet per hour
			/// </summary>
			feet3perhour = 34,			    // feet3perhour
            /// <summary>
            /// Cubic feet per minute
            /// </summary>
			feet3perminute = 35,			// feet3perminute
            /// <summary>
            /// Cubic feet per second
            /// </summary>
			feet3persecond = 36,			// feet3persecond

            /// <summary>
            /// Metres per second, the velocity a probe reports; its base value is 1, so it
            /// converts meaningfully only to itself
            /// </summary>
			MetresPerSecond = 37,			// MetresPerSecond

            /// <summary>
            /// No Flow unit selected
            /// </summary>
			none  = 38,

			/// <summary>
			/// The flow unit of a volume per day: Mega Litres per day
			/// </summary>
			VOLUME_PER_DAY = MLperday
		}

		/// <summary>
		/// Builds the single shared table of flow units; every FlowUnit built later copies its
		/// fields from one of these entries.
		/// </summary>
		static FlowUnit()
		{
			#region Unit Constructors
			// Each base value is the flow in this unit equal to 1 l/s. For m3 per hour: 1 l/s is
			// 3600 l/h, which is 3600 / 1000 = 3.6 m3/h. The list leaves out Units.none, so a unit
			// set to none finds no entry.
			FlowUnit[] flowUnit = new FlowUnit[]
			{
				new FlowUnit( M_ResourceManager.GetString( "srmlperday" ),			M_ResourceManager.GetString( "srmegalitre" ) 	  + "/d", Units.MLperday, 		( 60.0 * 60.0 *24.0 ) / 1000000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srmlperhour" ),			M_ResourceManager.GetString( "srmegalitre" ) 	  + "/h", Units.MLperhour, 		( 60.0 * 60.0 ) / 1000000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srmlperminute" ),		M_ResourceManager.GetString( "srmegalitre" ) 	  + "/m", Units.MLperminute, 	( 60.0 ) / 1000000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srmlpersecond" ),		M_ResourceManager.GetString( "srmegalitre" ) 	  + "/s", Units.MLpersecond, 	1.0 / 1000000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srcm3perday" ),			M_ResourceManager.GetString( "srcm3" ) 	  + "/d", Units.cm3perday, 		1000.0 * ( 60.0 * 60.0 *24.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srcm3perhour" ),		M_ResourceManager.GetString( "srcm3" ) 	  + "/h", Units.cm3perhour, 	1000.0 * ( 60.0 * 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srcm3perminute" ),		M_ResourceManager.GetString( "srcm3" ) 	  + "/m", Units.cm3perminute, 	1000.0 * ( 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srcm3persecond" ),		M_ResourceManager.GetString( "srcm3" ) 	  + "/s", Units.cm3persecond, 	1000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srlperday" ),			M_ResourceManager.GetString( "srl" ) 	  + "/d", Units.lperday, 		1.0 * ( 60.0 * 60.0 *24.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srlperhour" ),			M_ResourceManager.GetString( "srl" ) 	  + "/h", Units.lperhour, 		1.0 * ( 60.0 * 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srlperminute" ),		M_ResourceManager.GetString( "srl" ) 	  + "/m", Units.lperminute, 	1.0 * ( 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srlpersecond" ),		M_ResourceManager.GetString( "srl" ) 	  + "/s", Units.lpersecond, 	1.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srdm3perday" ),			M_ResourceManager.GetString( "srdm3" ) 	  + "/d", Units.dm3perday, 		1.0 * ( 60.0 * 60.0 *24.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srdm3perhour" ),		M_ResourceManager.GetString( "srdm3" ) 	  + "/h", Units.dm3perhour, 	1.0 * ( 60.0 * 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srdm3perminute" ),		M_ResourceManager.GetString( "srdm3" ) 	  + "/m", Units.dm3perminute, 	1.0 * ( 60.0 ) ),
				new FlowUnit( M_ResourceManager.GetString( "srdm3persecond" ),		M_ResourceManager.GetString( "srdm3" ) 	  + "/s", Units.dm3persecond, 	1.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srdalperday" ),			M_ResourceManager.GetString( "srdal" ) 	  + "/d", Units.dalperday, 		( 60.0 * 60.0 *24.0 ) / 10.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srdalperhour" ),		M_ResourceManager.GetString( "srdal" ) 	  + "/h", Units.dalperhour, 	( 60.0 * 60.0 ) / 10.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srdalperminute" ),		M_ResourceManager.GetString( "srdal" ) 	  + "/m", Units.dalperminute, 	( 60.0 ) / 10.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srdalpersecond" ),		M_ResourceManager.GetString( "srdal" ) 	  + "/s", Units.dalpersecond, 	1.0 / 10.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srhlperday" ),			M_ResourceManager.GetString( "srhl" ) 	  + "/d", Units.hlperday, 		( 60.0 * 60.0 *24.0 ) / 100.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srhlperhour" ),			M_ResourceManager.GetString( "srhl" ) 	  + "/h", Units.hlperhour, 		( 60.0 * 60.0 ) / 100.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srhlperminute" ),		M_ResourceManager.GetString( "srhl" ) 	  + "/m", Units.hlperminute, 	( 60.0 ) / 100.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srhlpersecond" ),		M_ResourceManager.GetString( "srhl" ) 	  + "/s", Units.hlpersecond, 	1.0 / 100.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srm3perday" ),			M_ResourceManager.GetString( "srm3" ) 	  + "/d", Units.m3perday, 		( 60.0 * 60.0 *24.0 ) / 1000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srm3perhour" ),			M_ResourceManager.GetString( "srm3" ) 	  + "/h", Units.m3perhour, 		( 60.0 * 60.0 ) / 1000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srm3perminute" ),		M_ResourceManager.GetString( "srm3" ) 	  + "/m", Units.m3perminute, 	( 60.0 ) / 1000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srm3persecond" ),		M_ResourceManager.GetString( "srm3" ) 	  + "/s", Units.m3persecond, 	1.0 / 1000.0 ),
				new FlowUnit( M_ResourceManager.GetString( "srusgalperday" ),		M_ResourceManager.GetString( "srUSgal" ) + "/d", Units.usgalperday, 	22824.465323744 ),
				new FlowUnit( M_ResourceManager.GetString( "srusgalperhour" ),		M_ResourceManager.GetString( "srUSgal" ) + "/h", Units.usgalperhour, 	951.019388489 ),
				new FlowUnit( M_ResourceManager.GetString( "srusgalperminute" ),	M_ResourceManager.GetString( "srUSgal" ) + "/m", Units.usgalperminute, 	15.850323141 ),
				new FlowUnit( M_ResourceManager.GetString( "srusgalpersecond" ),	M_ResourceManager.GetString( "srUSgal" ) + "/s", Units.usgalpersecond, 	0.2641720520 ),
				new FlowUnit( M_ResourceManager.GetString( "srusmegagalperday" ),	M_ResourceManager.GetString( "srUSMgal" ) + "/d", Units.usmegagalperday,0.0228244652928 ),
				new FlowUnit( M_ResourceManager.GetString( "srfeet3perday" ),       M_ResourceManager.GetString( "srft3" )   + "/d", Units.feet3perday,	3051.187204728 ),
				new FlowUnit( M_ResourceManager.GetString( "srfeet3perhour" ),      M_ResourceManager.GetString( "srft3" )   + "/h", Units.feet3perhour,	127.132800197 ),
				new FlowUnit( M_ResourceManager.GetString( "srfeet3perminute" ),	M_ResourceManager.GetString( "srft3" )   + "/m", Units.feet3perminute,	2.118880003 ),
				new FlowUnit( M_ResourceManager.GetString( "srfeet3persecond" ),	M_ResourceManager.GetString( "srft3" )	 + "/s", Units.feet3persecond,	0.035314667 ),
				new FlowUnit( M_ResourceManager.GetString( "srmetrespersecond" ),	M_ResourceManager.GetString( "srmetre" ) + "/s", Units.MetresPerSecond,	1.0 )
			};
			#endregion

			// Registers the table under the class name "FlowUnit"; Unit lookups find nothing for
			// this type until this has run.
			M_Instances.Add( typeof( FlowUnit ).Name, flowUnit );
		}

        /// <summary>
        /// Only used to fill the shared table; ordinary callers go through the public constructors,
        /// which copy from that table.
        /// </summary>
        protected FlowUnit(string a_strName, string a_strAbr, Units eIndex, double a_dblBaseValue)
            : base(a_strName, a_strAbr, eIndex, a_dblBaseValue) { }

		/// <summary>
		/// Valid only once m_eIndex holds a FlowUnit.Units value, which Initialise sets when it
		/// finds a matching entry.
		/// </summary>
		public Units GetUnit()
		{
			return (Units) m_eIndex; 
		}

        /// <summary>
        /// Defaults to litres per second, the unit whose base value is 1.
        /// </summary>
        public FlowUnit()
        {
            Initialise(Units.lpersecond);
        }

		/// <summary>
		/// Returns the shared table entry itself, not a copy, or null when there is none, as for
		/// Units.none.
		/// </summary>
		public static FlowUnit GetUnit( Units eUnits )
		{
			return (FlowUnit) Unit.GetUnit( typeof( FlowUnit ), eUnits );
		}

		/// <summary>
		/// Clones the array so callers can reorder it without touching the shared table; the
		/// entries inside are still the shared objects.
		/// </summary>
		public static FlowUnit[] GetUnits()
		{
			return (FlowUnit[]) GetInstancesOf( typeof( FlowUnit ) ).Clone();
		}

        public FlowUnit( Units type )
        {
            Initialise(type);
        }

        /// <summary>
        /// Data-unit codes not listed here leave the unit as none, which matches no table entry, so
        /// the object keeps its empty name and abbreviation.
        /// </summary>
        public FlowUnit( DataUnitsType dataUnitsType )
        {
            Units units = Units.none;
            switch( dataUnitsType.DataUnitsEnum )
            {
                case DataUnitsEnum.lperhour:	        units = Units.lperhour; break;
                case DataUnitsEnum.lpermin:	            units = Units.lperminute; break;
                case DataUnitsEnum.lpersec:	            units = Units.lpersecond; break;
                case DataUnitsEnum.m3perhr:	            units = Units.m3perhour; break;
                case DataUnitsEnum.m3persec:		    units = Units.m3persecond; break;
                case DataUnitsEnum.USGPD:	            units = Units.usgalperday; break;
                case DataUnitsEnum.USGPH:	            units = Units.usgalperhour; break;
                case DataUnitsEnum.USGPM:	            units = Units.usgalperminute; break;
                case DataUnitsEnum.USGPS:	            units = Units.usgalpersecond; break;
                case DataUnitsEnum.USMilGPD:	        units = Units.usmegagalperday; break;
                case DataUnitsEnum.cuft_day:	        units = Units.feet3perday; break;
                case DataUnitsEnum.cuft_hour:	        units = Units.feet3perhour; break;
                case DataUnitsEnum.cuft_min:	        units = Units.feet3perminute; break;
                case DataUnitsEnum.cuft_sec:	        units = Units.feet3persecond; break;
            }
            Initialise( units );
        }

        /// <summary>
        /// Flow units with no data-unit code, such as the ML, cm3, dm3, dal and hl families and
        /// litres or m3 per day and m3 per minute, give 0.
        /// </summary>
        public override DataUnitsEnum GetDataUnitsEnum()
        {
            DataUnitsEnum dataUnitsEnum = 0;
            switch( GetUnit() )
            {
                case Units.lperhour:         dataUnitsEnum = DataUnitsEnum.lperhour; break;
                case Units.lperminute:         dataUnitsEnum = DataUnitsEnum.lpermin; break;
                case Units.lpersecond:         dataUnitsEnum = DataUnitsEnum.lpersec; break;
                case Units.m3perhour:         dataUnitsEnum = DataUnitsEnum.m3perhr; break;
                case Units.m3persecond:	        dataUnitsEnum = DataUnitsEnum.m3persec; break;
                case Units.usgalperday:	        dataUnitsEnum = DataUnitsEnum.USGPD; break;
                case Units.usgalperhour:	    dataUnitsEnum = DataUnitsEnum.USGPH; break;
                case Units.usgalperminute:	    dataUnitsEnum = DataUnitsEnum.USGPM; break;
                case Units.usgalpersecond:	    dataUnitsEnum = DataUnitsEnum.USGPS; break;
                case Units.usmegagalperday:	    dataUnitsEnum = DataUnitsEnum.USMilGPD; break;
                case Units.feet3perday:	        dataUnitsEnum = DataUnitsEnum.cuft_day; break;
                case Units.feet3perhour:	    dataUnitsEnum = DataUnitsEnum.cuft_hour; break;
                case Units.feet3perminute:	    dataUnitsEnum = DataUnitsEnum.cuft_min; break;
                case Units.feet3persecond:	    dataUnitsEnum = DataUnitsEnum.cuft_sec; break;
            }
            return dataUnitsEnum;
        }

        /// <summary>
        /// Returns the volume part of the flow unit. Only litre, m3, cubic foot and US gallon
        /// families are mapped; the rest give a VolumeUnit of none.
        /// </summary>
        public VolumeUnit ToVolumeUnit()
        {
            VolumeUnit.Units volumeUnits = VolumeUnit.Units.none;
            switch( GetUnit() )
            {
                case Units.lperday:
                case Units.lperhour:
                case Units.lperminute:
                case Units.lpersecond:
                    volumeUnits = VolumeUnit.Units.l;
                    break;
                case Units.m3perday:
                case Units.m3perhour:
                case Units.m3perminute:
                case Units.m3persecond:
                    volumeUnits = VolumeUnit.Units.m3;
                    break;
                case Units.feet3perday:
                case Units.feet3perhour:
                case Units.feet3perminute:
                case Units.feet3persecond:
                    volumeUnits = VolumeUnit.Units.ft3;
                    break;
                case Units.usgalperday:
                case Units.usgalperhour:
                case Units.usgalperminute:
                case Units.usgalpersecond:
                    volumeUnits = VolumeUnit.Units.USgal;
                    break;
                // Megagallons per day is the only flow unit built on USMgal.
                case Units.usmegagalperday:
                    volumeUnits = VolumeUnit.Units.USMgal;
                    break;
            }
            return new VolumeUnit( volumeUnits );
        }

		/// <summary>
		/// Gives the enum member name, e.g. "lpersecond", not its number.
		/// </summary>
		public string GetIndexString()
		{
			return m_eIndex.ToString();
		}

        /// <summary>
        /// Returns the time part of the flow unit. Only the litre, m3, US gallon and cubic foot
        /// families and US megagallons per day are mapped; the others give none.
        /// </summary>
        public TimeUnit ToTimeUnit()
        {
            TimeUnit.eType timeType = TimeUnit.eType.none;
            switch( GetUnit() )
            {
                case Units.lperday:
                case Units.m3perday:
                case Units.usgalperday:
                case Units.feet3perday:
                case Units.usmegagalperday:
                    timeType = TimeUnit.eType.days;
                    break;
                case Units.lperhour:
                case Units.m3perhour:
                case Units.usgalperhour:
                case Units.feet3perhour:
                    timeType = TimeUnit.eType.hours;
                    break;
                case Units.lperminute:
                case Units.m3perminute:
                case Units.usgalperminute:
                case Units.feet3perminute:
                    timeType = TimeUnit.eType.minutes;
                    break;
                case Units.lpersecond:
                case Units.m3persecond:
                case Units.usgalpersecond:
                case Units.feet3persecond:
                    timeType = TimeUnit.eType.seconds;
                    break;
            }
            return new TimeUnit( timeType );
        }
    }
}
