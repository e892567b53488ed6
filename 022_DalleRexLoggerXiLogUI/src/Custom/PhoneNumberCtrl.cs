/*
 * Text box that filters typed characters through XiLogProperties.IsPhoneNumber, swallowing Enter
 * and showing a message box for rejected keys. KeyDown fires before KeyPress and stores whether
 * PWKeyPress.CopyPasteTextBox took the key, so the next KeyPress is dropped once. On losing focus,
 * non-empty text that fails the whole-string check is reduced to an optional leading '+' plus
 * digits.
 */
using System;
using System.Windows.Forms;
using DalleRex.CommonLib;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;

namespace DalleRex.Logger.XiLog.UI.Custom
{
	public class PhoneNumberCtrl : TextBox
	{
        string m_OldNumber = "";
        bool controlEntered = false;
        //*******************************************************************************
		public PhoneNumberCtrl()
		{
			this.KeyPress += new KeyPressEventHandler(PhoneNumberCtrl_KeyPress);
			this.LostFocus +=new EventHandler(PhoneNumberCtrl_LostFocus);
            this.KeyDown +=new KeyEventHandler(PhoneNumberCtrl_KeyDown);
		}
		//*******************************************************************************
		private void PhoneNumberCtrl_KeyPress(object sender, KeyPressEventArgs e)
		{
            // The flag is cleared here, so only the single KeyPress after a copy/paste key is
            // suppressed.
            if (controlEntered)
            {
                controlEntered = false;
                e.Handled = true;
                return;
            }
            if (e.KeyChar == '\r')
			{
				e.Handled=true;
				return;
			}
			
			if ( !XiLogProperties.IsPhoneNumber(e.KeyChar) )
			{
				MessageBox.Show(XiLogRes.GetResourceString("srErrPhoneNumber"));
				e.Handled = true;
				return;
			}
			m_OldNumber = this.Text;
		}

		private void PhoneNumberCtrl_LostFocus(object sender, EventArgs e)
		{
			if( this.Text.Length >0 && !XiLogProperties.IsPhoneNumber(this.Text) )
			{
				MessageBox.Show( string.Format(XiLogRes.GetResourceString("srErrPhoneNumber2"),this.Text));
				// For example "+1 (555) 12" becomes "+155512"; a '+' anywhere other than the first
				// position is removed.
				string prefix = this.Text.StartsWith("+")?"+":"";
				this.Text = prefix + System.Text.RegularExpressions.Regex.Replace(this.Text, "[^0-9]", "");
			}
		}

        private void PhoneNumberCtrl_KeyDown(object sender, KeyEventArgs e)
        {
            controlEntered = PWKeyPress.CopyPasteTextBox(sender, e);    
        }
    }
}
