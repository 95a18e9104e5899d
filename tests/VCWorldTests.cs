/*
 * Drives the VC World window in-process through Window, with agents that use the console's
 * protocol: a hello of "id name" and replies that start with the id. OpenRandom sets up a random
 * room with a given agent count. World calls a public method with no parameters on the form's
 * m_vcWorld by reflection, so a test can compare the world's own step and score with the labels.
 * Tests also check which buttons the form enables across Start and Reset.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace VacuumCleaner.Tests
{
	public class VCWorldTests
	{
		static Window Open()
		{
			return new Window(() => new VCWorldForm(), "m_btnReset");
		}

		/// <summary>Random checked, Animation unchecked, nAgent set.</summary>
		static Window OpenRandom(int nAgent)
		{
			Window window = Open();
			window.Check("m_checkRandomMap", true);
			window.Check("m_checkAnimation", false);
			// The NumericUpDown is set through Do, on the UI thread, like every other control
			// access.
			window.Do(() => ((System.Windows.Forms.NumericUpDown)window.Find("m_updownAgentNum")).Value = nAgent);
			return window;
		}

		static object World(Window window, string strMethod)
		{
			object world = window.Field("m_vcWorld");
			// GetMethod finds a public method by name, and Invoke with null arguments requires
			// that it take no parameters; the result comes back as an object.
			return world.GetType().GetMethod(strMethod).Invoke(world, null);
		}

		[Fact]
		public void RandomRoomServesAgentsAndTheLabelsFollowEachRound()
		{
			using (Window window = OpenRandom(2))
			{
				// With the random map checked, Browse is disabled; Start then disables itself and
				// enables Reset.
				Assert.False(window.Enabled("m_btnBrowse"));
				window.Click("m_btnStart");
				Assert.False(window.Enabled("m_btnStart"));
				Assert.True(window.Enabled("m_btnReset"));
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("1 alice");
					a2.Send("2 bob");
					string[] s1 = a1.Read().Split(' ');
					Assert.Equal(new[] { "1", "1" }, new[] { s1[0], s1[1] });
					Assert.StartsWith("2 1 ", a2.Read());
					int nDirt = int.Parse(s1[4]);
					Assert.Equal(nDirt > 0 ? "1 2 1 " + (nDirt - 1) : "1 2 0 0", a1.Ask("1 2 0"));
					Assert.Equal("2 0", a2.Ask("2 5 0"));
					Assert.Equal("1", window.WaitText("m_labelTimeStep", "1"));
					Assert.Equal(1, World(window, "GetTimeStep"));
					// The score label must show GetScore with two decimals; for example, 2.5 shows
					// as "2.50".
					Assert.Equal(string.Format("{0:F2}", World(window, "GetScore")), window.Text("m_labelScore"));
				}
			}
		}

		[Fact]
		public void BrowsedMapSetsTheAgentsAndDirtThatStartServes()
		{
			string strMap = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".map");
			// Three agent lines set the agent count to 3; the 5 dirt at 3 4 appears in agent 1's
			// start reply, and the other agents' squares show 0.
			File.WriteAllText(strMap, "Dirt 5 3 4\nAgent 1 3 4\nAgent 2 7 9\nAgent 3 1 1\n");
			using (Window window = Open())
			{
				window.ClickThroughDialog("m_btnBrowse", strMap);
				Assert.Equal(Path.GetFileName(strMap), window.Text("m_labelMapFile"));
				Assert.Equal("3", window.Text("m_updownAgentNum"));
				window.Click("m_btnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				using (Agent a3 = new Agent())
				{
					a1.Send("1 alice");
					a2.Send("2 bob");
					a3.Send("3 carol");
					Assert.Equal("1 1 3 4 5", a1.Read());
					Assert.Equal("2 1 7 9 0", a2.Read());
					Assert.Equal("3 1 1 1 0", a3.Read());
					Assert.Equal("1 2 1 4", a1.Ask("1 2 0"));
				}
			}
		}

		[Fact]
		public void StartAfterResetBeginsANewRun()
		{
			using (Window window = OpenRandom(1))
			{
				for (int nRun = 0; nRun < 2; nRun++)
				{
					window.Click("m_btnStart");
					using (Agent agent = new Agent())
					{
						Assert.StartsWith("1 1 ", agent.Ask("1 alice"));
						Assert.Equal("1 0", agent.Ask("1 5 0"));
						Assert.Equal("1", window.WaitText("m_labelTimeStep", "1"));
						Thread.Sleep(200);
						window.Click("m_btnReset");
						// The world is stopped: a command after Reset closes the connection.
						Assert.Null(agent.Ask("1 5 0"));
					}
					// After Reset, Start and the random-map checkbox are enabled again and Browse
					// stays disabled; the loop's second pass must begin a fresh run in the same
					// window.
					Assert.True(window.Enabled("m_btnStart"));
					Assert.True(window.Enabled("m_checkRandomMap"));
					Assert.False(window.Enabled("m_btnBrowse"));
				}
			}
		}

		[Fact]
		public void AgentsThatLeaveNoLongerHoldUpTheRounds()
		{
			using (Window window = OpenRandom(3))
			{
				window.Click("m_btnStart");
				using (Agent.LastOfThree())
				{
					// LastOfThree has agent 2 answered alone for two rounds, so the label must
					// reach 2.
					Assert.Equal("2", window.WaitText("m_labelTimeStep", "2"));
				}
			}
		}

		[Fact]
		public void ResetClosesAgentsThatWaitForTheStartOrTheirTurn()
		{
			using (Window window = OpenRandom(2))
			{
				window.Click("m_btnStart");
				using (Agent a1 = new Agent())
				{
					a1.Send("1 alice");
					Assert.Equal("", a1.Read(300));
					window.Click("m_btnReset");
					Assert.Null(a1.Read());
				}
				Thread.Sleep(500);
				window.Click("m_btnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("1 alice");
					a2.Send("2 bob");
					Assert.StartsWith("1 1 ", a1.Read());
					Assert.StartsWith("2 1 ", a2.Read());
					Assert.Equal("1 0", a1.Ask("1 5 0"));
					// Once its command has been answered, a1's next one gets no reply within 300
					// ms while a2 has not moved; Reset must close a1 during that wait.
					a1.Send("1 5 0");
					Assert.Equal("", a1.Read(300));
					window.Click("m_btnReset");
					Assert.Null(a1.Read());
				}
			}
		}

		[Fact]
		public void ShortOrOtherIdLinesGetNoAnswerAndKeepTheTurn()
		{
			using (Window window = OpenRandom(1))
			{
				window.Click("m_btnStart");
				using (Agent agent = new Agent())
				{
					Assert.StartsWith("1 1 ", agent.Ask("1 alice"));
					int nRound = 1;
					// Neither bad line gets an answer or counts; the valid command after each
					// completes round 1 and then round 2. WaitText returns the last text, which is
					// compared with nRound before its increment.
					foreach (string strBad in new[] { "1 2", "2 2 0" })
					{
						agent.Send(strBad);
						Assert.Equal("", agent.Read(300));
						Assert.Equal("1 0", agent.Ask("1 5 0"));
						Assert.Equal(nRound.ToString(), window.WaitText("m_labelTimeStep", (nRound++).ToString()));
					}
				}
			}
		}
	}
}
