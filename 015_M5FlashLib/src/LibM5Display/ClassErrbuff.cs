/*
 * Keeps the most recent error descriptions, at most 100, in a lock-guarded list, dropping the
 * oldest when full. It shows the current count and the latest message in two externally assigned
 * labels through Safe.Control.Text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LibM5Display
{
    // gesitione degli errori sull' renrorix

    public class ClassErrbuff
    {
        /// <summary>
        /// The 101st Add removes index 0, so the list never holds more than 100 entries.
        /// </summary>
        private const int nMax = 100; // n max di errori

        /// <summary>
        /// Set by the owner; Add writes "num err: N" into lblNumErr and the description into
        /// lblLastErr.
        /// </summary>
        public Label lblLastErr, lblNumErr;

        private object _lockObj;

        public ClassErrbuff()
        {
            _lockObj = new object();

            listErr = new List<classerrdata>();
        }

        public class classerrdata
        {
            public string desc;
            public classerrdata()
            {
                desc = "";
            }
        }

        private List<classerrdata> listErr;

        public void Add(string desc )
        {
            try
            {
                
                classerrdata d = new classerrdata();
                d.desc = desc;


                // Adding and trimming happen under one lock, so concurrent callers cannot push the
                // count past nMax.
                lock (_lockObj)
                {
                    listErr.Add(d);
                    if (listErr.Count > nMax)
                    {
                        listErr.RemoveAt(0);
                    }
                }
                Safe.Control.Text("num err: " + listErr.Count.ToString(), lblNumErr);
                Safe.Control.Text(desc, lblLastErr);

            }
            catch (Exception ex)
            {



            }

        }

    }
}
