/*
 * Hosts the simulation window. The user either picks a random map or loads a map file, then Start
 * builds a World and runs its Start method on a separate thread while the form stays on the UI
 * thread. UpdateView refreshes the score, time step and canvas, and marshals itself onto the UI
 * thread when called from elsewhere. Map data parsed by Browse (dirt grid, agent start positions,
 * grid size) lives in public fields, and the YCanvas child draws from the shared World. Reset
 * stops the run and re-enables the controls, so Start and Reset alternate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;

namespace VacuumCleaner
{
    public class VCWorldForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_btnStart = new System.Windows.Forms.Button();
            this.m_updownAgentNum = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnReset = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_labelScore = new System.Windows.Forms.Label();
            this.m_labelMapFile = new System.Windows.Forms.Label();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_checkRandomMap = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_labelTimeStep = new System.Windows.Forms.Label();
            this.m_checkAnimation = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_updownAgentNum)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btnStart
            // 
            this.m_btnStart.Location = new System.Drawing.Point(33, 560);
            this.m_btnStart.Name = "m_btnStart";
            this.m_btnStart.Size = new System.Drawing.Size(84, 29);
            this.m_btnStart.TabIndex = 0;
            this.m_btnStart.Text = "Start";
            this.m_btnStart.UseVisualStyleBackColor = true;
            this.m_btnStart.Click += new System.EventHandler(this.m_btnStart_Click);
            // 
            // m_updownAgentNum
            // 
            this.m_updownAgentNum.Location = new System.Drawing.Point(330, 560);
            this.m_updownAgentNum.Name = "m_updownAgentNum";
            this.m_updownAgentNum.Size = new System.Drawing.Size(62, 21);
            this.m_updownAgentNum.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(245, 560);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 23);
            this.label1.TabIndex = 2;
            this.label1.Text = "nAgent";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(455, 562);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Score";
            // 
            // m_btnReset
            // 
            this.m_btnReset.Location = new System.Drawing.Point(142, 560);
            this.m_btnReset.Name = "m_btnReset";
            this.m_btnReset.Size = new System.Drawing.Size(84, 29);
            this.m_btnReset.TabIndex = 4;
            this.m_btnReset.Text = "Reset";
            this.m_btnReset.UseVisualStyleBackColor = true;
            this.m_btnReset.Click += new System.EventHandler(this.m_btnReset_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(624, 566);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 15);
            this.label3.TabIndex = 5;
            this.label3.Text = "Map:";
            // 
            // m_labelScore
            // 
            this.m_labelScore.AutoSize = true;
            this.m_labelScore.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_labelScore.Location = new System.Drawing.Point(514, 562);
            this.m_labelScore.Name = "m_labelScore";
            this.m_labelScore.Size = new System.Drawing.Size(62, 23);
            this.m_labelScore.TabIndex = 6;
            this.m_labelScore.Text = "label4";
            // 
            // m_labelMapFile
            // 
            this.m_labelMapFile.AutoSize = true;
            this.m_labelMapFile.Location = new System.Drawing.Point(681, 565);
            this.m_labelMapFile.Name = "m_labelMapFile";
            this.m_labelMapFile.Size = new System.Drawing.Size(41, 15);
            this.m_labelMapFile.TabIndex = 7;
            this.m_labelMapFile.Text = "label5";
            // 
            // m_btnBrowse
            // 
            this.m_btnBrowse.Location = new System.Drawing.Point(777, 563);
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.Size = new System.Drawing.Size(77, 30);
            this.m_btnBrowse.TabIndex = 8;
            this.m_btnBrowse.Text = "Browse...";
            this.m_btnBrowse.UseVisualStyleBackColor = true;
            this.m_btnBrowse.Click += new System.EventHandler(this.m_btnBrowse_Click);
            // 
            // m_checkRandomMap
            // 
            this.m_checkRandomMap.AutoSize = true;
            this.m_checkRandomMap.Location = new System.Drawing.Point(684, 543);
            this.m_checkRandomMap.Name = "m_checkRandomMap";
            this.m_checkRandomMap.Size = new System.Drawing.Size(74, 19);
            this.m_checkRandomMap.TabIndex = 9;
            this.m_checkRandomMap.Text = "Random";
            this.m_checkRandomMap.UseVisualStyleBackColor = true;
            this.m_checkRandomMap.CheckedChanged += new System.EventHandler(this.m_checkRandomMap_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(455, 524);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 18);
            this.label4.TabIndex = 10;
            this.label4.Text = "Time:";
            // 
            // m_labelTimeStep
            // 
            this.m_labelTimeStep.AutoSize = true;
            this.m_labelTimeStep.Font = new System.Drawing.Font("Arial", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_labelTimeStep.Location = new System.Drawing.Point(514, 521);
            this.m_labelTimeStep.Name = "m_labelTimeStep";
            this.m_labelTimeStep.Size = new System.Drawing.Size(62, 23);
            this.m_labelTimeStep.TabIndex = 11;
            this.m_labelTimeStep.Text = "label5";
            // 
            // m_checkAnimation
            // 
            this.m_checkAnimation.AutoSize = true;
            this.m_checkAnimation.Location = new System.Drawing.Point(251, 515);
            this.m_checkAnimation.Name = "m_checkAnimation";
            this.m_checkAnimation.Size = new System.Drawing.Size(81, 19);
            this.m_checkAnimation.TabIndex = 12;
            this.m_checkAnimation.Text = "Animation";
            this.m_checkAnimation.UseVisualStyleBackColor = true;
            this.m_checkAnimation.CheckedChanged += new System.EventHandler(this.m_checkAnimation_CheckedChanged);
            // 
            // VCWorldForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(866, 605);
            this.Controls.Add(this.m_checkAnimation);
            this.Controls.Add(this.m_labelTimeStep);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_checkRandomMap);
            this.Controls.Add(this.m_btnBrowse);
            this.Controls.Add(this.m_labelMapFile);
            this.Controls.Add(this.m_labelScore);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_btnReset);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_updownAgentNum);
            this.Controls.Add(this.m_btnStart);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "VCWorldForm";
            this.Text = "VC World";
            ((System.ComponentModel.ISupportInitialize)(this.m_updownAgentNum)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region GLOBAL variables
        /// <summary>
        /// The current run. It is null until the first Start and is replaced on each Start.
        /// </summary>
        private World       m_vcWorld;
        private YCanvas     m_canvas;
        /// <summary>
        /// Non-null exactly while a run is active. Start refuses to begin while it is set, and
        /// Reset clears it.
        /// </summary>
        private Thread      m_worldThread;

        public string       m_strMapFile;        // if not random
        /// <summary>
        /// Dirt per cell, indexed [y][x]: m_nMaxY rows of m_nMaxX columns. Non-negative input is
        /// reduced to 0..255.
        /// </summary>
        public int[][]      m_arrDirt;           // if not random
        /// <summary>
        /// Maps agent id to its starting YPoint, filled from the Agent lines of the map file.
        /// </summary>
        public Hashtable    m_hIdInitPos;        // if not random
        /// <summary>
        /// Grid size in cells (30 by 20, set in the constructor). It sizes the dirt array, bounds
        /// parsed coordinates and lays out the canvas.
        /// </summary>
        public int          m_nMaxX;
        public int          m_nMaxY;
        #endregion

        public VCWorldForm()
        {
            m_vcWorld = null;

            InitializeComponent();
            m_canvas = new YCanvas(this);
            // The canvas fills the form except a strip along the bottom where the controls sit.
            m_canvas.SetBounds(0, 0, this.Width - 10, this.Height - 80);
            this.Controls.Add(m_canvas);

            m_worldThread = null;
            m_btnReset.Enabled = false;
            m_btnStart.Enabled = true;

            m_strMapFile = null;

            m_labelMapFile.Text = "";
            m_labelScore.Text = "";
            m_labelTimeStep.Text = "";
            m_nMaxX = 30;
            m_nMaxY = 20;

            // Setting this fires m_checkAnimation_CheckedChanged before any World exists, which is
            // why that handler checks for null.
            m_checkAnimation.Checked = true;
        }

        #region Event Handling
        private void m_btnStart_Click(object sender, EventArgs e)
        {
            if (m_worldThread != null) // don't start again even without resetting
                return;
            // Stays -1 when file maps are selected but no map file has been loaded; World receives
            // that value as is.
            int nAgent = -1;
            if (m_checkRandomMap.Checked)
                nAgent = (int)m_updownAgentNum.Value;
            else if (m_hIdInitPos != null && m_strMapFile != null)
            {
                // With a loaded map, the agent count comes from the file and the spinner is
                // updated to show it.
                nAgent = m_hIdInitPos.Count;
                m_updownAgentNum.Value = nAgent;
            }

            m_vcWorld = new World(nAgent, this);
            m_canvas.m_vcWorld = m_vcWorld;
            m_vcWorld.SetAnimation(m_checkAnimation.Checked);
            // World.Start runs on its own thread so the form keeps handling input during the run.
            m_worldThread = new Thread(new ThreadStart(m_vcWorld.Start));
            m_worldThread.Start();

            // During a run only Reset is usable; map choice and file browsing stay locked until
            // Reset.
            m_btnReset.Enabled = true;
            m_btnStart.Enabled = false;
            m_checkRandomMap.Enabled = false;
            m_btnBrowse.Enabled = false;
        }

        public delegate void UpdateViewHandler();

        public void UpdateView()
        {
            // When called off the UI thread, it re-enters itself through Invoke, which waits until
            // the UI thread has run it, so controls are touched only on the UI thread.
            if (this.InvokeRequired)
            {
                UpdateViewHandler handle = new UpdateViewHandler(UpdateView);
                this.Invoke(handle);
            }
            else
            {
                // The first update switches the canvas from blank to drawing the world. With
                // animation off the canvas is not repainted, but the labels still change.
                m_canvas.m_bStarted = true;
                if (m_checkAnimation.Checked)
                    m_canvas.Invalidate();
                // Score shows two decimals, e.g. 12.345 becomes 12.35.
                m_labelScore.Text = string.Format("{0:F2}", m_vcWorld.GetScore());
                m_labelTimeStep.Text = m_vcWorld.GetTimeStep().ToString();
            }
        }

        private void m_btnReset_Click(object sender, EventArgs e)
        {
            if (m_vcWorld == null || m_worldThread == null)
                return;

            // Drawing is switched off before the world is reset, so later paints leave the canvas
            // blank.
            m_canvas.m_bStarted = false;
            m_vcWorld.Reset();
            m_worldThread.Abort();
            m_worldThread = null;
            m_labelScore.Text = "";
            m_checkRandomMap.Enabled = true;
            // Browse is re-enabled only for file maps, matching the rule in
            // m_checkRandomMap_CheckedChanged.
            if (!m_checkRandomMap.Checked)
                m_btnBrowse.Enabled = true;
            m_btnStart.Enabled = true;
            m_btnReset.Enabled = false;
        }

        private void m_btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog OF = new OpenFileDialog();
            OF.ReadOnlyChecked = true;
            OF.Multiselect = false;
            if (OF.ShowDialog() == DialogResult.OK)
            {
                m_strMapFile = OF.FileName;
                m_labelMapFile.Text = Path.GetFileName(m_strMapFile);
                StreamReader f = File.OpenText(m_strMapFile);
                string l = null;
                string[] ss;
                // A fresh zeroed grid is built on each load, so cells not named in the file have
                // no dirt.
                m_arrDirt = new int[m_nMaxY][];
                for (int nn = 0; nn < m_arrDirt.Length; nn++)
                    m_arrDirt[nn] = new int[m_nMaxX];
                m_hIdInitPos = new Hashtable();
                // Each line is split on whitespace. A line starting with whitespace yields an
                // empty first token and is ignored, as are lines whose first token is neither Dirt
                // nor Agent.
                while ((l = f.ReadLine()) != null)
                {
                    ss = Regex.Split(l, "\\s+");
                    if (ss != null && ss.Length > 0)
                    {
                        int nData;
                        int nX;
                        int nY;
                        if (ss[0].Equals("Dirt"))
                        {
                            if (ss.Length >= 4)
                            {
                                // Tokens are value, x, y; int.Parse throws on non-numeric text.
                                nData = int.Parse(ss[1]);
                                nX = int.Parse(ss[2]);
                                nY = int.Parse(ss[3]);
                                // Coordinates outside the room are skipped.
                                if (nX >= 0 && nY >= 0 && nX < m_nMaxX && nY < m_nMaxY)
                                {
                                    // Stored modulo 256, e.g. "Dirt 300 3 2" sets row 2, column 3
                                    // to 44. A later line for the same cell overwrites it.
                                    m_arrDirt[nY][nX] = nData % 256;
                                }
                            }
                        }
                        else if (ss[0].Equals("Agent") && ss.Length >= 4)
                        {
                            nData = int.Parse(ss[1]);
                            nX = int.Parse(ss[2]);
                            nY = int.Parse(ss[3]);
                            if (nX >= 0 && nY >= 0 && nX < m_nMaxX && nY < m_nMaxY)
                            {
                                // Agents outside the room are dropped. Hashtable.Add throws if the
                                // same agent id appears twice.
                                m_hIdInitPos.Add(nData, new YPoint(nX, nY));
                            }
                        }
                    }
                }
                f.Close();
                // The spinner shows the number of agents kept, not the number of Agent lines read.
                m_updownAgentNum.Value = m_hIdInitPos.Count;
            }
            OF.Dispose();
        }

        private void m_checkRandomMap_CheckedChanged(object sender, EventArgs e)
        {
            if (m_checkRandomMap.Checked)
            {
                m_btnBrowse.Enabled = false;
                // Clearing the file name makes Start ignore any previously parsed map until Browse
                // is used again.
                m_strMapFile = null;
                m_labelMapFile.Text = "";
            }
            else
                m_btnBrowse.Enabled = true;
        }

        public bool IsRandomMap()
        {
            if (m_checkRandomMap.Checked)
                return true;
            else
                return false;
        }

        private void m_checkAnimation_CheckedChanged(object sender, EventArgs e)
        {
            // Before the first Start there is no world; Start applies the checkbox state itself.
            if (m_vcWorld == null)
                return;
            if (m_checkAnimation.Checked)
                m_vcWorld.SetAnimation(true);
            else
                m_vcWorld.SetAnimation(false);
        }
        #endregion

        #region Widget Variables
        private System.Windows.Forms.Button m_btnStart;
        private System.Windows.Forms.NumericUpDown m_updownAgentNum;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_btnReset;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label m_labelScore;
        private System.Windows.Forms.Label m_labelMapFile;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.CheckBox m_checkRandomMap;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label m_labelTimeStep;
        private System.Windows.Forms.CheckBox m_checkAnimation;
        #endregion
    }

    /// <summary>
    /// Mutable grid cell coordinate, stored as the values of the agent position tables.
    /// </summary>
    class YPoint
    {
        public int X;
        public int Y;

        public YPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
