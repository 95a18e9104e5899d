/*
 * Starts the console program as a separate mono process in a folder of its own and checks it from
 * outside, through the lines it prints and through Agent connections on port 8000. ConsoleRun
 * queues each standard-output line as it arrives, and WaitFor takes lines from that queue in
 * order, so a line skipped while waiting for one prefix is gone for later waits. Disposing a run
 * kills the process and waits for its exit before the next test starts another run on the same
 * port.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VacuumCleaner.Tests
{
	/// <summary>
	/// VCConsole.exe started under mono in a folder of its own, as its users start it.
	/// </summary>
	class ConsoleRun : IDisposable
	{
		Process m_process;
		BlockingCollection<string> m_output = new BlockingCollection<string>();

		/// <summary>A new empty folder under the temporary folder.</summary>
		public static string NewFolder()
		{
			// A GUID name gives each call a fresh folder, so one run's log.txt is seen by another
			// only when a test passes the same folder on purpose.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		}

		public ConsoleRun(string strArgs, string strDir = null)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VCConsole.exe") + "\" " + strArgs);
			// With no folder given, each run gets a new empty one as its working folder.
			info.WorkingDirectory = strDir ?? NewFolder();
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			m_process = Process.Start(info);
			// The handler is attached before BeginOutputReadLine, so no line is missed; the null
			// Data that marks the end of output is dropped, so WaitFor then times out and returns
			// null.
			m_process.OutputDataReceived += (s, e) => { if (e.Data != null) m_output.Add(e.Data); };
			m_process.BeginOutputReadLine();
		}

		/// <summary>The next printed line that starts with strStart, or null when none comes in time.</summary>
		public string WaitFor(string strStart)
		{
			string line;
			// Each try waits up to 10 seconds for the next line, and lines that don't match are
			// discarded; an empty prefix matches the first line printed.
			while (m_output.TryTake(out line, 10000))
				if (line.StartsWith(strStart))
					return line;
			return null;
		}

		public void Dispose()
		{
			// Kill throws once the process has already exited; WaitForExit then makes sure it is
			// gone before the next test starts another run.
			try { m_process.Kill(); }
			catch (Exception) { } // it has ended by itself
			m_process.WaitForExit();
		}
	}

	public class ConsoleTests
	{
		[Fact]
		public void NoArgumentsOrNoAgentsPrintUsage()
		{
			// Empty arguments, an agent count of zero, and three bare words; each run must print
			// the usage line as its first output.
			foreach (string strArgs in new[] { "", "-n 0", "a b c" })
			{
				using (ConsoleRun run = new ConsoleRun(strArgs))
				{
					Assert.Equal("Usage: VCConsole (-n AgentNum | MapFileName)", run.WaitFor(""));
				}
			}
		}

		[Fact]
		public void RandomRoomServesAgentsOnceAllHaveConnected()
		{
			using (ConsoleRun run = new ConsoleRun("-n 2"))
			{
				Assert.NotNull(run.WaitFor("Waiting for connection at port 8000"));
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("1 alice");
					Assert.Equal("Agent 1 at alice connected", run.WaitFor("Agent"));
					// With one of two agents joined, agent 1 must get nothing for half a second:
					// its start reply waits until agent 2 joins.
					Assert.Equal("", a1.Read(500));
					a2.Send("2 bob");
					string[] s1 = a1.Read().Split(' ');
					string[] s2 = a2.Read().Split(' ');
					Assert.Equal(new[] { "1", "1" }, new[] { s1[0], s1[1] });
					Assert.Equal(new[] { "2", "1" }, new[] { s2[0], s2[1] });
					// Fields 2 and 3 of the start reply are the position; the test allows 0 to 29
					// and 0 to 19 in the random room.
					int nX = int.Parse(s1[2]), nY = int.Parse(s1[3]);
					Assert.InRange(nX, 0, 29);
					Assert.InRange(nY, 0, 19);

					// West when there is room, else east: the move always succeeds.
					Assert.StartsWith("1 1 1 " + (nX > 0 ? nX - 1 : 1) + " " + nY + " ", a1.Ask("1 1 " + (nX > 0 ? 3 : 4)));
					// Field 4 of agent 2's start reply is the dirt amount, and cleaning lowers it
					// by one: 3 expects "2 2 1 2", while 0 expects "2 2 0 0".
					int nDirt = int.Parse(s2[4]);
					Assert.Equal(nDirt > 0 ? "2 2 1 " + (nDirt - 1) : "2 2 0 0", a2.Ask("2 2 0"));
					Assert.StartsWith("TimeStep = 1, Score = ", run.WaitFor("TimeStep"));
				}
			}
		}

		[Fact]
		public void MapFileSetsAgentsAndDirtAndTheScoreFollows()
		{
			string strDir = ConsoleRun.NewFolder();
			string strMap = Path.Combine(strDir, "room.map");
			// The test expects nAgent = 2 from this file, so the agent lines at 5 20 and 0 -3 are
			// not counted, and the note line does not stop the load.
			File.WriteAllText(strMap, "Dirt 5 3 4\nDirt 300 0 0\nDirt 7 30 2\nDirt 9 -1 2\nAgent 1 3 4\nAgent 2 0 0\nAgent 3 5 20\nAgent 4 0 -3\nsome note\n");
			using (ConsoleRun run = new ConsoleRun("\"" + strMap + "\"", strDir))
			{
				Assert.Equal("nAgent = 2", run.WaitFor("nAgent"));
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("1 alice");
					a2.Send("2 bob");
					// Agent 1 starts on the 5 dirt at 3 4, and cleaning it once leaves 4, as "1 2
					// 1 4" shows.
					Assert.Equal("1 1 3 4 5", a1.Read());
					Assert.Equal("2 1 0 0 44", a2.Read());

					Assert.Equal("1 2 1 4", a1.Ask("1 2 0"));
					Assert.Equal("2 1 0", a2.Ask("2 1 3"));
					Assert.Equal("TimeStep = 1, Score = 2.04", run.WaitFor("TimeStep"));

					// Command 7 is answered "1 0" and still counts as agent 1's move for step 2,
					// after which the score stays 2.04.
					Assert.Equal("1 0", a1.Ask("1 7 0"));
					Assert.Equal("2 1 1 1 0 0", a2.Ask("2 1 4"));
					Assert.Equal("TimeStep = 2, Score = 2.04", run.WaitFor("TimeStep"));

					Assert.Equal("1 1 0", a1.Ask("1 1 5"));
					Assert.Equal("2 2 0 0", a2.Ask("2 2 0"));
					Assert.Equal("TimeStep = 3, Score = 2.04", run.WaitFor("TimeStep"));
				}
			}
		}

		[Fact]
		public void AgentsThatLeaveNoLongerHoldUpTheRounds()
		{
			using (ConsoleRun run = new ConsoleRun("-n 3"))
			using (Agent.LastOfThree())
			{
				// LastOfThree leaves only agent 2 and has it answered alone for two rounds, so the
				// run must reach TimeStep 2 without the agents that left.
				Assert.StartsWith("TimeStep = 2,", run.WaitFor("TimeStep = 2"));
			}
		}

		[Fact]
		public void HelloRejectionsAnswerZeroOne()
		{
			using (ConsoleRun run = new ConsoleRun("-n 2"))
			{
				Assert.NotNull(run.WaitFor("Waiting"));
				using (Agent first = new Agent())
				{
					first.Send("1 alice");
					Assert.NotNull(run.WaitFor("Agent 1"));
					// A hello with no name, a non-numeric id, an id above the agent count of 2,
					// and an id already taken; each gets "0 1", and then the server closes the
					// connection.
					foreach (string strHello in new[] { "1", "x bob", "3 bob", "1 again" })
					{
						using (Agent agent = new Agent())
						{
							Assert.Equal("0 1", agent.Ask(strHello));
							Assert.Null(agent.Read());
						}
					}
					// The rejected hellos must not start the run: the first agent still has no
					// start reply.
					Assert.Equal("", first.Read(300));
				}
			}
		}

		[Fact]
		public void ShortOrOtherIdLinesGetNoAnswerAndKeepTheTurn()
		{
			using (ConsoleRun run = new ConsoleRun("-n 1"))
			using (Agent agent = new Agent())
			{
				Assert.StartsWith("1 1 ", agent.Ask("1 alice"));
				int nRound = 1;
				// A line with too few fields, then a line with another agent's id; neither gets an
				// answer, and the valid command after each completes the next step, so nRound goes
				// 1 and then 2.
				foreach (string strBad in new[] { "1 2", "2 2 0" })
				{
					agent.Send(strBad);
					Assert.Equal("", agent.Read(300));
					Assert.Equal("1 0", agent.Ask("1 5 0"));
					Assert.StartsWith("TimeStep = " + nRound++ + ",", run.WaitFor("TimeStep"));
				}
			}
		}

		[Fact]
		public void EachRunsLogHoldsThatRunsLinesAlone()
		{
			string strDir = ConsoleRun.NewFolder();
			// Two runs in one folder, with 3 rounds and then 1; the log must hold only the second
			// run's single round, so a run does not add to an earlier run's log.
			foreach (int nRounds in new[] { 3, 1 })
			{
				using (ConsoleRun run = new ConsoleRun("-n 1", strDir))
				using (Agent agent = new Agent())
				{
					agent.Ask("1 alice");
					for (int i = 0; i < nRounds; i++)
						Assert.Equal("1 0", agent.Ask("1 5 0"));
				}
			}
			Assert.Equal(new[] { "0: 1 5 0 -> 1 0" }, File.ReadAllLines(Path.Combine(strDir, "log.txt")));
		}
	}
}
