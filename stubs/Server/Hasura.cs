// Stand-in for the game's Hasura GraphQL engine (/v1/graphql): the subset of Hasura the game's
// GraphQL text uses (src/Veldador/Web/GQL), run over the in-memory tables of Database.
// Queries of tables with where, order_by, limit, offset and nested relations; insert_X with
// objects, nested inserts and on_conflict; update_X with _set; delete_X; affected_rows and
// returning. Errors are replied as Hasura does: {"errors":[{"message":...}]} with HTTP 200.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veldador.Server
{
  sealed class GraphQLError : Exception
  {
    public readonly string Code;
    public GraphQLError(string message, string code = "validation-failed") : base(message) { Code = code; }
  }

  sealed class Hasura
  {
    readonly Database db;

    public Hasura(Database db) { this.db = db; }

    public Reply Execute(string authorization, string body, SignIn signIn)
    {
      string token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7).Trim() : null;
      if (signIn.UserOfToken(token) == null)
        return new Reply(401, Errors("Authentication hook unauthorized this request", "access-denied"));
      JObject request;
      try { request = Json.Parse(body) as JObject; }
      catch (JsonException) { request = null; }
      if (request?["query"]?.Type != JTokenType.String)
        return new Reply(200, Errors("the key 'query' was not present", "parse-failed"));

      try
      {
        GraphQLDocument document;
        try { document = Parser.Parse((string)request["query"]); }
        catch (GraphQLSyntaxErrorException e) { throw new GraphQLError("not a valid graphql query: " + e.Message); }
        // Only the first operation in the document runs, and the request's operationName and
        // variables fields are never read, whereas Hasura picks the operation by operationName and
        // binds the variables.
        var operation = document.Definitions.OfType<GraphQLOperationDefinition>().FirstOrDefault()
          ?? throw new GraphQLError("no operation in the query");
        var data = new JObject();
        if (operation.Operation == OperationType.Query)
        {
          foreach (var field in Fields(operation.SelectionSet))
            data[Key(field)] = Query(field);
        }
        else if (operation.Operation == OperationType.Mutation)
        {
          var snapshot = db.Snapshot(); // a request's mutations all happen, or none does
          try
          {
            foreach (var field in Fields(operation.SelectionSet))
              data[Key(field)] = Mutation(field);
          }
          catch (Exception) { db.Restore(snapshot); throw; }
        }
        else
          throw new GraphQLError("subscriptions are not supported");
        return new Reply(200, new JObject { ["data"] = data });
      }
      catch (Exception e) // a GraphQLError, or a value of the wrong kind (such as limit: "a")
      {
        return new Reply(200, Errors(e.Message, (e as GraphQLError)?.Code ?? "unexpected"));
      }
    }

    static JObject Errors(string message, string code) => new JObject
    {
      ["errors"] = new JArray(new JObject { ["extensions"] = new JObject { ["path"] = "$", ["code"] = code }, ["message"] = message }),
    };

    static GraphQLError NotNull() => new GraphQLError("Not-NULL violation. null value in column \"id\" violates not-null constraint", "constraint-violation");

    static GraphQLError NotFound(string field, string type) => new GraphQLError("field '" + field + "' not found in type: '" + type + "'");

    // ---- the query text ----

    static IEnumerable<GraphQLField> Fields(GraphQLSelectionSet set)
    {
      if (set == null || set.Selections.Count == 0)
        throw new GraphQLError("missing selection set");
      // Fragment spreads and inline fragments give an error in this stub, unlike Hasura, which
      // accepts them in any selection set.
      foreach (var selection in set.Selections)
        yield return selection as GraphQLField ?? throw new GraphQLError("fragments are not supported");
    }

    static string Key(GraphQLField field) => (field.Alias?.Name ?? field.Name).StringValue;

    /// <summary>A field's arguments as JSON; an argument not in allowed is an error.</summary>
    static Dictionary<string, JToken> Args(GraphQLField field, params string[] allowed)
    {
      var args = new Dictionary<string, JToken>();
      foreach (var arg in field.Arguments ?? Enumerable.Empty<GraphQLArgument>())
      {
        string name = arg.Name.StringValue;
        if (!allowed.Contains(name))
          throw new GraphQLError("'" + field.Name.StringValue + "' has no argument named '" + name + "'");
        args[name] = Value(arg.Value);
      }
      return args;
    }

    /// <summary>A GraphQL value as JSON; enum values (asc, desc) become strings.</summary>
    static JToken Value(GraphQLValue value)
    {
      switch (value)
      {
        case GraphQLNullValue _: return JValue.CreateNull();
        case GraphQLBooleanValue b: return new JValue(b.BoolValue);
        case GraphQLIntValue i: return long.TryParse(i.Value.ToString(), out long l) ? new JValue(l) : new JValue(decimal.Parse(i.Value.ToString(), CultureInfo.InvariantCulture));
        case GraphQLFloatValue f: return new JValue(double.Parse(f.Value.ToString(), CultureInfo.InvariantCulture));
        case GraphQLStringValue s: return new JValue(s.Value.ToString());
        case GraphQLEnumValue e: return new JValue(e.Name.StringValue);
        case GraphQLListValue list: return new JArray(list.Values?.Select(Value) ?? Enumerable.Empty<JToken>());
        case GraphQLObjectValue obj:
          var result = new JObject();
          foreach (var field in obj.Fields ?? new List<GraphQLObjectField>())
          {
            if (result.ContainsKey(field.Name.StringValue))
              throw new GraphQLError("duplicate field '" + field.Name.StringValue + "' in an input object");
            result[field.Name.StringValue] = Value(field.Value);
          }
          return result;
        // A $variable reaches this default and fails in this stub, where Hasura would substitute
        // it from the request's variables.
        default: throw new GraphQLError("variables are not supported");
      }
    }

    /// <summary>A list argument; a single value stands for a list of one, as GraphQL input coercion does.</summary>
    static IEnumerable<JToken> Items(JToken value) => value is JArray array ? array : new JArray(value);

    // ---- queries ----

    JToken Query(GraphQLField field)
    {
      string name = field.Name.StringValue;
      // Only plain table fields can be queried here; the X_by_pk and X_aggregate root fields that
      // Hasura generates for a table give a not-found error.
      if (!db.Schema.TryGetValue(name, out var table))
        throw NotFound(name, "query_root");
      return Select(table, db.Table(name).Cast<JObject>(), field);
    }

    /// <summary>The rows that pass the field's where, in its order_by, cut by offset and limit, each projected on its selection.</summary>
    JArray Select(TableSchema table, IEnumerable<JObject> rows, GraphQLField field)
    {
      // The argument list leaves out distinct_on, which Hasura accepts on table selections, so it
      // is rejected here.
      var args = Args(field, "where", "order_by", "limit", "offset");
      Project(table, null, field.SelectionSet); // checks the selection even when no row is found
      if (args.TryGetValue("where", out var where))
      {
        Match(table, null, where);
        rows = rows.Where(r => Match(table, r, where));
      }
      if (args.TryGetValue("order_by", out var orderBy))
        rows = Sort(table, rows, orderBy);
      if (args.TryGetValue("offset", out var offset))
        rows = rows.Skip((int)offset);
      if (args.TryGetValue("limit", out var limit))
        rows = rows.Take((int)limit);
      return new JArray(rows.ToList().Select(r => Project(table, r, field.SelectionSet)));
    }

    /// <summary>The selected columns and relations of row; with a null row, only checks the selection.</summary>
    JObject Project(TableSchema table, JObject row, GraphQLSelectionSet set)
    {
      var result = new JObject();
      foreach (var field in Fields(set))
      {
        string name = field.Name.StringValue;
        if (table.Relations.TryGetValue(name, out var rel))
        {
          var target = db.Target(table, rel);
          var related = row == null ? new List<JObject>() : db.Related(table, row, rel);
          if (db.IsArray(table, rel))
            result[Key(field)] = Select(target, related, field);
          else
          {
            Args(field);
            var one = Project(target, related.FirstOrDefault(), field.SelectionSet);
            result[Key(field)] = related.Count == 0 ? JValue.CreateNull() : one;
          }
        }
        else if (table.Columns.Contains(name))
          result[Key(field)] = row?[name]?.DeepClone() ?? JValue.CreateNull();
        else
          throw NotFound(name, table.Name);
      }
      return result;
    }

    // ---- where: a Hasura boolean expression ----

    /// <summary>Whether row passes where; with a null row, only checks the expression.</summary>
    bool Match(TableSchema table, JObject row, JToken where)
    {
      if (!(where is JObject expression))
        throw new GraphQLError("expected an object for type '" + table.Name + "_bool_exp'");
      bool ok = true;
      foreach (var p in expression.Properties())
      {
        if (p.Name == "_and")
          ok &= Items(p.Value).Select(w => Match(table, row, w)).ToList().All(x => x);
        else if (p.Name == "_or")
          ok &= Items(p.Value).Select(w => Match(table, row, w)).ToList().Any(x => x);
        else if (p.Name == "_not")
          ok &= !Match(table, row, p.Value);
        else if (table.Relations.TryGetValue(p.Name, out var rel))
        {
          var target = db.Target(table, rel);
          if (row == null)
            Match(target, null, p.Value);
          else
            ok &= db.Related(table, row, rel).Any(r => Match(target, r, p.Value));
        }
        else if (table.Columns.Contains(p.Name))
          ok &= Compare(row?[p.Name], p.Value);
        else
          throw NotFound(p.Name, table.Name + "_bool_exp");
      }
      return ok;
    }

    /// <summary>A column value against {_eq: .., _gt: .., ...}; as in SQL, a null value passes only _is_null.</summary>
    static bool Compare(JToken value, JToken operators)
    {
      if (!(operators is JObject ops))
        throw new GraphQLError("expected an object for a comparison expression");
      bool isNull = value == null || value.Type == JTokenType.Null, ok = true;
      foreach (var op in ops.Properties())
      {
        var arg = op.Value;
        switch (op.Name)
        {
          case "_eq": ok &= !isNull && Same(value, arg); break;
          case "_neq": ok &= !isNull && !Same(value, arg); break;
          case "_gt": ok &= !isNull && Order(value, arg) > 0; break;
          case "_gte": ok &= !isNull && Order(value, arg) >= 0; break;
          case "_lt": ok &= !isNull && Order(value, arg) < 0; break;
          case "_lte": ok &= !isNull && Order(value, arg) <= 0; break;
          case "_in": ok &= !isNull && Items(arg).Any(a => Same(value, a)); break;
          case "_nin": ok &= !isNull && !Items(arg).Any(a => Same(value, a)); break;
          case "_is_null": ok &= isNull == (arg.Type == JTokenType.Boolean && (bool)arg); break;
          case "_contains": ok &= !isNull && Contains(value, arg); break;
          // Operators outside this list, such as _like, _ilike, _regex or _has_key, give a
          // not-found error here, while Hasura supports them for the matching column types.
          default: throw NotFound(op.Name, "comparison_exp");
        }
      }
      return ok;
    }

    static bool IsNumber(JToken t) => t.Type == JTokenType.Integer || t.Type == JTokenType.Float;

    static bool Same(JToken a, JToken b) =>
      IsNumber(a) && IsNumber(b) ? (double)a == (double)b : JToken.DeepEquals(a, b);

    /// <summary>Numbers by value, anything else (ISO dates included) as ordinal strings.</summary>
    static int Order(JToken a, JToken b)
    {
      if (IsNumber(a) && IsNumber(b))
        return ((double)a).CompareTo((double)b);
      if (a.Type == JTokenType.Boolean && b.Type == JTokenType.Boolean)
        return ((bool)a).CompareTo((bool)b);
      return string.CompareOrdinal(a is JValue va ? Convert.ToString(va.Value, CultureInfo.InvariantCulture) : a.ToString(),
                                   b is JValue vb ? Convert.ToString(vb.Value, CultureInfo.InvariantCulture) : b.ToString());
    }

    /// <summary>jsonb containment (Postgres @>).</summary>
    static bool Contains(JToken a, JToken b)
    {
      if (a is JObject ao && b is JObject bo)
        return bo.Properties().All(p => ao.TryGetValue(p.Name, out var v) && Contains(v, p.Value));
      if (a is JArray aa && b is JArray ba)
        return ba.All(x => aa.Any(y => Contains(y, x)));
      if (a is JArray items && b is JValue)
        return items.Any(y => y is JValue && Same(y, b));
      return a is JValue && b is JValue && Same(a, b);
    }

    // ---- order_by ----

    sealed class SortKey
    {
      public Func<JObject, JToken> Value;
      public bool Descending;
    }

    IEnumerable<JObject> Sort(TableSchema table, IEnumerable<JObject> rows, JToken orderBy)
    {
      var keys = new List<SortKey>();
      foreach (var spec in Items(orderBy))
        AddSortKeys(table, spec, r => r, keys);
      return rows.OrderBy(r => r, Comparer<JObject>.Create((x, y) =>
      {
        foreach (var key in keys)
        {
          JToken a = key.Value(x), b = key.Value(y);
          bool aNull = a == null || a.Type == JTokenType.Null, bNull = b == null || b.Type == JTokenType.Null;
          int c = aNull && bNull ? 0 : aNull ? (key.Descending ? -1 : 1) : bNull ? (key.Descending ? 1 : -1)
            : (key.Descending ? -Order(a, b) : Order(a, b));
          if (c != 0)
            return c;
        }
        return 0;
      }));
    }

    /// <summary>{column: asc|desc} or {objectRelation: {...}}; as in Postgres, nulls go last ascending and first descending.</summary>
    void AddSortKeys(TableSchema table, JToken spec, Func<JObject, JObject> rowOf, List<SortKey> keys)
    {
      if (!(spec is JObject obj))
        throw new GraphQLError("expected an object for type '" + table.Name + "_order_by'");
      foreach (var p in obj.Properties())
      {
        // An array relation falls through to the column check and fails here, so ordering by an
        // array relation's aggregate, which Hasura allows, is not possible.
        if (table.Relations.TryGetValue(p.Name, out var rel) && !db.IsArray(table, rel))
        {
          var from = table;
          AddSortKeys(db.Target(table, rel), p.Value, r => { var row = rowOf(r); return row == null ? null : db.Related(from, row, rel).FirstOrDefault(); }, keys);
        }
        else if (table.Columns.Contains(p.Name))
        {
          string direction = p.Value.Type == JTokenType.String ? (string)p.Value : "";
          if (direction != "asc" && direction != "desc")
            throw new GraphQLError("unexpected value '" + p.Value + "' for enum: 'order_by'");
          string column = p.Name;
          bool descending = direction == "desc";
          keys.Add(new SortKey
          {
            Value = r => rowOf(r)?[column],
            Descending = descending,
          });
        }
        else
          throw NotFound(p.Name, table.Name + "_order_by");
      }
    }

    // ---- mutations ----

    JToken Mutation(GraphQLField field)
    {
      string name = field.Name.StringValue;
      foreach (string kind in new[] { "insert_", "update_", "delete_" })
        if (name.StartsWith(kind) && db.Schema.TryGetValue(name.Substring(kind.Length), out var table))
        {
          var rows = new List<JObject>();
          int affected = 0;
          if (kind == "insert_")
          {
            var args = Args(field, "objects", "on_conflict");
            if (!args.TryGetValue("objects", out var objects))
              throw new GraphQLError("missing required field 'objects'");
            args.TryGetValue("on_conflict", out var onConflict);
            foreach (var item in Items(objects))
            {
              var row = Insert(table, item, onConflict, ref affected);
              if (row != null)
                rows.Add(row);
            }
          }
          else
          {
            // Only _set is taken, so Hasura's other update operators, such as _inc, _append and
            // _delete_key, are rejected as unknown arguments.
            var args = kind == "update_" ? Args(field, "_set", "where") : Args(field, "where");
            if (!args.TryGetValue("where", out var where))
              throw new GraphQLError("missing required field 'where'");
            Match(table, null, where);
            rows = db.Table(table.Name).Cast<JObject>().Where(r => Match(table, r, where)).ToList();
            if (kind == "update_")
              Update(table, rows, args);
            else
              foreach (var row in rows)
                db.Table(table.Name).Remove(row);
            affected = rows.Count;
          }
          return MutationResponse(table, rows, affected, field.SelectionSet);
        }
      // The update_X_by_pk, delete_X_by_pk and insert_X_one fields that Hasura also generates
      // match no table name here and end in this error.
      throw NotFound(name, "mutation_root");
    }

    JObject MutationResponse(TableSchema table, List<JObject> rows, int affected, GraphQLSelectionSet set)
    {
      var result = new JObject();
      foreach (var field in Fields(set))
      {
        string name = field.Name.StringValue;
        if (name == "affected_rows")
          result[Key(field)] = affected;
        else if (name == "returning")
        {
          Project(table, null, field.SelectionSet);
          result[Key(field)] = new JArray(rows.Select(r => Project(table, r, field.SelectionSet)));
        }
        else
          throw NotFound(name, table.Name + "_mutation_response");
      }
      return result;
    }

    /// <summary>
    /// Inserts one object with its nested rows (rel: {data: {...}} for an object relation, inserted
    /// first; rel: {data: [...]} for an array relation, inserted after). Absent columns get the
    /// table's defaults. The key is always id: a new uuid when absent, an error when null, as in
    /// Postgres. Returns the row, or null when on_conflict left an existing row alone.
    /// </summary>
    JObject Insert(TableSchema table, JToken item, JToken onConflict, ref int affected)
    {
      if (!(item is JObject input))
        throw new GraphQLError("expected an object for type '" + table.Name + "_insert_input'");
      var row = new JObject();
      var children = new List<(Relation, JToken)>();
      foreach (var p in input.Properties())
      {
        if (table.Relations.TryGetValue(p.Name, out var rel))
        {
          if (rel.Path != null || !(p.Value is JObject nested) || nested["data"] == null)
            throw new GraphQLError("expected {data: ...} for the relation '" + p.Name + "' of '" + table.Name + "_insert_input'");
          if (rel.Kind == "array")
            children.Add((rel, nested["data"]));
          else
          {
            var parent = Insert(db.Schema[rel.Table], nested["data"], nested["on_conflict"], ref affected)
              ?? throw new GraphQLError("the nested object '" + p.Name + "' was not inserted");
            row[rel.Local] = parent[rel.Remote]?.DeepClone();
          }
        }
        else if (table.Columns.Contains(p.Name))
          row[p.Name] = p.Value.DeepClone();
        else
          throw NotFound(p.Name, table.Name + "_insert_input");
      }
      foreach (var d in table.Defaults.Properties())
        if (row[d.Name] == null)
          row[d.Name] = Database.Evaluate(d.Value);
      if (row["id"] == null)
        row["id"] = Guid.NewGuid().ToString();
      else if (row["id"].Type == JTokenType.Null)
        throw NotNull();

      var rows = db.Table(table.Name);
      var existing = row["id"] == null ? null : rows.Cast<JObject>().FirstOrDefault(r => JToken.DeepEquals(r["id"], row["id"]));
      if (existing == null)
        rows.Add(row);
      else
      {
        if (onConflict == null || onConflict.Type == JTokenType.Null)
          throw new GraphQLError("Uniqueness violation. duplicate key value violates unique constraint \"" + table.Name + "_pkey\"", "constraint-violation");
        // Only the primary-key constraint is accepted, named table_pkey and keyed on id, whereas
        // Hasura lists every unique constraint of the table in this enum.
        if ((string)onConflict["constraint"] != table.Name + "_pkey")
          throw new GraphQLError("unexpected value '" + onConflict["constraint"] + "' for enum: '" + table.Name + "_constraint'");
        var columns = onConflict["update_columns"] == null ? new JToken[0] : Items(onConflict["update_columns"]).ToArray();
        var where = onConflict["where"];
        if (where != null)
          Match(table, null, where);
        if (columns.Length == 0 || (where != null && !Match(table, existing, where)))
          return null;
        foreach (string column in columns.Select(c => (string)c))
        {
          if (!table.Columns.Contains(column))
            throw new GraphQLError("unexpected value '" + column + "' for enum: '" + table.Name + "_update_column'");
          existing[column] = row[column]?.DeepClone() ?? JValue.CreateNull();
        }
        Touch(table, existing);
        row = existing;
      }
      affected++;

      foreach (var (rel, data) in children)
        foreach (var child in Items(data))
        {
          if (!(child is JObject childRow))
            throw new GraphQLError("expected an object for type '" + rel.Table + "_insert_input'");
          childRow[rel.Remote] = row[rel.Local]?.DeepClone();
          Insert(db.Schema[rel.Table], childRow, null, ref affected);
        }
      return row;
    }

    void Update(TableSchema table, List<JObject> rows, Dictionary<string, JToken> args)
    {
      var set = args.TryGetValue("_set", out var s) ? s as JObject ?? throw new GraphQLError("expected an object for '_set'") : new JObject();
      foreach (var p in set.Properties())
        if (!table.Columns.Contains(p.Name))
          throw NotFound(p.Name, table.Name + "_set_input");
      if (set["id"]?.Type == JTokenType.Null && rows.Count > 0)
        throw NotNull();
      // If _set gives id a value another row already holds, the stub applies it without a
      // uniqueness check, where Postgres would refuse the update.
      foreach (var row in rows)
      {
        foreach (var p in set.Properties())
          row[p.Name] = p.Value.DeepClone();
        if (set.Count > 0)
          Touch(table, row);
      }
    }

    /// <summary>Sets the columns the schema's on_update names (such as updated_at: now()).</summary>
    static void Touch(TableSchema table, JObject row)
    {
      foreach (var p in table.OnUpdate.Properties())
        row[p.Name] = Database.Evaluate(p.Value);
    }
  }
}
