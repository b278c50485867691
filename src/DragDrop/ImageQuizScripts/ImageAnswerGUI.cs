/*
 * Runs one image answer that can be dragged between outline slots. Initialize binds it to a slot,
 * makes that slot its drag home and loads its picture. The drag component's pick-up, drag and drop
 * events are passed on with this object as the argument. A slot change can just reassign the slot,
 * or it can also move the home so the image glides to the new slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DragDrop.UI;
using IXMETEC.Tools;
using UnityEngine.Networking;
using IXMETEC.Module;

namespace DragDrop.ImageQuizScripts
{
	[RequireComponent(typeof(GUIMouseDragDrop))]
	public class ImageAnswerGUI : MonoBehaviour
	{
		public Image img;
		
		/// <summary>
		/// The image stays disabled until the texture arrives. On a network or HTTP error the
		/// message is logged and the image stays hidden.
		/// </summary>
		public void LoadImageFromPath(string path)
		{
			img.enabled = false;
			var webRequest = UnityWebRequestTexture.GetTexture(path);
			webRequest.SendWebRequest().completed += (x) =>
			{
				if (webRequest.isNetworkError || webRequest.isHttpError) {
					Debug.Log(webRequest.error);
				}
				else {
					Texture2D tex = DownloadHandlerTexture.GetContent(webRequest);
					// The sprite covers the whole texture and has a centred pivot.
					var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
					img.enabled = true;
					img.sprite = sprite;
				}
			};
		}
		
		private ImageOutlineGUI outline;
		private GUIMouseDragDrop dragDrop;

		public Action<ImageAnswerGUI> onPickedUp;
		public Action<ImageAnswerGUI> onDragged;
		public Action<ImageAnswerGUI> onDropped;

		public ImageOutlineGUI Outline
		{
			get { return outline; }
		}

		public GUIMouseDragDrop DragDrop
		{
			get { return dragDrop; }
		}

		private Queue<System.Action> lateUpdateQueue = new Queue<System.Action>();

		public int AnswerIndex { get; private set; }
		
		void LateUpdate()
		{
			while (lateUpdateQueue.Count > 0)
			{
				lateUpdateQueue.Dequeue().Invoke();
			}
		}

		/// <summary>
		/// Once a slot is set, a second call is ignored, so the drag events are never subscribed
		/// twice.
		/// </summary>
		public void Initialize (ImageOutlineGUI line, int index, string media_id)
		{
			if(outline != null) return;

			outline = line;
			dragDrop = GetComponent<GUIMouseDragDrop>();
			
			dragDrop.onPickedUp += OnPickedUp;
			dragDrop.onDragged += OnDragged;
			dragDrop.onDropped += OnDropped;

			GetComponent<GUIMouseDragDrop>().homeTransform = outline.transform;
			transform.position = outline.transform.position;
			AnswerIndex = index;
			Utilities.LoadImageFromMedia(media_id,img);
		}
		
		private void OnPickedUp (GUIMouseDragDrop obj)
		{
			if(onPickedUp != null) onPickedUp(this);
		}
		private void OnDropped (GUIMouseDragDrop obj)
		{
			if(onDropped != null) onDropped(this);
		}

		private void OnDragged (GUIMouseDragDrop obj)
		{
			if(onDragged != null) onDragged(this);
		}

		public void ChangeOutlineSilent (ImageOutlineGUI line)
		{
			outline = line;
		}

		/// <summary>
		/// Unlike ChangeOutlineSilent, this also moves the drag home. The sine curve maps 0 to 0,
		/// 0.5 to about 0.71 and 1 to 1, so the motion eases out.
		/// </summary>
		public void UpdateOutline (ImageOutlineGUI line)
		{
			outline = line;
			GetComponent<GUIMouseDragDrop>().SwitchHomeTransform(outline.transform, 0.4f, (x) => Mathf.Sin(x * Mathf.PI / 2f));
		}

		
	}
}
