namespace SharpBotFramework
{
	// a plugin asks the engine to send a line to the server
	public delegate void WriteRequest(IrcCommand message);

	// the listener hands a line from the server to the plugins
	public delegate void MessageReceived(IrcCommand Message, SharpBotContext Context);
	public delegate void HelpRequestReceived(IrcCommand Message, SharpBotContext Context);

	/// <summary>
	/// A plugin must implement this to be loaded from the system or plugins folder
	/// </summary>
	public interface ISharpBotPlugin
	{
		string Name { get; }

		event WriteRequest Write;

		void MessageReceived(IrcCommand Message, SharpBotContext Context);

		// "[BotName] [PluginName] --?" was said
		void HelpRequestReceived(IrcCommand Message, SharpBotContext Context);
	}
}
