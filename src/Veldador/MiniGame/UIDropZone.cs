/*
 * A drop slot for the vocabulary drag-and-drop mini-game, paired with one UIWord label. It shows
 * its state by setting Animator triggers, and it forwards pointer enter and exit to the static
 * Vocabulary_DragNDropController and to its paired word. The word forwards hover back to the zone
 * with a null eventData, and each side forwards only when eventData is non-null, so a hover is
 * never bounced back and forth. The phase calls Preparation, PrePlay, Play and End switch
 * CanBeDropped on and off, and End asks the paired word to show correct or error colours. Update
 * recomputes isFilled every frame from the zone's child count.
 */
using System;
using System.Collections.Generic;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Veldador.MiniGame
{
    public class UIDropZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Expected answer that CheckItem compares against. It may hold a written "\n", which
        /// CheckItem turns into a line break before comparing.
        /// </summary>
        [SerializeField]
        private string m_ItemName;

        /// <summary>
        /// Label paired with this zone through SetWordTarget. End, SeeCorection and SeeMyAnswer
        /// dereference it without a null check, so it must be set before any of them runs.
        /// </summary>
        private UIWord m_WordTarget;
        [SerializeField]
        private Color ColorNotFilled;
        [SerializeField]
        private Color ColorFilled;
        private Animator ColorAnimator;

        /// <summary>
        /// True only between Play and the next End or Preparation. It chooses the Highlight trigger
        /// during play and GreenHighlight outside it.
        /// </summary>
        private bool CanBeDropped;
        /// <summary>
        /// Set by Filled, and cleared by Preparation and by Update when the zone has no child. When
        /// set, the correction views leave the paired word where it is.
        /// </summary>
        private bool HasWord;
        public bool IsCorrect;
        public bool isFilled; 
        /// <summary>
        /// Created by the first OnFilled call. While it is null, Filled runs no callbacks.
        /// </summary>
        private List<Action> CallOnFilled; 
        private void Awake()
        {
            ColorAnimator = GetComponent<Animator>();
            Debug.Log("Test"); 
        }
        private void Update()
        {
            // Any child counts as filled, such as a label reparented here. An empty zone also
            // loses IsCorrect and HasWord each frame, so this class never leaves IsCorrect true
            // while the zone is empty.
            if(transform.childCount>0)
            {
                isFilled = true; 
            }
            else
            {
                isFilled = false; 
                IsCorrect = false;
                HasWord = false; 
            }
        }
        public string GetName()
        {
            return m_ItemName;
        }

        public void SetName(string name)
        {
            m_ItemName = name;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Every trigger is reset before one is set, so a trigger left pending by an earlier
            // event cannot fire after this one.
            ColorAnimator.ResetTrigger("GreenHighlight");
            ColorAnimator.ResetTrigger("Lowlight");
            ColorAnimator.ResetTrigger("Filled");
            ColorAnimator.ResetTrigger("Blink");
            ColorAnimator.ResetTrigger("Highlight");
            if (CanBeDropped)
            {
                ColorAnimator.SetTrigger("Highlight");
            }
            else
            {
                ColorAnimator.SetTrigger("GreenHighlight");
            }

            Vocabulary_DragNDropController.DropZoneEnter(transform);

            // Only real pointer events are forwarded, only outside play and only while no word is
            // placed. The paired label then reacts as if it were hovered too.
            if (eventData != null && m_WordTarget != null && !CanBeDropped && !HasWord)
            {
                m_WordTarget.OnPointerEnter(null);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ColorAnimator.ResetTrigger("GreenHighlight");
            ColorAnimator.ResetTrigger("Highlight");
            ColorAnimator.ResetTrigger("Filled");
            ColorAnimator.ResetTrigger("Blink");

            ColorAnimator.SetTrigger("Lowlight");

            Vocabulary_DragNDropController.DropZoneExit();

            if (eventData != null && m_WordTarget != null)
            {
                m_WordTarget.OnPointerExit(null);
            }
        }

        public bool CheckItem(string name)
        {
            // Both sides are lowered first, so case never changes the match. A null name or
            // m_ItemName throws. The word turned a written \n into a line break, so the zone's
            // name does too.
            return Utilities.CompareNormalizedStrings(name.ToLower(), m_ItemName.Replace("\\n", "\n").ToLower(), true);
        }

        public void SetWordTarget(UIWord word)
        {
            m_WordTarget = word;
        }

        /// <summary>
        /// Callbacks run in the order they were registered, and one added twice runs twice.
        /// </summary>
        public void Filled()
        {
            HasWord = true;

            ColorAnimator.ResetTrigger("GreenHighlight");
            ColorAnimator.ResetTrigger("Highlight");
            ColorAnimator.ResetTrigger("Lowlight");
            ColorAnimator.ResetTrigger("Blink");
            ColorAnimator.SetTrigger("Filled");
            if (CallOnFilled == null) return;
            foreach (Action a in CallOnFilled)
            {
                Debug.Log(a);
                a();
            }
        }
        /// <summary>
        /// Callbacks are only added; none is ever removed.
        /// </summary>
        public void OnFilled(Action a)
        {
            if (CallOnFilled == null)
                CallOnFilled = new List<Action>();
            CallOnFilled.Add(a);
        }
        public void Preparation()
        {
            HasWord = CanBeDropped = false;
        }

        public void PrePlay()
        {
            ColorAnimator.ResetTrigger("GreenHighlight");
            // Unlike the other methods, this one sets Lowlight in the middle of its resets rather
            // than resetting it.
            ColorAnimator.SetTrigger("Lowlight");
            ColorAnimator.ResetTrigger("Filled");
            ColorAnimator.ResetTrigger("Blink");
            ColorAnimator.ResetTrigger("Highlight");
        }

        public void Play()
        {
            CanBeDropped = true;
        }

        public void End()
        {
            CanBeDropped = false;

            // IsCorrect is only ever cleared in this class, so the word shows the correct colours
            // only if other code has set this flag true.
            if (IsCorrect)
            {
                m_WordTarget.IsCorrect();
            }
            else
            {
                m_WordTarget.IsError();
            }
        }

        /// <summary>
        /// Does nothing when a word is already in the zone. Otherwise the paired word moves into
        /// this zone. Anchors of 0..1 with a zero sizeDelta make its rect exactly cover the zone,
        /// and it takes the zone's scale.
        /// </summary>
        public void SeeCorection()
        {
            if(HasWord)
            {
                return;
            }

            m_WordTarget.SeeCorrection(transform);
            (m_WordTarget.transform as RectTransform).sizeDelta = Vector2.zero;
            (m_WordTarget.transform as RectTransform).anchorMin = Vector2.zero;
            (m_WordTarget.transform as RectTransform).anchorMax = Vector2.one;
            m_WordTarget.transform.localScale = transform.localScale;
            m_WordTarget.transform.localPosition = Vector3.zero;
        }
        /// <summary>
        /// Same stretch as SeeCorection, but the word goes back to its own InitialParent instead of
        /// into this zone.
        /// </summary>
        public void SeeMyAnswer()
        {
            if (HasWord)
            {
                return;
            }

            m_WordTarget.SeeMyAnswer();
            (m_WordTarget.transform as RectTransform).sizeDelta = Vector2.zero;
            (m_WordTarget.transform as RectTransform).anchorMin = Vector2.zero;
            (m_WordTarget.transform as RectTransform).anchorMax = Vector2.one;
            m_WordTarget.transform.localScale = transform.localScale;
            m_WordTarget.transform.localPosition = Vector3.zero;
        }
        /// <summary>
        /// Only clears pending triggers. It sets no new trigger and leaves Blink untouched.
        /// </summary>
        public void Wrong()
        {
            ColorAnimator.ResetTrigger("GreenHighlight");
            ColorAnimator.ResetTrigger("Highlight");
            ColorAnimator.ResetTrigger("Lowlight");
            ColorAnimator.ResetTrigger("Filled");
        }
    }
}
