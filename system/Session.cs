using SharpBotFramework;

namespace SharpBotSystem
{
	/// <summary>
	/// Runs the bot's session with the server: registers, answers PING and joins the channels
	/// </summary>
	public class Session : ISharpBotPlugin
	{
		private bool registered = false;

		public event WriteRequest Write;

		public string Name
		{
			get { return "Session"; }
		}

		public void MessageReceived(IrcCommand Message, SharpBotContext Context)
		{
			// the server's first line tells it is ready for the bot's registration
			if (!registered) {
				registered = true;
				Write(new IrcCommand("NICK " + Context.Nick));
				Write(new IrcCommand("USER " + Context.Nick + " 0 * :" + Context.RealName));
			}

			if (Message.Command == "PING") {
				Write(new IrcCommand("PONG :" + Message.Parameters[0]));
			} else if (Message.Command == "433") {
				// nickname in use
				Write(new IrcCommand("NICK " + Context.AlternateNick));
			} else if (Message.Command == "001") {
				// welcome
				if (Context.IdentifyToServer)
					Write(new IrcCommand(Context.IdentifyCommand));
				foreach (string channel in Context.Channels)
					Write(new IrcCommand("JOIN " + channel));
			}
		}

		public void HelpRequestReceived(IrcCommand Message, SharpBotContext Context)
		{
		}
	}
}
