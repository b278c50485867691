using System.Collections.Generic;
using System.Linq;
using Veldador.Runner;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each mini-game run through GameRunner on its seed game, answered through the host, with the
    /// result handed back and the score logged on the back end.
    /// </summary>
    public class MiniGameTests
    {
        sealed class Play : System.IDisposable
        {
            public readonly GameRun Run = GameRun.SignedIn();
            public bool? Result;

            public Play(int game)
            {
                GameRunner.Run("eeeeeeee-eeee-4eee-8eee-00000000000" + game, ok => Result = ok);
                Run.Host.Settle();
            }

            /// <summary>The items of this kind on a fresh screen, in screen order.</summary>
            public List<int> Items(string kind) => GameRun.Items(Run.Screen(), "] " + kind);
            public string Do(string command) => Run.Do(command);

            /// <summary>Drags each word onto the zone of that rank among the items of this kind, read afresh each time.</summary>
            public void Drop(string zoneKind, params (string word, int zone)[] drops)
            {
                foreach (var (word, zone) in drops) Do($"drag \"{word}\" {Items(zoneKind)[zone]}");
            }
            public double Score => (double)Run.Logs("game").Single()["data"]["value"];
            public void Dispose() => Run.Dispose();
        }

        /// <summary>A row answered wrong fails the true/false game with 0, and the corrections show.</summary>
        [Fact]
        public void TrueFalseFailsOnAWrongRowAndShowsTheCorrections()
        {
            using var play = new Play(3);
            play.Do("click " + play.Items("toggle")[0]);
            play.Do("click Valider");
            Assert.Contains("une porte coupe-feu doit toujours pouvoir se refermer seule", play.Run.Screen());
            play.Do("click Continuer");
            Assert.False(play.Result);
            Assert.Equal(0, play.Score);
        }

        /// <summary>A won game notifies its points and fills its gauge on the progression screen.</summary>
        [Fact]
        public void AWonGameShowsOnTheProgressionScreen()
        {
            using var play = new Play(3);
            var toggles = play.Items("toggle");
            foreach (int i in new[] { 1, 2, 5 }) play.Do("click " + toggles[i]);
            play.Do("click Valider");
            play.Do("click Continuer");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
            Assert.Contains("Vous avez gagné 3 points dans la jauge Sécurité", play.Run.Screen());
            play.Do("click Téléphone");
            play.Do("click Progression");
            Assert.Contains("Sécurité\n[8] slider 1 (0..1) (disabled)\n100%", play.Run.Screen());
        }

        /// <summary>The quiz table: one box a row, the correction panel, then the end.</summary>
        [Fact]
        public void QuizTableWonWithTheRightBoxes()
        {
            using var play = new Play(4);
            var toggles = play.Items("toggle");
            foreach (int i in new[] { 0, 3, 4 }) play.Do("click " + toggles[i]);
            play.Do("click Valider");
            Assert.Contains("Correction", play.Run.Screen());
            play.Do("click Valider");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
        }

        /// <summary>Cell by cell: a dropdown, boxes and a typed answer matching one of the answers split on ';'.</summary>
        [Fact]
        public void CellByCellTakesEveryKindOfCell()
        {
            using var play = new Play(7);
            int dropdown = play.Items("dropdown")[0], toggle = play.Items("toggle")[0], input = play.Items("input")[0];
            play.Do("choose " + dropdown + " Plombier");
            play.Do("click " + toggle);
            play.Do("type " + input + " electricien");
            play.Do("click Valider");
            play.Do("click Valider");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
        }

        /// <summary>Drag and drop: the words in their zones win; one word astray fails, and the correction can be toggled.</summary>
        [Fact]
        public void DragDropWinsOnlyWithEveryWordInItsZone()
        {
            using (var play = new Play(5))
            {
                play.Drop("dropzone", ("Eau de Javel", 0), ("Seau et serpillière", 0), ("Tournevis", 1), ("Ampoules usagées", 2));
                play.Do("click Valider");
                play.Do("click Valider");
                Assert.True(play.Result);
                Assert.Equal(1, play.Score);
            }
            using (var play = new Play(5))
            {
                play.Drop("dropzone", ("Eau de Javel", 0), ("Seau et serpillière", 0), ("Tournevis", 2), ("Ampoules usagées", 2));
                play.Do("click Valider");
                play.Do("click \"Voir la correction\"");
                Assert.Contains("Voir mes réponses", play.Run.Screen());
                play.Do("click Valider");
                Assert.False(play.Result);
                Assert.True(play.Score < 1);
            }
        }

        /// <summary>Vocabulary: memorisation cut short, then each word dragged onto its zone in time.</summary>
        [Fact]
        public void VocabularyWonInTime()
        {
            using var play = new Play(8);
            play.Do("click Valider");
            play.Do("click Commencer");
            // The zones come in the order of the questions.
            play.Drop("zone", ("Compteur d'eau", 0), ("Vanne d'arrêt", 1), ("Tableau électrique", 2), ("Bacs à déchets", 3));
            play.Do("click Valider");
            play.Do("click Continuer");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
        }

        /// <summary>
        /// Vocabulary labels and zones: a filled zone shows its filled state; a drag cut short by the
        /// end puts its label back as it was; a placed label tried after the end keeps its correction.
        /// </summary>
        [Fact]
        public void VocabularyLabelsKeepTheirStateAcrossTheEnd()
        {
            using var play = new Play(8);
            play.Do("click Valider");
            play.Do("click Commencer");
            play.Drop("zone", ("Compteur d'eau", 0));
            var zone = UnityEngine.Object.FindObjectsOfType<Veldador.MiniGame.UIDropZone>().Single(z => z.transform.childCount > 0);
            Assert.True(zone.GetComponent<UnityEngine.Animator>().GetBool("Filled"));
            var words = UnityEngine.Object.FindObjectsOfType<Veldador.MiniGame.UIWord>();
            var placed = words.Single(w => w.GetName() == "Compteur d'eau");
            var held = words.Single(w => w.GetName() == "Vanne d'arrêt");
            var list = held.transform.parent;
            held.OnDrag(null);
            play.Do("click Valider");
            held.OnEndDrag(null);
            Assert.Same(list, held.transform.parent);
            Assert.False(held.GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout);
            Assert.True(held.GetComponent<UnityEngine.UI.Image>().raycastTarget);
            var corrected = placed.GetComponentInChildren<TMPro.TextMeshProUGUI>().color;
            play.Do($"drag {play.Items("draggable \"Compteur")[0]} {play.Items("zone \"DropZone")[0]}");
            Assert.Equal(corrected, placed.GetComponentInChildren<TMPro.TextMeshProUGUI>().color);
        }

        /// <summary>Gap fill: a blank picked by click, the next ones by Tab, any answer of a blank's list.</summary>
        [Fact]
        public void GapFillWonThroughClickAndTab()
        {
            using var play = new Play(1);
            play.Do("click " + play.Items("link")[0]);
            play.Do("type \"Mot manquant\" vert");
            play.Do("key Tab");
            play.Do("type \"Mot manquant\" bleu");
            play.Do("key Tab");
            play.Do("type \"Mot manquant\" jeudi");
            play.Do("click Valider");
            play.Do("click Continuer");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
        }

        /// <summary>Word reorder: a wrong order is refused and tried again; the steps' order wins.</summary>
        [Fact]
        public void WordReorderWonInTheStepsOrder()
        {
            using var play = new Play(6);
            play.Do($"drag \"Refermer le local\" {play.Items("clickable")[0]}");
            play.Do("click Valider");
            Assert.Contains("INCORRECT", play.Run.Screen());
            play.Do("click Réessayer");
            var order = new[] { "Prévenir la loge", "Ouvrir le local", "Noter les chiffres", "Refermer le local" };
            for (int p = 0; p < order.Length; p++)
            {
                var tiles = play.Items("clickable");
                play.Do($"drag \"{order[p]}\" {tiles[p]}");
            }
            play.Do("click Valider");
            Assert.Contains("Félicitations", play.Run.Screen());
            play.Do("click Terminer");
            Assert.True(play.Result);
            Assert.Equal(1, play.Score);
        }

        /// <summary>
        /// A label dragged out of a layout row leaves a placeholder of its size, so the next label
        /// keeps its place; a table cell given no action to run on its toggle runs none.
        /// </summary>
        [Fact]
        public void ADraggedLabelKeepsItsSlotInTheRow()
        {
            var host = GameRun.Empty();
            string label(string name) => "{\"name\":\"" + name + "\",\"components\":{\"RectTransform\":{\"sizeDelta\":[150,40]},\"CanvasGroup\":{},\"Draggable\":{\"Table\":\"Table\"}}}";
            var table = UnityStandIn.Host.Spawn("{\"name\":\"Table\",\"children\":[{\"name\":\"Row\",\"components\":{\"RectTransform\":{\"sizeDelta\":[450,40]},\"HorizontalLayoutGroup\":{}},\"children\":["
                + label("A") + "," + label("B") + "," + label("C") + "]}]}");
            host.Frame();
            var next = (UnityEngine.RectTransform)table.transform.Find("Row/B");
            var before = next.anchoredPosition;
            table.transform.Find("Row/A").GetComponent<Draggable>().OnBeginDrag(null);
            host.Frame();
            Assert.Equal(before, next.anchoredPosition);

            var cell = UnityStandIn.Host.Spawn("{\"name\":\"Cell\",\"components\":{\"Toggle\":{},\"TableAnswerManager\":{}}}").GetComponent<TableAnswerManager>();
            cell.isCheck();
            cell.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            cell.isCheck();
        }

        /// <summary>The simple quiz, from a prefab without CanvasScaler, scrolls down to the correction of a validated question.</summary>
        [Fact]
        public void AQuizWithoutCanvasScalerScrollsToTheCorrection()
        {
            using var run = GameRun.SignedIn();
            UnityEngine.Object.DestroyImmediate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/MiniGames/ABCQuizz/ABCQuizzPrefab").GetComponent<UnityEngine.UI.CanvasScaler>());
            GameRunner.Run("eeeeeeee-eeee-4eee-8eee-000000000002", null);
            run.Host.Settle();
            run.Do("click \"Je réceptionne le colis et je le note dans le registre\"");
            run.Do("click Valider");
            Assert.Contains("Correction", run.Screen());
            Assert.Equal(0, UnityEngine.Object.FindObjectsOfType<IXMETEC.MiniGame.QuizzABC>().Single().GetComponentInChildren<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition);
        }

        /// <summary>A game of an unknown type offers to skip it, and skipping counts as passed.</summary>
        [Fact]
        public void AnUnknownGameTypeIsSkipped()
        {
            using var run = GameRun.SignedIn();
            run.Gql("mutation { update_game_type(where: {slug: {_eq: \"gap_fill\"}}, _set: {slug: \"inconnu\"}) { affected_rows } }");
            bool? result = null;
            GameRunner.Run("eeeeeeee-eeee-4eee-8eee-000000000001", ok => result = ok);
            run.Host.Settle();
            Assert.Contains("de type Inconnu", run.Screen());
            run.Do("click \"Passer le jeu\"");
            Assert.True(result);
        }

        /// <summary>A gauge shows the points before each new gain, gain after gain.</summary>
        [Fact]
        public void AGaugeShowsThePointsBeforeEachGain()
        {
            var host = GameRun.Empty();
            var gauge = UnityStandIn.Host.Spawn("{\"name\":\"Gauge\",\"components\":{\"ProgressionGaugeUI\":{\"m_Slider\":\"Gauge/Slider\",\"maxPoints\":100,\"UserPoints\":40}},"
                + "\"children\":[{\"name\":\"Slider\",\"components\":{\"Slider\":{}}}]}");
            var points = gauge.GetComponent<IXMETEC.UI.ProgressionGaugeUI>();
            var slider = gauge.GetComponentInChildren<UnityEngine.UI.Slider>();
            points.AnimatedSetValue(10);
            host.Wait(0.3f);
            Assert.Equal(0.3f, slider.value, 3);
            points.UserPoints = 50;
            points.AnimatedSetValue(10);
            host.Wait(0.3f);
            Assert.Equal(0.4f, slider.value, 3);
        }

        /// <summary>A timer run once in real time, then started again in game time, counts its whole time.</summary>
        [Fact]
        public void ATimerStartedAgainInGameTimeCountsItsWholeTime()
        {
            var host = GameRun.Empty();
            var timer = UnityStandIn.Host.Spawn("{\"name\":\"Timer\",\"components\":{\"Timer\":{}}}").GetComponent<IXMETEC.UI.Timer>();
            timer.StartTimer(1, true);
            timer.Cancel();
            host.Wait(1.2f);
            bool ended = false;
            timer.AddOnEndTimer(() => ended = true);
            timer.StartTimer(1);
            host.Wait(0.5f);
            Assert.False(ended);
            host.Wait(0.7f);
            Assert.True(ended);
        }
    }
}
