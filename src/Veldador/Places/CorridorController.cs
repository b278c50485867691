/*
 * Puts its own scene active on start and registers itself as the static instance. Entering its
 * trigger copies the serialized Floor to MarinController and AlizeeController, and SetYOffset
 * shifts the registered instance vertically.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Veldador.Places
{
    public class CorridorController : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Start to run, so SetYOffset moves only that corridor.
        /// </summary>
        static CorridorController Instance;
        [SerializeField] int Floor;

        protected void Start()
        {
            Instance = this;
            SceneManager.SetActiveScene(gameObject.scene);
        }

        private void OnTriggerEnter(Collider other)
        {
            IXMETEC.Places.MarinController.Floor = Floor;
            IXMETEC.Places.AlizeeController.Floor = Floor;
        }

        public static void SetYOffset(float offset)
        {
            // Before any Start has run, the offset is ignored.
            if (Instance == null) return;

            var pos = Instance.transform.position;
            pos.y += offset;
            Instance.transform.position = pos;
        }
    }
}
