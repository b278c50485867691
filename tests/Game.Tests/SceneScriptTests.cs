/*
 * Builds scene objects from JSON descriptions with Host.Spawn and checks how the game's scene
 * scripts behave. Each test first opens its own run, either GameRun.Empty() or a signed-in run. It
 * then moves time forward with Frame, Wait or Settle, and checks the results through signals,
 * object positions, the screen text or the server tables. Destroy takes effect only at the end of
 * a frame, so tests that destroy a duplicate call host.Frame() before relying on what remains
 * registered. Tests that need a player, the server or on-screen text use GameRun.SignedIn() and
 * dispose it with using.
 */
using System;
using System.IO;
using System.Linq;
using IXMETEC;
using IXMETEC.Characters;
using IXMETEC.MiniGame;
using IXMETEC.Places;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Veldador.Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>Scripts that live in the game's scenes, built here as a scene holds them and driven through the host.</summary>
    public class SceneScriptTests
    {
        /// <summary>Signal registration: a rejected duplicate leaves the holder, a catcher's promise settles once, a newer spawn point keeps its id, empty scene lists act, a delay acts once it has passed and no delay at once.</summary>
        [Fact]
        public void SignalCatchersRegisterAndAct()
        {
            var host = GameRun.Empty();
            int first = 0;
            // Catcher A registers the signal id S first and counts its calls in first. Catcher B,
            // spawned next with the same id, is the rejected duplicate.
            Host.Spawn("{\"name\":\"A\",\"components\":{\"SignalCatcher\":{\"SignalID\":\"S\",\"m_Actions\":[]}}}").GetComponent<SignalCatcher>().AddListener(() => first++);
            var duplicate = Host.Spawn("{\"name\":\"B\",\"components\":{\"SignalCatcher\":{\"SignalID\":\"S\"}}}");
            // Destroying the duplicate must not remove A's registration for S. The frame that
            // follows lets the destroy take effect before the signal is sent.
            UnityEngine.Object.Destroy(duplicate);
            host.Frame();
            // SendSignal returns true here because a catcher still holds S, and A's listener runs
            // exactly once.
            Assert.True(SignalManager.SendSignal("S"));
            Assert.Equal(1, first);

            int resolved = 0;
            // Create attaches a catcher for P to a fresh object and returns something that runs
            // Then's callback. Sending P twice must settle it only once, so resolved stays at 1.
            SignalCatcher.Create("P", new GameObject("C")).Then(() => resolved++);
            SignalManager.SendSignal("P");
            SignalManager.SendSignal("P");
            Assert.Equal(1, resolved);

            int replaced = 0, delayed = 0, now = 0;
            // With a DelayTime of 0, the listener runs during SendSignal itself, with no frame or
            // wait, so now is already 1 on the next check.
            Host.Spawn("{\"name\":\"Z\",\"components\":{\"DelaySignalCatcher\":{\"SignalID\":\"Z\",\"DelayTime\":0}}}").GetComponent<SignalCatcher>().AddListener(() => now++);
            SignalManager.SendSignal("Z");
            Assert.Equal(1, now);
            // This ReplaceScenesSignalCatcher is given no scene list, only WithourLoadingScreen.
            // The test checks that it still runs its listener.
            Host.Spawn("{\"name\":\"R\",\"components\":{\"ReplaceScenesSignalCatcher\":{\"SignalID\":\"R\",\"WithourLoadingScreen\":true}}}").GetComponent<SignalCatcher>().AddListener(() => replaced++);
            Host.Spawn("{\"name\":\"D\",\"components\":{\"DelaySignalCatcher\":{\"SignalID\":\"D\",\"DelayTime\":50}}}").GetComponent<SignalCatcher>().AddListener(() => delayed++);
            SignalManager.SendSignal("R");
            SignalManager.SendSignal("D");
            // The wait of 0.2 has to outlast the DelayTime of 50 on catcher D. R and D are both
            // checked after this single wait.
            host.Wait(0.2f);
            Assert.Equal(1, replaced);
            Assert.Equal(1, delayed);
        }

        /// <summary>
        /// Two spawn points share the id Spawn. The older one, at x = 1, is destroyed after the
        /// newer one, at x = 5, has registered. The id must still lead to the newer point.
        /// </summary>
        [Fact]
        public void ANewerSpawnPointKeepsItsIdWhenAnOlderOneGoes()
        {
            var host = GameRun.Empty();
            // The object to move sits beside the point, not under it, so only a teleport moves it.
            string point(string name, float x) => "[{\"name\":\"" + name + "\",\"components\":{\"Transform\":{\"position\":[" + x + ",0,0]},\"SpawnPoint\":{\"SignalID\":\"Spawn\",\"Always\":true,\"ObjectToMove\":\"Target" + name + "\"}}},{\"name\":\"Target" + name + "\"}]";
            var older = Host.Spawn(point("Old", 1));
            Host.Spawn(point("New", 5));
            UnityEngine.Object.Destroy(older);
            // This frame lets the destroy of the older point finish before the teleport.
            host.Frame();
            SpawnPoint.Teleport("Spawn");
            // TargetNew ends at x = 5, the newer point's position, because ObjectToMove names the
            // target beside each point.
            Assert.Equal(5f, GameObject.Find("TargetNew").transform.position.x);
        }

        /// <summary>A trigger set not to hide on enter stays on after the player walks in, and fires its exit action as the player leaves.</summary>
        [Fact]
        public void ATriggerSetToStayFiresItsExitAction()
        {
            var host = GameRun.Empty();
            // The zone has a trigger BoxCollider and a Trigger with id Zone. It is checked at the
            // end to show that HideOnEnter false kept it active.
            var zone = Host.Spawn("{\"name\":\"Zone\",\"components\":{\"BoxCollider\":{\"isTrigger\":true},\"Trigger\":{\"ID\":\"Zone\"}}}");
            // The player starts at x = 5, outside the zone. It carries the Player tag and a
            // CharacterController, which the trigger is expected to detect.
            var player = Host.Spawn("{\"name\":\"Player\",\"tag\":\"Player\",\"components\":{\"Transform\":{\"position\":[5,0,0]},\"CharacterController\":{}}}");
            int entered = 0, exited = 0;
            IXMETEC.UI.Canvas720p.Get();
            IXMETEC.Module.TriggerManager.SetTrigger("Zone", () => entered++, () => exited++, HideOnEnter: false);
            // Moving the player to the origin puts it inside the zone, and the next frame reports
            // the enter. Moving it back to x = 5 and running one more frame reports the exit.
            player.transform.position = Vector3.zero;
            host.Frame();
            player.transform.position = new Vector3(5, 0, 0);
            host.Frame();
            Assert.Equal(1, entered);
            Assert.Equal(1, exited);
            Assert.True(zone.activeSelf);
        }

        /// <summary>An NPC walks its patrol in order, waits at a WAIT point, then goes on to the next point at its speed.</summary>
        [Fact]
        public void AnNpcPatrolsInOrderThroughAWaitPoint()
        {
            var host = GameRun.Empty();
            // The patrol path runs from the origin to P0 at x = 2, then P1 at x = 4, then P2 at
            // (4, 0, 3). That is 2 + 2 + 3 = 7 units, which at speed 6 takes about 1.2 s. Adding
            // P1's wait of 0.3 gives about 1.5 s, well inside the 4 s wait below.
            Host.Spawn(@"[{""name"":""Npc"",""components"":{""Animator"":{},""NavMeshAgent"":{""speed"":0},
                ""NPCMove"":{""state"":""PATROL"",""PatrolContainer"":""Points"",""speed"":6}}},
                {""name"":""Points"",""children"":[
                  {""name"":""P0"",""components"":{""Transform"":{""position"":[2,0,0]},""PatrolPointController"":{""m_Type"":""WALK""}}},
                  {""name"":""P1"",""components"":{""Transform"":{""position"":[4,0,0]},""PatrolPointController"":{""m_Type"":""WAIT"",""WaitingTime"":0.3,""ToTrigger"":""AtP1""}}},
                  {""name"":""P2"",""components"":{""Transform"":{""position"":[4,0,3]},""PatrolPointController"":{""m_Type"":""STOP"",""ToTrigger"":""AtP2""}}}]}]");
            var npc = GameObject.Find("Npc");
            var move = npc.GetComponent<NPCMove>();
            bool atP1 = false, atP2 = false;
            // Each point's ToTrigger signal is caught here, so the flags prove that P1 and P2 were
            // reached.
            SignalManager.Register("AtP1", () => atP1 = true);
            SignalManager.Register("AtP2", () => atP2 = true);
            host.Wait(4);
            Assert.True(atP1);
            Assert.True(atP2);
            // P2 is a STOP point, so after reaching it the NPC is expected to leave PATROL and go
            // IDLE. The distance check allows 0.6 units around P2.
            Assert.Equal(NPCState.IDLE, move.state);
            Assert.InRange(Vector3.Distance(npc.transform.position, new Vector3(4, 0, 3)), 0, 0.6f);
        }

        /// <summary>An NPC paused on its way walks on after Resume; its interaction fires once per approach while enabled, never while disabled.</summary>
        [Fact]
        public void APausedNpcWalksOnAndInteractsOnlyWhileEnabled()
        {
            var host = GameRun.Empty();
            // The single STOP point is 6 units away. At speed 6 it needs about 1 s of walking, and
            // the NPC gets 0.3 s before the pause plus 1.5 s after Resume.
            Host.Spawn(@"[{""name"":""Npc"",""components"":{""Animator"":{},""NavMeshAgent"":{""speed"":0},
                ""NPCMove"":{""state"":""PATROL"",""PatrolContainer"":""Points"",""speed"":6}}},
                {""name"":""Points"",""children"":[{""name"":""P0"",""components"":{""Transform"":{""position"":[6,0,0]},""PatrolPointController"":{""m_Type"":""STOP"",""ToTrigger"":""AtP0""}}}]}]");
            var npc = GameObject.Find("Npc");
            var move = npc.GetComponent<NPCMove>();
            bool atP0 = false;
            SignalManager.Register("AtP0", () => atP0 = true);
            host.Wait(0.3f);
            // During the 0.3 s between Pause and Resume the NPC should not move. Reaching P0
            // afterwards shows that Resume restarts the walk.
            move.Pause();
            host.Wait(0.3f);
            move.Resume();
            host.Wait(1.5f);
            Assert.True(atP0);

            var interact = npc.GetComponent<NPCInteract>();
            // The player is placed at (6, 0, 1), about one unit from where the NPC stopped, so
            // following it is a short approach.
            var player = Host.Spawn("{\"name\":\"Player\",\"components\":{\"Transform\":{\"position\":[6,0,1]}}}").transform;
            int interactions = 0;
            interact.Interactions.AddListener(() => interactions++);
            // While NPCInteract is disabled, following the player must not raise Interactions.
            interact.enabled = false;
            move.Follow(player);
            host.Wait(0.1f);
            Assert.Equal(0, interactions);
            interact.enabled = true;
            // After the interaction is enabled again, a new Follow counts as a new approach and
            // raises Interactions exactly once.
            move.Follow(player);
            host.Wait(0.1f);
            Assert.Equal(1, interactions);
        }

        /// <summary>A door opened by 90 degrees turns a quarter turn; a duplicate of its id that goes leaves it registered.</summary>
        [Fact]
        public void ADoorTurnsByItsAngleAndADuplicateLeavesItRegistered()
        {
            var host = GameRun.Empty();
            // Both doors use PlaceName Alizee and DoorID 103, so the second one is a duplicate of
            // the first.
            string door(string name) => "{\"name\":\"" + name + "\",\"components\":{\"DoorController\":{\"PlaceName\":\"Alizee\",\"DoorID\":\"103\"}}}";
            var first = Host.Spawn(door("Door"));
            // The copy is destroyed right after it spawns. The frame that follows lets the destroy
            // take effect, and Doors["103"] must still point to the first door.
            UnityEngine.Object.Destroy(Host.Spawn(door("Copy")));
            host.Frame();
            bool opened = false;
            AlizeeController.Doors["103"].Open(90, () => opened = true);
            host.Wait(2.5f);
            Assert.True(opened);
            // An opening of 90 degrees should turn the door's forward a quarter turn away from
            // Vector3.forward. A degree either way is allowed, for example 89.4.
            Assert.InRange(Vector3.Angle(Vector3.forward, first.transform.forward), 89f, 91f);
        }

        /// <summary>A panel under an inactive parent turns on and off all the same, and takes its linked panel with it.</summary>
        [Fact]
        public void APanelUnderAnInactiveParentTurnsOnAndOffWithItsLinkedPanel()
        {
            var host = GameRun.Empty();
            // Every panel uses the NamePanel prefab. Its Tweens list names the other panels that
            // follow it, so panel A lists Linked.
            string panel(string name, string tweens) => "{\"name\":\"" + name + "\",\"prefab\":\"Resources/UI/InteractionPanel/NamePanel\",\"components\":{\"InteractionPanelScript\":{\"panelText\":\"" + name + "\",\"Tweens\":[" + tweens + "]}}}";
            var linked = Host.Spawn("[" + panel("Linked", "") + ",{\"name\":\"Parent\",\"children\":[" + panel("A", "\"Linked\"") + "]}]").GetComponent<InteractionPanelScript>();
            var parent = GameObject.Find("Parent");
            var a = parent.transform.Find("A").GetComponent<InteractionPanelScript>();
            host.Frame();
            // Activate and Deactivate are both called while A's parent is inactive. The wait of
            // 0.7 after each lets the panels finish before their IsActivate is read.
            parent.SetActive(false);
            a.Activate();
            host.Wait(0.7f);
            Assert.True(a.IsActivate);
            Assert.True(linked.IsActivate);
            parent.SetActive(true);
            host.Frame();
            // Once the parent is active again, A's Canvas must be enabled, showing that activating
            // A under an inactive parent took effect.
            Assert.True(a.GetComponent<Canvas>().enabled);

            parent.SetActive(false);
            a.Deactivate();
            host.Wait(0.7f);
            Assert.False(linked.IsActivate);
        }

        /// <summary>The Alizee hall registers its room like every interior, so the elevator's MoveTo walks the player to it.</summary>
        [Fact]
        public void TheAlizeeHallRegistersItsRoomForMoveTo()
        {
            using var run = GameRun.SignedIn();
            // The hall names its room Hall_Alizee and points ElevatorExitPoint at the path
            // Hall/Exit. The Exit child sits at (3, 0, 3).
            var hall = Host.Spawn("{\"name\":\"Hall\",\"components\":{\"AlizeeHallController\":{\"roomName\":\"Hall_Alizee\",\"ElevatorExitPoint\":\"Hall/Exit\"}},\"children\":[{\"name\":\"Exit\",\"components\":{\"Transform\":{\"position\":[3,0,3]}}}]}");
            hall.GetComponent<AlizeeHallController>().MoveTo("Hall_Alizee");
            run.Host.Wait(3);
            // After 3 s the signed-in player must stand within 0.2 units of the Exit point,
            // showing that the room name was registered for MoveTo.
            Assert.InRange(Vector3.Distance(VeldadorPlayer.Instance.transform.position, new Vector3(3, 0, 3)), 0, 0.2f);
        }

        /// <summary>The photo safari starts on its signal, counts the panels clicked with notifications, and ends with its signals.</summary>
        [Fact]
        public void TheSafariCountsThePanelsClickedAndEnds()
        {
            using var run = GameRun.SignedIn();
            var player = VeldadorPlayer.Instance.transform;
            var safari = new JObject
            {
                ["name"] = "Safari",
                ["components"] = JObject.Parse("{\"Safari\":{\"ByTakingPhotos\":false}}"),
                ["children"] = new JArray(Enumerable.Range(0, 2).Select(i =>
                {
                    // The safari objects are placed 3 units in front of the player, each one 1
                    // unit further to the right. Each holds a NamePanel titled Panneau i that the
                    // clicks below can find.
                    var at = player.position + player.forward * 3 + player.right * i;
                    return JObject.Parse("{\"name\":\"Object" + i + "\",\"components\":{\"Transform\":{\"position\":[" + at.x + "," + at.y + "," + at.z + "]},\"SafariObject\":{}},"
                        + "\"children\":[{\"name\":\"SafariPanelPrefab\",\"prefab\":\"Resources/UI/InteractionPanel/NamePanel\","
                        + "\"components\":{\"InteractionPanelScript\":{\"panelText\":\"Panneau " + i + "\"}},\"children\":[{\"name\":\"MinimapIcon\"}]}]}");
                })),
            };
            Host.Spawn(safari.ToString());
            bool ended = false;
            SignalManager.Register("End_Safari", () => ended = true);
            // The safari starts only on the Start_Safari signal. Settle lets the start finish
            // before the panels are clicked.
            SignalManager.SendSignal("Start_Safari");
            run.Host.Settle();
            run.Do("click \"Panneau 0\"");
            // After the first of the two panels is clicked, the screen must show the
            // remaining-item notification. The second click must end the safari and fire
            // End_Safari.
            Assert.Contains("Il reste un élément à identifier", run.Screen());
            run.Do("click \"Panneau 1\"");
            Assert.True(ended);
        }

        /// <summary>The previous run's player log is uploaded for the user once signed in.</summary>
        [Fact]
        public void ThePreviousRunsLogIsUploadedAfterSignIn()
        {
            // Where the game looks for it: %USERPROFILE%/AppData/LocalLow/<company>/<product>/Player-prev.log.
            string log = Path.GetFullPath((string)typeof(Veldador.Tools.LogSender).GetField("LogPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            // The log file is written before the signed-in run starts, because the upload is
            // checked right after sign-in. The finally block deletes the file whether or not the
            // test passes.
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "Ligne 1\nLigne \"2\"\n");
            try
            {
                using var run = GameRun.SignedIn();
                var row = run.Server.Table("logs_users").Single();
                Assert.Equal("11111111-1111-4111-8111-000000000001", (string)row["user_id"]);
                // The uploaded content keeps the line breaks but replaces each double quote with
                // two single quotes.
                Assert.Equal("Ligne 1\nLigne ''2''\n", (string)row["content"]);
            }
            finally { File.Delete(log); }
        }

        /// <summary>
        /// A quiz's title and the order of its items must come back unchanged after SaveToPath and
        /// LoadFromPath.
        /// </summary>
        [Fact]
        public void AQuizDataFileKeepsItsItemsThroughSaveAndLoad()
        {
            // Each run gets its own directory under the temp path, named with a fresh Guid, and
            // the test does not create that directory before saving.
            string file = Path.Combine(Path.GetTempPath(), "veldador-quiz-" + Guid.NewGuid().ToString("N"), "quiz.json");
            var data = new DragDrop.WordQuizScripts.WordQuizData { title = "Ordre", items = { "un", "deux", "trois" } };
            data.SaveToPath(file);
            var loaded = DragDrop.WordQuizScripts.WordQuizData.LoadFromPath(file);
            Assert.Equal(new[] { "un", "deux", "trois" }, loaded.items);
            Assert.Equal("Ordre", loaded.title);
            // Deleting recursively removes the whole per-run directory along with quiz.json.
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
