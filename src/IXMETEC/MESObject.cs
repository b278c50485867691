using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC
{
    /// <summary>
    /// Script used to automatically deactivate an object during a mes<br />
    /// Supprimer le script des objets si jamais ils sont rajoutés avant le passage de script !!!
    /// </summary>
    public class MESObject : MonoBehaviour
    {
        [SerializeField] string MESID;

        // Start is called before the first frame update
        void Start()
        {

        }
        /// <summary>
        /// Hides this object while the scene "MES" + MESID is loaded and shows it again once that
        /// scene unloads.
        /// </summary>
        private void OnEnable()
        {
            //Lors du chargement d'une scene, on verifie si il s'agit d'un mes et on deactive l'object si c'est le cas
            SceneManager.sceneLoaded += CheckMES;
            SceneManager.sceneUnloaded += ResetObj;
        }
        private void OnDisable()
        {
            // sceneUnloaded is kept on purpose: CheckMES deactivates this object, and ResetObj
            // must still run to reactivate it.
            SceneManager.sceneLoaded -= CheckMES;
        }
        void CheckMES(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "MES" + MESID)
            {
                gameObject.SetActive(false);
            }
        }
        void ResetObj(Scene scene)
        {
            if (scene.name == "MES" + MESID)
            {
                // Removed before reactivating because SetActive(true) runs OnEnable, which
                // subscribes again.
                SceneManager.sceneUnloaded -= ResetObj;
                // A Unity-destroyed object compares equal to null; this keeps a static event from
                // touching a destroyed object.
                if (this != null)
                {
                    gameObject.SetActive(true);
                }
            }
        }
    }
}
