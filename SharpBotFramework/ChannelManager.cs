using System;
using System.Collections;

namespace SharpBotFramework
{
	/// <summary>
	/// Keeps the channels the bot is in, from the server's JOIN, PART and KICK lines
	/// </summary>
	public class ChannelManager
	{
		private ArrayList channels = new ArrayList();

		public string[] Channels
		{
			get { return (string[])channels.ToArray(typeof(string)); }
		}

		public void ParseCommands(IrcCommand command, string botNick)
		{
			if (command.Parameters.Length == 0)
				return;

			string channel = command.Parameters[0];
			bool fromBot = String.Compare(command.ExtractNickname(command.Prefix), botNick, true) == 0;

			if (command.Command == "JOIN" && fromBot && !channels.Contains(channel))
				channels.Add(channel);
			else if (command.Command == "PART" && fromBot)
				channels.Remove(channel);
			// KICK #channel victim :reason
			else if (command.Command == "KICK" && command.Parameters.Length > 1 && String.Compare(command.Parameters[1], botNick, true) == 0)
				channels.Remove(channel);
		}
	}
}
