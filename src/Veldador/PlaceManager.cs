/*
 * Moves the game between places, each place being a fixed set of Unity scenes plus a player speed.
 * GoToPlace returns a promise and waits while another change is running. It may show a loading
 * screen, then loads the target's missing scenes additively and unloads scenes that no longer
 * belong. Finally it sets the player speed, sends a "PlaceManager.FromTo." signal and raises
 * ChangePlace. IsChangingPlace and LoadingSceneCount are shared by all these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldador.Player;
using RSG;
using IXMETEC.Module;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Veldador
{
    public static class PlaceManager
    {
        /// <summary>
        /// Scenes names every scene the place needs loaded together; DefaultSpeed is passed to
        /// VeldadorPlayer.SetSpeed once the place is reached.
        /// </summary>
        private struct PlaceSettings
        {
            public string[] Scenes;
            public float DefaultSpeed;
        }
        
        /// <summary>
        /// Every PlaceName needs an entry, because LoadingScenes indexes this for both the target
        /// and the current place. Halls and floors share their building's elevator scene, so moving
        /// between them keeps the elevator loaded.
        /// </summary>
        private static Dictionary<PlaceName, PlaceSettings> PlaceScenes
            = new Dictionary<PlaceName, PlaceSettings>()
        {
                {PlaceName.StartingScene,      new PlaceSettings {Scenes = new[] {"StartingScene"} , DefaultSpeed = 0f}},
                {PlaceName.Auth,               new PlaceSettings {Scenes = new[] {"Auth"} , DefaultSpeed = 0f}},
                {PlaceName.Outdoor,            new PlaceSettings {Scenes = new[] {"Outdoor"} , DefaultSpeed = 6f}},
                {PlaceName.Loge,               new PlaceSettings {Scenes = new[] {"Loge_LocalTechnique"} , DefaultSpeed = 4f}},
                {PlaceName.HomeDesk,           new PlaceSettings {Scenes = new[] {"Loge_LocalTechniqueRS"} , DefaultSpeed = 4f}},
                {PlaceName.Marin_Hall,         new PlaceSettings {Scenes = new[] {"Hall_Marin", "Ascenseur_Marin"} , DefaultSpeed = 4f}},
                {PlaceName.Marin_Stairs,       new PlaceSettings {Scenes = new[] {"Escaliers_Marin"} , DefaultSpeed = 4f}},
                {PlaceName.Marin_Floor1,       new PlaceSettings {Scenes = new[] {"Couloir_etage1_Marin", "Ascenseur_Marin"} , DefaultSpeed = 4f}},
                {PlaceName.Marin_Floor2,       new PlaceSettings {Scenes = new[] {"Couloir_etage2_Marin", "Ascenseur_Marin"} , DefaultSpeed = 4f}},
                {PlaceName.Marin_Parking,      new PlaceSettings {Scenes = new[] {"Parking", "Ascenseur_Marin"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Hall,        new PlaceSettings {Scenes = new[] {"Hall_Alizee", "Ascenseur_Alizee"}, DefaultSpeed = 4f}},
                {PlaceName.Alizee_Stairs,      new PlaceSettings {Scenes = new[] {"Escaliers_Alizee"}, DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor1,      new PlaceSettings {Scenes = new[] {"Couloir_etage1_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor2,      new PlaceSettings {Scenes = new[] {"Couloir_etage2_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor3,      new PlaceSettings {Scenes = new[] {"Couloir_etage3_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor4,      new PlaceSettings {Scenes = new[] {"Couloir_etage4_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor5,      new PlaceSettings {Scenes = new[] {"Couloir_etage5_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor6,      new PlaceSettings {Scenes = new[] {"Couloir_etage6_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Floor7,      new PlaceSettings {Scenes = new[] {"Couloir_etage7_Alizee", "Ascenseur_Alizee"} , DefaultSpeed = 4f}},
                {PlaceName.Alizee_Appart,      new PlaceSettings {Scenes = new[] {"Appartement"} , DefaultSpeed = 4f}},
        };

        public static PlaceName CurrentPlace = PlaceName.StartingScene;
        public static PlaceName PreviousPlace = PlaceName.StartingScene;

        public static bool IsOutside => CurrentPlace == PlaceName.Outdoor;

        private static List<string> AllPlaceScenes =  new List<string>();

        /// <summary>
        /// Set when a change starts and cleared only near the end of LoadingScenes; waiting
        /// GoToPlace calls poll it every 100 ms.
        /// </summary>
        private static bool IsChangingPlace = false;
        /// <summary>
        /// Counts pending scene operations plus one sentinel. GoToPlace sets it to 1, each async
        /// load or unload adds one and its completion subtracts one. LoadingScenes removes the
        /// sentinel after queueing unloads, so it reaches 0 only when all are done.
        /// </summary>
        private static int LoadingSceneCount;

        public static event Action ChangePlace;

        /// <summary>
        /// Registers one signal per place, named "PlaceManager." plus the enum name, such as
        /// "PlaceManager.Outdoor". Each signal moves there with additiveScenes true.
        /// </summary>
        public static void Init()
        {
            var places = Enum.GetNames(typeof(PlaceName));

            for (int i = 0; i < places.Length; i++)
            {
                // The for-loop variable is shared by all lambdas, so each closure captures its own
                // copy.
                var iCopy = i;
                SignalManager.Register("PlaceManager." + places[i], (() =>
                {
                    // Casting the index works because the enum values run from 0 to 19 without
                    // gaps, matching the value order of Enum.GetNames; renumbering would break the
                    // mapping.
                    GoToPlace((PlaceName)iCopy, true);
                }));
            }
        }

        /// <summary>
        /// Change the current place
        /// </summary>
        /// <param name="place">The new place where the player will be 
        ///                     It will load all its scenes that are not loaded yet</param>
        /// <param name="additiveScenes">When false, every loaded scene not listed for the given place is unloaded.<br></br>
        ///                              When true, only the scenes of the current place are unloaded,<br></br>
        ///                              the other loaded scenes stay displayed behind the given place.</param>
        public static Promise GoToPlace(PlaceName place, bool additiveScenes = false)
        {
            var promise = new Promise();
            GoToPlace(place, additiveScenes, promise);

            return promise;
        }
        
        private static async void GoToPlace(PlaceName place, bool additiveScenes, Promise promise)
        {
            // Change Place is a long task where additive scenes are called in async.
            // The player shouldn't be able to change places while a place is loading 
            // as it will create consumption issues.
            while (IsChangingPlace)
            {
                await Task.Delay(100);
            }

            IsChangingPlace = true;
            LoadingSceneCount = 1;

            if (NeedLoadingScreen(place))
            {
                // The first action does the scene work. The second is passed as the done check,
                // which is true once LoadingSceneCount falls to 0.
                LoadingScreen.Loading(() =>
                {
                    LoadingScenes(place, additiveScenes, promise);
                    // LoadingScenes runs synchronously up to its first await, so its unload choice
                    // still sees the old CurrentPlace before these lines record the move.
                    PreviousPlace = CurrentPlace;
                    CurrentPlace = place;
                }, () => LoadingSceneCount <= 0);
            }
            else
            {
                LoadingScenes(place, additiveScenes, promise);
                PreviousPlace = CurrentPlace;
                CurrentPlace = place;
            }
        }

        /// <summary>
        /// Returns false only when the current and the target place are in the same group. Group 1
        /// is Marin parking, hall and floors 1-2; group 2 is Alizee hall, stairs and floors 1-7.
        /// Marin_Stairs is in neither group. So Marin_Hall to Marin_Floor2 gives false, while
        /// Marin_Stairs to Marin_Hall gives true.
        /// </summary>
        private static bool NeedLoadingScreen(PlaceName place)
        {
            var placeIndex = 0;
            
            switch (place)
            {
                case PlaceName.Marin_Parking:
                case PlaceName.Marin_Hall:
                case PlaceName.Marin_Floor1:
                case PlaceName.Marin_Floor2:
                    placeIndex = 1;
                    break;
                    
                case PlaceName.Alizee_Hall:
                case PlaceName.Alizee_Stairs:
                case PlaceName.Alizee_Floor1:
                case PlaceName.Alizee_Floor2:
                case PlaceName.Alizee_Floor3:
                case PlaceName.Alizee_Floor4:
                case PlaceName.Alizee_Floor5:
                case PlaceName.Alizee_Floor6:
                case PlaceName.Alizee_Floor7:
                    placeIndex = 2;
                    break;
            }
            
            switch (CurrentPlace)
            {
                case PlaceName.Marin_Parking:
                case PlaceName.Marin_Hall:
                case PlaceName.Marin_Floor1:
                case PlaceName.Marin_Floor2:
                    return placeIndex != 1;

                case PlaceName.Alizee_Hall:
                case PlaceName.Alizee_Stairs:
                case PlaceName.Alizee_Floor1:
                case PlaceName.Alizee_Floor2:
                case PlaceName.Alizee_Floor3:
                case PlaceName.Alizee_Floor4:
                case PlaceName.Alizee_Floor5:
                case PlaceName.Alizee_Floor6:
                case PlaceName.Alizee_Floor7:
                    return placeIndex != 2;
            }

            return true;
        }
        
        private static async void LoadingScenes(PlaceName place, bool additiveScenes, Promise promise)
        {
            TaggedLog.Log(TaggedLog.LogTag.PlaceManager, "Go to place " + place);

            var scenes = PlaceScenes[place].Scenes;

            // Unload all unlisted scenes, then load all missing scenes.
            // Check unloading
            var listedScenes = new string[scenes.Length];
            // Sized to the loaded scene count. Unused slots keep default Scene values, which the
            // IsValid check skips later.
            var scenesToUnload = new Scene[SceneManager.sceneCount];
            var listedCount = 0;
            var unloadCount = 0;

            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                var loadedScene = SceneManager.GetSceneAt(i);

                if (scenes.Contains(loadedScene.name))
                {
                    listedScenes[listedCount] = loadedScene.name;
                    listedCount++;
                }
                else if (!additiveScenes
                         || CurrentPlace != place && PlaceScenes[CurrentPlace].Scenes.Contains(loadedScene.name))
                {
                    // An unlisted scene is unloaded when additiveScenes is false, or when the
                    // place changes and the scene belongs to the place being left. Example: with
                    // additiveScenes true, going from Loge to Outdoor unloads
                    // "Loge_LocalTechnique", and other extra scenes stay loaded.
                    scenesToUnload[unloadCount] = loadedScene;
                    unloadCount++;
                }
            }
            
            // Async loading scenes
            for (var i = 0; i < scenes.Length; i++)
            {
                // Null names and scenes already loaded are skipped, so only missing scenes are
                // requested.
                if (scenes[i] == null || listedScenes.Contains(scenes[i]))
                {
                    continue;
                }

                LoadingSceneCount++;
                SceneManager.LoadSceneAsync(scenes[i], LoadSceneMode.Additive).completed += _ => LoadingSceneCount--;

            }

            // Wait for all scenes to load
            while (LoadingSceneCount > 1)
            {
                // Polls until only the sentinel is left, meaning every requested load has
                // completed.
                await Task.Delay(100);
            }

            await Task.Delay(100);

            // Unload once loading is completed
            for (var i = 0; i < scenesToUnload.Length; i++)
            {
                // Unloads start only after all loads finish. IsValid skips unused slots, and
                // isLoaded skips scenes that are no longer loaded.
                if (scenesToUnload[i].IsValid() && scenesToUnload[i].isLoaded)
                {
                    var operation = SceneManager.UnloadSceneAsync(scenesToUnload[i]);
                    // UnloadSceneAsync can return null when the scene cannot be unloaded; nothing
                    // is counted then.
                    if (operation != null)
                    {
                        LoadingSceneCount++;
                        operation.completed += _ => LoadingSceneCount--;    
                    }
                }
            }
            // Drops the sentinel. With two loads and one unload, the count goes 1, 3, back to 1
            // after the loads, 2 after queueing the unload, 1 here, then 0.
            LoadingSceneCount--;

            // wait unloading before removing hourglass
            while (LoadingSceneCount > 0)
            {
                await Task.Delay(100);
            }

            // CurrentPlace already holds the target, so the target's speed is applied.
            VeldadorPlayer.SetSpeed(PlaceScenes[CurrentPlace].DefaultSpeed);
            IsChangingPlace = false;
            

            // Uses numeric enum values; Marin_Hall to Marin_Floor1 sends
            // "PlaceManager.FromTo.7-8".
            SignalManager.SendSignal("PlaceManager.FromTo." + (int) PreviousPlace + "-" + (int) CurrentPlace);
            ChangePlace?.Invoke();
            promise.Resolve();
        }

        /// <summary>
        /// The values serve as signal numbers and as the indexes cast in Init, so they must stay
        /// contiguous from 0.
        /// </summary>
        public enum PlaceName
        {
            StartingScene = 0,
            Auth = 1,
            Outdoor = 2,
            Loge = 3,
            HomeDesk = 4,
            Marin_Stairs = 5,
            Marin_Parking = 6,
            Marin_Hall = 7,
            Marin_Floor1 = 8,
            Marin_Floor2 = 9,
            Alizee_Stairs = 10,
            Alizee_Hall = 11,
            Alizee_Floor1 = 12,
            Alizee_Floor2 = 13,
            Alizee_Floor3 = 14,
            Alizee_Floor4 = 15,
            Alizee_Floor5 = 16,
            Alizee_Floor6 = 17,
            Alizee_Floor7 = 18,
            Alizee_Appart = 19,
        }
    }
}
