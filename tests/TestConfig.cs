using System.IO;
using SharpBot;
using SharpBotFramework;
using Xunit;

// Every test reads and writes the one Config.xml of the output folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharpBot.Tests
{
	public class TestConfig
	{
		public static readonly string FilePath = new SettingsManager().FilePath;
		public static readonly string Shipped = File.ReadAllText(FilePath);

		public static void Write(string xml)
		{
			File.WriteAllText(FilePath, xml);
			SettingsManager.Refresh();
		}

		public static void WriteKeys(string keys)
		{
			Write("<SharpBot><Settings>" + keys + "</Settings></SharpBot>");
		}
	}
}
