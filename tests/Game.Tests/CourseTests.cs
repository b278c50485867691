using System.Collections.Generic;
using System.Linq;
using IXMETEC.Tools.Signal;
using UnityEngine;
using Veldador;
using Veldador.Map;
using Veldador.Modele;
using Veldador.Runner;
using Xunit;
using PlaceName = Veldador.PlaceManager.PlaceName;

namespace Game.Tests
{
    /// <summary>The course, the scenario map and scenario play, from the sign-in, on the seed course.</summary>
    public class CourseTests
    {
        const string M01 = "aaaaaaaa-aaaa-4aaa-8aaa-000000000001", M02 = "aaaaaaaa-aaaa-4aaa-8aaa-000000000002", M03 = "aaaaaaaa-aaaa-4aaa-8aaa-000000000003";

        /// <summary>After sign-in the map shows the level's free scenarios; a point shows its card, whose button runs it.</summary>
        [Fact]
        public void TheMapShowsTheFreeScenariosAndACardRunsOne()
        {
            using var run = GameRun.SignedIn();
            string map = run.Screen();
            Assert.Contains("Niveau 1 : Découverte", map);
            Assert.Equal(3, map.Split('\n').Count(l => l.Contains("\"Point de la carte\"")));
            run.Do("click 5");
            Assert.Contains("Premier jour à la loge", run.Screen());
            string started = null;
            ScenarioRunner.ScenarioStarting += id => started = id;
            run.Do("click \"Lancer le scénario\"");
            Assert.Equal(M01, started);
            Assert.Contains("Bienvenue à la loge", run.Screen());
        }

        /// <summary>
        /// M01 through a modal's button, a game node won, and a video: the start, progress and end
        /// logs (the progress log inserted once and then updated), the end event, the map back
        /// with the two scenarios left, and the scenario's weather on the progression screen.
        /// </summary>
        [Fact]
        public void AScenarioPlaysThroughAModalAGameAndAVideoToItsEnd()
        {
            using var run = GameRun.SignedIn();
            string ended = null;
            ScenarioRunner.ScenarioEnding += id => ended = id;
            ScenarioRunner.Run(M01);
            run.Host.Settle();
            run.Do("click \"Faire le quiz\"");
            run.Do("click \"Je réceptionne le colis et je le note dans le registre\"");
            run.Do("click Valider");
            run.Do("click Continuer");
            run.Do("click \"Les horaires d'ouverture de la loge\"");
            run.Do("click \"Le numéro du syndic\"");
            run.Do("click Valider");
            run.Do("click Continuer");
            Assert.Contains("Le métier de gardien", run.Screen());
            run.Do("click \"Fermer la vidéo\"");

            Assert.Equal(M01, ended);
            Assert.Single(run.Logs("scenario_start"));
            Assert.Single(run.Logs("scenario_end"));
            var progress = run.Logs("scenario").Single();
            // Three of the four nodes were visited: the failure branch's modal was not.
            Assert.Equal(0.75f, (float)progress["data"]["progress"]);
            Assert.Equal(1f, (float)run.Logs("game").Single()["data"]["value"]);
            Assert.Equal(PlaceName.Outdoor, PlaceManager.CurrentPlace);
            Assert.Equal(2, run.Screen().Split('\n').Count(l => l.Contains("\"Point de la carte\"")));

            // Its weather on the progression screen: all its games won, sunny; hovered, it replays.
            run.Do("click Téléphone");
            run.Do("click Progression");
            run.Do("click \"Météo des scénarios\"");
            var weather = Object.FindObjectsOfType<Veldador.Screens.UIMeteo>().Single(m => m.gameObject.activeInHierarchy);
            Assert.Contains(weather.GetComponentsInChildren<UnityEngine.UI.Image>(), i => i.sprite != null && i.sprite.name.Contains("meteo-soleil"));
            run.Do("click \"Premier jour à la loge\"");
            run.Do("click Rejouer");
            Assert.Contains("Bienvenue à la loge", run.Screen());
        }

        /// <summary>M02: an SMS on the phone, a voice message, a video call whose answer buttons lead on, and a PDF.</summary>
        [Fact]
        public void PhoneNodesAndAPdfLeadTheScenarioOn()
        {
            using var run = GameRun.SignedIn();
            ScenarioRunner.Run(M02);
            run.Host.Settle();
            run.Do("click Téléphone");
            Assert.Contains("Sophie Martin", run.Screen());
            run.Do("click Accueil");
            run.Do("click Accueil");
            run.Host.Wait(1);
            run.Host.Settle();
            if (!IXMETEC.UI.Phone.Instance.isShow) run.Do("click Téléphone");
            Assert.Contains("Karim Benali", run.Screen());
            run.Host.Wait(4);
            run.Do("click Accueil");
            run.Do("click Accueil");
            run.Host.Wait(6);
            run.Host.Settle();
            Assert.Contains("Appel vidéo", run.Screen());
            run.Do("click \"Je m'en occupe\"");
            Assert.Contains("(image: page 3)", run.Screen());
            run.Do("click Fermer");
            Assert.Single(run.Logs("scenario_end"));
        }

        /// <summary>M03 in its scene: a dialogue with subtitles, an exploration waiting for a signal, a wrong spot and back, then video parts.</summary>
        [Fact]
        public void AnExplorationWaitsForTheSceneSignals()
        {
            using var run = GameRun.SignedIn();
            ScenarioRunner.Run(M03);
            run.Host.Settle();
            run.Host.Wait(4);
            run.Do("click \"Évier de la cuisine\"");
            Assert.Contains("Pas ici", run.Screen());
            run.Do("click \"Reprendre la recherche\"");
            run.Do("click \"Robinet de la salle de bain\"");
            run.Host.Wait(12);
            run.Host.Settle();
            Assert.Contains("Fuite maîtrisée", run.Screen());
        }

        /// <summary>
        /// The node skipper passes over the welcome modal to the quiz, a forced next node follows
        /// the quiz's first trigger to the video, and a forced end ends the scenario with the
        /// force-end marker and no end log. A revision scenario then runs in revision mode.
        /// </summary>
        [Fact]
        public void TheNodeSkipperAndForcedNextMoveOnWithoutThePlayer()
        {
            using var run = GameRun.SignedIn();
            string ended = null;
            ScenarioRunner.ScenarioEnding += id => ended = id;
            ScenarioRunner.SetNodeSkipper(Node.Type.Modals, true);
            ScenarioRunner.Run(M01);
            run.Host.Settle();
            string quiz = run.Screen();
            Assert.DoesNotContain("Bienvenue à la loge", quiz);
            Assert.Contains("Je réceptionne le colis et je le note dans le registre", quiz);
            ScenarioRunner.SetNodeSkipper(Node.Type.Modals, false);
            ScenarioRunner.ForceNextNode();
            run.Host.Settle();
            Assert.Contains("Le métier de gardien", run.Screen());
            Assert.Null(ended);
            ScenarioRunner.ForceEnd();
            run.Host.Settle();
            Assert.Equal("*** Force End ***", ended);
            Assert.Empty(run.Logs("scenario_end"));
            Assert.Equal(PlaceName.Outdoor, PlaceManager.CurrentPlace);

            ScenarioRunner.Run("aaaaaaaa-aaaa-4aaa-8aaa-000000000006");
            run.Host.Settle();
            Assert.True(IXMETEC.Places.Loge_LocalTechniqueController.Revision);
        }

        /// <summary>
        /// Once the free scenarios the sequence asks for are done (played through with every node
        /// skipped), the course runs the ordered ones, starting with the preset.
        /// </summary>
        [Fact]
        public void AfterTheFreeScenariosTheCourseRunsTheOrderedOnes()
        {
            using var run = GameRun.SignedIn();
            var started = new List<string>();
            void skip(bool on) { foreach (Node.Type type in System.Enum.GetValues(typeof(Node.Type))) ScenarioRunner.SetNodeSkipper(type, on); }
            ScenarioRunner.ScenarioStarting += id => { started.Add(id); if (id == "aaaaaaaa-aaaa-4aaa-8aaa-000000000004") skip(false); };
            skip(true);
            foreach (var id in new[] { M01, M02 })
            {
                ScenarioRunner.Run(id);
                run.Host.Settle();
            }
            run.Host.Wait(2);
            run.Host.Settle();
            Assert.Contains("aaaaaaaa-aaaa-4aaa-8aaa-000000000004", started);
            Assert.Contains("Prise de poste", run.Screen());
        }

        /// <summary>
        /// Ended scenarios logged without a sequence id (a free and an ordered one), a game logged
        /// without a scenario id and a map point without coordinates: the course still starts, the
        /// point takes its default place and the progression screen is computed.
        /// </summary>
        [Fact]
        public void LogsAndAMapPointWithoutTheirIdsLetTheCourseStart()
        {
            using var run = GameRun.Start();
            string log(string type, string key, string data) => "{user_id: \"11111111-1111-4111-8111-000000000001\", log_type_id: \"22222222-2222-4222-8222-0000000000" + type + "\", data_key: \"" + key + "\", data: {" + data + "}}";
            const string course = "promotion_id: \"33333333-3333-4333-8333-000000000001\", parcours_id: \"44444444-4444-4444-8444-000000000001\"";
            run.Gql("mutation { insert_logs(objects: [" + log("03", M01, course) + ", " + log("03", "aaaaaaaa-aaaa-4aaa-8aaa-000000000004", course)
                + ", " + log("08", "eeeeeeee-eeee-4eee-8eee-000000000003", "value: 1") + "]) { affected_rows } }");
            run.Gql("mutation { update_entity(where: {id: {_eq: \"ffffffff-ffff-4fff-8fff-000000000002\"}}, _set: {coordinates: null}) { affected_rows } }");
            run.SignIn();
            run.Do("click Accepter");
            Assert.Equal(3, run.Screen().Split('\n').Count(l => l.Contains("\"Point de la carte\"")));
            Assert.Contains(Object.FindObjectsOfType<MapSelectorPoint>(), p => ((RectTransform)p.transform).anchorMin == new Vector2(0.585f, 0.15f));
            run.Do("click Téléphone");
            run.Do("click Progression");
            Assert.DoesNotContain("Calcul de votre progression", run.Screen());
        }

        /// <summary>
        /// Content that fails to load moves the scenario on: an SMS whose sender is missing still
        /// rings, a video call without its video goes on, and a speech without its sound and a
        /// video part without its video are passed over.
        /// </summary>
        [Fact]
        public void ContentThatFailsToLoadMovesTheScenarioOn()
        {
            using var run = GameRun.SignedIn();
            run.Gql("mutation { update_message(where: {id: {_eq: \"cccccccc-cccc-4ccc-8ccc-100000000001\"}}, _set: {character_id: \"cccccccc-cccc-4ccc-8ccc-200000000099\"}) { affected_rows } }");
            run.Gql("mutation { delete_media(where: {id: {_eq: \"dddddddd-dddd-4ddd-8ddd-000000000006\"}}) { affected_rows } }");
            run.Gql("mutation { update_media(where: {id: {_eq: \"dddddddd-dddd-4ddd-8ddd-000000000005\"}}, _set: {path: \"assets/audio/absente.wav\"}) { affected_rows } }");
            run.Gql("mutation { update_video_part(where: {id: {_eq: \"cccccccc-cccc-4ccc-8ccc-400000000001\"}}, _set: {media_id: null}) { affected_rows } }");
            string ended = null;
            ScenarioRunner.ScenarioEnding += id => ended = id;
            ScenarioRunner.SetNodeSkipper(Node.Type.AudioMessage, true);
            ScenarioRunner.Run(M02);
            run.Host.Settle();
            run.Do("click Téléphone");
            Assert.Contains("Pensez à relever les compteurs", run.Screen());
            run.Do("click Accueil");
            run.Do("click Accueil");
            Assert.Equal(M02, ended);

            ScenarioRunner.Run(M03);
            run.Host.Settle();
            run.Do("click \"Robinet de la salle de bain\"");
            run.Host.Wait(3);
            run.Host.Settle();
            Assert.Contains("Fuite maîtrisée", run.Screen());
        }

        /// <summary>A proposal with a gif and no text, as the end of a level shows with its text, shows its button and plays the gif.</summary>
        [Fact]
        public void AProposalWithAGifAndNoTextPlaysIt()
        {
            var host = GameRun.Empty();
            var proposal = IXMETEC.UI.Toaster.Proposal.Display("Bravo !", IXMETEC.UI.Toaster.Proposal.Gifs.Applause, new[] { "Valider" }, new System.Action<IXMETEC.UI.Toaster.Proposal>[] { p => p.Hide() });
            host.Wait(0.2f);
            Assert.True(proposal.GetComponentInChildren<UnityEngine.Video.VideoPlayer>().isPlaying);
            Assert.Contains("button \"Valider\"", host.Screen());
        }

        /// <summary>Scenario.Init takes as first node the one that no trigger leads to, wherever it is listed.</summary>
        [Fact]
        public void TheFirstNodeIsTheOneNoTriggerLeadsTo()
        {
            Node node(string id, params string[] next) => new Node { id = id, Triggers = next.Select(n => new Veldador.Modele.Trigger { TriggeredNodeID = n }).ToArray() };
            var scenario = new Scenario { Nodes = new[] { node("b", "c"), node("c"), node("a", "b") } };
            scenario.Init();
            Assert.Equal("a", scenario.FirstNode.id);
        }
    }
}
