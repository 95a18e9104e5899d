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

		public void Dispose()
		{
			m_client.Close();
		}
	}
}
