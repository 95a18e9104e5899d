/*
 * Drives the VCServer window in-process through Window and serves Agent connections whose lines
 * start with "Agent <id>" and whose replies start with "VCServer". Each test writes a map, usually
 * Room, to a fresh temporary file, loads it through the Browse dialog, clicks Start and then
 * connects agents. Open turns animation off, and each Window's Dispose clicks Reset so that the
 * next test can start the server again. Tests follow the step counter (m_time) and the score that
 * the window shows while the agents move.
 */
using System;
using System.IO;
using System.Threading;
using VCServer;
using Xunit;

namespace VacuumCleaner.Tests
{
	public class VCGuiTests
	{
		/// <summary>
		/// The start replies in the tests expect agent 1 at 2 2 and agent 2 at 5 3, as this map
		/// places them.
		/// </summary>
		const string Room = "MapName small room\nSize 10 8\nDirtType 0 dust\nDirtType 1 crumbs\nDirt 0 2 2 2\nDirt 1 1 5 4\nAgent 1 2 2 0\nAgent 2 5 3 1\n";

		static string WriteMap(string strText)
		{
			// A GUID file name in the temporary folder, so no two tests share a map file.
			string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".map");
			File.WriteAllText(strPath, strText);
			return strPath;
		}

		static Window Open()
		{
			Window window = new Window(() => new VCMainForm(), "BtnReset");
			window.Check("m_checkAnimation", false);
			return window;
		}

		[Fact]
		public void StartWithoutMapSaysSo()
		{
			using (Window window = Open())
			{
				// With null as the file name, only a message box is expected, and its text is
				// returned.
				Assert.Equal("Map is not loaded yet!", window.ClickThroughDialog("BtnStart", null));
			}
		}

		[Theory]
		[InlineData("Agent 1 2 2 0\nAgent 1 3 3 0\n")]
		[InlineData("Size 10\n")]
		[InlineData("Dirt 0 3 2\n")]
		public void BrowseShowsTheLoadedMapAndRefusesABadOne(string strBad)
		{
			string strMap = WriteMap(Room);
			// Each bad variant follows a valid Size line: a repeated agent id, a Size with one
			// number, or a Dirt line that is one number short.
			string strBadMap = WriteMap("Size 10 8\n" + strBad);
			using (Window window = Open())
			{
				Assert.Null(window.ClickThroughDialog("BtnBrowse", strMap));
				Assert.Equal(strMap, window.Text("m_textMap"));
				// A failed load shows a message with the path and leaves the text box on the map
				// that loaded before it.
				Assert.Equal("Load failed: " + strBadMap, window.ClickThroughDialog("BtnBrowse", strBadMap));
				Assert.Equal(strMap, window.Text("m_textMap"));
			}
		}

		[Fact]
		public void StartServesAgentsUntilTheRoomIsClearAndAgainAfterReset()
		{
			using (Window window = Open())
			{
				window.ClickThroughDialog("BtnBrowse", WriteMap(Room));
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("Agent 1 hi");
					// Agent 1 gets no reply until agent 2 has joined too.
					Assert.Equal("", a1.Read(300));
					a2.Send("Agent 2 yo");
					Assert.Equal("VCServer 0 1 1 2 2 0 0 2 10 8", a1.Read());
					Assert.Equal("VCServer 0 1 2 5 3 1 -1 -1 10 8", a2.Read());

					// A wrong dirt type uses the turn; a malformed line or another id does not.
					Assert.Equal("VCServer 100 0", a1.Ask("Agent 1 2 1"));
					Assert.Equal("VCServer 100 0", a2.Ask("hello"));
					Assert.Equal("VCServer 100 0", a2.Ask("Agent 1 1 2"));
					// After the sleep m_time must still read 0: agent 1 has used its turn, but
					// agent 2 has not yet sent a command that counts.
					Thread.Sleep(300);
					Assert.Equal("0", window.Text("m_time"));
					// Agent 2's valid command completes step 1.
					Assert.Equal("VCServer 1 1 2 5 4 1 1 1", a2.Ask("Agent 2 1 2"));
					Assert.Equal("1", window.WaitText("m_time", "1"));

					Assert.Equal("VCServer 2 1 1 2 2 0 0 1", a1.Ask("Agent 1 2 0"));
					Assert.Equal("VCServer 2 1 2 5 4 1 1 0", a2.Ask("Agent 2 2 1"));
					Assert.Equal("VCServer 2 1 1 2 2 0 0 0", a1.Ask("Agent 1 2 0"));
					Assert.Equal("VCServer 2 2 2 5 4 1 1 0", a2.Ask("Agent 2 2 1"));
					// After these moves the window must show score 100, and every later command is
					// answered "VCServer Finished".
					Assert.Equal("100", window.WaitText("m_score", "100"));
					Assert.Equal("VCServer Finished", a1.Ask("Agent 1 2 0"));
					Assert.Equal("VCServer Finished", a2.Ask("Agent 2 2 1"));
				}

				window.Click("BtnReset");
				// Reset, then half a second before Start again, as in the other reset tests.
				Thread.Sleep(500);
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("Agent 1 hi");
					a2.Send("Agent 2 yo");
					// Unlike the first run's start replies, these expect the state the first run
					// ended with, such as agent 2 at 5 4 instead of 5 3.
					Assert.Equal("VCServer 0 1 1 2 2 0 0 0 10 8", a1.Read());
					Assert.Equal("VCServer 0 1 2 5 4 1 1 0 10 8", a2.Read());
				}
			}
		}

		[Fact]
		public void AnAgentThatLeavesNoLongerHoldsUpTheSteps()
		{
			using (Window window = Open())
			{
				window.ClickThroughDialog("BtnBrowse", WriteMap(Room));
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				{
					Agent a2 = new Agent();
					a1.Send("Agent 1 hi");
					a2.Send("Agent 2 yo");
					Assert.StartsWith("VCServer 0 1 ", a1.Read());
					Assert.StartsWith("VCServer 0 1 ", a2.Read());
					// Agent 2 leaves after joining; each of agent 1's next two commands must
					// complete a step alone, which takes m_time to 2.
					a2.Dispose();
					Assert.Equal("VCServer 1 1 1 2 1 0 -1 -1", a1.Ask("Agent 1 1 1"));
					Assert.Equal("VCServer 1 0 1 2 1 0 -1 -1", a1.Ask("Agent 1 1 1"));
					Assert.Equal("2", window.WaitText("m_time", "2"));
				}
			}
		}

		[Fact]
		public void ResetClosesAgentsThatWaitForTheStartOrTheirTurn()
		{
			using (Window window = Open())
			{
				window.ClickThroughDialog("BtnBrowse", WriteMap(Room));
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				{
					a1.Send("Agent 1 hi");
					// Only a1 has joined, so it is still waiting for the start; Reset must close
					// its connection, and Read then gives null.
					Assert.Equal("", a1.Read(300));
					window.Click("BtnReset");
					Assert.Null(a1.Read());
				}
				Thread.Sleep(500);
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("Agent 1 hi");
					a2.Send("Agent 2 yo");
					Assert.StartsWith("VCServer 0 1 ", a1.Read());
					Assert.StartsWith("VCServer 0 1 ", a2.Read());
					// a1's command is answered while a2 has not moved yet; Reset during that wait
					// must close a1 as well.
					Assert.Equal("VCServer 100 0", a1.Ask("Agent 1 5 0"));
					window.Click("BtnReset");
					Assert.Null(a1.Read());
				}
			}
		}

		[Theory]
		[InlineData(false, "VCServer Finished")]
		[InlineData(true, "VCServer 1 0 1 2 1 0 -1 -1")]
		public void UntilClearDecidesWhetherRound1000EndsTheRun(bool bUntilClear, string strAfter)
		{
			using (Window window = Open())
			{
				window.Check("m_untilClear", bUntilClear);
				window.ClickThroughDialog("BtnBrowse", WriteMap(Room));
				window.Click("BtnStart");
				using (Agent a1 = new Agent())
				using (Agent a2 = new Agent())
				{
					a1.Send("Agent 1 hi");
					a2.Send("Agent 2 yo");
					Assert.StartsWith("VCServer 0 1 ", a1.Read());
					Assert.StartsWith("VCServer 0 1 ", a2.Read());
					// 1000 rounds of both agents; with m_untilClear off the next command gets
					// "VCServer Finished", and with it on the run goes on.
					for (int i = 0; i < 1000; i++)
					{
						Assert.StartsWith("VCServer 1 ", a1.Ask("Agent 1 1 1"));
						Assert.StartsWith("VCServer 1 ", a2.Ask("Agent 2 1 1"));
					}
					Assert.Equal("1000", window.WaitText("m_time", "1000"));
					Assert.Equal(strAfter, a1.Ask("Agent 1 1 1"));
				}
			}
		}
	}
}
