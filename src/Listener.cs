/*
 * Reads the server connection line by line on a thread the constructor starts, parsing each line
 * into an IrcCommand. Each command updates channel state, then either gets the plugin list as a
 * reply or raises the help or message event that Engine.LoadPlugins subscribed plugins to, with a
 * SharpBotContext rebuilt from the current settings. The loop polls every 100 ms until the engine
 * is Connected, and stops when the server closes the stream or an IOException occurs.
 */
using System;
using System.IO;
using SharpBotFramework;
using System.Threading;

namespace SharpBot
{
	
	// listens for input from the server

	public class Listener : IDisposable
	{
		
        public event MessageReceived OnMessageReceived;
        public event HelpRequestReceived OnHelpReceived;

        public void OnHelpRequestReceived_Handler(IrcCommand Message, SharpBotContext Context) { }

		private Engine currentEngine;
		private StreamReader internalReader;
		private bool active;
		private Thread worker;
		public PluginAuditor plugins;
		public PluginAuditor systemPlugins;
		private ChannelManager currentChannels;
		private object lockObject = new object();


        /// <summary>
        /// Aborting is needed because a thread blocked in ReadLine never rechecks the flag.
        /// </summary>
        public void Deactivate() {
            active = false;
            if (worker.IsAlive) {
                worker.Abort();
            }
        }

        public StreamReader Reader {
            get {
                lock (lockObject) {
                    return internalReader;
                }
            }
        }

        public Listener(StreamReader reader, Engine currentExecEngine) {

            currentChannels = new ChannelManager();
            currentEngine = currentExecEngine;

            internalReader = reader;
            active = true;

            worker = new Thread(new ThreadStart(Start));
            worker.Start();
        }

        public void Dispose() {
            Deactivate();
            if (internalReader != null) {
                internalReader.Close();
            }
        }

        /// <summary>
        /// Lists only the normal plugin set, not system plugins. Each line goes through
        /// OnWriteRequest, so nothing is sent while the engine is not Connected.
        /// </summary>
        public void ShowCommands(string nick) {
            currentEngine.OnWriteRequest(IrcCommand.QuickChat(nick, "Currently loaded plugins:"));
            currentEngine.OnWriteRequest(IrcCommand.NewLineMsg(nick));

            foreach (ISharpBotPlugin plug in plugins.LoadedPlugins) {
                currentEngine.OnWriteRequest(IrcCommand.QuickChat(nick, plug.Name));
            }
            currentEngine.OnWriteRequest(IrcCommand.NewLineMsg(nick));
            currentEngine.OnWriteRequest(IrcCommand.QuickChat(nick, "To find out how to use a plugin, type [BotName] [PluginName] --?"));
        }

		public void Start ()
		{
			while(active) {
				
                Thread.Sleep(100);
					
                // always listen as long as  socket is connected
                if (currentEngine.Connected)
                {
                    try
                    {
                        string line;
                        // ReadLine blocks until a full line arrives and returns null once the
                        // server closes the connection.
                        while ((line = internalReader.ReadLine()) != null)
                        {
                            // parse out the irc command form a line
                            IrcCommand currentCommand = new IrcCommand(line);
											
						    // Channel state is updated for every line, command requests included.
						    currentChannels.ParseCommands (currentCommand, Engine.Nick);
						
						    if (currentCommand.IsCommandRequest) {
							    ShowCommands (currentCommand.ExtractNickname (currentCommand.Prefix));
							    // Leaving the read loop this way keeps line non-null, so active
							    // stays true and the outer loop resumes reading on its next pass.
							    break;
						    }
                            // evoke event
						    SharpBotContext context = new SharpBotContext (Engine.Nick, Engine.AlternateNick, Engine.RealName,	
								Engine.QuitMessage, Engine.Port, Engine.Server, Engine.Channels, currentChannels, currentEngine.Connected, 
								false, Engine.IdentifyToServer, Engine.IdentifyCommand);
						
                            // Exceptions from a plugin handler, or from raising an event no plugin
                            // subscribed to, are logged so the next line is still read.
                            try {
                                if (currentCommand.IsHelpRequest)
                                    OnHelpReceived(currentCommand, context);
                                else
                                    OnMessageReceived(currentCommand, context);
                            } catch (Exception ex) {
                                Console.WriteLine(ex.Message + " " + ex.Source + " " + ex.StackTrace);
                            }
                        }
                        // The server closed the connection: stop listening, so the process can end.
                        if (line == null)
                            active = false;
					
                    } catch (IOException ex) {
                        // The connection broke, so it can be neither read nor written: stop listening.
                        Console.WriteLine(ex.Message);
                        active = false;
                    } catch (Exception ex) {
                        // Other failures are logged and also sent to the #sharpbot channel; active
                        // stays true, so reading resumes after the next sleep.
                        Console.WriteLine(ex.Message + " || " + ex.Source + " || " + ex.StackTrace);
                        currentEngine.OnWriteRequest(IrcCommand.QuickChat("#sharpbot", ex.Message + " || " + ex.Source + " || " + ex.StackTrace));
                    }
						
                }
				
			}
		}
		
	}
}
