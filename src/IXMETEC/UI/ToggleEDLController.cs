/*
 * Holds Inspector references for switching between two views: a button, a progression screen, a
 * scrollbar, two background colours and two images. It exposes the scrollbar's current position as
 * a read-only value.
 */
using Veldador.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class ToggleEDLController : MonoBehaviour
    {
        public Button button;
        public Veldador.Screens.ProgressionScreen progressionScreen;
        public bool isEdlstate;
        public Scrollbar scrollbar;
        public Color backgroundEDLColor;
        public Color backgroundMESColor;
        public Image EDLsprite;
        public Image MESSprite;
        /// <summary>
        /// Reads the scrollbar live on each access rather than storing a copy.
        /// </summary>
        float scrollValue
        {
            get { return scrollbar.value; }
        }


        public void ShowEDL()
        {
            
        }

        public void ShowMES()
        {

        }
    }
}
