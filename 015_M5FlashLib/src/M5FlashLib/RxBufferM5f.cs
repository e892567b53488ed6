/*
 * Holds a fixed 4097-byte (0x1001) byte buffer with a public index; sReset zeroes every byte and
 * then sets index back to 0.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
    public class RxBufferM5f
    {
        private string vfStrErrorString;

        public int index;
        public byte[] buffer;

        public RxBufferM5f()
        {
            // Allocated once here; sReset clears it in place rather than allocating a new array.
            buffer = new byte[0x1001];
        }

        public void sReset()
        {
            try
            {
                // The loop covers the whole array, indexes 0 through buffer.Length - 1.
                int num = 0;
                int upperBound = buffer.Length - 1;
                int i = num;
                while (i <= upperBound)
                {
                    buffer[i] = 0;
                    i++;
                }

                index = 0;
            }
            catch (Exception exception1)
            {
                ProjectData.SetProjectError(exception1);
                Exception exception = exception1;
                vfStrErrorString = string.Concat(new string[]
                {
                    "Class name: FSMFlash\r\n\r\nError source: ",
                    exception.Source,
                    "\r\n\r\nError StackTrace: ",
                    exception.StackTrace,
                    "\r\n\r\nError Message: ",
                    exception.Message
                });
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }
    }
}
