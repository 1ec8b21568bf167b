using System;
using SharpBotFramework;

namespace SharpBotExamples
{
	/// <summary>
	/// Example plugin: "[BotName] Echo some text" says "some text" back where it was said
	/// </summary>
	public class Echo : ISharpBotPlugin
	{
		public event WriteRequest Write;

		public string Name
		{
			get { return "Echo"; }
		}

		public void MessageReceived(IrcCommand Message, SharpBotContext Context)
		{
			if (Message.Command != "PRIVMSG" || Message.Parameters.Length < 2)
				return;

			string[] words = Message.Parameters[1].Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 3 && String.Compare(words[0], Context.Nick, true) == 0 && String.Compare(words[1], Name, true) == 0) {
				// a channel message is answered in the channel, a private one to its sender
				string target = Message.Parameters[0];
				if (!target.StartsWith("#"))
					target = Message.ExtractNickname(Message.Prefix);
				Write(IrcCommand.QuickChat(target, words[2]));
			}
		}

		public void HelpRequestReceived(IrcCommand Message, SharpBotContext Context)
		{
			// "[BotName] Echo --?": the usage goes to the asker alone
			string[] words = Message.Parameters[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (String.Compare(words[1], Name, true) == 0)
				Write(IrcCommand.QuickChat(Message.ExtractNickname(Message.Prefix), "Usage: " + Context.Nick + " Echo <text> says <text> back here"));
		}
	}
}
