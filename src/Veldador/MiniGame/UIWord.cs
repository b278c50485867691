/*
 * A draggable vocabulary label. When hovered, it writes its definition into a shared text field,
 * mirrors the hover onto its paired UIDropZone, and recolours itself from the palettes on
 * VocabularyLabelColorStates. A static Selected field lets one clicked label claim the definition
 * field: while some other label is selected, hovering this one clears the field. Dragging works
 * only after Play. The label leaves its layout, moves up to its great-grandparent and follows the
 * mouse. On release it keeps its current parent if SetInDropZone was called during the drag, and
 * otherwise goes back to WordZone.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Veldador.Tools;

namespace Veldador.MiniGame
{
    public class UIWord : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Zone paired with this label through SetDropZoneTarget. Hover is forwarded to it only for
        /// real pointer events.
        /// </summary>
        private UIDropZone m_DropZoneTarget;

        [SerializeField]
        private TextMeshProUGUI m_TitleField;
        [SerializeField]
        private ContentSizeFitter ContentSizeFitter;
        /// <summary>
        /// Set by SetText. While it is null, OnPointerEnter returns at once.
        /// </summary>
        private TextMeshProUGUI m_DefinitionField;
        private RectTransform m_Layout;
        private string Definition;

        private bool IsDragging;
        private bool CanBeDragged;
        /// <summary>
        /// Recomputed only in OnUpdate, reset on every drag event and set by SetInDropZone.
        /// </summary>
        private bool IsInDropZone;


        [SerializeField]
        private Image BorderImage;
        [SerializeField]
        private Image BackgroundImage;
        [SerializeField]
        private Sprite BorderSprite;
        [SerializeField]
        private Sprite RoundedBorderSprite;
        [Serializable]
        private struct ColorState
        {
            [Header("Colors")]
            public Color Border;
            public Color Background;
            public Color Text;

            [Space]
            public FontStyles Style;
        }
        [SerializeField]
        private ColorState NormalColorState;
        [SerializeField]
        private ColorState SelectedColorState;
        [SerializeField]
        private ColorState DragColorState;
        [SerializeField]
        private ColorState InDropZoneColorState;
        [SerializeField]
        private ColorState CorrectionInDropZoneColorState;
        [SerializeField]
        private ColorState ErrorInDropZoneColorState;

        private Animator ColorAnimator;

        private LayoutElement m_LayoutElement;
        /// <summary>
        /// Parent a cancelled drag and SeeMyAnswer return to. Each completed drag updates it.
        /// </summary>
        private Transform InitialParent;
        /// <summary>
        /// Sibling slot saved when a drag starts, so a cancelled drag restores the label's original
        /// place in the list.
        /// </summary>
        private int InitialSiblingPosition;
        /// <summary>
        /// Parent captured at Start. A label released outside any zone goes back here.
        /// </summary>
        public Transform WordZone;

        /// <summary>
        /// Shared by all labels, so at most one label is selected at a time.
        /// </summary>
        static UIWord Selected;
        void Start()
        {
            ColorAnimator = GetComponent<Animator>();
            m_LayoutElement = GetComponent<LayoutElement>();
            InitialParent = transform.parent;
            WordZone = transform.parent;
        
        }
        private void OnUpdate()
        {
            // GetComponentInParent starts at the parent itself, so a parent or any ancestor with a
            // UIDropZone makes this true. Only the cancelled-drag branch of OnEndDrag calls it.
            IsInDropZone = transform.parent.GetComponentInParent<UIDropZone>();
        }
        public void SetText(string title, string definition, TextMeshProUGUI definitionField, RectTransform layout)
        {
            // Turns a written "\n" into a real line break, as UIDropZone.CheckItem does, so
            // GetName matches the zone's name.
            title = title.Replace("\\n", "\n");

            m_TitleField.text = title;
            Definition = definition;
            m_DefinitionField = definitionField;
            m_Layout = layout;
        }

        public void SetDropZoneTarget(UIDropZone dz)
        {
            m_DropZoneTarget = dz;
        }

        public void Preparation()
        {
            CanBeDragged = false;
        }

        public void Play()
        {
            CanBeDragged = true;
            // Each Play call resets the label to the normal colours.
            SetColors(VocabularyLabelColorStates.NormalColorState);
        }
        public void End()
        {
            CanBeDragged = false;
        }


        public void IsCorrect()
        {
            // A label that is not in a zone keeps its current colours.
            if(IsInDropZone)
            {
                SetColors(VocabularyLabelColorStates.CorrectionInDropZoneColorState);
            }
        }
        public void IsError()
        {
            if (IsInDropZone)
            {
                SetColors(VocabularyLabelColorStates.ErrorInDropZoneColorState);
            }
        }
        public void OnPointerEnter(PointerEventData eventData)
        {

            if (m_DefinitionField == null || !gameObject.activeSelf)
            {
                return;
            }
            if (Selected == null || Selected == this)
            {
                // Only an exactly empty string clears the field. A null Definition still writes
                // the "DÉFINITION :" heading with nothing after it.
                if (Definition != "")
                {
                    m_DefinitionField.text = "DÉFINITION :\n" + Definition;
                }
                else
                {
                    m_DefinitionField.text = "";
                }
            }
            else
            {
                m_DefinitionField.text = "";
            }

            // Hover reaches the zone only outside play and while the label is not placed, matching
            // the zone's own rule in the other direction.
            if (eventData != null && m_DropZoneTarget != null && !IsInDropZone && !CanBeDragged)
            {
                m_DropZoneTarget.OnPointerEnter(null);
            }

            if (!transform.parent.gameObject.activeSelf)
            {
                return;
            }

            // A placed label keeps its zone colours when hovered.
            if (!IsInDropZone) SetColors(VocabularyLabelColorStates.SelectedColorState);

            StartCoroutine(ForceRebuild());
        }
        /// <summary>
        /// A first click selects the label, replacing any other selected label. A second click on
        /// the same label deselects it and leaves the selected colours until the pointer exits.
        /// Placed labels ignore clicks.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInDropZone)
            {
                return;
            }
            if (Selected!=this)
            {
                Selected = this;
                return;
            }

            SetColors(VocabularyLabelColorStates.SelectedColorState);
            Selected = null;
        }

        IEnumerator ForceRebuild()
        {
            // Rebuilds m_Layout now and once more a frame later. m_Layout is set only by SetText,
            // so SetText must run before any hover or drop.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
            yield return 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (eventData != null && m_DropZoneTarget != null)
            {
                m_DropZoneTarget.OnPointerExit(null);
            }

            // The normal colours come back on exit only for a label that is neither placed nor
            // selected.
            if (!IsInDropZone&& Selected!=this)
            {
                SetColors(VocabularyLabelColorStates.NormalColorState);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!CanBeDragged)
            {
                return;
            }

            // Cleared on every drag event while dragging is allowed. Only a later SetInDropZone
            // call, made before OnEndDrag, makes the drop count as inside a zone.
            IsInDropZone = false;

            // Runs only on the first drag event. It turns off the background's raycast so the
            // label stops catching the pointer and the zones under the cursor can receive it. It
            // also drops out of the layout group and moves three levels up, so those ancestors
            // must exist.
            if (!IsDragging)
            {
    			Vocabulary_DragNDropController.OnDrag(transform, m_TitleField.text);
                SetColors(VocabularyLabelColorStates.DragColorState);
                BackgroundImage.raycastTarget = false;
                IsDragging = true;
                m_LayoutElement.ignoreLayout = true;
                InitialSiblingPosition = transform.GetSiblingIndex();
                transform.SetParent(transform.parent.parent.parent);
            }


            // Moves to Input.mousePosition on every drag event.
            transform.position = Input.mousePosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Dragging was disabled mid-drag, so the label goes back to its previous parent and
            // slot, with the colours, raycasts and layout it had before the drag.
            if(!CanBeDragged)
            {
                transform.SetParent(InitialParent);
                transform.SetSiblingIndex(InitialSiblingPosition);
                if (IsDragging)
                {
                    OnUpdate();
                    // Only here is the in-zone state recomputed, from where the label now sits.
                    SetColors(IsInDropZone ? VocabularyLabelColorStates.InDropZoneColorState : VocabularyLabelColorStates.NormalColorState);
                    BackgroundImage.raycastTarget = true;
                    IsDragging = false;
                    m_LayoutElement.ignoreLayout = false;
                }
                return;
            }

            Vocabulary_DragNDropController.EndDrag();

            // The in-zone flag is reset on each drag event, so it reflects only a SetInDropZone
            // call made after the last drag event. A placed label keeps whatever parent it has at
            // this point.
            if (!IsInDropZone)
            {
                transform.SetParent(WordZone);
                SetColors(VocabularyLabelColorStates.NormalColorState);
                SetBorders(false);
            }
            else
            {
                SetColors(VocabularyLabelColorStates.InDropZoneColorState);
                SetBorders(true);
            }
            // Later cancelled drags and SeeMyAnswer return to this new parent.
            InitialParent = transform.parent;
            BackgroundImage.raycastTarget = true;
            IsDragging = false;
            m_LayoutElement.ignoreLayout = false;
            StartCoroutine(ForceRebuild());
        }

        /// <summary>
        /// Placing a label also releases the selection if this label held it.
        /// </summary>
        public void SetInDropZone()
        {
            IsInDropZone = true;
            if(Selected==this)
            {
                Selected = null;
            }
        }

        /// <summary>
        /// The state objects come from the VocabularyLabelColorStates singleton. Before its Awake
        /// runs they are null, and reading from them throws.
        /// </summary>
        private void SetColors(VocabularyLabelColorStates.ColorState colors)
        {
            m_TitleField.color = colors.Text;
            m_TitleField.fontStyle = colors.Style;
            BackgroundImage.color = colors.Background;
            BorderImage.color = colors.Border;

        }

        public string GetName()
        {
            return m_TitleField.text;
        }
        /// <summary>
        /// Passing true stretches the title over its parent, turns on auto-sizing and turns the
        /// size fitter off. Passing false anchors the title to a vertical centre line, fixes the
        /// font size at 15 and turns the fitter back on.
        /// </summary>
        void SetBorders(bool correction)
        {
            ContentSizeFitter.enabled = !correction;
            m_TitleField.enableAutoSizing = correction;
            m_TitleField.enableWordWrapping = true;
            if (correction)
            {
                (m_TitleField.transform as RectTransform).anchorMin = Vector2.zero;
                (m_TitleField.transform as RectTransform).anchorMax = Vector2.one;
            }
            else
            {
                (m_TitleField.transform as RectTransform).anchorMin = new Vector2(0.5f,0);
                (m_TitleField.transform as RectTransform).anchorMax = new Vector2(0.5f, 1);
                m_TitleField.fontSize =15;
            }
            (m_TitleField.transform as RectTransform).sizeDelta = Vector2.zero;
        }

        public void SeeCorrection(Transform dropzone)
        {

            // Because worldPositionStays is false, the label keeps its local values, which
            // UIDropZone.SeeCorection then overwrites to fill the zone.
            transform.SetParent(dropzone,false);
            SetBorders(true);
            SetColors(VocabularyLabelColorStates.CorrectionInDropZoneColorState);
        }
        public void SeeMyAnswer()
        {
            // This uses the one-argument SetParent, which keeps the world position. The zone then
            // resets the local position and anchors.
            transform.SetParent(InitialParent);
            SetBorders(true);
            SetColors(VocabularyLabelColorStates.ErrorInDropZoneColorState);
        }

    }
}
