/*
 * Wraps one Language value and gives its localised display name from the
 * "Valmebex.Measure.Language" resources of this assembly. GetLanguages builds one wrapper per enum
 * value, so a list of choices can show each name.
 */
using System;
using System.Reflection;
using System.Resources;


namespace Valmebex.Measure
{
	public class Languages
	{
		private static ResourceManager resources = new ResourceManager("Valmebex.Measure.Language", Assembly.GetExecutingAssembly());

		public enum Language
		{
			EN = 0,
			IT = 1,
			FR = 2,
			SP = 3
		}

        private Language m_eLanguage;
        public Languages( Language a_eLanguage )
        {
            m_eLanguage = a_eLanguage;
        }

        public string Name
        {
            get
            {
                return ToString();
            }
        }

        public Language Lang
        {
            get
            {
                return m_eLanguage;
            }
        }

        /// <summary>
        /// Name returns this same text, so both depend on the resource lookup here. A value outside
        /// the four cases gives the empty string.
        /// </summary>
        public override string ToString()
        {
            string strResource = "";
            switch( m_eLanguage )
            {
                case Language.EN: strResource = resources.GetString( "srEnglish" ); break;
                case Language.FR: strResource = resources.GetString( "srFrench" ); break;
                case Language.IT: strResource = resources.GetString( "srItalian" ); break;
                case Language.SP: strResource = resources.GetString( "srSpanish" ); break;
            }

            return strResource;
        }
        public static Languages[] GetLanguages()
        {
            // Enum.GetValues sorts by numeric value, so the result runs EN, IT, FR, SP and not in
            // the order of the switch above.
            Language[] languageArray = (Language[]) Enum.GetValues( typeof( Language ) );
            Languages[] theLanguages = new Languages[ languageArray.Length ];
            for( int x = 0; x < languageArray.Length; x++  )
            {
                theLanguages[x] = new Languages( languageArray[x] );
            }
            return theLanguages;
        }
	}
}
