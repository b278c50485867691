/*
 * Adds a minimap icon reference to the inherited interaction panel.
 */
using UnityEngine;

namespace IXMETEC.UI
{
    public class SafariPanelScript : InteractionPanelScript
    {
        public RectTransform minimapIcon;
    }
}
