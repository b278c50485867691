/*
 * Minimap-style overlay with the same Freeze and Unfreeze cursor pinning as Minimap. It draws one
 * sorting step above the main minimap, shrinks the player's cursor while it is enabled, and turns
 * room picks into teleport signals.
 */
using Veldador.Player;
using IXMETEC.Tools.Signal;
using TMPro;
using UnityEngine;

namespace IXMETEC.UI {
public class MinimapApt : MonoBehaviour
{
    private Vector3 point_position;
    private bool isFreezed = false;
    private Transform minimapCursor;
    [SerializeField] private TextMeshProUGUI text;
    private string[] rooms;
    void Awake()
    {
        Canvas canvas = GetComponent<Canvas>();
        
        if (canvas != null)
        {
            // One above the main minimap's order, so this canvas draws over it.
            canvas.sortingOrder = Parameters.UISortOrder.Minimap + 1;
        }
    }

    public void Freeze()
    {
        minimapCursor = VeldadorPlayer.Instance.MinimapCursor;
        minimapCursor.transform.parent = null;
        minimapCursor.transform.rotation = Quaternion.identity;
        // The player's x and z are kept at the cursor's own height, and Update holds the cursor
        // there until Unfreeze.
        point_position = new Vector3(VeldadorPlayer.Instance.transform.position.x, minimapCursor.transform.position.y, VeldadorPlayer.Instance.transform.position.z);
        isFreezed = true;
    }

    public void Unfreeze()
    {
        minimapCursor.transform.parent = VeldadorPlayer.Instance.transform;
        minimapCursor.transform.forward = - VeldadorPlayer.Instance.transform.forward;
        // Must follow Freeze, which assigns minimapCursor.
        minimapCursor.transform.localPosition = new Vector3(0, minimapCursor.transform.position.y, 0);
        isFreezed = false;
    }

    public void Update()
    {
        if (isFreezed)
        {
            minimapCursor.transform.position = new Vector3(point_position.x, minimapCursor.transform.position.y, point_position.z);
        }
    }

    private void OnDisable()
    {
        // Enabling shrinks the cursor's parent to 0.3 and disabling restores 1. Both need
        // VeldadorPlayer.Instance to exist.
        VeldadorPlayer.Instance.MinimapCursor.parent.localScale = Vector3.one;
    }
    private void OnEnable()
    {
        VeldadorPlayer.Instance.MinimapCursor.parent.localScale = new Vector3(.3f,.3f,.3f);
    }
    
    public void TeleportTo(string room)
    {
        // The room string is used as it stands: "kitchen" becomes the signal teleport_kitchen.
        SignalManager.SendSignal($"teleport_{room}");
    }
}
}
