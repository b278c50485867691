using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    /// <summary>
    /// Keyboard focus order. Tab selects the next entry of selectables and Shift+Tab the previous
    /// one, wrapping around at both ends. When no entry is selected, Tab starts at the first entry
    /// and Shift+Tab at the last.
    /// </summary>
    public class TabSelect : MonoBehaviour
    {
        public List<Selectable> selectables = new List<Selectable>();

        void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Tab) || selectables.Count == 0)
            {
                return;
            }

            bool backwards = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            int current = -1;
            for (int i = 0; i < selectables.Count; i++)
            {
                if (selected != null && selectables[i].gameObject == selected)
                {
                    current = i;
                    break;
                }
            }

            int next;
            if (current == -1)
            {
                next = backwards ? selectables.Count - 1 : 0;
            }
            else
            {
                // Adding Count before the modulo keeps the index positive when going back from 0.
                next = (current + (backwards ? -1 : 1) + selectables.Count) % selectables.Count;
            }
            selectables[next].Select();
        }
    }
}
