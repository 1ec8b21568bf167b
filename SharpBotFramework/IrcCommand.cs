using System;
using System.Collections;

namespace SharpBotFramework
{
	/// <summary>
	/// One line of IRC: [:prefix] command [parameters] [:trailing text]
	/// </summary>
	public class IrcCommand
	{
		private string line;
		private string prefix = "";
		private string command = "";
		private string[] parameters;

		public IrcCommand(string line)
		{
			this.line = line;
			string rest = line;

			// the prefix names the sender, e.g. nick!user@host
			if (rest.StartsWith(":")) {
				int space = rest.IndexOf(' ');
				prefix = (space < 0) ? rest.Substring(1) : rest.Substring(1, space - 1);
				rest = (space < 0) ? "" : rest.Substring(space + 1);
			}

			// the trailing text may hold spaces; it is kept as the last parameter
			string trailing = null;
			int colon = rest.IndexOf(" :");
			if (colon >= 0) {
				trailing = rest.Substring(colon + 2);
				rest = rest.Substring(0, colon);
			}

			ArrayList words = new ArrayList(rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			if (words.Count > 0) {
				command = ((string)words[0]).ToUpper();
				words.RemoveAt(0);
			}
			if (trailing != null)
				words.Add(trailing);
			parameters = (string[])words.ToArray(typeof(string));
		}

		public string Prefix
		{
			get { return prefix; }
		}

		public string Command
		{
			get { return command; }
		}

		// for PRIVMSG: the target, then the text
		public string[] Parameters
		{
			get { return parameters; }
		}

		// "[BotName] --?" asks for the list of plugins
		public bool IsCommandRequest
		{
			get { return RequestLength == 2; }
		}

		// "[BotName] [PluginName] --?" asks a plugin how to use it
		public bool IsHelpRequest
		{
			get { return RequestLength == 3; }
		}

		// the number of words of a PRIVMSG text that ends in "--?", else 0
		private int RequestLength
		{
			get {
				if (command != "PRIVMSG" || parameters.Length < 2)
					return 0;
				string[] words = parameters[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 0 && words[words.Length - 1] == "--?")
					return words.Length;
				return 0;
			}
		}

		// nick!user@host gives nick
		public string ExtractNickname(string fullName)
		{
			int bang = fullName.IndexOf('!');
			return (bang < 0) ? fullName : fullName.Substring(0, bang);
		}

		public static IrcCommand QuickChat(string target, string text)
		{
			return new IrcCommand("PRIVMSG " + target + " :" + text);
		}

		// a message that shows as an empty line
		public static IrcCommand NewLineMsg(string target)
		{
			return QuickChat(target, " ");
		}

		// the line as it is sent to the server
		public override string ToString()
		{
			return line;
		}
	}
}
