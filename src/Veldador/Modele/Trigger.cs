/*
 * Serializable trigger that points through TriggeredNodeID to the node it fires, along with its
 * signal entity and type. Scenario.Init reads TriggeredNodeID to find nodes no trigger targets,
 * which gives the scenario its first node.
 */
using Veldador.Web.GQL;

using System;

namespace Veldador.Modele
{
    [Serializable]
    [GraphQLClass("trigger")]
    public class Trigger
    {
        [GraphQL]
        public string id;
        [GraphQL("name")]
        public string Name;
        [GraphQL("triggered_node_id")]
        public string TriggeredNodeID;
        [GraphQL("signal_id")]
        public string SignalID;
        [GraphQL("signal")]
        public Entity Signal;
        [GraphQL("triggerType")]
        public TriggerType triggerType;


        [Serializable]
        [GraphQLClass("trigger_type")]
        public class TriggerType
        {
            [GraphQL]
            public string id;
            [GraphQL("description")]
            public string Description;
            [GraphQL("name")]
            public string Name;
            [GraphQL("slug")]
            public string Slug;
        }
    }
}
