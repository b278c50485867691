/*
 * Loads a scenario and, when one is named, a preset scenario that plays first, all through
 * promises. It then readies the scenes and walks a graph of nodes: each node type shows one piece
 * of content, and when that content finishes the node's triggers pick the next node. Static entry
 * points act on the single runner held in Instance, and creating a runner clears the scenario
 * state of the one before it. After each move, progress counters and the list of visited nodes are
 * sent through Log, and the first response supplies the log id that every later call reuses.
 * Ending clears the UI modules, sends the player outdoors unless the scenario is a revision, and
 * raises ScenarioEnding. A per-node-type skip table is stored in PlayerPrefs, and Init must fill
 * it before any node runs because RunNode reads it through the dictionary indexer.
 */
using Paroxe.PdfRenderer;
using RSG;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXMETEC;
using IXMETEC.Module;
using IXMETEC.MiniGame;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Veldador.Config;
using Veldador.Media;
using Veldador.Modele;
using Veldador.Player;
using Veldador.Runner;
using Veldador.Screens;
using Veldador.Tools;
using Veldador.UI;
using Veldador.Web;
using Toaster = IXMETEC.UI.Toaster;
using System.Linq;


namespace Veldador.Runner
{
    /// <summary>
    /// Cette classe gère les scénarios en déléguant les différents éléments à d'autres classes ou en les gérant directement
    /// </summary>
    public class ScenarioRunner
    {
        #region SUBCLASSES
        /// <summary>
        /// Progress counters for the running scenario. Counting sets the Total fields from the main
        /// scenario's nodes, while RunNode, PDF and VideoExpert increase the running counts as
        /// nodes are entered. SendLog turns each pair into a ratio.
        /// </summary>
        class Statistics
        {
            public int Pdf;
            public int TotalPdf;
            public int Media;
            public int TotalMedia;
            public int Node;
            public int TotalNode;

            /// <summary>
            /// Builds the stats text sent with every log: for Pdf 1, Node 3 and Media 0 it gives
            /// {pdf:1,nodes:3,media:0}. The totals are not part of this text.
            /// </summary>
            public override string ToString()
            {
                return "{pdf:"+this.Pdf+",nodes:"+this.Node+",media:"+this.Media+"}";
            }
        }
        #endregion

        #region STATIC
        /// <summary>
        /// The runner that every static member acts on. The constructor and Run/RunByName replace
        /// it, and it is set back to null when a scenario ends normally or forcibly, or on logout.
        /// </summary>
        private static ScenarioRunner Instance;
        public static event Action<string> ScenarioEnding;
        public static event Action<string> ScenarioStarting;
        /// <summary>
        /// This and CurrentScenarioID return the same value: null while there is no runner or its
        /// scenario has not been fetched yet.
        /// </summary>
        public static string RunningScenarioID => Instance != null && Instance.ScenarioData != null ? Instance.ScenarioData.id : null;
        public static string CurrentScenarioID => Instance != null && Instance.ScenarioData != null ? Instance.ScenarioData.id : null;
        /// <summary>
        /// Only ClearModules writes this in the shown code, and it always writes false.
        /// </summary>
        public static bool RunningLogeScenario { get; private set; }
        /// <summary>
        /// Reads the type's Name, not the Slug that RunNode dispatches on.
        /// </summary>
        public static string CurrentNodeType => Instance == null ? "Pas de scénario en cours" : Instance.CurrentNode.nodeType.Name;

        /// <summary>
        /// Call once at startup: SetNodeSkippers fills the table with Dictionary.Add, which throws
        /// on a key that is already present.
        /// </summary>
        public static void Init()
        {
            SetNodeSkippers();
        }
        #endregion

        #region ATTRIBUTES
        /// <summary>
        /// The optional scenario named by ScenarioData.PresetScenarioID. Its nodes run before the
        /// main scenario's first node.
        /// </summary>
        private Scenario PresetScenarioData;
        private Scenario ScenarioData;
        /// <summary>
        /// True while nodes come from the preset. It picks the lookup table in getNode, makes
        /// SendLog skip logging, and makes the first End start the main scenario instead of
        /// finishing.
        /// </summary>
        private bool RunningPreset;
        private Node CurrentNode;
        /// <summary>
        /// Ids of the main-scenario nodes left so far, each kept once in first-visit order.
        /// NodeList serialises it for the log.
        /// </summary>
        private List<string> NodesDone = new List<string>();
        private Statistics Stats = new Statistics();
        /// <summary>
        /// Set through the callback given to SignalHandler.Create in Exploration. ClearModules and
        /// ForceNextNodeSelf clear its signals.
        /// </summary>
        private SignalHandler signalHandler;
        /// <summary>
        /// Stays empty until the first Log.Scenario response comes back. After that it is passed to
        /// every later Log.Scenario call.
        /// </summary>
        private string LogID;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Drops the current node and both scenarios of the previous runner, then takes its place
        /// as Instance. The previous runner's modules are not cleared here.
        /// </summary>
        public ScenarioRunner()
        {
            if (Instance != null)
            {
                Instance.CurrentNode = null;
                Instance.PresetScenarioData = null;
                Instance.ScenarioData = null;
            }
            Instance = this;
        }
        #endregion

        #region HELPERS
        /// <summary>
        /// Maps 0 to the plain NextNode, 1 to a mini-game success and 2 to a failure. Any other key
        /// does nothing.
        /// </summary>
        private void SpecialNextNode(int key)
        {
            switch (key)
            {
                case 0:
                    this.NextNode();
                    break;
                case 1:
                    this.NextNode(true);
                    break;
                case 2:
                    this.NextNode(false);
                    break;

            }
        }

        /// <summary>
        /// Wraps Scenario.Get in a new promise. The scenario is stored and Init is called on it
        /// before the promise resolves, so anything chained with Then sees the preset ready; a
        /// fetch error is passed on through Reject.
        /// </summary>
        public Promise GetPresetScenario(string id)
        {
            Promise promise = new Promise();
            Scenario.Get(id, false).Then((Scenario scenario) =>
            {

                PresetScenarioData = scenario;

                scenario.Init();
                promise.Resolve();
            }).Catch((Exception err) =>
            {

                promise.Reject(err);
            });
            return promise;
        }

        /// <summary>
        /// Same pattern as GetPresetScenario, but the result fills ScenarioData.
        /// </summary>
        public Promise GetScenario(string id)
        {
            Promise promise = new Promise();
            Scenario.Get(id, false).Then((Scenario scenario) =>
            {
                this.ScenarioData = scenario;
                scenario.Init();
                promise.Resolve();

            }).Catch((err) =>
            {
                promise.Reject(err);
            });

            return promise;
        }

        /// <summary>
        /// Same as GetScenario, but looks the scenario up by name through Scenario.GetByName.
        /// </summary>
        public Promise GetScenarioByName(string name)
        {
            Promise promise = new Promise();
            Scenario.GetByName(name, false).Then((Scenario scenario) =>
            {
                this.ScenarioData = scenario;
                scenario.Init();
                promise.Resolve();

            }).Catch((err) =>
            {
                promise.Reject(err);
            });

            return promise;
        }

        /// <summary>
        /// Returns at once, before any data arrives. The loading screen's condition is requestDone,
        /// which turns true as soon as the main scenario fetch settles, so the screen can close
        /// before the preset is fetched or any node starts. The constructor already sets Instance,
        /// and the line below sets it again.
        /// </summary>
        public static ScenarioRunner Run(string id)
        {
            ScenarioRunner runner = new ScenarioRunner();
            Instance = runner;
            bool requestDone = false;

            LoadingScreen.Loading(() =>
            {
                runner.GetScenario(id).Then(() =>
                {
                    requestDone = true;

                    // When a preset is named, it is fetched before RunSelf runs, so getNode and
                    // PreRun can already use both scenarios.
                    if (!string.IsNullOrWhiteSpace(runner.ScenarioData.PresetScenarioID))
                    {
                        runner.GetPresetScenario(runner.ScenarioData.PresetScenarioID).Then(runner.RunSelf);
                    }
                    else
                    {
                        runner.RunSelf();
                    }
                }).Catch((err) =>
                {
                    requestDone = true;
                    Debug.LogError($"Failed to run the scenario {id}\n{err}");
                });
            }, () => requestDone, false);

            return runner;
        }

        /// <summary>
        /// Starts with a full clear. A revision scenario needs the loge controller; when its
        /// Instance is null the scene is loaded first, and SitDown runs once loading completes. Any
        /// other scenario runs directly, without awaiting the task.
        /// </summary>
        private void RunSelf()
        {
            this.ClearModules();

            if(ScenarioData.scenarioType.Slug == "revision")
            {
                if(IXMETEC.Places.Loge_LocalTechniqueController.Instance == null)
                { // Scene is not loaded
                    // LoadSceneAsync with only a name uses single mode, so the scenes loaded
                    // before are replaced by this one.
                    SceneManager.LoadSceneAsync("Loge_LocalTechniqueRS").completed += (ope) =>
                    {
                        SitDown();
                    };
                }
                else
                {
                    SitDown();
                }
            }
            else
            {
                _ = this.Run();
            }
        }

        /// <summary>
        /// Static, so it works on whichever runner is Instance when it runs. Run returns once the
        /// first node has been started. If the player is not already seated, the method waits one
        /// millisecond and then sends the Loge_SitDown signal.
        /// </summary>
        private async static void SitDown()
        {
            await Instance.Run();

            if (!IXMETEC.Places.Loge_LocalTechniqueController.Sit)
            {
                await Task.Delay(1);
                IXMETEC.Tools.Signal.SignalManager.SendSignal("Loge_SitDown");
            }
        }

        /// <summary>
        /// Same flow as Run, but found by name and with no loading screen around the fetch.
        /// </summary>
        public static ScenarioRunner RunByName(string name)
        {
            ScenarioRunner runner = new ScenarioRunner();
            Instance = runner;
            runner.GetScenarioByName(name).Then(() =>
            {
                if (!string.IsNullOrWhiteSpace(runner.ScenarioData.PresetScenarioID))
                {
                    runner.GetPresetScenario(runner.ScenarioData.PresetScenarioID).Then(runner.RunSelf);
                }
                else
                {
                    runner.RunSelf();
                }
            }).Catch((err) =>
            {
                Debug.LogError($"Failed to run the scenario {name}\n{err}");
            });

            
            return runner;
        }

        private void Teleportation(ScenarioRunner runner)
        {
        }

        /// <summary>
        /// Lancer l'initialisation du scenario
        /// => ClearModules et initialisation de Loge et Frontloge
        /// Démarre le premier node
        /// </summary>
        public async Task Run(Action onEnd = null)
        {
            // A scenario with no first node does nothing at all: no ScenarioStarting event, no
            // logout hook, no scene loading.
            if (ScenarioData.FirstNode == null)
            {
                return;
            }

            ScenarioStarting?.Invoke(ScenarioData.id);

            // PrepatureEnd removes this subscription itself when logout happens.
            Authentication.LoggedOut += this.PrepatureEnd;
            SessionMenu.SetTitle(ScenarioData.Title);

            if (ScenarioData.scenarioType.Slug == "revision")
            {
                this.RevisionSetup();
            }

            await this.PreRun();

            // Decided only after PreRun, and only a preset that has a first node counts as
            // running. A preset without one still has its scenes and spawn point used by PreRun,
            // but its nodes never run.
            this.RunningPreset = this.PresetScenarioData != null && this.PresetScenarioData.FirstNode != null;
            if (this.RunningPreset)
            {
                this.RunNode(this.PresetScenarioData.FirstNode);
            }
            else
            {
                this.RunNode(this.ScenarioData.FirstNode);
            }
        }

        /// <summary>
        /// Lance la phase de preloading avant le scenario : nettoie, charge les scènes et téléporte
        /// </summary>
        /// <returns></returns>
        private async Task PreRun()
        {
            // The soft clear keeps the title and the revision flag that Run set just before this
            // call, along with the MES indication.
            this.ClearModules(true);
            // The totals come only from the main scenario, even when a preset plays first.
            this.Counting();

            Log.ScenarioStart(this.ScenarioData.id);

            // A revision takes place in the loge scene that RunSelf made sure of, so no scene
            // loading and no teleport happen here.
            if (this.ScenarioData.scenarioType.Slug == "revision")
            {
                return;
            }

            //Loading scenes
            var toLoad = this.ScenarioData.Scenes.Length + (this.PresetScenarioData != null ? this.PresetScenarioData.Scenes.Length : 0);
            // The main scenario's entries come first, then the preset's. toLoad starts at their
            // total, and each entry lowers it once, either when it is skipped or when its load
            // callback fires. For example, 2 main scenes and 1 preset scene give toLoad 3, with
            // the preset scene at index 2.
            var scenes = new Scenario.SceneEntity[toLoad];
            if (this.ScenarioData.Scenes.Length != 0)
            {
                this.ScenarioData.Scenes.CopyTo(scenes, 0);
            }
            if (this.PresetScenarioData != null && this.PresetScenarioData.Scenes.Length != 0)
            {
                this.PresetScenarioData.Scenes.CopyTo(scenes, this.ScenarioData.Scenes.Length);
            }

            // The loading screen stays up until toLoad reaches zero. The delay that follows is the
            // fade-in time in milliseconds: a FadeInTime of 0.5 waits 500 ms.
            LoadingScreen.Loading(() => toLoad <= 0);

            await Task.Delay((int)(LoadingScreen.FadeInTime * 1000.0f));

            var firstSceneLoaded = false;
            var useOutdoorScene = false;
            // Only the first Outdoor entry matters. The loop polls until GoToPlace settles and
            // treats a rejection like a success, so loading goes on either way.
            for (int i = 0; i < scenes.Length; i++)
            {
                if (scenes[i].Scene != null && scenes[i].Scene.Slug == "Outdoor")
                {
                    useOutdoorScene = true;
                    bool outdoorIsLoaded = false;
                    PlaceManager.GoToPlace(PlaceManager.PlaceName.Outdoor).Then(() =>
                    {
                        outdoorIsLoaded = true;
                    }).Catch((Exception _) =>
                    {
                        outdoorIsLoaded = true;
                    });

                    while (!outdoorIsLoaded)
                    {
                        await Task.Delay(1);
                    }
                    break;
                }
            }

            for (int i = 0; i < scenes.Length; i++)
            {
                // Entries with no scene, and rs_office or Outdoor entries, are never loaded here;
                // they only lower the counter.
                if (scenes[i].Scene == null || scenes[i].Scene.Slug == "rs_office" || scenes[i].Scene.Slug == "Outdoor")
                {
                    toLoad--;
                    continue;
                }


                // Remplacement de la scene si le job est responsable de site (donc préfixé)
                if(VeldadorConfig.CurrentJob == VeldadorConfig.Job.ResponsableDeSite && scenes[i].Scene.Slug.Contains("MES"))
                {
                    scenes[i].Scene.Slug = $"RS_{scenes[i].Scene.Slug}";
                }

                // The first scene loaded goes through LoadSceneAsyncWithoutLoadingScreen and every
                // later one through the Add variant. When an outdoor place was entered, all of
                // them use the Add variant. For example, scenes [A, B] with no Outdoor send A
                // through the first call and B through the second.
                if(useOutdoorScene || firstSceneLoaded)
                {
                    GameManager.Instance.LoadSceneAsyncAddWithoutLoadingScreen(scenes[i].Scene.Slug, () =>
                    {
                        toLoad--;
                    });
                }
                else
                {
                    firstSceneLoaded = true;
                    GameManager.Instance.LoadSceneAsyncWithoutLoadingScreen(scenes[i].Scene.Slug, () =>
                    {
                        toLoad--;
                    });
                }
            }

            // Polls every millisecond until every load callback has lowered toLoad.
            while (toLoad > 0)
            {
                await Task.Delay(1);
            }

            // Whenever a preset was loaded, its spawn point wins, even if the preset has no first
            // node.
            IXMETEC.Tools.Signal.SpawnPoint.Teleport(this.PresetScenarioData != null ? this.PresetScenarioData.SpawnPoint.Slug : this.ScenarioData.SpawnPoint.Slug);
        }

        /// <summary>
        /// Only the pdf and video slugs add to the per-kind totals. Every node, whatever its type,
        /// counts toward TotalNode.
        /// </summary>
        private void Counting()
        {
            for (int i = 0; i < this.ScenarioData.Nodes.Length; i++)
            {
                switch (this.ScenarioData.Nodes[i].nodeType.Slug)
                {
                    case "pdf":
                        this.Stats.TotalPdf++;
                        break;
                    case "video":
                        this.Stats.TotalMedia++;
                        break;
                }
            }
            this.Stats.TotalNode = this.ScenarioData.Nodes.Length;
        }

        /// <summary>
        /// The flag set here survives the soft clear in PreRun; a full clear resets it.
        /// </summary>
        private void RevisionSetup()
        {
            IXMETEC.Places.Loge_LocalTechniqueController.Revision = true;
        }
        #endregion

        #region NODE MANAGER


        /// <summary>
        /// Récupère un node soit depuis le scénario preset soit depuis le scénario principal
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private Node getNode(string nodeId)
        {
            // Ids are looked up only in the scenario that is running, so triggers inside the
            // preset must point at preset nodes.
            if (this.RunningPreset)
            {
                return this.PresetScenarioData.NodesByID[nodeId];
            }
            else
            {
                return this.ScenarioData.NodesByID[nodeId];
            }
        }

        /// <summary>
        /// Démarre un node, selon son type
        /// </summary>
        /// <param name="node"></param>
        private void RunNode(Node node)
        {
            TaggedLog.Log(TaggedLog.LogTag.Scenario, $"Running node {node.id} of type {node.nodeType.Slug}.");
            // Every node entered is counted, including skipped ones, preset ones and nodes visited
            // again.
            this.Stats.Node++;
            this.CurrentNode = node;
            // Dispatches on the type slug. Every handler ends by calling a NextNode overload. A
            // skipped game counts as a success. Skipped modal and exploration nodes jump to their
            // first trigger's target, as a choice would, and fall back to NextNode only when that
            // target is empty. An unknown slug is passed over through NextNode.
            switch (node.nodeType.Slug)
            {
                case "pdf":
                    if (ScenarioRunner.NodeSkipper[Node.Type.PDF]) { this.NextNode(); return; }
                    this.PDF(node);
                    break;
                case "video":
                    if (ScenarioRunner.NodeSkipper[Node.Type.VideoExpert]) { this.NextNode(); return; }
                    this.VideoExpert(node);
                    break;
                case "game":
                    if (ScenarioRunner.NodeSkipper[Node.Type.MiniGames]) { this.NextNode(true); return; }
                    GameRunner.Run(node.NodeContentID, (success) =>
                    {
                        this.NextNode(success);
                    });
                    break;
                case "video_part":
                    if (ScenarioRunner.NodeSkipper[Node.Type.VideoIntegrees]) { this.NextNode(); return; }
                    this.RunVideoPart(node);
                    break;
                case "modal":
                    if (ScenarioRunner.NodeSkipper[Node.Type.Modals]) {
                        if (node.Triggers.Length != 0 && node.Triggers[0] != null && !string.IsNullOrWhiteSpace(node.Triggers[0].TriggeredNodeID))
                        {
                            this.NextNode(node.Triggers[0].TriggeredNodeID );
                        }
                        else
                        {
                            this.NextNode();
                        }
                        return;
                    }
                    this.RunModal(node);
                    break;
                case "sms":
                    if (ScenarioRunner.NodeSkipper[Node.Type.SMS]) { this.NextNode(); return; }
                    this.SMS(node);
                    break;
                case "audio_message":
                    if (ScenarioRunner.NodeSkipper[Node.Type.AudioMessage]) { this.NextNode(); return; }
                    this.AudioMessage(node);
                    break;
                case "video_call":
                    if (ScenarioRunner.NodeSkipper[Node.Type.Visio]) { this.NextNode(); return; }
                    this.CallVideo(node);
                    break;
                case "exploration":
                    if (ScenarioRunner.NodeSkipper[Node.Type.Exploration]) {
                        if (node.Triggers.Length != 0 && node.Triggers[0] != null && !string.IsNullOrWhiteSpace(node.Triggers[0].TriggeredNodeID))
                        {
                            this.NextNode(node.Triggers[0].TriggeredNodeID );
                        }
                        else
                        {
                            this.NextNode();
                        }
                        return; 
                    }
                    this.Exploration(node);
                    break;
                case "subtitles":
                    if(ScenarioRunner.NodeSkipper[Node.Type.Subtitles]) { this.NextNode(); return; }
                    this.Subtitles(node);
                    break;
                default:
                    this.NextNode();
                    break;
            }
        }

        #region PDF
        /// <summary>
        /// Counted as read as soon as loading starts. Closing the reader moves on before the reader
        /// is destroyed, and a load failure is logged and moves on as well.
        /// </summary>
        private void PDF(Node node)
        {
            this.Stats.Pdf++;
            VeldadorMedia.Get(node.NodeContentID).Then((pdf) =>
            {
                DocumentReader.Display(pdf.id, pdf.FullPath, pdf.Title, true, (reader) =>
                {
                    this.NextNode();
                    reader.Destroy();
                });
            }).Catch((err) =>
            {
                Debug.LogError("Failed to load PDF\n"+err);
                this.NextNode();
            });
        }
        #endregion

        #region Video
        /// <summary>
        /// The node's title replaces the media title before display, and NextNode is handed to Show
        /// as its completion callback.
        /// </summary>
        private void VideoExpert(Node node)
        {
            this.Stats.Media++;
            VeldadorMedia.Get(node.NodeContentID).Then(async (video) =>
            {
                video.Title = node.Title;
                VideoPedagogique.Instance.Show(video, this.NextNode);
            }).Catch((err) =>
            {
                TaggedLog.LogError(TaggedLog.LogTag.Scenario, "Cannot play the video "+node.NodeContentID+"\n"+err);
                this.NextNode();
            });
        }
        #endregion

        #region VideoPart
        /// <summary>
        /// The subtitles are fetched and started first, timed by the integrated player's clock. The
        /// part then plays from StartTime to EndTime in the frame named by Frame.Slug, and when it
        /// resolves the subtitles are hidden and the scenario moves on.
        /// </summary>
        private void RunVideoPart(Node node)
        {
            VideoPart.Get(node.NodeContentID).Then(async (part) =>
            {
                // The async handler's own errors never reach the Catch below, so they are caught
                // here.
                try
                {
                    // Does nothing unless the media's subtitle path contains .srt.
                    await this.Subtitles(part.m_Media.SubtitlesFullPath, () =>
                    {
                        return VeldadorVideoPlayer.IntegratedVideoPlayer.Time;
                    });

                    VeldadorVideoPlayer.IntegratedVideoPlayer.Play(part.m_Media.FullPath, part.StartTime, part.EndTime, part.Frame.Slug).Then(() =>
                    {
                        Subtitle.Hide();
                        this.NextNode();
                    });
                }
                catch (Exception err)
                {
                    Debug.LogError("Failed to play a Video Part\n"+err);
                    this.NextNode();
                }
            }).Catch((err) =>
            {
                Debug.LogError("Failed to load a Video Part\n"+err);
                this.NextNode();
            });
        }
        #endregion

        #region Modal
        /// <summary>
        /// Builds one button per modal_button trigger, labelled with the trigger's Name. Triggers
        /// [continue, modal_button Oui, modal_button Non] give captions [Oui, Non], whose handlers
        /// follow triggers 1 and 2. A button whose trigger has no target calls End directly instead
        /// of NextNode.
        /// </summary>
        private void RunModal(Node node)
        {
            Modal.Get(node.NodeContentID).Then((modal) =>
            {
                List<string> caption = new List<string>();
                List<Action<Toaster.Proposal>> methods = new List<Action<Toaster.Proposal>>();
                for (int i = 0; i < node.Triggers.Length; i++)
                {
                    if (node.Triggers[i].triggerType != null && node.Triggers[i].triggerType.Slug == "modal_button")
                    {
                        caption.Add(node.Triggers[i].Name);
                        // A for loop's variable is one variable shared by all iterations. Without
                        // this copy, every button would read i after the loop, which equals
                        // Triggers.Length.
                        int iCopy = i;
                        methods.Add((p) =>
                        {
                            p.Hide();
                            if (!string.IsNullOrWhiteSpace(node.Triggers[iCopy].TriggeredNodeID))
                            {
                                this.NextNode(node.Triggers[iCopy].TriggeredNodeID);
                            }
                            else
                            {
                                this.End();
                            }
                        });
                    }
                }

                // With no modal_button trigger, a single Continuer button follows the first
                // trigger's target, or the plain NextNode when that target is empty.
                if (methods.Count == 0)
                {
                    caption.Add("Continuer");
                    methods.Add((p) =>
                    {
                        p.Hide();

                        if (node.Triggers.Length != 0 && node.Triggers[0] != null && !string.IsNullOrWhiteSpace(node.Triggers[0].TriggeredNodeID))
                        {
                            this.NextNode(node.Triggers[0].TriggeredNodeID);
                        }
                        else
                        {
                            this.NextNode();
                        }
                    });
                }

                // captions and methods are parallel arrays, so button n runs handler n.
                Toaster.Proposal.Display(modal.Title, modal.Text, caption.ToArray(), methods.ToArray());
            }).Catch((err) =>
            {
                Debug.LogError("Failed to load a Modal\n"+err);
                this.NextNode();
            });
        }
        #endregion

        #region SMS
        /// <summary>
        /// The message id comes from node_content, not NodeContentID. The phone rings, and
        /// answering shows the SMS; the scenario moves on only when the phone is closed.
        /// </summary>
        private void SMS(Node node)
        {
            Message.Get(node.node_content).Then((message) =>
            {
                void makePhoneRing()
                {
                    Minimap.Instance.MakePhoneRing(() =>
                    {
                        // The null-conditional reads pass null for the name, job and avatar when
                        // the message has no character.
                        Phone.Instance.ShowSMS(message.CharacterContent?.Name, message.CharacterContent?.Job, message.CharacterContent?.AvatarFullPath, message.Text);
                    }, "Vous avez reçu un SMS", IXMETEC.Module.Notification.NotificationType.MESSAGE);

                    // A one-shot hook: NextNodeOnPhoneClose unsubscribes itself before moving on,
                    // so a later phone close does not advance the scenario again.
                    Phone.OnClose += this.NextNodeOnPhoneClose;
                }

                Promise p = message.LoadContent();
                if (p != null)
                {
                    p.Then(() =>
                    {
                        makePhoneRing();
                    }).Catch((err)=>
                    {
                        Debug.LogError(err);
                        // The text is shown without the content that failed to load.
                        makePhoneRing();
                    });
                }
                else
                {
                    makePhoneRing();
                }
            }).Catch((err) =>
            {
                Debug.LogError(err);
            });
        }
        #endregion

        #region AudioMessage
        /// <summary>
        /// Unlike an SMS, there is no ringing: the message screen opens as soon as the content is
        /// loaded. A missing character or media is passed as an empty string rather than null.
        /// </summary>
        private void AudioMessage(Node node)
        {
            Message.Get(node.node_content).Then((message) =>
            {
                Promise p = message.LoadContent();
                // As for an SMS, a null promise means there is nothing to load: the screen shows at once.
                if (p == null) { p = new Promise(); p.Resolve(); }
                p.Then(() =>
                {
                    Phone.Instance.ShowMessageScreen(
                    message.CharacterContent != null ? message.CharacterContent.Name : "",
                    message.CharacterContent != null ? message.CharacterContent.Job : "",
                    message.CharacterContent != null ? message.CharacterContent.AvatarFullPath : "",
                    message.MediaContent != null ? message.MediaContent.FullPath : ""
                    );
                // Moving on waits for the phone to close, as it does for an SMS. A failed content
                // load moves on at once instead.
                Phone.OnClose += this.NextNodeOnPhoneClose;
                }).Catch((err) =>
                {
                    Debug.LogError(err);
                    this.NextNode();
                });
            });
        }
        #endregion

        #region Call Video
        /// <summary>
        /// The subtitles follow VisioCall.Time. When the call's promise resolves, EndCall picks the
        /// next node from the call's triggers.
        /// </summary>
        private void CallVideo(Node node)
        {
            VeldadorMedia.Get(node.node_content).Then(async (media) =>
            {
                // As for a video part, the async handler catches its own errors.
                try
                {
                    await this.Subtitles(media.SubtitlesFullPath, () => VisioCall.Time);
                    Phone.Instance.PlayVisioCall(media.FullPath).Then(() =>
                    {
                        Subtitle.Hide();
                        this.EndCall(node);
                    });
                }
                catch (Exception err)
                {
                    Debug.LogError(err);
                    this.NextNode();
                }
            }).Catch((err) =>
            {
                Debug.LogError(err);
                this.NextNode();
            });
        }

        /// <summary>
        /// Collects the video_call_button triggers into parallel caption and target lists. With no
        /// buttons and a first trigger that has a target, it goes straight there; with buttons, it
        /// asks the player to choose; otherwise it uses the plain NextNode. The phone is hidden
        /// unless the next node is another video call, so calls in a row keep it open.
        /// </summary>
        private void EndCall(Node node)
        {
            List<string> captions = new List<string>();
            List<string> triggers = new List<string>();
            for (int i = 0; i < node.Triggers.Length; i++)
            {
                if (node.Triggers[i].triggerType.Slug == "video_call_button")
                {
                    captions.Add(node.Triggers[i].Name);
                    triggers.Add(node.Triggers[i].TriggeredNodeID);
                }
            }

            if (captions.Count == 0 && node.Triggers.Length != 0 && node.Triggers[0] != null && !string.IsNullOrWhiteSpace(node.Triggers[0].TriggeredNodeID))
            {
                Node nextNode = getNode(node.Triggers[0].TriggeredNodeID);
                if (nextNode != null && nextNode.nodeType.Slug != "video_call")
                {
                    Phone.Instance.Hide();
                }
                this.NextNode(node.Triggers[0].TriggeredNodeID);
            }
            else if (captions.Count != 0)
            {
                // The index returned is a position in captions, which is also the position in
                // triggers. For triggers [continue to X, button A to Y, button B to Z], captions
                // are [A, B], and index 1 goes to Z.
                Phone.Instance.DisplayButtonsVisioCall(captions.ToArray()).Then((index) =>
                {
                    Node nextNode = getNode(triggers[index]);
                    if(nextNode != null && nextNode.nodeType.Slug != "video_call" )
                    {
                        Phone.Instance.Hide();
                    }
                    this.NextNode(triggers[index]);
                });
            }
            else
            {
                this.NextNode();
            }
        }
        #endregion
        
        /// <summary>
        /// Removes itself first, so this handler runs once for each subscription made by SMS or
        /// AudioMessage.
        /// </summary>
        private void NextNodeOnPhoneClose()
        {
            Phone.OnClose -= this.NextNodeOnPhoneClose;
            this.NextNode();
        }

        /// <summary>
        /// Frees the player, shows the guidance text and activates the StandUp panel. It then
        /// builds a SignalHandler from the message's EntityAction and the node's triggers; its
        /// promise resolves with the id of the node a signal triggered.
        /// </summary>
        private void Exploration(Node node)
        {
            Message.Get(node.node_content).Then((message) =>
            {
                VeldadorPlayer.Instance.UnfreezePlayer(false);
                this.Guidance(message.Text);
                IXMETEC.Places.Loge_LocalTechniqueController.ActivatePanel(IXMETEC.Places.Loge_LocalTechniqueController.Panel.StandUp);
                // Reset before Create, so the Destroy below only ever targets the handler reported
                // for this node.
                this.signalHandler = null;
                SignalHandler.Create(message.EntityAction, node.Triggers, (sh) => this.signalHandler = sh).Then((triggeredNode) =>
                {
                    if (this.signalHandler != null)
                    {
                        GameObject.Destroy(this.signalHandler.gameObject);
                    }
                    // An empty id follows the continue trigger. Otherwise the guidance indication
                    // is cleared and the chosen trigger is followed.
                    if (string.IsNullOrWhiteSpace(triggeredNode))
                    {
                        this.NextNode();
                    }
                    else
                    {
                        SessionMenu.ClearMESIndication();
                        this.NextNode(triggeredNode);
                    }
                });
            });
        }


        /// <summary>
        /// Keeps only the text before the first //, so Go to the panel//note becomes Go to the
        /// panel. Empty or blank text leaves the current indication unchanged.
        /// </summary>
        private void Guidance(string text)
        {

            if (string.IsNullOrWhiteSpace(text))
                return;

            if (text.Contains("//"))
                text = text.Split(new string[] { "//" }, System.StringSplitOptions.None)[0];

            SessionMenu.SetMESIndication(Utilities.NormalizeString(text));
        }

        #region Subtitles
        /// <summary>
        /// Display resolves when playback ends, and the scenario then moves on. A playback error
        /// also moves on.
        /// </summary>
        private void Subtitles(Node node)
        {
            SubtitleData.Get(node.node_content).Then((subtitles) =>
            {
                Subtitle.Display(subtitles).Then(this.NextNode).Catch((error) =>
                {
                    TaggedLog.LogError(TaggedLog.LogTag.Scenario, "Failed to play audio with subtitles\n"+error.Message);
                    this.NextNode();
                });
            }).Catch((error) =>
            {
                TaggedLog.LogError(TaggedLog.LogTag.Scenario, "Failed to load audio with subtitles\n"+error.Message);
            });
        }

        /// <summary>
        /// Accepts any path containing .srt anywhere in it. The method returns once the display has
        /// started and does not wait for the subtitles to finish, so the caller can start the video
        /// in step with them.
        /// </summary>
        private async Task Subtitles(string path, Func<float> timer)
        {
            if (!path.Contains(".srt")) return;
            string text = await Utilities.AwaitPromise(Utilities.HTTPGetRawText(path));
            if (!string.IsNullOrWhiteSpace(text))
            {
                Subtitle.Display(text, timer);
            }
        }
        #endregion
        #endregion

        #region NODE CHANGER
        /// <summary>
        /// Lance le node suivant ou met fin au scenario (if olds)
        /// </summary>
        private void NextNode()
        {
            // Only the first continue trigger counts. With a target, the log is sent and the
            // target runs once the log resolves; with no continue trigger at all, a final log is
            // sent and the scenario ends.
            for (int i = 0; i < this.CurrentNode.Triggers.Length; i++)
            {
                if (this.CurrentNode.Triggers[i].triggerType != null && this.CurrentNode.Triggers[i].triggerType.Slug == "continue")
                {
                    if (!string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                    {
                        // The lambda reads i only after SendLog resolves. This works because the
                        // return below stops the loop, so i still holds this trigger's index.
                        SendLog().Then(()=>
                        {
                            Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                            this.RunNode(nextNode);
                        }).Catch((err) =>
                        {
                            Debug.LogError(err);
                        });
                    }
                    return;
                }
            }

            SendLog(true).Then(() => {
                this.End();
            }).Catch((err) => {
                Debug.LogError(err);
            });
        }

        /// <summary>
        /// Démarre le node suivant selon le résultat d'un mini-jeu
        /// </summary>
        /// <param name="success"></param>
        private void NextNode(bool success)
        {
            // Triggers are checked in order and the first one that applies wins. A continue
            // trigger always applies, game_success only on success, and game_failure only on
            // failure. A trigger without a target is passed over rather than ending the search.
            // With [game_failure to F, game_success to S] and a success, S runs; if nothing
            // applies, the scenario ends.
            for (int i = 0; i < this.CurrentNode.Triggers.Length; i++)
            {
                if (this.CurrentNode.Triggers[i].triggerType != null)
                {
                    switch (this.CurrentNode.Triggers[i].triggerType.Slug)
                    {
                        case "continue":
                            if (!string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                            {
                                SendLog().Then(()=>
                                {
                                    Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                                    this.RunNode(nextNode);
                                }).Catch((err) =>
                                {
                                    Debug.LogError(err);
                                });
                                return;
                            }
                            break;
                        case "game_success":
                            if (success && !string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                            {
                                SendLog().Then(()=>
                                {
                                    Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                                    this.RunNode(nextNode);
                                }).Catch((err) =>
                                {
                                    Debug.LogError(err);
                                });
                                return;
                            }
                            break;
                        case "game_failure":
                            if (!success && !string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                            {
                                SendLog().Then(()=>
                                {
                                    Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                                    this.RunNode(nextNode);
                                }).Catch((err) =>
                                {
                                    Debug.LogError(err);
                                });
                                return;
                            }
                            break;
                    }
                }
            }

            SendLog(true).Then(() => {
                this.End();
            }).Catch((err) => {
                Debug.LogError(err);
            });
        }

        /// <summary>
        /// Lance le node suivant par son id dans la liste des triggers
        /// </summary>
        /// <param name="triggeredNodeID"></param>
        private void NextNode(string triggeredNodeID)
        {
            // Goes to the first trigger of the current node whose target equals the id. An id that
            // no trigger of the current node targets sends the final log and ends the scenario.
            for (int i = 0; i < this.CurrentNode.Triggers.Length; i++)
            {
                if (this.CurrentNode.Triggers[i].TriggeredNodeID == triggeredNodeID)
                {
                    if (!string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                    {
                        SendLog().Then(()=>
                        {
                            Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                            this.RunNode(nextNode);
                        }).Catch((err) =>
                        {
                            Debug.LogError(err);
                        });
                    }
                    return;
                }
            }

            SendLog(true).Then(() =>
            {
                this.End();
            }).Catch((err) =>
            {
                Debug.LogError(err);
            });
        }
        #endregion

        #region CLEANING
        /// <summary>
        /// Arrêt de tout avec reste en loge.
        /// </summary>
        private void SoftEnd() {
            // Stops everything and frees the player in the loge, with no log, no teleport and no
            // ScenarioEnding. Instance is kept, so Restart can still read ScenarioData.
            this.ClearModules();
            IXMETEC.Places.Loge_LocalTechniqueController.ActivatePanel(IXMETEC.Places.Loge_LocalTechniqueController.Panel.StandUp);

            VeldadorPlayer.Instance.UnfreezePlayer(true);
        }

        private void End()
        {
            // Starts the ending without awaiting it.
            EndSendingLog(true);
        }

        private async Task EndSendingLog(bool sendingLog)
        {
            // The end of the preset is not the end of the scenario: the main scenario's first node
            // starts, with no end log and no cleanup.
            if (this.RunningPreset)
            {
                this.RunningPreset = false;
                this.RunNode(this.ScenarioData.FirstNode);
                return;
            }

            if (sendingLog)
            {
                // A forced ending skips the end log.
                Log.ScenarioEnd(this.ScenarioData.id);
            }

            this.ClearModules();

            // The onEnd action clears Instance, raises ScenarioEnding and sets teleported. The
            // loop polls every 50 ms, so the returned task completes only after the event has been
            // raised.
            bool teleported = false;
            Action onEnd = () =>
            {
                Instance = null;
                ScenarioEnding?.Invoke(sendingLog ? this.ScenarioData.id : "*** Force End ***");
                teleported = true;
            };

            IXMETEC.Places.Loge_LocalTechniqueController.ActivatePanel(IXMETEC.Places.Loge_LocalTechniqueController.Panel.StandUp);
            VeldadorPlayer.Instance.UnfreezePlayer(true);


            // A revision ends in place without a teleport, so onEnd runs at once.
            if (ScenarioData.scenarioType.Slug != "revision")
            {
                ScenarioRunner.TeleportFrontLoge(onEnd);
            }
            else
            {
                onEnd.Invoke();
            }

            while (!teleported)
            {
                await Task.Delay(50);
            };
        }


        /// <summary>
        /// The loading condition is always true, so the screen does not wait for the move. Once the
        /// outdoor place is reached, onEnd runs before the Front_Loge signal and the outdoor
        /// controller's Start.
        /// </summary>
        public static void TeleportFrontLoge(Action onEnd = null)
        {
            LoadingScreen.Loading(()=> {
                PlaceManager.GoToPlace(PlaceManager.PlaceName.Outdoor).Then(() => {
                    if (onEnd != null)
                    {
                        onEnd.Invoke();
                    }
                    IXMETEC.Tools.Signal.SignalManager.SendSignal("Front_Loge");

                    OutdoorController.Instance.Start();
                });
            }, () => { return true; },false);
        }

        /// <summary>
        /// Used on logout. It clears the modules and drops Instance without a log and without
        /// ScenarioEnding.
        /// </summary>
        private void PrepatureEnd()
        {
            Authentication.LoggedOut -= this.PrepatureEnd;
            this.ClearModules();
            Instance = null;
        }
        /// <summary>
        /// Nothing is awaited, so the returned task is already complete while EndSendingLog may
        /// still be waiting for the teleport.
        /// </summary>
        public static async Task ForceEnd()
        {
            if (Instance != null)
            {
                // Clearing the flag makes the ending run in full instead of starting the main
                // scenario after a preset. No end log is sent, and listeners get the force-end marker.
                Instance.RunningPreset = false;
                _ = Instance.EndSendingLog(false);
            }
        }

        /// <summary>
        /// Redémarre le scenario
        /// </summary>
        public static void Restart()
        {
            // The preset flag is cleared and the old runner is soft-ended. Run then creates a new
            // runner that fetches the main scenario, and any preset, again, so a preset plays
            // again from its start.
            if (Instance != null)
            {
                Instance.RunningPreset = false;
                Instance.SoftEnd();
                if (Instance.ScenarioData != null)
                {
                    ScenarioRunner.Run(Instance.ScenarioData.id);
                }
            }
        }

        /// <summary>
        /// Nettoie tout!
        /// </summary>
        private void ClearModules(bool softClear = false)
        {
            // Tears down everything a node may have opened: phone, signals, videos, mini-games,
            // documents, triggers, toasts, subtitles, progression and notifications. The
            // null-conditional calls let this run while those singletons are absent.
            TaggedLog.Log(TaggedLog.LogTag.Scenario, "Clearing scenario modules.");

            if (!softClear)
                IXMETEC.Places.Loge_LocalTechniqueController.Revision = false;
            Phone.Instance?.Clear();
            // Only the signals are cleared here. The handler object is destroyed by Exploration
            // when its promise resolves.
            if (this.signalHandler != null)
            {
                this.signalHandler.ClearSignals();
            }
            VideoPedagogique.Instance?.Stop();
            VeldadorVideoPlayer.ForceStop();
            MiniGameManager.CleanAll();
            DocumentReader.Clear();
            TriggerManager.HideAll();

            VeldadorPlayer.Instance?.UnlookSecondTarget();

            // A soft clear keeps the session title, the MES indication and the revision flag.
            if (!softClear)
            {
                SessionMenu.SetTitle("");
                SessionMenu.ClearMESIndication();
            }

            Toaster.RoundMessage.HideAll();
            Toaster.Proposal.HideAll();
            Subtitle.Hide();
            ProgressionScreen.Hide();
            NotificationManager.Instance?.ResolveAll();
            ScenarioRunner.RunningLogeScenario = false;
        }
        #endregion

        #region NODES LOG
        /// <summary>
        /// While the preset runs, this resolves at once with nothing logged and nothing recorded.
        /// Otherwise the current node is recorded once and the ratios are sent: 3 of 12 nodes gives
        /// 0.25, and a zero total reports 1. end marks the final log of the scenario.
        /// </summary>
        private Promise SendLog(bool end = false)
        {
            Promise promise = new Promise();
            if (this.RunningPreset)
            {
                promise.Resolve();
                return promise;
            }
            if (!string.IsNullOrWhiteSpace(this.CurrentNode.id) && !this.NodesDone.Contains(this.CurrentNode.id))
            {
                this.NodesDone.Add(this.CurrentNode.id);
            }
            Log.Scenario(this.LogID, this.ScenarioData.id, this.NodeList(), this.Stats.ToString(), this.Stats.TotalNode == 0 ? 1 : (float)this.Stats.Node / (float)this.Stats.TotalNode, this.Stats.TotalPdf == 0 ? 1 : (float)this.Stats.Pdf / (float)this.Stats.TotalPdf, this.Stats.TotalMedia == 0 ? 1 : (float)this.Stats.Media / (float)this.Stats.TotalMedia, end).Then((log) =>
            {
                if (string.IsNullOrWhiteSpace(this.LogID))
                {
                    // Only the first response sets LogID, taken from the id of the first row the
                    // insert returns.
                    this.LogID = log["insert_logs.returning.0.id"].stringValue;
                }
                promise.Resolve();
            }).Catch((err) =>
            {
                promise.Reject(err);
            });
            return promise;
        }

        /// <summary>
        /// Builds a JSON-style array of the quoted ids in visit order. NodesDone [a, b] gives
        /// ["a","b"], and an empty list gives []. TrimEnd drops the trailing comma.
        /// </summary>
        private string NodeList()
        {
            string str = "";
            for (int i = 0; i < this.NodesDone.Count; i++)
            {
                string id = this.NodesDone[i];
                if (!string.IsNullOrWhiteSpace(id))
                {
                    str += "\"" + id + "\",";
                }
            }
            return "[" + str.TrimEnd(',') + "]";
        }
        #endregion

        #region Node Type Skipper
        /// <summary>
        /// Get all node types in ppref and set it to the dictionary
        /// </summary>
        private static void SetNodeSkippers()
        {
            // Character i of the stored string gives the flag for the enum value whose number is
            // i, with 1 meaning skip. The types after the end of the string default to false.
            // Stored 010 with five types skips only type 1. This assumes the enum values are
            // numbered 0 to count-1.
            string val = PlayerPrefs.GetString("ScenarioRunner.NodeSkipper");
            for (int i = 0; i < val.Length; i++)
            {
                NodeSkipper.Add((Node.Type)i, val[i] == '1');
            }
            int t = Enum.GetNames(typeof(Node.Type)).Length;
            for (int i = val.Length; i < t; i++)
            {
                NodeSkipper.Add((Node.Type)i, false);
            }
        }

        /// <summary>
        /// Method to call to inverse the value of the node type
        /// </summary>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        public static bool ToggleNodeSkipper(Node.Type nodeType)
        {
            // Saves at once and returns the new flag.
            NodeSkipper[nodeType] = !NodeSkipper[nodeType];
            SaveNodeSkipper();
            return NodeSkipper[nodeType];
        }

        public static void SetNodeSkipper(Node.Type nodeType, bool skip)
        {
            NodeSkipper[nodeType] = skip;
            SaveNodeSkipper();
        }

        /// <summary>
        /// Check if the node type must be skipped
        /// </summary>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        public static bool IsNodeSkipped(Node.Type nodeType)
        {
            return NodeSkipper[nodeType];
        }

        /// <summary>
        /// Save the dict into a pref
        /// </summary>
        private static void SaveNodeSkipper()
        {
            // Writes one character per enum value, in numeric order, which is the format
            // SetNodeSkippers reads back.
            int nT = Enum.GetNames(typeof(Node.Type)).Length;
            string val = "";
            for (int i = 0; i < nT; i++)
            {
                val += NodeSkipper[(Node.Type)i] ? "1" : "0";
            }

            PlayerPrefs.SetString("ScenarioRunner.NodeSkipper", val);
        }

        /// <summary>
        /// Empty until Init fills it. The indexer calls on it throw for any type that is missing.
        /// </summary>
        private static Dictionary<Node.Type, bool> NodeSkipper = new Dictionary<Node.Type, bool>();
        #endregion

        #region DEV METHOD

        public static void Next(string triggeredNodeID)
        {
            // Unlike ForceNextNode, there is no null check: call it only while a scenario runs.
            Instance.NextNode(triggeredNodeID);
        }

        public static void ForceNextNode()
        {
            if (Instance != null)
                Instance.ForceNextNodeSelf();
        }

        /// <summary>
        /// Clears everything, then follows the first trigger that has a type and a target, whatever
        /// that type is, so a game result or a player choice is bypassed. If no trigger qualifies,
        /// the modules stay cleared and no next node starts.
        /// </summary>
        private void ForceNextNodeSelf()
        {
            if (this.signalHandler != null)
                this.signalHandler.ClearSignals();

            this.ClearModules();
            for (int i = 0; i < this.CurrentNode.Triggers.Length; i++)
            {
                if (this.CurrentNode.Triggers[i].triggerType != null && !string.IsNullOrWhiteSpace(this.CurrentNode.Triggers[i].TriggeredNodeID))
                {
                    SendLog().Then(() =>
                    {
                        Node nextNode = getNode(this.CurrentNode.Triggers[i].TriggeredNodeID);
                        this.RunNode(nextNode);
                    }).Catch((err) =>
                    {
                        Debug.LogError(err);
                    });
                    return;
                }
            }
        }
        #endregion
    }
}
