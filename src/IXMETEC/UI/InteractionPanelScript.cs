/*
 * A world-space clickable panel that appears when the player is near, fades with distance, and
 * broadcasts its signal ids when clicked. Each frame Update shows or hides the canvas against
 * AppearanceRay and turns the panel toward the camera if asked. It also sets the inner group's
 * alpha from distance bands and runs a shared focus check that blocks clicks while any registered
 * predicate is still false. Activate and Deactivate fade the outer CanvasGroup and propagate to
 * the panels in Tweens. When PanelName is set, the signals PanelName_Activate and
 * PanelName_Deactivate trigger the same calls. A click hides or destroys the panel before its
 * signals go out, as DestroyOnClick and HideOnClick decide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veldador.Player;
using RSG;
using TMPro;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IXMETEC.UI
{
    public class InteractionPanelScript : MonoBehaviour
    {
        #region Public accessors

        /// <summary>
        /// True while the outer group is visible at all; it says nothing about the distance-driven
        /// canvas.
        /// </summary>
        public bool IsActivate => m_CanvasGroup != null && m_CanvasGroup.alpha > 0;

        #endregion
        #region Serialize Fields

        /// <summary>
        /// When set, the panel is turned each frame to face along the camera's backward direction
        /// on the horizontal plane; InverseFace flips that direction.
        /// </summary>
        [SerializeField] private bool MustFacePlayer;
        [SerializeField] private bool InverseFace;

        [SerializeField] private string PanelName;
        /// <summary>
        /// Signal ids sent in array order on an accepted click; AddSignal appends to them.
        /// </summary>
        [SerializeField] private string[] SignalID;

        [Header("Tweening Properties")]
        [SerializeField] private bool HideOnClick = true;

        /// <summary>
        /// Panels activated and deactivated together with this one; an entry equal to this panel is
        /// skipped.
        /// </summary>
        [SerializeField]
        private List<InteractionPanelScript> Tweens =
            new List<InteractionPanelScript>();

        [SerializeField] private bool DestroyOnClick;
        [SerializeField] private Renderer AttachedRenderer;
        [SerializeField] private Button m_Button;

        [Header("Hover Border Color")]
        [SerializeField]
        Color hoverColor;

        [SerializeField]
        private Image borderImage;

        [Header("Object text")]
        [SerializeField] private TextMeshProUGUI m_TextComponent;
        [SerializeField] private Image Icon;

        #endregion

        #region Private Fields

        private Canvas m_Canvas;
        private CanvasGroup m_CanvasGroup;
        /// <summary>
        /// Child 0's CanvasGroup, whose alpha follows distance, while the outer group's alpha
        /// follows Activate and Deactivate.
        /// </summary>
        private CanvasGroup InnerCanvas;
        /// <summary>
        /// The formulas assume BlindRay &lt; OpaqueMinRay &lt;= OpaqueMaxRay &lt; AppearanceRay.
        /// Beyond AppearanceRay the canvas is off. Alpha falls from 1 to 0 between OpaqueMaxRay and
        /// AppearanceRay, stays at 1 down to OpaqueMinRay, rises from 0 to 1 between BlindRay and
        /// OpaqueMinRay, and is 0 under BlindRay.
        /// </summary>
        [Header("Opacity Properties")]

        [SerializeField]
        private float AppearanceRay;
        [SerializeField] private float OpaqueMaxRay;
        [SerializeField] private float OpaqueMinRay;
        [SerializeField] private float BlindRay;

        [SerializeField] private string panelText;

        [SerializeField] private bool DeactivateOnStart;

        /// <summary>
        /// Shared by all panels; false while any focus predicate is pending, which makes SendSignal
        /// ignore clicks.
        /// </summary>
        private static bool HasFocus = true;
        /// <summary>
        /// Predicates registered through TakeFocus; each is dropped once it returns true.
        /// </summary>
        private static List<Func<bool>> FocusOnInput = new List<Func<bool>>();
        /// <summary>
        /// Frame of the last check, so the shared list is processed once per frame however many
        /// panels update.
        /// </summary>
        private static int LastFramePredicatChecked = -1;

        #endregion

        #region Unity Methods

        private void Awake()
        {
            m_Canvas = GetComponent<Canvas>();
            m_CanvasGroup = GetComponent<CanvasGroup>();
            InnerCanvas = transform.GetChild(0).GetComponent<CanvasGroup>();

            // Lifts the canvas to half the renderer's height, with zero x and z offset. Example: a
            // bounds height of 2 puts it 1 unit up.
            if (AttachedRenderer != null)
                SetPosition();

            if (panelText != null && panelText != "")
                SetText();

            if (m_Button != null)
                m_Button.onClick.AddListener(SendSignal);

            CreateSignalCatchers();

            // The canvas starts off; OpacityByDistance turns it on once the player comes within
            // AppearanceRay.
            Hide();

            // Starts a fade to outer alpha 0 from Awake, so clicks are ignored until Activate or
            // the activate signal brings the panel back.
            if (DeactivateOnStart)
            {
                Deactivate();
            }
        }

        private void CreateSignalCatchers()
        {
            // Without a usable name no catchers are added, and the panel reacts only to direct
            // calls.
            if (String.IsNullOrWhiteSpace(PanelName)) return;

            SignalCatcher activate = gameObject.AddComponent<SignalCatcher>();
            activate.SetId(PanelName + "_Activate");
            activate.AddListener(Activate);

            SignalCatcher deactivate = gameObject.AddComponent<SignalCatcher>();
            deactivate.SetId(PanelName + "_Deactivate");
            deactivate.AddListener(() =>
            {
                Deactivate();
            });
        }

        private void SetPosition()
        {
            Vector3 vec = AttachedRenderer.bounds.size;
            vec.x = 0;
            vec.z = 0;
            m_Canvas.GetComponent<RectTransform>().localPosition = vec / 2;
        }

        private void SetText()
        {
            m_TextComponent.text = panelText;
        }

        public void SetText(string text)
        {
            m_TextComponent.text = text;
        }

        private void Update()
        {
            OpacityByDistance();

            // Check if pieces of UI can take focus (like AnswerInput)
            CheckPredicats();
        }

        private void OpacityByDistance()
        {
            var dist = GetDistanceFromPlayer();
            if (dist > AppearanceRay)
            {
                if (m_Canvas.enabled)
                {
                    Hide();
                }

                return;
            }
            else
            {
                // A distance exactly equal to AppearanceRay neither shows nor hides the canvas.
                if (!m_Canvas.enabled)
                {
                    if (dist < AppearanceRay)
                    {
                        Show();
                    }
                }
            }

            if (MustFacePlayer)
            {
                Vector3 toCamera = -Camera.main.transform.forward;
                if (InverseFace)
                {
                    toCamera = -toCamera;
                }

                // Flattened so the panel stays upright and turns only around the vertical axis.
                toCamera.y = 0;
                transform.forward = toCamera;
            }

            SetAlphaFromDistance(dist);
        }

        private float GetDistanceFromPlayer()
        {
            if (VeldadorPlayer.Instance != null)
            {
                Vector3 camPos = VeldadorPlayer.Instance.transform.position;
                // The player's height is replaced by the panel's, so only horizontal distance
                // counts.
                camPos.y = this.transform.position.y;
                return Vector3.Distance(this.transform.position, camPos);
            }

            // With no player instance the distance is 0, which with a non-negative BlindRay falls
            // in the lowest band and gives alpha 0.
            return 0f;
        }

        private void SetAlphaFromDistance(float distance)
        {
            if (distance > OpaqueMaxRay)
            {
                // Example: AppearanceRay 10, OpaqueMaxRay 6 and distance 8 give 1 - 2/4 = 0.5.
                InnerCanvas.alpha = 1 - (((distance - OpaqueMaxRay) / (AppearanceRay - OpaqueMaxRay)));
            }
            else if (distance > OpaqueMinRay && InnerCanvas.alpha != 1)
            {
                InnerCanvas.alpha = 1;
            }
            else if (distance > BlindRay)
            {
                // Example: BlindRay 1, OpaqueMinRay 3 and distance 2 give 0.5.
                InnerCanvas.alpha = ((distance - BlindRay) / (OpaqueMinRay - BlindRay));
            }
            else if (InnerCanvas.alpha != 0)
            {
                InnerCanvas.alpha = 0;
            }
        }

        public void SetDefaultColor()
        {
            borderImage.color = Color.white;
        }

        public void SetHoverColor()
        {
            borderImage.color = hoverColor;
        }

        private void Show()
        {
            m_Canvas.enabled = true;
        }

        private void Hide()
        {
            m_Canvas.enabled = false;
        }

        /// <summary>
        /// Speed is alpha per second, so 2 fades fully in or out in about half a second. The loop
        /// stops once alpha reaches or passes the target.
        /// </summary>
        private IEnumerator FadingByTime(float speed)
        {
            while ((speed < 0 && m_CanvasGroup.alpha > 0) || (speed > 0 && m_CanvasGroup.alpha < 1))
            {
                m_CanvasGroup.alpha += speed * Time.deltaTime;
                yield return 0;
            }
        }

        private IEnumerator HideWithFade(Action onEnd = null)
        {
            yield return FadingByTime(-2);
            // Disabling the component stops Update, which pauses distance handling and the focus
            // check until Activate enables it again.
            enabled = false;
            if (onEnd != null)
            {
                onEnd.Invoke();
            }
        }

        private IEnumerator ShowWithFade()
        {
            // Re-enables Update and the canvas before fading up from 0.
            enabled = true;
            m_Canvas.enabled = true;
            m_CanvasGroup.alpha = 0;
            yield return FadingByTime(2);
        }

        private void SendSignal()
        {
            // Ignores clicks on a panel that is faded out or out of range.
            if (m_CanvasGroup.alpha == 0 || !m_Canvas.enabled)
                return;

            // Also ignored while any focus predicate is pending.
            if (!HasFocus) return;

            // Hides the canvas, then sends each id in SignalID order.
            Action send = () =>
            {
                Hide();
                for (int i = 0; i < SignalID.Length; i++)
                {
                   SignalManager.SendSignal(SignalID[i]);
                }
            };

            // DestroyOnClick takes precedence over HideOnClick: fade out, send, then destroy, with
            // the destruction applied at the end of the frame.
            if (DestroyOnClick)
            {
                StartCoroutine(HideWithFade(() =>
                {
                    send();
                    Destroy(gameObject);
                }));
            }
            else if (HideOnClick)
            {
                var promise = Deactivate();
                // Deactivate returns null when the object is inactive in the hierarchy, and the
                // signals then go out at once.
                if (promise == null)
                {
                    send();
                    return;
                }
                promise.Then(() =>
                {
                    send();
                });
            }
            else send();
        }

        public void Activate()
        {
            Activate(false);
        }

        public void Activate(bool triggeredByTween)
        {
            // Stopping coroutines also cancels a fade started by a click, so that click's signals
            // are never sent.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ShowWithFade());
            }
            else
            {
                // Inactive objects cannot run coroutines, so the end of ShowWithFade is set
                // directly.
                enabled = true;
                m_CanvasGroup.alpha = 1;
            }

            // Tweened panels receive true and do not propagate further, so panels that list each
            // other do not recurse.
            if (!triggeredByTween)
            {
                foreach (var item in Tweens)
                {
                    if (item == this) continue;
                    item.Activate(true);
                }
            }
        }

        public Promise Deactivate()
        {
            return Deactivate(false);
        }

        public Promise Deactivate(bool triggeredByTween)
        {
            // Resolved when the fade-out ends. If a later Activate or Deactivate stops the
            // coroutine, this promise is never resolved.
            Promise promise = new Promise();
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(HideWithFade(() =>
                {
                    promise.Resolve();
                }));
            }
            else
            {
                m_CanvasGroup.alpha = 0;
                // Null tells callers there is nothing to wait for.
                promise = null;
            }

            if (!triggeredByTween)
            {
                foreach (var item in Tweens)
                {
                    if (item == this) continue;
                    item.Deactivate(true);
                }
            }

            return promise;
        }

        public void AddSignal(string signalID)
        {
            if (SignalID != null)
            {
                // Appends by copying into an array one slot longer; a null array becomes a
                // one-element array instead.
                string[] newTab = new string[SignalID.Length + 1];
                Array.Copy(SignalID, newTab, SignalID.Length);
                newTab.SetValue(signalID, newTab.Length - 1);
                SignalID = newTab;
                return;
            }

            SignalID = new string[1];
            SignalID[0] = signalID;
        }

        public static void TakeFocus(Func<bool> predicat)
        {
            if (predicat == null) return;
            // A registered predicate keeps clicks blocked on every panel until it returns true.
            FocusOnInput.Add(predicat);
        }

        private static void CheckPredicats()
        {
            if (LastFramePredicatChecked == Time.frameCount)
            {
                return;
            }

            if (FocusOnInput.Count > 0)
            {
                // Iterates backwards so RemoveAt does not skip the next entry.
                for (int i = FocusOnInput.Count - 1; i >= 0; i--)
                {
                    if (FocusOnInput[i] == null || FocusOnInput[i]())
                    {
                        FocusOnInput.RemoveAt(i);
                    }
                }

                // Example: a predicate that returns false for three frames keeps HasFocus false;
                // on the frame it returns true it is removed and HasFocus goes back to true in the
                // same pass.
                if (HasFocus && FocusOnInput.Count > 0)
                {
                    HasFocus = false;
                }
                else if (!HasFocus && FocusOnInput.Count == 0)
                {
                    HasFocus = true;
                }
            }
            

            LastFramePredicatChecked = Time.frameCount;
        }
        #endregion
    }
}
