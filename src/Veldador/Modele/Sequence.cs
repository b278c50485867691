/*
 * Sequence model with session progress. OrderedScenarios keeps only scenarios found in
 * Scenario.Scenarios, regular ones first and then revisions, each group sorted by Order.
 * Scenario.InitCache must therefore have finished first, or scenarios will be dropped. Progress is
 * split into OrderedScenarioDone (entries of the ordered list), FreeScenarioDone (ids outside it)
 * and RevisionsDone. The static SequenceEndLogs, filled by InitCache, answers SequenceIsEnded.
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
    [GraphQLClass("sequence")]
    public class Sequence
    {
        [GraphQL]
        public string id;
        [GraphQL("name")]
        public string Name;
        [GraphQL("title")]
        public string Title;
        [GraphQL("order")]
        public int Order;
        [GraphQL("level_scenario_limit")]
        public int ScenarioCount;

        [GraphQL("scenarios")]
        public SequenceScenario[] Scenarios;
        private SequenceScenario[] orderedScenarios;
        /// <summary>
        /// Rebuilt when not yet built or when the length of Scenarios has changed, for example
        /// after CleanData empties it. A change that keeps the same length is not noticed.
        /// </summary>
        public SequenceScenario[] OrderedScenarios {
            get
            {
                if (orderedScenarios == null || Scenarios.Length != orderedScenarios.Length)
                    SortOrderedScenarios();
                return orderedScenarios;
            }
        }

        // Completed scenario (used in session)
        public List<string> FreeScenarioDone = new List<string>();
        /// <summary>
        /// Has no initializer. SetScenarioDone and IsIncomplete need it assigned, while
        /// ScenarioIsDone treats null as "nothing done".
        /// </summary>
        public SequenceScenario[] OrderedScenarioDone;

        public List<string> Revisions = new List<string>();
        public List<string> RevisionsDone = new List<string>();

        // Logs
        public static Log[] SequenceEndLogs;

        // Sequence not fully completed (used in session)
        public bool IsIncomplete(Course course)
        {
            // For a "bloc_course" course only the ordered scenarios count. Otherwise the sequence
            // is also incomplete while FreeScenarioDone is below ScenarioCount or any revision is
            // not done. For example, with ScenarioCount 3 and two free scenarios done, it is
            // incomplete.
            if (course.Type.Slug == "bloc_course")
                return OrderedScenarioDone.Length < OrderedScenarios.Length;
            return FreeScenarioDone.Count < this.ScenarioCount
                || OrderedScenarioDone.Length < OrderedScenarios.Length
                || RevisionsDone.Count < Revisions.Count;
        }

        public void SetRevisionDone(string revisionId)
        {
            if (!RevisionsDone.Contains(revisionId))
                RevisionsDone.Add(revisionId);
        }

        /// <summary>
        /// The result is not awaited. SequenceEndLogs stays null, so SequenceIsEnded returns false,
        /// until the log query resolves.
        /// </summary>
        public static void InitCache()
        {
            Log.GetTypeLogs("sequence_end").Then<Log[]>(logs => SequenceEndLogs = logs);
        }

        /// <summary>
        /// Only the case of exactly one entry with a blank ScenarioId is emptied. Promotion.Order
        /// calls this before sorting sequences.
        /// </summary>
        public void CleanData()
        {
            // Remove empty scenario
            if (Scenarios.Length == 1 && string.IsNullOrWhiteSpace(Scenarios[0].ScenarioId))
                Scenarios = new SequenceScenario[0];
        }

        /// <summary>
        /// Returns true only when the id is newly added to FreeScenarioDone. For example, an id
        /// outside the ordered list returns true on the first call and false afterwards. A match in
        /// the ordered list returns false even when it is newly recorded, and it rebuilds
        /// OrderedScenarioDone as a new array.
        /// </summary>
        public bool SetScenarioDone(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return false;
            for (int i = 0; i < this.OrderedScenarios.Length; i++)
            {
                if (this.OrderedScenarios[i].ScenarioId == id)
                {
                    List<SequenceScenario> ssList = new List<SequenceScenario>(OrderedScenarioDone);
                    // SequenceScenario has no Equals override, so Contains compares instances,
                    // which are the ones held in orderedScenarios.
                    if (!ssList.Contains(this.OrderedScenarios[i]))
                        ssList.Add(this.OrderedScenarios[i]);
                    OrderedScenarioDone = ssList.ToArray();
                    return false;
                }
            }
            if (!this.FreeScenarioDone.Contains(id))
            {
                this.FreeScenarioDone.Add(id);
                return true;
            }
            return false;
        }

        public bool ScenarioIsDone(string id)
        {
            if (OrderedScenarioDone == null)
                return false;
            for (int i = 0; i < this.OrderedScenarioDone.Length; i++)
            {
                if (this.OrderedScenarioDone[i].ScenarioId == id)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Scenarios whose id is missing from the Scenario cache are left out of both groups. For
        /// example, regular scenarios with orders 2 and 1 plus a revision with order 0 give the
        /// order [1, 2, 0].
        /// </summary>
        public void SortOrderedScenarios()
        {
            SequenceScenario[] orders = Array.FindAll<SequenceScenario>(Scenarios, s => Scenario.Scenarios.ContainsKey(s.ScenarioId) && Scenario.Scenarios[s.ScenarioId].scenarioType.Slug != "revision");
            SequenceScenario[] revisions = Array.FindAll<SequenceScenario>(Scenarios, s => Scenario.Scenarios.ContainsKey(s.ScenarioId) && Scenario.Scenarios[s.ScenarioId].scenarioType.Slug == "revision");
            Array.Sort<SequenceScenario>(orders, (SequenceScenario s1, SequenceScenario s2) => { return s1.Order.CompareTo(s2.Order); });
            Array.Sort<SequenceScenario>(revisions, (SequenceScenario s1, SequenceScenario s2) => { return s1.Order.CompareTo(s2.Order); });
            orderedScenarios = new SequenceScenario[orders.Length + revisions.Length];
            if (orders.Length != 0)
                orders.CopyTo(orderedScenarios, 0);
            if (revisions.Length != 0)
                revisions.CopyTo(orderedScenarios, orders.Length);
        }

        /// <summary>
        /// Linear scan comparing each log's DataKey with the sequence id.
        /// </summary>
        public static bool SequenceIsEnded(string id)
        {
            if (SequenceEndLogs == null)
                return false;
            for (int i = 0; i < SequenceEndLogs.Length; i++)
            {
                if (SequenceEndLogs[i].DataKey == id)
                    return true;
            }
            return false;
        }

        [Serializable]
        [GraphQLClass("sequence_scenario")]
        public class SequenceScenario
        {
            [GraphQL("order")]
            public int Order;
            [GraphQL("scenario_id")]
            public string ScenarioId;
        }
    }
}
