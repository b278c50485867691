/*
 * Models a user activity log row for the GraphQL backend and provides static helpers that read,
 * write and delete such rows. InitCache fills LogTypes with the server's log types, keyed by slug.
 * Every constructor call that takes a LogTypeEnum looks up that cache, so InitCache must finish
 * before Send, Game, ScenarioStart, Scenario or ScenarioEnd build a log. The write helpers build
 * the data text from the promotion, course, sequence and scenario IDs held by CourseRunner and
 * ScenarioRunner, then wrap GraphQL.Insert or GraphQL.Update in a new promise. The read helpers
 * filter by log type slug and by the user id saved in PlayerPrefs, oldest first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RSG;
using Veldador.Web.GQL;
using GraphQlClient.Core;
using IXMETEC.Module;
using static IXMETEC.Module.Notification;
using Veldador.Runner;
using Veldador.Screens;
using Proyecto26;

namespace Veldador.Modele
{
  [System.Serializable]
  [GraphQLClass("logs")]
  public class Log
  {
    [GraphQLAttribute]
    public string id;

    [GraphQL("data", "insert|update", true)]
    public string _data;


    [GraphQL("user_id", "insert", false)]
    public string UserID;

    [GraphQL("log_type_id", "insert", false)]
    public string LogTypeID;

    [GraphQL("data_key", "insert", false)]
    public string DataKey;

    [GraphQL("logType")]
    public LogType logType;

    /// <summary>
    /// Cache behind the Data getter, filled on the first successful read.
    /// </summary>
    private ParsedJson ParsedData;

    public ParsedJson Data
    {
      get
      {
        // Parses lazily and only once, after wrapping the raw text in an outer pair of braces.
        // While _data is null or whitespace the getter returns null and tries again on later
        // reads.
        if (ParsedData == null && !string.IsNullOrWhiteSpace(_data))
          ParsedData = new ParsedJson("{" + _data + "}");
        return ParsedData;
      }
    }

    [System.Serializable]
    [GraphQLClass("log_type")]
    public class LogType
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

    /// <summary>
    /// GraphApi asset set by InitGraph; it stays null until that method runs.
    /// </summary>
    public static GraphApi send;

    public Log()
    {
    }

    /// <summary>
    /// Resolves the enum to its slug, then the slug to the cached LogType id. When the slug is not
    /// in LogTypes, for example before InitCache has resolved, the constructor returns early and
    /// leaves every field null, including user, data and key.
    /// </summary>
    public Log(LogTypeEnum typeEnum, string userID, string data, string dataKey)
    {
      if (!LogTypes.ContainsKey(LogTypeSlugs[typeEnum])) return;

      LogTypeID = LogTypes[LogTypeSlugs[typeEnum]].id;
      UserID = userID;
      _data = data;
      DataKey = dataKey;
    }

    public static void InitGraph()
    {
      // Loads the asset from a Resources folder path and gives it the token saved under the
      // "token" key.
      send = Resources.Load<GraphApi>("GraphQL/Logs/Send");
      send.SetAuthToken(PlayerPrefs.GetString("token"));
      return;
    }

    public static Promise InitCache()
    {
      Promise cachePromise = new Promise();
      GetLogTypes().Then(logTypes =>
      {
        // Clears before refilling so a repeated call replaces the cache rather than merging into
        // it; when two types share a slug, the first one returned is kept.
        LogTypes.Clear();
        for (int i = 0; i < logTypes.Length; i++)
        {
          if (!LogTypes.ContainsKey(logTypes[i].Slug))
            LogTypes.Add(logTypes[i].Slug, logTypes[i]);
        }
        cachePromise.Resolve();
      }).Catch(err =>
      {
        Debug.LogError(err);
        cachePromise.Reject(err);
      });
      return cachePromise;
    }
    public static Promise<LogType[]> GetLogTypes()
    {
      return GraphQL.Query<LogType>();
    }

    public static Promise<Log[]> GetAll()
    {
      return GraphQL.Query<Log>();
    }

    public static Promise<Log[]> Get(object args)
    {
      return GraphQL.Query<Log>(args);
    }

    public static Promise<Log> Get(string id)
    {
      Promise<Log> getID = new Promise<Log>();
      // Keeps only the first row; a null or empty result becomes a rejection that names the id.
      GraphQL.Query<Log>(GraphQLArgs.WhereId(id)).Then(logs =>
      {
        if (logs == null || logs.Length == 0)
        {
          getID.Reject(new Exception("No Log with an id of " + id));
          return;
        }
        getID.Resolve(logs[0]);
      }).Catch(err =>
      {
        getID.Reject(err);
      });
      return getID;
    }

    /// <summary>
    /// These shortcuts select logs by slug, and "game" and "scenario_end" must match the slugs in
    /// LogTypeSlugs. The overloads that take IDs add a containment filter on the data column.
    /// </summary>
    public static Promise<Log[]> GetGameLogs() => GetTypeLogs("game");
    public static Promise<Log[]> GetGameLogs(string  scenarioID) => GetTypeLogs(WhereScenario("game",scenarioID));
    public static Promise<Log[]> GetScenarioLogs() => GetTypeLogs("scenario_end");

    public static Promise<Log[]> GetScenarioLogs(string courseId) => GetTypeLogs(WhereParcours("scenario_end",courseId));
    public static Promise<Log[]> GetScenarioLogs(string courseId,string sequenceId) => GetTypeLogs(WhereSequence("scenario_end",courseId,sequenceId));

    public static Promise<Log[]> GetTypeLogs(string type)
    {
      Promise<Log[]> getLogs = new Promise<Log[]>();
      // Relays Get through a fresh promise and resolves with whatever array the query returns,
      // including an empty one.
      Get(Where(type)).Then(logs =>
      {
        getLogs.Resolve(logs);
      }).Catch(err =>
      {
        getLogs.Reject(err);
      });
      return getLogs;
    }

    public static Promise<Log[]> GetTypeLogs(object args)
    {
      Promise<Log[]> getLogs = new Promise<Log[]>();
      Get(args).Then(logs =>
      {
        getLogs.Resolve(logs);
      }).Catch(err =>
      {
        getLogs.Reject(err);
      });
      return getLogs;
    }



    /// <summary>
    /// Builds the query arguments: rows of this slug for the user id in PlayerPrefs, ordered by
    /// created_at ascending.
    /// </summary>
    private static object Where(string type)
    {
      return new
      {
          where = new
          {
            logType = new { slug = new { _eq = type } },
            user_id = new { _eq = PlayerPrefs.GetString("user.id") }
          },
          order_by = new { created_at = GraphQLArgs.OrderByAsc }
      };
    }

    /// <summary>
    /// Same filter plus a data _contains clause, so only logs whose data holds this scenario_id
    /// match.
    /// </summary>
    private static object WhereScenario(string type, string scenarioID)
    {
      return new
      {
          where = new
          {
            logType = new { slug = new { _eq = type } },
            user_id = new { _eq = PlayerPrefs.GetString("user.id") },
            data = new { _contains = new { scenario_id = scenarioID } }
          },
          order_by = new { created_at = GraphQLArgs.OrderByAsc }
      };
    }

    private static object WhereParcours(string type, string courseId)
    {
      return new
      {
          where = new
          {
            logType = new { slug = new { _eq = type } },
            user_id = new { _eq = PlayerPrefs.GetString("user.id") },
            data = new { _contains = new { parcours_id = courseId } }
          },
          order_by = new { created_at = GraphQLArgs.OrderByAsc }
      };
    }

     /// <summary>
     /// A row matches only if its data holds both the parcours_id and the sequence_id.
     /// </summary>
     private static object WhereSequence(string type, string courseId,string sequenceId)
    {
      return new
      {
          where = new
          {
            logType = new { slug = new { _eq = type } },
            user_id = new { _eq = PlayerPrefs.GetString("user.id") },
            data = new { _contains = new { parcours_id = courseId, sequence_id = sequenceId } }
          },
          order_by = new { created_at = GraphQLArgs.OrderByAsc }
      };
    }

    public enum LogTypeEnum
    {
      ScenarioStart, Scenario, ScenarioEnd, SequenceStart, SequenceEnd, LogIn, LogOut, Game, VideoStart, VideoEnd, Pdf, OpenLibrary
    }
    /// <summary>
    /// Maps each enum value to a key of LogTypes. A slug the server does not list makes the
    /// constructor skip filling the log.
    /// </summary>
    private static Dictionary<LogTypeEnum, string> LogTypeSlugs = new Dictionary<LogTypeEnum, string>
    {
      {LogTypeEnum.ScenarioStart, "scenario_start"},
      {LogTypeEnum.Scenario, "scenario"},
      {LogTypeEnum.ScenarioEnd, "scenario_end"},
      {LogTypeEnum.SequenceStart, "sequence_start"},
      {LogTypeEnum.SequenceEnd, "sequence_end"},
      {LogTypeEnum.LogIn, "login"},
      {LogTypeEnum.LogOut, "logout"},
      {LogTypeEnum.Game, "game"},
      {LogTypeEnum.VideoStart, "video_start"},
      {LogTypeEnum.VideoEnd, "video_end"},
      {LogTypeEnum.Pdf, "pdf"},
      {LogTypeEnum.OpenLibrary, "open_library"}
    };

    /// <summary>
    /// Filled by InitCache and keyed by slug.
    /// </summary>
    public static Dictionary<string, LogType> LogTypes = new Dictionary<string, LogType>();

    public static Promise Send(LogTypeEnum type, string dataKey = null)
    {
      Promise send = new Promise();
      // The data key falls back to the current user id when it is null or whitespace.
      if(string.IsNullOrWhiteSpace(dataKey))
        dataKey = PlayerPrefs.GetString("user.id");

      string Data = "{";

      // Each context ID is added only when it is not null. With all four set, the result is
      // {promotion_id:"p",scenario_id:"s",parcours_id:"c",sequence_id:"q"}.
      Data += CourseRunner.CurrentPromotionID != null ? string.Format("promotion_id:\"{0}\",", CourseRunner.CurrentPromotionID) : "";
      Data += ScenarioRunner.CurrentScenarioID != null ? string.Format("scenario_id:\"{0}\",", ScenarioRunner.CurrentScenarioID) : "";
      Data += CourseRunner.CurrentCourseID != null ? string.Format("parcours_id:\"{0}\",", CourseRunner.CurrentCourseID) : "";
      Data += CourseRunner.CurrentSequenceID != null ? string.Format("sequence_id:\"{0}\"", CourseRunner.CurrentSequenceID) : "";

      Data += "}";

      // Resolves without a value once the insert succeeds; the server response is dropped.
      GraphQL.Insert(new Log(type, PlayerPrefs.GetString("user.id"), Data, dataKey), null, "insert").Then(res =>
      {
        send.Resolve();
      }).Catch(err =>
      {
        send.Reject(err);
      });
      return send;
    }

    public static Promise<ParsedJson> Game(string gameID, float success)
    {
      Promise<ParsedJson> game = new Promise<ParsedJson>();
      // The data always carries all four context IDs, with a null one formatted as an empty
      // string. It also holds the success value, with a comma decimal separator turned into a dot,
      // so "0,5" under a French culture becomes "0.5". The game id is stored as the data key.
      GraphQL.Insert(new Log(LogTypeEnum.Game, PlayerPrefs.GetString("user.id"), "{value:" + success.ToString().Replace(',', '.') + string.Format(",promotion_id:\"{0}\"",CourseRunner.CurrentPromotionID) + string.Format(",scenario_id:\"{0}\"",ScenarioRunner.CurrentScenarioID) + string.Format(",parcours_id:\"{0}\"",CourseRunner.CurrentCourseID) + string.Format(",sequence_id:\"{0}\"",CourseRunner.CurrentSequenceID) + "}", gameID), null, "insert").Then(res =>
      {
        // Gauge notifications follow only a full success (1 or more); partial results are logged
        // without them.
        if (success >= 1)
        {
          foreach (Game.GameScore gameScore in Modele.Game.Games[gameID].GameScores)
          {
            // Points per gauge are that gauge's score scaled by success and floored. Score 5 with
            // success 1 gives 5 points; score 0 gives none and no notification.
            int gaugeSuccess = Mathf.FloorToInt(gameScore.score * success);
            string gauge = Jauge.Gauges[gameScore.jauge_id].Name;

            System.Action callback = () =>
            {
              ProgressionScreen.Show();
            };

            // More than one point uses the plural message with the count, exactly one uses the
            // singular wording, and zero or less shows nothing. The callback opens the progression
            // screen.
            if (gaugeSuccess > 1)
              NotificationManager.Instance.CreateNotification(NotificationType.SUCCESS,
                  String.Format("Vous avez gagné {0} points dans la jauge {1}", gaugeSuccess, gauge), callback);
            else
            if (gaugeSuccess == 1)
              NotificationManager.Instance.CreateNotification(NotificationType.SUCCESS,
                  "Vous avez gagné un point dans la jauge " + gauge, callback);
          }
        }

        // Resolves with the insert response only after the notifications have been created.
        game.Resolve(res);
      }).Catch(err =>
      {
        Debug.LogError(err);
        game.Reject(err);
      });
      return game;
    }

    public static Promise<ParsedJson> ScenarioStart(string scenarioID)
    {
      Promise<ParsedJson> scenarioStart = new Promise<ParsedJson>();
      // Stores ScenarioRunner's current scenario id in the data but the scenarioID argument as the
      // data key, so the two can differ.
      GraphQL.Insert(new Log(LogTypeEnum.ScenarioStart, PlayerPrefs.GetString("user.id"), "{scenario_id:\"" + ScenarioRunner.CurrentScenarioID + string.Format("\",promotion_id:\"{0}\"",CourseRunner.CurrentPromotionID) + string.Format(",parcours_id:\"{0}\"",CourseRunner.CurrentCourseID) + string.Format(",sequence_id:\"{0}\"",CourseRunner.CurrentSequenceID) + "}", scenarioID), null, "insert").Then(res =>
      {
        scenarioStart.Resolve(res);
      }).Catch(err =>
      {
        scenarioStart.Reject(err);
      });
      return scenarioStart;
    }

    public static Promise<ParsedJson> Scenario(string logID, string scenarioID, string nodes, string stats, float progress, float progressPdf, float progressMedia, bool scenarioEnd)
    {
      Promise<ParsedJson> scenarioLog = new Promise<ParsedJson>();

      // nodes and stats are inserted verbatim, so they must already be valid fragments of the data
      // text. The progress floats get dot decimals, and the bool becomes lowercase "true" or
      // "false".
      Log log = new Log(LogTypeEnum.Scenario, PlayerPrefs.GetString("user.id"), "{nodes:" + nodes + ",stats:" + stats + ",progress:" + progress.ToString().Replace(",", ".") + ",progressPDF:" + progressPdf.ToString().Replace(",", ".") + ",scenarioEnd:" + scenarioEnd.ToString().ToLower() + ",progressMedia:" + progressMedia.ToString().Replace(",", ".") + string.Format(",promotion_id:\"{0}\"",CourseRunner.CurrentPromotionID) + string.Format(",scenario_id:\"{0}\"",ScenarioRunner.CurrentScenarioID) + string.Format(",parcours_id:\"{0}\"",CourseRunner.CurrentCourseID) + string.Format(",sequence_id:\"{0}\"",CourseRunner.CurrentSequenceID) + "}", scenarioID);

      // With no logID a new row is inserted; otherwise the row with that id is updated with the
      // same fields.
      if (string.IsNullOrWhiteSpace(logID))
        GraphQL.Insert(log, null, "insert").Then(res =>
        {
          scenarioLog.Resolve(res);
        }).Catch(err =>
        {
          scenarioLog.Reject(err);
        });
      else
        GraphQL.Update(log, GraphQLArgs.WhereId(logID), "update").Then(res =>
        {
          scenarioLog.Resolve(res);
        }).Catch(err =>
        {
          scenarioLog.Reject(err);
        });
      return scenarioLog;
    }

    public static Promise<ParsedJson> ScenarioEnd(string scenarioID)
    {
      Promise<ParsedJson> scenarioEnd = new Promise<ParsedJson>();
      // Same data layout as ScenarioStart, stored under the scenario_end type that GetScenarioLogs
      // reads.
      GraphQL.Insert(new Log(LogTypeEnum.ScenarioEnd, PlayerPrefs.GetString("user.id"), "{scenario_id:\"" + ScenarioRunner.CurrentScenarioID + string.Format("\",promotion_id:\"{0}\"",CourseRunner.CurrentPromotionID) + string.Format(",parcours_id:\"{0}\"",CourseRunner.CurrentCourseID) + string.Format(",sequence_id:\"{0}\"",CourseRunner.CurrentSequenceID) + "}", scenarioID), null, "insert").Then(res =>
      {
        scenarioEnd.Resolve(res);
      }).Catch(err =>
      {
        scenarioEnd.Reject(err);
      });
      return scenarioEnd;
    }


    /// <summary>
    /// The template contains literal braces, so its placeholders are filled with Replace;
    /// string.Format would read those braces as format items.
    /// </summary>
    static readonly string DeleteLogsQuery = "mutation{delete_logs(where:{user_id:{_eq:\"{0}\"}{1}}){affected_rows}}";
    static readonly string DeleteLogsQuery_UpdatedAt = ",updated_at:{_gte:\"{0}\"}";
    public static Promise<int> ClearUserLogs()
    {
      // DateTime.MinValue means no date filter, so all of the user's logs are deleted.
      return ClearUserLogs(DateTime.MinValue);
    }

    public static Promise<int> ClearUserLogs(DateTime from)
    {
      Promise<int> clearLogs = new Promise<int>();

      var query = DeleteLogsQuery.Replace("{0}", PlayerPrefs.GetString("user.id"));
      // Any other date adds updated_at >= from, written in round-trip ISO 8601 form.
      if (from != DateTime.MinValue)
        query = query.Replace("{1}", DeleteLogsQuery_UpdatedAt.Replace("{0}", from.ToString("o")));
      else
        query = query.Replace("{1}", "");
        
      // Escapes the quotes and wraps the mutation in a JSON body of the form {"query":"..."}.
      query = "{\"query\":\"" + query.Replace("\"", "\\\"") + "\"}";
      RestClient.Post(new RequestHelper()
      {
          Uri = Web.WebURIs.HasuraUri,
          Method = "GET",
          Headers = new System.Collections.Generic.Dictionary<string, string>
          {
                { "Authorization", "Bearer " + PlayerPrefs.GetString("token") },
          },
          ContentType = "application/json",
          BodyString = query
      }).Then(response =>
      {
        // Reads the count by splitting the text, which depends on the exact spacing in
        // "affected_rows" : . For example, ...{"affected_rows" : 3}}} splits into two parts; the
        // second is cut at }}} and 3 is returned. Any other shape, or text that is not a number,
        // resolves 0 rather than rejecting.
        var split = response.Text.Split(new string[] { "\"affected_rows\" : " }, System.StringSplitOptions.None);
        if (split.Length == 2)
        {
          int nb = 0;
          if (int.TryParse(split[1].Split(new string[] { "}}}" }, System.StringSplitOptions.None)[0], out nb))
            clearLogs.Resolve(nb);
          else
            clearLogs.Resolve(0);
        }
        else
        {
          clearLogs.Resolve(0);
        }

      }).Catch(error =>
      {
        // Request failures reject with the error from RestClient.
        clearLogs.Reject(error);
      });
      return clearLogs;
    }
  }
}
