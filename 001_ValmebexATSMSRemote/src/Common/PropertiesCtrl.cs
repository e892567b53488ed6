using System;
using System.Windows.Forms;

namespace Valmebex.ATSMS.Remote.Common
{
    /// <summary>
    /// The base of the controls that show a part of the SMS service to its clients.
    /// </summary>
    public class PropertiesCtrl : UserControl
    {
    }
}
