using System.Windows.Forms;

namespace LibM5Display
{
    /// <summary>
    /// Panel of the M5 front display shown through the converter link, and the frames of the display protocol
    /// that the UDP log records.
    /// </summary>
    public class usrM5Display : UserControl
    {
        /// <summary>
        /// Kind of request a display frame carries.
        /// </summary>
        public enum enumReqType
        {
            Read,
            Write,
            ReadAll
        }

        /// <summary>
        /// One frame of a display packet: a keyboard frame, an interface timing request, or display function
        /// frame_num (0..15); blk_len and d_len are its block and data lengths.
        /// </summary>
        public class classUdp_frame
        {
            public bool kbd_data;
            public bool interfaceTimingRequest;
            public enumReqType req_type;
            public int blk_len;
            public int d_len;
            public int frame_num;
        }

        /// <summary>
        /// Result of the check of a received packet against the request sent.
        /// </summary>
        public class classCheckFrame
        {
        }
    }
}
