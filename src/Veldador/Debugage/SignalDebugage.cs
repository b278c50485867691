/*
 * Debug panel for sending a typed signal through SignalManager and recalling earlier ones. Ten
 * history buttons are created from a template and filled from a "|" separated PlayerPrefs string;
 * clicking one copies its label into the input field. Showing and hiding fade the canvas group
 * over half a second, and IsTweening blocks a new fade until the current one completes.
 */
using Veldador.Tools;
using Veldador.UI;
using System;
using TMPro;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Debugage
{
    public class SignalDebugage : MonoBehaviour
    {
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] private Button MenuButton;
        [SerializeField] private TMP_InputField SignalLabel;
        [SerializeField] private Button SendButton;
        [SerializeField] private LabeledButton HistoryTemplate;

        /// <summary>
        /// HistoryLength is static, so it is already 10 when this instance field is created.
        /// </summary>
        private LabeledButton[] SignalHistory = new LabeledButton[HistoryLength];
        private static readonly int HistoryLength = 10;
        /// <summary>
        /// Count of slots filled so far; AddSignalToHistory takes it modulo HistoryLength to pick
        /// the slot to write.
        /// </summary>
        private int HistoryOffset;
        private char[] SplitSeparator = new char[] { '|' };
        private bool IsTweening;


        void Awake()
        {
            SendButton.onClick.AddListener(Send);
            SetHistory();
        }

        private void SetHistory()
        {
            string[] signals = PlayerPrefs.GetString("debugage.signal.history").Split(SplitSeparator);

            IXMETEC.Tools.Utilities.InstantiateFromTemplate(HistoryTemplate, HistoryLength, (index, item) =>
            {
                SignalHistory[index] = item;
                item.AddListener(() =>
                {
                    SignalLabel.text = item.Label;
                });

                // Stored entries fill the first slots in order and advance HistoryOffset; the
                // remaining slots stay hidden until a signal is sent.
                if (signals.Length > index)
                {
                    item.Label = signals[index];
                    HistoryOffset++;
                }
                else
                {
                    item.Show(false);
                }
            });
        }
        
        public void ToggleVisibility()
        {
            // During a fade alpha is between 0 and 1, so this calls Show, which returns while
            // IsTweening is set.
            if (CanvasGroup.alpha == 1)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
        }

        public void Show()
        {
            if (IsTweening) return;

            IsTweening = true;
            LeanTween.alphaCanvas(CanvasGroup, 1, 0.5f).setOnComplete(() => IsTweening = false);

            // Escape and Tab listeners are registered only while the panel is shown and are
            // removed by Hide.
            InputKeys.AddSpecialKeyListener(InputKeys.SpecialKey.Escape, HideOnEchap);
            InputKeys.AddSpecialKeyListener(InputKeys.SpecialKey.Tab, SelectSignal);
        }

        private bool SelectSignal()
        {
            SignalLabel.Select();
            return false;
        }

        public void Hide()
        {
            if (IsTweening) return;

            IsTweening = true;
            LeanTween.alphaCanvas(CanvasGroup, 0, 0.5f).setOnComplete(() => IsTweening = false);

            InputKeys.RemoveSpecialKeyListener(InputKeys.SpecialKey.Escape, HideOnEchap);
            InputKeys.RemoveSpecialKeyListener(InputKeys.SpecialKey.Tab, SelectSignal);
        }

        /// <summary>
        /// Fades the panel out without removing the key listeners that Hide removes.
        /// </summary>
        private bool HideOnEchap()
        {
            if (IsTweening) return false;

            IsTweening = true;
            LeanTween.alphaCanvas(CanvasGroup, 0, 0.5f).setOnComplete(() => IsTweening = false);
            return true;
        }

        private void Send()
        {
            SignalManager.SendSignal(SignalLabel.text);
            AddSignalToHistory();
        }

        /// <summary>
        /// Fills the next slot, starting over from the first once all are used, and keeps the
        /// history in PlayerPrefs for SetHistory.
        /// </summary>
        private void AddSignalToHistory()
        {
            // With 3 stored signals the next send writes slot 3; after slot 9 the index wraps to 0
            // and overwrites that slot.
            LabeledButton slot = SignalHistory[HistoryOffset % HistoryLength];
            slot.Label = SignalLabel.text;
            slot.Show(true);
            HistoryOffset++;
            // All ten labels are joined in slot order and trailing separators are trimmed, so
            // empty labels at the end do not lengthen the stored string.
            PlayerPrefs.SetString("debugage.signal.history", string.Join("|", Array.ConvertAll(SignalHistory, h => h.Label)).TrimEnd(SplitSeparator));
        }
    }
}
