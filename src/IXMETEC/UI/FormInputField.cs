/*
 * Fills a form input row from a label string shaped as "placeholder//info", where a trailing '*'
 * on the placeholder selects password entry. It also takes an optional icon, a value-changed
 * callback and a predicate that decides when the info line shows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace IXMETEC.UI
{
    public class FormInputField : MonoBehaviour
    {
        // Serialized Components
        [SerializeField] InputField Input;
        [SerializeField] Image Icon;
        [SerializeField] Text InputText;
        [SerializeField] Text PlaceHolder;

        [SerializeField] Text InfoText;
        public InputField SetContent(string text, UnityAction<string> onValueChanged, Sprite icon, System.Func<string, bool> infoPredicat, string initialText = "")
        {
            Input.onValueChanged.AddListener(onValueChanged);
            if (icon != null)
            {
                Icon.sprite = icon;
                Icon.color = Color.white;
            }
            else
            {
                // A clear color hides the icon without deactivating it.
                Icon.color = Color.clear;
            }

            Input.onValueChanged.AddListener(delegate (string str) {
                PlaceHolder.gameObject.SetActive(false);
            });

            Input.onEndEdit.AddListener(delegate (string str) {
                // The placeholder hides on any edit and comes back at the end of editing only if
                // the text is blank.
                PlaceHolder.gameObject.SetActive(string.IsNullOrWhiteSpace(str));
            });
            
            var parts = text.Split(new[] { "//" }, StringSplitOptions.None);
            PlaceHolder.text = parts[0].TrimEnd('*');
            if (!string.IsNullOrWhiteSpace(initialText))
            {
                // Setting the text fires onValueChanged, so the callback and the placeholder hide
                // run for the initial text; the info listener is added later and does not run for
                // it.
                Input.text = initialText;
            }

            if (parts[0].Length > 0 && parts[0][parts[0].Length - 1] == '*')
            {

                Input.contentType = InputField.ContentType.Password;
            }
            else
            {
                Input.contentType = InputField.ContentType.Standard;
            }

            if (parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]))
            {
                Input.onValueChanged.AddListener(delegate (string str) {
                    // Toggles the info text's parent object, not the text itself.
                    InfoText.transform.parent.gameObject.SetActive(infoPredicat(str));
                });
                InfoText.text = parts[1];
            }

            return Input;
        }
    }
}
