/*
 * Runs a grid world of dirt for vacuum-cleaning agents that connect over TCP and act in lockstep
 * rounds. VCConsole reads the command line, builds the grid at random or from a map file, and runs
 * World.Start on its own thread. World.Start spawns a listener thread that gives each accepted
 * socket its own ListenToAgent thread; each of those registers its agent, lowers a shared pending
 * count and signals Start. When the count reaches zero, Start opens a round by setting every
 * agent's step event. Each agent answers one command, and the round closes once all have lowered
 * the count again, for up to 1000 rounds.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.IO;

namespace VacuumCleanerConsole
{
	/// <summary>
	/// Mutable grid coordinate; ListenToAgent changes its fields in place when an agent moves, so
	/// the copy stored in m_hAIdPos always shows the current position.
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

	class World
	{
		/// <summary>
		/// Number of agents each round waits for; it drops by one when a connected agent
		/// disconnects.
		/// </summary>
		public int m_nAgent;
		public Hashtable m_hAIdPos;
		public Hashtable m_hAIdSock;
		/// <summary>
		/// Dirt grid indexed [y][x], with m_nMaxY rows of m_nMaxX cells; each clean lowers a cell
		/// by one.
		/// </summary>
		public int[][] m_arrDirt;
		Random m_rand;
		public int m_nMaxX, m_nMaxY;
		/// <summary>
		/// Counts agents still to connect, then agents still to act in the current round; guarded
		/// by m_oPendingAgentLock and reset to m_nAgent by Start when a round opens.
		/// </summary>
		private int m_nPendingAgent;
		private object m_oPendingAgentLock;
		/// <summary>
		/// Manual-reset, so once set it releases every agent thread waiting to send its first
		/// report, and stays open.
		/// </summary>
		private EventWaitHandle m_startedEvent;
		/// <summary>
		/// Per-agent auto-reset events; each Set lets that agent carry out exactly one command.
		/// </summary>
		private Hashtable m_hIdStepEvent;
		/// <summary>
		/// Set by agent threads after every decrement of the pending count so that Start rechecks
		/// it.
		/// </summary>
		private AutoResetEvent m_pendingChangedEvent;
		bool m_bAnimation;
		private bool m_bReset;
		private Socket m_listeningSock;

		/// <summary>
		/// Denominator for GetScore.
		/// </summary>
		private int m_nInitSumDirt;

		private int m_nTimeStep;

		private VCConsole m_parent;
		private Hashtable m_hIdInitPos;

		StreamWriter m_logStream;

		public World(int nAgent, VCConsole parent)
		{
			m_nAgent = nAgent;
			m_parent = parent;
			
			m_hAIdPos = new Hashtable();
			m_hAIdSock = new Hashtable();

			m_nTimeStep = 0;

			m_rand = new Random((int)DateTime.Now.Ticks);
				
			m_nMaxX = parent.m_nMaxX;
			m_nMaxY = parent.m_nMaxY;

			m_nPendingAgent = nAgent;
			m_oPendingAgentLock = new Object();

			m_arrDirt = new int[m_nMaxY][];

			m_bReset = false;
			m_bAnimation = true;

			int i;
			for (i = 0; i < m_nMaxY; i++)
			{
				m_arrDirt[i] = new int[m_nMaxX];	
			}

			if(m_parent.m_strMapFile == null)
			{
				int j;
				int nData;
				for (i = 0; i < m_arrDirt.Length; i++)
				{
					for (j = 0; j < m_arrDirt[i].Length; j++)
					{
						// About one cell in ten gets a dirt amount from 0 to 255; on the 30 by 20
						// grid that is about 60 dirty cells.
						if (m_rand.Next() % 10 == 0)
							nData = m_rand.Next() % 256;
						else
							nData = 0;

						m_arrDirt[i][j] = nData;
					}
				}

				m_hIdInitPos = new Hashtable();

				// Agent ids run from 1 to m_nAgent; random start positions may coincide.
				for (i = 1; i <= m_nAgent; i++)
				{
					m_hIdInitPos.Add(i, 
						new YPoint(m_rand.Next() % m_nMaxX, 
						m_rand.Next() % m_nMaxY));
				}
			}
			else
			{
				// Map mode shares the parent's arrays, so cleaning also changes
				// VCConsole.m_arrDirt.
				m_hIdInitPos = parent.m_hIdInitPos;
				m_arrDirt = parent.m_arrDirt;
			}

			m_nInitSumDirt = SumDirt(m_arrDirt);
	
			m_listeningSock = null;

			m_hIdStepEvent = new Hashtable();
			m_startedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			m_pendingChangedEvent = new AutoResetEvent(false);

			m_logStream = new StreamWriter(File.Create("log.txt"));
		}

		/// <summary>
		/// Serves one agent connection for its whole life: the "id name" handshake, registration,
		/// the initial report, then one command per round until disconnect or Reset.
		/// </summary>
		public void ListenToAgent(object sock)
		{
			string strRecv;
			Socket sockClient = (Socket) sock;

			NetworkStream ns = new NetworkStream(sockClient);

			StreamReader rStream = new StreamReader(ns);
			StreamWriter tStream = new StreamWriter(ns);

			try
			{
				strRecv = rStream.ReadLine();
			}
			catch (IOException)
			{
				// A connection reset by the agent ends it as a close does.
				strRecv = null;
			}

			if (strRecv == null)
			{
				sockClient.Close();
				return;
			}

			string[] strCommands =
				Regex.Split(strRecv, @"\s+");

			// Any failed handshake replies "0 1" and closes without touching the pending count, so
			// Start keeps waiting for a valid agent.
			if (strCommands.Length < 2)
			{
				tStream.WriteLine("0 1");
				tStream.Flush();
				sockClient.Close();
				return;
			}

			int nId;

			if (!int.TryParse(strCommands[0], out nId) || !m_hIdInitPos.ContainsKey(nId))
			{
				tStream.WriteLine("0 1");
				tStream.Flush();
				sockClient.Close();
				return;
			}

			YPoint ptInit = (YPoint) m_hIdInitPos[nId];
			int nX = ptInit.X, nY = ptInit.Y;

			YPoint ptPos = new YPoint(nX, nY);

			string strName = strCommands[1];

			Console.WriteLine("Agent {0} at {1} connected", nId, strName);

			bool bDuplicate = false;
			// Check and add happen under one lock so that two connections with the same id cannot
			// both register.
			lock(m_hAIdSock)
			{
				if (m_hAIdSock.ContainsKey(nId))
					bDuplicate = true;
				else
					m_hAIdSock.Add(nId, sockClient);
			}

			if (bDuplicate)
			{
				tStream.WriteLine("0 1");
				tStream.Flush();
				sockClient.Close();
				return;
			}
			lock(m_hAIdPos)
			{
				m_hAIdPos.Add(nId, ptPos);
			}

			string strSend;

			int nCmd, nResult, nRecvId;

			strSend = "";

			AutoResetEvent stepEvent = new AutoResetEvent(false);

			// The step event is registered in the same step as the decrement, so it is already in
			// the table when Start sees zero and opens the first round.
			lock(m_oPendingAgentLock)
			{
				m_nPendingAgent--;

				m_hIdStepEvent.Add(nId, stepEvent);
			}
			m_pendingChangedEvent.Set();
		
			// Blocks until every expected agent has connected.
			m_startedEvent.WaitOne();

			// For example, agent 3 starting at (5, 7) on a cell with dirt 12 receives "3 1 5 7
			// 12".
			strSend = strSend + nId + " 1 " + nX + " " + nY + " " + m_arrDirt[nY][nX];

			tStream.WriteLine(strSend);
			tStream.Flush();

			while (true)
			{
				if (m_bReset)
				{
					sockClient.Close();
					break;
				}

				try
				{
					strRecv = rStream.ReadLine();
				}
				catch (IOException)
				{
					strRecv = null;
				}

				// An agent that has left is no longer counted: once the next round opens, the
				// total and that round's pending count both lose it.
				if (strRecv == null)
				{
					sockClient.Close();
					// Decrementing before this wait would be overwritten when Start resets the
					// count to m_nAgent.
					stepEvent.WaitOne();
					lock(m_oPendingAgentLock)
					{
						m_nAgent--;
						m_nPendingAgent--;
						m_pendingChangedEvent.Set();
					}
					break;
				}

				strCommands = Regex.Split(strRecv, @"\s+");

				// Lines with fewer than three tokens or another agent's id get no reply and do not
				// count toward the round.
				if (strCommands.Length >= 3)
				{
					if (int.TryParse(strCommands[0], out nRecvId) && nRecvId == nId)
					{
						// Enforces one command per round: an early command waits here until Start
						// opens the next round.
						stepEvent.WaitOne();

						// An unparsable command becomes 0 and falls to the default reply "id 0".
						if (!int.TryParse(strCommands[1], out nCmd))
							nCmd = 0;

						bool bMoved = false;

						strSend = "" + nId + " ";

						switch (nCmd)
						{
							case 1:
								if (!int.TryParse(strCommands[2], out nResult))
									nResult = 0;

								bMoved = false;

								// 1 moves up (Y-1), 2 down, 3 left, 4 right; a move off the edge
								// is refused, so direction 3 at (0, 4) replies "id 1 0".
								switch (nResult)
								{
									case 1:
										if (ptPos.Y > 0)
										{
											ptPos.Y--;
											bMoved = true;
										}
										break;
									case 2:
										if (ptPos.Y < m_nMaxY - 1)
										{
											ptPos.Y++;
											bMoved = true;
										}
										break;
									case 3:
										if (ptPos.X > 0)
										{
											ptPos.X--;
											bMoved = true;
										}
										break;
									case 4:
										if (ptPos.X < m_nMaxX - 1)
										{
											ptPos.X++;
											bMoved = true;
										}
										break;
									default:
										break;
								}

								if (bMoved) {
									// For example, agent 2 moving onto (6, 3) with dirt 9 sends "2
									// 1 1 6 3 9".
									strSend = strSend + "1 1 " + ptPos.X + " " + ptPos.Y + " " + m_arrDirt[ptPos.Y][ptPos.X];
								}
								else {
									strSend = strSend + "1 0";
								}

								break;
							case 2: // clean
								nX = ptPos.X;
								nY = ptPos.Y;

								// Several agent threads may clean the same cell; the check and the
								// decrement together keep dirt from going below zero.
								lock (m_arrDirt)
								{
									if (m_arrDirt[nY][nX] > 0)
									{
										m_arrDirt[nY][nX]--;
										bMoved = true;
									}
									else
									{
										bMoved = false;
									}
								}

								if (bMoved)
									strSend += "2 1 ";
								else 
									strSend += "2 0 ";

								// Reports the dirt left after the attempt: a cell with 5 gives "id
								// 2 1 4", and an empty cell gives "id 2 0 0".
								strSend += m_arrDirt[nY][nX];
								break;
				
							default:
									strSend += "0";
									break;
						}

						// Print command Log
						lock (m_logStream)
						{
							m_logStream.WriteLine(m_nTimeStep + ": " + strRecv + " -> " + strSend);
							m_logStream.Flush();
						}

						tStream.WriteLine(strSend);
						tStream.Flush();

						// The command counts only after the reply is sent; the last agent's
						// decrement lets Start close the round.
						lock(m_oPendingAgentLock)
						{
							m_nPendingAgent--;
							m_pendingChangedEvent.Set();
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepts on port 8000 on all interfaces with one thread per connection; ends when Accept
		/// throws, as it does after Reset closes the listening socket.
		/// </summary>
		public void WaitForConnection()
		{
			int port = 8000;

			Socket sockListen = new Socket(AddressFamily.InterNetwork, 
				SocketType.Stream, ProtocolType.Tcp);

			IPEndPoint ipepSockListen = new IPEndPoint(IPAddress.Any, port);

			sockListen.Bind(ipepSockListen);

			m_listeningSock = sockListen;

			Console.WriteLine("Waiting for connection at port {0}", port);

			sockListen.Listen(5);

			while(true)
			{
				if (m_bReset)
				{
					sockListen.Close();
					sockListen = null;
					break;
				}
			
				if (sockListen != null)
				{
					try
					{
						Socket sockClient = sockListen.Accept();
					
						Thread thread = new Thread(new ParameterizedThreadStart(this.ListenToAgent));
						thread.Start(sockClient);
					}
					catch
					{
						sockListen.Close();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs the connection phase, then the round loop; each round opens by setting all step
		/// events and closes when the pending count returns to zero.
		/// </summary>
		public void Start()
		{
			bool bStarted = false;
			bool bQuit;

			m_nTimeStep = 0;

			Thread connectThread = new Thread(new ThreadStart(WaitForConnection));
			connectThread.Start();

			do
			{
				if (m_bReset)
				{
					break;
				}

				m_pendingChangedEvent.WaitOne();

				lock (m_oPendingAgentLock)
				{
					// All expected agents are connected; the count is reset to m_nAgent for the
					// first round.
					if (m_nPendingAgent == 0)
					{
						m_startedEvent.Set();
						bStarted = true;
						m_nPendingAgent = m_nAgent;
					}
				}
			} while (!bStarted);

			lock (m_hIdStepEvent)
			{
				foreach (AutoResetEvent stepEvent in m_hIdStepEvent.Values)
				{
					stepEvent.Set();
				}
			}

			do
			{
				if (m_bReset)
					return;

				bQuit = false;

				do
				{
					if (m_bReset)
						break;

					bQuit = false;

					// An AutoResetEvent can merge several Sets into one wake, so the count is
					// rechecked under the lock instead of counting wakes.
					m_pendingChangedEvent.WaitOne();

					lock(m_oPendingAgentLock)
					{
						if (m_nPendingAgent == 0)
						{
							bQuit = true;
							m_nPendingAgent = m_nAgent;
						}
					}
				} while (!bQuit);
				
				// The time step advances once per closed round, and the loop stops after round
				// 1000.
				m_nTimeStep++;
				
				Console.WriteLine("TimeStep = {0}, Score = {1:F2}", m_nTimeStep, GetScore());

				lock (m_hIdStepEvent)
				{
					foreach (AutoResetEvent stepEvent in m_hIdStepEvent.Values)
					{
						stepEvent.Set();
					}
				}
			} while (m_nTimeStep < 1000);

		}

		/// <summary>
		/// Loops check the flag, and closing the listener makes a blocked Accept throw.
		/// </summary>
		public void Reset()
		{
			m_bReset = true;
			m_listeningSock.Close();
			m_listeningSock = null;

			Console.WriteLine("Reset");
		}

		int SumDirt(int[][] arrDirt)
		{
			int i, j;
			int nSum = 0;

			for (i = 0; i < arrDirt.Length; i++)
				for (j = 0; j < arrDirt[i].Length; j++)
					nSum += arrDirt[i][j];

			return nSum;
		}

		/// <summary>
		/// Percent of the initial dirt removed: with an initial sum of 1000 and 250 left, the score
		/// is 75.00; an initial sum of 0 gives a 0/0 double division, which is NaN.
		/// </summary>
		public double GetScore()
		{
			double dScore;
			
			dScore = SumDirt(m_arrDirt); 

			dScore = dScore / m_nInitSumDirt;
			dScore = dScore * 100;
			dScore = 100 - dScore;

			return dScore;
		}

		public int GetTimeStep()
		{
			return m_nTimeStep;
		}

		public void CloseLogFile()
		{
			m_logStream.Flush();
			m_logStream.Close();
		}
	}

	/// <summary>
	/// Holds the 30 by 20 grid size and, in map mode, the loaded grid and start positions that
	/// World takes over.
	/// </summary>
	class VCConsole
	{
		public string m_strMapFile;
		public int[][] m_arrDirt;
		public Hashtable m_hIdInitPos;

		public int m_nMaxX, m_nMaxY;

		private World m_vcWorld;
		private Thread m_worldThread;

		public int m_nAgent;
	
		public VCConsole(int nAgent)
		{
			m_vcWorld = null;
			m_worldThread = null;

			m_strMapFile = null;
			m_nMaxX = 30;
			m_nMaxY = 20;

			m_nAgent = nAgent;
			
		}

		public VCConsole(String strFileName)
		{
			m_vcWorld = null;
			m_worldThread = null;

			m_nMaxX = 30;
			m_nMaxY = 20;

			m_strMapFile = strFileName;

			LoadMapFile(strFileName);
			// The agent count is the number of accepted Agent lines.
			m_nAgent = m_hIdInitPos.Count;
			Console.WriteLine("nAgent = {0}", m_nAgent);
		}

		/// <summary>
		/// One argument is a map file; with two, the second is the agent count and the first is not
		/// examined, so "-n 3" means three agents. A count of zero or less, or three or more
		/// arguments, prints the usage line.
		/// </summary>
		static void Main(String[] args)
		{
			String strMapFileName = null;
			int nAgent = -1;

			if (args.Length < 1)
			{
				Console.WriteLine("Usage: VCConsole (-n AgentNum | MapFileName)");
				return;
			}
			else if (args.Length == 1)
				strMapFileName = args[0];
			else if (args.Length == 2)
				nAgent = int.Parse(args[1]);

			VCConsole vc;
			if (nAgent > 0)
				vc = new VCConsole(nAgent);
			else if (strMapFileName != null)
				vc = new VCConsole(strMapFileName);
			else
			{
				Console.WriteLine("Usage: VCConsole (-n AgentNum | MapFileName)");
				return;
			}

			vc.Start();
		}

		/// <summary>
		/// Starts at most one World thread; that foreground thread keeps the process alive after
		/// Main returns.
		/// </summary>
		void Start()
		{
			if (m_worldThread != null)
				return;

			m_vcWorld = new World(m_nAgent, this);
			m_worldThread = new Thread(new ThreadStart(m_vcWorld.Start));
			m_worldThread.Start();
		}

		/// <summary>
		/// Map lines are "Dirt amount X Y" and "Agent ID X Y"; other lines are ignored. A cell
		/// outside the grid is skipped, and a repeated agent id makes Hashtable.Add throw.
		/// </summary>
		void LoadMapFile(String strFile)
		{
			StreamReader file = File.OpenText(strFile);

			String strLine = null;

			m_arrDirt = new int[m_nMaxY][];
			for (int i = 0; i < m_arrDirt.Length; i++)
				m_arrDirt[i] = new int[m_nMaxX];

			m_hIdInitPos = new Hashtable();

			while ((strLine = file.ReadLine()) != null)
			{
				// A blank line splits into one empty token that matches neither keyword.
				String[] strData = Regex.Split(strLine, @"\s+");
				
				if (strData != null && strData.Length > 0)
				{
					if (strData[0].Equals("Dirt"))
					{
						// "Dirt" amount X Y
						if (strData.Length >= 4)
						{
							// int.Parse throws on a non-numeric field, which ends the load.
							int nData = int.Parse(strData[1]);
							int nX = int.Parse(strData[2]);
							int nY = int.Parse(strData[3]);

							// The amount is reduced by modulo 256, so 300 becomes 44, while a
							// negative amount stays negative.
							if (nX >= 0 && nY >= 0 && nX < m_nMaxX && nY < m_nMaxY)
								m_arrDirt[nY][nX] = nData % 256;
						}
					}
					else if (strData[0].Equals("Agent"))
					{
						// "Agent" ID X Y
						if (strData.Length >= 4)
						{
							int nData = int.Parse(strData[1]);
							int nX = int.Parse(strData[2]);
							int nY = int.Parse(strData[3]);

							if (nX >= 0 && nY >= 0 && nX < m_nMaxX && nY < m_nMaxY)
								m_hIdInitPos.Add(nData, new YPoint(nX, nY));
						}
					}
				}
			}

			file.Close();
		}



	}
}
