/*
 * Displays one media entry in the library list. SetMedia picks the icon, color and title and
 * registers the item in a video or document dictionary. The buttons wired in Awake open the media,
 * add it to the library's download list, or download it alone through static Library calls.
 */
using System.Collections.Generic;
using Veldador.Modele;
using Veldador.UI;
using TMPro;
using IXMETEC.Module;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;


namespace Veldador
{
	public class LibraryItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI Title;
		[SerializeField] private Button Button;
		[SerializeField] private Button DownloadButton;
		[SerializeField] private Toggle Toggle;

		[Header("Icon colors")]
		[SerializeField] private Image BakcgroundIcon;
		[SerializeField] private Color VideoColor;
		[SerializeField] private Color DocumentsColor;

		[Header("Icons")]
		[SerializeField] private Image Icon;
		[SerializeField] private Sprite VideoIcon;
		[SerializeField] private Sprite DocumentIcon;
        
		public VeldadorMedia Media;
        
		/// <summary>
		/// Listeners are attached once here and SetMedia leaves them alone, so every handler acts
		/// on whatever Media was set last.
		/// </summary>
		private void Awake()
		{
			Button.onClick.AddListener(ShowMedia);
			Toggle.onValueChanged.AddListener(SetMediaSelectedToDownload);
			DownloadButton.onClick.AddListener(DownloadOneMedia);
		}

		public void SetMedia(VeldadorMedia media, Dictionary<string, LibraryItem> Documents,Dictionary<string, LibraryItem> Videos)
		{
			Media = media;
			// Only the exact slug "file_video" counts as a video; any other slug is treated as a
			// document.
			bool isVideo = media.mediaType.Slug == "file_video";
			Icon.sprite = isVideo ? VideoIcon : DocumentIcon;
			BakcgroundIcon.color = isVideo ? VideoColor : DocumentsColor;

			string title = string.IsNullOrEmpty(media.Title) ? isVideo ? "Vidéo pédagogique" : "Grain pédagogique" : Utilities.NormalizeString(media.Title);
			// The GameObject name is also the dictionary key: title "Pompe" with id 12 gives
			// "Pompe-12". Dictionary.Add throws if that key is already present.
			name = title + "-" + Media.id;

			Title.text = title;
			(isVideo ? Videos : Documents).Add(name, this);

			// Videos cannot be selected for download or downloaded one by one. The item may be a
			// clone or a reuse of a video's item, so a document shows both again.
			DownloadButton.gameObject.SetActive(!isVideo && !Toggle.isOn);
			Toggle.gameObject.SetActive(!isVideo);
		}

		/// <summary>
		/// The library is hidden first and shown again from the close callback of the document
		/// reader or the video player.
		/// </summary>
		private void ShowMedia()
		{
			Library.Hide();
			if (Media.mediaType.Slug != "file_video")
			{
				DocumentReader.DisplayMultiple(new[] { Media }, true, (docReader) => {
					docReader.Destroy();
					Library.Show();
				});
			}
			else 
			{
				VideoPedagogique.Instance.Show(Media, Library.Show);
			}
		}

		private void SetMediaSelectedToDownload(bool isSelected)
		{
			Library.AddOrRemoveMediaToDownloadList(isSelected, Media);
			if (isSelected) {
				DownloadButton.gameObject.SetActive(false);
			} else 
			{
				DownloadButton.gameObject.SetActive(true);
			}
		}
		
		private void DownloadOneMedia() => Library.DownloadOneMedia(Media);
	}
}
