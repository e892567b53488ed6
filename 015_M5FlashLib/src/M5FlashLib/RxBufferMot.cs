/*
 * Holds a 1025-byte receive buffer and a write index, both as public fields; sReset zeroes every
 * byte and sets the index back to 0.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using static Microsoft.VisualBasic.Constants;

namespace M5FlashLib
{
    public class RxBufferMot
    {
        private string vfStrErrorString;// As String
        public int index;// As Integer
        public byte[] buffer;

        // Constructors
        public RxBufferMot()
        {
            // The size is fixed here; sReset clears the contents but never reallocates.
            buffer = new byte[1025];
        }

        public void sReset()
        {
            try
            {
                for (int i = 0; i <= (buffer.Length - 1); i++)
                    buffer[i] = 0;
                // The index goes back to 0 only after every byte has been cleared.
                index = 0;
            }
            catch (Exception ex)
            {
                vfStrErrorString = "Class name: FSMBoot" + vbCrLf + vbCrLf + "Error source: " + ex.Source + vbCrLf + vbCrLf + "Error StackTrace: " + ex.StackTrace + vbCrLf + vbCrLf + "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

    }

}
