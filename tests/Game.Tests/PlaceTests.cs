using System.Collections.Generic;
using IXMETEC.Module;
using IXMETEC.Places;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;
using Veldador;
using Veldador.Debugage;
using Veldador.Player;
using Xunit;
using PlaceName = Veldador.PlaceManager.PlaceName;

namespace Game.Tests
{
    /// <summary>Places, the player and signals, reached the way the game reaches them.</summary>
    public class PlaceTests
    {
        static List<string> LoadedScenes()
        {
            var names = new List<string>();
            for (int i = 0; i < SceneManager.sceneCount; i++) names.Add(SceneManager.GetSceneAt(i).name);
            return names;
        }

        [Fact]
        public void TheDebugPanelsPlaceButtonGoesThroughTheLoadingScreenToThePlace()
        {
            using var run = GameRun.SignedIn();
            int loadings = 0;
            LoadingScreen.OnLoadingBegin += () => loadings++;
            string fromTo = null;
            SignalManager.Register("PlaceManager.FromTo.2-3", () => fromTo = "sent");
            DebugageManager.Show();
            run.Do("click \"Aller à un lieu\"");
            run.Do("click Loge");
            Assert.Equal(PlaceName.Loge, PlaceManager.CurrentPlace);
            Assert.Contains("Loge_LocalTechnique", LoadedScenes());
            Assert.DoesNotContain("Outdoor", LoadedScenes());
            Assert.True(loadings > 0);
            Assert.Equal("sent", fromTo);

            // A scene swap with nothing to load nor unload lets its loading screen go.
            UnityStandIn.Host.Spawn("{\"name\":\"Swap\",\"components\":{\"ReplaceScenesSignalCatcher\":{\"SignalID\":\"Swap\"}}}");
            SignalManager.SendSignal("Swap");
            Assert.True(LoadingScreen.IsLoading);
            run.Host.Settle();
            Assert.False(LoadingScreen.IsLoading);
        }

        /// <summary>Places of one building share the elevator scene and need no loading screen between them.</summary>
        [Fact]
        public void PlacesOfOneBuildingKeepTheirSharedSceneWithoutLoadingScreen()
        {
            using var run = GameRun.SignedIn();
            PlaceManager.GoToPlace(PlaceName.Marin_Hall);
            run.Host.Settle();
            int loadings = 0, elevatorLoads = 0;
            LoadingScreen.OnLoadingBegin += () => loadings++;
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Ascenseur_Marin") elevatorLoads++; };
            PlaceManager.GoToPlace(PlaceName.Marin_Floor1);
            run.Host.Settle();
            Assert.Contains("Couloir_etage1_Marin", LoadedScenes());
            Assert.DoesNotContain("Hall_Marin", LoadedScenes());
            Assert.Equal(0, elevatorLoads);
            Assert.Equal(0, loadings);
        }

        [Fact]
        public void ThePlayerWalksWithTheKeysUnlessSomethingHasTheFocus()
        {
            using var run = GameRun.SignedIn();
            var player = VeldadorPlayer.Instance.transform;
            Vector3 start = player.position;
            run.Do("hold W 1");
            float walked = Vector3.Distance(start, player.position);
            Assert.InRange(walked, 3f, 9f);

            bool focus = true;
            VeldadorPlayer.Instance.TakeFocusOnInput(() => !focus);
            start = player.position;
            run.Do("hold W 0.5");
            Assert.Equal(start, player.position);
            focus = false;
        }

        /// <summary>A trigger zone fires its signal when the player walks in, once.</summary>
        [Fact]
        public void ATriggerZoneSendsItsSignalWhenThePlayerWalksIn()
        {
            using var run = GameRun.SignedIn();
            var player = VeldadorPlayer.Instance.transform;
            var ahead = player.position + player.forward * 3;
            var zone = UnityStandIn.Host.Spawn("{\"name\":\"Zone\",\"components\":{\"Transform\":{\"position\":[" + ahead.x + "," + ahead.y + "," + ahead.z + "]},"
                + "\"BoxCollider\":{\"isTrigger\":true},\"Trigger\":{\"ID\":\"Zone_Test\"}}}");
            int sent = 0;
            SignalManager.Register("Zone_Test_activated", () => sent++);
            Assert.True(TriggerManager.Activate("Zone_Test"));
            run.Do("hold W 1");
            Assert.Equal(1, sent);
            Assert.False(zone.activeSelf);
        }

        /// <summary>The debug panel's selector: the search narrows the cards, a scenario card runs it, a mini-game card runs the game.</summary>
        [Fact]
        public void TheDebugSelectorSearchesAndRunsAScenarioThenAGame()
        {
            using var run = GameRun.SignedIn();
            string started = null;
            Veldador.Runner.ScenarioRunner.ScenarioStarting += id => started = id;
            DebugageManager.Show();
            run.Do("click \"Choisir un scénario ou un mini-jeu\"");
            run.Do("type Rechercher messages");
            string cards = run.Screen();
            Assert.Contains("M02_MessagesDuMatin - Les messages du matin", cards);
            Assert.DoesNotContain("M01_PremierJour", cards);
            run.Do("click \"M02_MessagesDuMatin\"");
            Assert.Equal("aaaaaaaa-aaaa-4aaa-8aaa-000000000002", started);

            DebugageManager.Show();
            run.Do("click \"Choisir un scénario ou un mini-jeu\"");
            run.Do("click Mini-jeux");
            run.Do("type Rechercher tri");
            run.Do("click \"JEU01_TriDesDechets - Le tri des déchets\"");
            Assert.Contains("Complétez le texte avec les bons mots.", run.Screen());
        }

        /// <summary>The debug panel sends a typed signal and keeps it in its history, which fills the field again.</summary>
        [Fact]
        public void TheDebugPanelSendsASignalAndKeepsItsHistory()
        {
            using var run = GameRun.SignedIn();
            int received = 0;
            SignalManager.Register("Debug.Test", () => received++);
            DebugageManager.Show();
            run.Do("click \"Envoyer un signal\"");
            run.Do("type \"Nom du signal\" Debug.Test");
            run.Do("click Envoyer");
            Assert.Equal(1, received);
            Assert.Contains("Debug.Test", PlayerPrefs.GetString("debugage.signal.history"));
            run.Do("type \"Nom du signal\" Autre");
            run.Do("click \"Debug.Test\"");
            run.Do("click Envoyer");
            Assert.Equal(2, received);
        }

        /// <summary>
        /// A fade started from a fade's end keeps its own end; a fade-out started during a fade-in
        /// runs the fade-in's end, or keeps the fader through the default one, and comes to its own.
        /// </summary>
        [Fact]
        public void AFadeOutDuringAFadeInRunsBothEnds()
        {
            using var run = GameRun.Start();
            bool inEnded = false, outEnded = false;
            IXMETEC.UI.SceneTransition.FadeOut(10f, () => IXMETEC.UI.SceneTransition.FadeIn(2f, () => inEnded = true));
            run.Host.Wait(0.3f);
            IXMETEC.UI.SceneTransition.FadeOut(10f, () => outEnded = true);
            run.Host.Wait(0.3f);
            Assert.True(inEnded);
            Assert.True(outEnded);

            outEnded = false;
            IXMETEC.UI.SceneTransition.FadeIn(2f);
            run.Host.Wait(0.2f);
            IXMETEC.UI.SceneTransition.FadeOut(10f, () => outEnded = true);
            run.Host.Wait(0.3f);
            Assert.True(outEnded);
        }

        /// <summary>
        /// The player starts at its walking speed; the elevator's outer button slows it and turns its
        /// look to the buttons while it walks in; once it is inside, it walks at 4 and its look is
        /// free. The buttons fade in to the end.
        /// </summary>
        [Fact]
        public void TheElevatorSpeedsThePlayerUpAndFreesItsLookOnceInside()
        {
            var host = GameRun.Empty();
            UnityStandIn.Host.Spawn("{\"name\":\"Player\",\"prefab\":\"Prefabs/Player\",\"components\":{\"NavMeshAgent\":{\"speed\":3.5}}}");
            Assert.Equal(6, VeldadorPlayer.GetSpeed());
            string button(string name) => "{\"name\":\"" + name + "\",\"components\":{\"CanvasGroup\":{\"alpha\":0},\"LabeledButton\":{\"CanvasGroup\":\"Elevator/" + name + "\",\"Button\":\"Elevator/" + name + "/Button\",\"ButtonLabel\":\"Elevator/" + name
                + "/Button/Text\",\"WantedShow\":true}},\"children\":[{\"name\":\"Button\",\"components\":{\"Button\":{}},\"children\":[{\"name\":\"Text\",\"components\":{\"TextMeshProUGUI\":{}}}]}]}";
            var elevator = UnityStandIn.Host.Spawn("{\"name\":\"Elevator\",\"components\":{\"Transform\":{\"position\":[3,0,0]},\"Animator\":{},\"AnimateLiftDoors\":{\"anim\":\"Elevator\"},"
                + "\"ElevatorController\":{\"InnerOpenDoorsButtons\":\"Elevator/Inner\",\"OuterOpenDoorsButtons\":\"Elevator/Outer\",\"DoorsAnimation\":\"Elevator\",\"LookAtButtons\":\"Elevator/Buttons\"}},"
                + "\"children\":[" + button("Inner") + "," + button("Outer") + ",{\"name\":\"Buttons\"}]}");
            elevator.transform.Find("Outer/Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(2, VeldadorPlayer.GetSpeed());
            Assert.True(VeldadorPlayer.Instance.PlayerEyes.freeze);
            host.Wait(2.5f);
            Assert.Equal(4, VeldadorPlayer.GetSpeed());
            Assert.False(VeldadorPlayer.Instance.PlayerEyes.freeze);
            Assert.Equal(1, elevator.transform.Find("Inner").GetComponent<CanvasGroup>().alpha);
        }
    }
}
