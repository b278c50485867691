/*
 * Marks an object for the safari. In play mode it finds its child interaction panel named
 * SafariPanelPrefab and hides that panel's minimap icon. Later it receives a signal ID and shows
 * the icon when the safari starts.
 */
using System.Collections.Generic;
using Veldador.Player;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using IXMETEC.UI;

namespace IXMETEC.MiniGame
{
    [ExecuteAlways]
    public class SafariObject : MonoBehaviour
    {
        // Script linked to the objects to add in safari photo mode

        public string signalID { get; set; }

        private RectTransform safariPanel;
        private GameObject safariEditorGO;
        private List<InteractionPanelScript> panelList;
        public InteractionPanelScript currentPanel;
        private RectTransform minimapIcon;

        private void Awake()
        {
            // ExecuteAlways makes Awake run in the editor too; this guard limits setup to play
            // mode.
            if (Application.IsPlaying(gameObject))
            {
                panelList = new List<InteractionPanelScript>();
                gameObject.GetComponentsInChildren<InteractionPanelScript>(panelList);

                for (int i = 0; i < panelList.Count; i++)
                {
                    // If several children carry that name, the last one in the list is kept.
                    if (panelList[i].name == "SafariPanelPrefab")
                    {
                        currentPanel = panelList[i];
                    }
                }

                if (currentPanel == null)
                {
                    Debug.LogError("No panel assigned to " + gameObject);
                }
                else
                {
                    // The icon is the panel's second child by position.
                    minimapIcon = currentPanel.transform.GetChild(1).GetComponent<RectTransform>();
                    minimapIcon.gameObject.SetActive(false);
                }
            }

        }

        public void SetSignal(string signalID)
        {
            this.signalID = signalID;
            // Needs the panel found in Awake; the ID is also passed on to that panel.
            currentPanel.AddSignal(signalID);
        }

        public void ActivateMinimapIcon()
        {
            if (minimapIcon != null)
                minimapIcon.gameObject.SetActive(true);
        }
    }
}
