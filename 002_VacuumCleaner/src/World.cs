namespace VacuumCleaner {
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Net;
    using System.Windows.Forms;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Collections;

    /// <summary>
    /// The World holds the dirt grid and agent positions. It runs one handshake thread per agent
    /// and a main loop that advances all agents in lockstep.
    /// </summary>
    internal class World {
        public int m_nAgent;
        public Hashtable m_hAIdPos; //PK = Agent ID, Value = YPoint
        public Hashtable m_hAIdSock; //PK = Agent ID, value = Socket
        public int[][] m_arrDirt;

        private Random m_rand;										//Use to generate random positions
        public int m_nMaxX, m_nMaxY;							//number of grid of the maze
        private int m_nPendingAgent;							//number of pending agents
        private object m_oPendingAgentLock;					//to protect arrived agent
        private EventWaitHandle m_startedEvent;				//a primitive that is signaled when the simulation started
        private Hashtable m_hIdStepEvent;						//stores and event for each thread to signal the main thread that it has finished one step
        private AutoResetEvent m_pendingChangedEvent;		//a primitive that indicates that the some thread has finished its step but the main hasn't been acknowledged yet
        private bool m_bAnimation;								//Enable the World to update PictureBox
        private bool m_bReset;
        private Socket m_listeningSock;							//Keep this Socket in the server side to stop it from listening
        private int m_nInitSumDirt;								//Initial amount of dirt
        private int m_nTimeStep;									//to make sure that the agent is following the timing
        private VCWorldForm m_parent;
        private Hashtable m_hIdInitPos;
        private StreamWriter m_logStream;


        public World(int nAgent, VCWorldForm parent) {
            m_nAgent = nAgent;
            m_parent = parent;
            m_hAIdPos = new Hashtable();
            m_hAIdSock = new Hashtable();
            m_nTimeStep = 0;

            // The seed comes from the clock, so random maps differ between runs.
            m_rand = new Random((int)DateTime.Now.Ticks);
            m_nMaxX = parent.m_nMaxX;
            m_nMaxY = parent.m_nMaxY;
            m_nPendingAgent = nAgent;
            m_oPendingAgentLock = new object();
            m_arrDirt = new int[m_nMaxY][];
            m_bReset = false;
            m_bAnimation = true;

            int i;
            for (i = 0; i < m_nMaxY; i++)
                m_arrDirt[i] = new int[m_nMaxX];

            int j, nDirt;
            if (m_parent.m_strMapFile == null || m_parent.IsRandomMap()) {
                for (i = 0; i < m_arrDirt.Length; i++) {
                    for (j = 0; j < m_arrDirt[i].Length; j++) {
                        // About one cell in ten gets dirt, with a value from 0 to 255. A 10x10
                        // grid gets roughly 10 dirty cells.
                        if (m_rand.Next() % 10 == 0)
                            nDirt = m_rand.Next() % 256;
                        else
                            nDirt = 0;
                        m_arrDirt[i][j] = nDirt;
                    }
                }
                m_hIdInitPos = new Hashtable();
                //ID starts from 1
                for (i = 1; i <= m_nAgent; i++)
                    m_hIdInitPos.Add(i, new YPoint(m_rand.Next() % m_nMaxX, m_rand.Next() % m_nMaxY));
            }
            else {
                // A loaded map shares the form's dirt array. Cleaning therefore changes the form's
                // copy as well.
                m_hIdInitPos = parent.m_hIdInitPos;
                m_arrDirt = parent.m_arrDirt;
            }
            // The initial total is kept as the baseline for GetScore.
            m_nInitSumDirt = SumDirt(m_arrDirt);

            m_listeningSock = null;
            m_hIdStepEvent = new Hashtable();
            m_startedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_pendingChangedEvent = new AutoResetEvent(false);
            m_logStream = new StreamWriter(File.Create("log.txt"));
        }


        public void ListenToAgent(object sock) {
            Socket agentSock = (Socket)sock;
            NetworkStream netStream = new NetworkStream(agentSock);
            StreamReader sr = new StreamReader(netStream);
            StreamWriter sw = new StreamWriter(netStream);

            String strBuff;
            try {
                strBuff = sr.ReadLine();
            }
            catch (IOException) {
                // A connection reset by the agent ends it as a close does.
                strBuff = null;
            }
            if (strBuff == null) {
                agentSock.Close();
                return;
            }
            String[] arrAgentMsg = Regex.Split(strBuff, "\\s+");
            int nId;
            if (arrAgentMsg.Length < 2 || !Int32.TryParse(arrAgentMsg[0], out nId)) {
                // "0 1" is the error reply for a handshake that is malformed, has an unknown ID or
                // a duplicate ID.
                sw.WriteLine("0 1"); //if first msg corrupted send error
                sw.Flush();
                agentSock.Close();
                return;
            }

            //Agent entered the maze
            //message is "ID InitPosition"
            //if id doesn't exist then error
            if (!m_hIdInitPos.ContainsKey(nId)) {
                sw.WriteLine("0 1");
                sw.Flush();
                agentSock.Close();
                return;
            }
            YPoint ptInit = (YPoint)m_hIdInitPos[nId];
            int nX = ptInit.X;
            int nY = ptInit.Y;
            YPoint ptCurrent = new YPoint(nX, nY);
            String strName = arrAgentMsg[1];

            Console.WriteLine("Agent {0} at {1} connected", nId, strName);
            bool bIdTaken;
            // Checking and adding under one lock stops two connections from claiming the same ID
            // at once.
            lock (m_hAIdSock) {
                bIdTaken = m_hAIdSock.ContainsKey(nId);
                if (!bIdTaken)
                    m_hAIdSock.Add(nId, agentSock);
            }
            //if id is already connected then error
            if (bIdTaken) {
                sw.WriteLine("0 1");
                sw.Flush();
                agentSock.Close();
                return;
            }
            lock (m_hAIdPos)
                m_hAIdPos.Add(nId, ptCurrent);

            String strRtMsg = "";
            //signal event to main simulation loop
            AutoResetEvent evStep = new AutoResetEvent(false);
            // Each agent's handshake counts down m_nPendingAgent once. The main thread wakes on
            // m_pendingChangedEvent and starts only when the count reaches zero, so every
            // configured agent ID must connect.
            lock (m_oPendingAgentLock) {		//decrease the actual pending length and lock other thread to change it
                m_nPendingAgent--;
                m_hIdStepEvent.Add(nId, evStep);
            }//unlock
            m_pendingChangedEvent.Set(); //to signal the main thread
            // All agent threads block here until Start sees the last agent arrive. No agent gets
            // its starting reply before the world is full.
            m_startedEvent.WaitOne();
            // Reset sets the event as well, to close the connection.
            if (m_bReset) {
                agentSock.Close();
                return;
            }
            //reply message is "ID Move_Status New_X New_Y EnDirt"
            strRtMsg += nId + " " + "1 " + nX + " " + nY + " " + m_arrDirt[nY][nX];
            sw.WriteLine(strRtMsg);
            sw.Flush();
            while (true) {
                try {
                    strBuff = sr.ReadLine();
                }
                catch (IOException) {
                    strBuff = null;
                }
                // m_bReset is checked once a request has come in: after Reset, when the log is
                // closed, the request closes the connection unanswered.
                if (m_bReset) {
                    agentSock.Close();
                    return;
                }
                // An agent that has left is no longer counted: once the next step opens, the total
                // and that step's pending count both lose it.
                if (strBuff == null) {
                    agentSock.Close();
                    evStep.WaitOne();
                    lock (m_oPendingAgentLock) {
                        m_nAgent--;
                        m_nPendingAgent--;
                        m_pendingChangedEvent.Set();
                    }
                    return;
                }
                arrAgentMsg = Regex.Split(strBuff, "\\s+");
                // A short line gets no reply and leaves this step's signal for the next request.
                // The main loop then keeps waiting until this agent sends a valid request.
                if (arrAgentMsg.Length < 3)
                    continue;
                int nMsgId;
                // A line whose ID differs from this connection's ID gets no reply. It also does
                // not count toward the step.
                if (Int32.TryParse(arrAgentMsg[0], out nMsgId) && nMsgId == nId) {
                    //wait for event from main simulation loop
                    evStep.WaitOne();
                    if (m_bReset) {
                        agentSock.Close();
                        return;
                    }
                    //exchange message should be "ID TYPE DIRECTION/POWER"
                    int nType;
                    Int32.TryParse(arrAgentMsg[1], out nType);
                    int nDirection;
                    //Check
                    bool bRt = false;
                    //Reply message is 
                    //"ID ACTION STATUS_NEWX_NEWY_(NEW)DIRT"
                    strRtMsg = "" + nId + " ";
                    switch (nType) {
                        case 1: {//Move Request
                                Int32.TryParse(arrAgentMsg[2], out nDirection);
                                bRt = false;
                                switch (nDirection) {
                                    case 1://North
                                        // Directions 1 and 2 change Y, while 3 and 4 change X. A
                                        // move is refused when it would leave the range 0..max-1,
                                        // and the position then stays the same.
                                        if (ptCurrent.Y > 0) {
                                            ptCurrent.Y--;
                                            bRt = true;
                                        }
                                        break;
                                    case 2://South
                                        if (ptCurrent.Y < (m_nMaxY - 1)) {
                                            ptCurrent.Y++;
                                            bRt = true;
                                        }
                                        break;
                                    case 3://West
                                        if (ptCurrent.X > 0) {
                                            ptCurrent.X--;
                                            bRt = true;
                                        }
                                        break;
                                    case 4://East
                                        if (ptCurrent.X < (m_nMaxX - 1)) {
                                            ptCurrent.X++;
                                            bRt = true;
                                        }
                                        break;
                                }
                                if (bRt) {
                                    // A successful move replies with the new X, the new Y and the
                                    // dirt there, for example "1 1 3 4 17".
                                    strRtMsg += "1 1 " + ptCurrent.X + " " + ptCurrent.Y + " " + m_arrDirt[ptCurrent.Y][ptCurrent.X];
                                }
                                else {
                                    // A refused move replies only "1 0", with no coordinates or
                                    // dirt.
                                    strRtMsg += "1 0";
                                }
                                break;
                            }
                        case 2: {//Clean request
                                nX = ptCurrent.X;
                                nY = ptCurrent.Y;
                                // Agents may share a cell, so the check and the decrement on the
                                // shared grid happen together under one lock. Each successful
                                // clean removes exactly one unit of dirt.
                                lock (m_arrDirt) {
                                    if (m_arrDirt[nY][nX] > 0) {
                                        m_arrDirt[nY][nX]--;
                                        bRt = true;
                                    }
                                    else
                                        bRt = false;
                                }//unlock
                                if (bRt)
                                    strRtMsg += "2 1 ";
                                else
                                    strRtMsg += "2 0 ";
                                // The reply reports the dirt left in the cell. For example, if 5
                                // units were there, a success replies "2 1 4".
                                strRtMsg += m_arrDirt[nY][nX];
                                break;
                            }
                        // An unknown request type is still answered with "0" and counts as this
                        // agent's action for the step.
                        default:
                            strRtMsg += "0";
                            break;
                    }
                    // Each log entry is "timestep: request -> reply".
                    lock (m_logStream) {
                        m_logStream.WriteLine(m_nTimeStep + ": " + strBuff + " -> " + strRtMsg);
                        m_logStream.Flush();
                    }
                    sw.WriteLine(strRtMsg);
                    sw.Flush();
                    //signal the main simulation loop
                    lock (m_oPendingAgentLock) {
                        m_nPendingAgent--;
                        m_pendingChangedEvent.Set();
                    }//unlock
                }
            }
        }
        public void WaitForConnection() {
            int nPort = 8000;
            Socket listeningSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listeningSock.Bind(new IPEndPoint(IPAddress.Any, nPort));

            m_listeningSock = listeningSock;
            Console.WriteLine("Waiting for connection at port {0}", nPort);
            // The pending-connection queue holds up to 5 connections. Each accepted socket gets
            // its own thread.
            listeningSock.Listen(5);
            while (true) {
                if (m_bReset) {
                    listeningSock.Close();
                    listeningSock = null;
                    return;
                }

                if (listeningSock != null) {
                    try {
                        Socket clientSock = listeningSock.Accept();
                        Thread threadAgent = new Thread(new ParameterizedThreadStart(ListenToAgent));
                        threadAgent.Start(clientSock);
                    }
                    catch {
                        listeningSock.Close();
                        return;
                    }
                }
            }
        }
        public void Start() {
            bool bAgentReady = false;
            bool bOneStepForward = false;

            m_parent.UpdateView();
            m_nTimeStep = 0;
            Thread threadListenConnection = new Thread(new ThreadStart(WaitForConnection));
            threadListenConnection.Start();

            //wait for all agents to join the maze
            do {
                if (m_bReset)
                    break;
                m_pendingChangedEvent.WaitOne();
                lock (m_oPendingAgentLock) {
                    if (m_nPendingAgent == 0) {
                        m_startedEvent.Set();
                        bAgentReady = true;
                        // The count is refilled here, so the first simulation step again waits for
                        // all m_nAgent replies.
                        m_nPendingAgent = m_nAgent;
                    }
                }
            } while (!bAgentReady);
            m_parent.UpdateView();
            // This releases the first request of every agent once all of them are connected.
            lock (m_hIdStepEvent) {
                foreach (AutoResetEvent evStep in m_hIdStepEvent.Values)
                    evStep.Set();
            }//unlock
             //begin simulation
            while (m_nTimeStep < 1000) {
                if (m_bReset)
                    return;

                do {
                    if (m_bReset)
                        break;
                    bOneStepForward = false;
                    m_pendingChangedEvent.WaitOne();
                    lock (m_oPendingAgentLock) {
                        if (m_nPendingAgent == 0) {
                            bOneStepForward = true;
                            // The counter is refilled before the step events are set. Otherwise
                            // the decrements from the next round would be lost.
                            m_nPendingAgent = m_nAgent;
                        }
                    }
                } while (!bOneStepForward);
                m_nTimeStep++;
                m_parent.UpdateView();
                if (m_bAnimation)   //in Run mode
                    Thread.Sleep(1000);
                Console.WriteLine("TimeStep = {0}", m_nTimeStep);
                lock (m_hIdStepEvent) {
                    foreach (AutoResetEvent evStep in m_hIdStepEvent.Values)
                        evStep.Set();
                }//unlock
            }
        }
        public void Reset() {
            m_bReset = true;
            m_listeningSock.Close();
            m_listeningSock = null;
            CloseLogFile();
            // Agent threads waiting for the start or a step are released to close their connections.
            lock (m_oPendingAgentLock) {
                m_startedEvent.Set();
                foreach (AutoResetEvent evStep in m_hIdStepEvent.Values)
                    evStep.Set();
            }
            Console.WriteLine("Reset");
        }
        private int SumDirt(int[][] arrDirt) {
            int i, j, nSum = 0;
            for (i = 0; i < arrDirt.Length; i++)
                for (j = 0; j < arrDirt[i].Length; j++)
                    nSum += arrDirt[i][j];
            return nSum;
        }
        public double GetScore() {
            int nCurrentSumDirt = SumDirt(m_arrDirt);
            // The score is the percentage of dirt removed. With an initial 1000 and 250 left, the
            // score is 100 - 25 = 75. If the initial total is 0, the division gives NaN.
            double dScore = (double)nCurrentSumDirt / m_nInitSumDirt;
            dScore *= 100;
            return (100 - dScore);
        }
        public int GetTimeStep() {
            return m_nTimeStep;
        }

        public void CloseLogFile() {
            m_logStream.Flush();
            m_logStream.Close();
        }

        public void SetAnimation(bool bAnimation) {
            m_bAnimation = bAnimation;
        }
    }

}
