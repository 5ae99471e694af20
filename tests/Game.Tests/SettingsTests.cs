/*
 * Drives the settings screen, redeem codes, video tutorials, the rate-me prompt, screenshot
 * sharing and the first-start tutorial through GameRun scripts, then matches the printed values
 * and the board dumps that show writes, each a "board:" line followed by indented name: text
 * lines. Persistence is checked by running twice on one GameRun.NewData folder, the second start
 * reading what the first saved.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class SettingsTests
	{
		const string Menu = "wait 8";

		// Desert (second on level select) played to the win with taps on the beat (Levels/Level1.txt at 120 BPM).
		static readonly string[] desertWin = new[] { Menu, "press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.StartButton", "wait 4", "press GameManager.StartLevelGameplay" }
			.Concat(GameRun.Level1Beats)
			.Concat(new[] { "wait 5", "print GameManager.levelWin" }).ToArray();

		[Fact]
		public void MusicAndSoundsOffAreKeptAcrossARestart()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "press Settings.SwitchMusic", "press Settings.SwitchSounds", "show");
			Assert.Contains("settings/musicButtonTxt: Music off", first);
			Assert.Contains("settings/soundsButtonTxt: Sounds off", first);

			// The second start presses nothing but opens settings: the off state comes back from
			// the save both on the button texts and in SoundManager's flags.
			string second = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "show", "print SoundManager.music_on", "print SoundManager.sfx_on");
			Assert.Contains("settings/musicButtonTxt: Music off", second);
			Assert.Contains("SoundManager.music_on = False", second);
			Assert.Contains("SoundManager.sfx_on = False", second);
		}

		// A language change changes the texts that the open screens show, and it is kept.
		[Fact]
		public void ALanguageChangeChangesTheShownTextsAndIsKept()
		{
			string data = GameRun.NewData();
			// Button 8 is German; BackButton leaves the language list for the settings board, and
			// the last show dumps its button texts, already translated.
			string first = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "press Settings.ShowLanguages", "show",
				"press LanguageManager.ButtonsChangeLanguage 8", "print LanguageManager.currentLanguage", "press GameManager.BackButton", "show");
			Assert.Contains("German/TxtDescription: Deutsch", first);
			Assert.Contains("LanguageManager.currentLanguage = German", first);
			Assert.Contains("settings/soundsButtonTxt: Töne an", first);
			Assert.Contains("settings/musicButtonTxt: Musik an", first);

			// currentLanguage is printed before the change to button 12, so German there is the
			// value restored at start; the change afterwards is checked only by the settings text.
			string second = GameRun.Run(data, Menu, "show", "print LanguageManager.currentLanguage", "press GameManager.ShowSettings",
				"press Settings.ShowLanguages", "press LanguageManager.ButtonsChangeLanguage 12", "press GameManager.BackButton", "show");
			Assert.Contains("levelSelect/levelNameTxt: Präludium", second);
			Assert.Contains("LanguageManager.currentLanguage = German", second);
			Assert.Contains("settings/soundsButtonTxt: サウンド オン", second);
		}

		[Fact]
		public void DebugSwitchesAndClearPrefs()
		{
			string data = GameRun.NewData();
			// Each debug switch is pressed once; the single GC.Collect press gives every 1 frame,
			// and AddFullEnergy24h puts energy in its infinite24h state before ClearPrefs wipes
			// the device's data.
			string first = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "press Settings.SwitchMusic", "press Settings.SwitchShowFps",
				"press Settings.SwitchHideDebugOn", "press Settings.SwitchSilentAutoplay", "press Settings.SwitchGCCollect", "show",
				"press Settings.AddFullEnergy24h", "print EnergyManager.currentState", "press Settings.ClearPrefs");
			Assert.Contains("settings/showFpsButtonTxt: Show fps: ON", first);
			Assert.Contains("settings/hideDebugButtonTxt: Show debug: ON", first);
			Assert.Contains("settings/silentAutoplayButtonTxt: Silent autoplay: ON", first);
			Assert.Contains("settings/gcCollectButtonTxt: GC.Collect: every 1 frame", first);
			Assert.Contains("EnergyManager.currentState = infinite24h", first);

			// the device's data is gone; what the cloud keeps merges back (the larger value wins)
			string second = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "show");
			// After ClearPrefs, music and silent autoplay are back at their start values while the
			// fps display stays on.
			Assert.Contains("settings/musicButtonTxt: Music on", second);
			Assert.Contains("settings/showFpsButtonTxt: Show fps: ON", second);
			Assert.Contains("settings/silentAutoplayButtonTxt: Silent autoplay: OFF", second);
		}

		// The redeem path's answers through RedeemCodePanel
		[Fact]
		public void RedeemCodeAnswersEmptyUnknownGoodAndUsedCodes()
		{
			string data = GameRun.NewData();
			// The folder is made first so the code file can sit in it before any run;
			// CreateDirectory does nothing if the folder exists.
			Directory.CreateDirectory(data);
			// The file maps one code to a profile: each per-level array has nine entries, and the
			// profile also sets diamonds, unlocked shop items, player level and unlimited lives.
			File.WriteAllText(Path.Combine(data, "PMRewardForCode.json"), "{\"GIFT-2024\": {\"profile\": {\"diamonds\": 250, " +
				"\"levelUnlocked\": [true,true,true,true,false,false,false,false,false], \"progress\": [0,0,60,0,0,0,0,0,0], " +
				"\"progressDarkMode\": [0,0,0,0,0,0,0,0,0], \"combo\": [5,0,0,0,0,0,0,0,0], \"comboDarkMode\": [0,0,0,0,0,0,0,0,0], " +
				"\"notes\": [2,0,0,0,0,0,0,0,0], \"notesDarkMode\": [0,0,0,0,0,0,0,0,0], \"unlockedBalls\": [3], \"unlockedHats\": [2], " +
				"\"playerLevel\": 4, \"unlimitedLives\": true}}}");
			// The first OK has an empty field and the second an unknown code, both invalid; the
			// third redeems, and the fourth OK keeps the same text in the field and is refused as
			// used.
			string output = GameRun.Run(data, Menu, "press GameManager.ShowSettings", "press RedeemCodePanel.Show",
				"press RedeemCodePanel.OkButtonClicked", "show",
				"press InputField.set_text NOPE", "press RedeemCodePanel.OkButtonClicked", "show",
				"press InputField.set_text GIFT-2024", "press RedeemCodePanel.OkButtonClicked", "show",
				"print MissionsBoardController.Diamonds", "print MissionsManager.PlayerLevel", "print EnergyManager.CurrentEnergy",
				"press RedeemCodePanel.OkButtonClicked", "show");
			// Splitting on the board name gives the text before the first dump plus one piece per
			// show, so four shows make five pieces, each starting with that dump's info message;
			// \r is dropped so Windows line ends compare too.
			string[] answers = output.Split("board: redeemCode");
			Assert.Equal(5, answers.Length);
			Assert.StartsWith("\n  redeemCode/infoMessage: Invalid code", answers[1].Replace("\r", ""));
			Assert.StartsWith("\n  redeemCode/infoMessage: Invalid code", answers[2].Replace("\r", ""));
			Assert.StartsWith("\n  redeemCode/infoMessage: Code redeemed!", answers[3].Replace("\r", ""));
			Assert.StartsWith("\n  redeemCode/infoMessage: This code was already used", answers[4].Replace("\r", ""));
			Assert.Contains("MissionsBoardController.Diamonds = 250", output);
			Assert.Contains("MissionsManager.PlayerLevel = 4", output);
			Assert.Contains("EnergyManager.CurrentEnergy = 515", output);

			Assert.Contains("levelSelect/levelProgressTxt: 60%", GameRun.Run(data, Menu, "show"));
		}

		[Fact]
		public void VideoTutorialsFromSettingsGoNextByDotAndBack()
		{
			// The settings switch and ShowExplicit open the video tutorial; each show comes 1.5
			// seconds after its press.
			string output = GameRun.Run(null, Menu, "press GameManager.ShowSettings", "press Settings.SwitchSettingsTutorialShowHide",
				"press VideoTutorialController.ShowExplicit True", "wait 1.5", "show",
				"press VideoTutorialController.ButtonClicked", "wait 1.5", "show",
				"press VideoTutorialController.DotClicked 5", "wait 1.5", "show",
				"press VideoTutorialController.BackButton", "wait 1.5", "show");
			// boards[0] is the text before the first dump; each later piece is cut at its first
			// '>', the echo of the next command, so a panel must show exactly the one text line
			// expected.
			string[] boards = output.Replace("\r", "").Split("\nboard: ");
			Assert.Equal("videoTutorial\n  Panel0/text: Tap to turn\n", boards[1].Substring(0, boards[1].IndexOf('>')));
			Assert.Equal("videoTutorial\n  Panel1/text: Don't tap where the path doesn't turn\n", boards[2].Substring(0, boards[2].IndexOf('>')));
			// DotClicked 5 shows Panel0 again but with another text, so the dot moves to another
			// clip's first panel rather than a later panel of the same clip.
			Assert.Equal("videoTutorial\n  Panel0/text: Tap to jump over gaps\n", boards[3].Substring(0, boards[3].IndexOf('>')));
			Assert.StartsWith("tutorial", boards[4]);
		}

		[Fact]
		public void RateMeShowsOnceFourLevelsAreDoneAndItsButtonsAnswer()
		{
			// Three levels at 100 progress leave ShowIfNeeded on level select; the fourth opens
			// rate-me. After YES and 1.1 seconds it does not open again, and the last part forces
			// the board with SwitchBoard to try the NO button.
			string output = GameRun.Run(null, Menu, "press GameDataManager.SetIntPerLevelPrefs progress 0 100",
				"press GameDataManager.SetIntPerLevelPrefs progress 1 100", "press GameDataManager.SetIntPerLevelPrefs progress 2 100",
				"press RateMeController.ShowIfNeeded", "print BoardManager.currentBoard", "press GameDataManager.SetIntPerLevelPrefs progress 3 100",
				"press RateMeController.ShowIfNeeded", "print BoardManager.currentBoard", "show", "press RateMeController.YesButton", "print BoardManager.currentBoard",
				"wait 1.1", "press RateMeController.ShowIfNeeded", "print BoardManager.currentBoard",
				"press BoardManager.SwitchBoard rateMe 0", "press RateMeController.NoButton", "print BoardManager.currentBoard").Replace("\r", "");
			Assert.Contains("> press RateMeController.ShowIfNeeded\n> print BoardManager.currentBoard\nBoardManager.currentBoard = levelSelect", output);
			Assert.Contains("> press RateMeController.ShowIfNeeded\n> print BoardManager.currentBoard\nBoardManager.currentBoard = rateMe", output);
			// the safe variant, as the remote parameters ask
			Assert.Contains("board: rateMe\n  Safe/Txt: Please take a moment to rate Dancing Ball. Thanks for your support!\n  Yes/Txt: RATE\n  No/Txt: NO, THANKS\n", output);
			Assert.Contains("> press RateMeController.YesButton\n[PM] DisplayAppInStore NOT IMPLEMENTED FOR EDITOR", output);
			// Only the second of the five prints reads rateMe; the other four read levelSelect:
			// after the first check, after YES, after the later check and after NO.
			Assert.Equal(1, output.Split("BoardManager.currentBoard = rateMe").Length - 1);
			Assert.Equal(4, output.Split("BoardManager.currentBoard = levelSelect").Length - 1);
		}

		[Fact]
		public void AScreenshotOfTheLevelsEndIsSharedFromTheGameOverBoard()
		{
			string data = GameRun.NewData();
			// After the win the button is in showPreview; the first Share opens the share board in
			// closeUp, BackFromShareBoard returns to gameOver, and after 1.1 seconds two Share
			// presses in a row end on gameOver with the button in showPreview again.
			string output = GameRun.Run(data, desertWin.Concat(new[] { "print ScreenshotButton.myState",
				"press ScreenshotController.ShareButton", "print BoardManager.currentBoard", "print ScreenshotButton.myState",
				"press ScreenshotController.BackFromShareBoard", "print BoardManager.currentBoard",
				"wait 1.1", "press ScreenshotController.ShareButton", "press ScreenshotController.ShareButton",
				"print BoardManager.currentBoard", "print ScreenshotButton.myState", "press GameManager.ShowLevelsBoard", "wait 2",
				"print ScreenshotController.screenshotButton.gameObject.activeSelf" }).ToArray());
			string screenshot = Path.Combine(data, "screenshot.png");
			Assert.True(File.Exists(screenshot));
			Assert.Contains("GameManager.levelWin = True", output);
			string[] states = output.Split('\n').Where(l => l.StartsWith("ScreenshotButton.myState") || l.StartsWith("BoardManager.currentBoard")).Select(l => l.Split(" = ")[1].Trim()).ToArray();
			Assert.Equal(new[] { "showPreview", "share", "closeUp", "gameOver", "gameOver", "showPreview" }, states);
			// the game-over board takes the share button with it
			Assert.Contains("ScreenshotController.screenshotButton.gameObject.activeSelf = False", output);
			Assert.Contains("[EditorPluginManager] OpenSharePanel: " + screenshot + " | Download this game for free at: ", output);
		}

		[Fact]
		public void TheVideoTutorialBeforeAnExtremeLevelOnceThenTheLevelStarts()
		{
			string data = GameRun.NewData();
			GameRun.Run(data, desertWin);
			// The first start after the switch shows the extreme tutorial, and its button loads
			// Desert's scene Level1 into gameplay; after going back to the menu by pause, the
			// second start goes straight to gameplay.
			string output = GameRun.Run(data, Menu, "press ExtremeModeSwitch.Switch", "wait 1", "press LevelSelectBoardController.StartButton", "wait 1.5",
				"show", "press VideoTutorialController.ButtonClicked", "wait 4", "print BoardManager.currentBoard", "print GameHost.loadedScenes",
				"print VideoTutorialController.ShownClips", "print HardModeManager.brickMaterial.shader.name", "press GameManager.PauseButtonMenu", "wait 2",
				"press LevelSelectBoardController.StartButton", "wait 1.5", "print BoardManager.currentBoard").Replace("\r", "");
			Assert.Contains("board: videoTutorial\n  Panel0/text: In extreme mode the path shows late\n", output);
			Assert.Contains("GameHost.loadedScenes = Main,Level1\n", output);
			// ShownClips lists the extreme clip after the two earlier ones, and in extreme mode
			// the brick material uses the dark-mode fade shader.
			Assert.Contains("VideoTutorialController.ShownClips = TapToTurn, DontTapOnTurns, DarkMode", output);
			Assert.Contains("HardModeManager.brickMaterial.shader.name = Custom/Dark Mode Fade/PRC/Diffuse", output);
			Assert.Equal(new[] { "gameplay", "gameplay" }, output.Split('\n').Where(l => l.StartsWith("BoardManager.currentBoard")).Select(l => l.Split(" = ")[1]).ToArray());
		}

		// Ocean's clips are Jumps and Teleports; with Jumps seen before, its video tutorial starts on Teleports, the last, whose button starts the level.
		[Fact]
		public void AVideoTutorialWhoseFirstClipWasSeenStartsOnTheNextAndEndsThere()
		{
			// The level with index 3 is unlocked through its per-level pref and reached by three
			// presses of the next button; the shownVideoClips value marks the clips already seen.
			string output = GameRun.Run(null, Menu, "press GameDataManager.SetInt shownVideoClips 35", "press GameDataManager.SetIntPerLevelPrefs levelUnlocked 3 1",
				"press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.NextLevelButton",
				"press LevelSelectBoardController.StartButton", "wait 4", "show", "press VideoTutorialController.ButtonClicked", "wait 4", "print BoardManager.currentBoard").Replace("\r", "");
			Assert.Contains("board: videoTutorial\n  Panel0/text: Tap to teleport\n", output);
			Assert.Contains("BoardManager.currentBoard = gameplay\n", output);
		}

		// The first start: Prelude's video tutorial, then Prelude with its tutorial (TutorialManager's data): the hand and a tip
		// before the start, the stop at the first turn until the tap, a tap on the straight forgiven under game-over protection,
		// and no tutorial once the level is done; a restart goes to the level select.
		[Fact]
		public void FirstStartShowsTheVideoTutorialThenPreludesTutorialStopsForTheFirstTurnForgivesAWrongTapAndEndsWithTheWin()
		{
			string data = GameRun.FirstStartData();
			// The script goes through both tutorial panels, starts Prelude, waits for the first
			// turn where time is stopped, taps to go on, then taps 0.4 seconds later on the
			// straight; each listed number is the wait after one tap, and the last tap follows the
			// list, finishing Prelude before the restart is played for six seconds.
			string output = GameRun.Run(data, new[] { Menu, "show", "print VideoTutorialController.subPanels.0.videoPlayer.isPlaying", "press VideoTutorialController.ButtonClicked", "wait 1", "show",
				"press VideoTutorialController.ButtonClicked", "wait 4", "show", "press GameManager.StartLevelGameplay", "wait 6",
				"print TutorialObject.sprites.0.enabled", "print Time.timeScale", "show", "tap", "print Time.timeScale", "wait 0.4", "tap", "wait 0.2", "show", "print GameManager.IsPlaying", "wait 0.2" }
				.Concat(new[] { "0.2667", "0.8667", "2.3667", "0.5667", "1.4667", "0.8667", "1.1667", "1.1667", "0.2667" }.SelectMany(w => new[] { "tap", "wait " + w }))
				.Concat(new[] { "tap", "wait 5", "print GameManager.levelWin", "press GameManager.GameRestartCurrentLevel", "wait 4",
					"press GameManager.StartLevelGameplay", "wait 6", "print Time.timeScale", "print PlayerMovingTowards.currentPlayerBrick.arrayDepth" }).ToArray()).Replace("\r", "");
			Assert.Contains("board: videoTutorial\n  Panel0/text: Tap to turn\n", output);
			Assert.Contains("board: videoTutorial\n  Panel1/text: Don't tap where the path doesn't turn\n", output);
			Assert.Contains("videoPlayer.isPlaying = True", output);
			Assert.Contains("TutorialObject.sprites.0.enabled = True", output);
			Assert.Contains("board: gameplay\n  HandAnim/tipsTxt: Use headphones for the best experience\n", output);
			// The expected text includes the echoed commands, so time must read 0 at the stop and
			// 1 right after the tap with nothing logged in between.
			Assert.Contains("Time.timeScale = 0\n> show\nboard: gameplay\n  TutorialMessage/Text: Tap to turn\n> tap\n> print Time.timeScale\nTime.timeScale = 1\n", output);
			Assert.Contains("TutorialMessage/Text: Tap when the path turns!\n> print GameManager.IsPlaying\nGameManager.IsPlaying = True", output);
			Assert.Contains("GameManager.levelWin = True", output);
			// Six seconds after the restart's start, time runs at 1 and the ball has reached depth
			// 16, so no tutorial stop happened once the level was done.
			Assert.Contains("Time.timeScale = 1\n> print PlayerMovingTowards.currentPlayerBrick.arrayDepth\nPlayerMovingTowards.currentPlayerBrick.arrayDepth = 16", output);
			Assert.Contains("board: levelSelect\n  levelSelect/levelNameTxt: Prelude\n  levelSelect/levelProgressTxt: 100%", GameRun.Run(data, Menu, "show"));
		}
	}
}
