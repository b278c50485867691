/*
 * Registers the most recently awakened instance as CurrentlyDisplayed and exposes its Content
 * through Panel, or null when none is set.
 */
namespace IXMETEC.Module
{
    using UnityEngine;
    using UnityEngine.UI;

    public class DRP : MonoBehaviour
    {
        public static GameObject DRPItemPrefab;
        public static DRP CurrentlyDisplayed;

        [SerializeField] private Transform Content;
        
        public static Transform Panel => CurrentlyDisplayed == null ? null : CurrentlyDisplayed.Content;

        private void Awake()
        {
            CurrentlyDisplayed = this;
        }
        /// <summary>
        /// Shows the LoadingScreen child of Content and hides its Panel child, or the reverse.
        /// </summary>
        private void LoadingScreen(bool show)
        {
            Content.Find("LoadingScreen").gameObject.SetActive(show);
            Content.Find("Panel").gameObject.SetActive(!show);
        }
    }
}
