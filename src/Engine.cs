/*
 * Connects to the IRC server named in the settings, starting identd first when it is enabled, and
 * wires each loaded plugin between a Listener that reads server lines and OnWriteRequest, the one
 * locked path that writes to the server. The static properties read their option afresh from
 * SettingsManager.Instance on every access. Connected stays false, which idles both reading and
 * writing, until the stream exists and every plugin from both folders has been wired.
 */
using System;
using System.IO;
using System.Net.Sockets;
using SharpBotFramework;
using ConfigSettings = SharpBot.SettingsManager.SettingsList;

namespace SharpBot
{
	public class Engine
	{

		private object keyMaster = new object();
		public NetworkStream netStream;
		private StreamWriter serverWriter;
		private TcpClient socket;
		private PluginAuditor plugins;
		private PluginAuditor systemPlugins;
		/// <summary>
		/// Plugins hooked up across both LoadPlugins calls; Connected compares this with
		/// LoadedPluginsCount.
		/// </summary>
		private int wiredPluginCount = 0;
		
		/// <summary>
		/// Collection of option values stored in an xml file
		/// </summary>
		public static ConfigSettings Options
		{
			get {  return SettingsManager.Instance.Settings;  }
		}
		
		public static string QuitMessage
		{
            get { return Options.FindByName("QuitMessage").Value; }		
		}
		
		public static string Nick
		{
			get { return Options.FindByName("Nick").Value; }
		}
		
		public static string AlternateNick
		{
            get { return Options.FindByName("AlternateNick").Value; }		
		}
		
		/// <summary>
		/// Convert.ToBoolean throws FormatException on text other than true or false, and
		/// FindByName throws when a key is missing.
		/// </summary>
		public static bool IdentdEnabled
		{
			get { return Convert.ToBoolean(Options.FindByName("IdentdEnabled").Value); }
		}
		
		public static int IdentdPort
		{
			get { return Convert.ToInt32(Options.FindByName("IdentdPort").Value); }
		}
		
		public static string IdentdUser
		{
			get { return Options.FindByName("IdentdUser").Value; }
		}
		
		public static string IdentdSystem
		{
			get { return Options.FindByName("IdentdSystem").Value; }
		}
		
		public static string RealName
		{
			get { return Options.FindByName("RealName").Value; }
		}
		
		public static string  Server
		{
			get{ return Options.FindByName("Server").Value; }
		}
		
		public static bool IdentifyToServer
		{
			get { return Convert.ToBoolean(Options.FindByName("IdentifyToServer").Value); }
		}

		public static string IdentifyCommand
		{
			get { return Options.FindByName("IdentifyCommand").Value; }
		}
		
		public static string[] Channels
		{
			get 
			{ 
                // The outer Trim drops leading and trailing newlines, so no empty first or last
                // entry appears; e.g. "#a\n #b \n" yields ["#a", "#b"], while an empty value
                // yields one empty string.
                string[] channels = Options.FindByName("Channels").Value.Trim().Split(new char[] { '\n' });
                for (int i = 0; i < channels.Length; i++)
                {
                    channels[i] = channels[i].Trim ();
                }
                return channels;
			}
		}
		
		public static int Port
		{
			get{ return Convert.ToInt32(Options.FindByName("Port").Value);}
		}
		
		public bool Connected {
			get {
				// LoadedPluginsCount is -1 while either auditor is null, and the wired count never
				// equals that; with 2 system and 3 normal plugins, both sides must reach 5.
				if ( netStream != null && wiredPluginCount == LoadedPluginsCount)
					return true;
				else
					return false;
			}
		}
		
		public int LoadedPluginsCount { 
			get {
				if (systemPlugins != null && plugins != null)
					return systemPlugins.PluginCount + plugins.PluginCount;
				else
					return -1;
			}
		}
		
		public TcpClient Socket {
			get { return socket; }
			set { socket = value; }
		}
		

		
		/// <summary>
		/// Silently drops the message while not Connected. Flush pushes the line out of the
		/// StreamWriter buffer at once, and a QUIT ends the whole process after it is sent.
		/// </summary>
		public void OnWriteRequest(IrcCommand message)
		{
			// check to see if writing to server is possible
			if (!Connected)
				return;
				
			lock (keyMaster) 
			{
			
				// write message with new line attached
				Console.WriteLine(message.ToString());
				serverWriter.WriteLine(message.ToString() );
			
				// IMPORTANT : clears server stream of string
				serverWriter.Flush();
				
				if (message.Command == "QUIT")
				{
					Environment.Exit(0);
				}							
			}			
		}
		
		/// <summary>
		/// Subscribes each plugin to OnWriteRequest for output and to the listener's message and
		/// help events for input. Any exception is logged and gives null, which keeps Connected
		/// false.
		/// </summary>
		public PluginAuditor LoadPlugins(string path, Listener reader) {
            try {
                PluginAuditor loadedPlugins = new PluginAuditor(path);
                loadedPlugins.Start();
                foreach (ISharpBotPlugin plug in loadedPlugins.LoadedPlugins) {
                    plug.Write += new WriteRequest(OnWriteRequest);
                    reader.OnMessageReceived += new MessageReceived(plug.MessageReceived);
                    reader.OnHelpReceived += new HelpRequestReceived(plug.HelpRequestReceived);
                    Console.WriteLine(">>>> Wired up " + plug.Name);
                    wiredPluginCount++;
                }
                return loadedPlugins;
            } catch (Exception ex) {
                Console.WriteLine("A plugin failed to load: " + ex.Source);
                Console.WriteLine(ex.StackTrace);
                return null;
            }
		}
		
        // Starts the bot

        public void Start() {
            try {
                // whatif identd is required on the connecting network ?
                // The server asks for ident as soon as the bot connects, so identd starts first.
                if (IdentdEnabled) {
                    IdentServer.Start();
                }

                // attempt to  connect to server  and  set  streams
                Console.WriteLine("Connecting to " + Server + " @ " + Port);
                Socket = new TcpClient(Server, Port);
                netStream = Socket.GetStream();
                // The Listener created next starts its thread at once but only reads after
                // Connected turns true, and that needs both plugin sets below to be assigned.
                serverWriter = new StreamWriter(netStream);
					
                // setup listener
                Listener reader = new Listener(new StreamReader(netStream), this);

                // set up system plugins
                systemPlugins = LoadPlugins(Path.DirectorySeparatorChar + "system", reader);
                reader.systemPlugins = systemPlugins;
					
                // set up normal plugins
                plugins = LoadPlugins(Path.DirectorySeparatorChar + "plugins", reader);
                reader.plugins = plugins;

            } catch (Exception ex) {
                // Failures are only logged and Start returns; a Listener already created keeps its
                // foreground thread, and so the process, running.
                Console.WriteLine(ex.Message + "||" + ex.Source);
            }
        }
		
	}
}
