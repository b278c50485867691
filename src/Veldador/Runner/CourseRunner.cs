/*
 * Runs a learner through a course from one static runner instance. StartCourse loads the current
 * promotion, and StartSequence then picks the incomplete level with the lowest Order and, inside
 * it, the incomplete sequence with the lowest Order whose date window covers today. Progress is
 * rebuilt from the server's scenario logs, which mark free, ordered and revision scenarios as done
 * on the level and sequence objects. Each ScenarioRunner.ScenarioEnding event re-enters
 * NextScenario, which records the completion and moves CurrentState from FreeScenario to
 * OrderedScenario to Revision to End; bloc courses skip Revision. EndSequence may show a
 * completion proposal and restart the course, and EndOfCourseAsync resets all shared state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Veldador.Map;
using Veldador.Modele;
using Veldador.Web;
using IXMETEC.Module;
using IXMETEC.Tools;
using Veldador.MiniGame;
using System;
using RSG;
using IXMETEC.UI.Toaster;

namespace Veldador.Runner
{
    public class CourseRunner
    {
        #region Public Statics properties
        /// <summary>
        /// True from the moment StartCourse creates the instance, which includes the time the
        /// promotion is still loading, until EndOfCourseAsync sets RunningCourse back to null.
        /// </summary>
        public static bool IsRunning { get { return RunningCourse != null; } }
        /// <summary>
        /// Each static ID getter returns null when no course is running or when the object it reads
        /// is not loaded yet, for example during the promotion request.
        /// </summary>
        public static string CurrentCourseID { get { return (RunningCourse != null && RunningCourse.CurrentPromotion != null) ? RunningCourse.CurrentPromotion.Course.id : null; } }
        public static string CurrentSequenceID { get { return (RunningCourse != null && RunningCourse.CurrentSequence != null) ? RunningCourse.CurrentSequence.id : null; } }
        public static string CurrentPromotionID { get { return (RunningCourse != null && RunningCourse.CurrentPromotion != null) ? RunningCourse.CurrentPromotion.id : null; } }
        #endregion

        #region Public Members
        /// <summary>
        /// NextScenario dispatches on this value; a sequence moves through these states in
        /// declaration order.
        /// </summary>
        public enum State
        {
            None,
            FreeScenario, //scénarios à faire dans l'ordre de son choix
            OrderedScenario, //scénarios à dérouler dans l'ordre du programme
            Revision, //scénarios de révision
            End, //Fin de l'aventure
        }
        /// <summary>
        /// Stays None until StartSequence maps the course type slug. EndOfCourseAsync treats any
        /// other value as proof that a sequence had really started.
        /// </summary>
        public State CurrentState { get; private set; }
        #endregion

        #region Private statics
        /// <summary>
        /// The single active runner. The static getters and ForceEnd read it, and StartCourse
        /// refuses to create another while it is set.
        /// </summary>
        private static CourseRunner RunningCourse;
        /// <summary>
        /// The loading screen polls this flag and stays open while it is true. It is cleared when a
        /// sequence is found, when the promotion request fails, and in EndOfCourseAsync.
        /// </summary>
        private static bool SearchingSequence;
        /// <summary>
        /// Counts scenario endings since the promotion was last loaded. EndSequence uses it to
        /// decide whether to show the ending proposal and start the course again.
        /// </summary>
        private static int ScenarioPlayed = 0;
        private Dictionary<string, Log> ScenarioLogs = new Dictionary<string, Log>();
        #endregion

        #region Private Members
        private Promotion CurrentPromotion = null;
        private Sequence CurrentSequence = null;
        private Level CurrentLevel = null;
        /// <summary>
        /// Holds the scenario this runner launched last. NextScenario credits an ending only if it
        /// matches this id, or if no id has been set yet, as when a scenario is picked from the
        /// map.
        /// </summary>
        private string CurrentScenarioID = null;
        private Dictionary<string, int> SequenceCountLeft = new Dictionary<string, int>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates the runner and shows the loading screen at once, then resolves the promotion
        /// asynchronously. If there is no promotion or the request fails, the course ends, and a
        /// user whose stored role is "user" is logged out with a finished message.
        /// </summary>
        public static void StartCourse()
        {
            if (RunningCourse != null)
            {
                Debug.LogError("A Course is already running");
                return;
            }

            RunningCourse = new CourseRunner();

            SearchingSequence = true;
            IXMETEC.Module.LoadingScreen.Loading(()=>(!SearchingSequence));

            Promotion.Get().Then(promo =>
            {
                // A missing promotion counts as the end of the course. EndOfCourse also clears
                // SearchingSequence, through EndOfCourseAsync, so the loading screen closes.
                if (promo == null)
                {
                    RunningCourse.EndOfCourse();
                    TaggedLog.Log(TaggedLog.LogTag.Course, "Pas de promo valide en cours");
                    if (PlayerPrefs.GetString("user.role") == "user") {
                        AuthManager.LogOut("Vous avez terminé votre parcours.");
                    }
                    return;
                }
                TaggedLog.Log(TaggedLog.LogTag.Course, "Promo en cours : "+promo.Title);
                RunningCourse.CurrentPromotion = promo;
                // Reset on every promotion load, so a restart from EndSequence counts its
                // scenarios from zero.
                ScenarioPlayed = 0;

                //On réaffiche le titre du niveau en haut de la carte s'il avait été caché
                if (RunningCourse.CurrentPromotion.Course.Type.Slug == "complet_course")
                {
                    MapSelector.ShowLevelHeader();
                }
                else
                {
                    MapSelector.HideLevelHeader();
                }

                RunningCourse.StartSequence();

            }).Catch(err => {
                // A failed request ends the course in the same way as a missing promotion.
                SearchingSequence = false;
                RunningCourse.EndOfCourse();
                if (PlayerPrefs.GetString("user.role") == "user") {
                    AuthManager.LogOut("Vous avez terminé votre parcours.");
                }
            });
        }

        /// <summary>
        /// Runs once per promotion load. It subscribes to logout so the course stops if the user
        /// disconnects, resolves the level and then the sequence from that level, sets the starting
        /// state from the course type, and finally hooks the scenario-end handlers and takes the
        /// first step.
        /// </summary>
        private async void StartSequence()
        {
            //On attrape l'event de déconnexion pour stopper le parcours au cas où
            Authentication.LoggedOut += EndOfCourse;

            //Get current level
            Level level = await GetCurrentLevel();
            // GetCurrentLevel returns null in two cases, and both end the course: the log request
            // failed, or no level is incomplete.
            if (level == null)
            {
                EndOfCourse();
                TaggedLog.Log(TaggedLog.LogTag.Course, "Pas de niveau en cours");
                return;
            }
            TaggedLog.Log(TaggedLog.LogTag.Course, "Niveau en cours : "+level.Name+" n° " + level.Order);
            CurrentLevel = level;

            //Get current sequence
            CurrentSequence = GetSequence();
            // Null means that no incomplete sequence of this level is open today for this user.
            if (CurrentSequence == null)
            {
                EndOfCourse();
                TaggedLog.Log(TaggedLog.LogTag.Course, "Pas de séquence en cours");
                return;
            }

            TaggedLog.Log(TaggedLog.LogTag.Course, "Séquence en cours : " + CurrentSequence.Name + " n° " + CurrentSequence.Order);

            // Bloc courses go straight to the imposed scenarios; the three other known types start
            // with free scenarios. With any other slug, CurrentState stays None on this new
            // instance, and NextScenario then dispatches to nothing.
            switch (CurrentPromotion.Course.Type.Slug)
            {
                case "bloc_course":
                    CurrentState = State.OrderedScenario;
                    break;
                case "complet_course":
                    CurrentState = State.FreeScenario;
                    break;
                case "custom_course":
                    CurrentState = State.FreeScenario;
                    break;
                case "free_course":
                    CurrentState = State.FreeScenario;
                    break;
            }


            //Start sequence
            ScenarioRunner.ScenarioEnding += NextScenario;
            // Both handlers run on every scenario end. EndSequence and EndOfCourseAsync remove
            // them, so a restarted sequence does not receive each event twice.
            ScenarioRunner.ScenarioEnding += CountingScenario;

            // Clearing the flag closes the loading screen before the first map or scenario is
            // shown.
            SearchingSequence = false;

            // Called with no ending id, so nothing is credited on this first step.
            NextScenario();
        }

        /// <summary>
        /// Works without a running instance and uses the session-less promotion request. It returns
        /// null when there is no promotion; otherwise it gives one entry per course level, listing
        /// the level's free scenario ids first and then each sequence's scenario ids in sequence
        /// order.
        /// </summary>
        public static async Task<Dictionary<Level, List<string>>> GetAllScenariosByLevel()
        {
            //Get current promotion
            Promotion promo = await IXMETEC.Tools.Utilities.AwaitPromise(Promotion.GetNoSession());
            if (promo == null)
            {
                TaggedLog.Log(TaggedLog.LogTag.Course, "Pas de promo en cours");
                return null;
            }
            TaggedLog.Log(TaggedLog.LogTag.Course, "Promo en cours : " + promo.Title);

            Dictionary<Level, List<string>> ScenariosByLevel = new Dictionary<Level, List<string>>();

            foreach(var level in promo.Course.Levels)
            {
                ScenariosByLevel.Add(level, new List<string>());
                for (int i = 0; i < level.Scenarios.Length; i++)
                {
                    ScenariosByLevel[level].Add(level.Scenarios[i].ScenarioId);
                }
                for (int s = 0; s < level.Sequences.Length; s++)
                {
                    for (int c = 0; c < level.Sequences[s].Scenarios.Length; c++)
                    {
                        ScenariosByLevel[level].Add(level.Sequences[s].Scenarios[c].ScenarioId);
                    }
                }
            }

            return ScenariosByLevel;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// For each level, it requests all of the course's scenario logs (once per level, inside
        /// the loop) and polls every 100 ms until the request settles. A failed request leaves
        /// scenarioLogs null, and the whole search then returns null. From the logs it rebuilds the
        /// done lists and revisions, then returns the incomplete level with the lowest Order.
        /// Example: Order 0 is complete and Orders 1 and 2 are incomplete, so level 1 is returned.
        /// </summary>
        private async Task<Level> GetCurrentLevel()
        {
            Level firstLevel = null;
            for (int l = 0; l < CurrentPromotion.Course.Levels.Length; l++)
            {
                Level level = CurrentPromotion.Course.Levels[l];
                // Reset so that the sum built below reflects only this pass.
                level.ScenarioCount = 0;
                bool requesting = true;
                Log[] scenarioLogs = null;
                Log.GetScenarioLogs(CurrentPromotion.Course.id).Then(all =>
                {
                    scenarioLogs = all;
                    requesting = false;
                }).Catch(err => requesting = false);
                while (requesting)
                {
                    await Task.Delay(100);
                }

                if (scenarioLogs == null)
                {
                    return null;
                }

                // Free scenarios are sorted before the sequences, because this step fills the
                // FreeScenarioDone sets of the level's sequences.
                SortLevelFreeScenarios(level, scenarioLogs);

                level.Incomplete = false;
                for (int s = 0; s < level.Sequences.Length; s++)
                {
                    // Revisions from earlier sequences are collected before this sequence's done
                    // lists are rebuilt; IsIncomplete is evaluated only after all three steps.
                    await GetRevisions(level, level.Sequences[s]);
                    SortSequenceOrderedScenarios(level.Sequences[s], scenarioLogs);
                    SortSequenceRevisions(level.Sequences[s], scenarioLogs);
                    bool sequenceIncomplete = level.Sequences[s].IsIncomplete(CurrentPromotion.Course);
                    // Only complete sequences add their ScenarioCount to the level total.
                    if (!sequenceIncomplete && level.Sequences[s].ScenarioCount > 0)
                    {
                        level.ScenarioCount += level.Sequences[s].ScenarioCount;
                    }
                    // A level is incomplete as soon as any one of its sequences is incomplete.
                    level.Incomplete |= sequenceIncomplete;
                }
                if(level.Incomplete)
                {
                    if (firstLevel == null || level.Order < firstLevel.Order)
                    {
                        firstLevel = level;
                    }
                }
            }
            return firstLevel;
        }

        /// <summary>
        /// Rebuilds level.ScenarioDone from the logs. A free scenario is counted once, for the
        /// first log with a non-blank id, a matching key and a sequence_id naming a sequence of
        /// this level; that sequence's FreeScenarioDone also receives the id. The local list stops
        /// a scenario that was logged twice from being added twice, and logs that point to another
        /// level's sequence are ignored.
        /// </summary>
        private void SortLevelFreeScenarios(Level level, Log[] logs)
        {
            List<Level.LevelScenario> scenarioDone = new List<Level.LevelScenario>();
            if (level.ScenarioDone == null)
            {
                level.ScenarioDone = new List<Level.LevelScenario>();
            }
            else
            {
                level.ScenarioDone.Clear();
            }
            for (int l = 0; l < logs.Length; l++)
            {
                for (int i = 0; i < level.Scenarios.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(logs[l].id) && logs[l].DataKey == level.Scenarios[i].ScenarioId && !scenarioDone.Contains(level.Scenarios[i]) && logs[l].Data["sequence_id"] != null && level.SequenceById.ContainsKey(logs[l].Data["sequence_id"].stringValue))
                    {
                        scenarioDone.Add(level.Scenarios[i]);
                        level.ScenarioDone.Add(level.Scenarios[i]);
                        level.SequenceById[logs[l].Data["sequence_id"].stringValue].FreeScenarioDone.Add(level.Scenarios[i].ScenarioId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Records the keys of logs tied to this sequence by sequence_id whose scenario, found in
        /// Scenario.Scenarios, has the type slug "revision".
        /// </summary>
        private void SortSequenceRevisions(Sequence sequence, Log[] logs)
        {
            //On récupère tous les scénarios déjà faits
            for (int l = 0; l < logs.Length; l++)
            {
                if (!string.IsNullOrWhiteSpace(logs[l].id) && logs[l].Data["sequence_id"] != null
                                                            && logs[l].Data["sequence_id"].stringValue == sequence.id
                                                            && Scenario.Scenarios.ContainsKey(logs[l].DataKey)
                                                            && Scenario.Scenarios[logs[l].DataKey].scenarioType.Slug == "revision"
                    )
                {
                    sequence.RevisionsDone.Add(logs[l].DataKey);
                }
            }
        }

        /// <summary>
        /// Replaces OrderedScenarioDone with the ordered scenarios that have a valid log in this
        /// sequence, each listed once. OrderedScenario compares this array's length with the length
        /// of OrderedScenarios.
        /// </summary>
        private void SortSequenceOrderedScenarios(Sequence sequence, Log[] logs)
        {
            List<Sequence.SequenceScenario> scenarioDone = new List<Sequence.SequenceScenario>();
            for (int l = 0; l < logs.Length; l++)
            {
                for (int i = 0; i < sequence.OrderedScenarios.Length; i++) 
                {
                    if (!string.IsNullOrWhiteSpace(logs[l].id) && logs[l].DataKey == sequence.OrderedScenarios[i].ScenarioId && !scenarioDone.Contains(sequence.OrderedScenarios[i]) && logs[l].Data["sequence_id"] != null && logs[l].Data["sequence_id"].stringValue == sequence.id)
                    { 
                        scenarioDone.Add(sequence.OrderedScenarios[i]);
                    }
                }
            }
            sequence.OrderedScenarioDone = scenarioDone.ToArray();
        }

        /// <summary>
        /// A candidate is a promotion sequence whose start and end days include today (both
        /// inclusive, compared by date only) and whose sequence in the current level is incomplete.
        /// Shared sequences, with a blank UserId, go to the first tier; sequences assigned to the
        /// stored user.id go to the second. Sequences assigned to other users are dropped.
        /// </summary>
        private Sequence GetSequence()
        {
            //Get current date
            List<Promotion.PromotionSequence> firstTierSequences = new List<Promotion.PromotionSequence>();
            List<Promotion.PromotionSequence> secondTierSequences = new List<Promotion.PromotionSequence>();
            DateTime dtnow = DateTime.Now;
            string userId = PlayerPrefs.GetString("user.id");
            

            for (int s = 0; s < CurrentPromotion.Sequences.Length; s++)
            {
                Sequence sequence = CurrentPromotion.GetSequence(CurrentLevel.id, CurrentPromotion.Sequences[s].SequenceId);
                //Date dans l'interval de la session
                if (CurrentPromotion.Sequences[s].StartDate.Date <= dtnow.Date)
                {
                    if (CurrentPromotion.Sequences[s].EndDate.Date >= dtnow.Date)
                    {
                        //Sequence non terminée
                        if (sequence != null && sequence.IsIncomplete(CurrentPromotion.Course))
                        {
                            //Sequence pour tous
                            if (string.IsNullOrWhiteSpace(CurrentPromotion.Sequences[s].UserId))
                            {
                                firstTierSequences.Add(CurrentPromotion.Sequences[s]);
                            }
                            //Sequence dédiée à l'utilisateur courant
                            else if (CurrentPromotion.Sequences[s].UserId == userId)
                            {
                                secondTierSequences.Add(CurrentPromotion.Sequences[s]);
                            }
                        }
                    }
                }
            }

            List<Promotion.PromotionSequence> sequencesList;

            // Individual promotions use only user-assigned sequences, even when there are none.
            // Other promotions prefer user-assigned sequences whenever at least one exists.
            if (CurrentPromotion.Type.Slug == "individual_promotion" || secondTierSequences.Count > 0) 
            {
                sequencesList = secondTierSequences;
            }
            else
            {
                sequencesList = firstTierSequences;
            }

            // Keeps the lowest Order. Example: with Orders 3, 1 and 2, the first pick is 3, then 1
            // replaces it, and 2 is not lower, so 1 is returned.
            Sequence nextSequence = null;
            for (int s = 0; s < sequencesList.Count; s++)
            {
                Sequence sequence = CurrentPromotion.GetSequence(CurrentLevel.id, sequencesList[s].SequenceId);
                if (nextSequence == null || (sequence != null && nextSequence.Order > sequence.Order))
                {
                    nextSequence = sequence;
                } 
            }
            
            return nextSequence;
        }

        /// <summary>
        /// Serves both as the ScenarioEnding handler and as the internal step driver, and it clears
        /// the map on every call. The "*** Force End ***" id stops here, without crediting anything
        /// or moving on.
        /// </summary>
        private void NextScenario(string endingScenarioId = null)
        {
            MapSelector.Clear();
            if(endingScenarioId == "*** Force End ***") {
                return;
            }

            TaggedLog.Log(TaggedLog.LogTag.Course, "Prochain scénario (étape : "+CurrentState+")");

            // Credits an ending only when an id is given, it matches the scenario this runner
            // launched (or none was launched yet), and the level does not already count it as
            // done. If the sequence accepts it, the Revision state marks it as a done revision;
            // every other state marks it done on the level.
            if (!string.IsNullOrWhiteSpace(endingScenarioId) && (string.IsNullOrWhiteSpace(CurrentScenarioID) || endingScenarioId == CurrentScenarioID) && !CurrentLevel.ScenarioIsDone(endingScenarioId))
            {
                if (CurrentSequence.SetScenarioDone(endingScenarioId))
                {
                    if (CurrentState == State.Revision)
                    {
                        TaggedLog.Log(TaggedLog.LogTag.Course, "Révisions terminées");
                        CurrentSequence.SetRevisionDone(endingScenarioId);
                    }
                    else
                    {
                        TaggedLog.Log(TaggedLog.LogTag.Course, "Scénarios terminés");
                        CurrentLevel.SetScenarioDone(endingScenarioId);
                    }
                }
            }

            // Each handler either launches or shows something and returns, or it moves
            // CurrentState on and calls NextScenario again with no id. Several states can
            // therefore be passed in one synchronous chain.
            switch (CurrentState)
            {
                case State.FreeScenario:
                    FreeScenario();
                    break;
                case State.OrderedScenario:
                    OrderedScenario();
                    break;
                case State.Revision:
                    Revision();
                    break;
                case State.End:
                    EndSequence();
                    break;
            }
        }

        /// <summary>
        /// While the sequence has fewer free scenarios done than its ScenarioCount, the map shows
        /// the level's free scenarios that are not done, and the code waits for the next
        /// ScenarioEnding. Example: ScenarioCount is 2, one free scenario is done, and one of the
        /// three level scenarios is done, so the map offers the other two. Once the count is
        /// reached or nothing is left, the flow moves on to the ordered scenarios.
        /// </summary>
        private void FreeScenario()
        {
            if (CurrentSequence.FreeScenarioDone.Count < CurrentSequence.ScenarioCount)
            {
                List<string> scenarios = new List<string>();
                for (int i = 0; i < CurrentLevel.Scenarios.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(CurrentLevel.Scenarios[i].ScenarioId) && !CurrentLevel.ScenarioIsDone(CurrentLevel.Scenarios[i].ScenarioId))
                        scenarios.Add(CurrentLevel.Scenarios[i].ScenarioId);
                }
                if (scenarios.Count > 0)
                {
                    IXMETEC.UI.SessionMenu.SetTitle(CurrentSequence.Title);
                    MapSelector.Show(scenarios, CurrentLevel.Title);
                    return;
                }
            }

            CurrentState = State.OrderedScenario;
            NextScenario();
        }

        /// <summary>
        /// Launches the first ordered scenario, in array order, that the sequence does not count as
        /// done, and stores its id so that its ending is credited. The name lookup uses the
        /// dictionary indexer, so the id must be present in Scenario.Scenarios.
        /// </summary>
        private void OrderedScenario()
        {
            if (CurrentSequence.OrderedScenarioDone.Length < CurrentSequence.OrderedScenarios.Length)
            {
                for (int i = 0; i < CurrentSequence.OrderedScenarios.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(CurrentSequence.OrderedScenarios[i].ScenarioId) && !CurrentSequence.ScenarioIsDone(CurrentSequence.OrderedScenarios[i].ScenarioId))
                    {
                        CurrentScenarioID = CurrentSequence.OrderedScenarios[i].ScenarioId;

                        TaggedLog.Log(TaggedLog.LogTag.Course, "Démarre le scénario imposé : " + Scenario.Scenarios[CurrentSequence.OrderedScenarios[i].ScenarioId].Name);
                        ScenarioRunner.Run(CurrentSequence.OrderedScenarios[i].ScenarioId);
                        return;
                    }
                }
            }

            // After the imposed scenarios, a bloc course ends the sequence and the other course
            // types go on to revisions.
            if (CurrentPromotion.Course.Type.Slug == "bloc_course")
            {
                CurrentState = State.End;
                TaggedLog.Log(TaggedLog.LogTag.Course, "Il n'y a plus de scénario imposé à jouer. On termine la séquence");
            }
            else
            {
                CurrentState = State.Revision;
                TaggedLog.Log(TaggedLog.LogTag.Course, "Il n'y a plus de scénario imposé à jouer. On passe aux révisions");
            }
            NextScenario();
        }

        /// <summary>
        /// Runs the revisions in list order, skipping those already in RevisionsDone; once none are
        /// left, the sequence ends.
        /// </summary>
        private void Revision()
        {
            for (int i = 0; i < CurrentSequence.Revisions.Count; i++)
            {
                if (!CurrentSequence.RevisionsDone.Contains(CurrentSequence.Revisions[i]))
                {
                    CurrentScenarioID = CurrentSequence.Revisions[i];
                    ScenarioRunner.Run(CurrentSequence.Revisions[i]);
                    return;
                }
            }
            CurrentState = State.End;
            NextScenario();
        }

        /// <summary>
        /// Walks back from the sequence with offsets -1, -2 and so on through GetPreviousSequence
        /// until it gets null or the sequence itself, sending one log request for each earlier
        /// sequence found. count tracks the requests still open and is polled every 50 ms. Once all
        /// requests have settled, from.Revisions is replaced by the collected ids that are not
        /// already in RevisionsDone.
        /// </summary>
        private async Task GetRevisions(Level fromLevel, Sequence from)
        {
            Sequence previous = from;
            int i = -1;
            int count = 0;
            List<string> revisions = new List<string>();
            do
            {
                previous = GetPreviousSequence(fromLevel, from, i);
                if (previous != from && previous != null)
                {
                    count++;
                    // The delay is copied on each pass because i keeps changing before the
                    // callbacks run. Example: at i = -2 the delay is 2, so only revisions meant
                    // for two sequences later are kept.
                    int revisionDelay = -i;
                    Log.GetScenarioLogs(CurrentPromotion.Course.id, previous.id).Then(l =>
                    {
                        revisions.AddRange(GetRevisions(l, revisionDelay));
                        count--;
                    }).Catch(err =>
                    {
                        Debug.LogError(err);
                        count--;
                    });
                }
                i--;
            } while (previous != from && previous != null);

            while (count > 0)
            {
                await Task.Delay(50);
            }

            from.Revisions.Clear();
            for (i = 0; i < revisions.Count; i++)
            {
                if (!from.RevisionsDone.Contains(revisions[i]))
                {
                    from.Revisions.Add(revisions[i]);
                }
            }
        }

        /// <summary>
        /// For each log whose key names a known scenario that has registered revisions, collects
        /// the ids of revisions whose RevisionDelay equals the given delay, each id once per call.
        /// </summary>
        private List<string> GetRevisions(Log[] logs, int revisionDelay)
        {
            List<string> revisionScenarios = new List<string>();
            //On récupère tous les scénarios déjà faits
            for (int l = 0; l < logs.Length; l++)
            {
                if (!string.IsNullOrWhiteSpace(logs[l].DataKey) && Scenario.Scenarios.ContainsKey(logs[l].DataKey))
                {
                    Scenario scenario = Scenario.Scenarios[logs[l].DataKey];
                    if (!string.IsNullOrWhiteSpace(scenario.id) && Scenario.Revisions.ContainsKey(scenario.id))
                    {
                        for (int r = 0; r < Scenario.Revisions[scenario.id].Count; r++)
                        {
                            if (!revisionScenarios.Contains(Scenario.Revisions[scenario.id][r].id) && Scenario.Revisions[scenario.id][r].RevisionDelay == revisionDelay)
                            {
                                revisionScenarios.Add(Scenario.Revisions[scenario.id][r].id);
                            }
                        }
                    }
                }
            }
            return revisionScenarios;
        }

        /// <summary>
        /// index is a negative offset across levels. The code assumes each level's Order is its
        /// position in Levels and each sequence's Order is its position in Sequences. Example:
        /// starting from sequence 1 of level 2 with index -3, the offset passes the start of the
        /// level, so the code moves to level 1 with index -1 and its last sequence, say Order 3,
        /// then returns Sequences[2]. Going back before level 0 returns null.
        /// </summary>
        private Sequence GetPreviousSequence(Level fromLevel, Sequence from, int index)
        {
            Sequence ret = from;
            Level level = fromLevel;
            //on remonte au niveau précédent grâce à l'index
            //index = -1 pour le niveau juste avant, -2 pour celui d'avant encore, etc...
            while (ret.Order + index < 0)
            {
                if (level.Order == 0)
                {
                    return null;
                }
                level = CurrentPromotion.Course.Levels[level.Order - 1];
                //on déduit de l'index l'ordre de la séquence + 1 car le niveau précédent est parti à 0
                index += ret.Order + 1;
                ret = level.Sequences[level.Sequences.Length - 1];
            }
            //on récupère la séquence du niveau courant à l'index du décalage
            if (index != 0 && ret.Order + index >= 0)
            {
                ret = level.Sequences[ret.Order + index];
            }
            return ret;
        }

        /// <summary>
        /// Logs the end of the sequence and removes the handlers. It then ends the course, showing
        /// the proposal only if a scenario was played. In that case, StartCourse recomputes the
        /// next sequence from fresh logs; if nothing was played, the course stays ended.
        /// </summary>
        private async void EndSequence()
        {
            TaggedLog.Log(TaggedLog.LogTag.Course, "Fin de séquence");
            Log.Send(Log.LogTypeEnum.SequenceEnd, CurrentSequence.id);

            ScenarioRunner.ScenarioEnding -= NextScenario;
            ScenarioRunner.ScenarioEnding -= CountingScenario;
            await EndOfCourseAsync(ScenarioPlayed > 0);
            if (ScenarioPlayed > 0)
            {
                StartCourse();
            }
        }

        /// <summary>
        /// Ends the course without a proposal, and the returned task is not awaited. It is the
        /// LoggedOut handler and the failure path. With no proposal there is nothing to await, so
        /// the reset finishes before this call returns.
        /// </summary>
        private void EndOfCourse() {
            EndOfCourseAsync(false);
        }

        /// <summary>
        /// wasRunning is read before the state is reset. The proposal is awaited before the reset
        /// because DisplayEndingProposal reads CurrentLevel and CurrentSequence.
        /// </summary>
        private async Task EndOfCourseAsync(bool displayEndingProposal) {
            TaggedLog.Log(TaggedLog.LogTag.Course, "Fin de parcours");
            bool wasRunning = CurrentState != State.None;
            SearchingSequence = false;
            if(displayEndingProposal) {
                await DisplayEndingProposal();
            }
            ScenarioRunner.ScenarioEnding -= NextScenario;
            ScenarioRunner.ScenarioEnding -= CountingScenario;
            CurrentPromotion = null;
            CurrentLevel = null;
            CurrentSequence = null;
            CurrentState = State.None;
            RunningCourse = null;
            MapSelector.Clear();
            Authentication.LoggedOut -= EndOfCourse;
            IXMETEC.UI.SessionMenu.SetTitle("Session libre");
            // Teleports the player only when a sequence had actually started and a "token" key is
            // still stored.
            if(wasRunning && PlayerPrefs.HasKey("token")) {
                ScenarioRunner.TeleportFrontLoge(null);
            }
        }

        /// <summary>
        /// Returns at once unless the sequence is the last one in its level. The label is the level
        /// Title, or the sequence's Order when the title is empty. The last level of the course
        /// adds a whole-course line and ApplauseGifts. The method then polls every 50 ms until
        /// "Valider" is clicked.
        /// </summary>
        private async Task DisplayEndingProposal() {
            Proposal.Gifs gifs;
            string title = "";
            string message = "";
            string levelOrder = CurrentLevel.Title;
            if(levelOrder == "") {
                levelOrder = CurrentSequence.Order+"";
            }
            if(CurrentSequence.Order == CurrentLevel.Sequences.Length - 1) {
                //last sequence of the level
                title = levelOrder + " terminé !";
                message = "Vous avez terminé le <color=#aea0ff>niveau " + levelOrder + "</color> !\n<color=#aea0ff>Bravo</color> pour le travail accompli.";
                if(CurrentLevel.Order == CurrentPromotion.Course.Levels.Length - 1) {
                    //last level of the course
                    gifs = Proposal.Gifs.ApplauseGifts;
                    message += "\nVous avez fait <color=#aea0ff>TOUT LE PARCOURS</color> !";
                } else {
                    gifs = Proposal.Gifs.Applause;
                }
            } else {
                return;
            }
            bool validated = false;
            Proposal.Display(title, message, gifs, new string[]{
                "Valider"
            }, new Action<Proposal>[] {
                p => { validated = true; p.Hide(); }
            }, 4);
            while(!validated) {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Does nothing when no course is running; ending this way never shows the proposal.
        /// </summary>
        public static void ForceEnd()
        {
            if (RunningCourse != null)
            {
                TaggedLog.Log(TaggedLog.LogTag.Course, "Fin de parcours forcée");

                RunningCourse.EndOfCourse();
            }
        }
        
        /// <summary>
        /// The course is ended first, which removes its ScenarioEnding handlers and sets
        /// RunningCourse to null synchronously. The forced scenario end is therefore not handled by
        /// the old course, and StartCourse can then create a new one.
        /// </summary>
        public static async void Restart()
        {
            ForceEnd();
            await ScenarioRunner.ForceEnd();
            StartCourse();
        }

        /// <summary>
        /// Counts every scenario ending, including the ones NextScenario does not credit.
        /// </summary>
        private static void CountingScenario(string endingScenarioId)
        {
            ScenarioPlayed++;
        }
        #endregion
    }
}
