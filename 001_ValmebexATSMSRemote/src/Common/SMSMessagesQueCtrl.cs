/*
 * Shows a queue of SMS messages in a grid bound to the BindingList m_Messages and lets the user
 * and the host change their statuses, delete them and request sorting. Init must run first so that
 * the Status submenu and the message type passed with StatusChanged match the queue. Worker
 * threads feed data through ProcessAll and ProcessIndividual, which hand grid work to the UI
 * thread with Invoke or BeginInvoke, and every reader and writer locks m_Messages. The grid never
 * sorts itself: a header click raises ResortMessages, and the host is expected to reload the data
 * and call SetColumnHeaderSortGlyph.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Common {
    public partial class SMSMessagesQueCtrl : UserControl {

        /// <summary>
        /// Set by Init and passed to StatusChanged handlers along with the changed messages.
        /// </summary>
        private ATSMSMessage.MessageType m_MessageType;
        /// <summary>
        /// Serves both as the grid's data source and as the lock object. UpdateMessage replaces it,
        /// so each lock uses whichever instance is current at that moment.
        /// </summary>
        private BindingList<ATSMSMessage> m_Messages = new BindingList<ATSMSMessage>();
        public SMSMessagesQueCtrl() {
            InitializeComponent();
            // Reading Handle creates the window handle now, so InvokeRequired, Invoke and
            // BeginInvoke behave correctly before the control is first shown.
            IntPtr intHandle = this.Handle;
            // Every column gets a PageInfo.SortBy tag. The header-click handler casts this tag,
            // and SetColumnHeaderSortGlyph matches against it.
            DateTimeColumn.Tag = PageInfo.SortBy.DateTime;
            MessageColumn.Tag = PageInfo.SortBy.Message;
            PhoneNumberColumn.Tag = PageInfo.SortBy.PhoneNumber;
            StatusColumn.Tag = PageInfo.SortBy.Status;
            NotesColumn.Tag = PageInfo.SortBy.Notes;
            LoggerTypeColumn.Tag = PageInfo.SortBy.LoggerType;
            DateTimeColumn.DefaultCellStyle.Format = "dd/MM/yy HH:mm";

            // The designer columns bind through DataPropertyName, so turning off auto-generation
            // keeps the grid from adding a column for every public property of ATSMSMessage.
            m_dgvMessages.AutoGenerateColumns = false;
            m_dgvMessages.DataSource = m_Messages;
            m_dgvMessages.CellContentClick += new DataGridViewCellEventHandler(m_dgvMessages_CellContentClick);
            m_dgvMessages.AllowUserToAddRows = false;
            m_dgvMessages.AllowUserToDeleteRows = false;
            m_dgvMessages.RowHeadersVisible = false;
            m_dgvMessages.AllowUserToResizeRows = false;
            IncludeLoggerType = false;
            m_dgvMessages.CellPainting += new DataGridViewCellPaintingEventHandler(m_dgvMessages_CellPainting);
            // This handler is attached only to the list created by the field initializer.
            m_Messages.ListChanged += new System.ComponentModel.ListChangedEventHandler(m_Messages_ListChanged);
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IncludeLoggerType {
            // The column is found by the name Language.srLogger. If no column has that name, the
            // getter returns false and the setter does nothing.
            get { return (m_dgvMessages.Columns[Language.srLogger] != null && m_dgvMessages.Columns[Language.srLogger].Visible); }
            set {
                if (value) {
                    if (m_dgvMessages.Columns[Language.srLogger] != null) {
                        m_dgvMessages.Columns[Language.srLogger].Visible = true;
                    }
                } else {
                    if (m_dgvMessages.Columns[Language.srLogger] != null) {
                        m_dgvMessages.Columns[Language.srLogger].Visible = false;
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string QueueName {get;set;}

        public int Count {
            get {
                if (m_Messages != null) {
                    // Locks the same object that the worker-thread writers lock, so the count is
                    // read consistently with them.
                    lock (m_Messages) {
                        return m_Messages.Count;
                    }
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Each incoming message is matched to the first existing message with the same ID. A match
        /// is counted and queued only when the call comes from a non-UI thread, so on the UI thread
        /// the result is true only for an empty list. With 3 messages in and 2 matched, it returns
        /// false.
        /// </summary>
        public bool UpdateStatus(List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus) {
            int intCount = 0;
            List<KeyValuePair<int, ATSMSMessage>> pending = new List<KeyValuePair<int, ATSMSMessage>>();

            lock (m_Messages) {
                msgs.ForEach((newmsg) => {

                    foreach (ATSMSMessage existingMsg in m_Messages) {
                        if (newmsg.ID == existingMsg.ID) {
                            if (this.InvokeRequired) {
                                int existingIndex = m_Messages.IndexOf(existingMsg);
                                if (existingIndex < 0) {
                                    break;
                                }
                                intCount++;
                                // The UI-thread update is made after the lock is released.
                                pending.Add(new KeyValuePair<int, ATSMSMessage>(existingIndex, newmsg));
                            }
                            // Only the first message with a matching ID is considered.
                            break;
                        }
                    }
                });
            }
            UpdateStatusMessageDel dlg = new UpdateStatusMessageDel(UpdateStatusMessage);
            foreach (KeyValuePair<int, ATSMSMessage> item in pending) {
                // Invoke blocks until the UI thread has run the update. It is called after the
                // lock is released because the UI thread may itself need m_Messages, and waiting
                // on it while holding the lock would deadlock.
                this.Invoke(dlg, item.Key, item.Value);
            }
            return (msgs.Count == intCount);
        }

        private delegate void UpdateStatusMessageDel(int index, ATSMSMessage newMsg);
        private void UpdateStatusMessage(int index, ATSMSMessage newMsg) {
            // The list may have changed between capturing the index and running this on the UI
            // thread. A stale index is therefore skipped rather than overwriting a different
            // message.
            if (index >= m_Messages.Count || m_Messages[index].ID != newMsg.ID) {
                return;
            }
            m_Messages[index] = newMsg;
            // Repaints the row so that CellPainting picks up the colour for the new status.
            m_dgvMessages.InvalidateRow(index);
        }


        public delegate void CountChangedEventHandler(int count);
        public event CountChangedEventHandler CountChanged;

        public delegate void StatusChangedHandler(List<ATSMSMessage> messages, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus);
        public event StatusChangedHandler StatusChanged;


        /// <summary>
        /// Fires on every kind of list change, including item replacement, so handlers can receive
        /// the same count more than once.
        /// </summary>
        private void m_Messages_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e) {
            if (CountChanged != null) {
                CountChanged(m_Messages.Count);
            }
        }

        private void m_dgvMessages_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            if (m_dgvMessages.IsCurrentCellDirty) {
                m_dgvMessages.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void m_dgvMessages_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) {
            try {
                // Header cells have row index -1 and keep their default painting.
                if (e.RowIndex == -1) {
                    return;
                }
                DataGridViewRow row = m_dgvMessages.Rows[e.RowIndex];
                if (row == null) {
                    return;
                }
                ATSMSMessage msg = (ATSMSMessage)row.DataBoundItem;
                if (msg == null) {
                    return;
                }
                // Statuses not listed below, such as Received or Delete, are drawn in black.
                Color foreColor = Color.Black;
                switch (msg.Status) {
                    case ATSMSMessage.MessageStatus.Sending:
                    case ATSMSMessage.MessageStatus.Processing:
                        foreColor = Color.DarkBlue;
                        break;
                    case ATSMSMessage.MessageStatus.Error:
                        foreColor = Color.DarkRed;
                        break;
                    case ATSMSMessage.MessageStatus.Failed:
                        foreColor = Color.DarkRed;
                        break;
                    case ATSMSMessage.MessageStatus.Sent:
                    case ATSMSMessage.MessageStatus.Processed:
                        foreColor = Color.DarkGreen;
                        break;
                }
                // Null and bool values are left to the grid's default painting. Every other cell
                // is painted in parts so that the status colour applies to its text.
                if (e.Value != null && !(e.Value is bool)) {
                    e.PaintBackground(e.CellBounds, true);
                    e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
                    e.CellStyle.ForeColor = foreColor;
                    e.PaintContent(e.ClipBounds);
                    e.Handled = true;
                }
            } catch (Exception ex) {
                Error(ex);
            }
        }

        #region Message Logging Helpers

        private delegate void InitDelegate(ATSMSMessage.MessageType type);
        /// <summary>
        /// When called off the UI thread, the call is re-posted with BeginInvoke and returns before
        /// the menu is built. The dropdown is cleared first so that repeated calls do not duplicate
        /// entries. Message types other than Send and Received leave the submenu empty.
        /// </summary>
        public void Init(ATSMSMessage.MessageType type) {
            if (this.InvokeRequired) {
                InitDelegate dlg = new InitDelegate(Init);
                this.BeginInvoke(dlg, new object[] { type });
            } else {
                m_mniStatus.DropDownItems.Clear();
                m_MessageType = type;
                switch (m_MessageType) {
                    case ATSMSMessage.MessageType.Send:
                        m_mniStatus.DropDownItems.Add(Language.srSend, null, new EventHandler(StatusSendHandler));
                        m_mniStatus.DropDownItems.Add(Language.srSent, null, new EventHandler(StatusSentHandler));
                        break;
                    case ATSMSMessage.MessageType.Received:
                        m_mniStatus.DropDownItems.Add(Language.srReceived, null, new EventHandler(StatusReceivedHandler));
                        m_mniStatus.DropDownItems.Add(Language.srProcessed, null, new EventHandler(StatusProcessedHandler));
                        break;
                }
            }
        }

        /// <summary>
        /// Selecting every row makes ChangeStatus, which reads the selection, act on all messages.
        /// </summary>
        public void DeleteAll() {
            m_dgvMessages.SelectAll();
            ChangeStatus(ATSMSMessage.MessageStatus.Delete);

            if (CountChanged != null) {
                CountChanged(m_Messages.Count);
            }
        }

        /// <summary>
        /// Works on the grid's current selection. StatusChanged is raised before the local list
        /// changes, so its handlers still see deleted messages in the queue. For Delete, each
        /// message is removed from the list and then given the Delete status as well.
        /// </summary>
        public void ChangeStatus(ATSMSMessage.MessageStatus newStatus) {
            List<ATSMSMessage> messages = new List<ATSMSMessage>();
            List<int> indices = new List<int>();
            try {
                Cursor.Current = Cursors.WaitCursor;

                messages = GetSelectedMessages(out indices);

                if (StatusChanged != null) {
                    StatusChanged(messages, m_MessageType, newStatus);
                }
                lock (m_Messages) {
                    messages.ForEach((msg) => {
                        if (newStatus == ATSMSMessage.MessageStatus.Delete) {
                            m_Messages.Remove(msg);
                        }
                        msg.Status = newStatus;
                    });
                }
            } catch (Exception ex) {
                Error(ex);
            } finally {
                // After deletions the grid is shorter. For example, deleting rows 3 and 4 of 5
                // leaves 3 rows, so both indices fail this check and are skipped.
                foreach (var intIndex in indices) {
                    if (intIndex < m_dgvMessages.RowCount) {
                        m_dgvMessages.InvalidateRow(intIndex);
                    }
                }
                Cursor.Current = Cursors.Default;
            }
        }
        private void StatusSendHandler(object sender, EventArgs args) {
            ChangeStatus(ATSMSMessage.MessageStatus.Send);
        }
        private void StatusSentHandler(object sender, EventArgs args) {
            ChangeStatus(ATSMSMessage.MessageStatus.Sent);
        }
        private void StatusReceivedHandler(object sender, EventArgs args) {
            ChangeStatus(ATSMSMessage.MessageStatus.Received);
        }
        private void StatusProcessedHandler(object sender, EventArgs args) {
            ChangeStatus(ATSMSMessage.MessageStatus.Processed);
        }
        #endregion

        public void ProcessIndividual(ATSMSMessage msg, PageInfo sort, int intTotalPages) {
            // A false result means the message was not found in the current page, so the host is
            // asked to reload it.
            if (!UpdateStatus(new List<ATSMSMessage> { msg }, msg.Status)) {
                //Re-request the page because we missed our target
                if (ReRequestPage != null) {
                    ReRequestPage();
                }
            }
        }
        /// <summary>
        /// Messages are matched to existing ones by the list's equality check. Delete removes a
        /// match, an unknown message is queued for Add, and for a known message only Status and
        /// Note are copied onto the existing object.
        /// </summary>
        public void ProcessAll(List<ATSMSMessage> msgs) {
            try {
                List<ATSMSMessage> messagesToAdd = new List<ATSMSMessage>();
                if (m_Messages == null) {
                    return;
                }
                lock (m_Messages) {
                    foreach (ATSMSMessage msg in msgs) {
                        if (msg.Status == ATSMSMessage.MessageStatus.Delete) {
                            if (m_Messages.Contains(msg)) {
                                m_Messages.Remove(msg);
                            }
                        } else if (!m_Messages.Contains(msg)) {
                            // New message, lets just add it
                            messagesToAdd.Add(msg);
                        } else {
                            //Update only payload data.
                            ATSMSMessage existingMsg = GetMessage(msg.ID);
                            existingMsg.Status = msg.Status;
                            existingMsg.Note = msg.Note;
                        }
                    }
                }
                // Called outside the lock, since Add waits on the UI thread when it is called off
                // that thread.
                Add(messagesToAdd);
            } catch (Exception ex) {
                Error(ex);
            }
        }
        /// <summary>
        /// Runs on the UI thread. It replaces the list and rebinds the grid to it, with layout
        /// suspended during the swap.
        /// </summary>
        private void UpdateMessage(BindingList<ATSMSMessage> messages) {
            m_dgvMessages.SuspendLayout();
            m_Messages = messages;
            m_dgvMessages.DataSource = m_Messages;
            m_dgvMessages.ResumeLayout();
        }

        private void Add(List<ATSMSMessage> messages) {
            // The new binding list holds only the messages passed in.
            BindingList<ATSMSMessage> bindingMessages = new BindingList<ATSMSMessage>(messages);
            UpdateMessageDel dlg = new UpdateMessageDel(UpdateMessage);
            // BeginInvoke queues the swap without waiting. Off the UI thread, the Invoke that
            // follows is queued after it, so AddDataSource runs once the new list is bound. On the
            // UI thread AddDataSource is not called, and the progress bar keeps its current
            // visibility.
            this.BeginInvoke(dlg, new object[] { bindingMessages });
            if (this.InvokeRequired) {
                DataSourceDel d = new DataSourceDel(AddDataSource);
                this.Invoke(d);
            }
        }
        public delegate void DataSourceDel();
        /// <summary>
        /// Marshals synchronously to the UI thread and shows the bar at full value. AddDataSource
        /// hides it again.
        /// </summary>
        public void ShowProgress() {
            if (this.InvokeRequired) {
                DataSourceDel d = new DataSourceDel(ShowProgress);
                this.Invoke(d);
            } else {
                progressLoading.Value = 0;
                progressLoading.Visible = true;
                progressLoading.Value = 100;
            }
        }

        private delegate void UpdateMessageDel(BindingList<ATSMSMessage> messages);

        private void RemoveDataSource() {
            m_dgvMessages.DataSource = null;
            lock (m_Messages) {
                m_Messages.Clear();
            }
        }

        /// <summary>
        /// Rebinds only when the grid has no data source, then hides the loading bar.
        /// </summary>
        private void AddDataSource() {
            if (m_dgvMessages.DataSource == null) {
                m_dgvMessages.DataSource = m_Messages;
            }
            progressLoading.Visible = false;
        }


        /// <summary>
        /// Does a linear search by ID and returns the first match, or null when no message has that
        /// ID.
        /// </summary>
        public ATSMSMessage GetMessage(string id) {
            ATSMSMessage msgReturn = null;
            lock (m_Messages) {
                foreach (ATSMSMessage msg in m_Messages) {
                    if (msg.ID == id) {
                        msgReturn = msg;
                        break;
                    }
                }
            }
            return msgReturn;
        }

        /// <summary>
        /// Returns a new list, so callers can iterate it without holding the lock.
        /// </summary>
        public List<ATSMSMessage> GetMessages(ATSMSMessage.MessageStatus status) {
            List<ATSMSMessage> messages = new List<ATSMSMessage>();
            lock (m_Messages) {
                foreach (ATSMSMessage msg in m_Messages) {
                    if (msg.Status == status) {
                        messages.Add(msg);
                    }
                }
            }
            return messages;
        }

        public event ReRequestPageHandler ReRequestPage;
        public delegate void ReRequestPageHandler();

        public event ReSortMessagesHandler ResortMessages;
        public delegate void ReSortMessagesHandler(PageInfo.SortBy sort);
        /// <summary>
        /// The cast relies on every column's Tag being a PageInfo.SortBy, which the constructor
        /// sets for all six columns. The grid's sort mode is Programmatic, so the click only raises
        /// the event.
        /// </summary>
        private void m_dgvMessages_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (ResortMessages != null) {
                ResortMessages((PageInfo.SortBy)m_dgvMessages.Columns[e.ColumnIndex].Tag);
            }
        }

        /// <summary>
        /// The matching tagged column gets an arrow and every other tagged column is cleared. Any
        /// order other than Ascending shows as Descending.
        /// </summary>
        public void SetColumnHeaderSortGlyph(PageInfo.SortBy sort, XmlSortOrder order) {
            foreach (DataGridViewColumn c in m_dgvMessages.Columns) {
                if (c.Tag is PageInfo.SortBy) {
                    if ((PageInfo.SortBy)c.Tag == sort) {
                        c.HeaderCell.SortGlyphDirection = order == XmlSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                    } else {
                        c.HeaderCell.SortGlyphDirection = SortOrder.None;
                    }
                }
            }
        }
    }
}
