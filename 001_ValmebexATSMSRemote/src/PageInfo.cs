/*
 * Keeps paging and sorting state for a list of messages of one type. Start is the 1-based index of
 * the first item on the page and Count is the page size. The navigation methods move Start by
 * whole pages without checking bounds, so Start can drop to zero or below.
 */
namespace Valmebex.ATSMS.Remote
{
    using Valmebex.ATSMS.Remote.SMS;
    using System;
    using System.Xml.XPath;

    [Serializable]
    public class PageInfo
    {
        public int Count { get; set; }

        public int CurrentPage
        {
            get
            {
                // Rounds Start/Count up, so with Count 10 a Start of 21 gives page 3 and a Start
                // of 1 gives page 1.
                return (int)Math.Ceiling((double)(((double)this.Start) / ((double)this.Count)));
            }
        }

        public ATSMSMessage.MessageType MessageType { get; set; }

        public int Start { get; set; }

        public SortBy SortColumn { get; set; }

        public XmlSortOrder SortOrder { get; set; }

        public PageInfo(ATSMSMessage.MessageType type, int intStart, int intCount, SortBy sort, bool ascending)
        {
            this.MessageType = type;
            this.Start = intStart;
            this.Count = intCount;
            this.SortColumn = sort;
            if (ascending)
            {
                this.SortOrder = XmlSortOrder.Ascending;
            }
            else
            {
                this.SortOrder = XmlSortOrder.Descending;
            }
        }

        public void GoBackward(int pages)
        {
            // Moves by Count times pages in one step; a negative pages value moves the other way.
            this.Start -= this.Count * pages;
        }

        public void GoForward(int pages)
        {
            this.Start += this.Count * pages;
        }

        public void GoTo(int page)
        {
            // With Count 10, page 3 sets Start to 21, the first item of that page.
            this.Start = this.Count * (page - 1) + 1;
        }

        public void NextPage()
        {
            this.Start += this.Count;
        }

        public void PreviousPage()
        {
            this.Start -= this.Count;
        }

        public enum SortBy
        {
            DateTime,
            ID,
            Message,
            Status,
            PhoneNumber,
            LoggerType,
            Notes
        }
    }
}
