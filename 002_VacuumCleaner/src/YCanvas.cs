/*
 * Paints the running world onto a panel in the form. Once m_bStarted is set, each repaint shades
 * every dirt cell, draws grid lines over the cells and then marks each agent with a circle. Cell
 * geometry comes from a fixed 20-pixel step and 5-pixel margins. The grid size comes from the
 * parent form's m_nMaxX and m_nMaxY, and the dirt and agent positions come from the World assigned
 * to m_vcWorld. Until m_bStarted is true only a white background is painted.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VacuumCleaner
{
    class YCanvas : UserControl // for Painting
    {
        public World m_vcWorld;
        public bool m_bStarted;
        private int m_nTop;
        private int m_nLeft;
        /// <summary>
        /// Side of one cell in pixels. Cell (col, row) starts at (m_nLeft + col*m_nStep, m_nTop +
        /// row*m_nStep), e.g. (3, 2) starts at (65, 45).
        /// </summary>
        private int m_nStep;
        public VCWorldForm m_parent;
        public bool m_bStopPainting;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        public YCanvas(VCWorldForm parent)
        {
            m_vcWorld = null;
            m_bStarted = false;
            m_nLeft = 5;
            m_nTop = 5;
            m_nStep = 20;
            m_bStopPainting = false;
            m_parent = parent;

            InitializeComponent();
        }

        void DrawGrid(Graphics g)
        {
            if (!m_bStarted)
                return;

            // Total grid size in pixels, e.g. 30 by 20 cells give 600 by 400.
            int wx = m_nStep * m_parent.m_nMaxX;
            int wy = m_nStep * m_parent.m_nMaxY;
            int nn;
            int nMaxX = m_parent.m_nMaxX;
            int nMaxY = m_parent.m_nMaxY;

            // nMaxY + 1 horizontal lines bound nMaxY rows; each line overhangs one pixel on both
            // sides.
            for (nn = 0; nn < nMaxY + 1; nn++)
            {
                g.DrawLine(Pens.Black, m_nLeft - 1, m_nTop + nn * m_nStep,
                    m_nLeft + wx + 1, m_nTop + nn * m_nStep);
            }
            for (nn = 0; nn < nMaxX + 1; nn++)
            {
                g.DrawLine(Pens.Black, m_nLeft + nn * m_nStep, m_nTop,
                    m_nLeft + nn * m_nStep, m_nTop + wy);
            }
        }

        void DrawDirt(Graphics g)
        {
            if (!m_bStarted)
                return;

            int x;
            int y;
            for (int nn = 0; nn < m_vcWorld.m_arrDirt.Length; nn++)
            {
                for (int mm = 0; mm < m_vcWorld.m_arrDirt[nn].Length; mm++)
                {
                    y = m_nTop + nn * m_nStep;
                    x = m_nLeft + mm * m_nStep;
                    int nVal = m_vcWorld.m_arrDirt[nn][mm];
                    // Inverted to a gray level: 0 paints white, 255 paints black, and 55 paints a
                    // light gray of 200.
                    nVal = 255 - nVal;
                    // A new brush is made per cell because its color varies, and it is disposed
                    // right after use.
                    Brush bb = new SolidBrush(Color.FromArgb(nVal, nVal, nVal));
                    g.FillRectangle(bb, x, y, m_nStep, m_nStep);
                    bb.Dispose();
                }
            }
        }

        void DrawFrame(Graphics g)
        {
            if (!m_bStarted)
                return;

            g.DrawRectangle(Pens.Black, m_nLeft - 1, m_nTop - 1, m_parent.m_nMaxX * m_nStep + 1, m_parent.m_nMaxY * m_nStep + 1);
        }

        void DrawAgent(Graphics g)
        {
            int x;
            int y;
            int rad = 5;
            Brush bb = Brushes.Green;
            YPoint ypos;
            foreach (int aid in m_vcWorld.m_hAIdPos.Keys)
            {
                ypos = (YPoint)m_vcWorld.m_hAIdPos[aid];
                x = m_nLeft + ypos.X * m_nStep;
                y = m_nTop + ypos.Y * m_nStep;

                // Offsetting by half a step minus the radius centers a 10-pixel circle in the
                // cell, e.g. an agent at (3, 2) gets its center at (75, 55).
                g.FillEllipse(bb, x - rad + m_nStep/2, y - rad + m_nStep/2, 2 * rad, 2 * rad);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.SuspendLayout();
            Graphics g = e.Graphics;

            // Clears only the top nine tenths of the control.
            g.FillRectangle(Brushes.White, 0, 0, this.Width, this.Height * 9 / 10);
            if (m_bStarted)
            {
                // Order matters: dirt fills the cells, grid lines go over them, and agents go on
                // top. DrawAgent has no m_bStarted check of its own and relies on this guard.
                DrawDirt(g);
                DrawGrid(g);
                DrawAgent(g);
            }

            this.ResumeLayout();
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			// 
			// YCanvas
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
    }
}
