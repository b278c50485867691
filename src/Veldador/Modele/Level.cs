/*
 * Level model with session progress. Sequences can be looked up by id through a dictionary built
 * on first use. ScenarioDone records which of the level's own LevelScenario entries were
 * completed.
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
    [GraphQLClass("level")]
    public class Level
    {
        [GraphQL]
        public string id;
        [GraphQL("name")]
        public string Name;
        [GraphQL("title")]
        public string Title;
        [GraphQL("order")]
        public int Order;
        [GraphQL("scenarios")]
        public LevelScenario[] Scenarios;
        [GraphQL("sequences")]
        public Sequence[] Sequences;
        private Dictionary<string, Sequence> sequenceById;
        /// <summary>
        /// Built on the first read and then reused. Dictionary.Add throws on a duplicate sequence
        /// id, so ids must be unique within the level.
        /// </summary>
        public Dictionary<string, Sequence> SequenceById
        {
            get
            {
                if (sequenceById == null)
                    SortSequences();
                return sequenceById;
            }
        }

        // Completed scenario (used in session)
        public List<LevelScenario> ScenarioDone;

        // Level not fully completed (used in session)
        public bool Incomplete;

        public int ScenarioCount;

        /// <summary>
        /// Does a linear search by ScenarioId. ScenarioDone has no initializer, so it must be
        /// assigned before this is called.
        /// </summary>
        public bool ScenarioIsDone(string id)
        {
            for (int i = 0; i < this.ScenarioDone.Count; i++)
            {
                if (this.ScenarioDone[i].ScenarioId == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Blank ids, and ids that match no entry in Scenarios, are ignored. Otherwise the first
        /// matching LevelScenario instance is added once. Contains uses reference equality here, so
        /// a second call with the same id adds nothing.
        /// </summary>
        public void SetScenarioDone(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return;
            for (int i = 0; i < this.Scenarios.Length; i++)
            {
                if (this.Scenarios[i].ScenarioId == id)
                {
                    if (!this.ScenarioDone.Contains(this.Scenarios[i]))
                        this.ScenarioDone.Add(this.Scenarios[i]);
                    return;
                }
            }
        }

        private void SortSequences()
        {
            sequenceById = new Dictionary<string, Sequence>();
            for (int i = 0; i < Sequences.Length; i++)
                sequenceById.Add(Sequences[i].id, Sequences[i]);
        }

        [Serializable]
        [GraphQLClass("level_scenario")]
        public class LevelScenario
        {
            [GraphQL("scenario_id")]
            public string ScenarioId;
        }
    }
}
