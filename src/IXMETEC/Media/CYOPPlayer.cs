/*
 * Plays video clips or URLs onto a mesh or a phone's RawImage, in portions bounded by start and
 * end times, and registers players by id in a static dictionary. Initialize picks a clip from
 * Resources/Videos by file name or falls back to the URL, then prepares the player and routes its
 * audio to the Multimedia mixer group. Play shows the surface, seeks and starts playback, and
 * enabling the component lets Update watch for the end of the portion, which pauses and calls the
 * end callback. Stop hides the surface and, for mesh players, releases the player's view and
 * destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using Veldador.Modele;
using Veldador.Places;
using Veldador.Player;
using IXMETEC.Characters;
using IXMETEC.Tools;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IXMETEC.Media
{
	public class CYOPPlayer : MonoBehaviour
	{
		[SerializeField]
		private VideoPlayer m_VideoPlayer;

		[SerializeField]
		private RawImage m_Image;

		[SerializeField]
		private MeshRenderer m_MeshRenderer;

		[SerializeField]
		private string id;

		[SerializeField]
		private Transform lookAt;

		[SerializeField]
		private bool DisableClickOnPanels = false;

		private AudioSource CYOPaudio;

		private VideoClip CYOPclip;

		private AudioMixer mixer;

		/// <summary>
		/// Shared by all instances; Awake skips duplicate ids, and OnDestroy and SetID keep it in
		/// step.
		/// </summary>
		private static Dictionary<string, CYOPPlayer> dictionary = new Dictionary<string, CYOPPlayer>();

		private bool isInitializing = false;

		/// <summary>
		/// Frame seen when playback last started or a portion ended; Resume and RePrepare seek back
		/// to it.
		/// </summary>
		private long lastFrame = -1;

		/// <summary>
		/// End of the current portion in seconds, or -1 to play to the clip's end.
		/// </summary>
		private float TimeEndPortion;

		private System.Action OnEndPortion;

		private void Awake()
		{
			if (!(string.IsNullOrWhiteSpace(id)))
			{
				if (dictionary.ContainsKey(id))
				{
					// A second player with an id already registered destroys only this component,
					// not its object.
					Destroy(this);
				}
				else
				{
					dictionary.Add(id, this);
				}
			}

			if (m_VideoPlayer == null)
			{
				m_VideoPlayer = GetComponent<VideoPlayer>();
			}
			if (m_MeshRenderer == null)
			{
				m_MeshRenderer = GetComponent<MeshRenderer>();
			}

			mixer = Resources.Load<AudioMixer>("Audio/MainMixer");

			if (m_MeshRenderer != null)
			{
				m_MeshRenderer.enabled = false;
			}
			if (m_Image != null)
			{
				m_Image.enabled = false;
			}
			// Stays disabled until playback starts, so Update does not poll the video.
			enabled = false;
		}

		private void Update()
		{
			if (lastFrame == m_VideoPlayer.frame)
			{
				return;
			}
			// Ends the portion once time is past 0 and either reaches TimeEndPortion or is within
			// 5 frames of the last; with frameCount 300 it ends when frame reaches 295.
			if (m_VideoPlayer.time != 0d && ((TimeEndPortion != -1 && m_VideoPlayer.time >= TimeEndPortion) || ((long)m_VideoPlayer.frameCount <= m_VideoPlayer.frame + 5)))
			{
				lastFrame = m_VideoPlayer.frame;
				EndPortion();
			}
		}

		public void Initialize(string videoUrl, System.Action onEnd = null)
		{
			if (m_VideoPlayer == null)
			{
				m_VideoPlayer = GetComponent<VideoPlayer>();
				m_MeshRenderer = GetComponent<MeshRenderer>();
			}
			// Same URL already set: nothing reloads and onEnd is called at once.
			if (m_VideoPlayer.url == videoUrl)
			{
				if (onEnd != null)
				{
					onEnd();
				}
				return;
			}

			// For "a/b/intro.mp4" it loads the Resources clip "Videos/intro"; the file name is cut
			// at its first dot.
			string[] namefile = videoUrl.Split('/');
			var clipFile = Resources.Load<VideoClip>("Videos/" + namefile[namefile.Length - 1].Split('.')[0]);

			if (clipFile != null)
			{
				m_VideoPlayer.source = VideoSource.VideoClip;
				m_VideoPlayer.clip = clipFile;
			}
			else
			{
				m_VideoPlayer.source = VideoSource.Url;
				m_VideoPlayer.url = videoUrl;
			}
			m_VideoPlayer.time = 0;
			GameManager.Instance.StartCoroutine(Initialize(onEnd));
		}

		private IEnumerator Initialize(System.Action onEnd = null)
		{
			isInitializing = true;

			CYOPaudio = GetComponent<AudioSource>();

			if (CYOPaudio == null)
				CYOPaudio = gameObject.AddComponent<AudioSource>();

			CYOPaudio.playOnAwake = false;
			// Uses the first mixer group matching "Multimedia".
			CYOPaudio.outputAudioMixerGroup = mixer.FindMatchingGroups("Multimedia")[0];

			m_VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
			m_VideoPlayer.EnableAudioTrack(0, true);
			m_VideoPlayer.SetTargetAudioSource(0, CYOPaudio);
			CYOPaudio.Stop();

			m_VideoPlayer.Prepare();
			while (!m_VideoPlayer.isPrepared)
			{
				yield return 0;
			}

			if (m_Image != null)
			{
				m_Image.texture = m_VideoPlayer.texture;
			}

			if (onEnd != null)
			{
				onEnd();
			}

			// Cleared only after onEnd runs, so Resume does not start a second Initialize in the
			// meantime.
			isInitializing = false;
		}

		public void Play(VideoPart part, System.Action onEnd)
		{
			Show(part);
			TakeFocus();
			// VideoPart times are in milliseconds: StartTime 1500 seeks to 1.5 s, and EndTime -1
			// plays to the end.
			StartCoroutine(_Play(part.StartTime / 1000f));
			if (part.EndTime == -1)
			{
				TimeEndPortion = -1;
			}
			else
			{
				TimeEndPortion = part.EndTime / 1000f;
			}
			OnEndPortion = onEnd;
		}

		public void Play(VeldadorMedia media, System.Action onEnd)
		{
			Show(new VideoPart { m_Media = media });
			TakeFocus();
			StartCoroutine(_Play(0));
			this.TimeEndPortion = -1;
			OnEndPortion = onEnd;
		}

		private void TakeFocus()
		{
			// The focus condition becomes true once this player is destroyed.
			if (DisableClickOnPanels)
				InteractionPanelScript.TakeFocus(new System.Func<bool>(() => this == null));
		}

		private IEnumerator Prepare()
		{
			m_VideoPlayer.Prepare();
			while (!m_VideoPlayer.isPrepared)
			{
				yield return 0;
			}
		}

		/// <summary>
		/// Waits until the frame index has changed frameToWait times.
		/// </summary>
		private IEnumerator NextFrames(int frameToWait)
		{
			for (int i = 0; i < frameToWait; i++)
			{
				var frame = m_VideoPlayer.frame;
				while (frame == m_VideoPlayer.frame)
				{
					yield return 0;
				}
			}
		}

		private IEnumerator _Play(float time)
		{
			m_VideoPlayer.time = time;
			m_VideoPlayer.Play();
			CYOPaudio.Play();
			// After the frame first advances, lastFrame is recorded and Update polling is turned
			// on.
			yield return NextFrames(1);
			lastFrame = m_VideoPlayer.frame;
			enabled = true;
		}

		/// <summary>
		/// With no end time, reaching the end also stops and hides the player before the callback
		/// runs.
		/// </summary>
		private void EndPortion()
		{
			m_VideoPlayer.Pause();
			CYOPaudio.Pause();
			enabled = false;
			if (this.TimeEndPortion == -1)
			{
				Stop();
			}
			if (this.OnEndPortion != null)
				this.OnEndPortion();
		}

		public void Pause()
		{
			m_VideoPlayer.Pause();
			CYOPaudio.Pause();
			enabled = false;
		}

		public void Resume()
		{
			// If the video is no longer prepared, it re-initializes, seeks to lastFrame and calls
			// Resume again; during an Initialize it goes straight to playing.
			if (!isInitializing && !m_VideoPlayer.isPrepared)
			{
				StartCoroutine(Initialize(() => {
					m_VideoPlayer.frame = lastFrame;
					Resume();
				}));
				return;
			}
			if (m_MeshRenderer != null && !m_MeshRenderer.enabled)
			{
				m_MeshRenderer.enabled = true;
			}
			if (m_Image != null && !m_Image.enabled)
			{
				m_Image.enabled = true;
			}
			m_VideoPlayer.Play();
			CYOPaudio.Play();
			enabled = true;
		}

		public IEnumerator RePrepare()
		{
			m_VideoPlayer.Prepare();
			while (!m_VideoPlayer.isPrepared)
			{
				yield return null;
			}
			if (m_Image != null)
			{
				m_Image.texture = m_VideoPlayer.texture;
			}
			// Seeks to lastFrame and plays; if the component is disabled, as after Pause, it
			// pauses again at once.
			m_VideoPlayer.frame = lastFrame;
			m_VideoPlayer.Play();
			CYOPaudio.Play();
			if (!enabled)
			{
				m_VideoPlayer.Pause();
				CYOPaudio.Pause();
			}
		}

		private void Show(VideoPart part = null)
		{
			// The mesh path runs only when the mesh is hidden: it turns the player toward lookAt,
			// fades the alpha in and takes sound focus while this object exists.
			if (m_MeshRenderer != null && !m_MeshRenderer.enabled)
			{
				m_MeshRenderer.enabled = true;
				LookAt();
				StartCoroutine(ShowOrHide(m_MeshRenderer.material.color, 1f, (color) => {
					m_MeshRenderer.material.color = color;
				}));
				lb_Bird.TakeFocusOnSounds(() => this != null && gameObject != null);
			}
			if (m_Image != null)
			{
				if (Phone.Instance.currentScreen != Phone.PhoneScreen.VISIO)
				{
					// Re-initializes and shows the visio message when starting from 0, at frame 0
					// or for another URL; otherwise it resumes the message.
					if (part.StartTime == 0 || m_VideoPlayer.frame == 0 || m_VideoPlayer.url != part.m_Media.FullPath)
					{
						Initialize(part.m_Media.FullPath);
						Phone.Instance.ShowVisioMessage();
					}
					else
						Phone.Instance.ResumeVisioMessage();
				}
				m_Image.enabled = true;
				m_Image.texture = m_VideoPlayer.texture;
			}
		}

		public void PlayOneFrame()
		{
			StartCoroutine(_PlayOneFrame());
		}

		private IEnumerator _PlayOneFrame()
		{
			var frame = m_VideoPlayer.frame;
			m_VideoPlayer.Play();
			CYOPaudio.Play();
			while (frame == m_VideoPlayer.frame)
			{
				yield return 0;
			}
			m_VideoPlayer.Pause();
			CYOPaudio.Pause();
		}
		
		/// <summary>
		/// Also freezes the player while the video shows; StopLookingAt undoes both.
		/// </summary>
		private void LookAt()
		{
			if (lookAt == null)
			{
				return;
			}

			VeldadorPlayer.Instance.SmoothLookAt(lookAt, true);
			VeldadorPlayer.Instance.FreezePlayer();
		}

		private void StopLookingAt()
		{
			if (lookAt == null)
			{
				return;
			}

			// Drops the look target only if the camera still looks at this player's lookAt.
			if (VeldadorPlayer.Instance.SuiviCamera.m_LookAt == lookAt)
			{
				VeldadorPlayer.Instance.UnlookSecondTarget();
			}
			VeldadorPlayer.Instance.UnfreezePlayer();
		}

		private void Hide(System.Action onEnd = null)
		{
			if (m_MeshRenderer != null && m_MeshRenderer.enabled)
			{
				StartCoroutine(ShowOrHide(m_MeshRenderer.material.color, -1f, (color) => {
					m_MeshRenderer.material.color = color;
				}, onEnd));
			}
			if (m_Image != null && m_Image.enabled)
			{
				m_Image.enabled = false;
				onEnd();
			}
		}

		/// <summary>
		/// speed is the alpha change per second: 1 fades in over about 1 s, -1 fades out; alpha
		/// starts at 0 or 1 to match.
		/// </summary>
		private IEnumerator ShowOrHide(Color color, float speed, System.Action<Color> apply, System.Action onEnd = null)
		{
			if (speed > 0)
			{
				color.a = 0;
			}
			else
			{
				color.a = 1;
			}
			apply(color);
			while ((speed > 0 && color.a < 1) || (speed < 0 && color.a > 0))
			{
				yield return 0;
				color.a += speed * Time.deltaTime;
				apply(color);
			}
			if (onEnd != null)
			{
				onEnd();
			}
		}

		/// <summary>
		/// A mesh player is released and destroyed only after its fade-out; an Image player is
		/// hidden and the phone is closed.
		/// </summary>
		public void Stop()
		{
			Hide(() => {
				if (m_Image == null)
				{
					StopLookingAt();
					Destroy(gameObject);
				}
			});
			if (m_Image != null)
			{
				Phone.Instance.Hide();
			}
		}

		/// <summary>
		/// Frees the id so a later player can register it. A duplicate frees nothing.
		/// </summary>
		private void OnDestroy()
		{
			if (!string.IsNullOrWhiteSpace(id) && dictionary.ContainsKey(id) && dictionary[id] == this)
			{
				dictionary.Remove(id);
			}
		}

		public static bool ContainsKey(string key)
		{
			return dictionary.ContainsKey(key);
		}

		public static CYOPPlayer GetCYOP(string key)
		{
			if (dictionary.ContainsKey(key))
			{
				return dictionary[key];
			}
			return null;
		}

		/// <summary>
		/// Moves this player's registration to the new id; if another player already holds that id,
		/// that one stays registered.
		/// </summary>
		public void SetID(string _id)
		{
			if (_id != id && dictionary.ContainsKey(id) && dictionary[id] == this)
			{
				dictionary.Remove(id);
			}
			id = _id;
			if (!dictionary.ContainsKey(id))
			{
				dictionary.Add(id, this);
			}
		}

		/// <summary>
		/// Returns the first non-null registered player found, or null if there is none.
		/// </summary>
		public static CYOPPlayer GetUnique()
		{
			foreach (var cyop in dictionary.Values)
			{
				if (cyop != null)
				{
					return cyop;
				}
			}
			return null;
		}
	}
}
