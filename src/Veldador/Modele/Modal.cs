/*
 * Holds a modal's title and text from the GraphQL modal type, with query helpers; a lookup by id
 * resolves the first matching row or rejects when none exists.
 */
using Veldador.Web.GQL;
using RSG;
using System;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("modal")]
  public class Modal
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("text")]
    public string Text;

    [GraphQL("title")]
    public string Title;

    public static Promise<Modal[]> GetAll()
    {
      return GraphQL.Query<Modal>();
    }

    public static Promise<Modal[]> Get(object args)
    {
      // args is passed straight to the query as its filter arguments.
      return GraphQL.Query<Modal>(args);
    }

    public static Promise<Modal> Get(string id)
    {
      Promise<Modal> getID = new Promise<Modal>();
      GraphQL.Query<Modal>(GraphQLArgs.WhereId(id)).Then(modals =>
     {
       if (modals == null || modals.Length == 0)
       {
         getID.Reject(new Exception("No Modal with an id of " + id));
         return;
       }
       getID.Resolve(modals[0]);
     }).Catch(err =>
     {
       getID.Reject(err);
     });
      return getID;
    }
  }
}
