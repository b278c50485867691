/*
 * Log record for a user. Only UserId and Content carry the "insert" tag; id does not.
 */
using Veldador.Web.GQL;

namespace Veldador.Modele
{
    [System.Serializable]
    [GraphQLClass("logs_users")]
    public class LogsUser
    {
        [GraphQL]
        public string id;
        [GraphQL("user_id", "insert")]
        public string UserId;
        [GraphQL("content", "insert")]
        public string Content;
    }
}
