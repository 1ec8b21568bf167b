using System;
using System.Collections;
using System.IO;
using System.Reflection;
using SharpBotFramework;

namespace SharpBot
{
	/// <summary>
	/// Loads the plugins into the bot.  A plugin must implement ISharpBotPlugin
	/// to be added to the loaded plugin pool
	/// </summary>
	public class PluginAuditor
	{
		// the pool of loaded plugins	
		public ArrayList loadedPlugins;
		private string pluginFolder;

        /// <summary>
        /// The pool of loaded plugins
        /// </summary>
        public ArrayList LoadedPlugins {
            get { return loadedPlugins; }
        }

        /// <summary>
        /// The folder where loaded plugins can be found
        /// </summary>
        public string PluginFolder
        {
            // The folder is relative to the executable; for example, Engine passes "/system".
            get { return LocalApp.LocalExecutionPath + pluginFolder; }
        }

        public string PluginType {
            get { return "SharpBotFramework.ISharpBotPlugin"; }
        }

        public int PluginCount {
            get {
                if (LoadedPlugins == null) {
                    return 0;
                } else {
                    return LoadedPlugins.Count;
                }
            }
        }

        /// <summary>
        /// The list starts empty, so PluginCount is 0 until Start finds plugins.
        /// </summary>
        public PluginAuditor(string pluginDirectory) {
            loadedPlugins = new ArrayList();
            pluginFolder = pluginDirectory;
        }

        public void Start() {
            // get the list of files available in the pluging directory
            string[] files = Directory.GetFiles(PluginFolder, "*.dll");
            foreach (string file in files) {
                // load the dll into memory
                Assembly pluginAssembly = Assembly.LoadFile(file);
                // find the types available in the assembly
                Type[] types = pluginAssembly.GetTypes();

                foreach (Type type in types) {
                    // for each type, grab its interfaces
                    Type[] interfaces = type.GetInterfaces();
                    foreach (Type foundInterface in interfaces) {
                        // determine whether or not this loaded type can contain functions
                        // specified by the host
                        if (foundInterface.ToString() == PluginType) {
                            try {
                                // dynamically add the pluging into the loaded collect
                                // and create an instance of it
                                LoadedPlugins.Add(Activator.CreateInstance(type));
                                Console.WriteLine(">>>> Loaded Type " + type.Name);
                            } catch (Exception ex) {
                                // tidy up any errors and have some debug output for plugin testing
                                Console.WriteLine(">>>> Type Failed " + type.Name);
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
        }
	}
}
