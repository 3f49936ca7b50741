using UnityEngine;
using System.Collections;

public class GuiInGame : MonoBehaviour
{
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
	
	private bool steerLeftDown;
	private bool steerRightDown;
	private bool brakeDown;
	private ConfirmQuitType confirmQuitType;
	private AsyncOperation asyncLoading;
	private bool prepareScreenshot;
	private bool firstUpdate = true;
	private UnityEngine.Color32 speedLabelNormalColor = new UnityEngine.Color32 ( 255, 195, 0, 255 );
	private int lastCountDownValue = -1;
	private MovingAverage tiltX = new MovingAverage ( 9 );
	private MovingAverage headingTilt = new MovingAverage ( 6 );
	
	public static GuiInGame Instance
	{
		get; private set;
	}
	
	void Awake ()
	{
		Instance = this;
	}
	
	void Start ()
	{	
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
		
		GameManager.Instance.OnModeChanged += OnModeChanged;
		
		timeLabel.gameObject.SetActive( !( GameManager.CurrentSceneType == GameManager.SceneType.Drift ) );
		
		timeLabelRoot.gameObject.SetActive ( false );
		gameResultMenu.SetActive(false);
		gameResultNextChallengeSprite.gameObject.SetActive(false);
		waitingForOpponentLabel.gameObject.SetActive(false);
		
		AdmobHandler.Hide();
		
		if ( GameManager.CurrentSceneType == GameManager.SceneType.Challenge && null != ChallengeManager.CurrentChallenge )
		{
			challengeHUDLabel.gameObject.SetActive ( true );
			challengeHUDLabel.text = ChallengeManager.CurrentChallenge.ToReadableText();
		}
		else
		{
			challengeHUDLabel.gameObject.SetActive ( false );
		}
		
		bool isMainMenu = (GameManager.CurrentSceneType == GameManager.SceneType.MainMenu);
		mainMenuRoot.SetActive ( isMainMenu );
		inGameRoot.SetActive ( !isMainMenu );
		
		gamePausedHeaderLabel.gameObject.SetActive(false);
		
		if ( Registry.SoundVolume > 0.5f )
		{
			AudioListener.volume = 1.0f;
		}
		else
		{
			AudioListener.volume = 0.0f;
		}
		
		UpdateSoundToggle();
		
		if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
		{
			cameraTouch.gameObject.SetActive(false);
		}
		
		if ( NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.OnUserJoined += OnUserJoined;
			NetworkUtils.Instance.OnUserLeft += OnUserLeft;
		}
		
		UpdateControlSchemaSwitch();
	}
	
	private void OnUserJoined ()
	{
		multiplayerEndingButtonSprite.gameObject.SetActive(true);
	}
	
	void OnUserLeft( UserInfo user )
	{
		multiplayerResultsStatusLabel.text = "Opponent left the race";
		multiplayerRematchButtonSprite.gameObject.SetActive(false);
	}
	
	void OnDestroy()
	{
		if ( NetworkUtils.Instance != null )
		{
			NetworkUtils.Instance.OnUserJoined -= OnUserJoined;
			NetworkUtils.Instance.OnUserLeft -= OnUserLeft;
		}
	}

	void CloseLoadingMenu ()
	{
		loadingMenuLoadingImage.gameObject.SetActive(false);
		loadingMenuLoadingImageBackground.gameObject.SetActive(false);
		
		if ( GameManager.CurrentSceneType == GameManager.SceneType.MainMenu )
		{
			gameMenu.SetActive(false);
			gamePausedMenu.SetActive(true);
			headingLabelLeftTweener.PlayForward();
			headingLabelRightTweener.PlayForward();
		}
	}
	
	void Update ()
	{
		if ( firstUpdate )
		{
			firstUpdate = false;
			CloseLoadingMenu();
		}
		
		if ( null != asyncLoading )
		{
			float barWidth = 1280.0f;
			float progress = asyncLoading.progress + 0.05f;
			loadingMenuLoadingImage.transform.localPosition = new Vector3 ( -barWidth/2.0f + barWidth*progress, loadingMenuLoadingImageBackground.transform.localPosition.y, loadingMenuLoadingImageBackground.transform.localPosition.z );
			loadingMenuLoadingImageBackground.width = (int)(barWidth*progress);
			return;
		}
		
		CheckRematch();
		HandleInput();
		
		if ( Registry.CurControlSchema == Registry.ControlSchema.Touch )
		{
			if ( steerLeftDown )
			{
				GameManager.Instance.CurrentRacingScenario.SteerLeft();
				steerLeftWidget.color = Color.gray;
			}
			else
			{
				steerLeftWidget.color = Color.white;
			}
		
			if ( steerRightDown )
			{
				GameManager.Instance.CurrentRacingScenario.SteerRight();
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
		
		if ( brakeDown )
		{
			GameManager.Instance.CurrentRacingScenario.Brake();
			brakeWidgetLeft.color = Color.gray;
			brakeWidgetRight.color = Color.gray;
		}
		else
		{
			brakeWidgetLeft.color = Color.white;
			brakeWidgetRight.color = Color.white;
		}
		
		UpdateVehicleInfo();
		
		if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Countdown )
		{
			countdownLabel.text = GameManager.Instance.CurrentCountdown.ToString();
			if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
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
			timeLabelRoot.SetActive ( ( GameManager.CurrentSceneType == GameManager.SceneType.Drift
			    || ( GameManager.CurrentSceneType == GameManager.SceneType.Challenge
			        && null != ChallengeManager.CurrentChallenge
			        && ChallengeManager.CurrentChallenge.TimeLimit > 0.0f ) )
			    && !( GameManager.Instance.CurrentMode == GameManager.GameMode.Ending ) );
		}
		
		if ( null != countdownAudioSource
		    && GameManager.CurrentSceneType != GameManager.SceneType.MainMenu
		    && GameManager.Instance.CurrentCountdown >= 0
		    && GameManager.Instance.CurrentCountdown != lastCountDownValue )
		{
			if ( 0 == GameManager.Instance.CurrentCountdown )
			{
				goAudioSource.Play();
			}
			else
			{
				countdownAudioSource.Play();
			}
		}
		lastCountDownValue = GameManager.Instance.CurrentCountdown;
		
		if ( GameManager.CurrentSceneType == GameManager.SceneType.Drift || GameManager.CurrentSceneType == GameManager.SceneType.Challenge )
		{
			challengeRemainingTimeLabel.text = Utils.ToTimeString(GameManager.Instance.CurrentTime);
			if ( GameManager.Instance.CurrentTime < 5.0f )
			{
				challengeRemainingTimeLabel.color = Color.red;
			}
			else
			{
				challengeRemainingTimeLabel.color = speedLabelNormalColor;
			}
		}
		
		if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
		{
			if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Countdown )
			{
				waitingForOpponentLabel.gameObject.SetActive( !NetworkUtils.IsMatchReady );
			}
			else
			{
				waitingForOpponentLabel.gameObject.SetActive( false );
			}
			
			if ( multiplayerResultsRoot.activeSelf )
			{
				if ( NetworkUtils.IsOpponentReady )
				{
					multiplayerResultsStatusLabel.text = "Opponent is ready!";
				}
				
				bool showOwnPlace = GameManager.Instance.CurrentResult == GameManager.MultiplayerResult.Player;
				bool showOpponentPlace = GameManager.Instance.CurrentResult == GameManager.MultiplayerResult.Opponent;
				
				multiplayerResultsMyPlace.gameObject.SetActive( showOwnPlace );
				multiplayerResultsOpponentPlace.gameObject.SetActive( showOpponentPlace );
				
				multiplayerResultsMyLapsLabel.text = GameManager.Instance.CurrentPlayerLapCount.ToString();
				multiplayerResultsOpponentLapsLabel.text = GameManager.Instance.CurrentOpponentLapCount.ToString();
				
				multiplayerResultsMyTimeLabel.text = "-";
				multiplayerResultsOpponentTimeLabel.text = "-";
				
				if ( showOwnPlace )
				{
					multiplayerResultsMyTimeImage.color = new Color32 ( 152, 67, 67, 255 );
					multiplayerResultsMyTimeLabel.text = Utils.ToTimeString ( GameManager.Instance.CurrentUsedPlayerTime );
				}
				
				if ( showOpponentPlace )
				{
					multiplayerResultsOpponentTimeImage.color = new Color32 ( 152, 67, 67, 255 );
					multiplayerResultsOpponentTimeLabel.text = Utils.ToTimeString ( NetworkUtils.OpponentUsedTime );
				}
			}
		}
		
		if ( GameManager.Instance.CurrentUsedPlayerTime > 3.5f )
		{
			challengeHUDLabel.gameObject.SetActive(false);
		}
		
		timeLabel.text = Utils.ToTimeString ( GameManager.Instance.CurrentUsedPlayerTime );
		
		if ( null != GameManager.Instance.CurrentRacingScenario )
		{
			distanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.CurrentRacingScenario.TotalDistance);
			startHintLabel.gameObject.SetActive(!GameManager.Instance.CurrentRacingScenario.IsStarted);
		}
	}
	
	void OnApplicationPause ( bool pauseStatus )
	{
		if ( pauseStatus )
		{
			if ( GameManager.CurrentSceneType == GameManager.SceneType.Race
			    || GameManager.CurrentSceneType == GameManager.SceneType.Drift
			    || GameManager.CurrentSceneType == GameManager.SceneType.Challenge )
			{
				if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Playing )
				{
					Pause();
				}
			}
			else if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer)
			{
				multiplayerEndingPopup.gameObject.SetActive(true);
			}
		}
	}
	
	void HandleTilt ()
	{
		if ( null == GameManager.Instance.CurrentRacingScenario )
		{
			return;
		}
		
		tiltX.Update( Input.acceleration.x );
		
		float filteredTilt = tiltX.GetValue();
		float steer = filteredTilt;
		
		if ( Mathf.Abs ( filteredTilt ) < 0.01f )
		{
			steer = 0.0f;
		}
		else
		{
			steer *= 2.0f;
			steer = Mathf.Clamp ( steer, -1.0f, 1.0f );
		}
		
		headingTilt.Update ( steer );
		
		GameManager.Instance.CurrentRacingScenario.Steer( headingTilt.GetValue() );
	}
	
	void CheckRematch ()
	{
		if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer
		    && GameManager.Instance.CurrentMode == GameManager.GameMode.Ending
		    && NetworkUtils.IsPlayerReady
		    && NetworkUtils.IsOpponentReady )
		{
			Restart();
		}
	}
	
	void HandleInput ()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) )
		{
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
			
			if ( optionsMenu.activeSelf )
			{
				optionsMenu.SetActive(false);
			}
			else if ( confirmQuitMenu.activeSelf )
			{
				CloseQuitConfirmation();
			}
			else if ( GameManager.CurrentSceneType == GameManager.SceneType.MainMenu )
			{
				ShowQuitConfirmation();
			}
			else if ( !confirmQuitMenu.activeSelf )
			{
				if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
				{
					ShowQuitConfirmationToGarage();
				}
				else if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Paused )
				{
					Resume();
				}
				else if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Playing )
				{
					Pause();
				}
			}
		}
		
		if ( null == GameManager.Instance.CurrentRacingScenario )
		{
			return;
		}
		
		if ( Input.GetKey ( KeyCode.LeftArrow ) )
		{
			GameManager.Instance.CurrentRacingScenario.SteerLeft();
		}
		
		if ( Input.GetKey ( KeyCode.RightArrow ) )
		{
			GameManager.Instance.CurrentRacingScenario.SteerRight();
		}
		
		if ( Input.GetKey ( KeyCode.DownArrow ) )
		{
			GameManager.Instance.CurrentRacingScenario.Brake();
		}
		
		if ( Input.GetKeyUp ( KeyCode.C ) )
		{
			GameManager.Instance.ChangeCamera();
		}
		
		if ( Input.GetKeyUp ( KeyCode.H ) && null != GameManager.Instance.CurrentRacingScenario )
		{
			GameManager.Instance.CurrentRacingScenario.ResetCarToRoad();
		}
		
		if ( Input.GetKeyUp ( KeyCode.F1 ) )
		{
			Application.CaptureScreenshot ( System.DateTime.Now.ToString( "yyyy-MM-dd-HH-mm-ss") + ".png" );
		}
	}
	
	void UpdateVehicleInfo ()
	{
		RoarCar roarCar = GameManager.Instance.CurrentPlayerVhicle;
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
			
			indicator.RpmPercentage = roarCar.NormalizedRpm;
		}
	}
	
	void OnSteerLeftChanged( bool newValue )
	{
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
		if ( newValue )
		{
			GameManager.Instance.ChangeCamera();
		}
	}
	
	void OnPauseTouched ( bool newValue )
	{
		if ( newValue && GameManager.CurrentSceneType != GameManager.SceneType.MultiPlayer )
		{
			Pause();
		}
	}
	
	void OnResetTouched ( bool newValue )
	{
		if ( newValue && null != GameManager.Instance.CurrentRacingScenario )
		{
			GameManager.Instance.CurrentRacingScenario.ResetCarToRoad();
		}
	}
	
	void OnContinueTouched ( bool newValue )
	{
		if ( newValue )
		{
			if ( GameManager.CurrentSceneType == GameManager.SceneType.MainMenu )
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
			if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Ending )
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
			if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Ending )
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
			Registry.Save();
			optionsMenu.gameObject.SetActive(false);
		}
	}
	
	void OnShareTouched ( bool newValue )
	{
		if ( newValue )
		{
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
		if ( newValue && ChallengeManager.CurrentChallenge.Passed() )
		{
			int i = ChallengeManager.Instance.CurrentChallengeIndex;
			int next = i+1;
			if ( next >= 0 && next < ChallengeManager.Instance.Challenges.Count )
			{
				Challenge challenge = ChallengeManager.Instance.Challenges[next];
				if ( null != challenge )
				{
					ChallengeManager.CurrentChallenge = challenge;
					LoadScene ( challenge.SceneName );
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
			NetworkUtils.SetPlayerReady();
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
		confirmQuitType = ConfirmQuitType.None;
	}
	
	void OnModeChanged()
	{		
		gamePausedHeaderLabel.gameObject.SetActive(false);
		if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Paused )
		{
			gameMenu.SetActive(false);
			gamePausedMenu.SetActive(true);
			headingLabelLeftTweener.PlayForward();
			headingLabelRightTweener.PlayForward();
			gamePausedContinueLabel.text = "RESUME";
			gamePausedHeaderLabel.gameObject.SetActive(true);
			gamePausedHeaderLabel.text = "GAME PAUSED";
			
			AdmobHandler.Show();
		}
		else if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Playing )
		{	
			gameMenu.SetActive(true);
			headingLabelLeftTweener.PlayReverse();
			headingLabelRightTweener.PlayReverse();
			
			AdmobHandler.Hide();
		}
		else if ( GameManager.Instance.CurrentMode == GameManager.GameMode.Ending )
		{			
			gameMenu.SetActive(false);
			
			switch ( GameManager.CurrentSceneType )
			{
			case GameManager.SceneType.Race:
			case GameManager.SceneType.Drift:
			case GameManager.SceneType.Challenge:
				AdmobHandler.Show();
				break;
			}
			
			if ( null != GameManager.Instance.CurrentRacingScenario )
			{
				GameManager.Instance.CurrentRacingScenario.SetFrozen(true);
			}
			
			if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
			{
				multiplayerResultsRoot.SetActive(true);
				
				multiplayerResultsMyNameLabel.text = NetworkUtils.LocalPlayer.Name;
				if ( null != NetworkUtils.OpponentAvatar )
				{
					multiplayerResultsOpponentNameLabel.text = NetworkUtils.OpponentAvatar.Name;
					
					if ( null != NetworkUtils.OpponentAvatar.RemoteCar )
					{
						RemoteCar remoteCar = NetworkUtils.OpponentAvatar.RemoteCar.GetComponent<RemoteCar>();
						if ( null != remoteCar )
						{
							remoteCar.SetFrozen ( true );
						}
					}
				}
			}
			else
			{				
				StartCoroutine ( PostGameResult () );
				
				gameResultMenu.SetActive(true);
				
				gameResultRoadLabel.text = RoadDefinition.Instance.Name;
				gameResultPlayerTimeLabel.text = Utils.ToTimeString ( GameManager.Instance.CurrentUsedPlayerTime );
				gameResultPlayerLapsLabel.text = GameManager.Instance.CurrentPlayerLapCount.ToString();
				gameResultPlayerDistanceLabel.text = string.Format("{0} m", (int)GameManager.Instance.CurrentRacingScenario.TotalDistance);
				
				gameResultChallengeInfoLabel.gameObject.SetActive(true);
				gameResultNextChallengeSprite.gameObject.SetActive(false);
				
				int placeInt = GameManager.Instance.CurrentUserPlace;
				if ( GameManager.CurrentSceneType == GameManager.SceneType.Race )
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
				else if ( GameManager.CurrentSceneType == GameManager.SceneType.Challenge )
				{                    
					if ( null != ChallengeManager.CurrentChallenge )
					{
						if ( ChallengeManager.CurrentChallenge.Passed() )
						{
							gameResultChallengeInfoLabel.text = "Challenge Passed";
							gameResultChallengeInfoLabel.color = Color.green;
							
							int i = ChallengeManager.Instance.CurrentChallengeIndex;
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
					gameResultChallengeInfoLabel.gameObject.SetActive(false);
				}
			}
		}
	}
	
	IEnumerator PostGameResult ()
	{
		yield return new WaitForSeconds ( 1.0f );
		AdmobHandler.ShowInterstitial();
	}
	
	void Pause ()
	{
		GameManager.Instance.Pause();
	}
	
	void Resume ()
	{
		GameManager.Instance.Resume();
	}
	
	void Restart ()
	{
		LoadScene ( Application.loadedLevelName );
	}
	
	void LoadGarage ()
	{
		if ( GameManager.CurrentSceneType == GameManager.SceneType.MultiPlayer )
		{
			NetworkUtils.Instance.DestroySingleton();
		}
		
		LoadScene("garage");
	}
	
	void LoadScene ( string s )
	{
		asyncLoading = Application.LoadLevelAsync ( s );
		
		loadingMenuLoadingImage.gameObject.SetActive(true);
		loadingMenuLoadingImageBackground.gameObject.SetActive(true);
		
		loadingMenuLoadingImage.transform.localPosition = new Vector3 ( -NGUITools.screenSize.x/2.0f, loadingMenuLoadingImage.transform.localPosition.y, loadingMenuLoadingImage.transform.localPosition.z );
		
		loadingMenu.SetActive(true);
	}
	
	public IEnumerator TakeScreenShotAndSend ()
	{
		prepareScreenshot = true;
		
		yield return new WaitForEndOfFrame();
		
		string fileName = "racing-screenshot.png";
		Application.CaptureScreenshot ( fileName );
		
		string path = System.IO.Path.Combine ( Application.persistentDataPath, fileName);
		
		// Create intent for action send
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		
		// Create Java File object (not type File, type Uri) 
		AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
		AndroidJavaObject fileObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + path);
		
		// Put extra
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), fileObject);
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "Racing Simulator");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "https://play.google.com/store/apps/details?id=com.calralio.racingsimulator");
		intentObject.Call<AndroidJavaObject>("setType", "image/jpeg");
		
		// Call startActivity
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("startActivity", intentObject);
		
		prepareScreenshot = false;
	}
}
