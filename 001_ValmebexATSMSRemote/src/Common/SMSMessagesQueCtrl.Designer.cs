using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Common {
    partial class SMSMessagesQueCtrl {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem m_mniDelete;
        private System.Windows.Forms.ToolStripMenuItem m_mniStatus;
        private ContextMenuStrip m_ContextMenu;
        private System.Windows.Forms.DataGridView m_dgvMessages;
        private System.Windows.Forms.ToolStripMenuItem m_mniCopy;
        private System.Windows.Forms.DataGridViewTextBoxColumn DateTimeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn PhoneNumberColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn StatusColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn LoggerTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn MessageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn NotesColumn;
        private System.Windows.Forms.ProgressBar progressLoading;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMSMessagesQueCtrl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            this.m_ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_mniDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mniStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mniCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.m_dgvMessages = new System.Windows.Forms.DataGridView();
            this.DateTimeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PhoneNumberColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.StatusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LoggerTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MessageColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NotesColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.progressLoading = new System.Windows.Forms.ProgressBar();
            this.m_ContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvMessages)).BeginInit();
            this.SuspendLayout();
            // 
            // m_ContextMenu
            // 
            this.m_ContextMenu.ImageScalingSize = new System.Drawing.Size(25, 25);
            this.m_ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mniDelete,
            this.m_mniStatus,
            this.m_mniCopy});
            this.m_ContextMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.m_ContextMenu, "m_ContextMenu");
            // 
            // m_mniDelete
            // 
            this.m_mniDelete.Image = Remote.Images.DeleteOne;
            this.m_mniDelete.Name = "m_mniDelete";
            resources.ApplyResources(this.m_mniDelete, "m_mniDelete");
            this.m_mniDelete.Click += new System.EventHandler(this.m_mniDelete_Click);
            // 
            // m_mniStatus
            // 
            resources.ApplyResources(this.m_mniStatus, "m_mniStatus");
            this.m_mniStatus.Name = "m_mniStatus";
            // 
            // m_mniCopy
            // 
            this.m_mniCopy.Image = Remote.Images.CopyOne;
            this.m_mniCopy.Name = "m_mniCopy";
            resources.ApplyResources(this.m_mniCopy, "m_mniCopy");
            this.m_mniCopy.Click += new System.EventHandler(this.m_mniCopy_Click);
            // 
            // m_dgvMessages
            // 
            this.m_dgvMessages.AllowUserToAddRows = false;
            this.m_dgvMessages.AllowUserToDeleteRows = false;
            this.m_dgvMessages.AllowUserToOrderColumns = true;
            this.m_dgvMessages.AllowUserToResizeRows = false;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_dgvMessages.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
            this.m_dgvMessages.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.m_dgvMessages.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.m_dgvMessages.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DateTimeColumn,
            this.PhoneNumberColumn,
            this.StatusColumn,
            this.LoggerTypeColumn,
            this.MessageColumn,
            this.NotesColumn});
            this.m_dgvMessages.ContextMenuStrip = this.m_ContextMenu;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.m_dgvMessages.DefaultCellStyle = dataGridViewCellStyle5;
                        resources.ApplyResources(this.m_dgvMessages, "m_dgvMessages");
            this.m_dgvMessages.Name = "m_dgvMessages";
            this.m_dgvMessages.ReadOnly = true;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.m_dgvMessages.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.m_dgvMessages.RowHeadersVisible = false;
            this.m_dgvMessages.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.m_dgvMessages.RowsDefaultCellStyle = dataGridViewCellStyle7;
            this.m_dgvMessages.RowTemplate.ReadOnly = true;
            this.m_dgvMessages.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.m_dgvMessages.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_dgvMessages.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_dgvMessages_ColumnHeaderMouseClick);
            // 
            // DateTimeColumn
            // 
            this.DateTimeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.DateTimeColumn.DataPropertyName = "DateTime";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.DateTimeColumn.DefaultCellStyle = dataGridViewCellStyle8;
            this.DateTimeColumn.DividerWidth = 1;
            resources.ApplyResources(this.DateTimeColumn, "DateTimeColumn");
            this.DateTimeColumn.Name = "DateTimeColumn";
            this.DateTimeColumn.ReadOnly = true;
            this.DateTimeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // PhoneNumberColumn
            // 
            this.PhoneNumberColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.PhoneNumberColumn.DataPropertyName = "PhoneNumber";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.PhoneNumberColumn.DefaultCellStyle = dataGridViewCellStyle9;
            this.PhoneNumberColumn.DividerWidth = 1;
            resources.ApplyResources(this.PhoneNumberColumn, "PhoneNumberColumn");
            this.PhoneNumberColumn.Name = "PhoneNumberColumn";
            this.PhoneNumberColumn.ReadOnly = true;
            this.PhoneNumberColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // StatusColumn
            // 
            this.StatusColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.StatusColumn.DataPropertyName = "StatusMessage";
            this.StatusColumn.DividerWidth = 1;
            this.StatusColumn.FillWeight = 20F;
            resources.ApplyResources(this.StatusColumn, "StatusColumn");
            this.StatusColumn.Name = "StatusColumn";
            this.StatusColumn.ReadOnly = true;
            this.StatusColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // LoggerTypeColumn
            // 
            this.LoggerTypeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.LoggerTypeColumn.DataPropertyName = "LoggerType";
            this.LoggerTypeColumn.DividerWidth = 1;
            this.LoggerTypeColumn.FillWeight = 20F;
            resources.ApplyResources(this.LoggerTypeColumn, "LoggerTypeColumn");
            this.LoggerTypeColumn.Name = "LoggerTypeColumn";
            this.LoggerTypeColumn.ReadOnly = true;
            this.LoggerTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // MessageColumn
            // 
            this.MessageColumn.DataPropertyName = "Message";
            this.MessageColumn.DividerWidth = 1;
            resources.ApplyResources(this.MessageColumn, "MessageColumn");
            this.MessageColumn.Name = "MessageColumn";
            this.MessageColumn.ReadOnly = true;
            this.MessageColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // NotesColumn
            // 
            this.NotesColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.NotesColumn.DataPropertyName = "Note";
            this.NotesColumn.DividerWidth = 1;
            resources.ApplyResources(this.NotesColumn, "NotesColumn");
            this.NotesColumn.Name = "NotesColumn";
            this.NotesColumn.ReadOnly = true;
            this.NotesColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // progressLoading
            // 
            resources.ApplyResources(this.progressLoading, "progressLoading");
            this.progressLoading.MarqueeAnimationSpeed = 1;
            this.progressLoading.Name = "progressLoading";
            this.progressLoading.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressLoading.Value = 100;
            // 
            // SMSMessagesQueCtrl
            // 
            this.Controls.Add(this.progressLoading);
            this.Controls.Add(this.m_dgvMessages);
            this.DoubleBuffered = true;
            this.Name = "SMSMessagesQueCtrl";
            resources.ApplyResources(this, "$this");
            this.m_ContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_dgvMessages)).EndInit();
            this.ResumeLayout(false);
        }
        private void m_mniDelete_Click(object sender, EventArgs e) {
            if (m_dgvMessages.SelectedRows.Count > 0) {
                if (System.Windows.Forms.MessageBox.Show(string.Format("{0} {1} {2}", Language.srAreYouSureDelete, m_dgvMessages.SelectedRows.Count.ToString(), (m_dgvMessages.SelectedRows.Count > 1 ? Language.srMessages : Language.srMessage)), Language.srAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                    try {
                        ChangeStatus(ATSMSMessage.MessageStatus.Delete);

                        if (CountChanged != null) {
                            CountChanged(m_Messages.Count);
                        }
                    } catch (Exception ex) {
                        Error(ex);
                    }
                }
            }
        }

        private List<ATSMSMessage> GetSelectedMessages(out List<int> RowIndices) {
            RowIndices = new List<int>();
            if (m_dgvMessages.IsCurrentCellDirty) {
                m_dgvMessages.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            List<ATSMSMessage> messages = new List<ATSMSMessage>();
            foreach (DataGridViewRow row in m_dgvMessages.SelectedRows) {
                RowIndices.Add(row.Index);
                ATSMSMessage msg = (ATSMSMessage)row.DataBoundItem;
                messages.Add(msg);
            }
            return messages;
        }

        private List<ATSMSMessage> GetMessages() {
            List<ATSMSMessage> msgs = new List<ATSMSMessage>();
            lock (m_Messages) {
                foreach (ATSMSMessage msg in m_Messages) {
                    msgs.Add(msg);
                }
            }
            return msgs;
        }

        private void Error(Exception ex) {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
        private void m_mniCopy_Click(object sender, EventArgs e) {
            string strData = string.Empty;
            var rows = m_dgvMessages.SelectedRows;
            lock (m_Messages) {
                foreach (DataGridViewRow row in rows) {
                    var msg = (ATSMSMessage)row.DataBoundItem;
                    strData += string.Format("{0}\t{1}\t{2}\r\n", msg.PhoneNumber, msg.DateTime, msg.Message);
                }
            }
            if (!string.IsNullOrEmpty(strData)) {
                Clipboard.SetText(strData);
            }
        }
    }
}
