using System;

namespace Valmebex.Logger.PrimeMag.UI
{
    /// <summary>
    /// Handler of a progress update.
    /// </summary>
    public delegate void ProgressUpdateEvent(object sender, ProgressUpdate e);

    /// <summary>
    /// Sets a text on the form's thread.
    /// </summary>
    public delegate void Progress_SetText(string a_strMessage);

    /// <summary>
    /// One progress update of a profile run: a text, a value, a footer or a title to show.
    /// </summary>
    public class ProgressUpdate : EventArgs
    {
        /// <summary>
        /// What the update sets.
        /// </summary>
        public enum UpdateType
        {
            SetText,
            SetValue,
            SetFooter,
            SetTitle
        }

        private UpdateType m_Type;
        private object m_Value;

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="eType">What the update sets.</param>
        /// <param name="objValue">The text or value.</param>
        public ProgressUpdate(UpdateType eType, object objValue)
        {
            this.m_Type = eType;
            this.m_Value = objValue;
        }

        public UpdateType Type
        {
            get { return this.m_Type; }
        }

        public object Value
        {
            get { return this.m_Value; }
        }

        /// <summary>
        /// Raises the update with a value, when the event has handlers.
        /// </summary>
        public static void SetValue(ProgressUpdateEvent a_Event, object sender, double dblValue)
        {
            Raise(a_Event, sender, UpdateType.SetValue, dblValue);
        }

        /// <summary>
        /// Raises the update with a text, when the event has handlers.
        /// </summary>
        public static void SetText(ProgressUpdateEvent a_Event, object sender, string strText)
        {
            Raise(a_Event, sender, UpdateType.SetText, strText);
        }

        /// <summary>
        /// Raises the update with a footer, when the event has handlers.
        /// </summary>
        public static void SetFooter(ProgressUpdateEvent a_Event, object sender, string strFooter)
        {
            Raise(a_Event, sender, UpdateType.SetFooter, strFooter);
        }

        /// <summary>
        /// Raises the update with a title, when the event has handlers.
        /// </summary>
        public static void SetTitle(ProgressUpdateEvent a_Event, object sender, string strTitle)
        {
            Raise(a_Event, sender, UpdateType.SetTitle, strTitle);
        }

        private static void Raise(ProgressUpdateEvent a_Event, object sender, UpdateType eType, object objValue)
        {
            if (a_Event != null)
            {
                a_Event(sender, new ProgressUpdate(eType, objValue));
            }
        }
    }
}
