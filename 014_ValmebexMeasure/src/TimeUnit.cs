namespace Valmebex.Measure
{
	/// <summary>
	/// Time units, each holding its length in seconds, so seconds has base value 1.
	/// </summary>
	public class TimeUnit : Unit
	{
        protected TimeUnit( string a_strName, string a_strAbr, eType eIndex, double a_dblBaseValue )
            : base( a_strName, a_strAbr, eIndex, a_dblBaseValue ) { }

        /// <summary>
        /// none has no table entry, so a TimeUnit of none keeps empty name and abbreviation and a
        /// zero base value.
        /// </summary>
        public enum eType
        {
            none = 0,
            seconds = 1,
            minutes = 2,
            hours = 3,
            days = 4
        };

        /// <summary>
        /// Defaults to seconds, the unit whose base value is 1; Unit.Clone needs it.
        /// </summary>
        public TimeUnit()
        {
            Initialise(eType.seconds);
        }

        public TimeUnit( eType type )
        {
            Initialise(type);
        }

        /// <summary>
        /// Base values here are lengths in seconds, so a value is multiplied by this unit's base
        /// value to reach seconds and divided by the target's: 2 hours gives 120 minutes.
        /// </summary>
        public override double ConvertTo( double dblValue, Unit a_newMeasure )
        {
            return (dblValue * m_dblBaseValue) / a_newMeasure.BaseValue;
        }

        public eType GetUnit()
        {
            return (eType) m_eIndex;
        }

		static TimeUnit()
		{
            #region Unit Constructors
			// Unlike flow and volume, these base values grow with unit size, e.g. hours is 60 * 60
			// = 3600.
			TimeUnit[] values = new TimeUnit[]
			{
				new TimeUnit( M_ResourceManager.GetString( "srSeconds"),	M_ResourceManager.GetString( "srs" ),	eType.seconds,	1.0 ),
				new TimeUnit( M_ResourceManager.GetString( "srMinutes"),	M_ResourceManager.GetString( "srm" ),	eType.minutes,	1.0 * 60.0 ),
				new TimeUnit( M_ResourceManager.GetString( "srHours"),		M_ResourceManager.GetString( "srh" ),	eType.hours,	1.0 * 60.0 * 60.0 ),
				new TimeUnit( M_ResourceManager.GetString( "srDays"),		M_ResourceManager.GetString( "srd" ),	eType.days,		1.0 * 60.0 * 60.0 * 24.0 )
			};
            #endregion
			// Registers the table under the class name "TimeUnit" for Unit lookups.
			M_Instances.Add( typeof( TimeUnit ).Name, values );
		}
	}
}
