/*
 * Models a media row whose file paths are relative to a storage base URI, with a type and an
 * ordering by title. It offers lookups by one id, by several ids or by free arguments. Full paths
 * are built by plain concatenation onto that base.
 */
using Veldador.Web.GQL;
using RSG;
using System;
using UnityEngine;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("media")]
  public class VeldadorMedia : IComparable<VeldadorMedia>
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("name")]
    public string Name;

    [GraphQL("description")]
    public string Description;

    [GraphQL("path")]
    public string Path;

    [GraphQL("subtitles_path")]
    public string SubtitlesPath;

    [GraphQL("title")]
    public string Title;

    [GraphQL("thumbnail_path")]
    public string ThumbnailPath;

    [GraphQL("mediaType")]
    public MediaType mediaType;



    /// <summary>
    /// No separator is inserted, so Path must begin where the base URI ends; a null Path yields
    /// just the base.
    /// </summary>
    public string FullPath => Web.WebURIs.AWSUri + Path;
    public string SubtitlesFullPath => Web.WebURIs.AWSUri + SubtitlesPath;

    public int CompareTo(VeldadorMedia other)
    {
      // Orders by Title with culture-sensitive string.Compare; a null title sorts before any
      // non-null one.
      return string.Compare(Title, other.Title);
    }

    [System.Serializable]
    [GraphQLClass("media_type")]
    public class MediaType
    {
      [GraphQLAttribute]
      public string id;

      [GraphQL("description")]
      public string Description;

      [GraphQL("name")]
      public string Name;

      [GraphQL("slug")]
      public string Slug;
    }

    public static Promise<VeldadorMedia[]> GetAll()
    {
      return GraphQL.Query<VeldadorMedia>();
    }

    public static Promise<VeldadorMedia[]> Get(string[] ids)
    {
      Promise<VeldadorMedia[]> getIDs = new Promise<VeldadorMedia[]>();
      // Rejects only when no id matches at all. If only some ids are found, those rows are
      // returned with no sign that others are missing.
      GraphQL.Query<VeldadorMedia>(GraphQLArgs.WhereIdIn(ids)).Then(medias =>
      {
        if (medias == null || medias.Length == 0)
        {
          getIDs.Reject(new Exception("No Media found"));
          return;
        }
        getIDs.Resolve(medias);
      }).Catch(err =>
      {
        getIDs.Reject(err);
      });
      return getIDs;
    }

    public static Promise<VeldadorMedia[]> Get(object args)
    {
      return GraphQL.Query<VeldadorMedia>(args);
    }

    public static Promise<VeldadorMedia> Get(string id)
    {
      Promise<VeldadorMedia> getID = new Promise<VeldadorMedia>();
      // Keeps the first row; no rows gives a rejection that names the id.
      GraphQL.Query<VeldadorMedia>(GraphQLArgs.WhereId(id)).Then(medias =>
      {
        if (medias == null || medias.Length == 0)
        {
          getID.Reject(new Exception("No Media with an id of " + id));
          return;
        }
        getID.Resolve(medias[0]);
      }).Catch(err =>
      {
        getID.Reject(err);
      });
      return getID;
    }
  }

}
