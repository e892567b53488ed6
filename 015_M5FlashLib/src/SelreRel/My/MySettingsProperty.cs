/*
 * Exposes MySettings.Default through a static Settings property so code can reach it as
 * MySettingsProperty.Settings. The property only forwards and does no caching of its own.
 */
using System.ComponentModel.Design;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SelreRel.My
{
    [StandardModule]
    [HideModuleName]
    [DebuggerNonUserCode]
    internal static class MySettingsProperty
    {
        [HelpKeyword("My.Settings")]
        internal static MySettings Settings
        {
            get
            {
                return MySettings.Default;
            }
        }
    }
}
