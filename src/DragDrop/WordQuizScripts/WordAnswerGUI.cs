/*
 * A draggable word card bound to an outline slot. It passes on its drag and drop events with
 * itself as the argument. Whenever its slot changes, it queues a resize so the slot takes the
 * card's size in the next LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DragDrop.UI;
using TMPro;

namespace DragDrop.WordQuizScripts
{
	[RequireComponent(typeof(GUIMouseDragDrop))]
	public class WordAnswerGUI : MonoBehaviour
	{
		
		public TextMeshProUGUI text;

		private WordOutlineGUI outline;
		private GUIMouseDragDrop dragDrop;

		public Action<WordAnswerGUI> onDragged;
		public Action<WordAnswerGUI> onDropped;

		public WordOutlineGUI Outline
		{
			get { return outline; }
		}

		public GUIMouseDragDrop DragDrop
		{
			get { return dragDrop; }
		}

		private Queue<Action> lateUpdateQueue = new Queue<Action>();

		public int AnswerIndex { get; private set; }
		
		/// <summary>
		/// Runs the queued slot resizes after this frame's Update calls. Each lambda reads the
		/// outline field when it runs, so several resizes queued in one frame all size the latest
		/// slot.
		/// </summary>
		void LateUpdate()
		{
			while (lateUpdateQueue.Count > 0)
			{
				lateUpdateQueue.Dequeue().Invoke();
			}
		}
		
		public void Initialize (WordOutlineGUI line, int index)
		{
			if(outline != null) return;

			outline = line;
			dragDrop = GetComponent<GUIMouseDragDrop>();
			
			dragDrop.onDragged += OnDragged;
			dragDrop.onDropped += OnDropped;
			lateUpdateQueue.Enqueue(()=>
			{
				outline.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
			});

			GetComponent<GUIMouseDragDrop>().homeTransform = outline.transform;
			transform.position = outline.transform.position;
			AnswerIndex = index;
		}
		
		private void OnDropped (GUIMouseDragDrop obj)
		{
			if(onDropped != null) onDropped(this);
		}

		private void OnDragged (GUIMouseDragDrop obj)
		{
			if(onDragged != null) onDragged(this);
		}

		/// <summary>
		/// Reassigns the slot without moving the drag home, so a card being dragged stays under the
		/// pointer. WordQuiz's drop handler later calls UpdateOutline to settle the card.
		/// </summary>
		public void ChangeOutlineSilent (WordOutlineGUI line)
		{
			outline = line;
			lateUpdateQueue.Enqueue(()=>
			{
				outline.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
			});
		}

		public void UpdateOutline (WordOutlineGUI line)
		{
			outline = line;
			lateUpdateQueue.Enqueue(()=>
			{
				outline.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
			});
			GetComponent<GUIMouseDragDrop>().SwitchHomeTransform(outline.transform, 0.4f, (x) => Mathf.Sin(x * Mathf.PI / 2f));
		}
	}
}
