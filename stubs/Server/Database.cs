// Stand-in for the game's back end database (the Postgres tables behind Hasura): the tables of a
// data folder, one JSON array a table, described by its schema.json, held in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Veldador.Server
{
  /// <summary>
  /// A relation field of a table. Object: this row's Local column equals one row's Remote column in
  /// Table. Array: the rows of Table whose Remote column equals this row's Local column. Path: a
  /// chain of other relations of this table and the next ones, such as ["users", "user"].
  /// </summary>
  sealed class Relation
  {
    public string Table { get; set; }
    public string Kind { get; set; }   // object | array
    public string Local { get; set; }
    public string Remote { get; set; }
    public string[] Path { get; set; }
  }

  sealed class TableSchema
  {
    public string Name;
    public HashSet<string> Columns;
    public Dictionary<string, Relation> Relations = new Dictionary<string, Relation>();
    public JObject Defaults, OnUpdate;
  }

  sealed class Database
  {
    public readonly Dictionary<string, TableSchema> Schema = new Dictionary<string, TableSchema>();
    Dictionary<string, JArray> tables = new Dictionary<string, JArray>();

    /// <summary>Reads schema.json and, for each table it names, &lt;table&gt;.json (a missing file is an empty table).</summary>
    public Database(string folder)
    {
      var schema = (JObject)Json.Parse(File.ReadAllText(Path.Combine(folder, "schema.json")));
      foreach (var table in schema.Properties().Where(p => !p.Name.StartsWith("//"))) // "//": a comment
      {
        var t = new TableSchema
        {
          Name = table.Name,
          Columns = new HashSet<string>(table.Value["columns"].Values<string>()),
          Defaults = table.Value["defaults"] as JObject ?? new JObject(),
          OnUpdate = table.Value["on_update"] as JObject ?? new JObject(),
        };
        foreach (var rel in (table.Value["relations"] as JObject ?? new JObject()).Properties())
          t.Relations[rel.Name] = rel.Value.ToObject<Relation>();
        Schema[t.Name] = t;
        string file = Path.Combine(folder, t.Name + ".json");
        tables[t.Name] = File.Exists(file) ? (JArray)Json.Parse(File.ReadAllText(file)) : new JArray();
      }
    }

    public JArray Table(string name)
    {
      if (!tables.TryGetValue(name, out var rows))
        throw new ArgumentException("no table " + name);
      return rows;
    }

    public Dictionary<string, JArray> Snapshot() => tables.ToDictionary(t => t.Key, t => (JArray)t.Value.DeepClone());
    public void Restore(Dictionary<string, JArray> snapshot) => tables = snapshot;

    /// <summary>The table a relation leads to.</summary>
    public TableSchema Target(TableSchema table, Relation rel)
    {
      if (rel.Path == null)
        return Schema[rel.Table];
      foreach (string step in rel.Path) // each step is a plain (not a path) relation
        table = Schema[table.Relations[step].Table];
      return table;
    }

    /// <summary>Whether a relation gives a list (an array relation, or a path through one).</summary>
    public bool IsArray(TableSchema table, Relation rel)
    {
      if (rel.Path == null)
        return rel.Kind == "array";
      bool many = false;
      foreach (string step in rel.Path)
      {
        many |= table.Relations[step].Kind == "array";
        table = Schema[table.Relations[step].Table];
      }
      return many;
    }

    /// <summary>The rows a relation of row leads to.</summary>
    public List<JObject> Related(TableSchema table, JObject row, Relation rel)
    {
      if (rel.Path != null)
      {
        var rows = new List<JObject> { row };
        foreach (string step in rel.Path)
        {
          var from = table;
          rows = rows.SelectMany(r => Related(from, r, from.Relations[step])).ToList();
          table = Schema[from.Relations[step].Table];
        }
        return rows;
      }
      var key = row[rel.Local];
      if (key == null || key.Type == JTokenType.Null)
        return new List<JObject>();
      return Table(rel.Table).Cast<JObject>().Where(r => JToken.DeepEquals(r[rel.Remote], key)).ToList();
    }

    /// <summary>A default value of the schema: "now()" is the current time, "gen_random_uuid()" a new uuid, anything else itself.</summary>
    public static JToken Evaluate(JToken expression)
    {
      switch ((expression as JValue)?.Value as string)
      {
        case "now()": return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff+00:00");
        case "gen_random_uuid()": return Guid.NewGuid().ToString();
        default: return expression.DeepClone();
      }
    }
  }
}
