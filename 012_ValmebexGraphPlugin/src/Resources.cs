using System;
using System.Globalization;
using System.Resources;

namespace Valmebex.GraphPlugin
{
    /// <summary>
    /// The strings of the graph plug-in (Resources.resx), by name.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager m_ResourceManager;

        /// <summary>
        /// The resources of the plug-in; the keys "strReadingType" + an enum name translate logging function and
        /// readings types.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (m_ResourceManager == null)
                {
                    m_ResourceManager = new ResourceManager("Valmebex.GraphPlugin.Resources", typeof(Resources).Assembly);
                }
                return m_ResourceManager;
            }
        }

        private static string GetString(string a_Name)
        {
            return ResourceManager.GetString(a_Name, CultureInfo.CurrentUICulture);
        }

        internal static string strIntervalMinute { get { return GetString("strIntervalMinute"); } }
        internal static string strIntervalMinutes { get { return GetString("strIntervalMinutes"); } }
        internal static string strIntervalHour { get { return GetString("strIntervalHour"); } }
        internal static string strIntervalHours { get { return GetString("strIntervalHours"); } }
        internal static string strIntervalDay { get { return GetString("strIntervalDay"); } }
        internal static string strIntervalWeek { get { return GetString("strIntervalWeek"); } }
        internal static string strIntervalMonth { get { return GetString("strIntervalMonth"); } }
        internal static string strIntervalYear { get { return GetString("strIntervalYear"); } }
        internal static string strDerivedAverage { get { return GetString("strDerivedAverage"); } }
        internal static string strDerivedCumulativeTotal { get { return GetString("strDerivedCumulativeTotal"); } }
        internal static string strOverlay { get { return GetString("strOverlay"); } }
        internal static string strComparedTrace { get { return GetString("strComparedTrace"); } }
        internal static string strEdit { get { return GetString("strEdit"); } }
        internal static string strMove { get { return GetString("strMove"); } }
        internal static string strRemove { get { return GetString("strRemove"); } }
        internal static string strViewScreenshot { get { return GetString("strViewScreenshot"); } }
        internal static string strViewScreenshotCaption { get { return GetString("strViewScreenshotCaption"); } }
        internal static string strGraphPrint { get { return GetString("strGraphPrint"); } }
        internal static string strGraph { get { return GetString("strGraph"); } }
    }
}
