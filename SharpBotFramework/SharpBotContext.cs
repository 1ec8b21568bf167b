/*
 * Bundles the bot's configured names, server, channel list and login state into one object that is
 * handed to plugins with each server line. Session reads Nick, RealName, AlternateNick,
 * IdentifyToServer, IdentifyCommand and Channels from it to register, fall back and join, and Echo
 * reads Nick.
 */
namespace SharpBotFramework
{
	/// <summary>
	/// The bot's settings and state, handed to the plugins with every line from the server
	/// </summary>
	public class SharpBotContext
	{
		public readonly string Nick;
		public readonly string AlternateNick;
		public readonly string RealName;
		public readonly string QuitMessage;
		public readonly int Port;
		public readonly string Server;
		/// <summary>
		/// These are the configured channels that Session joins after 001. The readonly field only
		/// fixes the array reference, not its elements.
		/// </summary>
		public readonly string[] Channels;
		/// <summary>
		/// This holds the channels actually joined. It is a reference to the ChannelManager that
		/// follows JOIN, PART and KICK, so it can change after this context is built.
		/// </summary>
		public readonly ChannelManager CurrentChannels;
		/// <summary>
		/// Connected and Identified are fixed at construction and describe the state when this
		/// context was made.
		/// </summary>
		public readonly bool Connected;
		public readonly bool Identified;
		public readonly bool IdentifyToServer;
		public readonly string IdentifyCommand;

		public SharpBotContext(string nick, string alternateNick, string realName, string quitMessage, int port, string server,
			string[] channels, ChannelManager currentChannels, bool connected, bool identified, bool identifyToServer, string identifyCommand)
		{
			Nick = nick;
			AlternateNick = alternateNick;
			RealName = realName;
			QuitMessage = quitMessage;
			Port = port;
			Server = server;
			Channels = channels;
			CurrentChannels = currentChannels;
			Connected = connected;
			Identified = identified;
			IdentifyToServer = identifyToServer;
			IdentifyCommand = identifyCommand;
		}
	}
}
