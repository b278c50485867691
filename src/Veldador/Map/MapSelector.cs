/*
 * Runs a singleton map overlay that places clickable markers for scenarios and, when a marker is
 * chosen, lists a card for each scenario at that spot. Scenario ids are grouped by map coordinate
 * in static dictionaries: Points holds the course view and is filled by Show(list, levelName), and
 * PointsByLevel holds the debug view and is filled once from CourseRunner during Awake. Markers
 * are built from two templates whose parents serve as containers, and ShowSelf picks which
 * container is visible. Clicking a marker calls back into SelectPoint, which builds cards from
 * ScenarioTemplate, and ClearSelection removes them.
 */
using System;
using Veldador.Modele;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using Veldador.Runner;
using System.Threading.Tasks;
using Veldador.Debugage;
using IXMETEC.Tools;

namespace Veldador.Map
{
    public class MapSelector : MonoBehaviour
    {
        [SerializeField] private CanvasGroup CanvasGroup = null;
        [SerializeField] private Button Quit = null;
        [Header("Level")]
        [SerializeField] private TextMeshProUGUI LevelText = null;
        [SerializeField] private Image LevelImage = null;
        [SerializeField] private TMP_Dropdown LevelsDropdown = null;
        [Header("Scenario Card Template")]
        [SerializeField] private MapScenarioCard ScenarioTemplate = null;



        [Header("Points Templates")]
        [SerializeField] private MapSelectorPoint CoursePointTemplate = null;
        [SerializeField] private MapSelectorPoint DebugagePointTemplate = null;

        /// <summary>
        /// Keys are map coordinates, and each list holds the ids of every scenario at that
        /// coordinate, so one marker stands for all of them.
        /// </summary>
        private static Dictionary<Vector2, List<string>> Points = new Dictionary<Vector2, List<string>>();
        private static Dictionary<Level, Dictionary<Vector2, List<string>>> PointsByLevel = new Dictionary<Level, Dictionary<Vector2, List<string>>>();
        /// <summary>
        /// Marker transforms per level, kept so SelectLevel can show one level's markers and hide
        /// the rest.
        /// </summary>
        private static Dictionary<Level, List<Transform>> PointGameObjectsByLevel = new Dictionary<Level, List<Transform>>();

        GameObject CoursePointsContainer;
        GameObject DebugagePointsContainer;

        // ----------------

        public static MapSelector Instance { get; private set; }
        private void Awake()
        {
            // Only the first instance survives and persists across scene loads. Later copies
            // destroy themselves before they register listeners or touch the static dictionaries.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Instance = this;

            CoursePointsContainer = CoursePointTemplate.transform.parent.gameObject;
            DebugagePointsContainer = DebugagePointTemplate.transform.parent.gameObject;
            // The overlay starts fully transparent. ToggleSelf reads this alpha to decide whether
            // the overlay counts as shown.
            CanvasGroup.alpha = 0f;
            Quit.onClick.AddListener(HideSelf);

            LevelsDropdown.onValueChanged.AddListener(SelectLevel);

            Web.Authentication.LoggedOut += Hide;

            // Debug markers start loading right away; ShowAllSelf is asynchronous and finishes
            // after Awake returns.
            ShowAll();
        }

        // ------- Scenario

        private void AddScenario(Scenario scenario)
        {
            // MapSelectorPoint.SetPoint uses coordinates as anchor values, so they are fractions
            // of the map's rect. A negative-infinity point is placed at the fixed fallback (0.585,
            // 0.15).
            Vector2 point = scenario.MapPoint.Coordinates;
            if (point.Equals(Vector2.negativeInfinity))
                point = new Vector2(0.585f, 0.15f);
            if (!Points.ContainsKey(point))
                Points.Add(point, new List<string>() { scenario.id });
            else
                Points[point].Add(scenario.id);
        }

        /// <summary>
        /// Uses the same grouping as the course overload, but nested under the level; the level's
        /// dictionary is created on first use.
        /// </summary>
        private void AddScenario(Scenario scenario, Level level)
        {
            Vector2 point = scenario.MapPoint.Coordinates;
            if (point.Equals(Vector2.negativeInfinity))
                point = new Vector2(0.585f, 0.15f);
            if (!PointsByLevel.ContainsKey(level))
                PointsByLevel.Add(level, new Dictionary<Vector2, List<string>>());
            if (!PointsByLevel[level].ContainsKey(point))
                PointsByLevel[level].Add(point, new List<string>() { scenario.id });
            else
                PointsByLevel[level][point].Add(scenario.id);
        }

        // ------- PoinUI creation

        private void CreatePoints()
        {
            // The template is hidden when there is nothing to place. One marker is made per
            // distinct coordinate, not per scenario.
            CoursePointTemplate.gameObject.SetActive(Points.Count != 0);
            List<Vector2> keys = new List<Vector2>(Points.Keys);
            Utilities.InstantiateFromTemplate(CoursePointTemplate, keys.Count, (int index, MapSelectorPoint point) =>
            {
                point.SetPoint(keys[index], SelectPoint);
            });
        }

        private async Task CreatePointsByLevel()
        {
            // Yields before building and again between levels, so the work is split across several
            // awaits.
            await Task.Delay(1);
            DebugagePointTemplate.gameObject.SetActive(PointsByLevel.Count != 0);
            int offset = 0;
            foreach (Level level in PointsByLevel.Keys)
            {
                List<Vector2> keys = new List<Vector2>(PointsByLevel[level].Keys);
                Utilities.InstantiateFromTemplate(DebugagePointTemplate, keys.Count, (int index, MapSelectorPoint point) =>
                {
                    // The lambda captures this iteration's level, so each marker reports its own
                    // level to SelectPoint.
                    point.SetPoint(keys[index], (Vector2 position) => SelectPoint(position, level));
                    if (!PointGameObjectsByLevel.ContainsKey(level))
                        PointGameObjectsByLevel.Add(level, new List<Transform>());
                    PointGameObjectsByLevel[level].Add(point.transform);
                }, offset);
                // offset grows by each level's marker count and is passed along with the next
                // level's batch. For example, levels with 3 and 2 markers use offsets 0 and 3.
                offset += keys.Count;
                await Task.Delay(1);
            }
        }

        private void SelectPoint(Vector2 point) => SelectPoint(point, null);

        private void SelectPoint(Vector2 point, Level level)
        {
            // A null level means a course marker was clicked; otherwise that level's debug
            // dictionary is used. Ids were only added when present in Scenario.Scenarios, so the
            // lookup below finds them.
            var scenarios = level == null ? Points[point] : PointsByLevel[level][point];

            Utilities.InstantiateFromTemplate(ScenarioTemplate, scenarios.Count, (int index, MapScenarioCard scenarioData) =>
            {
                scenarioData.SetScenario(Scenario.Scenarios[scenarios[index]]);
            }, 1);
            // The template card is hidden after the batch is built, so only the filled cards show.
            ScenarioTemplate.Show(false);
        }

        // ------- Show / Hide

        public static void Show()
        {
            if (Instance != null)
                Instance.ShowSelf();
        }

        private void ShowSelf()
        {
            LeanTween.alphaCanvas(CanvasGroup, 1f, 0.5f);
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
            // Debug markers and the level header appear only while debug mode is on and no course
            // is running. Otherwise only course markers are visible.
            if (DebugageManager.IsOn && !CourseRunner.IsRunning)
            {
                CoursePointsContainer.SetActive(false);
                DebugagePointsContainer.SetActive(true);
                ShowLevelHeader();
            }
            else
            {
                CoursePointsContainer.SetActive(true);
                DebugagePointsContainer.SetActive(false);
            }
            ClearSelection();
        }

        public static void Hide()
        {
            if (Instance != null)
                Instance.HideSelf();
        }

        private void HideSelf()
        {
            // Interaction stops at once even though the fade takes 0.5 s, so a fading overlay no
            // longer catches clicks.
            LeanTween.alphaCanvas(CanvasGroup, 0f, 0.5f);
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
        }

        public static void Toggle()
        {
            if (Instance != null)
                Instance.ToggleSelf();
        }

        private void ToggleSelf()
        {
            // Only a fully faded-in overlay counts as shown. At any alpha below 1, such as 0.4
            // mid-fade, toggling shows it.
            if (CanvasGroup.alpha == 1f)
                HideSelf();
            else
                ShowSelf();
        }

        public static void Show(List<string> scenarios, string levelName)
        {
            if (Instance != null)
                Instance.ShowSelf(scenarios, levelName);
        }

        private void ShowSelf(List<string> scenarios, string levelName)
        {
            ClearPoints();
            ClearSelection();
            // Course markers are rebuilt from scratch. Ids missing from Scenario.Scenarios are
            // skipped, and the rest are grouped by coordinate before CreatePoints runs.
            for (int i = 0; i < scenarios.Count; i++)
            {
                if (Scenario.Scenarios.ContainsKey(scenarios[i]))
                    AddScenario(Scenario.Scenarios[scenarios[i]]);
            }
            CreatePoints();
            LevelText.text = levelName;
            ShowSelf();
        }

        // ------- Show / Hide Level Header

        public static void ShowLevelHeader()
        {
            if (Instance != null)
            {
                // With debug mode on, the dropdown replaces the level image; ShowSelf calls this
                // only in that case.
                Instance.LevelImage.gameObject.SetActive(!DebugageManager.IsOn);
                Instance.LevelsDropdown.gameObject.SetActive(DebugageManager.IsOn);
            }
        }

        public static void HideLevelHeader()
        {
            if (Instance != null)
            {
                Instance.LevelImage.gameObject.SetActive(false);
                Instance.LevelsDropdown.gameObject.SetActive(false);
            }
        }

        // ------- Show all

        private static void ShowAll()
        {
            if (Instance != null)
                Instance.ShowAllSelf();
        }

        private async void ShowAllSelf()
        {
            // Runs once from Awake, and a null result leaves the debug view empty.
            var scenarioByLevel = await CourseRunner.GetAllScenariosByLevel();
            ClearDebugagePoints();
            ClearSelection();
            if (scenarioByLevel == null)
                return;
            // Wait until all scenarios have been loaded
            while (Scenario.Scenarios.Count == 0)
                await Task.Delay(50);
            // Add all scenario
            Level firstLevel = null;
            // Each level's ids are added only if loaded, so a level with no known scenario gets no
            // entry in PointsByLevel and no dropdown option.
            foreach (var level in scenarioByLevel.Keys)
            {
                if (firstLevel == null || level.Order < firstLevel.Order)
                    firstLevel = level;
                var scenarios = scenarioByLevel[level];
                for (int i = 0; i < scenarios.Count; i++)
                {
                    // Add ifs in order to not crash. Should not be needed if all is ok.
                    if (Scenario.Scenarios.ContainsKey(scenarios[i]))
                    {
                        AddScenario(Scenario.Scenarios[scenarios[i]], level);
                    }
                }
            }
            // Markers must exist before SetLevels and SelectLevel run, because those read
            // PointsByLevel and PointGameObjectsByLevel to fill the dropdown and toggle markers.
            await CreatePointsByLevel();
            SetLevels();
            SelectLevel(0);
        }

        private void SetLevels()
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            // Dropdown options follow the key order of PointsByLevel, and SelectLevel maps an
            // option back to its level by title.
            foreach (var level in PointsByLevel.Keys)
                options.Add(new TMP_Dropdown.OptionData() { text = level.Title });
            LevelsDropdown.options = options;
        }

        private void SelectLevel(int levelIndex)
        {
            if (LevelsDropdown.options.Count == 0)
                return;
            // The shown level comes from LevelsDropdown.value and is matched to levels by title.
            // Markers of every level with that title are shown, and all others are hidden.
            string levelName = LevelsDropdown.options[LevelsDropdown.value].text;
            foreach (var level in PointsByLevel.Keys)
            {
                bool show = level.Title == levelName;
                for (int i = 0; i < PointGameObjectsByLevel[level].Count; i++)
                    PointGameObjectsByLevel[level][i].gameObject.SetActive(show);
            }
        }

        // ------- Clear

        private void ClearPoints()
        {
            foreach (var point in Points.Keys)
                Points[point].Clear();
            Points.Clear();
        }

        private void ClearDebugagePoints()
        {
            foreach (var level in PointsByLevel.Keys)
            {
                foreach (var point in PointsByLevel[level].Keys)
                    PointsByLevel[level][point].Clear();
                PointsByLevel[level].Clear();
            }
            PointsByLevel.Clear();
            HideLevelHeader();
        }

        private void ClearSelection()
        {
            // Walks the children from the end and stops before index 0, which is the template. The
            // template then stays visible as an empty card with its button hidden.
            for (int i = ScenarioTemplate.transform.parent.childCount - 1; i > 0; i--)
                Destroy(ScenarioTemplate.transform.parent.GetChild(i).gameObject);
            ScenarioTemplate.Show(true);
            ScenarioTemplate.ShowButton(false);
        }

        public static void Clear()
        {
            if (Instance != null)
                Instance.ClearSelf();
        }

        private void ClearSelf()
        {
            Transform childrenContainer = CoursePointTemplate.transform.parent;
            CoursePointTemplate.gameObject.SetActive(false);
            // The points are hidden, not destroyed: Show often follows in the same frame and
            // reuses these children, and a deferred Destroy would then remove the new points at
            // the end of the frame. Index 0, the template, is kept.
            for (int i = 1; i < childrenContainer.childCount; i++)
                childrenContainer.GetChild(i).gameObject.SetActive(false);
            childrenContainer = ScenarioTemplate.transform.parent;
            // Unlike markers, cards are destroyed here. ClearSelection afterwards shows the
            // template again with its button hidden.
            ScenarioTemplate.Show(false);
            for (int i = 1; i < childrenContainer.childCount; i++)
                Destroy(childrenContainer.GetChild(i).gameObject);
            // Course data is emptied as well, so a following Show(list, levelName) starts with no
            // points.
            ClearPoints();
            ClearSelection();
        }
    }
}
