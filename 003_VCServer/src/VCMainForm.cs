/*
 * A window loads a grid map into a VCWorld, draws the grid, dirt and agents, and runs the world on
 * its own thread. It implements VCWorldContainer, so the world calls UpdateView. UpdateView moves
 * to the UI thread before refreshing the score and step labels and repainting. Buttons load a map,
 * start the world thread once and reset it. The checkboxes copy animation and until-clear flags
 * into the world.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Threading;

namespace VCServer
{
	public partial class VCMainForm : Form, VCWorldContainer
	{
		public VCWorld m_vcWorld;
        /// <summary>
        /// Width of one grid cell in pixels.
        /// </summary>
        public int m_nCellSize;
        /// <summary>
        /// Pixel margin between the panel edge and the grid's top-left corner.
        /// </summary>
        public int m_nStartX, m_nStartY;
		private Thread m_worldThread;
		/// <summary>
		/// Palette indexed by dirt or agent type modulo its length, so types 0 and 3 share a hue.
		/// </summary>
		public HSBColor[] m_arrColors;

		public VCMainForm()
		{
			InitializeComponent();

            m_gridView.Paint += new PaintEventHandler(m_gridView_Paint);
            m_gridViewContainer.BackColor = Color.White;
            m_gridView.SetBounds(0, 0, m_gridViewContainer.Width - 2, m_gridViewContainer.Height - 2);
            m_nCellSize = 20;
            m_nStartX = 5;
            m_nStartY = 5;

			m_vcWorld = new VCWorld(this);

			m_arrColors = new HSBColor[3];
			m_arrColors[0] = new HSBColor(100F, 1F, 1F);
			m_arrColors[1] = new HSBColor(200F, 1F, 1F);
			m_arrColors[2] = new HSBColor(300F, 1F, 1F);

			m_worldThread = null;

			// The world exists by this point, so the change handlers, which skip a null world,
			// also forward these values.
			m_checkAnimation.Checked = true;
			m_untilClear.Checked = true;
			m_vcWorld.m_bAnimation = m_checkAnimation.Checked;
			m_vcWorld.m_bUntilClear = m_untilClear.Checked;
		}

        public delegate void UpdateViewHandler();
        public void UpdateView()
        {
            // Calls from the world thread are re-run through Invoke, which blocks the caller until
            // the UI thread has updated the controls.
            if (this.InvokeRequired)
            {
                UpdateViewHandler ph = new UpdateViewHandler(UpdateView);
                this.Invoke(ph);
            }
            else
            {
                m_score.Text = m_vcWorld.m_dScore.ToString();
                m_time.Text = m_vcWorld.m_nTimeStep.ToString();
                m_gridView.Invalidate();
            }
        }

		/// <summary>
		/// Draws nY+1 horizontal and nX+1 vertical lines. A 3×2 map with 20px cells and a start of
		/// 5 puts horizontal lines at y=5, 25 and 45, running from x=5 to 65.
		/// </summary>
		private void DrawGrid(Graphics g, int nX, int nY)
		{
			for (int i=0; i <= nY; i++)
			{
				g.DrawLine(Pens.Black, m_nStartX, m_nStartY + i * m_nCellSize, m_nStartX + nX * m_nCellSize, m_nStartY + i * m_nCellSize);
			}
			for (int i=0; i <= nX; i++)
			{
				g.DrawLine(Pens.Black, m_nStartX + i * m_nCellSize, m_nStartY, m_nStartX + i * m_nCellSize, m_nStartY + nY * m_nCellSize);
			}
		}

        private void m_gridView_Paint(object sender, PaintEventArgs e)
        {
            if (m_vcWorld == null)
                return;
            Graphics g = e.Graphics;

			if (m_vcWorld.m_bMapLoaded)
			{
				DrawGrid(g, m_vcWorld.m_map.m_nSizeX, m_vcWorld.m_map.m_nSizeY);

				// Draw contents.
				float r = m_nCellSize * 0.4F;
				foreach (Hashtable hY in m_vcWorld.m_map.m_hXDirts.Values)
				{
					foreach (VCDirt dirt in hY.Values)
					{
						// Brightness comes from the weight as a fraction of the map's maximum dirt
						// value. Coordinates are treated as 1-based, so x=1 centers at 5+20-10=15,
						// the middle of the first cell. The square is 16px wide.
						Brush cDirt = new SolidBrush(m_arrColors[dirt.m_nType % m_arrColors.Length].GetByDirt(dirt.m_nWeight * 1D / m_vcWorld.m_map.m_nMaxDirtVal));
						g.FillRectangle(cDirt, dirt.m_nX * m_nCellSize - m_nCellSize / 2F + m_nStartX - r, 
								dirt.m_nY * m_nCellSize - m_nCellSize / 2F + m_nStartY - r, 2F * r, 2F * r);
						cDirt.Dispose();
					}
				}
				foreach (VCAgent agent in m_vcWorld.m_map.m_hIdAgent.Values)
				{
					// A fixed fraction of 0.8 makes GetByDirt return brightness 0.2, so agents are
					// drawn as dark circles with a white outline.
					Brush cAgent = new SolidBrush(m_arrColors[agent.m_nType % m_arrColors.Length].GetByDirt(0.8));
					g.FillEllipse(cAgent, agent.m_nX * m_nCellSize - m_nCellSize / 2F + m_nStartX - r, 
								agent.m_nY * m_nCellSize - m_nCellSize / 2F + m_nStartY - r, 2F * r, 2F * r);
					g.DrawEllipse(Pens.White, agent.m_nX * m_nCellSize - m_nCellSize / 2F + m_nStartX - r, 
							agent.m_nY * m_nCellSize - m_nCellSize / 2F + m_nStartY - r, 2F * r, 2F * r);
					cAgent.Dispose();
				}
			}
        }

		private void BtnBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				if (m_vcWorld.LoadFile(dlg.FileName))
				{
					m_textMap.Text = dlg.FileName;
		            // The panel is sized to the map plus a margin on each side. A 10×5 map becomes
		            // 210×110, and the container's AutoScroll handles larger maps.
		            m_gridView.SetBounds(0, 0, m_nStartX + m_vcWorld.m_map.m_nSizeX * m_nCellSize + m_nStartX, 
                            m_nStartY + m_vcWorld.m_map.m_nSizeY * m_nCellSize + m_nStartY);
					UpdateView();
				}
				else
				{
					MessageBox.Show("Load failed: " + dlg.FileName, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			dlg.Dispose();
		}

		private void BtnStart_Click(object sender, EventArgs e)
		{
			if (!m_vcWorld.m_bMapLoaded)
			{
				MessageBox.Show("Map is not loaded yet!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				// A second click is ignored while a thread reference is held.
				if (m_worldThread == null)
					m_worldThread = m_vcWorld.StartThread();
			}
		}

		private void BtnReset_Click(object sender, EventArgs e)
		{
			m_vcWorld.Reset();
			// Clearing the reference lets Start launch a new thread.
			m_worldThread = null;
		}

		private void m_checkAnimation_CheckedChanged(object sender, EventArgs e)
		{
			// The guard covers changes made before the world exists.
			if (m_vcWorld != null)
				m_vcWorld.m_bAnimation = m_checkAnimation.Checked;
		}

		private void m_untilClear_CheckedChanged(object sender, EventArgs e)
		{
			if (m_vcWorld != null)
				m_vcWorld.m_bUntilClear = m_untilClear.Checked;
		}
	}
}
