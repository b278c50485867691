using System;

using Veldador.Web.GQL;

using RSG;

namespace Veldador.Modele
{
    /// <summary>
    /// A person who speaks in subtitles or writes to the player's phone.
    /// </summary>
    [Serializable]
    [GraphQLClass("character")]
    public class Character
    {
        [GraphQL("name")]
        public string Name;
        [GraphQL("job")]
        public string Job;

        /// <summary>
        /// Relative, like a media path. AvatarFullPath puts the storage base URI in front of it.
        /// </summary>
        [GraphQL("avatar_path")]
        public string AvatarPath;
        public string AvatarFullPath => Web.WebURIs.AWSUri + AvatarPath;

        /// <summary>
        /// Rejects when no row matches the id, and otherwise resolves the first row.
        /// </summary>
        public static Promise<Character> Get(string id)
        {
            Promise<Character> returnPromise = new Promise<Character>();

            GraphQL.Query<Character>(GraphQLArgs.WhereId(id))
            .Then(characters => {
                if (characters == null || characters.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Character with an id of " + id));
                    return;
                }
                returnPromise.Resolve(characters[0]);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }
    }
}
