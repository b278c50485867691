using System;
using System.Collections.Generic;
using System.Linq;

using Veldador.Web.GQL;

using RSG;

using UnityEngine;

namespace Veldador.Modele
{
    /// <summary>
    /// Skill gauge, cached globally by id. Games give it points through their GameScores.
    /// </summary>
    [Serializable]
    [GraphQLClass("jauge")]
    public class Jauge
    {
        [GraphQL]
        public string id;
        [GraphQL("name")]
        public string Name;
        [GraphQL("index")]
        public int Index;

        /// <summary>
        /// The player's points in this gauge and the most points the games played could give.
        /// ProgressionScreen resets and sums them from the game logs each time it is shown.
        /// </summary>
        public float UserScore;
        public float MaxUserScore;

        /// <summary>
        /// Filled by InitCache. GaugesByIndex holds the same gauges sorted by Index.
        /// </summary>
        public static Dictionary<string, Jauge> Gauges = new Dictionary<string, Jauge>();
        public static Jauge[] GaugesByIndex = new Jauge[0];

        /// <summary>
        /// Reloads every gauge. Duplicate ids keep the first one. Errors are logged and then passed
        /// on.
        /// </summary>
        public static Promise InitCache()
        {
            Promise returnPromise = new Promise();
            GraphQL.Query<Jauge>()
            .Then(gauges => {
                Gauges.Clear();
                for (int i = 0; i < gauges.Length; i++)
                {
                    if (!Gauges.ContainsKey(gauges[i].id))
                        Gauges.Add(gauges[i].id, gauges[i]);
                }
                Jauge[] byIndex = Gauges.Values.ToArray();
                Array.Sort(byIndex, (a, b) => a.Index.CompareTo(b.Index));
                GaugesByIndex = byIndex;
                returnPromise.Resolve();
            })
            .Catch(err =>
            {
                Debug.LogError(err);
                returnPromise.Reject(err);
            });
            return returnPromise;
        }
    }
}
