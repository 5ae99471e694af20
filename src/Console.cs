/*
 * Collects Unity log messages into a bounded list and shows the newest of them as coloured,
 * numbered labels in a scrollable window with a bar of control buttons. HandleLog stores each
 * message and raises a flag. Update rebuilds the labels at most once per frame, and only while
 * PMLogger.DEBUG is set. While drawing, each label's vertical offset is recorded so that search,
 * auto-scroll and find-scrolling can jump to a line. Sending logs opens a PluginManager popup
 * whose click event comes back to SendDebugButtonClicked, which composes a text mail or attaches a
 * saved RTF file. Static wrappers reach the live component through Instance to redo layout after
 * orientation changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using RTF;
using PM.Utils;

public class Console : MonoBehaviour {

	/// <summary>
	/// Reported in the window title, the mail body and the sending log line.
	/// </summary>
	public static readonly System.Version version = new System.Version(2, 4, 2);
	
	/// <summary>
	/// Set to true in Start, so other code can check that a console has started.
	/// </summary>
	public static bool isInstance = false;
	/// <summary>
	/// Assigned in Awake; the static wrappers do nothing while it is still null.
	/// </summary>
	private static Console Instance;

	#region SIZE AND POSITION - TABLICE
	// margines dla okna
	private const int 	windowMargin								= 20;
	// rozmiar stosu przechowującego logi
	private const int 	msgStorageLimit							= 800;
	// maksymalna liczba logów wyświetlana w scrollu
	private const int 	msgDisplayLimit							= 400;
	// limit znaków na etykietę
	private const int 	labelCapacityLimit					= 8192;
	// jaką wysokość ma mieć przycisk jako stosunek wysokości ekranu
	// do tej wielkości dodawana jest też wielkość slidera i marginesy
	// może być 0.05f - 0.15f
	private const float buttonHeightRatio						= 0.065f;
	/// <summary>
	/// Debug button height as a fraction of screen height, used by CalculateDebugRects.
	/// </summary>
	private const float debugButtonHeightRatio			= 0.075f;

	#endregion

	#region POPUP SENDING LOG - TEXT
	/// <summary>
	/// These strings double as case labels in SendDebugButtonClicked, so the popup must return
	/// exactly these texts; the Cancel text ends the process without sending.
	/// </summary>
	private const string sendDebugButtonText						= "Mail text",
											 sendDebugButtonRtf						= "RTF attachment",
											 sendDebugButtonCancel					= "Cancel";
	/// <summary>
	/// Filled in by SendDebugInAttachment as the temporary cache path followed by PMLogs and a
	/// separator.
	/// </summary>
	private 			string logsDirPath;
	#endregion

	#region ZMIENNE - POSITION AND SIZE
	/// <summary>
	/// Entry i is the top offset of label i inside the scroll view, and entry i+1 is that offset
	/// plus the label height plus 4; it is sized to messagesToDisplay, or one more after Update.
	/// </summary>
	private 			float[] linePositionInScroll;
	// buttons
	private 			Rect rectDebug;
	/// <summary>
	/// Two candidate placements computed by CalculateDebugRects; AutoAdjustDebugButton copies one
	/// of them into rectDebug.
	/// </summary>
	private 			Rect rectDebugTopCenter;
	private 			Rect rectDebugTopRight;
	#endregion
	/// <summary>
	/// Orientation the layout was last computed for; Update compares it with Screen.orientation to
	/// trigger a recalculation.
	/// </summary>
	private 			ScreenOrientation orientation;
	private 			bool isTesterGUIShown = false;
	/// <summary>
	/// True from SendDebugToMail until FinishSendLogProcess; while it is false, popup clicks only
	/// end the process.
	/// </summary>
	private 			bool sendLogProcess = false;
	/// <summary>
	/// Keeps Update from starting another recalculation while a coroutine is still waiting for
	/// frames.
	/// </summary>
	private 			bool screenRecalculating = false;
	/// <summary>
	/// Ensures the DEBUG_LIMIT parameter is read only once.
	/// </summary>
	private 			bool haveLimit;
	/// <summary>
	/// dispStartIndex and dispEndIndex bound the slice of messageStorage that the labels show;
	/// scrollSpeed is later reset to twice buttonHeight in PrepareStyles.
	/// </summary>
	private 			int dispStartIndex,
											dispEndIndex,
											scrollSpeed						= 30,
											screenWidth						= Screen.width,
											screenHeight					= Screen.height;
	/// <summary>
	/// Index of the last filled label after a rebuild, or -1 when there is none; IsNearEnd reads
	/// it.
	/// </summary>
	private 			int lastLabelIndex			 					= -1;
	private 			Vector2 scrollPos;

	// show - Console used inside code, collapse - jak na konsoli w unity
	private 			bool show, collapse;
	// enable touch - wszystko oprócz GUI Console zablokowane
	private 			bool enableTouch,
											// nie pokazywać teraz pisania logów bo nie ma nowych wiadomości
											continueLogging				= true,
											stylesPrepared				= false,
											newMessageReceived		= false,
											scrollToEndAfterRebuild = false,
											intelligentAutoScroll		= true;

	#region POZYCJA, KOLORY I WIELKOŚĆ SCROLLBARA
	/// <summary>
	/// Computed in PrepareStyles, then applied both to the scrollbar style and, during drawing, to
	/// the skin thumb.
	/// </summary>
	private				int scrollbarWidth							= 0;
	private				Color windowColor			= new Color(16f/255f, 50f/255f, 54f/255f),		// tło okna GUI
												scrollColor			= new Color(0f, 0.5f, 0.5f),									// kolor slidera scrolla
												highlightColor	= Color.cyan;																	// podświetlenie koloru textu po find
	private 			float scrollbarWidthRatio						= 0.036f;
	#endregion
	/// <summary>
	/// Initial value only; PrepareStyles recomputes it from the same ratio.
	/// </summary>
	private 			int buttonHeight										= PMUtils.GetPixelHeight(buttonHeightRatio);
	/// <summary>
	/// The screen inset by windowMargin on every side, e.g. 1080x1920 gives x 20, y 20, 1040x1880.
	/// </summary>
	private				Rect windowRect											= new Rect(windowMargin, windowMargin, Screen.width - 2 * windowMargin, Screen.height - 2 * windowMargin);

	#region STYLES
	private 			GUIStyle buttonStyle,
											 labelStyle,
											 textFieldStyle,
											 toggleStyle,
											 windowStyle,
											 scrollbarStyle;
	#endregion
	#region Etykiety
	/// <summary>
	/// Prepared labels filled from index 0, where the first null marks the end; Start replaces this
	/// two-slot array with one of messagesToDisplay slots.
	/// </summary>
	private GUIContent[] labelText = new GUIContent[2];
	private GUIContent 	 clearLabel													= new GUIContent("Clear", "Clear the contents of the console."),
											 collapseLabel											= new GUIContent("Collapse", "Hide repeated messages.");
	#endregion

	#region TEATY PRZYCISKÓW
	/// <summary>
	/// stringConsoleTitle is overwritten in Start with the console and PM versions.
	/// </summary>
	private string stringDebug									= "DEBUG",
								 stringClose												= "Hide",
								 stringScrollUp											= "Up",
								 stringScrollDown										= "Down",
								 stringLogLevel											= "Log",
								 stringLogNumber										= "Log",
								 stringPause												= "Pause",
								 stringUnPause											= "Unpause",
								 stringDisableTouch									= "Disable Touch",
								 stringEnableTouch									= "Enable Touch",
								 stringStopLog											= "Stop Log",
								 stringStartLog											= "Start Log",
								 stringMail													= "Send Log",
								 stringFindNext											= "Find Next",
								 stringFindPrevious									= "Find Prev",
								 stringConsoleTitle									= "Console";
	#endregion

	private int windowId																= 12345;
	/// <summary>
	/// Label index of the current search hit, or -1; Find Next and Find Prev start one after or one
	/// before it, and DisplayLogLines highlights it.
	/// </summary>
	private int lastFound																= -1;

	#region HELPERS
	private string				findText										= "Plugin";
	private const string PM_VERSION											= "2.60.0";
	private string pmVersion													= PM_VERSION;

	/// <summary>
	/// Kept to at most msgStorageLimit entries by HandleLog, which drops the oldest first.
	/// </summary>
	private List<ConsoleMessage> messageStorage							= new List<ConsoleMessage>();
	
	/// <summary>
	/// AdjustNumberOfMessagesToDisplay clamps this value, but Update may replace it with the
	/// DEBUG_LIMIT parameter without clamping.
	/// </summary>
	private int					messagesToDisplay								= 200;
	#endregion
	
	/// <summary>
	/// One log callback, or one chunk of a long message, as passed to HandleLog.
	/// </summary>
	public struct ConsoleMessage {
		public readonly string 	message;
		public readonly string 	stackTrace;
		public readonly LogType type;
		public ConsoleMessage(string message, string stackTrace, LogType type) {
			this.message 		= message;
			this.stackTrace	= stackTrace;
			this.type				= type;
		}
	}

	/// <summary>
	/// continueLogging mirrors the subscription so the bottom bar shows Stop Log or Start Log.
	/// </summary>
	void OnEnable() {
		Application.logMessageReceived += HandleLog;
		continueLogging = true;
	}

	void OnDisable() {
		Application.logMessageReceived -= HandleLog;
		continueLogging = false;
	}
	
	void Awake() {
		Instance = this;
		AutoAdjustDebugButton(isTesterGUIShown);
	}

	// Use this for initialization
	void Start () {
		// Stores the starting screen state so that Update only reacts to later orientation
		// changes.
		orientation = Screen.orientation;
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		stringConsoleTitle = "Console v. " + version + ". PM v. " + pmVersion;
		isInstance = true;
		AdjustNumberOfMessagesToDisplay();
	}
	
	// Update is called once per frame
	void Update () {
		// Without DEBUG, no limit is read, no layout is recalculated and no labels are rebuilt.
		if (!PMLogger.DEBUG) {
			return;
		}

		// Runs once, when the plugin manager is ready; if the parameter does not parse, the
		// current count is kept, but both arrays are still recreated and a rebuild is requested.
		if (!haveLimit && PluginManager.IsPluginManagerReady) {
			haveLimit = true;
			int limit;
			if (int.TryParse(PluginManager.GetLocalParameter("DEBUG_LIMIT"), out limit)) {
				messagesToDisplay = limit;
			}
			// The extra slot lets SaveLinePosition store the bottom of the last label.
			linePositionInScroll = new float[messagesToDisplay+1];
			labelText = new GUIContent[messagesToDisplay];
			newMessageReceived = true;
		}
		if (!screenRecalculating && orientation != Screen.orientation) {
			RecalculateScreen();
		}

		// However many messages arrived this frame, the labels are rebuilt only once.
		if (newMessageReceived) {
			RebuildGUILogLabels();
			newMessageReceived = false;
		}
	}

	#region COORDINATOR - recalculateScreen, autoAdjust
	public static void RecalculateScreenSize() {
		if (Instance != null)
			Instance.RecalculateScreen();
	}

	/// <summary>
	/// Zmienia wielkość debug buttona i pozycję w zależności czy tester też jest uruchomiony.
	/// </summary>
	/// <param name="isTesterGUIShown">If set to <c>true</c> is tester GU ishown. gdy tester GUI pokazany na prawo inaczej scentrowany</param>
	public static void ChangeDebugButtonPosition(bool isTesterGUIShown) {
		if (Instance != null)
			Instance.AutoAdjustDebugButton(isTesterGUIShown);
	}

	/// <summary>
	/// Only writes a log line; no console state changes here.
	/// </summary>
	void ShowConsole() {
		Debug.Log("CAN'T SHOW CONSOLE! OnGUI disabled!!! Add define: PM_USE_ON_GUI");
	}

	/// <summary>
	/// If the orientation changed while the window was open, rects are rebuilt at once; touch is
	/// given back to the app if the console had disabled it.
	/// </summary>
	void HideConsole() {
		show = false;
		if (orientation != Screen.orientation) {
			RecalculateScreenRects();
		}
		if (!enableTouch) {
			EnableTouch();
		}
	}

	void RecalculateScreen() {
		screenRecalculating = true;
		StartCoroutine(RecalculateScreenCoroutine());
	}

	/// <summary>
	/// Waits three end-of-frame points before reading the screen size, then applies it.
	/// </summary>
	System.Collections.IEnumerator RecalculateScreenCoroutine() {
		WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
		yield return endOfFrame;
		yield return endOfFrame;
		yield return endOfFrame;
		RecalculateScreenRects();
	}

	void RecalculateScreenRects() {
		orientation = Screen.orientation;
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		// Marks the styles to be built again for the new size; PrepareStyles sets the flag back.
		stylesPrepared = false;
		windowRect = new Rect(windowMargin, windowMargin, screenWidth - 2 * windowMargin, screenHeight - 2 * windowMargin);
		AutoAdjustDebugButton(isTesterGUIShown);
		if (PMLogger.DEBUG) {
			PMLogger.Log("RecalculateScreenRects - window: " + windowRect + ". Screen: " + screenWidth + "x" + screenHeight + ". Rect debug TR: " + rectDebugTopRight, PMLogLevel.NORMAL, this);
		}

		// Cleared last so that Update may start another recalculation.
		screenRecalculating = false;
	}

	void CalculateDebugRects() {
		// E.g. at 1000x2000 the centred rect is x 428.6, width 142.9, and the right rect is x 830,
		// width 170; both are 150 high.
		rectDebugTopCenter = new Rect(3f/7f*Screen.width, 0, Screen.width / 7f, debugButtonHeightRatio * Screen.height);
		rectDebugTopRight = new Rect(0.83f*Screen.width, 0, 0.17f*Screen.width, debugButtonHeightRatio*Screen.height);
	}

	void AutoAdjustDebugButton(bool isTesterGUIShown) {
		this.isTesterGUIShown = isTesterGUIShown;
		CalculateDebugRects();
		if (isTesterGUIShown) {
			rectDebug = rectDebugTopRight;
		}
		else {
			rectDebug = rectDebugTopCenter;
		}
	}
	#endregion

	#region ACTIONS - BUTTONS CLICKED
	/// <summary>
	/// If the popup throws, the text mail is sent straight away, and the subscription is removed
	/// through FinishSendLogProcess.
	/// </summary>
	void SendDebugToMail() {
		string[] options = new string[] {
			sendDebugButtonText,
			sendDebugButtonRtf
		};
		HideConsole();
		sendLogProcess = true;
		PluginManager.PopupButtonClickEvent += SendDebugButtonClicked;
		try {
			PluginManager.ShowPopup("Send debug to mail", "Choose method", options);
		}
		catch (Exception e) {
			PMLogger.LogWarning("CAN'T SHOW POPUP! Sending text. Exception: " + e.ToString(), this);
			SendDebugButtonClicked(sendDebugButtonText);
		}
	}

	void SendDebugButtonClicked(string button)  {
		// Every early exit also goes through FinishSendLogProcess, which removes the event
		// subscription.
		if (!sendLogProcess || string.IsNullOrEmpty(button) || sendDebugButtonCancel.Equals(button)) {
			FinishSendLogProcess();
			return;
		}
		string emailAddress = "debug.logs@mail.example";
		// The subject is built before .rtf is appended, so only the file name carries the
		// extension.
		string fileName = "PMDebugLog_" + PMNativeUtils.GetBundleIdentifier();
		string subject = fileName + " - PM v. " + PM_VERSION;
		fileName += ".rtf";

		// Any string other than the two options is only logged.
		switch (button) {
			case sendDebugButtonText:
				SendDebugInText(subject, emailAddress, messageStorage);
				break;
			case sendDebugButtonRtf:
				// If the attachment path throws, the same log goes out as a text mail instead.
				try {
					SendDebugInAttachment(subject, emailAddress, fileName, messageStorage);
				}
				catch (Exception e) {
					PMLogger.LogWarning("CAN'T SEND ATTACHMENT! Sending text. Exception: " + e.ToString());
					SendDebugInText(subject, emailAddress, messageStorage);
				}
				break;
			default:
				if (PMLogger.DEBUG) {
					PMLogger.Log("Button " + button + " is UNKNOWN!", this);
				}
				break;
		}
		FinishSendLogProcess();
	}

	void ShowSendingInfo(string emailAddress) {
		if (PMLogger.DEBUG) {
			PMLogger.Log("Sending: " + messageStorage.Count + " messages to " + emailAddress + ". Console v. " + version + ". PM v. " + PM_VERSION, PMLogLevel.HIGH, this);
		}
	}

	/// <summary>
	/// Unsubscribing here stops later popups from other code from reaching SendDebugButtonClicked.
	/// </summary>
	void FinishSendLogProcess() {
			sendLogProcess = false;
			PluginManager.PopupButtonClickEvent -= SendDebugButtonClicked;
			ShowConsole();
	}

	/// <summary>
	/// Opens the mail view with log text inside.
	/// </summary>
	/// <param name="subject">Subject.</param>
	/// <param name="emailAddress">Email address.</param>
	/// <param name="fullLog">Full log.</param>
	void SendDebugInText(string subject, string emailAddress, List<ConsoleMessage> fullLog) {
		ShowSendingInfo(emailAddress);
		var body = new StringBuilder(subject + ". Console v. " + version);
		body.AppendLine();
		// The count comes from messageStorage, while the loop walks fullLog; every shown caller
		// passes messageStorage.
		body.AppendLine("Debug has: " + messageStorage.Count + " messages. Time created: " + System.DateTime.Now);
		body.AppendLine();
		body.AppendLine();

		// Each line carries the message's position in the list; stack traces are left out of the
		// body.
		for (int i = 0; i < fullLog.Count; i++) {
			body.AppendLine("[" + i + "] " + fullLog[i].message);
		}

		PluginManager.ShowMailComposer(emailAddress, subject, body.ToString(), false);
	}

	/// <summary>
	/// Sends log in attachment with folow message:
	/// Debug has: 64 messages. Time created: 3.2.2015 11:12:07<br />
	/// File: 'PMDebugLog_1234.rtf' - is in attachment <br />
	/// </summary>
	/// <param name="subject">Subject.</param>
	/// <param name="emailAddress">Email address.</param>
	/// <param name="fileName">File name.</param>
	/// <param name="fullLog">Full log.</param>
	void SendDebugInAttachment(string subject, string emailAddress, string fileName, List<ConsoleMessage> fullLog) {
		ShowSendingInfo(emailAddress);
		logsDirPath = PMUtils.TemporaryCachePath + PMUtils.DirSeparator + "PMLogs" + PMUtils.DirSeparator;
		string filePath = Path.Combine(logsDirPath, fileName);
		var messageText = "Debug has: " + messageStorage.Count + " messages. Time created: " + System.DateTime.Now;

		if (PMLogger.DEBUG) {
			PMLogger.Log("SendDebugInAttachment: " + filePath, PMLogLevel.LOW, this);
		}

		// The directory is created before the RTF tool writes into it.
		if (!Directory.Exists(logsDirPath)) {
			Directory.CreateDirectory(logsDirPath);
		}
		PMRTFTool.SaveLogToRTF(logsDirPath, fileName, fullLog, subject + ". Console v. " + version, messageText);
		// A missing file only logs a warning, and the mail composer is still opened with that
		// path.
		if (!File.Exists(filePath)) {
			PMLogger.LogWarning("FILE DOESN'T EXIST! " + filePath, this);
		}

		PluginManager.ShowMailComposerWithAttachment(filePath, "application/rtf", fileName, emailAddress, subject, messageText + "\nFile: '" + fileName + "' - is in attachment.", false);
	}

	/// <summary>
	/// The match ignores case because both the query and each label are upper-cased; the search
	/// starts just after the current hit.
	/// </summary>
	int FindNext(string text) {
		if (string.IsNullOrEmpty(text))
			return -1;

		int searchIndex = lastFound + 1;
		text = text.ToUpper();

		return FindNextMatchingEntry(text, searchIndex);
	}

	int FindPrevious(string text) {
		if (string.IsNullOrEmpty(text))
			return -1;

		int searchIndex = lastFound - 1;
		text = text.ToUpper();

		return FindPreviousMatchingEntry(text, searchIndex);
	}
	
	/// <summary>
	/// Scans labels upward from searchIndex, stopping at the first null slot or at the end of
	/// either list. On a miss it clears lastFound and, unless it already started at 0, retries once
	/// from 0, so the search wraps around. For example, with lastFound 5 and the only match at 2,
	/// labels 6 and up fail and the retry from 0 returns 2. The result is a label index, or -1.
	/// </summary>
	int FindNextMatchingEntry(string text, int searchIndex) {
		int i = searchIndex;
		bool isFound = false;
		try {
			for (; i < labelText.Length && i < messageStorage.Count; i++) {
				if (labelText[i] == null)
					break;
				if (labelText[i].text.ToUpper().Contains(text)) {
					isFound = true;
					break;
				}
			}
		}
		catch (Exception e) {
			PMLogger.LogWarning("Exception: " + e.ToString(), this);
			PMLogger.LogWarning("Index: " + i + ", labelText.Length: " + labelText.Length + ", obj: " + labelText[i], this);
		}

		if (!isFound) {
			i = -1;
			this.lastFound = -1;
			if (searchIndex > 0)
				return FindNextMatchingEntry(text, 0);
		}
		return i;
	}


	/// <summary>
	/// Scans downward and skips null slots. On a miss it restarts once from the top of labelText,
	/// unless the start was already at the top, so the search wraps. For example, with lastFound 2
	/// and the only match at 7, labels 1 and 0 fail and the restart from the last slot finds 7. A
	/// start of -1 or -2, from lastFound 0 or -1, skips the loop and goes straight to the restart.
	/// </summary>
	int FindPreviousMatchingEntry(string text, int searchIndex) {
		if (searchIndex > messageStorage.Count) {
			searchIndex = messageStorage.Count-1;
		}
		int i = searchIndex;
		bool isFound = false;
		try {
			for (; i >= 0; i--) {
				if (labelText[i] == null) {
					continue;
				}
				if (labelText[i].text.ToUpper().Contains(text)) {
					isFound = true;
					break;
				}
			}
		}
		catch (Exception e) {
			PMLogger.LogWarning("Exception: " + e.ToString(), this);
			PMLogger.LogWarning("Index: " + i + ", labelText.Length: " + labelText.Length + ", obj: " + labelText[i], this);
		}

		if (!isFound && searchIndex < labelText.Length - 1 && searchIndex < messageStorage.Count-1)
			return FindPreviousMatchingEntry(text, labelText.Length - 1);

		return i;
	}
	#endregion
	
	/// <summary>
	/// The skin's thumb width is global, so the previous value is saved and then restored after
	/// drawing. DragWindow comes after the controls so that they get input first.
	/// </summary>
	private void ConsoleWindow(int windowID) {
		var lastWidth = GUI.skin.verticalScrollbarThumb.fixedWidth;
		GUI.skin.verticalScrollbarThumb.fixedWidth = scrollbarWidth;
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUI.skin.horizontalScrollbar, scrollbarStyle);
		DisplayLogLines();
		GUILayout.EndScrollView();

		DisplayBottomSectionGUI();

		GUI.DragWindow();
		GUI.skin.verticalScrollbarThumb.fixedWidth = lastWidth;
	}

	/// <summary>
	/// Prepares grip UI at the bottom of console window.
	/// </summary>
	private void DisplayBottomSectionGUI() {
		// Builds two rows: search, level, count and Up on the first; close, collapse, pause,
		// touch, logging, send and Down on the second.
		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button(clearLabel, buttonStyle, GUILayout.Height(buttonHeight))) {
			ClearConsole();
		}

		if (GUILayout.Button(stringFindPrevious, buttonStyle, GUILayout.Height(buttonHeight))) {
			// Scrolling only happens on a hit; a miss leaves lastFound at -1.
			if (messageStorage.Count > 0) {
				lastFound = FindPrevious(findText);
				if (lastFound >= 0) {
					ScrollToFoundLine(lastFound);
				}
			}
		}

		findText = GUILayout.TextField(findText, textFieldStyle, GUILayout.Height(buttonHeight));

		if (GUILayout.Button(stringFindNext, buttonStyle, GUILayout.Height(buttonHeight))) {
			if (messageStorage.Count > 0) {
				lastFound = FindNext(findText);
				if (lastFound >= 0) {
					ScrollToFoundLine(lastFound);
				}					
			}
		}

		if (GUILayout.Button(stringLogLevel + " " + PMLogger.LogLevel, buttonStyle, GUILayout.Height(buttonHeight))) {
			ToggleLogLevel(PMLogger.LogLevel);
		}

		if (GUILayout.Button(stringLogNumber + " " + (messagesToDisplay), buttonStyle, GUILayout.Height(buttonHeight))) {
			ChangeNumberOfLoggedMessages();
		}

		// RepeatButton reports true on every frame it is held, so scrolling continues while it is
		// pressed.
		if (GUILayout.RepeatButton(stringScrollUp, buttonStyle, GUILayout.Width(0.1f*screenWidth), GUILayout.Height(buttonHeight))) {
			ScrollUp(scrollSpeed);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button(stringClose, buttonStyle, GUILayout.Height(buttonHeight))) {
			HideConsole();
		}
		// Collapse is applied while labels are built, so changing it requires a rebuild.
		bool result = GUILayout.Toggle(collapse, collapseLabel, toggleStyle, GUILayout.Height(buttonHeight));
		if (collapse != result) { // rebuild All logs
			collapse = result;
			RebuildGUILogLabels();
		}

		// At a time scale of 1 only Pause is drawn, at 0 only Unpause, and between the two both
		// can appear.
		if (Time.timeScale > 0 && GUILayout.Button(stringPause, buttonStyle, GUILayout.Height(buttonHeight))) {
			Time.timeScale = 0;
		} else if (Time.timeScale < 1 && GUILayout.Button(stringUnPause, buttonStyle, GUILayout.Height(buttonHeight))) {
			Time.timeScale = 1;
		}

		if (enableTouch) {
			if (GUILayout.Button(stringDisableTouch, buttonStyle, GUILayout.Height(buttonHeight))) {
				DisableTouch();
			}
		}
		else {
			if (GUILayout.Button(stringEnableTouch, buttonStyle, GUILayout.Height(buttonHeight))) {
				EnableTouch();
			}
		}

		if (continueLogging) {
			if (GUILayout.Button(stringStopLog, buttonStyle, GUILayout.Height(buttonHeight))) {
				StopLog();
			}
		} else {
			if (GUILayout.Button(stringStartLog, buttonStyle, GUILayout.Height(buttonHeight))) {
				StartLog();
			}
		}
		
		if (GUILayout.Button(stringMail, buttonStyle, GUILayout.Height(buttonHeight))) {
			SendDebugToMail();
		}

		if (GUILayout.RepeatButton(stringScrollDown, buttonStyle, GUILayout.Width(0.1f * screenWidth), GUILayout.Height(buttonHeight))) {
			ScrollDown(scrollSpeed);
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}
	#region GUI
	/// <summary>
	/// Checks IsNearEnd before adding, so the view follows new lines only if it was already at the
	/// bottom. Messages longer than labelCapacityLimit are split into chunks that share the stack
	/// trace and type; e.g. 20000 characters become 8192, 8192 and 3616. The list is then trimmed
	/// from the front to msgStorageLimit, and the label rebuild is left to Update.
	/// </summary>
	void HandleLog(string message, string stackTrace, LogType type) {
		if (PMLogger.DEBUG) { 
			if (intelligentAutoScroll) {
				scrollToEndAfterRebuild = IsNearEnd();
			}
			while (message.Length > labelCapacityLimit) {
				var partText = message.Substring(0, labelCapacityLimit);
				message = message.Substring(labelCapacityLimit);
				var msgPart = new ConsoleMessage(partText, stackTrace, type);
				messageStorage.Add(msgPart);
			}
			var msg = new ConsoleMessage(message, stackTrace, type);
			messageStorage.Add(msg);
		
			while (messageStorage.Count > msgStorageLimit) {
				messageStorage.RemoveAt(0);
			}

			newMessageReceived = true;
		}
	}

	/// <summary>
	/// Shows the last messagesToDisplay entries; e.g. with 800 stored and 200 to show, labels run
	/// from [600] to [799]. Errors and exceptions are red and bold, warnings yellow. With collapse
	/// on, a message equal to the one before it in storage is skipped and the remaining labels are
	/// packed together. Slots past the last label are nulled, so drawing and searching stop there.
	/// </summary>
	private void RebuildGUILogLabels() {
		if (messageStorage.Count <= messagesToDisplay) {
			dispStartIndex = 0;
			dispEndIndex = messageStorage.Count - 1; // offset bo indexof[] to count-1
		} else {
			dispStartIndex = messageStorage.Count - messagesToDisplay;
			dispEndIndex = messageStorage.Count - 1; // offset bo indexof[] to count-1
		}
		// lastLabelIndex is used as the next free slot while filling, then stepped back to the
		// last filled one.
		lastLabelIndex = 0;

		ConsoleMessage obj;
		string label;
		for (int i = 0; i + dispStartIndex <= dispEndIndex; i++) {
			obj = messageStorage[dispStartIndex + i];
			if (collapse && i > 0) {
				if (messageStorage[dispStartIndex + i - 1].message == obj.message) {
					continue;
				}
			}
			switch (obj.type) {
				case LogType.Error:
				case LogType.Exception:
					label = "<color=red><b>[" + (dispStartIndex + i) + "] " + obj.message + "</b></color>";
					break;
				case LogType.Warning:
					label = "<color=yellow>[" + (dispStartIndex + i) + "] " + obj.message + "</color>";
					break;
				default:
					label = "[" + (dispStartIndex + i) + "] " + obj.message;
					break;
			}
			labelText[lastLabelIndex++] = new GUIContent(label);
		}
		lastLabelIndex--;
		if (scrollToEndAfterRebuild) {
			ScrollToEnd();
			scrollToEndAfterRebuild = false;
		}
		for (int i = lastLabelIndex+1; i < labelText.Length; i++) {
			labelText[i] = null;
		}
	}
	#endregion



	/// <summary>
	/// Clamps the count to 200 on a device that fails IsGoodDevice(false), otherwise to 100 to 400;
	/// e.g. 500 becomes 400 and 50 becomes 100. The arrays are reallocated only when the size
	/// changes, and the flag makes Update rebuild the labels into them.
	/// </summary>
	private void AdjustNumberOfMessagesToDisplay() {
		if (!PluginManager.IsGoodDevice(false) && messagesToDisplay > 200) {
			messagesToDisplay = 200;
			if (PMLogger.DEBUG) {
				PMLogger.Log("Decrease messages displayed to " + messagesToDisplay + " to increase performance.", this);
			}
		} else if (messagesToDisplay > msgDisplayLimit) {
			messagesToDisplay = msgDisplayLimit;
		} else if (messagesToDisplay < 100) {
			messagesToDisplay = 100;
		}
		if (PMLogger.DEBUG) {
			PMLogger.Log("Messages displayed set: " + messagesToDisplay, this);
		}

		if (intelligentAutoScroll && IsNearEnd()) {
			scrollToEndAfterRebuild = true;
		}

		if (labelText == null || messagesToDisplay != labelText.Length) {
			labelText = new GUIContent[messagesToDisplay];
			linePositionInScroll = new float[messagesToDisplay];
		}

		newMessageReceived = true;
	}

	/// <summary>
	/// Reads GUI.skin, which Unity allows only during OnGUI, and sizes fonts, buttons and the
	/// scrollbar for the current screen.
	/// </summary>
	void PrepareStyles() {
		var fontSize = PMDeviceInfo.GetFontSizeForGUI();
		buttonHeight = PMUtils.GetPixelHeight(buttonHeightRatio);
		scrollSpeed = 2*buttonHeight;

		buttonStyle = PMUtils.CreateStyle(GUI.skin.button, fontSize);
		buttonStyle.wordWrap = true;
		textFieldStyle = PMUtils.CreateStyle(GUI.skin.textField, fontSize);
		textFieldStyle.wordWrap = true;
		labelStyle = PMUtils.CreateStyle(GUI.skin.label, fontSize);
		toggleStyle = PMUtils.CreateStyle(GUI.skin.toggle, fontSize);
		toggleStyle.wordWrap = true;
		windowStyle = PMUtils.CreateStyle(GUI.skin.window, windowColor, 0.85f, Color.white, fontSize);
		scrollbarStyle = new GUIStyle(GUI.skin.verticalScrollbar);
		scrollbarWidth = PMUtils.GetPixelWidth(scrollbarWidthRatio);
		// In portrait mode the scrollbar is twice as wide.
		if (Screen.width < Screen.height) {		// portrait
			scrollbarWidth *= 2;
		}
		scrollbarStyle.fixedWidth = scrollbarWidth;
		// A 1x1 texture in scrollColor serves as the scrollbar background.
		scrollbarStyle.normal.background = PMUtils.CreateColorTexture(1, 1, scrollColor);
		stylesPrepared = true;
	}

	/// <summary>
	/// Prepares zoom for debug messages. Adds 100 messages to display.
	/// </summary>
	private void ChangeNumberOfLoggedMessages() {
		messagesToDisplay += 100;
		if (messagesToDisplay > msgDisplayLimit) {
			messagesToDisplay = 100;
		}
		AdjustNumberOfMessagesToDisplay();
	}

	#region LOGIKA DEBUG CONSOLE
	/// <summary>
	/// Clears console of PM - removes all error messages logged by root application
	/// </summary>
	private void ClearConsole() {
		messageStorage.Clear();
		for (int i = 0; i < labelText.Length; i++) {
			labelText[i] = null;
		}
	}

	/// <summary>
	/// True when the view's top is within one visible height of the last label's top; e.g. last
	/// label at 3000, window 1880 high and buttons 100 give true above 1320. A position of 0 counts
	/// as not yet measured.
	/// </summary>
	private bool IsNearEnd() {
		if (0 <= lastLabelIndex && lastLabelIndex < linePositionInScroll.Length) {
			if (scrollPos.y > linePositionInScroll[lastLabelIndex] - (windowRect.height - 2 * buttonHeight) && linePositionInScroll[lastLabelIndex] > 0) {
				return true;
			}
		}
		return false;
	}

	#region SCROLLING
	/// <summary>
	/// Draws labels until the first null slot. Collapse here compares labels from the sixth
	/// character on, and a skipped label records no position.
	/// </summary>
	private void DisplayLogLines() {
		linePositionInScroll[0] = 0;
		for (int i = 0; i < labelText.Length; i++) {
			if (labelText[i] == null) {
				break;
			}
			if (collapse && i > 0) {
				if (labelText[i].text.Substring(5) == labelText[i - 1].text.Substring(5)) {
					continue;
				}
			}
			// The closing tags are inserted first so the opening insertion does not shift their
			// index; e.g. "[3] Plugin ready" with "plugin" gets tags at 10, then at 4.
			if (i == lastFound) {
				GUI.contentColor = highlightColor;
				var label = labelText[i].text;
				var indexOfFind = label.ToUpper().IndexOf(findText.ToUpper());
				if (indexOfFind >= 0) {
					label = label.Insert(indexOfFind + findText.Length, "</color></b>");
					label = label.Insert(indexOfFind, "<b><color=yellow>");
				}
				DisplayLogLine(label, i);
				GUI.contentColor = Color.white;
			} else {
				DisplayLogLine(i);
			}
		}
	}

	private void DisplayLogLine(string message, int lineIndex) {
		var label = new GUIContent(message);
		GUILayout.Label(label, labelStyle);
		SaveLinePosition(label, lineIndex);
	}

	private void DisplayLogLine(int lineIndex) {
		GUILayout.Label(labelText[lineIndex], labelStyle);
		SaveLinePosition(labelText[lineIndex], lineIndex);
	}

	/// <summary>
	/// Height is measured for the window's inner width; e.g. top 120 and height 36 give the next
	/// top 160, and a write past the array end is skipped.
	/// </summary>
	private void SaveLinePosition(GUIContent content, int lineIndex) {
		var height = labelStyle.CalcHeight(content, screenWidth-2*windowMargin);
		if (lineIndex+1 < linePositionInScroll.Length)
			linePositionInScroll[lineIndex + 1] = linePositionInScroll[lineIndex] + height + 4;
	}

	/// <summary>
	/// Makes scroll scroll UP by amount
	/// </summary>
	/// <param name="amount">Amount</param>
	private void ScrollUp(int amount) {
		if (scrollPos.y > 0) {
			scrollPos.y -= amount;
		}
	}

	/// <summary>
	/// Makes scroll scroll DOWN by amount
	/// </summary>
	/// <param name="amount">Amount</param>
	private void ScrollDown(int amount) {
		scrollPos.y += amount;
	}

	/// <summary>
	/// Makes scroll move towards the end of output log
	/// </summary>
	private void ScrollToEnd() {
		// Sets the target far past any content height to reach the bottom.
		scrollPos.y = float.MaxValue;
	}

	/// <summary>
	/// Uses the offset recorded when the label was last drawn.
	/// </summary>
	private void ScrollToFoundLine(int index) {
		scrollPos.y = linePositionInScroll[index];
	}
	#endregion

	void EnableTouch() {
		if (PMLogger.DEBUG) {
			PMLogger.Log("Enabling touch", this);
		}
		PlatformPluginManager.EnableTouchesforPMTesterGUI();
		enableTouch = true;
	}

	void DisableTouch() {
		if (PMLogger.DEBUG) {
			PMLogger.Log("Disabling touch", this);
		}
		PlatformPluginManager.DisableTouchesforPMTesterGUI();
		enableTouch = false;
	}

	/// <summary>
	/// Toggles the log level.
	/// </summary>
	/// <param name="level">Current log level.</param>
	private void ToggleLogLevel(PMLogLevel level) {
		if (level >= PMLogLevel.HIGHEST) {
			PMLogger.LogLevel = PMLogLevel.LOW;
		} else {
			PMLogger.LogLevel = level + 1;
		}
		PMLogger.Log("Log Level set to: " + PMLogger.LogLevel, PMLogLevel.HIGHEST, this);
	}

	/// <summary>
	/// The bar offers Start Log only while continueLogging is false, so each subscription is paired
	/// with a removal.
	/// </summary>
	void StartLog() {
		Application.logMessageReceived += HandleLog;
		continueLogging = true;
	}

	void StopLog() {
		Application.logMessageReceived -= HandleLog;
		continueLogging = false;
	}
	#endregion

}
