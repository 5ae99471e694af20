/*
 * Starts the game twice on one data set, checking that the first run reaches level select at 0%
 * and that the second shows progress set during the first.
 */
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartReachesTheMainMenuWithSavedProgress()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, "wait 8", "print PluginManager.IsPluginManagerReady", "print GameHost.loadedScenes", "show",
				"press GameDataManager.SetIntPerLevelPrefs progress 2 40");
			Assert.Contains("PluginManager is ready", first);
			Assert.Contains("PluginManager.IsPluginManagerReady = True", first);
			Assert.Contains("GameHost.loadedScenes = Main", first);
			Assert.Contains("board: levelSelect", first);
			Assert.Contains("levelProgressTxt: 0%", first);
			Assert.DoesNotContain("Exception", first);

			// This run reuses the first run's data, so 40% here means the earlier press persisted.
			Assert.Contains("levelProgressTxt: 40%", GameRun.Run(data, "wait 8", "show"));
		}
	}
}
