/*
 * Describes a scenario graph node read over GraphQL, with position, title, triggers and type. Its
 * content reference may arrive either as a raw id column or as a nested object.
 */
using System;
using Veldador.Web.GQL;
using RSG;
using UnityEngine;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("node")]
  public class Node
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("node_content")]
    public string node_content;

    [GraphQL("nodeContent")]
    public NodeContent nodeContent;
    [System.Serializable]
    [GraphQLClass("node_content")]
    public class NodeContent
    {
      [GraphQLAttribute]
      public string id;
    }


    [GraphQL("nodeType")]
    public NodeType nodeType;
    public string NodeContentID
    {
      get
      {
        // Prefers the raw node_content id and falls back to the nested object's id, giving null
        // when neither is set. A whitespace-only raw value counts as unset.
        if (!string.IsNullOrWhiteSpace(node_content))
          return node_content;
        if (nodeContent == null) return null;
        return nodeContent.id;
      }
    }

    [System.Serializable]
    [GraphQLClass("node_type")]
    public class NodeType
    {
      [GraphQLAttribute]
      public string id;

      [GraphQL("name")]
      public string Name;

      [GraphQL("description")]
      public string Description;

      [GraphQL("slug")]
      public string Slug;
    }

    [GraphQL("position_x")]
    public float PosX;

    [GraphQL("position_y")]
    public float PosY;

    [GraphQL("title")]
    public string Title;

    [GraphQL("triggers")]
    public Trigger[] Triggers;

    public enum Type
    {
      MiniGames, VideoIntegrees, Modals, PDF, VideoExpert, SMS, AudioMessage, Visio, Subtitles, Exploration
    }
  }
}
