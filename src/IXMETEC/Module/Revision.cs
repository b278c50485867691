/*
 * Holds the revision panel: it loads the revision item prefab once, registers the latest awakened
 * instance in CurrentlyDisplayed and exposes its Content through Panel.
 */
namespace IXMETEC.Module
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class Revision : MonoBehaviour
    {
        public static GameObject RevisionItemPrefab;
        public static Revision CurrentlyDisplayed;

        [SerializeField] private Transform RevisionList;
        [SerializeField] private Transform Content;

        private string MESType;
        private int revisionToRemove;

        public static Transform Panel => CurrentlyDisplayed == null ? null : CurrentlyDisplayed.Content;

        public static void Init()
        {
            // BinderManager.Init calls this, and the null check keeps repeated calls from
            // reloading the prefab.
            if (RevisionItemPrefab != null) return;
            RevisionItemPrefab = Resources.Load<GameObject>("Prefabs/Modules/Binder/RevisionItem");
        }
        private void Awake()
        {
            CurrentlyDisplayed = this;
        }
        /// <summary>
        /// After each call, exactly one of the LoadingScreen and Panel children under Content is
        /// active.
        /// </summary>
        private void LoadingScreen(bool show)
        {
            Content.Find("LoadingScreen").gameObject.SetActive(show);
            Content.Find("Panel").gameObject.SetActive(!show);
        }
        private void RemoveRevisionItem()
        {
            // revisionToRemove must already be set and be below RevisionList's child count.
            Destroy(RevisionList.GetChild(revisionToRemove).gameObject);
        }
        private void Clear()
        {
            MiniGame.MiniGameManager.CleanAll();
        }
    }

}
