namespace VCServer
{
    partial class VCMainForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainContainer = new System.Windows.Forms.TableLayoutPanel();
            this.m_statusPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_time = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_score = new System.Windows.Forms.Label();
            this.m_checkAnimation = new System.Windows.Forms.CheckBox();
            this.m_controlPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.m_textMap = new System.Windows.Forms.TextBox();
            this.BtnBrowse = new System.Windows.Forms.Button();
            this.BtnStart = new System.Windows.Forms.Button();
            this.BtnReset = new System.Windows.Forms.Button();
            this.m_statusBarContainer = new System.Windows.Forms.FlowLayoutPanel();
            this.m_statusLabel = new System.Windows.Forms.Label();
            this.m_gridViewContainer = new System.Windows.Forms.Panel();
            this.m_gridView = new System.Windows.Forms.Panel();
            this.m_untilClear = new System.Windows.Forms.CheckBox();
            this.mainContainer.SuspendLayout();
            this.m_statusPanel.SuspendLayout();
            this.m_controlPanel.SuspendLayout();
            this.m_statusBarContainer.SuspendLayout();
            this.m_gridViewContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainContainer
            // 
            this.mainContainer.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Outset;
            this.mainContainer.ColumnCount = 1;
            this.mainContainer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mainContainer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mainContainer.Controls.Add(this.m_statusPanel, 0, 1);
            this.mainContainer.Controls.Add(this.m_controlPanel, 0, 2);
            this.mainContainer.Controls.Add(this.m_statusBarContainer, 0, 3);
            this.mainContainer.Controls.Add(this.m_gridViewContainer, 0, 0);
            this.mainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainContainer.Location = new System.Drawing.Point(0, 0);
            this.mainContainer.Name = "mainContainer";
            this.mainContainer.RowCount = 4;
            this.mainContainer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 90.61662F));
            this.mainContainer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 9.383378F));
            this.mainContainer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 37F));
            this.mainContainer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.mainContainer.Size = new System.Drawing.Size(765, 451);
            this.mainContainer.TabIndex = 0;
            // 
            // m_statusPanel
            // 
            this.m_statusPanel.Controls.Add(this.label1);
            this.m_statusPanel.Controls.Add(this.m_time);
            this.m_statusPanel.Controls.Add(this.label2);
            this.m_statusPanel.Controls.Add(this.m_score);
            this.m_statusPanel.Controls.Add(this.m_checkAnimation);
            this.m_statusPanel.Controls.Add(this.m_untilClear);
            this.m_statusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_statusPanel.Location = new System.Drawing.Point(5, 354);
            this.m_statusPanel.Name = "m_statusPanel";
            this.m_statusPanel.Size = new System.Drawing.Size(755, 30);
            this.m_statusPanel.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Time:";
            // 
            // m_time
            // 
            this.m_time.AutoSize = true;
            this.m_time.Location = new System.Drawing.Point(41, 0);
            this.m_time.Name = "m_time";
            this.m_time.Size = new System.Drawing.Size(34, 12);
            this.m_time.TabIndex = 1;
            this.m_time.Text = "nStep";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(81, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "Score:";
            // 
            // m_score
            // 
            this.m_score.AutoSize = true;
            this.m_score.Location = new System.Drawing.Point(123, 0);
            this.m_score.Name = "m_score";
            this.m_score.Size = new System.Drawing.Size(40, 12);
            this.m_score.TabIndex = 3;
            this.m_score.Text = "nScore";
            // 
            // m_checkAnimation
            // 
            this.m_checkAnimation.AutoSize = true;
            this.m_checkAnimation.Location = new System.Drawing.Point(169, 3);
            this.m_checkAnimation.Name = "m_checkAnimation";
            this.m_checkAnimation.Size = new System.Drawing.Size(75, 16);
            this.m_checkAnimation.TabIndex = 4;
            this.m_checkAnimation.Text = "Animation";
            this.m_checkAnimation.UseVisualStyleBackColor = true;
            this.m_checkAnimation.CheckedChanged += new System.EventHandler(this.m_checkAnimation_CheckedChanged);
            // 
            // m_controlPanel
            // 
            this.m_controlPanel.Controls.Add(this.label3);
            this.m_controlPanel.Controls.Add(this.m_textMap);
            this.m_controlPanel.Controls.Add(this.BtnBrowse);
            this.m_controlPanel.Controls.Add(this.BtnStart);
            this.m_controlPanel.Controls.Add(this.BtnReset);
            this.m_controlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_controlPanel.Location = new System.Drawing.Point(5, 392);
            this.m_controlPanel.Name = "m_controlPanel";
            this.m_controlPanel.Padding = new System.Windows.Forms.Padding(2);
            this.m_controlPanel.Size = new System.Drawing.Size(755, 31);
            this.m_controlPanel.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(5, 2);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(28, 33);
            this.label3.TabIndex = 0;
            this.label3.Text = "Map:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_textMap
            // 
            this.m_textMap.Location = new System.Drawing.Point(39, 5);
            this.m_textMap.Name = "m_textMap";
            this.m_textMap.Size = new System.Drawing.Size(317, 19);
            this.m_textMap.TabIndex = 1;
            // 
            // BtnBrowse
            // 
            this.BtnBrowse.Location = new System.Drawing.Point(362, 5);
            this.BtnBrowse.Name = "BtnBrowse";
            this.BtnBrowse.Size = new System.Drawing.Size(70, 27);
            this.BtnBrowse.TabIndex = 2;
            this.BtnBrowse.Text = "Browse ...";
            this.BtnBrowse.UseVisualStyleBackColor = true;
            this.BtnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // BtnStart
            // 
            this.BtnStart.Location = new System.Drawing.Point(438, 5);
            this.BtnStart.Name = "BtnStart";
            this.BtnStart.Size = new System.Drawing.Size(70, 27);
            this.BtnStart.TabIndex = 3;
            this.BtnStart.Text = "Start";
            this.BtnStart.UseVisualStyleBackColor = true;
            this.BtnStart.Click += new System.EventHandler(this.BtnStart_Click);
            // 
            // BtnReset
            // 
            this.BtnReset.Location = new System.Drawing.Point(514, 5);
            this.BtnReset.Name = "BtnReset";
            this.BtnReset.Size = new System.Drawing.Size(70, 27);
            this.BtnReset.TabIndex = 4;
            this.BtnReset.Text = "Reset";
            this.BtnReset.UseVisualStyleBackColor = true;
            this.BtnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // m_statusBarContainer
            // 
            this.m_statusBarContainer.Controls.Add(this.m_statusLabel);
            this.m_statusBarContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_statusBarContainer.Location = new System.Drawing.Point(5, 431);
            this.m_statusBarContainer.Name = "m_statusBarContainer";
            this.m_statusBarContainer.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.m_statusBarContainer.Size = new System.Drawing.Size(755, 15);
            this.m_statusBarContainer.TabIndex = 3;
            // 
            // m_statusLabel
            // 
            this.m_statusLabel.AutoSize = true;
            this.m_statusLabel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_statusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_statusLabel.Location = new System.Drawing.Point(3, 0);
            this.m_statusLabel.Name = "m_statusLabel";
            this.m_statusLabel.Size = new System.Drawing.Size(38, 12);
            this.m_statusLabel.TabIndex = 0;
            this.m_statusLabel.Text = "Status";
            // 
            // m_gridViewContainer
            // 
            this.m_gridViewContainer.AutoScroll = true;
            this.m_gridViewContainer.BackColor = System.Drawing.SystemColors.Control;
            this.m_gridViewContainer.Controls.Add(this.m_gridView);
            this.m_gridViewContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gridViewContainer.Location = new System.Drawing.Point(5, 5);
            this.m_gridViewContainer.Name = "m_gridViewContainer";
            this.m_gridViewContainer.Size = new System.Drawing.Size(755, 341);
            this.m_gridViewContainer.TabIndex = 4;
            // 
            // m_gridView
            // 
            this.m_gridView.AutoSize = true;
            this.m_gridView.BackColor = System.Drawing.Color.White;
            this.m_gridView.Location = new System.Drawing.Point(279, 175);
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.Size = new System.Drawing.Size(200, 100);
            this.m_gridView.TabIndex = 0;
            // 
            // m_untilClear
            // 
            this.m_untilClear.AutoSize = true;
            this.m_untilClear.Location = new System.Drawing.Point(250, 3);
            this.m_untilClear.Name = "m_untilClear";
            this.m_untilClear.Size = new System.Drawing.Size(79, 16);
            this.m_untilClear.TabIndex = 5;
            this.m_untilClear.Text = "Until Clear";
            this.m_untilClear.UseVisualStyleBackColor = true;
            this.m_untilClear.CheckedChanged += new System.EventHandler(this.m_untilClear_CheckedChanged);
            // 
            // VCMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 451);
            this.Controls.Add(this.mainContainer);
            this.Name = "VCMainForm";
            this.Text = "VCGui";
            this.mainContainer.ResumeLayout(false);
            this.m_statusPanel.ResumeLayout(false);
            this.m_statusPanel.PerformLayout();
            this.m_controlPanel.ResumeLayout(false);
            this.m_controlPanel.PerformLayout();
            this.m_statusBarContainer.ResumeLayout(false);
            this.m_statusBarContainer.PerformLayout();
            this.m_gridViewContainer.ResumeLayout(false);
            this.m_gridViewContainer.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel mainContainer;
        private System.Windows.Forms.FlowLayoutPanel m_statusPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label m_time;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_score;
        private System.Windows.Forms.CheckBox m_checkAnimation;
        private System.Windows.Forms.FlowLayoutPanel m_controlPanel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_textMap;
        private System.Windows.Forms.Button BtnBrowse;
        private System.Windows.Forms.Button BtnStart;
        private System.Windows.Forms.Button BtnReset;
        private System.Windows.Forms.FlowLayoutPanel m_statusBarContainer;
        private System.Windows.Forms.Label m_statusLabel;
        private System.Windows.Forms.Panel m_gridViewContainer;
        private System.Windows.Forms.Panel m_gridView;
        private System.Windows.Forms.CheckBox m_untilClear;
    }
}
