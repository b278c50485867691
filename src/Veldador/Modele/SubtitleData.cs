/*
 * Links a subtitle row to its character and media, and fetches the raw subtitle file text of that
 * media.
 */
using Veldador.Web.GQL;
using RSG;
using System;
using IXMETEC.Tools;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("subtitle")]
  public class SubtitleData
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("character")]
    public Character Character;

    [GraphQL("media")]
    public VeldadorMedia Media;

    public RSG.Promise<string> GetRawSrt()
    {
      // Returns null instead of a promise when there is no media or no subtitles path. Otherwise
      // it downloads the text from the base URI joined with that path.
      if (Media == null || string.IsNullOrWhiteSpace(Media.SubtitlesPath))
        return null;
      return Utilities.HTTPGetRawText(Media.SubtitlesFullPath);
    }

    public static RSG.Promise<SubtitleData> Get(string id)
    {
      Promise<SubtitleData> getID = new Promise<SubtitleData>();
      GraphQL.Query<SubtitleData>(GraphQLArgs.WhereId(id)).Then(subtitles =>
      {
        if (subtitles == null || subtitles.Length == 0)
        {
          // Keeps the first row; no rows gives a rejection that names the id.
          getID.Reject(new Exception("No Subtitles with an id of " + id));
          return;
        }
        getID.Resolve(subtitles[0]);
      }).Catch(err =>
      {
        getID.Reject(err);
      });
      return getID;
    }
  }

}
