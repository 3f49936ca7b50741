/*
 * Runs the in-game HUD and menus of a racing scene. Start wires every touch widget to a handler.
 * Update then reads touch, keyboard and tilt input to steer and brake the player car, and
 * refreshes the speed, gear, countdown, timer and multiplayer result labels from GameManager. Menu
 * visibility follows GameManager state changes through OnModeChanged, which switches between the
 * driving HUD, the pause menu and the result screens. Restart, quit and garage actions either run
 * at once or go through one shared confirmation dialog, whose pending action is kept in
 * confirmQuitType. Each scene change goes through LoadScene, which stores the async load so that
 * Update only draws the progress bar from then on.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Instance points at whichever component ran Awake last, so other scripts can reach the HUD
/// without a reference.
/// </summary>
public class GuiInGame : MonoBehaviour
{
	/// <summary>
	/// The action the shared confirmation dialog runs when OK is touched. None means no dialog is
	/// pending, so OK then does nothing.
	/// </summary>
	private enum ConfirmQuitType
	{
		None,
		Restart,
		QuitToGarage,
		QuitGame,
	};
	
	public GameObject loadingMenu;
	public GameObject gameMenu;
	public GameObject gamePausedMenu;
	public GameObject mainMenuRoot;
	public GameObject inGameRoot;
	
	public UISprite loadingMenuLoadingImage;
	public UISprite loadingMenuLoadingImageBackground;
	
	public UILabel speedLabel;
	public UILabel gearLabel;
	public UILabel countdownLabel;
	public UILabel startHintLabel;
	public UILabel waitingForOpponentLabel;
	public UILabel timeLabel;
	
	public GameObject timeLabelRoot;
	public UILabel challengeRemainingTimeLabel;
	public UILabel distanceLabel;
	
	public UILabel challengeHUDLabel;
	
	public UIWidget steerLeftTouch;
	public UIWidget steerRightTouch;
	public UIWidget brakeTouch;
	public UIWidget cameraTouch;
	public UIWidget pauseTouch;
	public UIWidget resetTouch;
	public UIWidget steerLeftWidget;
	public UIWidget steerRightWidget;
	public UIWidget brakeWidgetLeft;
	public UIWidget brakeWidgetRight;
	public Indicator indicator;
	public UITweener headingLabelLeftTweener;
	public UITweener headingLabelRightTweener;
	
	public UIWidget gamePausedContinueButtonTouch;
	public UILabel gamePausedContinueLabel;
	public UIWidget gamePausedRestartButtonTouch;
	public UIWidget gamePausedQuitButtonTouch;
	public UIWidget optionsTouch;
	public UILabel gamePausedHeaderLabel;
	
	public UISprite soundButtonSprite;
	public UISprite soundOffSprite;
	public UISprite leaderboardButtonSprite;
	public UISprite achievementsButtonSprite;
	
	public GameObject confirmQuitMenu;
	public UILabel confirmQuitHeadingLabel;
	public UILabel confirmQuitTextLabel;
	public GameObject confirmQuitOkButton;
	public GameObject confirmQuitCancelButton;
	
	public GameObject gameResultMenu;
	public UILabel gameResultChallengeInfoLabel;
	public UILabel gameResultRoadLabel;
	public UILabel gameResultPlayerTimeLabel;
	public UILabel gameResultPlayerDistanceLabel;
	public UISprite gameResultChallengeInfoSprite;
	public UILabel gameResultPlayerLapsLabel;
	public UISprite gameResultShareButtonSprite;
	public UISprite gameResultGarageButtonSprite;
	public UISprite gameResultRetryButtonSprite;
	public UISprite gameResultNextChallengeSprite;
	
	public GameObject multiplayerResultsRoot;
	public UILabel multiplayerResultsPlaceLabel;
	public UISprite multiplayerResultsOpponentTimeImage;
	public UILabel multiplayerResultsMyTimeLabel;
	public UILabel multiplayerResultsMyLapsLabel;
	public UILabel multiplayerResultsMyNameLabel;
	public GameObject multiplayerResultsMyPlace;
	public UILabel multiplayerResultsWaitingLabel;
	public UISprite multiplayerResultsMyTimeImage;
	public UILabel multiplayerResultsOpponentTimeLabel;
	public UILabel multiplayerResultsOpponentLapsLabel;
	public UILabel multiplayerResultsOpponentNameLabel;
	public GameObject multiplayerResultsOpponentPlace;
	public UILabel multiplayerResultsStatusLabel;
	
	public UISprite multiplayerQuitButtonSprite;
	public UISprite multiplayerRematchButtonSprite;
	
	public GameObject optionsMenu;
	public UISprite controlSchemaSwitchButtonSprite;
	public UILabel controlSchemaSwitchButtonLabel;
	public UISprite optionsSoundButtonSprite;
	public UILabel optionsSoundLabel;
	public UISprite optionsCloseButtonSprite;
	
	public GameObject multiplayerEndingPopup;
	public UISprite multiplayerEndingButtonSprite;
	
	public AudioSource countdownAudioSource;
	public AudioSource goAudioSource;
	
	/// <summary>
	/// Pressed states are set by the forwarder callbacks and applied every frame in Update. Holding
	/// a widget therefore keeps steering or braking until its release reports false.
	/// </summary>
	private bool steerLeftDown;
	private bool steerRightDown;
	private bool brakeDown;
	private ConfirmQuitType confirmQuitType;
	/// <summary>
	/// Non-null once LoadScene has started a level load. From then on Update only animates the
	/// loading bar and skips all input and HUD work.
	/// </summary>
	private AsyncOperation asyncLoading;
	/// <summary>
	/// True while TakeScreenShotAndSend runs, so a second share touch cannot start another capture.
	/// </summary>
	private bool prepareScreenshot;
	/// <summary>
	/// Closing the loading menu is deferred to the first Update rather than done in Start.
	/// </summary>
	private bool firstUpdate = true;
	/// <summary>
	/// Colour restored to the remaining-time label while more than 5 seconds are left.
	/// </summary>
	private UnityEngine.Color32 speedLabelNormalColor = new UnityEngine.Color32 ( 255, 195, 0, 255 );
	/// <summary>
	/// Starts at -1 so the first non-negative countdown value always counts as a change and plays
	/// its sound.
	/// </summary>
	private int lastCountDownValue = -1;
	/// <summary>
	/// Tilt is smoothed twice: a window of 9 raw accelerometer samples, then a window of 6
	/// processed steer values in HandleTilt.
	/// </summary>
	private MovingAverage tiltX = new MovingAverage ( 9 );
	private MovingAverage headingTilt = new MovingAverage ( 6 );
	
	public static GuiInGame Instance
	{
		get; private set;
	}
	
	void Awake ()
	{
		// Set in Awake rather than Start so Instance is ready before other scripts' Start methods
		// run.
		Instance = this;
	}
	
	void Start ()
	{	
		// Each handler receives a bool from GuiEventForwarder; the handlers below treat true as a
		// press.
		steerLeftTouch.GetComponent<GuiEventForwarder>().register ( OnSteerLeftChanged );
		steerRightTouch.GetComponent<GuiEventForwarder>().register ( OnSteerRightChanged );
		brakeTouch.GetComponent<GuiEventForwarder>().register ( OnBrakeChanged );
		pauseTouch.GetComponent<GuiEventForwarder>().register ( OnPauseTouched );
		cameraTouch.GetComponent<GuiEventForwarder>().register ( OnCameraTouched );
		resetTouch.GetComponent<GuiEventForwarder>().register ( OnResetTouched );
		gamePausedContinueButtonTouch.GetComponent<GuiEventForwarder>().register ( OnContinueTouched );
		gamePausedRestartButtonTouch.GetComponent<GuiEventForwarder>().register ( OnRestartTouched );
		gamePausedQuitButtonTouch.GetComponent<GuiEventForwarder>().register ( OnQuitTouched );
		optionsTouch.GetComponent<GuiEventForwarder>().register ( OnOptionsTouched );
		controlSchemaSwitchButtonSprite.GetComponent<GuiEventForwarder>().register ( OnControlSchemaSwitchTouched );
		optionsSoundButtonSprite.GetComponent<GuiEventForwarder>().register ( OnOptionsSoundTouched );
		optionsCloseButtonSprite.GetComponent<GuiEventForwarder>().register ( OnOptionsCloseTouched );
		soundButtonSprite.GetComponent<GuiEventForwarder>().register ( OnSoundTouched );
		
		// The leaderboard and achievements buttons are optional and only registered when assigned.
		if ( null != leaderboardButtonSprite )
		{
			leaderboardButtonSprite.GetComponent<GuiEventForwarder>().register ( OnLeaderboardTouched );
		}
		if ( null != achievementsButtonSprite )
		{
			achievementsButtonSprite.GetComponent<GuiEventForwarder>().register ( OnAchievementsTouched );
		}
		
		confirmQuitOkButton.GetComponent<GuiEventForwarder>().register ( OnConfirmQuitTouched );
		confirmQuitCancelButton.GetComponent<GuiEventForwarder>().register ( OnCancelQuitTouched );
		
		gameResultShareButtonSprite.GetComponent<GuiEventForwarder>().register ( OnShareTouched );
		gameResultGarageButtonSprite.GetComponent<GuiEventForwarder>().register ( OnResultGarageTouched );
		gameResultRetryButtonSprite.GetComponent<GuiEventForwarder>().register ( OnResultRetryTouched );
		gameResultNextChallengeSprite.GetComponent<GuiEventForwarder>().register ( OnNextChallengeTouched );
		
		// games
		multiplayerQuitButtonSprite.GetComponent<GuiEventForwarder>().register ( OnMultiplayerQuitTouched );
		multiplayerRematchButtonSprite.GetComponent<GuiEventForwarder>().register ( OnRematchTouched );
		multiplayerEndingButtonSprite.GetComponent<GuiEventForwarder>().register ( OnMultiplayerEndingTouched );
		
		// Menu and result screens are driven from this event rather than polled in Update.
		GameManager.Instance.m_onGameStateChanged += OnModeChanged;
		
		// The elapsed-time label is hidden in Time mode.
		timeLabel.gameObject.SetActive( !( GameManager.Mode == GameManager.GameMode.Time ) );
		
		timeLabelRoot.gameObject.SetActive ( false );
		gameResultMenu.SetActive(false);
		gameResultNextChallengeSprite.gameObject.SetActive(false);
		waitingForOpponentLabel.gameObject.SetActive(false);
		
		AdmobHandler.Hide();
		
		if ( GameManager.Mode == GameManager.GameMode.Challenge && null != ChallengeManager.CurrentChallenge )
		{
			challengeHUDLabel.gameObject.SetActive ( true );
			challengeHUDLabel.text = ChallengeManager.CurrentChallenge.Message;
		}
		else
		{
			challengeHUDLabel.gameObject.SetActive ( false );
		}
		
		// Free mode is treated as the main menu, so mainMenuRoot is shown in place of the in-game
		// HUD.
		bool isMainMenu = (GameManager.Mode == GameManager.GameMode.Free);
		mainMenuRoot.SetActive ( isMainMenu );
		inGameRoot.SetActive ( !isMainMenu );
		
		gamePausedHeaderLabel.gameObject.SetActive(false);
		
		// The stored volume is reduced to on or off. Above 0.5 plays at full volume, and 0.5 or
		// less mutes, so a stored 0.5 starts muted.
		if ( Registry.SoundVolume > 0.5f )
		{
			AudioListener.volume = 1.0f;
		}
		else
		{
			AudioListener.volume = 0.0f;
		}
		
		UpdateSoundToggle();
		
		// The camera-change widget is hidden in Network mode.
		if ( GameManager.Mode == GameManager.GameMode.Network )
		{
			cameraTouch.gameObject.SetActive(false);
		}
		
		// Both network events are removed again in OnDestroy.
		if ( NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.PeersConnected += OnUserJoined;
			NetworkUtils.Instance.PlayerLeft += OnUserLeft;
		}
		
		UpdateControlSchemaSwitch();
	}
	
	private void OnUserJoined ( string[] participantIds )
	{
		// Once peers connect, the leave-match popup gets its button.
		multiplayerEndingButtonSprite.gameObject.SetActive(true);
	}
	
	void OnUserLeft( Network.RoomPlayer user )
	{
		// Without a ready opponent CheckRematch can never restart, so the rematch button is
		// hidden.
		multiplayerResultsStatusLabel.text = "Opponent left the race";
		multiplayerRematchButtonSprite.gameObject.SetActive(false);
	}
	
	void OnDestroy()
	{
		if ( NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.PeersConnected -= OnUserJoined;
			NetworkUtils.Instance.PlayerLeft -= OnUserLeft;
		}
	}

	/// <summary>
	/// Hides the loading bar. In Free mode it also opens the paused menu, which serves as the main
	/// menu here, and plays the heading tweens forward.
	/// </summary>
	void CloseLoadingMenu ()
	{
		loadingMenuLoadingImage.gameObject.SetActive(false);
		loadingMenuLoadingImageBackground.gameObject.SetActive(false);
		
		if ( GameManager.Mode == GameManager.GameMode.Free )
		{
			gameMenu.SetActive(false);
			gamePausedMenu.SetActive(true);
			headingLabelLeftTweener.PlayForward();
			headingLabelRightTweener.PlayForward();
		}
	}
	
	void Update ()
	{
		// Runs once, on the first frame after the scene starts.
		if ( firstUpdate )
		{
			firstUpdate = false;
			CloseLoadingMenu();
		}
		
		if ( null != asyncLoading )
		{
			float barWidth = 1280.0f;
			// Adds 0.05 to the load progress and places the bar from its left edge. For example, a
			// progress of 0.45 becomes 0.5, which puts the image at -640 + 640 = 0 and gives the
			// background a width of 640.
			float progress = asyncLoading.progress + 0.05f;
			loadingMenuLoadingImage.transform.localPosition = new Vector3 ( -barWidth/2.0f + barWidth*progress, loadingMenuLoadingImageBackground.transform.localPosition.y, loadingMenuLoadingImageBackground.transform.localPosition.z );
			loadingMenuLoadingImageBackground.width = (int)(barWidth*progress);
			// While a load is pending, nothing below runs.
			return;
		}
		
		// The rematch check runs before input, so a ready pair restarts before any further driving
		// input.
		CheckRematch();
		HandleInput();
		
		// Touch steering is applied every frame while a widget is held, and the widget is greyed
		// out as feedback.
		if ( Registry.CurControlSchema == Registry.ControlSchema.Touch )
		{
			if ( steerLeftDown )
			{
				GameManager.Instance.m_playerCar.SteerLeft();
				steerLeftWidget.color = Color.gray;
			}
			else
			{
				steerLeftWidget.color = Color.white;
			}
		
			if ( steerRightDown )
			{
				GameManager.Instance.m_playerCar.SteerRight();
				steerRightWidget.color = Color.gray;
			}
			else
			{
				steerRightWidget.color = Color.white;
			}
		}
		else if ( Registry.CurControlSchema == Registry.ControlSchema.TiltZTilt )
		{
			HandleTilt ();
		}
		
		// Braking comes from the touch widgets under either control schema.
		if ( brakeDown )
		{
			GameManager.Instance.m_playerCar.Brake();
			brakeWidgetLeft.color = Color.gray;
			brakeWidgetRight.color = Color.gray;
		}
		else
		{
			brakeWidgetLeft.color = Color.white;
			brakeWidgetRight.color = Color.white;
		}
		
		UpdateVehicleInfo();
		
		if ( GameManager.Instance.State == GameManager.GameState.Start )
		{
			// The countdown is shown every frame in the Start state. In Network mode it stays
			// hidden until the match is ready.
			countdownLabel.text = GameManager.Instance.CountDownValue.ToString();
			if ( GameManager.Mode == GameManager.GameMode.Network )
			{
				countdownLabel.gameObject.SetActive ( NetworkUtils.IsMatchReady );
			}
			else
			{
				countdownLabel.gameObject.SetActive ( true );
			}
		}
		else
		{
			countdownLabel.gameObject.SetActive ( false );
			// After the countdown, the timer root is shown in Time mode, or in Challenge mode when
			// the current challenge has a positive time limit. It is hidden once the race ends.
			timeLabelRoot.SetActive ( ( GameManager.Mode == GameManager.GameMode.Time
			    || ( GameManager.Mode == GameManager.GameMode.Challenge
			        && null != ChallengeManager.CurrentChallenge
			        && ChallengeManager.CurrentChallenge.TimeLimit > 0.0f ) )
			    && !( GameManager.Instance.State == GameManager.GameState.End ) );
		}
		
		// Plays one sound per new countdown value: the go sound at 0 and the tick sound for any
		// higher value. Negative values and repeated values stay silent, and Free mode never plays
		// them.
		if ( null != countdownAudioSource
		    && GameManager.Mode != GameManager.GameMode.Free
		    && GameManager.Instance.CountDownValue >= 0
		    && GameManager.Instance.CountDownValue != lastCountDownValue )
		{
			if ( 0 == GameManager.Instance.CountDownValue )
			{
				goAudioSource.Play();
			}
			else
			{
				countdownAudioSource.Play();
			}
		}
		// Updated every frame, even when no sound was played.
		lastCountDownValue = GameManager.Instance.CountDownValue;
		
		if ( GameManager.Mode == GameManager.GameMode.Time || GameManager.Mode == GameManager.GameMode.Challenge )
		{
			challengeRemainingTimeLabel.text = Utils.FormatTime(GameManager.Instance.RemainingTime);
			// The remaining time turns red below 5 seconds; for example, 4.9 shows red and 5.0
			// shows the normal colour.
			if ( GameManager.Instance.RemainingTime < 5.0f )
			{
				challengeRemainingTimeLabel.color = Color.red;
			}
			else
			{
				challengeRemainingTimeLabel.color = speedLabelNormalColor;
			}
		}
		
		if ( GameManager.Mode == GameManager.GameMode.Network )
		{
			if ( GameManager.Instance.State == GameManager.GameState.Start )
			{
				waitingForOpponentLabel.gameObject.SetActive( !NetworkUtils.IsMatchReady );
			}
			else
			{
				waitingForOpponentLabel.gameObject.SetActive( false );
			}
			
			// While the results panel is open, it is refreshed every frame so that laps, times and
			// the opponent's ready status keep up with network updates.
			if ( multiplayerResultsRoot.activeSelf )
			{
				if ( NetworkUtils.IsOpponentReady )
				{
					multiplayerResultsStatusLabel.text = "Opponent is ready!";
				}
				
				// Only one place marker can show: a Win shows the player's own, a Lose shows the
				// opponent's, and any other result shows neither.
				bool showOwnPlace = GameManager.Instance.Result == GameManager.RaceResult.Win;
				bool showOpponentPlace = GameManager.Instance.Result == GameManager.RaceResult.Lose;
				
				multiplayerResultsMyPlace.gameObject.SetActive( showOwnPlace );
				multiplayerResultsOpponentPlace.gameObject.SetActive( showOpponentPlace );
				
				multiplayerResultsMyLapsLabel.text = GameManager.Instance.m_playerCar.GoalPassCount.ToString();
				// The opponent's lap count falls back to 0 when the remote user or its entity is
				// missing.
				multiplayerResultsOpponentLapsLabel.text = ( null != NetworkUtils.RemoteUser && null != NetworkUtils.RemoteUser.GetEntity() ? NetworkUtils.RemoteUser.GetEntity().GetComponent<RoarCar>().GoalPassCount : 0 ).ToString();
				
				// Both times default to "-". Only the winner's time is filled in: the local
				// elapsed time on a win, or the opponent's finish time on a loss.
				multiplayerResultsMyTimeLabel.text = "-";
				multiplayerResultsOpponentTimeLabel.text = "-";
				
				if ( showOwnPlace )
				{
					multiplayerResultsMyTimeImage.color = new Color32 ( 152, 67, 67, 255 );
					multiplayerResultsMyTimeLabel.text = Utils.FormatTime ( GameManager.Instance.ElapsedTime );
				}
				
				if ( showOpponentPlace )
				{
					multiplayerResultsOpponentTimeImage.color = new Color32 ( 152, 67, 67, 255 );
					multiplayerResultsOpponentTimeLabel.text = Utils.FormatTime ( NetworkUtils.OpponentFinishTime );
				}
			}
		}
		
		// The challenge message is shown only for the first 3.5 seconds of elapsed time.
		if ( GameManager.Instance.ElapsedTime > 3.5f )
		{
			challengeHUDLabel.gameObject.SetActive(false);
		}
		
		timeLabel.text = Utils.FormatTime ( GameManager.Instance.ElapsedTime );
		
		if ( null != GameManager.Instance.m_playerCar )
		{
			// Distance is truncated to whole metres, so 152.9 shows as "152 m".
			distanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.m_playerCar.Distance);
			startHintLabel.gameObject.SetActive(!GameManager.Instance.m_playerCar.IsStarted);
		}
	}
	
	/// <summary>
	/// When the app goes to the background, single-player modes pause, but only while playing.
	/// Network mode cannot pause, so it shows the leave-match popup instead.
	/// </summary>
	void OnApplicationPause ( bool pauseStatus )
	{
		if ( pauseStatus )
		{
			if ( GameManager.Mode == GameManager.GameMode.Race
			    || GameManager.Mode == GameManager.GameMode.Time
			    || GameManager.Mode == GameManager.GameMode.Challenge )
			{
				if ( GameManager.Instance.State == GameManager.GameState.Playing )
				{
					Pause();
				}
			}
			else if ( GameManager.Mode == GameManager.GameMode.Network)
			{
				multiplayerEndingPopup.gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Turns the device's sideways acceleration into a steer value between -1 and 1 and passes it
	/// to the car.
	/// </summary>
	void HandleTilt ()
	{
		if ( null == GameManager.Instance.m_playerCar )
		{
			return;
		}
		
		tiltX.Add( Input.acceleration.x );
		
		float filteredTilt = tiltX.Average();
		float steer = filteredTilt;
		
		// A dead zone around zero. For example, an average of 0.3 gives a steer of 0.6, 0.7 gives
		// 1.4 clamped to 1.0, and 0.005 gives 0.
		if ( Mathf.Abs ( filteredTilt ) < 0.01f )
		{
			steer = 0.0f;
		}
		else
		{
			steer *= 2.0f;
			steer = Mathf.Clamp ( steer, -1.0f, 1.0f );
		}
		
		headingTilt.Add ( steer );
		
		// The car receives the average of the last 6 steer values, so a sudden tilt reaches full
		// effect over several frames.
		GameManager.Instance.m_playerCar.Steer( headingTilt.Average() );
	}
	
	/// <summary>
	/// In Network mode, once the race has ended and both sides have sent ready, the current scene
	/// is reloaded to start the rematch.
	/// </summary>
	void CheckRematch ()
	{
		if ( GameManager.Mode == GameManager.GameMode.Network
		    && GameManager.Instance.State == GameManager.GameState.End
		    && NetworkUtils.IsPlayerReady
		    && NetworkUtils.IsOpponentReady )
		{
			Restart();
		}
	}
	
	/// <summary>
	/// Escape is handled first, in priority order, then keyboard driving, camera, reset and
	/// screenshot keys.
	/// </summary>
	void HandleInput ()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) )
		{
			// While the leave-match popup or a results screen is open, Escape is ignored, so these
			// can only be left through their buttons.
			if ( multiplayerEndingPopup.gameObject.activeSelf )
			{
				return;
			}
			
			if ( gameResultMenu.gameObject.activeSelf )
			{
				return;
			}
			
			if ( multiplayerResultsRoot.gameObject.activeSelf )
			{
				return;
			}
			
			// Escape closes the innermost open layer first: options, then the confirmation dialog.
			// Only after that does it open a quit prompt or toggle pause.
			if ( optionsMenu.activeSelf )
			{
				optionsMenu.SetActive(false);
			}
			else if ( confirmQuitMenu.activeSelf )
			{
				CloseQuitConfirmation();
			}
			else if ( GameManager.Mode == GameManager.GameMode.Free )
			{
				ShowQuitConfirmation();
			}
			else if ( !confirmQuitMenu.activeSelf )
			{
				// Network races cannot pause, so Escape asks to quit to the garage instead.
				if ( GameManager.Mode == GameManager.GameMode.Network )
				{
					ShowQuitConfirmationToGarage();
				}
				else if ( GameManager.Instance.State == GameManager.GameState.Pause )
				{
					Resume();
				}
				else if ( GameManager.Instance.State == GameManager.GameState.Playing )
				{
					Pause();
				}
			}
		}
		
		// Without a player car, keyboard driving and the other key actions are skipped.
		if ( null == GameManager.Instance.m_playerCar )
		{
			return;
		}
		
		// Arrow keys act in addition to touch and tilt input, so both can steer in the same frame.
		if ( Input.GetKey ( KeyCode.LeftArrow ) )
		{
			GameManager.Instance.m_playerCar.SteerLeft();
		}
		
		if ( Input.GetKey ( KeyCode.RightArrow ) )
		{
			GameManager.Instance.m_playerCar.SteerRight();
		}
		
		if ( Input.GetKey ( KeyCode.DownArrow ) )
		{
			GameManager.Instance.m_playerCar.Brake();
		}
		
		if ( Input.GetKeyUp ( KeyCode.C ) )
		{
			GameManager.Instance.OnChangeAndUpdateCamera();
		}
		
		if ( Input.GetKeyUp ( KeyCode.H ) && null != GameManager.Instance.m_playerCar )
		{
			GameManager.Instance.m_playerCar.ResetCarToRoad();
		}
		
		if ( Input.GetKeyUp ( KeyCode.F1 ) )
		{
			// The screenshot file is named from the local time, for example
			// 2020-01-31-14-05-09.png.
			Application.CaptureScreenshot ( System.DateTime.Now.ToString( "yyyy-MM-dd-HH-mm-ss") + ".png" );
		}
	}
	
	/// <summary>
	/// Speed is shown as a whole, unsigned number, so reversing at -12.7 shows 12. Gear 0 shows N
	/// and any negative gear shows R.
	/// </summary>
	void UpdateVehicleInfo ()
	{
		RoarCar roarCar = GameManager.Instance.m_playerCar;
		if ( null != roarCar )
		{
			speedLabel.text = string.Format("{0}", (int)Mathf.Abs (roarCar.SpeedKph));
			gearLabel.text = string.Format("{0}", roarCar.CurrentGear);
			if ( roarCar.CurrentGear == 0 )
			{
				gearLabel.text = "N";
			}
			else if ( roarCar.CurrentGear < 0 )
			{
				gearLabel.text = "R";
			}
			
			// Drives the RPM needle from the car's normalized RPM.
			indicator.RpmPercentage = roarCar.NormalizedRpm;
		}
	}
	
	void OnSteerLeftChanged( bool newValue )
	{
		// Stores the pressed state only; Update applies the steering.
		steerLeftDown = newValue;
	}
	
	void OnSteerRightChanged ( bool newValue )
	{
		steerRightDown = newValue;
	}
	
	void OnBrakeChanged ( bool newValue )
	{
		brakeDown = newValue;
	}
	
	void OnCameraTouched ( bool newValue )
	{
		// Acts on the press (true) only, not on the release.
		if ( newValue )
		{
			GameManager.Instance.OnChangeAndUpdateCamera();
		}
	}
	
	void OnPauseTouched ( bool newValue )
	{
		// Pausing is ignored in Network races.
		if ( newValue && GameManager.Mode != GameManager.GameMode.Network )
		{
			Pause();
		}
	}
	
	void OnResetTouched ( bool newValue )
	{
		if ( newValue && null != GameManager.Instance.m_playerCar )
		{
			GameManager.Instance.m_playerCar.ResetCarToRoad();
		}
	}
	
	void OnContinueTouched ( bool newValue )
	{
		if ( newValue )
		{
			// In Free mode the paused menu is the main menu, so its continue button goes to the
			// garage rather than resuming.
			if ( GameManager.Mode == GameManager.GameMode.Free )
			{
				LoadGarage();
			}
			else
			{
				Resume();
			}
		}
	}
	
	void OnRestartTouched ( bool newValue )
	{
		if ( newValue )
		{
			// After the race has ended, restart runs at once; during a race it asks for
			// confirmation first.
			if ( GameManager.Instance.State == GameManager.GameState.End )
			{
				Restart();
			}
			else
			{
				ShowRestartConfirmation();
			}
		}
	}
	
	void OnQuitTouched ( bool newValue )
	{
		if ( newValue )
		{
			// After the race has ended, the garage loads at once; during a race it asks for
			// confirmation first.
			if ( GameManager.Instance.State == GameManager.GameState.End )
			{
				LoadGarage();
			}
			else
			{
				ShowQuitConfirmationToGarage();
			}
		}
	}
	
	void OnOptionsTouched ( bool newValue )
	{
		if ( newValue )
		{
			optionsMenu.gameObject.SetActive(true);
		}
	}
	
	void OnSoundTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Toggles sound using the same 0.5 threshold as Start and UpdateSoundToggle.
			if ( Registry.SoundVolume > 0.5f )
			{
				SetSound(false);
			}
			else
			{
				SetSound(true);
			}
		}
	}
	
	/// <summary>
	/// Writes the on/off volume to both Registry and the audio listener, then updates the toggle
	/// visuals. Within this class, Registry.Save is only called when the options menu closes.
	/// </summary>
	void SetSound ( bool enabled )
	{
		if ( enabled )
		{
			Registry.SoundVolume = 1.0f;
			AudioListener.volume = 1.0f;
		}
		else
		{
			Registry.SoundVolume = 0.0f;
			AudioListener.volume = 0.0f;
		}
		
		UpdateSoundToggle();
	}
	
	void OnLeaderboardTouched ( bool newValue )
	{
		if ( newValue && NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.ShowLeaderboard();
		}
	}
	
	void OnAchievementsTouched ( bool newValue )
	{
		if ( newValue && NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.ShowAchievements();
		}
	}
	
	/// <summary>
	/// The tilt schema hides the steering widgets, while the brake widgets stay visible.
	/// </summary>
	void UpdateControlSchemaSwitch ()
	{
		if ( Registry.CurControlSchema == Registry.ControlSchema.Touch )
		{
			controlSchemaSwitchButtonLabel.text = "Touch";
			steerLeftWidget.gameObject.SetActive(true);
			steerRightWidget.gameObject.SetActive(true);
		}
		else if ( Registry.CurControlSchema == Registry.ControlSchema.TiltZTilt )
		{
			controlSchemaSwitchButtonLabel.text = "Tilt";
			steerLeftWidget.gameObject.SetActive(false);
			steerRightWidget.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The off overlay and the options label follow the same threshold: above 0.5 shows "On".
	/// </summary>
	void UpdateSoundToggle ()
	{
		if ( Registry.SoundVolume > 0.5f )
		{
			soundOffSprite.gameObject.SetActive(false);
			optionsSoundLabel.text = "On";
		}
		else
		{
			soundOffSprite.gameObject.SetActive(true);
			optionsSoundLabel.text = "Off";
		}
	}
	
	/// <summary>
	/// Switches between the two schemas. Any other schema value is left unchanged, but the display
	/// is still refreshed.
	/// </summary>
	void ToggleControlSchema ()
	{
		if ( Registry.CurControlSchema == Registry.ControlSchema.Touch )
		{
			Registry.CurControlSchema = Registry.ControlSchema.TiltZTilt;
		}
		else if ( Registry.CurControlSchema == Registry.ControlSchema.TiltZTilt )
		{
			Registry.CurControlSchema = Registry.ControlSchema.Touch;
		}
		
		UpdateControlSchemaSwitch();
	}
	
	void OnControlSchemaSwitchTouched ( bool newValue )
	{
		if ( newValue )
		{
			ToggleControlSchema();
		}
	}
	
	void OnOptionsSoundTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Behaves the same as the HUD sound button.
			if ( Registry.SoundVolume > 0.5f )
			{
				SetSound(false);
			}
			else
			{
				SetSound(true);
			}
		}
	}
	
	void OnOptionsCloseTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Saves settings before closing the options menu.
			Registry.Save();
			optionsMenu.gameObject.SetActive(false);
		}
	}
	
	void OnShareTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Ignores touches while a capture is already running.
			if ( prepareScreenshot )
			{
				return;
			}
			StartCoroutine ( TakeScreenShotAndSend() );
		}
	}
	
	void OnResultGarageTouched ( bool newValue )
	{
		if ( newValue )
		{
			gameResultMenu.SetActive(false);
			LoadGarage();
		}
	}
	
	void OnResultRetryTouched ( bool newValue )
	{
		if ( newValue )
		{
			gameResultMenu.SetActive(false);
			Restart();
		}
	}
	
	void OnNextChallengeTouched ( bool newValue )
	{
		// Moves to the challenge that follows the current one in the list, but only after a win
		// and only when that index is in range.
		if ( newValue && ChallengeManager.CurrentChallenge.IsWin() )
		{
			int i = ChallengeManager.Instance.GetChallengeIndex();
			int next = i+1;
			if ( next >= 0 && next < ChallengeManager.Instance.Challenges.Count )
			{
				Challenge challenge = ChallengeManager.Instance.Challenges[next];
				if ( null != challenge )
				{
					ChallengeManager.CurrentChallenge = challenge;
					// Loads the next challenge's track; the current challenge is updated first.
					LoadScene ( challenge.Track );
				}
			}
		}
	}
	
	void OnMultiplayerQuitTouched ( bool newValue )
	{
		if ( newValue )
		{
			multiplayerResultsRoot.SetActive(false);
			LoadGarage();
		}
	}
	
	void OnRematchTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Only marks this player as ready. The reload happens later in CheckRematch, once the
			// opponent is ready too.
			NetworkUtils.SendReady();
			multiplayerResultsWaitingLabel.gameObject.SetActive(true);
			multiplayerRematchButtonSprite.gameObject.SetActive(false);
		}
	}
	
	void OnMultiplayerEndingTouched ( bool newValue )
	{
		if ( newValue )
		{
			multiplayerEndingPopup.gameObject.SetActive(false);
			LoadGarage();
		}
	}
	
	void OnConfirmQuitTouched ( bool newValue )
	{
		if ( newValue )
		{
			// Runs the pending action. QuitGame exits without closing the dialog, and None does
			// nothing.
			switch ( confirmQuitType )
			{
			case ConfirmQuitType.Restart:
				CloseQuitConfirmation();
				Restart();
				break;
			case ConfirmQuitType.QuitToGarage:
				CloseQuitConfirmation();
				LoadGarage();
				break;
			case ConfirmQuitType.QuitGame:
				Application.Quit();
				break;
			}
		}
	}
	
	void OnCancelQuitTouched ( bool newValue )
	{
		if ( newValue )
		{
			CloseQuitConfirmation();
		}
	}
	
	void ShowRestartConfirmation ()
	{
		confirmQuitMenu.SetActive(true);
		
		confirmQuitHeadingLabel.text = "Restart";
		confirmQuitTextLabel.text = "Are you sure you want to restart the race?";
		// The type is set last, so OK runs the action that matches the text just shown.
		confirmQuitType = ConfirmQuitType.Restart;
	}
	
	void ShowQuitConfirmationToGarage ()
	{
		confirmQuitMenu.SetActive(true);
		
		confirmQuitHeadingLabel.text = "Quit";
		confirmQuitTextLabel.text = "Are you sure you want to quit to the garage?";
		confirmQuitType = ConfirmQuitType.QuitToGarage;
	}
	
	void ShowQuitConfirmation ()
	{
		confirmQuitMenu.SetActive(true);
		
		confirmQuitHeadingLabel.text = "Quit";
		confirmQuitTextLabel.text = "Are you sure you want to quit the game?";
		confirmQuitType = ConfirmQuitType.QuitGame;
	}
	
	void CloseQuitConfirmation ()
	{
		confirmQuitMenu.SetActive(false);
		// Resetting to None makes a later OK touch do nothing.
		confirmQuitType = ConfirmQuitType.None;
	}
	
	/// <summary>
	/// Called on each GameManager state change. It hides the pause header, then shows the pause
	/// menu, the driving HUD or the result screen to match the new state.
	/// </summary>
	void OnModeChanged()
	{		
		gamePausedHeaderLabel.gameObject.SetActive(false);
		if ( GameManager.Instance.State == GameManager.GameState.Pause )
		{
			gameMenu.SetActive(false);
			gamePausedMenu.SetActive(true);
			headingLabelLeftTweener.PlayForward();
			headingLabelRightTweener.PlayForward();
			gamePausedContinueLabel.text = "RESUME";
			gamePausedHeaderLabel.gameObject.SetActive(true);
			gamePausedHeaderLabel.text = "GAME PAUSED";
			
			// Ads are shown while paused and hidden again when play resumes.
			AdmobHandler.Show();
		}
		else if ( GameManager.Instance.State == GameManager.GameState.Playing )
		{	
			gameMenu.SetActive(true);
			headingLabelLeftTweener.PlayReverse();
			headingLabelRightTweener.PlayReverse();
			
			AdmobHandler.Hide();
		}
		else if ( GameManager.Instance.State == GameManager.GameState.End )
		{			
			gameMenu.SetActive(false);
			
			switch ( GameManager.Mode )
			{
			case GameManager.GameMode.Race:
			case GameManager.GameMode.Time:
			case GameManager.GameMode.Challenge:
				// End-of-race ads are shown only in Race, Time and Challenge modes.
				AdmobHandler.Show();
				break;
			}
			
			if ( null != GameManager.Instance.m_playerCar )
			{
				// Freezes the player car once the race ends.
				GameManager.Instance.m_playerCar.SetFrozen(true);
			}
			
			if ( GameManager.Mode == GameManager.GameMode.Network )
			{
				multiplayerResultsRoot.SetActive(true);
				
				multiplayerResultsMyNameLabel.text = NetworkUtils.LocalUser.GetDisplayName();
				if ( null != NetworkUtils.RemoteUser )
				{
					multiplayerResultsOpponentNameLabel.text = NetworkUtils.RemoteUser.GetDisplayName();
					
					if ( null != NetworkUtils.RemoteUser.GetEntity() )
					{
						RoarCar remoteCar = NetworkUtils.RemoteUser.GetEntity().GetComponent<RoarCar>();
						if ( null != remoteCar )
						{
							// The remote car is frozen too, when it exists.
							remoteCar.SetFrozen ( true );
						}
					}
				}
			}
			else
			{				
				// Starts a delayed interstitial while the result menu is filled in.
				StartCoroutine ( PostGameResult () );
				
				gameResultMenu.SetActive(true);
				
				gameResultRoadLabel.text = RoadDefinition.Instance.Name;
				gameResultPlayerTimeLabel.text = Utils.FormatTime ( GameManager.Instance.ElapsedTime );
				gameResultPlayerLapsLabel.text = GameManager.Instance.m_playerCar.GoalPassCount.ToString();
				gameResultPlayerDistanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.m_playerCar.Distance);
				
				gameResultChallengeInfoLabel.gameObject.SetActive(true);
				gameResultNextChallengeSprite.gameObject.SetActive(false);
				
				// Race mode shows 1st to 3rd place as text; any other rank shows an empty label.
				int placeInt = GameManager.Instance.GetRank();
				if ( GameManager.Mode == GameManager.GameMode.Race )
				{
					if ( placeInt == 1 )
					{
						gameResultChallengeInfoLabel.text = "1st Place";
					}
					else if ( placeInt == 2 )
					{
						gameResultChallengeInfoLabel.text = "2nd Place";
					}
					else if ( placeInt == 3 )
					{
						gameResultChallengeInfoLabel.text = "3rd Place";
					}
					else
					{
						gameResultChallengeInfoLabel.text = string.Empty;
					}
				}
				else if ( GameManager.Mode == GameManager.GameMode.Challenge )
				{                    
					if ( null != ChallengeManager.CurrentChallenge )
					{
						if ( ChallengeManager.CurrentChallenge.IsWin() )
						{
							gameResultChallengeInfoLabel.text = "Challenge Passed";
							gameResultChallengeInfoLabel.color = Color.green;
							
							// The next-challenge button appears only after a passed challenge that
							// has a following challenge in the list.
							int i = ChallengeManager.Instance.GetChallengeIndex();
							int next = i+1;
							if ( next >= 0 && next < ChallengeManager.Instance.Challenges.Count )
							{
								gameResultNextChallengeSprite.gameObject.SetActive(true);
							}
						}
						else
						{
							gameResultChallengeInfoLabel.text = "Challenge Failed!";
							gameResultChallengeInfoLabel.color = Color.red;
						}
					}
				}
				else
				{
					// Modes other than Race and Challenge hide the info label.
					gameResultChallengeInfoLabel.gameObject.SetActive(false);
				}
			}
		}
	}
	
	IEnumerator PostGameResult ()
	{
		// Waits one second after the result screen appears before showing the interstitial.
		yield return new WaitForSeconds ( 1.0f );
		AdmobHandler.ShowInterstitial();
	}
	
	void Pause ()
	{
		GameManager.Instance.PauseGame();
	}
	
	void Resume ()
	{
		GameManager.Instance.ResumeGame();
	}
	
	void Restart ()
	{
		// Restarting reloads the currently loaded level by name.
		LoadScene ( Application.loadedLevelName );
	}
	
	void LoadGarage ()
	{
		if ( GameManager.Mode == GameManager.GameMode.Network )
		{
			// Network mode destroys the network singleton before leaving for the garage.
			NetworkUtils.DestroySingleton();
		}
		
		LoadScene("garage");
	}
	
	void LoadScene ( string s )
	{
		// The stored operation is what switches Update into loading-bar mode.
		asyncLoading = Application.LoadLevelAsync ( s );
		
		loadingMenuLoadingImage.gameObject.SetActive(true);
		loadingMenuLoadingImageBackground.gameObject.SetActive(true);
		
		// Resets the bar to the left edge of the screen before Update starts moving it.
		loadingMenuLoadingImage.transform.localPosition = new Vector3 ( -NGUITools.screenSize.x/2.0f, loadingMenuLoadingImage.transform.localPosition.y, loadingMenuLoadingImage.transform.localPosition.z );
		
		loadingMenu.SetActive(true);
	}
	
	public IEnumerator TakeScreenShotAndSend ()
	{
		// Set before the first yield, so share touches are already blocked during the wait.
		prepareScreenshot = true;
		
		// Waits for the end of the frame, so the capture includes the fully rendered frame.
		yield return new WaitForEndOfFrame();
		
		string fileName = "racing-screenshot.png";
		string path = System.IO.Path.Combine ( Application.persistentDataPath, fileName);
		// The old file is deleted first, so the existence check below waits for the new capture.
		System.IO.File.Delete ( path );
		Application.CaptureScreenshot ( fileName );
		
		// the screenshot is written later on
		while ( !System.IO.File.Exists ( path ) )
		{
			// Polls once per frame until the file appears.
			yield return null;
		}
		
		// Create intent for action send
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		// Builds an Android ACTION_SEND intent that carries the screenshot as an image/png stream
		// together with a subject and text.
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		
		// Create Java File object (not type File, type Uri) 
		AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
		// The stream is a file URI pointing into persistentDataPath, where CaptureScreenshot wrote
		// the relative file name.
		AndroidJavaObject fileObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + path);
		
		// Put extra
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), fileObject);
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "Racing Simulator");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "https://play.google.com/store/apps/details?id=com.calralio.racingsimulator");
		intentObject.Call<AndroidJavaObject>("setType", "image/png");
		
		// Call startActivity
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		// Starts the share activity from the current Unity activity.
		currentActivity.Call("startActivity", intentObject);
		
		// Clears the flag after the activity starts, so the share button works again.
		prepareScreenshot = false;
	}
}
