/*
 * Shows two SMSMessagesQueCtrl grids side by side in a split container, received messages in one
 * and send messages in the other, each with a paging toolbar and an archive file picker. Paging
 * and sort state for each side lives in a PageInfo from sortItems, found by message type through
 * GetCurrentSort. Grid events, toolbar buttons, the page box and the archive combos change that
 * PageInfo and pass it to FirePageUpdate, which shows the grid's progress display and raises
 * ReSortMessages asynchronously. ProcessAll and ProcessIndividual take in messages and totals,
 * keep TotalIn and TotalOut, and refresh the toolbar labels through CountPages. Init must supply a
 * PageInfo for each message type before counts or paging are used, because those paths read the
 * entry directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Common
{
    public partial class SMSMessagesCtrl : PropertiesCtrl
    {
        #region Private Members
            private readonly Brush m_MessageBrush = new SolidBrush(Color.Blue);
            
            int m_ScrollbarWidth = 20;

            /// <summary>
            /// One PageInfo per message type. Init replaces the whole list, and the paging handlers
            /// change its entries in place.
            /// </summary>
            private List<PageInfo> sortItems = new List<PageInfo>();

            /// <summary>
            /// Backing lists for the archive combos. They stay bound as DataSource, so
            /// PopulateArchiveDetails detaches the combos before it refills them.
            /// </summary>
            private readonly List<FileInfo> m_IncomingArchive = new List<FileInfo>();

            private readonly List<FileInfo> m_OutgoingArchive = new List<FileInfo>();

        #endregion
        #region Public Members

            /// <summary>
            /// Returns the live list, not a copy, so any page or sort change made by this control
            /// can be seen through it.
            /// </summary>
            public List<PageInfo> SortItems
            {
                get { return sortItems; }
            }

            /// <summary>
            /// The setter shows or hides both archive labels and both combos together and stores
            /// the flag; the coloured panels around them keep their own visibility.
            /// </summary>
            public bool ShowArchiveOption
            {
                get
                {
                    return m_blnShowArchive;
                }
                set
                {
                    lblOutgoingArchive.Visible = cmbOutgoingArchive.Visible = lblIncomingArchive.Visible = cmbIncomingArchive.Visible = m_blnShowArchive = value;
                }
            }

            /// <summary>
            /// Null when nothing is selected. Otherwise it is one of the FileInfo objects bound by
            /// PopulateArchiveDetails.
            /// </summary>
            public FileInfo SelectedOutgoingArchive
            {
                get { return (FileInfo) cmbOutgoingArchive.SelectedItem; }
            }

            public FileInfo SelectedIncomingArchive
            {
                get { return (FileInfo) cmbIncomingArchive.SelectedItem; }
            }

            /// <summary>
            /// From another thread the selection is queued with BeginInvoke, so this returns before
            /// it is applied. FileInfo compares by reference, so file has to be the same instance
            /// PopulateArchiveDetails bound. A change in selection raises SelectedIndexChanged,
            /// which requests the current page again.
            /// </summary>
            public void SelectIncomingArchiveFile(FileInfo file)
            {
                if (InvokeRequired)
                {
                    PopulateSelectedArchiveDelegate d = SelectIncomingArchiveFile;
                    BeginInvoke(d, file);
                    return;
                }
                cmbIncomingArchive.SelectedItem = file;
            }

            public void SelectOutgoingArchiveFile(FileInfo file)
            {
                if (InvokeRequired)
                {
                    PopulateSelectedArchiveDelegate d = SelectOutgoingArchiveFile;
                    BeginInvoke(d, file);
                    return;
                }
                cmbOutgoingArchive.SelectedItem = file;
            }

            private delegate void PopulateSelectedArchiveDelegate(FileInfo fileInfo);

        #endregion


        #region Init Method

            /// <summary>
            /// SMS Messages control
            /// </summary>
            public SMSMessagesCtrl()
            {
                //Put this here so VS has the ability to work
                InitializeComponent();
                // Gives the control a localized name.
                Name = Language.srSMSMessages;

                // Need to have contol handle created before calling BeginInvoke, 
                // otherwise new handle created on next thead and 
                // Control.InvokeRequired will return false in FileDialog.UpdateState
                // http://blogs.msdn.com/winforms/archive/2007/12/10/common-winforms-taskdialog-related-issues-and-solutions.aspx
                // ReSharper disable UnusedVariable
                IntPtr ptrHandle = Handle;
                // ReSharper restore UnusedVariable

                //Grab scrollbar width
                m_ScrollbarWidth = new HScrollBar().Width;

                // Wire the grid events so that count changes, header sort clicks and re-requests
                // all go back through FirePageUpdate, and status edits are passed on through
                // StatusChanged.
                m_dgvSendMessages.CountChanged += m_dgvSendMessages_CountChanged;
                m_dgvReceivedMessages.CountChanged += m_dgvReceivedMessages_CountChanged;
                m_dgvSendMessages.StatusChanged += m_dgvSendMessages_StatusChanged;
                m_dgvReceivedMessages.StatusChanged += m_dgvReceivedMessages_StatusChanged;
                m_dgvReceivedMessages.ResortMessages += m_dgvReceivedMessages_ResortMessages;
                m_dgvSendMessages.ResortMessages += m_dgvSendMessages_ResortMessages;
                m_dgvSendMessages.ReRequestPage += m_dgvSendMessages_ReRequestPage;
                m_dgvReceivedMessages.ReRequestPage += m_dgvReceivedMessages_ReRequestPage;
                // Queue names that tell the two grids apart.
                m_dgvReceivedMessages.QueueName = "Received";
                m_dgvSendMessages.QueueName = "Send";
            }

            /// <summary>
            /// Requests the current received page again with its PageInfo unchanged.
            /// </summary>
            void m_dgvReceivedMessages_ReRequestPage()
            {
                FirePageUpdate(GetCurrentSort(ATSMSMessage.MessageType.Received)); 
            }

            void m_dgvSendMessages_ReRequestPage()
            {
                FirePageUpdate(GetCurrentSort(ATSMSMessage.MessageType.Send));
            }

            void m_dgvSendMessages_ResortMessages(PageInfo.SortBy sort)
            {
                ReSortItems(sort, ATSMSMessage.MessageType.Send);
            }

            /// <summary>
            /// Raised asynchronously whenever either grid reports a status change, carrying the
            /// same messages, type and new status.
            /// </summary>
            public event SMSMessagesQueCtrl.StatusChangedHandler StatusChanged;
            /// <summary>
            /// The only way this control asks for data: each handler receives the PageInfo to load.
            /// </summary>
            public event ReSortMessagesHandler ReSortMessages;
            /// <summary>
            /// Updates every entry of the given type. Sorting again on the same column flips
            /// Ascending and Descending and leaves any other order as it is. A new column is set
            /// with Descending order. For example, received sorted by X Descending, then X clicked,
            /// becomes Ascending; Y clicked instead gives Y Descending. Start is not reset here.
            /// </summary>
            private void ReSortItems(PageInfo.SortBy sort, ATSMSMessage.MessageType type)
            {
                sortItems.ForEach(delegate(PageInfo sortitem)
                {
                    if (sortitem.MessageType == type)
                    {
                        if (sortitem.SortColumn == sort)
                        {
                            switch (sortitem.SortOrder)
                            {
                                case System.Xml.XPath.XmlSortOrder.Ascending:
                                    sortitem.SortOrder = System.Xml.XPath.XmlSortOrder.Descending;
                                    break;
                                case System.Xml.XPath.XmlSortOrder.Descending:
                                    sortitem.SortOrder = System.Xml.XPath.XmlSortOrder.Ascending;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            sortitem.SortColumn = sort;
                            sortitem.SortOrder = System.Xml.XPath.XmlSortOrder.Descending;
                        }
                        FirePageUpdate(sortitem);
                    }
                });
            }

            /// <summary>
            /// A null PageInfo is ignored. Otherwise the matching grid shows its progress display,
            /// and ReSortMessages is started with delegate BeginInvoke, so the handler runs on a
            /// thread-pool thread rather than the UI thread. Delegate BeginInvoke also needs the
            /// event to have exactly one subscriber.
            /// </summary>
            private void FirePageUpdate(PageInfo sortitem)
            {

                if (sortitem != null)
                {
                    switch (sortitem.MessageType)
                    {   
                        case ATSMSMessage.MessageType.Send:
                            m_dgvSendMessages.ShowProgress();
                            break;
                        case ATSMSMessage.MessageType.Received:
                            m_dgvReceivedMessages.ShowProgress();
                            break;
                    }
                    if (ReSortMessages != null)
                        ReSortMessages.BeginInvoke(sortitem,EndReSort,null);
                }
            }
            public delegate void ReSortMessagesHandler(PageInfo sortItem);

            /// <summary>
            /// Completes the asynchronous call so that an exception thrown by the handler surfaces
            /// here, on the callback thread. If every subscriber has been removed in the meantime,
            /// it simply returns.
            /// </summary>
            void EndReSort(IAsyncResult ar)
            {
                if (ReSortMessages == null)
                {
                    return;
                }
    
                ReSortMessages.EndInvoke(ar);
            }

            void m_dgvReceivedMessages_ResortMessages(PageInfo.SortBy sort)
            {
                ReSortItems(sort, ATSMSMessage.MessageType.Received);
            }

            /// <summary>
            /// Passes the grid's status change on to StatusChanged without waiting for the handler.
            /// </summary>
            private void m_dgvReceivedMessages_StatusChanged(List<ATSMSMessage> messages, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
            {
                if (StatusChanged != null)
                {
                    StatusChanged.BeginInvoke(messages, type, newStatus, EndStatusChanged, null);
                }
            }

            private void m_dgvSendMessages_StatusChanged(List<ATSMSMessage> messages, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
            {
                if (StatusChanged != null)
                {
                    StatusChanged.BeginInvoke(messages, type, newStatus, EndStatusChanged, null);
                }
            }

            /// <summary>
            /// Completes the asynchronous StatusChanged call and rethrows any exception from its
            /// handler.
            /// </summary>
            private void EndStatusChanged(IAsyncResult ar)
            {
                if (StatusChanged == null)
                {
                    return;
                }

                StatusChanged.EndInvoke(ar);
            }

            /// <summary>
            /// The new count is not read; any change simply requests the current page again.
            /// </summary>
            private void m_dgvReceivedMessages_CountChanged(int count)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Received);
                FirePageUpdate(si);
            }

            private void m_dgvSendMessages_CountChanged(int count)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Send);
                FirePageUpdate(si);
            }

            private delegate void delUpdateText(ToolStripItem c, string text);

            /// <summary>
            /// Toolbar items belong to the UI thread, so calls from other threads are queued with
            /// BeginInvoke and applied later.
            /// </summary>
            private void UpdateText(ToolStripItem c, String text)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new delUpdateText(UpdateTextEx), new Object[] { c, text });
                    return;
                }
                UpdateTextEx(c, text);
            }
            
            private void UpdateTextEx(ToolStripItem c, String text)
            {
                c.Text = text;
            }

            /// <summary>
            /// When a different list is passed, the old list is emptied before it is replaced, and
            /// that also empties it for any caller still holding it. Passing the same list keeps
            /// its entries. Message counters go back to 0 and each grid is told its message type.
            /// </summary>
            public void Init(List<PageInfo> sorts)
            {
                if (!ReferenceEquals(sortItems, sorts))
                    sortItems.Clear();
                sortItems = sorts;
                
                UpdateText(tsInNumberofMsgs, "0");
                UpdateText(tsOutNumberofMsgs, "0");
                
                m_dgvReceivedMessages.Init(ATSMSMessage.MessageType.Received);
                m_dgvSendMessages.Init(ATSMSMessage.MessageType.Send);
            }
            
        #endregion

        #region ProcessUpdate Method


            /// <summary>
            /// Update statuses
            /// </summary>
            /// <param name="type">Message type</param>
            /// <param name="msgs">List of messages</param>
            /// <param name="newStatus">Message status</param>
            public void UpdateStatus(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
            {
                // SMSMessage is the incoming queue as the loggers see it, shown with the received messages.
                if (type == ATSMSMessage.MessageType.SMSMessage)
                    type = ATSMSMessage.MessageType.Received;

                // Any other message type is ignored.
                switch (type)
                {
                    case ATSMSMessage.MessageType.Send:
                        m_dgvSendMessages.UpdateStatus(msgs, newStatus);
                        break;
                    case ATSMSMessage.MessageType.Received:
                        m_dgvReceivedMessages.UpdateStatus(msgs, newStatus);
                        break;
                }
            }
            /// <summary>
            /// The page count passed to the grid uses the total from before this message. For
            /// example, TotalOut 45 and Count 20 give ceiling(2.25) = 3. Only new messages raise
            /// the total; updates to existing messages leave it alone. The toolbar is then
            /// recalculated.
            /// </summary>
            public void ProcessIndividual(ATSMSMessage.MessageType type, ATSMSMessage msg)
            {
                if (type == ATSMSMessage.MessageType.SMSMessage)
                    type = ATSMSMessage.MessageType.Received;
                PageInfo si = GetCurrentSort(type);
                switch (type)
                {
                    case ATSMSMessage.MessageType.Send:
                        m_dgvSendMessages.ProcessIndividual(msg, si, (int)Math.Ceiling(TotalOut / ((double) si.Count)));
                        if (!msg.IsUpdatingExisting)
                            TotalOut++;
                        CountPages(type, TotalOut, tsOutPage, tsOutTotalPages, tsOutNumberofMsgs, tsOutMessageTotal);
                        break;
                    case ATSMSMessage.MessageType.Received:
                        m_dgvReceivedMessages.ProcessIndividual(msg, si, (int)Math.Ceiling(TotalIn/ ((double) si.Count)));
                        if (!msg.IsUpdatingExisting)
                            TotalIn++;
                        CountPages(type, TotalIn, tsInPage, tsInTotalPages, tsInNumberofMsgs, tsInMessageTotal);
                        break;
                }
            }

            /// <summary>
            /// Server-side count of received messages. ProcessAll sets it, ProcessIndividual adds
            /// new arrivals, and it sets the upper limit for paging forward.
            /// </summary>
            private int TotalIn;

            /// <summary>
            /// Same role as TotalIn for the send side.
            /// </summary>
            private int TotalOut;

        private bool m_blnShowArchive;

        /// <summary>
        /// msgs is the page on display, while intTotalMessages is the full count, and it replaces
        /// the running total. Types other than Send and Received are ignored.
        /// </summary>
        public void ProcessAll(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages)
            {
                switch (type)
                {
                    case ATSMSMessage.MessageType.Send:
                        TotalOut = intTotalMessages;
                    
                        m_dgvSendMessages.ProcessAll(msgs);
                        CountPages(type, intTotalMessages, tsOutPage, tsOutTotalPages, tsOutNumberofMsgs, tsOutMessageTotal);
                        break;
                    case ATSMSMessage.MessageType.Received:
                        TotalIn = intTotalMessages;
                        m_dgvReceivedMessages.ProcessAll(msgs);
                        CountPages(type, intTotalMessages, tsInPage, tsInTotalPages, tsInNumberofMsgs, tsInMessageTotal);
                        break;
                }
            }

            public delegate void CountPagesDelegate(ATSMSMessage.MessageType type, int intTotalMessages, ToolStripItem labelPage, ToolStripItem labelTotalPages, ToolStripItem labelMessages, ToolStripItem labelTotalMessages);
            
            /// <summary>
            /// Queued onto the UI thread with BeginInvoke when needed. With more messages than
            /// Count, the page is ceiling(Start/Count) and the total is ceiling(total/Count). For
            /// example, Count 20, total 45 and Start 21 give page 2 of 3 and range "21-40", because
            /// min(21+19, 45) is 40. Start 41 gives page 3 and "41-45". A total of 0 shows page 0
            /// of 0, and a total no greater than Count shows 1 of 1.
            /// </summary>
            private void CountPages(ATSMSMessage.MessageType type, int intTotalMessages, ToolStripItem labelPage, ToolStripItem labelTotalPages, ToolStripItem labelMessages, ToolStripItem labelTotalMessages)
            {
                if (InvokeRequired)
                {
                    CountPagesDelegate d = CountPages;
                    BeginInvoke(d, new Object[] { type, intTotalMessages, labelPage, labelTotalPages, labelMessages, labelTotalMessages});
                    return;
                }
                PageInfo si = GetCurrentSort(type);

                if (intTotalMessages > si.Count)
                {
                    double intPages = Math.Ceiling(((double)intTotalMessages / (double) si.Count));

                    double d = (si.Start / ((double)si.Count));
                    labelPage.Text = Math.Ceiling(d).ToString();
                    labelTotalPages.Text = intPages.ToString("F0");
                }
                else
                {
                    if (intTotalMessages == 0)
                    {
                        labelPage.Text = "0";
                        labelTotalPages.Text = "0";
                    }
                    else
                    {
                        labelPage.Text = "1";
                        labelTotalPages.Text = "1";
                    }
                }

                labelMessages.Text = string.Format("{0}-{1}",
                                                   intTotalMessages == 0 ? intTotalMessages : si.Start,
                                                   Math.Min(si.Start + (si.Count-1), intTotalMessages));

                labelTotalMessages.Text = intTotalMessages.ToString();

                // Any type other than Received updates the send grid's sort glyph.
                if (type == ATSMSMessage.MessageType.Received)
                    m_dgvReceivedMessages.SetColumnHeaderSortGlyph(si.SortColumn, si.SortOrder);
                else
                    m_dgvSendMessages.SetColumnHeaderSortGlyph(si.SortColumn, si.SortOrder);

            }
            
            /// <summary>
            /// Returns the first entry with a matching type, or null if there is none.
            /// </summary>
            private PageInfo GetCurrentSort(ATSMSMessage.MessageType type)
            {
                return sortItems.Find(sortItem => sortItem.MessageType == type);
            }

        #endregion

            /// <summary>
            /// Double-clicking the incoming title collapses or restores the outgoing half, so the
            /// incoming grid gets the full area.
            /// </summary>
            private void lblIncomingTitle_DoubleClick(object sender, EventArgs e)
            {
                m_SplitContainer.Panel2Collapsed = !m_SplitContainer.Panel2Collapsed;
            }

            /// <summary>
            /// The outgoing title does the same for the incoming half.
            /// </summary>
            private void lblOutgoingTitle_DoubleClick(object sender, EventArgs e)
            {
                m_SplitContainer.Panel1Collapsed = !m_SplitContainer.Panel1Collapsed;
            }

            /// <summary>
            /// Moves forward, then undoes the move with PreviousPage if Start has gone past
            /// TotalIn, so no request is made for a page beyond the data.
            /// </summary>
            private void tsInNext_Click(object sender, EventArgs e)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Received);
                si.NextPage();
                if (si.Start <= TotalIn)
                {
                    FirePageUpdate(si);
                }
                else
                {
                    si.PreviousPage();
                }
            }

            /// <summary>
            /// Moves back, then undoes the move with NextPage if Start would become negative.
            /// </summary>
            private void tsInPrevious_Click(object sender, EventArgs e)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Received);
                si.PreviousPage();
                if (si.Start >= 0)
                {
                    FirePageUpdate(si);
                }
                else
                {
                    si.NextPage();
                }
            }

            private void tsOutPrevious_Click(object sender, EventArgs e)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Send);
                si.PreviousPage();
                if (si.Start >= 0)
                {
                    FirePageUpdate(si);
                }
                else
                {
                    si.NextPage();
                }
            }

            private void tsOutNext_Click(object sender, EventArgs e)
            {
                PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Send);
                si.NextPage();
                if (si.Start <=TotalOut)
                {
                    FirePageUpdate(si);
                }
                else
                {
                    si.PreviousPage();
                }
            }

            /// <summary>
            /// Keys that are neither digits nor control keys are dropped. Enter is swallowed and
            /// jumps to the typed page. Text that does not parse leaves everything unchanged. A
            /// page whose Start falls outside 0 to TotalIn is rolled back with GoTo, and the old
            /// page number is shown again.
            /// </summary>
            private void tsInPage_KeyPress(object sender, KeyPressEventArgs e)
            {
                if (!(Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar)))
                    e.Handled = true;

                if (e.KeyChar == '\r')
                {
                    e.Handled = true;
                    PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Received);
                    int intPage = si.CurrentPage;
                    int intNewPage;
                    if (!Int32.TryParse(tsInPage.Text, out intNewPage))
                        return;
                    si.GoTo(intNewPage);
                    if (si.Start <= TotalIn && si.Start >= 0)
                    {
                        FirePageUpdate(si);
                    }
                    else
                    {
                        si.GoTo(intPage);
                        tsInPage.Text = intPage.ToString();
                    }
                }
            }

            /// <summary>
            /// Same rules as the incoming page box, checked against TotalOut.
            /// </summary>
            private void tsOutPage_KeyPress(object sender, KeyPressEventArgs e)
            {
                if (!(Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar)))
                    e.Handled = true;

                if (e.KeyChar == '\r')
                {
                    e.Handled = true;
                    PageInfo si = GetCurrentSort(ATSMSMessage.MessageType.Send);
                    int intPage = si.CurrentPage;
                    int intNewPage;
                    if (!Int32.TryParse(tsOutPage.Text, out intNewPage))
                        return;
                    si.GoTo(intNewPage);
                    if (si.Start <= TotalOut && si.Start >= 0)
                    {
                        FirePageUpdate(si);
                    }
                    else
                    {
                        si.GoTo(intPage);
                        tsOutPage.Text = intPage.ToString();
                    }
                }
            }

            /// <summary>
            /// Requests the current received page again. No file is passed along; the choice can be
            /// read through SelectedIncomingArchive. Assigning DataSource in PopulateArchiveDetails
            /// can also raise this.
            /// </summary>
            private void cmbIncomingArchive_SelectedIndexChanged(object sender, EventArgs e)
            {
                FirePageUpdate(GetCurrentSort(ATSMSMessage.MessageType.Received)); 
            }

            private void cmbOutgoingArchive_SelectedIndexChanged(object sender, EventArgs e)
            {
                FirePageUpdate(GetCurrentSort(ATSMSMessage.MessageType.Send)); 
            }

            /// <summary>
            /// Uses Invoke, not BeginInvoke, so a caller on another thread waits until the combos
            /// are rebound. Files go by a case-sensitive match on the full path: "Send" is checked
            /// first, so a path containing both words counts as outgoing, and paths with neither
            /// are dropped. Detaching and reattaching DataSource makes the combos reload from the
            /// refilled lists. DisplayMember "Name" shows only the file name.
            /// </summary>
            public void PopulateArchiveDetails(List<FileInfo> fileInfos)
            {
                if (InvokeRequired)
                {
                    PopulateArchiveDelegate d = PopulateArchiveDetails;
                    Invoke(d, fileInfos);
                    return;
                }
                cmbIncomingArchive.DataSource = null;
                cmbOutgoingArchive.DataSource = null;
                m_IncomingArchive.Clear();
                m_OutgoingArchive.Clear();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    if (fileInfo.FullName.Contains("Send"))
                    {
                        m_OutgoingArchive.Add(fileInfo);
                    }
                    else if (fileInfo.FullName.Contains("Receive"))
                    {
                        m_IncomingArchive.Add(fileInfo);
                    }
                }
                cmbIncomingArchive.DataSource = m_IncomingArchive;
                cmbOutgoingArchive.DataSource = m_OutgoingArchive;
                cmbIncomingArchive.DisplayMember = cmbOutgoingArchive.DisplayMember ="Name";    
    
            }

            private delegate void PopulateArchiveDelegate(List<FileInfo> fileInfos);
    }
}
