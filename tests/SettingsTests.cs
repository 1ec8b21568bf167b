/*
 * Tests SettingsManager against XML written through TestConfig. xUnit disposes each test's
 * instance, so the shipped file is restored after every test.
 */
using System;
using System.IO;
using Xunit;

namespace SharpBot.Tests
{
	public class SettingsTests : IDisposable
	{
		public void Dispose()
		{
			TestConfig.Write(TestConfig.Shipped);
		}

		[Fact]
		public void FindByNameIgnoresCaseTakesTheLaterKeyAndThrowsForAMissingOne()
		{
			TestConfig.WriteKeys("<key name='Nick'>first</key><key name='nick'>second</key>");
			SettingsManager.SettingsList settings = new SettingsManager().Settings;

			// The lookup ignores case, and of two keys that differ only in case, the later one
			// wins.
			Assert.Equal("second", settings.FindByName("NICK").Value);
			Exception missing = Assert.Throws<Exception>(() => settings.FindByName("Port"));
			Assert.Equal("Setting Port does not exist in collection", missing.Message);
		}

		[Fact]
		public void AMissingFileThrows()
		{
			File.Delete(TestConfig.FilePath);
			Exception missing = Assert.Throws<Exception>(() => new SettingsManager());
			// The constructor throws when Config.xml is missing.
			Assert.StartsWith(SettingsManager.SettingsNotFoundErrorMessage, missing.Message);
		}

		[Fact]
		public void ChannelsAreSplitByLineAndTrimmed()
		{
			TestConfig.WriteKeys("<key name='Channels'>\n #a\n\t#b \n</key>");
			// "\n #a\n\t#b \n" is split by line and trimmed, and its blank lines are dropped,
			// giving #a and #b.
			Assert.Equal(new string[] { "#a", "#b" }, Engine.Channels);
		}
	}
}
