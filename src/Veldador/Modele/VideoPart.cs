/*
 * Represents a time span of a video with its frame entity. A lookup also loads the linked media
 * into m_Media before resolving.
 */
using Veldador.Web.GQL;
using RSG;
using System;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("video_part")]
  public class VideoPart
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("start_time")]
    public int StartTime;

    [GraphQL("end_time")]
    public int EndTime;

    [GraphQL("media_id")]
    public string MediaID;

    [GraphQL("frame")]
    public Entity Frame;

    public VeldadorMedia m_Media;

    public static RSG.Promise<VideoPart> Get(string id)
    {
      Promise<VideoPart> getID = new Promise<VideoPart>();
      GraphQL.Query<VideoPart>(GraphQLArgs.WhereId(id)).Then(videoPart =>
      {
        // A null first row is treated the same as no row.
        if (videoPart == null || videoPart.Length == 0 || videoPart[0] == null)
        {
          getID.Reject(new Exception("No Media with an id of " + id));
          return;
        }

        // When MediaID is set, the part resolves only after the media loads, and a media failure
        // rejects the whole lookup. Without a MediaID it resolves at once, with m_Media left
        // unset.
        if (!string.IsNullOrWhiteSpace(videoPart[0].MediaID))
        {
          VeldadorMedia.Get(videoPart[0].MediaID).Then(media =>
          {
            videoPart[0].m_Media = media;
            getID.Resolve(videoPart[0]);
          }).Catch(err =>
          {
            getID.Reject(err);
          });
          return;
        }
        getID.Resolve(videoPart[0]);
      }).Catch(err =>
      {
        getID.Reject(err);
      });
      return getID;
    }
  }
}
