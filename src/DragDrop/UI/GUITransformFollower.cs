using UnityEngine;

namespace DragDrop.UI {
    /// <summary>
    /// Copies only the target's world position each frame. Rotation and scale are untouched, and
    /// nothing happens while toFollow is null.
    /// </summary>
    public class GUITransformFollower : MonoBehaviour {
        public Transform toFollow;

        // Update is called once per frame
        void Update() {
            if(toFollow != null) {
                transform.position = toFollow.position;
            }
        }
    }
}
