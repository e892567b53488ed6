/*
 * Defines the volume units and registers one prototype per unit, with base values counted per
 * litre: litre and dm3 at 1, m3 at 0.001, ml and cm3 at 1000. With these, the inherited ConvertTo
 * turns 3 m3 into 3 / 0.001 * 1 = 3000 l. Instances are built from an enum value, from a
 * DataUnitsType, or from a small index for the three imperial units. GetDataUnitsEnum and
 * GetImperialIndex map back the other way. Units.none has no prototype, so a unit built from it
 * keeps empty fields.
 */
using System;
using DalleRex.CommonData;

namespace Valmebex.Measure
{

    public class VolumeUnit : Unit
    {
        /// <summary>
        /// VOLUME_TIMES_1E6 shares ML's value 11, so both names select the same prototype. The
        /// numbers here are independent of the registration order below.
        /// </summary>
        public enum Units
        {
            ml = 0,
            cm3 = 1,
            l = 2,
            dm3 = 3,
            dal = 4,
            hl = 5,
            m3 = 6,
            ft3 = 7,
            USgal = 8,
            USMgal = 9,
            none = 10,
            ML = 11,
            VOLUME_TIMES_1E6 = ML
        }

        protected VolumeUnit( string a_strName, string a_strAbr, Enum eIndex, double a_dblBaseValue )
            : base( a_strName, a_strAbr, eIndex, a_dblBaseValue ) { }

        static VolumeUnit()
        {
            #region Unit Constructors
            // This array order, not the enum values, decides the order that GetUnits and
            // GetSmallest see.
            VolumeUnit[] units = new VolumeUnit[]
			{
                new VolumeUnit( M_ResourceManager.GetString( "srCubicMetres"),      M_ResourceManager.GetString( "srm3" ),      Units.m3,      1.0 / 1000.0 ),
                new VolumeUnit( M_ResourceManager.GetString( "srHectoLitre"),       M_ResourceManager.GetString( "srhl" ),      Units.hl,      1.0 / 100.0 ),
                new VolumeUnit( M_ResourceManager.GetString( "srDecaLitre"),        M_ResourceManager.GetString( "srdal" ),     Units.dal,     1.0 / 10.0 ),
                new VolumeUnit( M_ResourceManager.GetString( "srCubicDecimetre"),   M_ResourceManager.GetString( "srdm3"),      Units.dm3,     1.0 ),
                new VolumeUnit( M_ResourceManager.GetString( "srLitres" ),	        M_ResourceManager.GetString( "srl" ),       Units.l,	    1.0 ),
				new VolumeUnit( M_ResourceManager.GetString( "srMilliLitres"),      M_ResourceManager.GetString( "srml" ),      Units.ml,      1000.0 ),
				new VolumeUnit( M_ResourceManager.GetString( "srCubicCentimetre"),  M_ResourceManager.GetString( "srcm3" ),     Units.cm3,     1000.0 ),
				new VolumeUnit( M_ResourceManager.GetString( "srCubicFeet"),        M_ResourceManager.GetString( "srft3" ),     Units.ft3,	    1000.0 / 28316.846593 ),
				new VolumeUnit( M_ResourceManager.GetString( "srUSGallons"),        M_ResourceManager.GetString( "srUSgal" ),   Units.USgal,	1000.0 / 3785.411784 ),
				new VolumeUnit( M_ResourceManager.GetString( "srUSMGallons"),       M_ResourceManager.GetString( "srUSMgal" ),  Units.USMgal,   1.0 / 3785411.784 ),
				new VolumeUnit( M_ResourceManager.GetString( "srMegaLitres"),       M_ResourceManager.GetString( "srmegalitre" ),      Units.ML,       1.0 / 1000000.0 )
			};
            #endregion
            // The static constructor runs once per type, so this key is added only on first use of
            // VolumeUnit.
            M_Instances.Add( typeof( VolumeUnit ).Name, units );
        }

        public override DataUnitsEnum GetDataUnitsEnum()
        {
            // Only m3, l, ft3, USgal, USMgal and ML are mapped. ml, cm3, dm3, dal, hl and none
            // give 0.
            DataUnitsEnum dataUnitsEnum = 0;
            switch( GetUnit() )
            {
                case Units.m3:	    dataUnitsEnum = DataUnitsEnum.cu_meter; break;
                case Units.l:		dataUnitsEnum = DataUnitsEnum.liter; break;
                case Units.ft3:		dataUnitsEnum = DataUnitsEnum.cuft; break;
                case Units.USgal:	dataUnitsEnum = DataUnitsEnum.US_gal; break;
                case Units.USMgal:	dataUnitsEnum = DataUnitsEnum.US_miliongal; break;
                case Units.ML:		dataUnitsEnum = DataUnitsEnum.MegaLitres; break;
            }
            return dataUnitsEnum;
        }

        public VolumeUnit( DataUnitsType dataUnitsType )
        {
            // An unmapped input leaves none, which has no prototype. Initialise then changes
            // nothing, leaving an empty name and abbreviation and a base value of 0, and a later
            // ConvertTo from such a unit divides by that 0.
            Units units = Units.none;
            switch( dataUnitsType.DataUnitsEnum )
            {
                case DataUnitsEnum.cu_meter:	    units = Units.m3; break;
                case DataUnitsEnum.liter:	        units = Units.l; break;
                case DataUnitsEnum.US_gal:	        units = Units.USgal; break;
                case DataUnitsEnum.US_miliongal:	units = Units.USMgal; break;
                case DataUnitsEnum.cuft:	        units = Units.ft3; break;
                case DataUnitsEnum.MegaLitres:	    units = Units.ML; break;
            }
            Initialise( units );
        }

        /// <summary>
        /// Returns this very object, not a new one.
        /// </summary>
        public VolumeUnit ToVolumeUnitUnit()
        {
            return this;
        }

        /// <summary>
        /// Defaults to litres, the unit whose base value is 1; Unit.Clone needs this parameterless
        /// constructor.
        /// </summary>
        public VolumeUnit()
        {
            Initialise( Units.l );
        }

        public VolumeUnit( Units type )
        {
            Initialise( type );
        }

        /// <summary>
        /// Hides Unit.GetUnit() with the typed enum. A call through a Unit reference still gets the
        /// untyped Enum.
        /// </summary>
        public Units GetUnit()
        {
            return (Units) m_eIndex;
        }

        /// <summary>
        /// Unlike FlowUnit.GetUnits, this is an instance method. Array.Clone gives a new array that
        /// callers may reorder, but its elements are still the shared prototypes.
        /// </summary>
        public VolumeUnit[] GetUnits()
        {
            return (VolumeUnit[]) GetInstancesOf( typeof( VolumeUnit ) ).Clone();
        }

        public static VolumeUnit GetUnit( Units eUnits )
        {
            // Returns the registered prototype itself, shared by every caller, or null for none.
            return (VolumeUnit) Unit.GetUnit( typeof( VolumeUnit ), eUnits );
        }

        /// <summary>
        /// We need this to convert selection to an appropriate enum used by stringtable.dll
        /// </summary>
        public int GetImperialIndex()
        {
            // Metric units and none give 0, while the three imperial units give 1 to 3, which
            // GetImperialUnits turns back into units.
            int unitType = 0;
            switch( GetUnit() )
            {
                case Units.ft3:	    unitType = 1;break;
                case Units.USgal:	unitType = 2;break;
                case Units.USMgal:unitType = 3;break;
            }
            return unitType;
        }

        public static VolumeUnit GetImperialUnits( int iUnitIndex )
        {
            VolumeUnit volumeUnit;
            // Any other index, 0 included, gives null, so a metric selection comes back as null
            // rather than as a unit.
            switch( iUnitIndex )
            {
                case 1: volumeUnit = new VolumeUnit( VolumeUnit.Units.ft3 );break;
                case 2: volumeUnit = new VolumeUnit( VolumeUnit.Units.USgal );break;
                case 3: volumeUnit = new VolumeUnit( VolumeUnit.Units.USMgal );break;
                default: volumeUnit = null;break;
            }

            return volumeUnit;
        }
    }
}
