using System.Resources;
using Microsoft.VisualBasic;

namespace LibM5Language.My.Resources
{
    /// <summary>
    /// My.Resources of the LibM5Language project (resource base name LibM5Language.Resources).
    /// </summary>
    [HideModuleName]
    internal static class Resources
    {
        private static readonly ResourceManager m_ResourceManager = new ResourceManager("LibM5Language.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The translation table: "#Chapter" lines, each followed by its entries Voce;"English";"Chinese" (CRLF).
        /// </summary>
        internal static string Software_reference
        {
            get
            {
                return m_ResourceManager.GetString("Software_reference");
            }
        }
    }
}
