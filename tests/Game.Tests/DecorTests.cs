using Xunit;

namespace Game.Tests
{
	// The level scenes' decor reacting to the ball's steps. Desert's elements by their order in
	// SceneElementsEventsController.sceneElementTab: 0 Windmill, 1 Camel, 2 Cactus, 4 Vulture, 5 FallingRock, 8 Rock.
	public class DecorTests
	{
		/// <summary>
		/// An index and a member path follow. For example, Tab + "2.gameObject.activeSelf" prints
		/// the cactus's active flag.
		/// </summary>
		const string Tab = "print SceneElementsEventsController.sceneElementTab.";

		[Fact]
		public void DesertDecorMovesShowsColoursAndFogsAsTheBallGoes()
		{
			// The 2.8 s wait is chosen so that the step counter reads 12 when the decor is printed
			// after it.
			string output = GameRun.Run(null, "wait 8", "press LevelManager.StartLevelButtonPressed 0", "wait 4",
				Tab + "2.gameObject.activeSelf", Tab + "2.transform.position", "print RenderSettings.fogStartDistance",
				Tab + "1.transform.children.1.gameObject.components.2.sharedMaterial.shader.name",
				"press GameManager.StartLevelGameplay", "wait 2.8", "print GameTimer.currentStepsCounter",
				Tab + "0.transform.eulerAngles", Tab + "2.gameObject.activeSelf", Tab + "2.transform.position", Tab + "4.transform.position",
				Tab + "5.mat.color.r", Tab + "8.gameObject.activeSelf", "print RenderSettings.fogStartDistance", "print FogController.snowRenderer.gameObject.activeSelf",
				"print GameColorManager.currentLevelColorsDescription.defaultColor.r", "print HideBrickFbxAnimManager.lastShownFbx.transform.position");
			// before the start: the cactus waits under the sand, the rock stands, the fog is the level's
			Assert.Contains("sceneElementTab.2.gameObject.activeSelf = False", output);
			Assert.Contains("sceneElementTab.2.transform.position = (8.0, -6.0, 30.0)", output);
			Assert.Contains("RenderSettings.fogStartDistance = 60", output);
			// the fbx element's mesh took its material's colour into one shared vertex-colour material
			Assert.Contains("sharedMaterial.shader.name = CustomMobile/VertexColor", output);
			// step 12: shown, risen, moved, rotated, coloured, hidden, fogged
			Assert.Contains("GameTimer.currentStepsCounter = 12", output);
			Assert.Contains("sceneElementTab.2.gameObject.activeSelf = True", output);
			// The cactus has risen 6 units, from y -6 under the sand to 0.
			Assert.Contains("sceneElementTab.2.transform.position = (8.0, 0.0, 30.0)", output);
			Assert.Contains("sceneElementTab.4.transform.position = (-8.1, 15.0, 45.0)", output);
			// Any z of at least 1.0 passes; the windmill has to have turned, but the exact angle
			// is not pinned.
			Assert.Matches(@"sceneElementTab.0.transform.eulerAngles = \(0.0, 0.0, [1-9]\d*\.\d\)", output);
			// Contains would also accept longer digits, such as 0.415.
			Assert.Contains("sceneElementTab.5.mat.color.r = 0.41", output);
			Assert.Contains("sceneElementTab.8.gameObject.activeSelf = False", output);
			// The trailing newline stops 150 or 15.5 from matching.
			Assert.Contains("RenderSettings.fogStartDistance = 15\n", output);
			Assert.Contains("snowRenderer.gameObject.activeSelf = True", output);
			// brick B8 changed the level's colours; brick B3 crumbled into an fbx animation at its place
			Assert.Contains("Colors changed", output);
			Assert.Contains("defaultColor.r = 0.98", output);
			Assert.Contains("lastShownFbx.transform.position = (0.0, -0.5, 15.0)", output);
		}

		[Fact]
		public void TheKrakenPlaysOnItsBrickAndTheWaterFlows()
		{
			string output = GameRun.Run(null, "wait 8", "press GameDataManager.SetIntPerLevelPrefs levelUnlocked 1 1", "press LevelManager.StartLevelButtonPressed 1", "wait 4",
				"print KrakenCutScene.anim.isPlaying", "print UnderwaterRay.transform.position", "print WaterUVAnim.materialInstance.mainTextureOffset.y",
				"press VideoTutorialController.ButtonClicked", "press GameManager.StartLevelGameplay", "wait 2.5",
				"print KrakenCutScene.anim.isPlaying", "print UnderwaterRay.transform.position", "print WaterUVAnim.materialInstance.mainTextureOffset.y",
				"wait 4", "print KrakenCutScene.krakenObj.activeSelf");
			Assert.Contains("KrakenCutScene.anim.isPlaying = False", output);
			Assert.Contains("KrakenCutScene.anim.isPlaying = True", output);
			Assert.Contains("KrakenCutScene.krakenObj.activeSelf = False", output);
			Assert.Contains("UnderwaterRay.transform.position = (-6.0, 10.0, 30.0)", output);
			// The start position is removed first, so this match has to come from the print after
			// the 2.5 s wait, with x moved away from -6.
			Assert.Matches(@"UnderwaterRay.transform.position = \(-[4-7]\.\d, 10.0, 30.0\)", output.Replace("(-6.0, 10.0, 30.0)", ""));
			// Contains ignores order; together with the next line, this only shows that the offset
			// took two different values.
			Assert.Contains("mainTextureOffset.y = 0.74", output);
			Assert.Contains("mainTextureOffset.y = 1.38", output);
		}
	}
}
