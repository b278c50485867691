/*
 * Plays a video in a panel that switches between a windowed and a full-screen view, kept as one
 * instance that survives scene loads. Show fetches optional subtitles, fades the panel in, points
 * the VideoPlayer at the media URL and starts playback from PrepareCompleted. ShowScreenCast does
 * the same for a local file and closes once playback stops. While enabled, Update watches for
 * stalled frames, and Close runs the caller's callback before Stop resets the panel.
 */
using Veldador.Modele;
using Veldador.UI;
using System;
using System.Threading.Tasks;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Veldador 
{
	public class VideoPedagogique : MonoBehaviour
	{
		[SerializeField] private CanvasGroup Panel;
		[SerializeField] private CanvasGroup LoadingHourglass;

		[Header("Video Player")]
		[SerializeField] private VideoPlayer Player;
		[SerializeField] private GameObject ForegroundImage;

		[Header("Windowed Player")]
		[SerializeField] private CanvasGroup Windowed_Panel;
		[SerializeField] private RawImage Windowed_Screen;
		[SerializeField] private Button Windowed_ScreenButton;
		[SerializeField] private TextMeshProUGUI Windowed_Title;
		[SerializeField] private FlipButton Windowed_PlayPauseButton;
		[SerializeField] private Button CloseButton;
		[SerializeField] private Button FullScreenButton;

		[Header("Full Screen Player")]
		[SerializeField] private CanvasGroup FullScreen_Panel;
		[SerializeField] private RawImage FullScreen_Screen;
		[SerializeField] private Button FullScreen_ScreenButton;
		[SerializeField] private TextMeshProUGUI FullScreen_Title;
		[SerializeField] private FlipButton FullScreen_PlayPauseButton;
		[SerializeField] private Button WindowedButton;

		[Header("Play Pause Hover Icons")]
		[SerializeField] private CanvasGroup PlayHoverIcon;
		[SerializeField] private GameObject PauseHoverIcon;

		/// <summary>
		/// Set by Show to log the video end and then call the caller's callback. Stop clears it, so
		/// Close calls it at most once per Show.
		/// </summary>
		private Action OnClose;

		private float lagTimeLapseThreshold = 0.5f;
		private long lastFrame = 0;
		private DateTime lastFrameTime;
		private bool isLoadingTweeningToShow = false;
		private bool isLoadingTweeningToHide = false;


		public static VideoPedagogique Instance { get; private set; }

		public static bool IsPlaying => Instance != null && Instance.Player.isPlaying;

		/// <summary>
		/// A later copy destroys its own GameObject before wiring anything, so only the first
		/// instance handles clicks.
		/// </summary>
		void Awake()
		{
			// first instance becomes a singleton for any scene
			if (Instance != null) 
			{
				Destroy(gameObject);
				return;
			} 

			DontDestroyOnLoad(this);

			CloseButton.onClick.AddListener(Close);
			Windowed_ScreenButton.onClick.AddListener(() => TogglePlayPause(true));
			// The screen buttons pass true so the matching FlipButton is toggled to follow the
			// player; the FlipButton listeners pass false.
			FullScreen_ScreenButton.onClick.AddListener(() => TogglePlayPause(true, false));
			Windowed_PlayPauseButton.AddListener(() => TogglePlayPause(false));
			FullScreen_PlayPauseButton.AddListener(() => TogglePlayPause(false));
			FullScreenButton.onClick.AddListener(ToggleFullScreen);
			WindowedButton.onClick.AddListener(ToggleFullScreen);

			Panel.alpha = 0;
			Panel.interactable = Panel.blocksRaycasts = false;
			Instance = this;
		}

		public async void Show(VeldadorMedia media, Action onClose = null)
		{
			//Need to wait the response
			await Subtitles(media.SubtitlesFullPath, () => (float)Player.time);

			// The panel appears only after the subtitle download has finished or been skipped.
			LeanTween.alphaCanvas(Panel, 1, 0.5f);
            Panel.interactable = Panel.blocksRaycasts = true;
			
			Windowed_Title.text = FullScreen_Title.text = media.Title;
			PlayHoverIcon.alpha = 1;
			PauseHoverIcon.SetActive(false);
			
			// Player initialization
			Player.source = VideoSource.Url;
			Player.url = media.FullPath;
			Player.Prepare();
			// PrepareCompleted unsubscribes itself, and Stop unsubscribes it when the video is closed
			// before it is prepared, so repeated Show calls don't stack handlers.
			Player.prepareCompleted += PrepareCompleted;
			
			ShowLoadingHourGlass();

			Veldador.Modele.Log.Send(Veldador.Modele.Log.LogTypeEnum.VideoStart, media.id);
			OnClose = () =>
			{
				Veldador.Modele.Log.Send(Veldador.Modele.Log.LogTypeEnum.VideoEnd, media.id);
				onClose?.Invoke();
			};
		}

		/// <summary>
		/// Returns early for any path without ".srt". Otherwise it downloads the text and, if it is
		/// not blank, hands it to Subtitle.Display with a timer reading the play time.
		/// </summary>
		async Task Subtitles(string path, Func<float> timer)
		{
			//Only works with srt files
			if (!path.Contains(".srt"))
            {
				return;
            }
			
			var subtitles = await Utilities.AwaitPromise(Utilities.HTTPGetRawText(path));
			if (!string.IsNullOrWhiteSpace(subtitles))
            {
				Subtitle.Display(subtitles, timer);
            }
		}

		/// <summary>
		/// Unsubscribes itself, so it runs once per preparation. It gives the prepared texture to
		/// both screens, starts playback and enables the component so Update begins checking for
		/// lags.
		/// </summary>
		private void PrepareCompleted(VideoPlayer player)
		{
			Player.prepareCompleted -= PrepareCompleted;

			Windowed_Screen.texture = FullScreen_Screen.texture = player.texture;
			ForegroundImage.SetActive(false);
			HideLoadingHourGlass();
			TogglePlayPause(true, false);
			enabled = true;
		}

		public static void ShowScreenCast(string filePath)
		{
			if (Instance != null)
			{
				Instance.ShowScreenCastSelf(filePath);
			}
		}

		private void ShowScreenCastSelf(string filePath)
		{
			LeanTween.alphaCanvas(Panel, 1, 0.5f);
			Panel.interactable = Panel.blocksRaycasts = true;

			Windowed_Title.text = FullScreen_Title.text = "";
			PlayHoverIcon.alpha = 1;
			PauseHoverIcon.SetActive(false);

			// Player initialization
			Player.source = VideoSource.Url;
			Player.url = "file:///" + filePath;
			Player.Prepare();
			Player.prepareCompleted += PrepareCompletedForScreenCast;

			ShowLoadingHourGlass();
		}

		private async void PrepareCompletedForScreenCast(VideoPlayer player)
		{
			Player.prepareCompleted -= PrepareCompletedForScreenCast;

			Windowed_Screen.texture = FullScreen_Screen.texture = player.texture;
			ForegroundImage.SetActive(false);
			HideLoadingHourGlass();
			TogglePlayPause(true, false);
			enabled = true;

			// Polls every 100 ms and closes as soon as isPlaying is false, which happens at the
			// end of the file and also on a pause.
			while (Player.isPlaying)
			{
				await Task.Delay(100);
			}
			Close();
		}

		/// <summary>
		/// Disabling the component on pause stops Update and its lag checks until playback resumes.
		/// </summary>
		private void TogglePlayPause(bool updateButtonState, bool windowed = true)
		{
			if (Player.isPlaying)
			{
				enabled = false;
				Player.Pause();
				PauseHoverIcon.SetActive(true);
			}
			else
			{
				enabled = true;
				Player.Play();
				PlayHoverIcon.alpha = 1;
				LeanTween.alphaCanvas(PlayHoverIcon, 0, 1.0f);
				PauseHoverIcon.SetActive(false);
			}

			if (updateButtonState)
			{
				if (windowed)
					Windowed_PlayPauseButton.Toggle();
				else
					FullScreen_PlayPauseButton.Toggle();
			}
		}

		/// <summary>
		/// Swaps the panels based on the windowed panel's alpha. If windowed is visible, it drops
		/// to 0 and full screen goes to 1 with input enabled; otherwise the reverse.
		/// </summary>
		private void ToggleFullScreen()
		{
			bool windowedIsActive = Windowed_Panel.alpha > 0;
			float alpha = windowedIsActive ? 1 : 0;

			Windowed_Panel.alpha = 1 - alpha;
			Windowed_Panel.blocksRaycasts = Windowed_Panel.interactable = !windowedIsActive;

			FullScreen_Panel.alpha = alpha;
			FullScreen_Panel.blocksRaycasts = FullScreen_Panel.interactable = windowedIsActive;
		}

		/// <summary>
		/// Clears OnClose without calling it, so the end log and callback need Close. Both prepare
		/// handlers are removed so a pending preparation cannot start playback once hidden.
		/// </summary>
		public void Stop()
		{
			OnClose = null;
			enabled = false;
			Player.prepareCompleted -= PrepareCompleted;
			Player.prepareCompleted -= PrepareCompletedForScreenCast;
			LeanTween.alphaCanvas(Panel, 0, 0.5f);
			Panel.interactable = Panel.blocksRaycasts = false;

			Subtitle.Hide();
			ForegroundImage.SetActive(true);

			if (Player.isPlaying) 
			{
				FullScreen_PlayPauseButton.Toggle();
				Windowed_PlayPauseButton.Toggle();
				Player.Stop();
			}

			if (FullScreen_Panel.alpha > 0)
				ToggleFullScreen();
		}

		private void Close()
		{
			if (OnClose != null)
			{
				OnClose();
				OnClose = null;
			}
			Stop();
		}

		private void Update()
		{
			if (Player.frameCount > 0 && Player.isPlaying && Player.frame == (long)(Player.frameCount - 1) && FullScreen_Panel.alpha > 0)
			{
				ToggleFullScreen();
			}

			CheckLags();
		}

		/// <summary>
		/// Counts a new frame, or a prepared player that is not playing, as progress and records
		/// the time. If the hourglass starts fading out here, playback resumes at the recorded
		/// frame. With no new frame for over 0.5 seconds, the hourglass is shown.
		/// </summary>
		private void CheckLags()
		{
			if ((Player.isPrepared && !Player.isPlaying) || lastFrame != Player.frame)
			{
				if (HideLoadingHourGlass())
				{
					if (!Player.isPlaying)
						Player.Play();
					Player.frame = lastFrame;
				}
				lastFrame = Player.frame;
				lastFrameTime = DateTime.Now;
				return;
			}

			if ((DateTime.Now - lastFrameTime).TotalSeconds > lagTimeLapseThreshold)
			{
				ShowLoadingHourGlass();
				return;
			}

			HideLoadingHourGlass();
		}

		private void ShowLoadingHourGlass()
		{
			// The flag blocks a second fade while one runs; the tween's completion callback clears
			// it.
			if (LoadingHourglass.alpha != 1 && !isLoadingTweeningToShow)
			{
				LeanTween.alphaCanvas(LoadingHourglass, 1, 0.5f).setOnComplete(() => { isLoadingTweeningToShow = false; });
				isLoadingTweeningToShow = true;
			}
		}

		/// <summary>
		/// Returns true only when this call starts a fade-out, which CheckLags uses to resume
		/// playback after a stall.
		/// </summary>
		private bool HideLoadingHourGlass()
		{
			if (LoadingHourglass.alpha != 0 && !isLoadingTweeningToHide)
			{
				LeanTween.alphaCanvas(LoadingHourglass, 0, 0.5f).setOnComplete(() => { isLoadingTweeningToHide = false; });
				isLoadingTweeningToHide = true;
				return true;
			}

			return false;
		}
	}
}
