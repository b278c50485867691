/*
 * Rooms register by name in a static table shared by every subclass, and MoveTo uses it to send
 * the player to another loaded room's elevator exit point. Exit reverses entry: it loads Outdoor,
 * unloads this scene and the listed ones, then signals the outdoor spawn.
 */
using Veldador.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Places
{
    /// <summary>
    /// Controller d'un intérieur du batiment. 
    /// Gère la fermeture immédiate du minimap, le changement de vitesse du joueur
    /// et l'activation de l'interaction au chargement.
    /// </summary>
    public class InteriorController : MonoBehaviour
    {
        public string roomName;

        public enum Place
        {
            Marin,
            Alizee,
            Loge
        }
        [SerializeField]
        protected List<string> SignalsToTriggerOnExit;
        [SerializeField]
        protected List<string> ScenesToUnloadOnExit;
        [SerializeField]
        private Transform InteractionOnLoad;
        
        public Transform ElevatorExitPoint;

        /// <summary>
        /// Created by the first Awake, with entries removed in OnDisable. Dictionary.Add throws if
        /// two rooms with the same name are registered at once.
        /// </summary>
        protected static Dictionary<string, InteriorController> allRoomLoaded;

        public Place currentPlace;

        protected virtual void Awake()
        {
            VeldadorPlayer.SetSpeed(4f);
            // The interaction is hidden here and shown again in Start, so it only becomes usable
            // once the room has finished starting.
            if (InteractionOnLoad != null && InteractionOnLoad.gameObject.activeSelf)
            {
                InteractionOnLoad.gameObject.SetActive(false);
            }
            SignalManager.SendSignal("Minimap_Hide");
            if (allRoomLoaded == null)
                allRoomLoaded = new Dictionary<string, InteriorController>();
            if (!String.IsNullOrWhiteSpace(roomName))
                allRoomLoaded.Add(roomName, this);
            
        }

        protected virtual void Start()
        {
            // Marin rooms keep the Outdoor scene loaded; rooms of other places unload it when the
            // game is in the exterior.
            if (this.currentPlace != Place.Marin)
            {
                if (GameManager.Instance.isExterior)
                {
                    GameManager.Instance.UnloadScene("Outdoor");
                }
            }

            if (InteractionOnLoad != null && !InteractionOnLoad.gameObject.activeSelf)
            {
                InteractionOnLoad.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if(!String.IsNullOrWhiteSpace(roomName) && allRoomLoaded != null && allRoomLoaded.ContainsKey(roomName))
                allRoomLoaded.Remove(roomName);
        }

        public void MoveTo(String room)
        {
            // The indexer throws KeyNotFoundException when no room of that name is registered.
            if (allRoomLoaded[room] != null)
            {
                VeldadorPlayer.SetSpeed(2f);
                VeldadorPlayer.Instance.SetDestination(allRoomLoaded[room].ElevatorExitPoint);
                SignalManager.SendSignal("Look_Ascenceur_Panel");
            }
        }

        public IEnumerator WaitUntilMove(String room)
        {
            
            yield return 0;
        }

        public void Exit()
        {
            // The name is read now, before the callback unloads this scene, and is reused for the
            // spawn signal.
            var sceneName = gameObject.scene.name;
            GameManager.Instance.LoadSceneAsyncAdd("Outdoor", () => {
                // The outdoor speed is 6, against the 4 that interiors set in Awake.
                VeldadorPlayer.SetSpeed(6f);

                // Send signals
                if (SignalsToTriggerOnExit != null && SignalsToTriggerOnExit.Count > 0)
                {
                    foreach (var signal in SignalsToTriggerOnExit)
                    {
                        SignalManager.SendSignal(signal);
                    }
                }

                GameManager.Instance.UnloadScene(sceneName);

                if (ScenesToUnloadOnExit != null && ScenesToUnloadOnExit.Count > 0)
                {
                    // The spawn signal waits for the last unload callback. With two scenes, the
                    // counter goes 2, 1, 0 and only then sends, for a scene named Loge,
                    // Loge_Outdoor_Spawn.
                    int counter = ScenesToUnloadOnExit.Count;
                    foreach (var s in ScenesToUnloadOnExit)
                    {
                        GameManager.Instance.UnloadScene(s, () => {
                            counter--;
                            if (counter == 0)
                            {
                                SignalManager.SendSignal(sceneName + "_Outdoor_Spawn");
                            }
                        });
                    }
                }
                else
                {
                    SignalManager.SendSignal(sceneName + "_Outdoor_Spawn");
                }
            });
        }
    }
}
