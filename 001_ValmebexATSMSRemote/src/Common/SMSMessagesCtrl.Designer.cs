namespace Valmebex.ATSMS.Remote.Common
{
    partial class SMSMessagesCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMSMessagesCtrl));
            this.m_SplitContainer = new System.Windows.Forms.SplitContainer();
            this.layoutIncoming = new System.Windows.Forms.TableLayoutPanel();
            this.pnlIncomingArchiveCombo = new System.Windows.Forms.Panel();
            this.cmbIncomingArchive = new System.Windows.Forms.ComboBox();
            this.tsIncoming = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.tsInNumberofMsgs = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel7 = new System.Windows.Forms.ToolStripLabel();
            this.tsInMessageTotal = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel9 = new System.Windows.Forms.ToolStripLabel();
            this.tsInTotalPages = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel11 = new System.Windows.Forms.ToolStripLabel();
            this.tsInNext = new System.Windows.Forms.ToolStripButton();
            this.tsInPage = new System.Windows.Forms.ToolStripTextBox();
            this.tsInPrevious = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel12 = new System.Windows.Forms.ToolStripLabel();
            this.pnlIncomingArchive = new System.Windows.Forms.Panel();
            this.lblIncomingArchive = new System.Windows.Forms.Label();
            this.lblIncomingTitle = new System.Windows.Forms.Label();
            this.m_dgvReceivedMessages = new Valmebex.ATSMS.Remote.Common.SMSMessagesQueCtrl();
            this.layoutOutgoing = new System.Windows.Forms.TableLayoutPanel();
            this.pnlOutgoingArchiveCombo = new System.Windows.Forms.Panel();
            this.cmbOutgoingArchive = new System.Windows.Forms.ComboBox();
            this.pnlOutgoingArchive = new System.Windows.Forms.Panel();
            this.lblOutgoingArchive = new System.Windows.Forms.Label();
            this.m_dgvSendMessages = new Valmebex.ATSMS.Remote.Common.SMSMessagesQueCtrl();
            this.lblOutgoingTitle = new System.Windows.Forms.Label();
            this.tsOutgoing = new System.Windows.Forms.ToolStrip();
            this.tsViewingOutgoingMsgs = new System.Windows.Forms.ToolStripLabel();
            this.tsOutNumberofMsgs = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tsOutMessageTotal = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.tsOutTotalPages = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.tsOutNext = new System.Windows.Forms.ToolStripButton();
            this.tsOutPage = new System.Windows.Forms.ToolStripTextBox();
            this.tsOutPrevious = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.m_SplitContainer.Panel1.SuspendLayout();
            this.m_SplitContainer.Panel2.SuspendLayout();
            this.m_SplitContainer.SuspendLayout();
            this.layoutIncoming.SuspendLayout();
            this.pnlIncomingArchiveCombo.SuspendLayout();
            this.tsIncoming.SuspendLayout();
            this.pnlIncomingArchive.SuspendLayout();
            this.layoutOutgoing.SuspendLayout();
            this.pnlOutgoingArchiveCombo.SuspendLayout();
            this.pnlOutgoingArchive.SuspendLayout();
            this.tsOutgoing.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_SplitContainer
            // 
            resources.ApplyResources(this.m_SplitContainer, "m_SplitContainer");
            this.m_SplitContainer.Name = "m_SplitContainer";
            // 
            // m_SplitContainer.Panel1
            // 
            this.m_SplitContainer.Panel1.Controls.Add(this.layoutIncoming);
            // 
            // m_SplitContainer.Panel2
            // 
            this.m_SplitContainer.Panel2.Controls.Add(this.layoutOutgoing);
            // 
            // layoutIncoming
            // 
            resources.ApplyResources(this.layoutIncoming, "layoutIncoming");            
            this.layoutIncoming.Controls.Add(this.pnlIncomingArchiveCombo, 2, 0);
            this.layoutIncoming.Controls.Add(this.tsIncoming, 0, 2);
            this.layoutIncoming.Controls.Add(this.pnlIncomingArchive, 1, 0);
            this.layoutIncoming.Controls.Add(this.lblIncomingTitle, 0, 0);
            this.layoutIncoming.Controls.Add(this.m_dgvReceivedMessages, 0, 1);
            this.layoutIncoming.Name = "layoutIncoming";
            // 
            // pnlIncomingArchiveCombo
            // 
            resources.ApplyResources(this.pnlIncomingArchiveCombo, "pnlIncomingArchiveCombo");
            this.pnlIncomingArchiveCombo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.pnlIncomingArchiveCombo.Controls.Add(this.cmbIncomingArchive);
            this.pnlIncomingArchiveCombo.MinimumSize = new System.Drawing.Size(140, 0);
            this.pnlIncomingArchiveCombo.Name = "pnlIncomingArchiveCombo";
            // 
            // cmbIncomingArchive
            // 
            resources.ApplyResources(this.cmbIncomingArchive, "cmbIncomingArchive");
            this.cmbIncomingArchive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIncomingArchive.FormattingEnabled = true;
            this.cmbIncomingArchive.MinimumSize = new System.Drawing.Size(100, 0);
            this.cmbIncomingArchive.Name = "cmbIncomingArchive";
            this.cmbIncomingArchive.SelectedIndexChanged += new System.EventHandler(this.cmbIncomingArchive_SelectedIndexChanged);
            // 
            // tsIncoming
            // 
            this.layoutIncoming.SetColumnSpan(this.tsIncoming, 3);
            resources.ApplyResources(this.tsIncoming, "tsIncoming");            
            this.tsIncoming.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsIncoming.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel5,
            this.tsInNumberofMsgs,
            this.toolStripLabel7,
            this.tsInMessageTotal,
            this.toolStripLabel9,
            this.tsInTotalPages,
            this.toolStripLabel11,
            this.tsInNext,
            this.tsInPage,
            this.tsInPrevious,
            this.toolStripLabel12});
            this.tsIncoming.Name = "tsIncoming";
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            resources.ApplyResources(this.toolStripLabel5, "toolStripLabel5");
            // 
            // tsInNumberofMsgs
            // 
            this.tsInNumberofMsgs.Name = "tsInNumberofMsgs";
            resources.ApplyResources(this.tsInNumberofMsgs, "tsInNumberofMsgs");
            // 
            // toolStripLabel7
            // 
            this.toolStripLabel7.Name = "toolStripLabel7";
            resources.ApplyResources(this.toolStripLabel7, "toolStripLabel7");
            // 
            // tsInMessageTotal
            // 
            this.tsInMessageTotal.Name = "tsInMessageTotal";
            resources.ApplyResources(this.tsInMessageTotal, "tsInMessageTotal");
            // 
            // toolStripLabel9
            // 
            this.toolStripLabel9.Name = "toolStripLabel9";
            resources.ApplyResources(this.toolStripLabel9, "toolStripLabel9");
            // 
            // tsInTotalPages
            // 
            this.tsInTotalPages.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsInTotalPages.Name = "tsInTotalPages";
            resources.ApplyResources(this.tsInTotalPages, "tsInTotalPages");
            // 
            // toolStripLabel11
            // 
            this.toolStripLabel11.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel11.Name = "toolStripLabel11";
            resources.ApplyResources(this.toolStripLabel11, "toolStripLabel11");
            // 
            // tsInNext
            // 
            this.tsInNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.tsInNext, "tsInNext");
            this.tsInNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsInNext.Name = "tsInNext";
            this.tsInNext.Click += new System.EventHandler(this.tsInNext_Click);
            // 
            // tsInPage
            // 
            this.tsInPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsInPage.Name = "tsInPage";
            resources.ApplyResources(this.tsInPage, "tsInPage");
            this.tsInPage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tsInPage_KeyPress);
            // 
            // tsInPrevious
            // 
            this.tsInPrevious.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.tsInPrevious, "tsInPrevious");
            this.tsInPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsInPrevious.Name = "tsInPrevious";
            this.tsInPrevious.Click += new System.EventHandler(this.tsInPrevious_Click);
            // 
            // toolStripLabel12
            // 
            this.toolStripLabel12.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel12.Name = "toolStripLabel12";
            resources.ApplyResources(this.toolStripLabel12, "toolStripLabel12");
            // 
            // pnlIncomingArchive
            // 
            resources.ApplyResources(this.pnlIncomingArchive, "pnlIncomingArchive");
            this.pnlIncomingArchive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.pnlIncomingArchive.Controls.Add(this.lblIncomingArchive);
            this.pnlIncomingArchive.MinimumSize = new System.Drawing.Size(20, 0);
            this.pnlIncomingArchive.Name = "pnlIncomingArchive";
            // 
            // lblIncomingArchive
            // 
            resources.ApplyResources(this.lblIncomingArchive, "lblIncomingArchive");
            this.lblIncomingArchive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.lblIncomingArchive.ForeColor = System.Drawing.Color.White;
            this.lblIncomingArchive.Name = "lblIncomingArchive";
            //
            // lblIncomingTitle
            //
            resources.ApplyResources(this.lblIncomingTitle, "lblIncomingTitle");
            this.lblIncomingTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.lblIncomingTitle.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblIncomingTitle.ForeColor = System.Drawing.Color.White;
            this.lblIncomingTitle.Name = "lblIncomingTitle";
            this.lblIncomingTitle.DoubleClick += new System.EventHandler(this.lblIncomingTitle_DoubleClick);
            // 
            // m_dgvReceivedMessages
            // 
            resources.ApplyResources(this.m_dgvReceivedMessages, "m_dgvReceivedMessages");            
            this.layoutIncoming.SetColumnSpan(this.m_dgvReceivedMessages, 3);            
            this.m_dgvReceivedMessages.IncludeLoggerType = false;
            this.m_dgvReceivedMessages.Name = "m_dgvReceivedMessages";
            this.m_dgvReceivedMessages.QueueName = null;
            // 
            // layoutOutgoing
            // 
            resources.ApplyResources(this.layoutOutgoing, "layoutOutgoing");            
            this.layoutOutgoing.Controls.Add(this.pnlOutgoingArchiveCombo, 2, 0);
            this.layoutOutgoing.Controls.Add(this.pnlOutgoingArchive, 1, 0);
            this.layoutOutgoing.Controls.Add(this.m_dgvSendMessages, 0, 1);
            this.layoutOutgoing.Controls.Add(this.lblOutgoingTitle, 0, 0);
            this.layoutOutgoing.Controls.Add(this.tsOutgoing, 0, 2);
            this.layoutOutgoing.Name = "layoutOutgoing";
            // 
            // pnlOutgoingArchiveCombo
            // 
            resources.ApplyResources(this.pnlOutgoingArchiveCombo, "pnlOutgoingArchiveCombo");
            this.pnlOutgoingArchiveCombo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.pnlOutgoingArchiveCombo.Controls.Add(this.cmbOutgoingArchive);
            this.pnlOutgoingArchiveCombo.MinimumSize = new System.Drawing.Size(140, 0);
            this.pnlOutgoingArchiveCombo.Name = "pnlOutgoingArchiveCombo";
            // 
            // cmbOutgoingArchive
            // 
            resources.ApplyResources(this.cmbOutgoingArchive, "cmbOutgoingArchive");
            this.cmbOutgoingArchive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOutgoingArchive.FormattingEnabled = true;
            this.cmbOutgoingArchive.MinimumSize = new System.Drawing.Size(100, 0);
            this.cmbOutgoingArchive.Name = "cmbOutgoingArchive";
            this.cmbOutgoingArchive.SelectedIndexChanged += new System.EventHandler(this.cmbOutgoingArchive_SelectedIndexChanged);
            // 
            // pnlOutgoingArchive
            // 
            resources.ApplyResources(this.pnlOutgoingArchive, "pnlOutgoingArchive");
            this.pnlOutgoingArchive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.pnlOutgoingArchive.Controls.Add(this.lblOutgoingArchive);
            this.pnlOutgoingArchive.Name = "pnlOutgoingArchive";
            // 
            // lblOutgoingArchive
            // 
            resources.ApplyResources(this.lblOutgoingArchive, "lblOutgoingArchive");
            this.lblOutgoingArchive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.lblOutgoingArchive.ForeColor = System.Drawing.Color.White;
            this.lblOutgoingArchive.Name = "lblOutgoingArchive";
            // 
            // m_dgvSendMessages
            // 
            resources.ApplyResources(this.m_dgvSendMessages, "m_dgvSendMessages");            
            this.layoutOutgoing.SetColumnSpan(this.m_dgvSendMessages, 3);            
            this.m_dgvSendMessages.IncludeLoggerType = false;
            this.m_dgvSendMessages.Name = "m_dgvSendMessages";
            this.m_dgvSendMessages.QueueName = null;
            // 
            // lblOutgoingTitle
            // 
            this.lblOutgoingTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(84)))), ((int)(((byte)(153)))));
            this.lblOutgoingTitle.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.lblOutgoingTitle, "lblOutgoingTitle");
            this.lblOutgoingTitle.ForeColor = System.Drawing.Color.White;
            this.lblOutgoingTitle.Name = "lblOutgoingTitle";
            this.lblOutgoingTitle.DoubleClick += new System.EventHandler(this.lblOutgoingTitle_DoubleClick);
            // 
            // tsOutgoing
            // 
            this.layoutOutgoing.SetColumnSpan(this.tsOutgoing, 3);
            resources.ApplyResources(this.tsOutgoing, "tsOutgoing");            
            this.tsOutgoing.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsOutgoing.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsViewingOutgoingMsgs,
            this.tsOutNumberofMsgs,
            this.toolStripLabel1,
            this.tsOutMessageTotal,
            this.toolStripLabel2,
            this.tsOutTotalPages,
            this.toolStripLabel3,
            this.tsOutNext,
            this.tsOutPage,
            this.tsOutPrevious,
            this.toolStripLabel4});
            this.tsOutgoing.Name = "tsOutgoing";
            // 
            // tsViewingOutgoingMsgs
            // 
            this.tsViewingOutgoingMsgs.Name = "tsViewingOutgoingMsgs";
            resources.ApplyResources(this.tsViewingOutgoingMsgs, "tsViewingOutgoingMsgs");
            // 
            // tsOutNumberofMsgs
            // 
            this.tsOutNumberofMsgs.Name = "tsOutNumberofMsgs";
            resources.ApplyResources(this.tsOutNumberofMsgs, "tsOutNumberofMsgs");
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // tsOutMessageTotal
            // 
            this.tsOutMessageTotal.Name = "tsOutMessageTotal";
            resources.ApplyResources(this.tsOutMessageTotal, "tsOutMessageTotal");
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            // 
            // tsOutTotalPages
            // 
            this.tsOutTotalPages.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsOutTotalPages.Name = "tsOutTotalPages";
            resources.ApplyResources(this.tsOutTotalPages, "tsOutTotalPages");
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel3.Name = "toolStripLabel3";
            resources.ApplyResources(this.toolStripLabel3, "toolStripLabel3");
            // 
            // tsOutNext
            // 
            this.tsOutNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.tsOutNext, "tsOutNext");
            this.tsOutNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsOutNext.Image = global::Valmebex.ATSMS.Remote.Images.Move_Next;
            this.tsOutNext.Name = "tsOutNext";
            this.tsOutNext.Click += new System.EventHandler(this.tsOutNext_Click);
            // 
            // tsOutPage
            // 
            this.tsOutPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsOutPage.Name = "tsOutPage";
            resources.ApplyResources(this.tsOutPage, "tsOutPage");
            this.tsOutPage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tsOutPage_KeyPress);
            // 
            // tsOutPrevious
            // 
            this.tsOutPrevious.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.tsOutPrevious, "tsOutPrevious");
            this.tsOutPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsOutPrevious.Image = global::Valmebex.ATSMS.Remote.Images.Move_Back;
            this.tsOutPrevious.Name = "tsOutPrevious";
            this.tsOutPrevious.Click += new System.EventHandler(this.tsOutPrevious_Click);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel4.Name = "toolStripLabel4";
            resources.ApplyResources(this.toolStripLabel4, "toolStripLabel4");
            // 
            // SMSMessagesCtrl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(180)))), ((int)(((byte)(209)))));
            this.Controls.Add(this.m_SplitContainer);
            this.Name = "SMSMessagesCtrl";
            resources.ApplyResources(this, "$this");
            this.m_SplitContainer.Panel1.ResumeLayout(false);
            this.m_SplitContainer.Panel2.ResumeLayout(false);
            this.m_SplitContainer.ResumeLayout(false);
            this.layoutIncoming.ResumeLayout(false);
            this.layoutIncoming.PerformLayout();
            this.pnlIncomingArchiveCombo.ResumeLayout(false);
            this.tsIncoming.ResumeLayout(false);
            this.tsIncoming.PerformLayout();
            this.pnlIncomingArchive.ResumeLayout(false);
            this.pnlIncomingArchive.PerformLayout();
            this.layoutOutgoing.ResumeLayout(false);
            this.layoutOutgoing.PerformLayout();
            this.pnlOutgoingArchiveCombo.ResumeLayout(false);
            this.pnlOutgoingArchive.ResumeLayout(false);
            this.pnlOutgoingArchive.PerformLayout();
            this.tsOutgoing.ResumeLayout(false);
            this.tsOutgoing.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private SMSMessagesQueCtrl m_dgvSendMessages;
        private SMSMessagesQueCtrl m_dgvReceivedMessages;
        private System.Windows.Forms.SplitContainer m_SplitContainer;
        private System.Windows.Forms.TableLayoutPanel layoutOutgoing;
        private System.Windows.Forms.Label lblOutgoingTitle;
        private System.Windows.Forms.TableLayoutPanel layoutIncoming;
        private System.Windows.Forms.Label lblIncomingTitle;
        private System.Windows.Forms.ToolStrip tsOutgoing;
        private System.Windows.Forms.ToolStripLabel tsViewingOutgoingMsgs;
        private System.Windows.Forms.ToolStripLabel tsOutNumberofMsgs;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel tsOutMessageTotal;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripLabel tsOutTotalPages;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripButton tsOutNext;
        private System.Windows.Forms.ToolStripTextBox tsOutPage;
        private System.Windows.Forms.ToolStripButton tsOutPrevious;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStrip tsIncoming;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        private System.Windows.Forms.ToolStripLabel tsInNumberofMsgs;
        private System.Windows.Forms.ToolStripLabel toolStripLabel7;
        private System.Windows.Forms.ToolStripLabel tsInMessageTotal;
        private System.Windows.Forms.ToolStripLabel toolStripLabel9;
        private System.Windows.Forms.ToolStripLabel tsInTotalPages;
        private System.Windows.Forms.ToolStripLabel toolStripLabel11;
        private System.Windows.Forms.ToolStripButton tsInNext;
        private System.Windows.Forms.ToolStripTextBox tsInPage;
        private System.Windows.Forms.ToolStripButton tsInPrevious;
        private System.Windows.Forms.ToolStripLabel toolStripLabel12;
        private System.Windows.Forms.ComboBox cmbIncomingArchive;
        private System.Windows.Forms.Label lblIncomingArchive;

        private System.Windows.Forms.Panel pnlIncomingArchive;
        private System.Windows.Forms.Panel pnlIncomingArchiveCombo;
        private System.Windows.Forms.Panel pnlOutgoingArchive;
        private System.Windows.Forms.Label lblOutgoingArchive;
        private System.Windows.Forms.Panel pnlOutgoingArchiveCombo;
        private System.Windows.Forms.ComboBox cmbOutgoingArchive;
    
    }
}
