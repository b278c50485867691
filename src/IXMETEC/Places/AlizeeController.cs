/*
 * Keeps the Alizee building's rooms and floor props in step with the player. Trigger volumes in
 * the corridor, elevator, hall and stairs write the shared From and Floor values, and each Floor
 * assignment calls AlizeeCorridorElement.EnterFloor, which swaps the visible props. Each room
 * controller keeps a static Instance so the others can unload its scene. On Start, a room unloads
 * the rooms it replaces and sends a spawn signal chosen from From.
 */
using System.Collections.Generic;
using IXMETEC.Player;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Places
{
    public static class AlizeeController
    {
        private static int _Floor;
        public static int Floor {
            get { return _Floor; }
            set {
                _Floor = value;
                // Every assignment calls EnterFloor, even for the same value; EnterFloor itself
                // ignores a floor that is already current.
                AlizeeCorridorElement.EnterFloor(_Floor);
            }
        }

        public static FromLocation From;
        public enum FromLocation
        {
            Stairs,
            Elevator,
            Outside,
            Corridor,
            Hall
        }

        /// <summary>
        /// Filled by DoorController.RegisterDoor for doors whose place is Alizee, keyed by door ID.
        /// </summary>
        public static Dictionary<string, DoorController> Doors = new Dictionary<string, DoorController>();
    }

    public class AlizeeCorridorController : InteriorController
    {
        [SerializeField] private int Floor;

        public static AlizeeCorridorController Instance;

        protected override void Start()
        {
            // Unity's bool conversion makes this false for a missing or destroyed Instance. Only a
            // corridor living in a different scene is unloaded, so a new corridor scene replaces
            // the previous one.
            if (Instance && Instance.gameObject.scene != gameObject.scene)
            {
                GameManager.Instance.UnloadSceneWithoutLoadingScreen(Instance.gameObject.scene.name);
            }
            AlizeeHallController.Unload();
            AlizeeStairsController.Unload();

            Instance = this;

            SceneManager.SetActiveScene(gameObject.scene);
            base.Start();
            switch (AlizeeController.From)
            {
                // Only arrival from the stairs has a spawn signal here; with Floor 3 it sends
                // Escaliers_Couloir3_Spawn.
                case AlizeeController.FromLocation.Stairs: SignalManager.SendSignal("Escaliers_Couloir" + Floor + "_Spawn"); break;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            AlizeeController.From = AlizeeController.FromLocation.Corridor;
            // Any collider entering counts, and setting Floor runs EnterFloor with this corridor's
            // serialized floor.
            AlizeeController.Floor = this.Floor;
        }

        public static void Unload()
        {
            if (Instance != null)
            {
                GameManager.Instance.UnloadSceneWithoutLoadingScreen(Instance.gameObject.scene.name);
            }
        }
    }

    public class AlizeeCorridorElement : MonoBehaviour
    {
        private static int CurrentFloor = -1;
        /// <summary>
        /// Lists of elements per floor, shared by every element in every loaded scene; a floor's
        /// list is created when its first element wakes.
        /// </summary>
        private static Dictionary<int, List<AlizeeCorridorElement>> Elements = new Dictionary<int, List<AlizeeCorridorElement>>();
        [SerializeField] private int Floor;

        private void Awake()
        {
            // An element of another floor starts hidden but is still registered, so that
            // EnterFloor can show it later.
            if (AlizeeController.Floor != Floor)
            {
                gameObject.SetActive(false);
            }
            if (!Elements.ContainsKey(Floor))
            {
                Elements.Add(Floor, new List<AlizeeCorridorElement>());
            }
            Elements[Floor].Add(this);
        }

        public static void EnterFloor(int floor)
        {
            if (floor != CurrentFloor)
            {
                // The loop makes two passes. The first hides the old floor's elements and moves
                // CurrentFloor to the target, and the second shows the target's elements. Going
                // from floor 1 to floor 2, pass 0 hides list 1 and pass 1 shows list 2. A floor
                // without a list is skipped in either pass.
                for (int j = 0; j < 2; j++)
                {
                    if (Elements.ContainsKey(CurrentFloor))
                    {
                        for (int i = 0; i < Elements[CurrentFloor].Count; i++)
                        {
                            Elements[CurrentFloor][i].gameObject.SetActive(j == 1);
                        }
                    }

                    CurrentFloor = floor;
                }
            }
        }

        public void SetFloor(int floor)
        {
            if (Elements.ContainsKey(Floor))
            {
                Elements[Floor].Remove(this);
            }
            Floor = floor;
            // The element joins the new floor's list only when that list already exists; no list
            // is created here.
            if (Elements.ContainsKey(Floor))
            {
                Elements[Floor].Add(this);
            }
        }

        private void OnDestroy()
        {
            Elements[this.Floor].Remove(this);
        }

        public static void CleanFloor(int floor)
        {
            if (Elements.ContainsKey(floor))
            {
                Elements[floor].Clear();
            }
        }
    }

    public class AlizeeElevatorController : InteriorController
    {
        [SerializeField] private Animator DoorAnimator;
        public static AlizeeElevatorController Instance;

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        /// <summary>
        /// Sets the IsOpen animator parameter; a call made before any elevator has woken is
        /// ignored.
        /// </summary>
        public static void OpenDoor(bool open = true)
        {
            if (Instance == null)
            {
                return;
            }
            Instance.DoorAnimator.SetBool("IsOpen", open);
        }

        private void OnTriggerEnter(Collider other)
        {
            AlizeeController.From = AlizeeController.FromLocation.Elevator;
            // Floor -2 makes EnterFloor hide the previous floor's elements and show any registered
            // under -2.
            AlizeeController.Floor = -2;
        }

        public static void Unload()
        {
            if (Instance != null)
            {
                GameManager.Instance.UnloadSceneWithoutLoadingScreen(Instance.gameObject.scene.name);
            }
        }
    }

    public class AlizeeHallController : InteriorController
    {
        public List<string> ScenesToLoadOnStart;
        public static AlizeeHallController Instance;

        protected override void Start()
        {
            Instance = this;

            SceneManager.SetActiveScene(gameObject.scene);
            base.Start();

            // Arrival by elevator sends no spawn signal. Outside, Corridor and Hall all take the
            // outdoor signal.
            switch (AlizeeController.From)
            {
                case AlizeeController.FromLocation.Stairs: SignalManager.SendSignal("Escaliers_Hall_Spawn"); break;
                case AlizeeController.FromLocation.Elevator: break;
                default: SignalManager.SendSignal("Outdoor_Hall_Alizee_Spawn"); break;
            }
            AlizeeCorridorController.Unload();
            AlizeeStairsController.Unload();
        }

        private void OnTriggerEnter(Collider other)
        {
            AlizeeController.From = AlizeeController.FromLocation.Hall;
            AlizeeController.Floor = 0;
        }

        /// <summary>
        /// Registers the room as the base Awake does, then queues the listed scenes as additive
        /// loads.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (this.ScenesToLoadOnStart != null && this.ScenesToLoadOnStart.Count > 0)
            {
                for (int i = 0; i < this.ScenesToLoadOnStart.Count; i++)
                {
                    GameManager.Instance.LoadSceneAsyncAdd(this.ScenesToLoadOnStart[i]);
                }
            }
        }

        public static void Unload()
        {
            if (Instance != null)
            {
                GameManager.Instance.UnloadSceneWithoutLoadingScreen(Instance.gameObject.scene.name);
            }
        }
    }

    public class AlizeeStairsController : InteriorController
    {
        public static AlizeeStairsController Instance;

        protected override void Start()
        {
            SceneManager.SetActiveScene(gameObject.scene);
            base.Start();

            AlizeeCorridorController.Unload();
            AlizeeElevatorController.Unload();
            AlizeeHallController.Unload();

            // This must run before From and Floor are reset below; coming from a corridor on floor
            // 2, it sends Couloir2_Escaliers_Spawn.
            switch (AlizeeController.From)
            {
                case AlizeeController.FromLocation.Corridor: SignalManager.SendSignal("Couloir" + AlizeeController.Floor + "_Escaliers_Spawn"); break;
                case AlizeeController.FromLocation.Hall: SignalManager.SendSignal("Hall_Escaliers_Spawn"); break;
            }
            // While the player is on the stairs, From is Stairs, so a corridor or hall that starts
            // next picks its stairs spawn signal.
            AlizeeController.From = AlizeeController.FromLocation.Stairs;
            AlizeeController.Floor = -2;
            Instance = this;
        }

        public static void Unload()
        {
            if (Instance != null)
            {
                GameManager.Instance.UnloadSceneWithoutLoadingScreen(Instance.gameObject.scene.name);
            }
        }
    }
}
