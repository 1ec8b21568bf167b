using System;
using System.Collections;
using System.IO;
using SharpBotFramework;
using System.Xml.XPath;
using System.Xml;
using System.Threading;

namespace SharpBot
{
	/// <summary>
	/// Loads options from an xml file named Config.xml
	/// </summary>
	public class SettingsManager : IDisposable
	{
		
		public const string SettingsFileName = "Config.xml";
		public static readonly string SettingsFilePath = Path.DirectorySeparatorChar + "Settings" + Path.DirectorySeparatorChar;
		public const string SettingsNotFoundErrorMessage = "Settings file could not be located";
		private SettingsList settings;
		
		#region Singleton
		private static SettingsManager instance = null;
		private static readonly object padlock = new object();

        public static void Refresh() {
            // A new manager is built only if the current one already holds settings; otherwise the
            // next read of Instance will reload the file.
            if (instance != null && instance.settings.Items != null && instance.settings.Items.Length > 0) {
                lock (padlock) {
                    instance = new SettingsManager();
                }
            }
        }

		public static SettingsManager Instance
		{
			get
			{
				// An empty or missing list counts as not loaded, so every access retries the file
				// until it yields at least one key.
				if (instance != null && instance.settings.Items != null && instance.settings.Items.Length > 0)
				{
					return instance;
				}
	
				lock (padlock)
				{
					// There is no second check inside the lock, so two threads can each build a
					// manager; the last assignment wins.
					instance = new SettingsManager();
					return instance;
				}
			}			
		}
		
		// cleanup up open resources
		public void Dispose()
		{
			Settings.Dispose ();
		}

		#endregion Singleton
		
		public bool SettingsFileExists {
			get {
				return File.Exists(FilePath);
			}
		}
		
		public SettingsManager ()
		{
			// note :
			// the reason for placing LoadSettings in the constructor
			// is so that whenever a bot instance is created, it loads
			// a brand new  settings set.  For  simple  applications
			// where this  does  not apply, place LoadSettings inside
			// a Static() constructor and that way, it will only be
			// initialised once and delivered a singleton instance everywhere
			
			settings = new SettingsList ();
			// Throws if Config.xml is missing, so the Instance getter throws as well.
			LoadSettingsFile ();
		}
		
		
		public string FilePath
		{
            get { return LocalApp.LocalExecutionPath + SettingsFilePath + SettingsFileName; }
		}
		
		public void LoadSettingsFile ()
		{
			if (SettingsFileExists) {
				// load and traverse nodes
                XPathDocument doc = new XPathDocument(FilePath);
                XPathNavigator nav = doc.CreateNavigator();
                
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
                
                
                XPathExpression expr;
				expr = nav.Compile("/SharpBot/Settings/key");
                expr.SetContext (nsmgr);
                
                XPathNodeIterator iterator = nav.Select(expr);

                // Setting is a struct, so each Add stores a copy; reusing one variable does not
                // alias the entries.
                Setting tempSetting = new Setting();
				
				while (iterator.MoveNext()) {
					// add values to settings collection
					tempSetting.Value = iterator.Current.Value;
					// An entry with no name attribute gets an empty key.
					tempSetting.Key = iterator.Current.GetAttribute("name", "");
					Settings.Add (tempSetting);
				}
			} else {
				throw new Exception(SettingsNotFoundErrorMessage + ", Looked in: " + FilePath);
			}
			

		}
		
		
		// the set of settings available in the xml file
		public SettingsList Settings
		{
			get {return settings;}
		}
		
		
		// container class for Config.xml entries
		
		public struct Setting
		{
			public string Key;
			public string Value;
		}
		
		
		
		/// <summary>
        /// Contained class to implement an enumerator
		/// </summary>
		public class SettingsList : IEnumerable, IDisposable
		{
			
			#region Collection
		
			// method to return relevant enumerator for this collection
			private SettingsListEnumerator GetEnumerator ()
			{
				return new SettingsListEnumerator (this);
			}
			
			// we must return an IEnumerator instance outlining the methods that 
			// are available and likewise , an IEnumerable one for the Foreach loop
			
			// here we favour .NET1.1 support
			IEnumerator IEnumerable.GetEnumerator ()
			{
				return new SettingsListEnumerator (this);
			}
			
			#endregion Collection
			
			private object lockObj = new object ();
			private Setting[] internalList;
			/// <summary>
			/// Bumped on every Add, so that open enumerators fail instead of reading a replaced
			/// array.
			/// </summary>
			private long listVersion;
			
			public void Dispose ()
			{
				// clean up references to anything explicitly.  Normally if 
				// additional complex objects were used , then Dispose() would 
				// go through them and explicitly delete them from memory
				internalList = null;
			}
			
			// property exposes wether or not the internal list has being initialised or contains references
			public bool ListReady
			{
				get { 
					// true : collection is  ready
					// false : collection is NOT ready
					if (internalList != null) { 
						return true; 

					} else {  
						return false; 
					} 
				
				}
			}
			
			// exposes the entire collection, not really required but for the sake of
			// a clean looking API i expose it outside of the enumerator
			public Setting[] Items {
				get { return internalList; }
			}
			
			// built in search method
			public Setting FindByName(string settingName)
			{
				lock(lockObj)
				{
					foreach (Setting setting in this)
					{
						// Matching ignores case. Because Add prepends, the key that appears last
						// in the file is found first; for example, with "Nick" twice, the second
						// value is returned.
						if (setting.Key.ToLower() == settingName.ToLower())
						{
							return setting;
						}
					}
					
					// The lock only covers lookups; Add does not take it.
					throw new Exception("Setting " + settingName + " does not exist in collection");
				}				
			}
			
			
			// public interface in the form of an add method
			public void Add(Setting newSetting)
			{
				if (ListReady)
				{					
					Interlocked.Increment(ref listVersion);
					
					// convert a dynamically sized array onto a static array 
					// to be retained as a member variable.
					// this is essentially encapsulation for anything that is returned
					// as an array
					Setting[] tempArray = new Setting[internalList.Length + 1];
					
					//first late addition to the list
					tempArray[0] = newSetting;
					
					for (int loopCount = 0; loopCount < internalList.Length; loopCount++)
					{
						// copies are made to the list  so it uses up twice the memory required
						// but the calling objects are not tampering with the internal variables
						// directly.  This is known as side effects
						// IMPORTANT :  we get away  with below copy because the array
						// we allocate back on is  of type Setting
						// if it was a reference type , we would copy each element manually and call
						// .Dispose () on the old array
						tempArray[loopCount + 1] = internalList[loopCount];
					}
					
					// since we use another array to copy our values over, we are 
					// in danger of leaking memory , so dump the array so that it can
					// be gargbage collected
					internalList = new Setting[tempArray.Length];
	
					
					// latest array has been created so restore it to the member variable
					internalList = tempArray;

				}
				else
				{
					InitList();
					// The recursive call now sees ListReady as true and takes the copy branch.
					Add(newSetting);
				}
			}
			
			private void InitList()
			{
				if (internalList == null)
				{
					// allocate a dynamic array
					internalList = new Setting[0];
				}
			}
			
			// lastly, the enumerator class . 
			// I've provided a manual implementation of IEnumerator here
			// here i favour .NET1.1 support
			public class SettingsListEnumerator : IEnumerator 
			{
				private long currentListVersion;
				private int currentIndex = -1;
				private SettingsList list;
				private bool lastResult = false;
				
				public SettingsListEnumerator (SettingsList list)
				{
					this.list = list;
					currentListVersion = list.listVersion;
				}
	
				// we  have to have  a  move  next method  so  that we can navigate through the user defined
				// collection from the foreach loop
				public bool MoveNext()
				{
					// The version is taken when the enumerator is created, so any Add made after
					// that makes it throw.
					if (currentListVersion != list.listVersion)
						throw new InvalidOperationException("The underlying collection has changed, the enumerator is invalid");
	
					// shift the pointer up to the next element of the collection
	
					currentIndex += 1;
	
					// A list that was never initialised, as when Config.xml has no keys, is empty.
					lastResult = list.internalList != null && currentIndex < list.internalList.Length;
					return lastResult;
				}
	
				// another method we have to have for the foreach loop - resets the list pointer 
				// back to the top of the collection
				public void Reset()
				{
					if (currentListVersion != list.listVersion)
						throw new InvalidOperationException("The underlying collection has changed, the enumerator is invalid");
	
					currentIndex = -1;
				}
	
				// so the foreach loop can evaluate against it and push up the 
				// index pointer to the next element of the user defined collection
				public Setting Current
				{
					get
					{
						// lastResult is false before the first MoveNext and after the end, so
						// reading Current at either point throws.
						if (lastResult)
						{
							return list.internalList[currentIndex];
						}
						else
						{
							throw new InvalidOperationException("The enumerator has already reached the end of the enumeration");
						}
					}
				}

				object IEnumerator.Current
				{
					get {  return Current;  }
				}
	
				
			}	//SettingListEnumerator
				
			
		}		//	SettingsList
			
		
	}
}
