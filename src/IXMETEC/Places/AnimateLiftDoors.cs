using System;
using System.Threading.Tasks;
using UnityEngine;

namespace IXMETEC.Places
{
    /// <summary>
    /// Représente un ascenseur et ses portes qui s'ouvrent et se ferment
    /// </summary>
    public class AnimateLiftDoors : MonoBehaviour
    {
        [SerializeField]
        private Animator anim;

        /// <summary>
        /// Indique si les portes de l'ascenseurs sont ouvertes
        /// </summary>
        public bool IsOpened => this.anim.GetBool("IsOpen");

        /// <summary>
        /// Indique si les portes de l'ascenseur sont en transition (ouverture ou fermeture)
        /// </summary>
        public bool IsInTransition => this.anim.IsInTransition(0);

        /// <summary>
        /// Waits the current animator state's length plus one second. A 2 s state gives a 3000 ms
        /// delay.
        /// </summary>
        public async Task Close()
        {
            this.anim.SetBool("IsOpen", false);
            await Task.Delay((int)((this.anim.GetCurrentAnimatorStateInfo(0).length + 1f) * 1000f));
        }

        /// <summary>
        /// Fire-and-forget: the doors close on their own 5 s after opening, and the caller is not
        /// told.
        /// </summary>
        public void Open()
        {
            OpenTask();
        }

        public async Task OpenTask()
        {
            this.anim.SetBool("IsOpen", true);
            await Task.Delay(5000);
            await Close();
        }

        public async Task OnlyOpen()
        {
            this.anim.SetBool("IsOpen", true);
            await Task.Delay((int)((this.anim.GetCurrentAnimatorStateInfo(0).length + 1f) * 1000f));
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions. Closes, waits 2 s,
        /// then runs the full open-then-close cycle.
        /// </summary>
        public async void CloseThenOpen()
        {
            this.anim.SetBool("IsOpen", false);
            await Task.Delay(2000);
            await OpenTask();
        }
    }
}
