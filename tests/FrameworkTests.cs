/*
 * Unit tests for IrcCommand parsing, for detecting requests and for ChannelManager, all built from
 * literal lines with no network.
 */
using SharpBotFramework;
using Xunit;

namespace SharpBot.Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void IrcCommandParsesPrefixCommandAndParameters()
		{
			IrcCommand command = new IrcCommand(":nick!u@h PRIVMSG #chan :hello  there");

			Assert.Equal("nick!u@h", command.Prefix);
			Assert.Equal("nick", command.ExtractNickname(command.Prefix));
			Assert.Equal("PRIVMSG", command.Command);
			// The trailing text is taken whole after " :", so its double space survives.
			Assert.Equal(new string[] { "#chan", "hello  there" }, command.Parameters);
			// With no trailing text, the PING argument is an ordinary parameter.
			Assert.Equal(new string[] { "irc.test" }, new IrcCommand("PING irc.test").Parameters);
		}

		[Fact]
		public void RequestsAreTwoOrThreeWordPrivmsgsEndingInTheMark()
		{
			// Two words ending in --? make a command request, and three make a help request. A
			// NOTICE never counts because RequestLength requires PRIVMSG.
			Assert.True(new IrcCommand(":n!u@h PRIVMSG bot :bot --?").IsCommandRequest);
			Assert.True(new IrcCommand(":n!u@h PRIVMSG #chan :bot Echo --?").IsHelpRequest);
			Assert.False(new IrcCommand(":n!u@h PRIVMSG #chan :bot Echo --?").IsCommandRequest);
			Assert.False(new IrcCommand(":n!u@h PRIVMSG #chan :bot Echo hi").IsHelpRequest);
			Assert.False(new IrcCommand(":n!u@h NOTICE bot :bot --?").IsCommandRequest);
		}

		[Fact]
		public void ChannelManagerFollowsTheBotsJoinsPartsAndKicks()
		{
			ChannelManager channels = new ChannelManager();
			// A channel sent as trailing text (":#a") still becomes parameter 0.
			channels.ParseCommands(new IrcCommand(":bot!u@h JOIN :#a"), "bot");
			channels.ParseCommands(new IrcCommand(":bot!u@h JOIN #b"), "bot");
			channels.ParseCommands(new IrcCommand(":bot!u@h JOIN #c"), "bot");
			channels.ParseCommands(new IrcCommand(":other!u@h JOIN #d"), "bot");
			channels.ParseCommands(new IrcCommand(":bot!u@h PART #a :bye"), "bot");
			channels.ParseCommands(new IrcCommand(":op!u@h KICK #b bot :out"), "bot");
			channels.ParseCommands(new IrcCommand(":op!u@h KICK #c other :out"), "bot");

			// #a was parted, #b is gone because the bot was kicked, and #d was joined by someone
			// else. Only #c is left.
			Assert.Equal(new string[] { "#c" }, channels.Channels);
		}
	}
}
