/*
 * Keeps the first instance alive across scene loads and exposes its transform as a shared parent;
 * later copies destroy themselves, and GetTransform returns null until an instance has woken.
 */
using UnityEngine;

namespace IXMETEC
{
    public class MesSelectContainer : MonoBehaviour
    {
        private static MesSelectContainer Instance;
        public void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public static Transform GetTransform()
        {
            if (Instance == null)
            {
                return null;
            }

            return Instance.transform;
        }
    }
}
