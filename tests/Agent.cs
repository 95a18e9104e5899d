using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VacuumCleaner.Tests
{
	/// <summary>
	/// An agent as users write them: one line out, one line back, over TCP port 8000.
	/// </summary>
	class Agent : IDisposable
	{
		TcpClient m_client;
		StreamWriter m_writer;
		BlockingCollection<string> m_lines = new BlockingCollection<string>();

		public Agent()
		{
			for (int i = 0; ; i++)
			{
				try
				{
					m_client = new TcpClient("127.0.0.1", 8000);
					break;
				}
				catch (SocketException)
				{
					if (i == 100)
						throw;
					Thread.Sleep(100);
				}
			}
			NetworkStream ns = m_client.GetStream();
			m_writer = new StreamWriter(ns);
			StreamReader reader = new StreamReader(ns);
			Thread thread = new Thread(() =>
			{
				try
				{
					string line;
					while ((line = reader.ReadLine()) != null)
						m_lines.Add(line);
				}
				catch (Exception) { }
				m_lines.Add(null);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Send(string line)
		{
			m_writer.WriteLine(line);
			m_writer.Flush();
		}

		/// <summary>The next line, null when the server closed, "" when nothing came in time.</summary>
		public string Read(int ms = 5000)
		{
			string line;
			return m_lines.TryTake(out line, ms) ? line : "";
		}

		public string Ask(string line)
		{
			Send(line);
			return Read();
		}

		/// <summary>Ends the connection with a reset, as an agent that crashes does.</summary>
		public void Abort()
		{
			m_client.Client.LingerState = new LingerOption(true, 0);
			m_client.Client.Close();
		}

		/// <summary>
		/// For the console's protocol, which VC World shares: agents 1 to 3 join, then 1 ends with a
		/// reset and 3 with a close, and 2 has two rounds answered alone. Returns agent 2, still joined.
		/// </summary>
		public static Agent LastOfThree()
		{
			Agent a1 = new Agent(), a2 = new Agent(), a3 = new Agent();
			a1.Send("1 alice");
			a2.Send("2 bob");
			a3.Send("3 carol");
			Xunit.Assert.StartsWith("1 1 ", a1.Read());
			Xunit.Assert.StartsWith("2 1 ", a2.Read());
			Xunit.Assert.StartsWith("3 1 ", a3.Read());
			a1.Abort();
			a3.Dispose();
			Xunit.Assert.Equal("2 0", a2.Ask("2 5 0"));
			Xunit.Assert.Equal("2 0", a2.Ask("2 5 0"));
			return a2;
		}

		public void Dispose()
		{
			m_client.Close();
		}
	}
}
