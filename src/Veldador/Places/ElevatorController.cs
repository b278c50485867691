/*
 * Drives an elevator. Floor buttons close the doors, ask PlaceManager for the matching place and
 * reopen the doors once that call continues. The outer button opens the doors and walks the player
 * inside. Static door helpers forward to the instance registered in Awake and return at once when
 * none exists. Button visibility follows both the doors' open state and the trigger volume.
 */
using Veldador.Player;
using Veldador.Tools;
using Veldador.UI;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Veldador.Places
{
    public class ElevatorController : MonoBehaviour
    {
        public static ElevatorController Instance;

        [SerializeField] LabeledButton[] FloorsButtons;
        [SerializeField] LabeledButton InnerOpenDoorsButtons;
        [SerializeField] LabeledButton OuterOpenDoorsButtons;
        [SerializeField] IXMETEC.Places.AnimateLiftDoors DoorsAnimation;
        
        [SerializeField] Transform PositionInFrontButtons;
        [SerializeField] Transform LookAtButtons;
        [SerializeField] Transform LookOutside;

        /// <summary>
        /// Place for button 0: button i targets FirstFloorIndex + i, so FloorsButtons must be
        /// ordered like the PlaceName values (button 2 goes to FirstFloorIndex + 2).
        /// </summary>
        [SerializeField] PlaceManager.PlaceName FirstFloorIndex;

        protected void Awake()
        {
            Instance = this;

            for (int i = 0; i < FloorsButtons.Length; i++)
            {
                // Each lambda needs its own copy, because the for variable is shared across
                // iterations and would read FloorsButtons.Length by the time a button is clicked.
                var iCopy = i;
                FloorsButtons[i].AddListener(() => GoToFloor(iCopy));
            }

            InnerOpenDoorsButtons.AddListener(() => OpenDoorsSelf(true, true));

            OuterOpenDoorsButtons.AddListener(() =>
            {
                // Presses are ignored while the doors are open or moving, so the player is not
                // walked in twice.
                if (DoorsAnimation.IsOpened || DoorsAnimation.IsInTransition) return;
                DoorsAnimation.OnlyOpen();
                // Not awaited, so the walk and the door closing continue after the handler
                // returns.
                MovePlayerInElevator();
            });
        }

        async void GoToFloor(int i)
        {
            // Buttons are hidden and the doors fully closed before the place changes.
            await OpenDoorsSelf(false, false);
            PlaceManager.GoToPlace(FirstFloorIndex + i, true).Then(() => OpenDoorsSelf(true, true));
        }

        public static async Task OpenDoorsOnly()
        {
            if (Instance == null) return;
            await Instance.DoorsAnimation.OnlyOpen();
        }
        
        public static async Task CloseDoors()
        {
            if (Instance == null) return;
            await Instance.DoorsAnimation.Close();
        }

        public static async Task OpenDoors(bool open = true)
        {
            if (Instance == null) return;
            await Instance.OpenDoorsSelf(open);
        }

        /// <summary>
        /// With open false, it hides the buttons and closes the doors only if they are open. With
        /// open true, it shows the buttons, optionally starts the look-outside sequence without
        /// awaiting it, and opens the doors only if they are not already open.
        /// </summary>
        private async Task OpenDoorsSelf(bool open, bool lookOutside = false)
        {
            ShowButtons(open);

            if (open)
            {
                if (lookOutside) PlayerLookOutside();
                if (!DoorsAnimation.IsOpened)
                    await DoorsAnimation.OpenTask();
            }
            else if (DoorsAnimation.IsOpened)
                await DoorsAnimation.Close();
        }

        private void ShowButtons(bool show)
        {
            for (int i = 0; i < FloorsButtons.Length; i++)
                FloorsButtons[i].Show(show);
            InnerOpenDoorsButtons.Show(show);
        }

        private async Task MovePlayerInElevator()
        {
            VeldadorPlayer.SetSpeed(2f);
            VeldadorPlayer.Instance.SmoothLookAt(LookAtButtons, true);
            // The player walks to the elevator's own transform at speed 2 while facing the
            // buttons. Normal speed is restored before the doors close behind them.
            await VeldadorPlayer.Instance.SetDestination(transform);
            ReleasePlayer();

            await DoorsAnimation.Close();
        }

        private async Task PlayerLookOutside()
        {
            VeldadorPlayer.Instance.SmoothLookAt(LookOutside, true);
            VeldadorPlayer.Instance.FreezePlayer(true);
            // The player stays frozen, facing outside, for 2000 ms before being unfrozen.
            await Task.Delay(2000);
            VeldadorPlayer.Instance.UnfreezePlayer(false);
        }

        private void ReleasePlayer()
        {
            VeldadorPlayer.SetSpeed(4f);
            VeldadorPlayer.Instance.UnlookSecondTarget();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Entering sets the same Floor value that StairsController sets.
            IXMETEC.Places.MarinController.Floor = -2;
            ShowButtons(true);
        }

        /// <summary>
        /// Leaving the volume hides the buttons whatever the door state.
        /// </summary>
        private void OnTriggerExit(Collider other) => ShowButtons(false);
    }
}
