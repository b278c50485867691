/*
 * Tracks the current floor of the Marin building and shows only that floor's props, working like
 * the Alizee floor system. The Floor setter calls MarinCorridorElement.EnterFloor, which hides the
 * old floor's registered elements and shows the new floor's. ParkingController marks the parking
 * as floor -1 and makes its scene active.
 */
using System.Collections.Generic;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Places
{
    public static class MarinController
    {
        private static int _Floor;
        public static int Floor {
            get { return _Floor; }
            set {
                _Floor = value;
                MarinCorridorElement.EnterFloor(_Floor);
            }
        }

        public static Dictionary<string, DoorController> Doors = new Dictionary<string, DoorController>();
    }
    public class MarinCorridorElement : MonoBehaviour
    {
        /// <summary>
        /// This starts at -1 and the parking is floor -1, so a first entry into the parking changes
        /// no visibility.
        /// </summary>
        private static int CurrentFloor = -1;
        private static Dictionary<int, List<MarinCorridorElement>> Elements = new Dictionary<int, List<MarinCorridorElement>>();
        [SerializeField] private int Floor;

        private void Awake()
        {
            // Elements wake hidden unless their floor matches the controller's, which is 0 until a
            // trigger first sets Floor.
            if (MarinController.Floor != Floor)
            {
                gameObject.SetActive(false);
            }
            if (!Elements.ContainsKey(Floor))
            {
                Elements.Add(Floor, new List<MarinCorridorElement>());
            }
            Elements[Floor].Add(this);
        }

        public static void EnterFloor(int floor)
        {
            if (floor != CurrentFloor)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (Elements.ContainsKey(CurrentFloor))
                    {
                        for (int i = 0; i < Elements[CurrentFloor].Count; i++)
                        {
                            // Pass 0 hides the old floor; pass 1 shows the new one after
                            // CurrentFloor has moved.
                            Elements[CurrentFloor][i].gameObject.SetActive(j != 0);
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
            // Clears the floor's list but keeps its key.
            if (Elements.ContainsKey(floor))
            {
                Elements[floor].Clear();
            }
        }
    }

    public class ParkingController : MonoBehaviour
    {
        protected void Start()
        {
            SceneManager.SetActiveScene(gameObject.scene);
        }

        private void OnTriggerEnter(Collider other)
        {
            MarinController.Floor = -1;
        }
    }
}
