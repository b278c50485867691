/*
 * Represents a message row that may point to a character and a media item. LoadContent fetches
 * both by id and stores them in CharacterContent and MediaContent. The lookup helpers wrap GraphQL
 * queries and turn an empty single-id result into a rejection.
 */
using Veldador.Web.GQL;
using RSG;
using System;
using UnityEngine;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("message")]
  public class Message
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("text")]
    public string Text;

    [GraphQL("media_id")]
    public string MediaID;
    public VeldadorMedia MediaContent;

    [GraphQL("character_id")]
    public string CharacterID;
    public Character CharacterContent;

    [GraphQL("action_id")]
    public string ActionID;

    [GraphQL("action")]
    public Entity EntityAction;

    public RSG.Promise LoadContent()
    {
      // Returns null, not a promise, when there is nothing to load, so callers must check for
      // null.
      if (string.IsNullOrWhiteSpace(CharacterID) && string.IsNullOrWhiteSpace(MediaID))
        return null;

      Promise get = new Promise();

      // Counts the pending fetches; the promise resolves only when the last one finishes, in
      // whichever order they complete. Either fetch failing rejects it.
      int loading = 0;
      if (!string.IsNullOrWhiteSpace(CharacterID))
      {
        loading++;
        Character.Get(CharacterID).Then(character =>
        {
          CharacterContent = character;
          loading--;
          if (loading == 0)
            get.Resolve();
        }
        ).Catch(err =>
        {
          get.Reject(err);
        });
      }

      if (!string.IsNullOrWhiteSpace(MediaID))
      {
        loading++;
        VeldadorMedia.Get(MediaID).Then(media =>
        {
          MediaContent = media;
          loading--;
          if (loading == 0)
            get.Resolve();
        }
        ).Catch(err =>
        {
          get.Reject(err);
        });
      }

      return get;
    }


    public static Promise<Message[]> GetAll()
    {
      return GraphQL.Query<Message>();
    }

    public static Promise<Message[]> Get(object args)
    {
      return GraphQL.Query<Message>(args);
    }


    public static Promise<Message> Get(string id)
    {
      Promise<Message> getID = new Promise<Message>();
      // Keeps the first row; no rows gives a rejection that names the id.
      GraphQL.Query<Message>(GraphQLArgs.WhereId(id)).Then(messages =>
      {
        if (messages == null || messages.Length == 0)
        {
          getID.Reject(new Exception("No Message with an id of " + id));
          return;
        }
        getID.Resolve(messages[0]);
      }).Catch(err =>
      {
        getID.Reject(err);
      });
      return getID;
    }
  }
}
