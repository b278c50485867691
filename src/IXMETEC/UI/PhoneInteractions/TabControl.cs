/*
 * Pairs each child of TabList with the child of TargetContentList at the same index. ShowTab then
 * shows one content child and colors its tab button with the serialized colors, while the other
 * buttons are reset to white with black text.
 */
namespace IXMETEC.UI.PhoneInteractions
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using TMPro;

    public class TabControl : MonoBehaviour
    {
        [SerializeField] private Transform TabList;
        [SerializeField] private Transform TargetContentList;
        [SerializeField] private Color ButtonColor;
        [SerializeField] private Color TextColor;

        private List<Transform> tabs;
        private List<Button> buttons;
        private List<Image> images;
        private List<TextMeshProUGUI> texts;

        private void Awake()
        {
            if (TabList == null || TargetContentList == null)
            {
                Debug.LogWarning("TabList or TargetContent is null, maybe a reference is broken");
                return;
            }
        }
        private void Start()
        {
            tabs = new List<Transform>();
            buttons = new List<Button>();
            images = new List<Image>();
            texts = new List<TextMeshProUGUI>();
            // Extra tab buttons beyond the content count are ignored; with fewer buttons than
            // contents nothing is paired and the lists stay empty.
            if (TabList.childCount >= TargetContentList.childCount)
            {
                for (int i = 0; i < TargetContentList.childCount; i++)
                {
                    tabs.Add(TargetContentList.GetChild(i));
                    buttons.Add(TabList.GetChild(i).GetComponent<Button>());
                    images.Add(TabList.GetChild(i).GetComponent<Image>());
                    texts.Add(TabList.GetChild(i).GetComponentInChildren<TextMeshProUGUI>());
                    // Only the first content child stays active; tab colors are not touched here,
                    // so the initial look comes from the scene.
                    if (i > 0)
                        tabs[i].gameObject.SetActive(false);
                }
            }
        }
        public void ShowTab(int index)
        {
            // Example: with three tabs, ShowTab(2) hides all three contents and resets their
            // buttons, then shows the third content and applies ButtonColor and TextColor to its
            // button. index must be below tabs.Count.
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].gameObject.SetActive(false);
                images[i].color = Color.white;
                texts[i].color = Color.black;
            }
            images[index].color = ButtonColor;
            texts[index].color = TextColor;
            tabs[index].gameObject.SetActive(true);
        }
    }
}
