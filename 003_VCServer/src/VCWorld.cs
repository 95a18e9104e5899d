/*
 * Loads a grid map of dirt cells and agents from a text file, then runs a lock-step cleaning
 * simulation over TCP. Each agent connects on its own thread and gets its start state once all of
 * the map's agents have connected. After that, each agent sends one command per time step and then
 * blocks. Start counts the pending agents under a shared lock and, once the count reaches zero,
 * advances the time step, updates the score and the parent view, and wakes every agent's step
 * event. Reset sets a flag, closes the listener and the log, and signals all events so that
 * waiting threads wake up and leave. The score is the percentage of the initial dirt that has been
 * removed.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VCServer {
	/// <summary>
	/// One dirt cell. The weight is the number of remaining units, and each matching clean command
	/// removes one. A clean only succeeds when the agent names this cell's type.
	/// </summary>
	public class VCDirt {
		public int	m_nX;
		public int	m_nY;
		public int	m_nWeight;
		public int	m_nType;

		public VCDirt(int x, int y, int w, int t) {
            m_nX = x;
            m_nY = y;
            m_nWeight = w;
            m_nType = t;
        }
	}

	/// <summary>
	/// The position is changed in place by ListenToAgent when the agent moves. Moves keep both
	/// coordinates within 1..Size.
	/// </summary>
	public class VCAgent {
		public int m_nId;
		public int m_nType;
		public int m_nX;
		public int m_nY;

		public VCAgent(int id, int type, int x, int y) {
            m_nId = id;
            m_nType = type;
            m_nX = x;
            m_nY = y;
        }
	}
	
	public class VCMap {
		public Hashtable	m_hIdAgent;
		/// <summary>
		/// Maps x to an inner Hashtable that maps y to a VCDirt. The outer table also serves as the
		/// lock for summing and lookups.
		/// </summary>
		public Hashtable	m_hXDirts;

		public String		m_strName;
		public int			m_nSizeX;
		public int			m_nSizeY;
		/// <summary>
		/// The number of agents that step synchronisation waits for. LoadFile and Start set it to
		/// the agent count, and it is decremented when an agent disconnects.
		/// </summary>
		public int			m_nAgent;
		public Hashtable	m_hDirtTypeIdName;
		/// <summary>
		/// The largest dirt weight read from the file, or -1 if the file has no Dirt lines.
		/// </summary>
		public int			m_nMaxDirtVal;

		public VCMap() {
		}

		/// <summary>
		/// The first whitespace-separated token picks the record kind, and unknown kinds are
		/// ignored. Returns false on a malformed Size, DirtType, Dirt or Agent line, or on a
		/// duplicate agent id. A repeated DirtType id or a second Dirt at the same x,y makes
		/// Hashtable.Add throw.
		/// </summary>
		public bool LoadFile(String strPath) {
			StreamReader		sr = File.OpenText(strPath);
			String				strLine;

			m_hDirtTypeIdName = new Hashtable();
			m_hDirtTypeIdName.Clear();

			m_hXDirts = new Hashtable();
			m_hXDirts.Clear();

			m_hIdAgent = new Hashtable();
			m_hIdAgent.Clear();
			m_nMaxDirtVal = -1;

			while((strLine = sr.ReadLine()) != null) {
				// A line with leading whitespace splits into an empty first piece, so it falls to
				// the default case and is skipped.
				String []	pieces = Regex.Split(strLine, @"\s+");
				Match		match;

				if(pieces == null || pieces.Length <= 0)
					continue;

				switch(pieces[0]) {
					case "MapName":
						// The name takes the rest of the line, spaces included.
						match = Regex.Match(strLine, @"MapName\s+(.*)$");
						if(!match.Success)
							continue;
						
						m_strName = match.Groups[1].ToString();
						break;
					
					case "Size":
						match = Regex.Match(strLine, @"Size\s+([0-9]*)\s+([0-9]*)");
						if(!match.Success) {
							Console.WriteLine("Invalid map Size format");
							sr.Close();
							return false;
						}
						
						String	sizeX = match.Groups[1].ToString();
						String	sizeY = match.Groups[2].ToString();
						m_nSizeX = Int32.Parse(sizeX);
						m_nSizeY = Int32.Parse(sizeY);
						break;
					
					case "DirtType":
						match = Regex.Match(strLine, @"DirtType\s+([0-9]*)\s+(.*)$");
						if(!match.Success) {
							Console.WriteLine("Invalid DirtType format");
							sr.Close();
							return false;
						}
						
						String	dtype = match.Groups[1].ToString();
						String	dname = match.Groups[2].ToString();
						int		itype = Int32.Parse(dtype);
						m_hDirtTypeIdName.Add(itype, dname);
						break;

					case "Dirt":
						// Field order is type, weight, x, y. For example, "Dirt 1 3 2 5" stores
						// weight 3 of type 1 at m_hXDirts[2][5].
						match = Regex.Match(
							strLine, 
							@"Dirt\s+([0-9]*)\s+([0-9]*)\s+([0-9]*)\s+([0-9]*)");
						if(!match.Success) {
							Console.WriteLine("Invalid Dirt format");
							sr.Close();
							return false;
						}
						int	itypeDirt = Int32.Parse(match.Groups[1].ToString());
						int	iweight = Int32.Parse(match.Groups[2].ToString());
						int	ix = Int32.Parse(match.Groups[3].ToString());
						int	iy = Int32.Parse(match.Groups[4].ToString());
						
						if(!m_hXDirts.ContainsKey(ix)) {
							m_hXDirts.Add(ix, new Hashtable());
						}

						Hashtable	hYDirt = (Hashtable)m_hXDirts[ix];
						hYDirt.Add(iy, new VCDirt(ix, iy, iweight, itypeDirt) );

						if(iweight > m_nMaxDirtVal) {
							m_nMaxDirtVal = iweight;
						}
						break;

					case "Agent":
						// Field order is id, x, y, type, which is not the same order as Dirt
						// lines.
						match = Regex.Match(
							strLine, 
							@"Agent\s+([0-9]*)\s+([0-9]*)\s+([0-9]*)\s+([0-9]*)");
						if(!match.Success) {
							Console.WriteLine("Invalid Agent format");
							sr.Close();
							return false;
						}

						int		agentId = Int32.Parse(match.Groups[1].ToString());
						int		agentX = Int32.Parse(match.Groups[2].ToString());
						int		agentY = Int32.Parse(match.Groups[3].ToString());
						int		agentType = Int32.Parse(match.Groups[4].ToString());

						if(m_hIdAgent.ContainsKey(agentId)) {
							Console.WriteLine("Duplicate AgentID: {0}", agentId);
							sr.Close();
							return false;
						}

						m_hIdAgent.Add(agentId, new VCAgent(agentId, agentType, agentX, agentY));
						break;

					default:
						break;
				}
			}
			sr.Close();

			m_nAgent = m_hIdAgent.Count;
			return true;
		}
		/// <summary>
		/// Sums the remaining weights over all cells. A map with no dirt gives 0.
		/// </summary>
		public int GetSumDirt() {
			int	nSum = 0;

			lock(m_hXDirts) {	
				foreach(Hashtable t in m_hXDirts.Values) {
					foreach(VCDirt d in t.Values) {
						nSum += d.m_nWeight;
					}
				}
			}

			return nSum;
		}

		/// <summary>
		/// Returns the stored cell object, so callers that lock it or decrement it act on the map
		/// itself. For a cell with no dirt it returns a new object with every field set to -1, and
		/// changes to that object are not kept.
		/// </summary>
		public VCDirt GetDirt(int x, int y) {
			VCDirt	dirtRet = new VCDirt(-1, -1, -1, -1);
			Hashtable hy;
            
			lock(m_hXDirts) {	
                if(m_hXDirts.ContainsKey(x)) {
                    hy = (Hashtable)m_hXDirts[x];
                    if(hy.ContainsKey(y))
                        dirtRet = (VCDirt)hy[y];
                }
			}
			return dirtRet;
		}
	}

	public class VCWorld {
        VCWorldContainer m_parent;
		public	VCMap				m_map;
		public	bool				m_bMapLoaded;
		/// <summary>
		/// The agents that have not yet connected (during start-up) or not yet acted (during a
		/// step). It is guarded by m_oPendingAgentLock and refilled from m_nAgent by Start.
		/// </summary>
		private	int					m_nPendingAgent;
		private	Object				m_oPendingAgentLock;
		/// <summary>
		/// A manual-reset event. Once Start sets it, it stays set, so every agent thread waiting on
		/// it passes.
		/// </summary>
		EventWaitHandle				m_startedEvent;
		/// <summary>
		/// Maps agent id to that agent's auto-reset step event. An id already present here means
		/// the agent is connected, so a second hello with that id is rejected.
		/// </summary>
		private Hashtable			m_hIdStepEvent;
		/// <summary>
		/// Set after every change to the pending count, so that Start re-checks the count.
		/// </summary>
		AutoResetEvent				m_pendingChangedEvent;

		public bool					m_bAnimation;
		private bool				m_bReset;
		private bool				m_bStarted;
        private Socket m_listeningSock;

        /// <summary>
        /// The total dirt when the run starts, used as the score's denominator.
        /// </summary>
        int m_nInitSumDirt;
        public int m_nTimeStep;
        public double m_dScore;
        StreamWriter m_logStream;
        /// <summary>
        /// When false, the run ends at time step 1000. When true, it ends only when no dirt
        /// remains.
        /// </summary>
        public bool m_bUntilClear;
        bool m_bFinished;

        public VCWorld(VCWorldContainer parent) {
            m_parent = parent;
			m_map = new VCMap();
			m_bMapLoaded = false;
			m_bStarted = false;
			m_bAnimation = false;
			m_bUntilClear = false;
		}
		public bool LoadFile(String strPath) {
			if(m_map.LoadFile(strPath)) {
				m_bMapLoaded = true;
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Runs on its own thread, started by Start. It listens on port 8000 on all IPv4 interfaces
		/// with a backlog of 5.
		/// </summary>
		public void WaitForConnection() {
			int		listeningPort = 8000;
			Socket	listeningSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listeningSock.Bind(new IPEndPoint(IPAddress.Any, listeningPort));
            m_listeningSock = listeningSock;
			Console.WriteLine("Waiting for connection at port {0}", listeningPort);

			listeningSock.Listen(5);
			// Accepts connections until a reset. Each client gets its own thread, which owns the
			// socket. A failed Accept, such as after the listening socket is closed by Reset,
			// closes the socket and ends the loop.
			while(true) {
				if(m_bReset) {
					listeningSock.Close();
					listeningSock = null;
					break;
				} else {
					if(listeningSock != null) {
						try {
							Socket		clientSocket = listeningSock.Accept();
							Thread thr = new Thread(new
                                ParameterizedThreadStart(ListenToAgent));
							thr.Start(clientSocket);
						} catch {
							listeningSock.Close();
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// The hello must match "Agent &lt;id&gt; &lt;text&gt;", with an id that exists in the map.
		/// Rejections get "VCServer 0 0". An accepted agent gets "VCServer 0 1 id x y agentType
		/// dirtType dirtWeight sizeX sizeY", but only after every agent has connected.
		/// </summary>
		public void ListenToAgent(Object sock) {
            String command;
			Socket			agentSocket = (Socket)sock;
			NetworkStream	ns = new NetworkStream(agentSocket);
			StreamReader	sr = new StreamReader(ns);
			StreamWriter	sw = new StreamWriter(ns);

            try {
			    command = sr.ReadLine();
            } catch {
                Console.WriteLine("Error when reading agent info");
                agentSocket.Close();
                return;
            }
            if(command == null) {
                Console.WriteLine("Error when reading agent info");
                agentSocket.Close();
                return;
            }

			String			replyMessage;
			Match			match;
	
			match = Regex.Match(command, @"^Agent\s+([0-9]+)\s+(.*)$");
			if(!match.Success) {
				sw.WriteLine("VCServer 0 0");
				sw.Flush();
				sw.Close();
				agentSocket.Close();
				Console.WriteLine("Error: unknown hello message format");
				return;
			}

			int agentId;
			// The text after the id is only used in the connect message.
			string ipport = match.Groups[2].ToString();
			if(!Int32.TryParse(match.Groups[1].ToString(), out agentId) ||
				!m_map.m_hIdAgent.ContainsKey(agentId)) {
				sw.WriteLine("VCServer 0 0");
				sw.Flush();
				sw.Close();
				agentSocket.Close();
				Console.WriteLine("Not found agent id = {0} in map", agentId);
				return;
			}
			VCAgent	agentInfo =	(VCAgent)m_map.m_hIdAgent[agentId];
			if(agentInfo == null)
				return;

			// The reply is built now, from the agent's loaded position, before waiting for the
			// start.
			VCDirt	dirt = m_map.GetDirt(agentInfo.m_nX, agentInfo.m_nY);
			lock(dirt) {
				replyMessage = String.Format("VCServer 0 1 {0} {1} {2} {3} {4} {5} {6} {7}",
					agentInfo.m_nId, agentInfo.m_nX, agentInfo.m_nY, 
					agentInfo.m_nType, dirt.m_nType, dirt.m_nWeight, 
					m_map.m_nSizeX, m_map.m_nSizeY);
			}
            Console.WriteLine("Agent {0} at {1} connected", agentInfo.m_nId, ipport);

            AutoResetEvent	stepEvent = new AutoResetEvent(false);
			bool bDuplicateAgent = false;
			// Registration and the decrement happen under the same lock that Start uses to read
			// the count, so Start sees them together.
			lock(m_oPendingAgentLock) { 
				if(m_hIdStepEvent.ContainsKey(agentInfo.m_nId)) {
					bDuplicateAgent = true;
				} else {
					m_nPendingAgent--;
					m_hIdStepEvent.Add(agentInfo.m_nId, stepEvent);
				}
			}
			if(bDuplicateAgent) {
				sw.WriteLine("VCServer 0 0");
				sw.Flush();
				sw.Close();
				agentSocket.Close();
				Console.WriteLine("Agent id = {0} already connected", agentInfo.m_nId);
				return;
			}
			// Wakes Start so that it re-checks whether all agents have connected.
			m_pendingChangedEvent.Set();
			m_startedEvent.WaitOne();
			// Reset sets the event as well, to close the connection.
			if(m_bReset) {
				agentSocket.Close();
				return;
			}
			sw.WriteLine(replyMessage);
			sw.Flush();

			bool		bAgentMoved = false;
			while(true) {
				if(m_bReset) {
					agentSocket.Close();
					break;
				} 
				try {
					command = sr.ReadLine();
				} catch {
					command = null;
				}
				if(command != null) {
                    // The expected format is "Agent <id> <cmd> <arg>" with single spaces. A
                    // malformed line or a wrong id gets "VCServer 100 0" and does not count down,
                    // so the agent can retry within the same step.
                    match = Regex.Match(command, @"^Agent ([0-9]+) ([0-9]+) ([0-9]+)");
					if(!match.Success) {
						sw.WriteLine("VCServer 100 0");
						sw.Flush();
						continue;
					}

					int		inAgentId;
                    if(!Int32.TryParse(match.Groups[1].ToString(), out inAgentId) ||
                        inAgentId != agentInfo.m_nId) {
                        sw.WriteLine("VCServer 100 0");
                        sw.Flush();
                        continue;
                    }

                    int cmd;
                    if(!Int32.TryParse(match.Groups[2].ToString(), out cmd))
                        cmd = 0;
					bAgentMoved = false;
					int param = 0;
					replyMessage = "VCServer 100 0";
					// cmd 1 moves and cmd 2 cleans. Any other number replies "VCServer 100 0" but
					// still uses up the agent's step.
					switch(cmd) {
						case 1:	//locomotion

							int		direction;
							if(!Int32.TryParse(match.Groups[3].ToString(), out direction))
								direction = 0;
							// Directions 1 to 4 are north, south, west and east. For example, with
							// SizeX 10 and x=10, east leaves x unchanged, param stays 0, and the
							// reply still reports the position.
							switch(direction) {
                                case 1: //north
									if(agentInfo.m_nY > 1) {
										agentInfo.m_nY--;
										bAgentMoved = true;
									}
									break;
                                case 2: //south
									if(agentInfo.m_nY < m_map.m_nSizeY) {
										agentInfo.m_nY++;
										bAgentMoved = true;
									}
									break;
                                case 3: //west
									if(agentInfo.m_nX > 1) {
										agentInfo.m_nX--;
										bAgentMoved = true;
									}
									break;
                                case 4: //east
									if(agentInfo.m_nX < m_map.m_nSizeX) {
										agentInfo.m_nX++;
										bAgentMoved = true;
									}
									break;
								default:
									break;
							}

							if(bAgentMoved) {
								param = 1;
							}
                            // The reply reports the dirt at the agent's current position after the
                            // move.
                            dirt = m_map.GetDirt(agentInfo.m_nX, agentInfo.m_nY);
							lock(dirt) {
								replyMessage = 
									String.Format("VCServer {0} {1} {2} {3} {4} {5} {6} {7}",
                                    cmd, param, agentInfo.m_nId,
                                    agentInfo.m_nX, agentInfo.m_nY, agentInfo.m_nType,
									dirt.m_nType, dirt.m_nWeight
									);
							}
							break;

						// The clean only takes effect when the given type equals the cell's type.
						// A cell with no dirt has type -1, which the digits-only argument can
						// never match, so the reply stays "VCServer 100 0". For example, weight 2
						// of type 3 with "Agent 5 2 3" becomes weight 1 with param 1. At weight 0
						// the reply uses param 2.
						case 2:	//clean
                            Int32 type;
                            bool bTypeValid = Int32.TryParse(match.Groups[3].ToString(), out type);
							dirt = m_map.GetDirt(agentInfo.m_nX, agentInfo.m_nY);
							lock(dirt) {
								if(bTypeValid && dirt.m_nType == type) {
									if(dirt.m_nWeight > 0) {
										dirt.m_nWeight--;
										bAgentMoved = true;
										param = 1;
									} else {
										param = 2;		//mission ok, but no dirt
									}
									replyMessage = String.Format("VCServer {0} {1} {2} {3} {4} {5} {6} {7}", 
										cmd, param, agentInfo.m_nId, agentInfo.m_nX, agentInfo.m_nY,
										agentInfo.m_nType, dirt.m_nType, dirt.m_nWeight);
								}
							}
							break;

						default:
							replyMessage = "VCServer 100 0";
							break;
					}
					// Once finished, every reply becomes "VCServer Finished" and this agent's
					// thread closes the connection and returns without counting down. For example,
					// with 3 agents, once time step 1000 is reached and m_bUntilClear is off, each
					// agent's next command gets this reply.
					if(m_bFinished) {
						replyMessage = "VCServer Finished";
					}
					try {
						sw.WriteLine(replyMessage);
						sw.Flush();
						lock(m_logStream) {
							m_logStream.WriteLine(m_nTimeStep + ": " +command + " -> " + replyMessage);
							m_logStream.Flush();
						}
					} catch(Exception whatever) { 
						Console.WriteLine(whatever.Message);
					}
					if(m_bFinished) {
						agentSocket.Close();
                        return;
					}

					// After a reply in a valid format, the agent counts down and then blocks until
					// Start sets its step event. This allows one counted action per agent per
					// step.
					lock(m_oPendingAgentLock) {
						m_nPendingAgent--;
						m_pendingChangedEvent.Set();
					}
					stepEvent.WaitOne();
				} else {
					// An agent that has gone is no longer counted: the open step and the steps
					// after it wait for the others only, until Start counts the map's agents again.
					agentSocket.Close();
					lock(m_oPendingAgentLock) {
						m_map.m_nAgent--;
						m_nPendingAgent--;
						m_pendingChangedEvent.Set();
					}
					return;
				}
			}
		}
		/// <summary>
		/// Returns at once if no map is loaded or a run is already going. Otherwise it blocks the
		/// caller until the run finishes or is reset, which is why StartThread runs it on its own
		/// thread.
		/// </summary>
		public void Start() {
			bool	bLoop;

			if(!m_bMapLoaded)
				return;
			if(m_bStarted)
				return;

            m_listeningSock = null;
			m_oPendingAgentLock = new Object();
			m_bReset = false;
			m_hIdStepEvent = new Hashtable();
			m_startedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			m_pendingChangedEvent = new AutoResetEvent(false);

			// Creates or truncates log.txt in the working directory. Each counted reply is
			// appended to it.
			m_logStream = new StreamWriter(File.Create("log.txt"));

			bLoop = false;

			m_nInitSumDirt = m_map.GetSumDirt();

			m_nTimeStep = 0;
			m_dScore = 0.0;

			// Recounting from the agent table undoes any decrements left by agents that
			// disconnected in an earlier run.
			m_map.m_nAgent = m_map.m_hIdAgent.Count;
			m_nPendingAgent = m_map.m_nAgent;
			Thread		threadWaitForConnection = new Thread(new ThreadStart(WaitForConnection));
			threadWaitForConnection.Start();
			m_bStarted = true;

			m_bFinished = false;

			// Connection phase. It waits until every agent in the map has registered, then refills
			// the pending count for the first step and releases the start event.
			do {
				if(m_bReset)
					break;

				m_pendingChangedEvent.WaitOne();
				lock(m_oPendingAgentLock) {
					if(m_nPendingAgent == 0) {
						bLoop = true;
						m_nPendingAgent = m_map.m_nAgent;
						m_startedEvent.Set();
					}
				}
			} while(!bLoop);

            Console.WriteLine("Started ");
			while(!m_bFinished) {
				if(m_bReset)
					return;

				// Step phase. It waits until each counted agent has acted once.
				do {
					if(m_bReset)
						return;

					bLoop = false;
					m_pendingChangedEvent.WaitOne();
					lock(m_oPendingAgentLock) {
						if(m_nPendingAgent == 0) {
							bLoop = true;
							m_nPendingAgent = m_map.m_nAgent;
						}
					}
				} while(!bLoop);
				m_nTimeStep++;

                // m_bFinished is set here or by GetScore when no dirt remains. Agents only see it
                // in the reply to their next command.
                if(!m_bUntilClear && m_nTimeStep == 1000)
                    m_bFinished = true;

				m_dScore = GetScore();

				m_parent.UpdateView();

			    if(m_bAnimation)
				    Thread.Sleep(1000);

				Console.WriteLine("TimeStep = {0}, Score = {1:F2}", m_nTimeStep, m_dScore);
				// Sets every registered event, including those of agents that have disconnected,
				// where no thread is waiting.
				lock(m_hIdStepEvent) {
					foreach(AutoResetEvent e in m_hIdStepEvent.Values) {
						e.Set();
					}
				}
			}
		}

		/// <summary>
		/// Returns the percentage of the initial dirt that has been removed. For example, an
		/// initial 40 with 10 remaining gives 75.0. When no dirt remains, it also marks the run
		/// finished and prints a summary.
		/// </summary>
		public double	GetScore() {
			int		nSumDirt;
            double dRet;

			nSumDirt = m_map.GetSumDirt();
			if(nSumDirt == 0)
			{
				m_bFinished = true;
				// nCycle is agents × steps, diff is (agents × steps − initial dirt) / agents, and
				// e is the same difference over agents × initial dirt. For example, 2 agents, 30
				// steps and 40 dirt give nCycle 60, diff 10 and e 0.25.
				Console.WriteLine("Total dirt = {0}, nCycle = {1}, diff={2}, e = {3}", m_nInitSumDirt, m_nTimeStep*m_map.m_nAgent,
					((double)m_map.m_nAgent*m_nTimeStep - m_nInitSumDirt) / m_map.m_nAgent, ((double)m_map.m_nAgent*m_nTimeStep  - m_nInitSumDirt)/ (m_map.m_nAgent*m_nInitSumDirt));
			}

			dRet = (double)(m_nInitSumDirt - nSumDirt)*100 / m_nInitSumDirt;
			return dRet;
       	}

		/// <summary>
		/// Returns null when no map is loaded. Otherwise it returns the thread running Start.
		/// </summary>
		public Thread StartThread() {
			if(!m_bMapLoaded)
				return null;

			Thread		thrStart = new Thread(new ThreadStart(Start));
			thrStart.Start();
			return thrStart;
		}

		/// <summary>
		/// Does nothing unless a run has started and has not already been reset.
		/// </summary>
		public void Reset() {
			if(m_bReset)
				return;
			if(!m_bStarted)
				return;

			// Setting m_bReset makes the accept loop, the agent loops and Start exit the next time
			// they check it, and closing the listening socket unblocks a pending Accept. Setting
			// the events wakes Start and the agent threads waiting for the start or a step.
			m_bReset = true;

			if(m_listeningSock != null) {
				m_listeningSock.Close();
                m_listeningSock = null;
			}

			m_logStream.Flush();
			m_logStream.Close();

			// The events are set under the pending lock, so no agent can register or count down
			// halfway through.
			lock(m_oPendingAgentLock) {
				m_startedEvent.Set();
				foreach(AutoResetEvent e in m_hIdStepEvent.Values) {
					e.Set();
				}
				m_pendingChangedEvent.Set();
			}

			// Clearing this lets Start run again, and Start recreates the events, the tables and
			// the log.
			m_bStarted = false;
			Console.WriteLine("Reset");
		}

		
	}
}
