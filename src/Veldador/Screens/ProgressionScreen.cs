/*
 * Shows the player's progress as three tabbed panels: gauges built from game scores, and two
 * weather lists of scenario results, one for the "scenario" type and one for "edl". Show fades the
 * canvas in, fetches game logs, groups them by scenario id, then starts SetGauges and SetMeteos
 * without awaiting them. Those jobs await Task.Delay whenever more than deltaTime seconds pass, so
 * long loops spread over several frames. Calculating counts running jobs, each calls CheckLoading
 * on every return path, and the loading overlay stays up until the count reaches zero.
 * SortGameLogs runs first because the meteo averages read SortedGameLogs.
 */
using Veldador.Modele;
using RSG;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXMETEC.Tools;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Screens
{
    public class ProgressionScreen : MonoBehaviour
    {

        /// <summary>
        /// Each tab button must have a direct child named Underline and an Image component, both
        /// looked up in Awake.
        /// </summary>
        [Header("Tabs")]
        [SerializeField] private Button GaugeTab;
        [SerializeField] private Button ScenarioMeteoTab;
        [SerializeField] private Button AppartementMeteoTab;

        /// <summary>
        /// ActiveColor tints the selected tab's image and DefaultColor tints the other two.
        /// </summary>
        [Header("Tab Colors")]
        [SerializeField] private Color ActiveColor;
        [SerializeField] private Color DefaultColor;

        /// <summary>
        /// Gauge items are cloned from GaugeTemplate and meteo items from the two UIMeteo
        /// templates; the parent of each template is the panel that ShowTab toggles.
        /// </summary>
        [Header("Templates")]
        [SerializeField] private Transform GaugeTemplate;
        [SerializeField] private UIMeteo ScenarioMeteoTemplate;
        [SerializeField] private UIMeteo AppartementMeteoTemplate;

        [Space]
        [SerializeField] private GameObject LoadingScreen;
        [SerializeField] private Button Quit;

        [SerializeField] private CanvasGroup CanvasGroup;

        /// <summary>
        /// Maps a scenario id to the game logs that carry it; rebuilt from scratch by SortGameLogs
        /// on every Show.
        /// </summary>
        private Dictionary<string, List<Log>> SortedGameLogs = new Dictionary<string, List<Log>>();

        /// <summary>
        /// Number of gauge and meteo jobs still running; incremented at the start of SetGauges and
        /// SetMeteo, decremented by CheckLoading.
        /// </summary>
        private int Calculating;
        /// <summary>
        /// Seconds of uninterrupted work allowed in a loop before it awaits Task.Delay(1) to hand
        /// control back to the frame.
        /// </summary>
        private float deltaTime = 0.15f;


        public static ProgressionScreen Instance { get; private set; }
        /// <summary>
        /// Game logs from the latest successful fetch in Show.
        /// </summary>
        private Log[] GameLogs;

        //Images
        private Image GaugeTabImage;
        private Image ScenarioMeteoTabImage;
        private Image AppartementMeteoTabImage;
        //Underline
        private GameObject GaugeTabUnderline;
        private GameObject ScenarioMeteoTabUnderline;
        private GameObject AppartementMeteoTabUnderline;


        //===================
        // PUBLIC FUNCTIONS


        void Awake()
        {
            // Check instance
            if (Instance != null)
                Destroy(Instance.gameObject);

            // Keep on load scene
            DontDestroyOnLoad(gameObject);
            // Set only after any previous instance is destroyed, so the newest screen becomes the
            // static Instance used by Show and Hide.
            Instance = this;

            // Cached so ShowTab can recolor tabs without repeated GetComponent calls.
            GaugeTabImage = GaugeTab.GetComponent<Image>();
            ScenarioMeteoTabImage = ScenarioMeteoTab.GetComponent<Image>();
            AppartementMeteoTabImage = AppartementMeteoTab.GetComponent<Image>();

            GaugeTabUnderline = GaugeTab.transform.Find("Underline").gameObject;
            ScenarioMeteoTabUnderline = ScenarioMeteoTab.transform.Find("Underline").gameObject;
            AppartementMeteoTabUnderline = AppartementMeteoTab.transform.Find("Underline").gameObject;

            // Each tab passes its own template transform; ShowTab compares it with all three
            // templates to decide which panel is visible.
            GaugeTab.onClick.AddListener(() => ShowTab(GaugeTemplate, GaugeTab));
            ScenarioMeteoTab.onClick.AddListener(() => ShowTab(ScenarioMeteoTemplate.transform, ScenarioMeteoTab));
            AppartementMeteoTab.onClick.AddListener(() => ShowTab(AppartementMeteoTemplate.transform, AppartementMeteoTab));

            Quit.onClick.AddListener(Hide);
            // Hide is subscribed to Phone.OnShow, so the screen closes when that event fires.
            Phone.OnShow += Hide;

            // Starts invisible and non-interactive at once, without the fade tween.
            Hide(false);
        }
        /// <summary>
        /// For each of the three sections the panel, tab color and underline are switched on only
        /// if that section's template is the one passed in, so clicking one tab turns the other two
        /// off.
        /// </summary>
        private void ShowTab(Transform template, Button tab)
        {
            //------GAUGE------
            bool active = GaugeTemplate == template;
            GaugeTemplate.parent.gameObject.SetActive(active);

            GaugeTabImage.color = active ? ActiveColor : DefaultColor;
            GaugeTabUnderline.SetActive(active);

            //------SCENARIO METEO------
            active = ScenarioMeteoTemplate.transform == template;
            ScenarioMeteoTemplate.transform.parent.gameObject.SetActive(active);

            ScenarioMeteoTabImage.color = active ? ActiveColor : DefaultColor;
            ScenarioMeteoTabUnderline.SetActive(active);

            //------APPARTEMENT METEO------
            active = AppartementMeteoTemplate.transform == template;
            AppartementMeteoTemplate.transform.parent.gameObject.SetActive(active);

            AppartementMeteoTabImage.color = active ? ActiveColor : DefaultColor;
            AppartementMeteoTabUnderline.SetActive(active);
        }

        public static void Show()
        {
            // The fade takes half a second, but interaction and raycast blocking are enabled at
            // once.
            LeanTween.alphaCanvas(Instance.CanvasGroup, 1, .5f);
            Instance.CanvasGroup.interactable = true;
            Instance.CanvasGroup.blocksRaycasts = true;

            Instance.LoadingScreen.SetActive(true);

            // SetGauges and SetMeteos are started without being awaited; both run at the same time
            // and each is tracked by Calculating.
            Log.GetGameLogs()
                .Then(logs =>
                {
                    Instance.GameLogs = logs;

                    Instance.SortGameLogs();

                    Instance.SetGauges();
                    Instance.SetMeteos();
                })
                .Catch(err =>
                {
                    Debug.LogError(err);
                    // No job was started, so this call clamps the counter at 0 and hides the
                    // loading overlay.
                    Instance.CheckLoading();
                });
        }

        /// <summary>
        /// Groups GameLogs by their scenario_id string, keeping fetch order within each group; logs
        /// without a usable scenario id are dropped. Example: logs with ids A, B, A give {A: [log0,
        /// log2], B: [log1]}.
        /// </summary>
        private void SortGameLogs()
        {
            SortedGameLogs.Clear();

            for (int i = 0; i < GameLogs.Length; i++)
            {
                string scenarioID = GameLogs[i].Data["scenario_id"] == null ? null : GameLogs[i].Data["scenario_id"].stringValue;
                if (!string.IsNullOrWhiteSpace(scenarioID))
                {
                    if (SortedGameLogs.ContainsKey(scenarioID))
                    {
                        SortedGameLogs[scenarioID].Add(GameLogs[i]);
                    }
                    else
                    {
                        SortedGameLogs.Add(scenarioID, new List<Log>() { GameLogs[i] });
                    }
                }
            }
        }

        public static void Hide()
        {
            Hide(true);
        }
        /// <summary>
        /// Returns quietly when no instance exists, so event handlers may call it at any time; with
        /// fade the alpha tweens to 0 over half a second, otherwise it is set at once.
        /// </summary>
        public static void Hide(bool fade)
        {
            if (Instance == null) return;

            if (fade)
                LeanTween.alphaCanvas(Instance.CanvasGroup, 0, .5f);
            else
                Instance.CanvasGroup.alpha = 0;

            // Interaction is cut immediately, even while the fade is still running.
            Instance.CanvasGroup.interactable = false;
            Instance.CanvasGroup.blocksRaycasts = false;
        }



        //===================
        // PRIVATE FUNCTIONS

        private async Task SetGauges()
        {
            // Counted before the first return, so the CheckLoading call on either exit path
            // balances it.
            Calculating++;
            float time = Time.time;

            // if No Scenario or only M00 is known, hide the page
            if (GameLogs.Length == 0 || (GameLogs.Length == 1 && string.IsNullOrWhiteSpace(GameLogs[0].UserID)))
            {
                // Only the gauge template is hidden; the tab panel stays as it is.
                GaugeTemplate.gameObject.SetActive(false);
                CheckLoading();
                return;
            }
            else
                GaugeTemplate.gameObject.SetActive(true);

            // Jauge.Gauges is static and the totals below are added with +=, so they are zeroed
            // first or repeated Show calls would keep accumulating.
            foreach (var item in Jauge.Gauges.Keys)
            {
                Jauge.Gauges[item].UserScore = 0;
                Jauge.Gauges[item].MaxUserScore = 0;
            }

            Dictionary<string, float> bestScores = new Dictionary<string, float>();
            Dictionary<string, float> maxScores = new Dictionary<string, float>();
            // BestGameScores hands both dictionaries to the callback before it completes, so they
            // are filled once the await returns.
            await BestGameScores((b, m) => { bestScores = b; maxScores = m; });

            // Keys look like "s1;g2,j3", so Split(',')[1] is the gauge id "j3"; every non-empty
            // gauge id must exist in Jauge.Gauges. Example: two games worth 10 each on one gauge,
            // played at 0.5 and 1, give UserScore 15 and MaxUserScore 20.
            foreach (var item in bestScores.Keys)
            {
                if (string.IsNullOrWhiteSpace(item.Split(',')[1])) continue;
                if (Time.time - time > deltaTime)
                {
                    time = Time.time;
                    await Task.Delay(1);
                }
                Jauge.Gauges[item.Split(',')[1]].UserScore += bestScores[item];
                Jauge.Gauges[item.Split(',')[1]].MaxUserScore += maxScores[item];
            }



            // Splits gauges into scored (UserScore above 0) and unscored, keeping GaugesByIndex
            // order inside each group.
            List<Jauge> jaugeNotNull = new List<Jauge>();
            List<Jauge> jaugeNull = new List<Jauge>();

            for (int i = 0; i < Jauge.GaugesByIndex.Length; i++)
            {
                if (Time.time - time > deltaTime)
                {
                    time = Time.time;
                    await Task.Delay(1);
                }

                if (Jauge.GaugesByIndex[i].UserScore > 0)
                {
                    jaugeNotNull.Add(Jauge.GaugesByIndex[i]);
                }
                else
                {
                    jaugeNull.Add(Jauge.GaugesByIndex[i]);
                }
            }

            // Scored gauges come first after AddRange, so any index at or past this count is an
            // unscored gauge and is dimmed with Deactivate.
            int lastActive = jaugeNotNull.Count;

            jaugeNotNull.AddRange(jaugeNull);

            // One item per gauge is made from GaugeTemplate; the callback receives each position
            // with its item and fills it from the combined list.
            Utilities.InstantiateFromTemplate(GaugeTemplate, jaugeNotNull.Count, (index, item) =>
            {
                item.GetComponent<UIGauge>().ChangeValues(jaugeNotNull[index]);
                if (index >= lastActive)
                    item.GetComponent<UIGauge>().Deactivate();
            });

            CheckLoading();
        }

        /// <summary>
        /// For every game log with a value and a known game, records per scenario, game and gauge
        /// key the best score reached (gauge score times the log value) and the gauge's full score.
        /// Values outside 0..1 count as 0. Example: a game worth 10 on gauge j, played in scenario
        /// s at 0.4 then 0.8, gives key "s;g,j" with best 8 and max 10.
        /// </summary>
        private async Task BestGameScores(System.Action<Dictionary<string, float>, Dictionary<string, float>> retreiveData)
        {
            Dictionary<string, float> bestScores = new Dictionary<string, float>();
            Dictionary<string, float> maxScores = new Dictionary<string, float>();
            Game.GameScore score;
            float count = 0;

            float time = Time.time;

            for (int i = 0; i < GameLogs.Length; i++)
            {
                if (GameLogs[i].Data["value"] != null
                    && GameLogs[i].Data["value"].intValue >= 0
                    && Game.Games.ContainsKey(GameLogs[i].DataKey)
                    )
                {
                    if (Time.time - time > deltaTime)
                    {
                        time = Time.time;
                        await Task.Delay(1);
                    }

                    Game game = Game.Games[GameLogs[i].DataKey];

                    for (int j = 0; j < game.GameScores.Length; j++)
                    {
                        if (Time.time - time > deltaTime)
                        {
                            time = Time.time;
                            await Task.Delay(1);
                        }

                        score = game.GameScores[j];
                        // A missing scenario_id leaves an empty prefix, giving keys like ";g,j".
                        string key = GameLogs[i].Data["scenario_id"]?.stringValue + ";" + game.id + "," + score.jauge_id;

                        // The maximum does not depend on the play, only on the game's configured
                        // score for that gauge.
                        maxScores[key] = score.score;

                        if(GameLogs[i].Data["value"].floatValue < 0 || GameLogs[i].Data["value"].floatValue > 1)
                        {
                            count = 0;
                        }
                        else
                        {
                            count = score.score * GameLogs[i].Data["value"].floatValue;
                        }
                        

                        // Keeps the highest score over repeated plays of the same game within the
                        // same scenario.
                        if (!bestScores.ContainsKey(key))
                        {
                            bestScores.Add(key, count);
                        }
                        else if (bestScores[key] < count)
                        {
                            bestScores[key] = count;
                        }
                    }
                }
            }

            retreiveData?.Invoke(bestScores, maxScores);
        }

        /// <summary>
        /// Both meteo lists are built from the same scenario logs and differ only in the scenario
        /// type slug they keep.
        /// </summary>
        private void SetMeteos()
        {
            Log.GetScenarioLogs()
                .Then(logs =>
                {
                    SetMeteo(logs, "scenario", ScenarioMeteoTemplate);
                    SetMeteo(logs, "edl", AppartementMeteoTemplate);
                })
                .Catch(err =>
                {
                    Debug.LogError(err);
                });
        }

        private async Task SetMeteo(Log[] logs, string type, UIMeteo template)
        {
            // Counted at the start; all three return paths below call CheckLoading.
            Calculating++;

            if (logs.Length == 0 || (logs.Length == 1 && string.IsNullOrWhiteSpace(logs[0].UserID)))
            {
                template.gameObject.SetActive(false);
                CheckLoading();
                return;
            }

            template.gameObject.SetActive(true);

            Dictionary<string, float> averageScores = await AverageScenarioAchivement(type, logs);

            // No scenario of this type produced an average, so the list is hidden rather than left
            // empty.
            if (averageScores.Count == 0)
            {
                template.gameObject.SetActive(false);
                CheckLoading();
                return;
            }

            DisplayMeteos(template, averageScores);

            CheckLoading();
        }

        private void DisplayMeteos(UIMeteo template, Dictionary<string, float> averageScores)
        {
            // Sort scenario ids with names
            string[] scenarioIds = averageScores.Keys.ToArray();
            // Sorted by scenario Name with culture-sensitive CompareTo; every id must be present
            // in Scenario.Scenarios.
            System.Array.Sort(scenarioIds, (a, b) => { return Scenario.Scenarios[a].Name.CompareTo(Scenario.Scenarios[b].Name); });

            Utilities.InstantiateFromTemplate(template, averageScores.Count, (index, item) =>
            {
                item.SetValues(scenarioIds[index], averageScores[scenarioIds[index]]);

            });

        }

        /// <summary>
        /// Returns, for each scenario of the given type slug, the mean of one score per scenario
        /// log. A score is the sum of in-range values from the best log of each game, divided by
        /// the number of those best logs. Scenarios with no game logs are skipped, except the one
        /// named "M00", which scores 1. Example: best values 1, 0.5 and 2 give (1 + 0.5) / 3 = 0.5.
        /// </summary>
        private async Task<Dictionary<string, float>> AverageScenarioAchivement(string type, Log[] scenarioLogs)
        {
            float time = Time.time;
            Dictionary<string, float>
                bestScores = new Dictionary<string, float>(),
                averageScores = new Dictionary<string, float>(),
                totalScores = new Dictionary<string, float>();

            for (int i = 0; i < scenarioLogs.Length; i++)
            {
                if (Scenario.Scenarios.ContainsKey(scenarioLogs[i].DataKey))
                {
                    if (Time.time - time > deltaTime)
                    {
                        time = Time.time;
                        await Task.Delay(1);
                    }

                    // A scenario without game logs only continues past here when its name is
                    // "M00".
                    if (!SortedGameLogs.ContainsKey(scenarioLogs[i].DataKey) && Scenario.Scenarios[scenarioLogs[i].DataKey].Name != "M00")
                    {
                        Debug.Log("No game logs for " + scenarioLogs[i].DataKey);
                        continue;
                    }
                    else
                    {
                        Scenario scenario = Scenario.Scenarios[scenarioLogs[i].DataKey];

                        if (scenario.scenarioType.Slug != type) continue;

                        // Reached only for "M00" without game logs; it gets a fixed score of 1,
                        // added once however many logs it has.
                        if (!SortedGameLogs.ContainsKey(scenario.id))
                        {
                            if (!bestScores.ContainsKey(scenario.id))
                            {
                                bestScores.Add(scenario.id, 1);
                                averageScores.Add(scenario.id, 1);
                                totalScores.Add(scenario.id, 1);
                            }
                            continue;
                        }

                        // Reduces the scenario's game logs to the best log per game, so replays do
                        // not weigh more.
                        List<Log> gameLogs = await CalcGameLogs(SortedGameLogs[scenario.id]);
                        if (gameLogs == null) continue;

                        float succededGames = 0;

                        for (int j = 0; j < gameLogs.Count; j++)
                        {
                            if (gameLogs[j] == null || string.IsNullOrWhiteSpace(gameLogs[j].id)
                                || gameLogs[j].Data["value"] == null)
                            {
                                continue;
                            }

                            // Values outside 0..1 add nothing to the sum but still count in the
                            // divisor below.
                            if (gameLogs[j].Data["value"].floatValue < 0 || gameLogs[j].Data["value"].floatValue > 1)
                            {
                                continue;
                            }

                            if (Time.time - time > deltaTime)
                            {
                                time = Time.time;
                                await Task.Delay(1);
                            }
                            succededGames += gameLogs[j].Data["value"].floatValue;
                        }

                        float averageScore = succededGames / gameLogs.Count;

                        if (bestScores.ContainsKey(scenario.id))
                        {
                            if (bestScores[scenario.id] < averageScore)
                                bestScores[scenario.id] = averageScore;

                            // Sum and count are kept apart here; the loop after this one turns
                            // them into a mean.
                            averageScores[scenario.id] += averageScore;
                            totalScores[scenario.id] += 1;
                        }
                        else
                        {
                            bestScores.Add(scenario.id, averageScore);
                            averageScores.Add(scenario.id, averageScore);
                            totalScores.Add(scenario.id, 1);
                        }
                    }
                }
            }

            // Keys are copied first because assigning through the indexer while enumerating the
            // dictionary can invalidate the enumerator. Example: a sum of 1.5 over 2 logs becomes
            // 0.75.
            List<string> keys = new List<string>(averageScores.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                if (Time.time - time > deltaTime)
                {
                    time = Time.time;
                    await Task.Delay(1);
                }

                averageScores[keys[i]] /= totalScores[keys[i]];
            }

            return averageScores;
        }

        /// <summary>
        /// Keeps, per DataKey, the log with the highest value; on a tie the earlier log stays, and
        /// logs without an id or value are dropped. Example: values 0.3, 0.9, 0.9 for one game keep
        /// the first 0.9.
        /// </summary>
        private async Task<List<Log>> CalcGameLogs(List<Log> logs)
        {
            float time = Time.time;
            Dictionary<string, Log> bestGameLogs = new Dictionary<string, Log>();

            for (int i = 0; i < logs.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(logs[i].id) || logs[i].Data["value"] == null)
                    continue;

                if (Time.time - time > deltaTime)
                {
                    time = Time.time;
                    await Task.Delay(1);
                }

                if (bestGameLogs.ContainsKey(logs[i].DataKey))
                {
                    if (bestGameLogs[logs[i].DataKey].Data["value"] != null
                        && bestGameLogs[logs[i].DataKey].Data["value"].floatValue < logs[i].Data["value"].floatValue)
                    {
                        bestGameLogs[logs[i].DataKey] = logs[i];
                    }
                }
                else if (logs[i].Data["value"] != null)
                {
                    bestGameLogs.Add(logs[i].DataKey, logs[i]);
                }
            }

            return new List<Log>(bestGameLogs.Values);
        }

        private void CheckLoading()
        {
            // The clamp covers calls made without a matching increment, such as the failed fetch
            // in Show.
            Calculating--;
            if (Calculating < 0) Calculating = 0;

            // Example: SetGauges plus two SetMeteo jobs raise the count to 3; the overlay stays
            // until the third one finishes.
            LoadingScreen.SetActive(Calculating != 0);
        }

    }
};
