/*
 * Starts a new run and checks the splash: remote parameters load, only Loading is up at four
 * seconds and Main at eight, and the redeem panel's settings button then shows.
 */
using Xunit;

namespace Game.Tests
{
	public class PluginTests
	{
		[Fact]
		public void SplashWaitsForTheRemoteTimeThenTheShippedParametersReachTheGame()
		{
			string output = GameRun.Run(null, "wait 4", "print GameHost.loadedScenes", "wait 4", "print GameHost.loadedScenes",
				"print RedeemCodePanel.settingsButton.activeSelf");
			Assert.Contains("[EditorPluginManager] Remote parameters loaded", output);
			Assert.Contains("GameHost.loadedScenes = Loading\n", output);
			Assert.Contains("GameHost.loadedScenes = Main\n", output);
			Assert.Contains("RedeemCodePanel.settingsButton.activeSelf = True", output);
		}
	}
}
