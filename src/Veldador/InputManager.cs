/*
 * Sets the mouse cursor at most once per frame from requests made during that frame. Init loads
 * the cursor textures and hotspot offsets into static dictionaries and creates a persistent object
 * that carries the component. SetHandCursor and SetDefaultCursor record a request in AskedIcon,
 * with a hand request taking priority. LateUpdate applies the request and clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Veldador
{
    public class InputManager : MonoBehaviour
    {
        public enum CursorIcon
        {
            /// <summary>
            /// None means that no request is pending this frame.
            /// </summary>
            None = 0, 
            Default = 1, 
            Hand = 2
        }

        private static InputManager Instance;
        private CursorIcon CurrentIcon;
        private CursorIcon AskedIcon;
        private static Dictionary<CursorIcon, Texture2D> Icons;
        private static Dictionary<CursorIcon, Vector2> Offsets;

        public static void Init()
        {
            // Makes repeated Init calls no-ops, so only one carrier object is created.
            if (Icons != null) return;

            // Load icons
            Icons = new Dictionary<CursorIcon, Texture2D>()
            {
                { CursorIcon.Default, null },
                { CursorIcon.Hand, Resources.Load<Texture2D>("Images/hand-cursor-32x32") },
            };
            // Hotspot positions in pixels from the texture's top-left corner. Default uses a null
            // texture, which Cursor.SetCursor treats as the system cursor.
            Offsets = new Dictionary<CursorIcon, Vector2>()
            {
                { CursorIcon.Default, new Vector2(0, 0) },
                { CursorIcon.Hand, new Vector2(12.8f, 0) },
            };

            // Start service
            var go = new GameObject("InputManager");
            go.AddComponent<InputManager>();
            DontDestroyOnLoad(go);
        }

        private void Awake()
        {
            if (Instance != null)
            {
                // Removes only this extra component and keeps the first registered instance.
                Destroy(this);
                return;
            }

            Instance = this;
        }

        public static void SetHandCursor()
        {
            if (Instance == null) return;
            Instance.AskedIcon = CursorIcon.Hand;
        }
        public static void SetDefaultCursor()
        {
            if (Instance == null) return;
            // A default request never replaces a pending hand request made earlier in the same
            // frame.
            if (Instance.AskedIcon == CursorIcon.None)
                Instance.AskedIcon = CursorIcon.Default;
        }

        private void LateUpdate()
        {
            // When nothing was requested, the cursor is left as it is.
            if (AskedIcon == CursorIcon.None)
                return;

            Cursor.SetCursor(Icons[AskedIcon], Offsets[AskedIcon], CursorMode.Auto);
            AskedIcon = CursorIcon.None;
        }
    }
}
