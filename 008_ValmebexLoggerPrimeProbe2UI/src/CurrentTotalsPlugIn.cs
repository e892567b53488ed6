using System;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using Valmebex.Logger;
using Valmebex.Utilities;

namespace Valmebex.Logger.PrimeProbe2.UI
{
    /// <summary>
    /// Joins the Current Totals window to the host: "Current Totals..." on the Tools menu opens it for the probe
    /// on the serial port of the setting Port of the section PrimeProbe2 (default COM1).
    /// </summary>
    public class CurrentTotalsPlugIn : IPlugBI
    {
        public const int CURRENT_TOTALS_FORM = 1;
        private IHostBI m_Host;

        public string PlugID { get { return "PrimeProbe2.CurrentTotals"; } }
        public string Name { get { return Language.srPrimeProbe2 + " " + Language.srCurrentTotals; } }
        public string Version { get { return "1.0"; } }
        public IHostBI Host { get { return m_Host; } set { m_Host = value; } }

        public PWMenuItem[] MenuItems
        {
            get
            {
                PWMenuItem menuItem = new PWMenuItem(Language.srCurrentTotals + "...", "&Tools", this);
                menuItem.Click += delegate
                {
                    // one window at a time: a second one could not open the probe's port
                    Form openForm = m_Host.GetPlugInForm(this, CURRENT_TOTALS_FORM) as Form;
                    if (openForm != null)
                    {
                        openForm.Activate();
                    }
                    else
                    {
                        m_Host.CreatePlugInForm(this, CURRENT_TOTALS_FORM, null);
                    }
                };
                return new PWMenuItem[] { menuItem };
            }
        }

        /// <summary>
        /// The window over a probe on the port of the settings; the probe is released when the window closes.
        /// </summary>
        public IPlugInForm CreateForm(int plugInFormID, object data)
        {
            PrimeProbe2Logger probe = new PrimeProbe2Logger(CommsType.Serial);
            probe.SerialPort.Settings.Port = new ConfigFile().GetByte(PrimeProbe2Logger.SETTINGS_SECTION, "Port", 1);
            CurrentTotals form = new CurrentTotals(probe, this);
            form.FormClosed += delegate { probe.Dispose(); };
            return form;
        }

        public bool Exec(PlugCmd plugCommand) { return false; }
        public bool Support(string action) { return false; }
        public void Init() { }
        public void Term() { }
        public PWContextMenuItem[] ContextMenuItems(string loggerFamily, PWObject pwObject) { return null; }
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
        public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
        public PWToolBar[] ToolBars { get { return null; } }
        public PWTabPage[] PropertyPages { get { return null; } }
    }
}
