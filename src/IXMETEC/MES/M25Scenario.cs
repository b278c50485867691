/*
 * Drives a scripted elevator sequence: a button click walks the player to a start point, opens the
 * elevator doors, starts two cinematics, closes the doors and pauses both cinematics. The
 * "M25_Bao_Fall" signal later moves the player to Alizee_Floor1, resumes those two cinematics and
 * runs a timed sequence with the door, the wall and Bao's animators, ending with Bao fading out
 * and a signal. CinematicStarted keeps the click sequence from running twice.
 */
using System.Threading.Tasks;
using Veldador;
using Veldador.Places;
using Veldador.Player;
using IXMETEC.Places;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.MES
{
    public class M25Scenario : MonoBehaviour
    {
        [SerializeField] private Transform Bao, StartingPosition, LookAt;
        [SerializeField] private IXMETECCinematic Cinematic;
        [SerializeField] private IXMETECCinematic EyeTrack;
        [SerializeField] private Animator BaoAnimator, BaoPosition;

        [SerializeField] private GameObject Wall;

        [SerializeField]
        private Button OpenDoors;
        
        /// <summary>
        /// Set on the first click and never cleared, so later clicks on OpenDoors do nothing.
        /// </summary>
        private bool CinematicStarted;

        void Start()
        {
            OpenDoors.onClick.AddListener(StartCinematic);
            // FallingCinematic runs each time the "M25_Bao_Fall" signal is sent.
            SignalManager.Register("M25_Bao_Fall", FallingCinematic);
        }

        void Update()
        {
            // Polls every frame until an AlizeeHallController instance exists, then sends the
            // deactivate signal once and disables this component, which stops further Update
            // calls.
            if (AlizeeHallController.Instance != null)
            {
                SignalManager.SendSignal("Alizee_Hall_Elevator_Panel_Deactivate");
                enabled = false;
            }
        }

        public async void StartCinematic()
        {
            if (CinematicStarted)
                return;
            
            CinematicStarted = true;

            // Saves the player's speed so it can be put back after the walk order is given at
            // speed 2.
            var speed = VeldadorPlayer.GetSpeed();
            VeldadorPlayer.SetSpeed(2);
            VeldadorPlayer.Instance.SetDestination(StartingPosition.position);
            VeldadorPlayer.SetSpeed(speed);

            VeldadorPlayer.Instance.SmoothLookAt(LookAt, true);
            // The player keeps facing LookAt until the door opening has completed.
            await ElevatorController.OpenDoorsOnly();
            VeldadorPlayer.Instance.UnlookSecondTarget();
            
            Cinematic.StartCinematic();
            EyeTrack.StartCinematic();

            // The cinematics run for 3 seconds with the doors open before the doors close.
            await Task.Delay(3000);

            await ElevatorController.CloseDoors();
            // Sent only after the doors have closed; both cinematics are then paused so
            // FallingCinematic can resume them.
            SignalManager.SendSignal("M25-entered-in-elevator");
            Cinematic.Pause();
            EyeTrack.Pause();
        }

        private async void _StartCinematic()
        {
            VeldadorPlayer.Instance.SetDestination(StartingPosition.position);
            VeldadorPlayer.Instance.SmoothLookAt(LookAt, true);
            await ElevatorController.OpenDoors();
            VeldadorPlayer.Instance.UnlookSecondTarget();
            
            Cinematic.StartCinematic();
            EyeTrack.StartCinematic();
            await Task.Delay(3000);
            await Task.Delay(1000);
            SignalManager.SendSignal("M25-entered-in-elevator");
            Cinematic.Pause();
            EyeTrack.Pause();
        }

        /// <summary>
        /// Timeline after arrival: door opens at 1 s, wall at 1 s, animator triggers at 2 s, door
        /// closes at 7 s, root motion off at 15 s, fade starts at 20 s.
        /// </summary>
        public async void FallingCinematic()
        {
            // Waits for the move to Alizee_Floor1 to finish before touching the floor offset,
            // doors and cinematics.
            await Utilities.AwaitPromise(PlaceManager.GoToPlace(PlaceManager.PlaceName.Alizee_Floor1, true));
            CorridorController.SetYOffset(0.2f);   
            ElevatorController.OpenDoorsOnly();
            Cinematic.Resume();
            EyeTrack.Resume();
            await Task.Delay(1000);
            AlizeeElevatorController.OpenDoor();
            Wall.SetActive(true);
            await Task.Delay(1000);
            // Both animators are triggered in the same frame.
            BaoAnimator.SetTrigger("Fall");
            BaoPosition.SetTrigger("Walk");
            await Task.Delay(1000);
            await Task.Delay(1000);
            await Task.Delay(3000);
            AlizeeElevatorController.OpenDoor(false);
            await Task.Delay(8000);
            // Root motion is turned off 8 seconds after the elevator door closes.
            BaoAnimator.applyRootMotion = false;
            await Task.Delay(500);
            await Task.Delay(4500);
            // Bao's object is destroyed only when the fade ends, but the signal below is sent at
            // once without waiting for it.
            Objects.FadeAway(Bao, () => {
                Destroy(Bao.gameObject);
            });
            SignalManager.SendSignal("M25-signal-chute-Bao-fallen");
        }
    }
}
