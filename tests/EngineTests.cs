/*
 * Tests the whole bot against a loopback TCP listener that plays the IRC server. RunningBot
 * rewrites the shipped config to point the engine at that listener and at a free identd port, then
 * starts the engine once. It sends the server's first line and keeps the two registration lines.
 * The EngineTests share that fixture, so each test reads its replies in sequence off one
 * connection. ConnectionEndTests instead runs SharpBot.exe under mono and checks that it exits
 * with code 0 when the server closes or resets the connection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SharpBotFramework;
using Xunit;

namespace SharpBot.Tests
{
	/// <summary>
	/// One bot for all these tests: identd can start only once in a process
	/// </summary>
	public class RunningBot : IDisposable
	{
		public Engine Engine = new Engine();
		public StreamReader Reader;
		public StreamWriter Writer;
		public string[] Registration;
		public int IdentdPort = FreePort();
		private TcpListener server = new TcpListener(IPAddress.Loopback, 0);

		public RunningBot()
		{
			server.Start();
			// The shipped port 6667 becomes the listener's port and 113 becomes IdentdPort. Every
			// >false< value becomes >true<, which the session test relies on to see the identify
			// line. The channel list gains a second line, #two.
			TestConfig.Write(TestConfig.Shipped.Replace(">6667<", ">" + ((IPEndPoint)server.LocalEndpoint).Port + "<")
				.Replace(">113<", ">" + IdentdPort + "<").Replace(">false<", ">true<").Replace("#sharpbot", "#sharpbot\n#two"));
			Engine.Start();
			// The bot's connection must already be waiting when Start returns, or the fixture
			// fails here.
			if (!server.Pending())
				throw new Exception("The bot did not connect");
			TcpClient client = server.AcceptTcpClient();
			// With a 10-second receive timeout, a reply that never comes makes ReadLine fail
			// instead of hanging the test run.
			client.ReceiveTimeout = 10000;
			Reader = new StreamReader(client.GetStream());
			Writer = new StreamWriter(client.GetStream());

			// the server speaks first, and the bot registers
			Send("NOTICE * :*** Looking up your hostname");
			// Session sends NICK and USER only on the first line it sees, so they are captured
			// here for the registration test.
			Registration = new string[] { Reader.ReadLine(), Reader.ReadLine() };
		}

		/// <summary>
		/// Binding port 0 lets the OS pick a port, which is then released. It is known to be free
		/// only at that moment.
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Send(string line)
		{
			// StreamWriter buffers its output, so without Flush the bot would never receive the
			// line.
			Writer.WriteLine(line);
			Writer.Flush();
		}

		public void Dispose()
		{
			// Restores the shipped Config.xml so later tests read the original settings.
			IdentServer.Stop();
			server.Stop();
			TestConfig.Write(TestConfig.Shipped);
		}
	}

	public class EngineTests : IClassFixture<RunningBot>
	{
		private RunningBot bot;

		public EngineTests(RunningBot bot)
		{
			this.bot = bot;
		}

		[Fact]
		public void ConnectsLoadsBothFoldersAndListsThePlugins()
		{
			Assert.True(bot.Engine.Connected);
			Assert.Equal(2, bot.Engine.LoadedPluginsCount);

			// The reply is a header, a blank line, one line per plugin, another blank line and a
			// hint. The blank lines come from NewLineMsg, which sends a single space.
			bot.Send(":nick!u@h PRIVMSG SharpBot :SharpBot --?");
			Assert.Equal("PRIVMSG nick :Currently loaded plugins:", bot.Reader.ReadLine());
			Assert.Equal("PRIVMSG nick : ", bot.Reader.ReadLine());
			Assert.Equal("PRIVMSG nick :Echo", bot.Reader.ReadLine());
			Assert.Equal("PRIVMSG nick : ", bot.Reader.ReadLine());
			Assert.Equal("PRIVMSG nick :To find out how to use a plugin, type [BotName] [PluginName] --?", bot.Reader.ReadLine());
		}

		[Fact]
		public void SessionRegistersAnswersPingTakesTheAlternateNickAndJoins()
		{
			Assert.Equal(new string[] { "NICK SharpBot", "USER SharpBot 0 * :SharpBot" }, bot.Registration);

			bot.Send("PING :irc.test");
			Assert.Equal("PONG :irc.test", bot.Reader.ReadLine());
			bot.Send(":irc.test 433 * SharpBot :Nickname already in use");
			// A 433 reply makes Session retry with the configured AlternateNick.
			Assert.Equal("NICK SharpBot_", bot.Reader.ReadLine());
			bot.Send(":irc.test 001 SharpBot_ :Welcome");
			// After 001, the identify command comes first, then one JOIN per configured channel in
			// config order.
			Assert.Equal("PRIVMSG NickServ :IDENTIFY password", bot.Reader.ReadLine());
			Assert.Equal("JOIN #sharpbot", bot.Reader.ReadLine());
			Assert.Equal("JOIN #two", bot.Reader.ReadLine());
		}

		[Fact]
		public void IdentdAnswersWithTheConfiguredSystemAndUser()
		{
			TcpClient client = new TcpClient("127.0.0.1", bot.IdentdPort);
			StreamWriter writer = new StreamWriter(client.GetStream());
			// An ident query is "their port, our port" ended by CRLF. The reply repeats that pair,
			// then USERID, the system and the user from the config.
			writer.Write("1234, 6667\r\n");
			writer.Flush();
			Assert.Equal("1234, 6667 : USERID : UNIX : sharpbot", new StreamReader(client.GetStream()).ReadLine());
		}

		[Fact]
		public void EchoAnswersItsHelpAndEchoesInTheChannel()
		{
			// The plugin name is matched ignoring case, and the usage goes to the asker's nick
			// even though the question was asked in the channel.
			bot.Send(":nick!u@h PRIVMSG #sharpbot :SharpBot echo --?");
			Assert.Equal("PRIVMSG nick :Usage: SharpBot Echo <text> says <text> back here", bot.Reader.ReadLine());
			bot.Send(":nick!u@h PRIVMSG #sharpbot :SharpBot Echo hi");
			Assert.Equal("PRIVMSG #sharpbot :hi", bot.Reader.ReadLine());
		}
	}

	public class ConnectionEndTests
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheBotEndsWhenTheServerClosesOrBreaksTheConnection(bool reset)
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			TestConfig.Write(TestConfig.Shipped.Replace(">6667<", ">" + ((IPEndPoint)server.LocalEndpoint).Port + "<")
				.Replace(">113<", ">" + RunningBot.FreePort() + "<"));
			// Runs in the output folder, so the bot reads the Config.xml rewritten just above.
			ProcessStartInfo start = new ProcessStartInfo("mono", "SharpBot.exe");
			start.WorkingDirectory = LocalApp.LocalExecutionPath;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process bot = Process.Start(start);
			try {
				// Poll takes microseconds: 10,000,000 is ten seconds to wait for the bot to
				// connect.
				Assert.True(server.Server.Poll(10000000, SelectMode.SelectRead), "The bot did not connect");
				TcpClient client = server.AcceptTcpClient();
				StreamReader reader = new StreamReader(client.GetStream());
				StreamWriter writer = new StreamWriter(client.GetStream());
				writer.Write("NOTICE * :hello\r\n");
				writer.Flush();
				Assert.Equal("NICK SharpBot", reader.ReadLine());
				// This is the USER line, which is not checked here.
				reader.ReadLine();

				// with no linger time, closing resets the connection
				if (reset)
					client.Client.LingerState = new LingerOption(true, 0);
				client.Client.Close();
				Assert.True(bot.WaitForExit(10000), "The bot did not end");
				// Both a clean close and a reset must end the bot with exit code 0.
				Assert.Equal(0, bot.ExitCode);
			} finally {
				// Whether or not an assertion failed, the bot is stopped and the shipped config is
				// restored.
				if (!bot.HasExited)
					bot.Kill();
				server.Stop();
				TestConfig.Write(TestConfig.Shipped);
			}
		}
	}
}
