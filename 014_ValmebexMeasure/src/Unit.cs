/*
 * Serves as the common base for unit types whose prototypes live in one shared table. Each
 * subclass's static constructor adds an array of prototypes under its type name, and its public
 * constructors call Initialise to copy name, abbreviation, enum index and base value from the
 * matching prototype. A base value counts how many of that unit make one reference amount, so
 * ConvertTo divides by the source's and multiplies by the target's. Comparisons, GetSmallest and
 * GreatestOf rank units by that same number.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;

namespace Valmebex.Measure
{
    public class Unit
    {
        /// <summary>
        /// Keys are the simple type Name and values are the Unit[] registered by that subclass.
        /// Hashtable.Add throws on a second registration under the same name.
        /// </summary>
        protected static Hashtable M_Instances = new Hashtable();

        /// <summary>
        /// Gives localised names and abbreviations from the "Valmebex.Measure.Language" resources in
        /// this assembly.
        /// </summary>
        protected static ResourceManager M_ResourceManager = new ResourceManager( "Valmebex.Measure.Language", Assembly.GetExecutingAssembly() );

        protected string m_strName = "";
        protected string m_strAbreviation = "";
        
        /// <summary>
        /// Conversions and ordering both rest on this number. For TimeUnit it is instead the length
        /// in seconds.
        /// </summary>
        protected double m_dblBaseValue;
        protected Enum m_eIndex;
        

        protected Unit( string a_strName, string a_strAbr, Enum eIndex, double a_dblBaseValue )
        {
            m_strName       = a_strName;
            m_strAbreviation= a_strAbr;
            m_dblBaseValue  = a_dblBaseValue;
            m_eIndex        = eIndex;
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public string Abreviation
        {
            get
            {
                return m_strAbreviation;
            }
        }

        public double BaseValue 
        {
            get
            {
                return m_dblBaseValue;
            }
        }

        public int Index
        {
            get
            {
                // Convert.ToInt32 on a boxed enum gives its underlying number; for example,
                // FlowUnit.Units.lpersecond gives 11.
                return Convert.ToInt32( m_eIndex );
            }
        }

        /// <summary>
        /// Needs a public constructor with no parameters on the actual subclass.
        /// </summary>
        public Unit Clone()
        {
            // If the runtime type has no public parameterless constructor, GetConstructor returns
            // null and Invoke throws. Whatever that constructor initialised is then overwritten
            // field by field.
            Unit theClonedMeasure = (Unit) GetType().GetConstructor( new Type[0] ).Invoke( new object[0] );
            theClonedMeasure.m_strName          = m_strName;
            theClonedMeasure.m_strAbreviation   = m_strAbreviation;
            theClonedMeasure.m_eIndex           = m_eIndex;
            theClonedMeasure.m_dblBaseValue     = m_dblBaseValue;
            return theClonedMeasure;
        }

        public virtual DalleRex.CommonData.DataUnitsEnum GetDataUnitsEnum()
        {
            // Units with no mapping give 0. FlowUnit and VolumeUnit override this with their own
            // switches.
            return 0;
        }

        public Enum GetUnit()
        {
            return m_eIndex;
        }
        /// <summary>
        /// Because base object cannot accept concrete arguments we have to convert from concrete to base
        /// </summary>
        protected static Unit GetUnit( Type type , Enum e )
        {
            // Linear scan of the prototypes. Enum.CompareTo throws ArgumentException when e is of
            // a different enum type, so e must belong to this type's enum.
            foreach( Unit unit in GetInstancesOf( type ) )
            {
                if( unit.m_eIndex.CompareTo( e ) == 0 )
                {
                    return unit;
                }
            }
            // Null when no prototype matches, for example for a "none" value that was never
            // registered.
            return null;
        }

        public static Unit[] GetInstancesOf( Type type )
        {
            // Entries exist only after the subclass's static constructor has run, which creating
            // or looking up one of its units triggers.
            string typeName = type.Name;
            // An unregistered type gives a new empty array rather than null, so callers can loop
            // without a check.
            return (Unit[]) (M_Instances.ContainsKey( typeName ) ? M_Instances[typeName] : new Unit[0]);
        }

        /// <summary>
        /// Compares by base value; for flow and volume the largest base value is the smallest unit,
        /// as more of it fits the reference, while a time unit's base value is its length in seconds.
        /// </summary>
        public static Unit GetSmallest( Type type )
        {
            Unit[] units = GetInstancesOf( type );
            Unit theSmallestUnit = ( units.Length == 0 ) ? null : units[0];
            foreach( Unit unit in GetInstancesOf(type) )
            {
                // The comparison is strict, so ties keep the earlier entry. For VolumeUnit, ml and
                // cm3 both have 1000, and ml is registered first, so ml is returned. For TimeUnit,
                // seconds at 1 is returned.
                if( ( type == typeof( TimeUnit ) ) ? unit < theSmallestUnit : unit > theSmallestUnit )
                {
                    theSmallestUnit = unit;
                }
            }
            return theSmallestUnit;
        }

        public static bool operator <( Unit unit , Unit unit2 )
        {
            // The operands are read directly, so a null operand throws. Equal base values are
            // neither less nor greater.
            return unit.m_dblBaseValue < unit2.m_dblBaseValue;
        }

        public static bool operator >( Unit unit , Unit unit2 )
        {
            return unit.m_dblBaseValue > unit2.m_dblBaseValue;
        }


        protected void Initialise(Enum type)
        {
            // GetType() picks the runtime subclass's table; that subclass's static constructor has
            // already run, since an instance is being built. With no match the fields stay empty,
            // with base value 0.
            Unit unit = GetUnit( GetType(), type );
            if( unit != null )
            {
                m_dblBaseValue = unit.m_dblBaseValue;
                m_eIndex = unit.m_eIndex;
                m_strAbreviation = unit.m_strAbreviation;
                m_strName = unit.m_strName;
            }
	    }

        protected Unit() { }

        public bool IsEqualTo(Unit unit)
        {
            // Both the abbreviation and the enum must match. Units whose enums differ in type make
            // CompareTo throw instead of returning false.
            return m_strAbreviation == unit.m_strAbreviation && m_eIndex.CompareTo( unit.m_eIndex ) == 0;
        }

        public static Unit GreatestOf(Unit[] units)
        {
            // An empty array throws here. Ties keep the earliest unit with the largest base value.
            Unit greatestUnit = units[0];
            foreach(Unit unit in units)
            {
                if( unit.BaseValue > greatestUnit.BaseValue )
                {
                    greatestUnit = unit;
                }
            }
            return greatestUnit;
        }

        public override string ToString()
        {
            return m_strAbreviation;
        }

        public virtual double ConvertTo( double dblValue, Unit a_newMeasure )
        {
            // Example: 2000 l to m3 gives (2000 / 1.0) * 0.001 = 2, and 1 l/s to l/h gives (1 /
            // 1.0) * 3600 = 3600.
            return (dblValue / m_dblBaseValue) *  a_newMeasure.BaseValue;
        }
    }
}
