/*
 * Scenario model: a graph of nodes joined by triggers, plus entities for the spawn point, map
 * point and scenes. InitCache fills the static Scenarios dictionary (by id) and Revisions
 * (revision scenarios grouped by linked scenario id) from GetAll. Sequence relies on Scenarios to
 * filter and sort its scenarios. Init must run on a scenario whose Nodes are loaded before
 * NodesByID or FirstNode are used. The query helpers pass "short", the tag on the summary fields
 * here, when shortVersion is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Veldador.Web.GQL;

using RSG;

using UnityEngine;

namespace Veldador.Modele
{
    [Serializable]
    [GraphQLClass("scenario")]
    public class Scenario
    {
        [GraphQL(null, "short")]
        public string id;
        [GraphQL("name", "short")]
        public string Name;
        [GraphQL("title", "short")]
        public string Title;
        [GraphQL("description", "short")]
        public string Description;

        [GraphQL("scenarioType", "short")]
        public ScenarioType scenarioType;

        [GraphQL("nodes")]
        public Node[] Nodes;
        /// <summary>
        /// Set by Init. It stays null until then, and also when every node is the target of some
        /// trigger.
        /// </summary>
        public Node FirstNode;
        public Dictionary<string, Node> NodesByID = new Dictionary<string, Node>();

        [GraphQL("spawnPoint")]
        public Entity SpawnPoint;
        [GraphQL("mapPoint", "short")]
        public Entity MapPoint;

        [GraphQL("scenes")]
        public SceneEntity[] Scenes;

        [GraphQL("preset_scenario_id", "short")]
        public string PresetScenarioID;
        [GraphQL("linked_scenario_id", "short")]
        public string LinkedScenarioID;
        [GraphQL("revision_delay", "short")]
        public int RevisionDelay;

        /// <summary>
        /// First indexes nodes by id, keeping the first of any duplicates. It then removes from a
        /// copy of those ids every id named as a TriggeredNodeID. For example, with A→B and B→C
        /// only A remains, so FirstNode is A. NodesByID is never cleared, so earlier entries
        /// survive a second call. Nodes must be non-null.
        /// </summary>
        public void Init()
        {
            for (int i = 0; i < Nodes.Length; i++)
            {
                if (!NodesByID.ContainsKey(Nodes[i].id))
                    NodesByID[Nodes[i].id] = Nodes[i];
            }
            List<string> noReceiveNodes = new List<string>(this.NodesByID.Keys);
            for (int i = 0; i < Nodes.Length; i++)
            {
                if (Nodes[i].Triggers != null)
                {
                    for (int j = 0; j < Nodes[i].Triggers.Length; j++)
                    {
                        if (noReceiveNodes.Contains(Nodes[i].Triggers[j].TriggeredNodeID))
                            noReceiveNodes.Remove(Nodes[i].Triggers[j].TriggeredNodeID);
                    }
                    if (!NodesByID.ContainsKey(Nodes[i].id) && Nodes[i].Triggers != null
                        && Nodes[i].Triggers.Length > 0)
                    {
                        FirstNode = Nodes[i];
                        return;
                    }
                }
            }
            // When every node is some trigger's target, as in a loop, FirstNode keeps its previous
            // value.
            if (noReceiveNodes.Count > 0)
                FirstNode = NodesByID[noReceiveNodes[0]];
        }

        public static Dictionary<string, Scenario> Scenarios = new Dictionary<string, Scenario>();
        public static Dictionary<string, List<Scenario>> Revisions = new Dictionary<string, List<Scenario>>();

        /// <summary>
        /// Builds a new array on every read, sorted by Name with string.CompareTo.
        /// </summary>
        public static Scenario[] SortedScenarios
        {
            get
            {
                Scenario[] scenarios = Scenarios.Values.ToArray();
                Array.Sort(scenarios, (a, b) => a.Name.CompareTo(b.Name));
                return scenarios;
            }
        }

        /// <summary>
        /// Both dictionaries are cleared only after the query succeeds, so a failed query leaves
        /// the old cache in place; the error is logged and the promise rejected. For duplicate ids
        /// the first one wins. A scenario with slug "revision" and a non-blank LinkedScenarioID is
        /// grouped under that id; for example, two revisions linked to "X" end up in Revisions["X"]
        /// in query order. scenarioType must be non-null.
        /// </summary>
        public static Promise InitCache()
        {
            Promise returnPromise = new Promise();
            GetAll()
            .Then(scenarios => {
                Scenarios.Clear();
                Revisions.Clear();
                for (int i = 0; i < scenarios.Length; i++)
                {
                    if (!Scenarios.ContainsKey(scenarios[i].id))
                    {
                        Scenarios.Add(scenarios[i].id, scenarios[i]);
                        if (scenarios[i].scenarioType.Slug == "revision" && !string.IsNullOrWhiteSpace(scenarios[i].LinkedScenarioID))
                        {
                            if (Revisions.ContainsKey(scenarios[i].LinkedScenarioID))
                                Revisions[scenarios[i].LinkedScenarioID].Add(scenarios[i]);
                            else
                                Revisions.Add(scenarios[i].LinkedScenarioID, new List<Scenario>() { scenarios[i] });
                        }
                    }
                }
                returnPromise.Resolve();
            })
            .Catch(err =>
            {
                Debug.LogError(err);
                returnPromise.Reject(err);
            });
            return returnPromise;
        }

        /// <summary>
        /// Queries with no filter arguments.
        /// </summary>
        public static Promise<Scenario[]> GetAll(bool shortVersion = true)
        {
            return GraphQL.Query<Scenario>(null, shortVersion ? "short" : null);
        }

        public static Promise<Scenario[]> Get(object args, bool shortVersion = true)
        {
            return GraphQL.Query<Scenario>(args, shortVersion ? "short" : null);
        }

        /// <summary>
        /// Resolves with the first match. It rejects when nothing matches, with the id in the
        /// message.
        /// </summary>
        public static Promise<Scenario> Get(string id, bool shortVersion = true)
        {
            Promise<Scenario> returnPromise = new Promise<Scenario>();

            GraphQL.Query<Scenario>(GraphQLArgs.WhereId(id), shortVersion ? "short" : null)
            .Then(scenarios => {
                if (scenarios == null || scenarios.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Scenario with an id of " + id));
                    return;
                }
                returnPromise.Resolve(scenarios[0]);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        /// <summary>
        /// Resolves with the first scenario matching the name, and rejects with the name in the
        /// message when none is found.
        /// </summary>
        public static Promise<Scenario> GetByName(string name, bool shortVersion = true)
        {
            Promise<Scenario> returnPromise = new Promise<Scenario>();

            GraphQL.Query<Scenario>(GraphQLArgs.WhereName(name), shortVersion ? "short" : null)
            .Then(scenarios => {
                if (scenarios == null || scenarios.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Scenario with an id of " + name));
                    return;
                }
                returnPromise.Resolve(scenarios[0]);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        [Serializable]
        [GraphQLClass("scenario_type")]
        public class ScenarioType
        {
            [GraphQL]
            public string id;
            [GraphQL("name")]
            public string Name;
            [GraphQL("description")]
            public string Description;
            [GraphQL("slug")]
            public string Slug;
        }

        [Serializable]
        [GraphQLClass("scene")]
        public class SceneEntity
        {
            [GraphQL("scene")]
            public Entity Scene;
        }
    }
}
