/*
 * Loads the "Veldador Config" asset from Resources before the first scene loads and sets its job
 * to Gardien; CurrentJob returns Gardien when no asset has been loaded.
 */
using UnityEngine;

namespace Veldador.Config
{
    [CreateAssetMenu(fileName = "Veldador Config", menuName = "Veldador/Config")]
    public class VeldadorConfig : ScriptableObject
    {
        public Job job;
        public enum Job
        {
            Gardien,
            ResponsableDeSite
        }

        private static VeldadorConfig Instance;

        public static Job CurrentJob => Instance ? Instance.job : Job.Gardien ;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void GetInstance()
        {
            Instance = Resources.Load<VeldadorConfig>("Veldador Config");
            Debug.Log(Instance);

            Instance.job = Job.Gardien;

            Debug.Log(Instance.job);
        }
    }

}
