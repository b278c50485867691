/*
 * Builds GraphQL query and mutation text by reflecting over the public fields that carry
 * GraphQLAttribute, posts it to WebURIs.HasuraUri with the stored bearer token, and turns the
 * reply into ParsedJson or a typed array. The public Query, Insert, Upsert, Update and Delete
 * methods each get their text from a Write helper. Selection sets are built recursively by
 * ComplexQuery, ComplexBodyQuery and ArrayQuery. Values are built by ComplexMutation,
 * ComplexBodyMutation, ArrayMutation and Primitive. A preset filters fields: with no preset every
 * attributed field is used, otherwise only fields whose attribute lists that preset. Nested types
 * use the field's InternalPreset instead. Type names come from GraphQLClassAttribute or else the
 * CLR name, and collections are handled as their element type.
 */
using RSG;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Veldador.Web.GQL
{
  public static class GraphQL
  {
    /// <summary>
    /// Only Query and InsertUpsert check this flag before sending.
    /// </summary>
    public static bool PrintRequest = false;

    /// <summary>
    /// T must have a GraphQLClassAttribute
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="args"></param>
    /// <returns></returns>
    public static Promise<T[]> Query<T>(object args = null, string preset = null)
    {
      Promise<T[]> pQuery = new Promise<T[]>();

      String request = "query { " + WriteQuery<T>(args, preset) + "}";
      if (PrintRequest)
        Debug.Log(request);

      Send(request)
      .Then((response) =>
      {
        try
        {
          // The result is read at data.<type name> and converted to T[]. For a class marked
          // [GraphQLClass("foo")] the request is "query { foo{...}}" and the rows are read from
          // data.foo. A conversion failure rejects with the exception text followed by the raw
          // response.
          pQuery.Resolve((T[])(new ParsedJson(response)["data." + GetTypeName(typeof(T))]).ToObject(typeof(T[]), false));
        }
        catch (Exception ex)
        {
          pQuery.Reject(new Exception(ex + "\n" + response));
        }
      })
      .Catch((err) => pQuery.Reject(err));

      return pQuery;
    }

    public static Promise<ParsedJson> Insert(object obj, object args = null, string preset = null, string returningPreset = null)
    {
      // Args are optional here but required by position in Upsert. Both go through InsertUpsert.
      return InsertUpsert("in", obj, args, preset, returningPreset);
    }

    public static Promise<ParsedJson> Upsert(object obj, object args, string preset = null, string returningPreset = null)
    {
      return InsertUpsert("up", obj, args, preset, returningPreset);
    }


    static private Promise<ParsedJson> InsertUpsert(string inOrUp, object obj, object args, string preset = null, string returningPreset = null)
    {
      // Any mode other than "up" is normalized to "in".
      if (inOrUp != "up")
        inOrUp = "in";

      Promise<ParsedJson> pInsert = new Promise<ParsedJson>();

      string request = "mutation { " + WriteInsertUpsert(inOrUp, args, obj, preset, returningPreset) + "}";
      if (PrintRequest)
        Debug.Log(request);
      Send(request)
      .Then((response) =>
      {
        ParsedJson r = new ParsedJson(response);
        // A GraphQL error can arrive in a successful HTTP reply that has no data member, so that
        // case is rejected with the full response text.
        if (r["data"] == null)
        {
          pInsert.Reject(new Exception(response));
        }
        else
          pInsert.Resolve(r["data"]);
      })
      .Catch((err) => pInsert.Reject(err));

      return pInsert;
    }

    public static Promise<ParsedJson> Update(object obj, object args, string preset = null, string returningPreset = null)
    {
      Promise<ParsedJson> pUpdate = new Promise<ParsedJson>();

      Send("mutation { " + WriteUpdate(args, obj, preset, returningPreset) + "}")
      .Then((response) =>
      {
        // Resolves with the data member as it is, without the null check that InsertUpsert makes.
        pUpdate.Resolve(new ParsedJson(response)["data"]);
      })
      .Catch((err) => pUpdate.Reject(err));

      return pUpdate;
    }

    public static Promise<ParsedJson> Delete<T>(object args, string preset = null, string returningPreset = null)
    {
      Promise<ParsedJson> pDel = new Promise<ParsedJson>();

      Send("mutation { " + WriteDelete<T>(args, preset, returningPreset) + "}")
      .Then((response) =>
      {
        pDel.Resolve(new ParsedJson(response)["data"]);
      })
      .Catch((err) => pDel.Reject(err));

      return pDel;
    }


    static private Promise<string> Send(string request)
    {
      // The query becomes a JSON string value, so backslashes are escaped first and then quotes
      // and control characters. For example, x : "a" becomes x : \"a\" inside {"query":"..."}.
      string body = "{\"query\":\"" + request.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"}";
      var reqParams = new Proyecto26.RequestHelper()
      {
        Uri = WebURIs.HasuraUri,
        Method = "GET",
        Headers = new Dictionary<string, string>()
        {
          { "Authorization", "Bearer " + PlayerPrefs.GetString("token") },
        },
        ContentType = "application/json",
        BodyString = body
      };

      Promise<string> promise = new Promise<string>();
      Proyecto26.RestClient.Post(reqParams)
      .Then((response) =>
      {
        promise.Resolve(response.Text);
      })
      .Catch((error) =>
      {
        promise.Reject(error);
      });

      return promise;
    }

    static private string WriteQuery<T>(object args = null, string preset = null)
    {
      Type type = typeof(T);

      // A collection is queried as its item type: with no field, ArrayQuery has no type to read.
      if (type.IsArray || (typeof(System.Collections.IList).IsAssignableFrom(type)))
        type = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

      // Args go in parentheses after the type name. For example, GraphQLArgs.WhereId("7") gives
      // foo(where:{id:{_eq:"7"}}){...}.
      return ComplexQuery(type, args : args, preset : preset);
    }

    static private string WriteInsertUpsert(string inOrUp, object args, object obj, string preset = null, string returningPreset = null)
    {
      if (obj == null) return "";
      Type type = obj.GetType();

      // A primitive or string gives null, which the caller's concatenation turns into an empty
      // mutation body.
      if (type.IsPrimitive || type == typeof(string))
      {
        return null;
      }

      string str = "";
      str += "insert_" + GetTypeName(type) + " ( ";
      // A single object is wrapped in a one-element array of its own type, so ArrayMutation
      // handles one object and many the same way: objects : [ { ... } ].
      if (!type.IsArray && !(typeof(System.Collections.IList).IsAssignableFrom(type)))
      {
        var _obj = System.Array.CreateInstance(type, 1);
        _obj.SetValue(obj, 0);
        obj = _obj;
      }
      else // A collection's on_conflict and returning are those of its item type.
        type = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
      // With a null field, ArrayMutation writes each item as " { ... }," and TrimEnd drops the
      // final comma.
      str += "objects : [ " + ArrayMutation(null, obj, "", preset).TrimEnd(',') + " ]";
      // The conflict preset is the insert preset plus "_conflict". For example, "edit" selects
      // fields tagged "edit_conflict", and a null preset gives "_conflict".
      str += OnConflict(type, args, preset + "_conflict");
      str += " ) { affected_rows returning ";
      // An empty typeName makes ComplexQuery write an unnamed "{...}", which is the returning
      // selection.
      str += ComplexQuery(type, null, "", returningPreset);
      str += " } ";
      return str;
    }

    static private string WriteUpdate(object args, object obj, string preset = null, string returningPreset = null)
    {
      if (obj == null) return "";
      Type type = obj.GetType();

      if (type.IsPrimitive || type == typeof(string))
      {
        return null;
      }

      string str = "";
      str += "update_" + GetTypeName(type) + " ( ";
      // Only the first item of a collection is set, and an empty collection gives no mutation
      // text. The type name above was already taken from the collection type, which GetTypeName
      // unwraps.
      obj = GetFirstItem(obj);
      if (obj == null)
        return "";
      str += "_set : " + ComplexMutation(obj, "", preset : preset);
      if (args != null)
        str += ", " + GraphQLArgs.ToString(args);
      str += " ) { affected_rows returning ";
      // The returning selection is built from the item's runtime type, not the collection's.
      str += ComplexQuery(obj.GetType(), null, "", returningPreset);
      str += " } ";
      return str;
    }

    static private string WriteDelete<T>(object args, string preset = null, string returningPreset = null)
    {
      Type type = typeof(T);
      // As for a query, a collection's returning is that of its item type.
      if (type.IsArray || (typeof(System.Collections.IList).IsAssignableFrom(type)))
        type = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

      if (type.IsPrimitive || type == typeof(string))
      {
        return null;
      }

      string str = "";
      str += "delete_" + GetTypeName(type) + " ( ";
      if (args != null)
        str += "," + GraphQLArgs.ToString(args) + " ";
      str += " ) { affected_rows returning ";
      str += ComplexQuery(type, null, "", returningPreset);
      str += " } ";
      return str;

    }

    /// <summary>
    /// Returns element 0 of an array or IList, null when it is empty, and any other object
    /// unchanged.
    /// </summary>
    static private object GetFirstItem(object obj)
    {
      var type = obj.GetType();

      if (type.IsArray)
      {
        if ((obj as Array).Length == 0)
          return null;
        return (obj as Array).GetValue(0);
      }

      if (typeof(System.Collections.IList).IsAssignableFrom(type))
      {
        if ((obj as System.Collections.IList).Count == 0)
          return null;
        return (obj as System.Collections.IList)[0];
      }

      return obj;
    }

    /// <summary>
    /// Writes "name: value, ". Strings are quoted and escaped unless jsonB is set, in which case
    /// the raw text is inserted so it can carry an object literal. Under a culture that prints 1,5
    /// for a float or double, the comma becomes a point: 1.5. Bools are written in lower case, and
    /// null gives "name: null, ".
    /// </summary>
    static private string Primitive(string fieldName, object value, bool jsonB = false)
    {
      string valueStr = "";

      if (value != null)
      {
        if (value.GetType() == typeof(string))
        {
          if (jsonB)
            valueStr = ": " + value + ",";
          else
            valueStr = ": \"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\",";
        }
        else if (value.GetType() == typeof(float) || value.GetType() == typeof(double))
          valueStr = ": " + value.ToString().Replace(',', '.') + ",";
        else
          valueStr = ": " + (value is bool ? value.ToString().ToLower() : value) + ",";
      }
      else
        valueStr = ": null,";

      return fieldName + valueStr + " ";
    }

    static private string ArrayQuery(FieldInfo field, object args = null, string preset = null)
    {
      string obj = "";
      string fieldName = "";
      if (field != null)
        fieldName = GetFieldName(field);

      Type fType;
      // The element type comes from the array element or the first generic argument. Primitive or
      // string elements are selected by field name alone, and object elements get a nested
      // selection named after the field.
      if (field.FieldType.IsArray)
        fType = field.FieldType.GetElementType();
      else
        fType = field.FieldType.GetGenericArguments()[0];

      if (fType.IsPrimitive || fType == typeof(string))
      {
        obj = fieldName + " ";
      }
      else
      {
        obj += ComplexQuery(fType, args, fieldName, preset);
      }

      return obj;
    }

    /// <summary>
    /// Writes the items of a collection, each followed by a comma, with the last one trimmed. When
    /// field is null, obj is the collection itself and each item becomes " { ... }". A
    /// primitive-element field is written as name : "{ 1, 2 }", and an object-element field as
    /// name : { data : [ ... ] }. A null collection yields "".
    /// </summary>
    static private string ArrayMutation(FieldInfo field, object obj, string fieldName = null, string preset = null)
    {
      if (obj == null) return "";
      Type fType = null;
      if (field == null)
      {
        var type = obj.GetType();
        if (type.IsArray)
          fType = type.GetElementType();
        else
          fType = type.GetGenericArguments()[0];
      }
      else if (field.FieldType.IsArray)
        fType = field.FieldType.GetElementType();
      else
        fType = field.FieldType.GetGenericArguments()[0];

      String br = "";
      if (field != null)
      {
        // Primitive elements are written inside a quoted brace literal. An int field tags holding
        // 1 and 2 gives tags : "{  1, 2 }",.
        if (fType.IsPrimitive || fType == typeof(string))
        {
          fieldName = GetFieldName(field) + " : \"{ ";
          br = " }\"";
        }
        else
        {
          fieldName = GetFieldName(field) + " : { data : [ ";
          br = " ] }";
        }
      }

      System.Collections.IEnumerable arr = null;
      if (field != null)
        arr = (System.Collections.IEnumerable)field.GetValue(obj);
      else //the field is the object itself
        arr = (System.Collections.IEnumerable)obj;

      string objStr = fieldName;
      if (arr == null)
        return "";
      foreach (var item in arr)
      {
        if (fType.IsPrimitive || fType == typeof(string))
        {
          // Only float items get the comma-to-point replacement.
          if (item.GetType() == typeof(float))
            objStr += " " + ((float)item).ToString().Replace(',', '.') + ",";
          else
            objStr += " " + item + ",";
        }
        else
        {
          if (fieldName == "")
            objStr += " " + ComplexMutation(item, "", preset : preset) + ",";
          else
            objStr += " " + ComplexMutation(item, "", preset : preset) + ",";
        }
      }

      // Removes the last item's comma, then appends the closer and a trailing comma that the
      // callers trim or keep as a separator.
      if (objStr.Length > 0 && objStr[objStr.Length - 1] == ',')
        objStr = objStr.Substring(0, objStr.Length - 1);
      objStr += br + ",";
      return objStr;
    }

    private static string ComplexQuery(Type type, object args = null, string typeName = null, string preset = null)
    {
      // A null typeName falls back to the type's GraphQL name, while "" leaves the selection
      // unnamed.
      if (typeName == null)
        typeName = GetTypeName(type);
      string argsStr = "";
      if (args != null)
        argsStr = "(" + GraphQLArgs.ToString(args) + ")";
      return typeName + argsStr + "{" + ComplexBodyQuery(type, null, typeName, preset) + "}";
    }

    private static string ComplexBodyQuery(Type type, object args, string typeName, string preset)
    {
      string str = "";

      // GetFields returns only public fields. Any field without GraphQLAttribute gets a null name
      // and is skipped.
      foreach (FieldInfo field in type.GetFields())
      {
        GraphQLAttribute attr;
        string fieldName = GetFieldName(field, out attr);

        // A non-null fieldName implies that attr is non-null, so MatchPreset and
        // attr.InternalPreset are safe to use here.
        if (fieldName != null && MatchPreset(attr, preset))
        {
          if (field.FieldType.IsPrimitive || field.FieldType == typeof(string))
          {
            str += fieldName + " ";
          }
          else if (field.FieldType.IsArray || (typeof(System.Collections.IList).IsAssignableFrom(field.FieldType)))
          {
            // Collections and nested objects switch to the field's InternalPreset. A null
            // InternalPreset selects every attributed field of the nested type.
            str += ArrayQuery(field, preset : attr.InternalPreset);
          }
          else
          {
            str += ComplexQuery(field.FieldType, typeName : fieldName, preset : attr.InternalPreset);
          }
        }
      }
      return str;
    }

    private static string ComplexBodyMutation(object obj, string preset)
    {
      if (obj == null) return "";
      Type type = obj.GetType();

      string str = "";
      foreach (FieldInfo field in type.GetFields())
      {
        GraphQLAttribute attr;
        string fieldName = GetFieldName(field, out attr);

        if (fieldName != null && MatchPreset(attr, preset))
        {
          object fObj = (obj != null) ? field.GetValue(obj) : null;

          if (field.FieldType.IsPrimitive || field.FieldType == typeof(string))
          {
            str += Primitive(fieldName, fObj, attr.Jsonb);
          }
          else if (field.FieldType.IsArray || (typeof(System.Collections.IList).IsAssignableFrom(field.FieldType)))
          {
            // ArrayMutation receives the parent object and reads the field's value itself.
            str += ArrayMutation(field, obj, fieldName, attr.InternalPreset);
          }
          else
          {
            // A nested object is written in nested-insert form: name : { data : { ... } }.
            str += ComplexMutation(fObj, typeName : fieldName, attr.InternalPreset);
          }
        }
      }

      // TrimEnd with an empty character array removes trailing whitespace. This makes the comma
      // left by Primitive's ", " the last character, so the next check can remove it.
      str = str.TrimEnd(new char[] { });

      if (str.Length > 0 && str[str.Length - 1] == ',')
        str = str.Substring(0, str.Length - 1);
      return str;
    }

    private static string ComplexMutation(object obj, string typeName = null, string preset = null)
    {
      if (obj == null) return "";
      Type type = obj.GetType();

      string str = "";
      // An empty typeName marks an array item, written as a bare { ... }. Other objects are
      // written as name : { data : { ... } }, and the closing line below adds the extra brace only
      // for those.
      if (typeName == "") //Array
        str = " { ";
      else
      {
        if (typeName == null)
          typeName = GetTypeName(type);

        str += typeName + " : { data : { ";
      }

      str += ComplexBodyMutation(obj, preset);
      str += (typeName != "" ? " }" : "") + " } ";

      return str;
    }

    private static string OnConflict(Type type, object args, string preset)
    {
      var fields = type.GetFields();

      string str = "";

      //Si obj a un primary key on_conflict
      foreach (FieldInfo field in fields)
        if (GetOnConflictAttribute(field) != null)
        {
          // The constraint is always <type name>_pkey, once any field carries
          // GraphQLOnConflictAttribute.
          str = ",on_conflict:{constraint:" + GetTypeName(type) + "_pkey";
          break;
        }
      if (string.IsNullOrWhiteSpace(str))
        return "";

      str += ",update_columns:[";
      //Alors on met à jour uniquement les champs d'attribut GraphQLAttribute
      for (int i = 0; i < fields.Length; i++)
      {
        GraphQLAttribute attr = GetGraphQLAttribute(fields[i]);
        if (attr != null && MatchPreset(attr, preset))
        {
          if (string.IsNullOrWhiteSpace(attr.Name))
            str += fields[i].Name + " ";
          else
            str += attr.Name + " ";
        }
      }
      str += "]";
      if (args != null)
        str += "," + GraphQLArgs.ToString(args);
      str += "}";
      return str;
    }

    /// <summary>
    /// Unwraps arrays and lists to their element type. Returns the first GraphQLClassAttribute's
    /// Name, or else the CLR type name.
    /// </summary>
    public static string GetTypeName(Type type)
    {
      if (type.IsArray)
        type = type.GetElementType();
      else if (typeof(System.Collections.IList).IsAssignableFrom(type))
        type = type.GetGenericArguments()[0];

      var attrArray = type.GetCustomAttributes(true);
      for (int i = 0; i < attrArray.Length; i++)
      {
        if (attrArray[i] is GraphQLClassAttribute)
          return (attrArray[i] as GraphQLClassAttribute).Name;
      }

      return type.Name;
    }

    private static string GetFieldName(FieldInfo field)
    {
      GraphQLAttribute attr;
      return GetFieldName(field, out attr);
    }

    /// <summary>
    /// Returns the attribute's Name when it is not blank and the field name otherwise. It returns
    /// null for an unattributed field, which leaves that field out of every request.
    /// </summary>
    private static string GetFieldName(FieldInfo field, out GraphQLAttribute attr)
    {
      attr = GetGraphQLAttribute(field);
      if (attr == null)
        return null;

      if (string.IsNullOrWhiteSpace(attr.Name) == false)
        return attr.Name;

      return field.Name;
    }

    public static GraphQLAttribute GetGraphQLAttribute(FieldInfo field)
    {
      if (field == null)
        return null;

      var attrArray = field.GetCustomAttributes(true);
      for (int i = 0; i < attrArray.Length; i++)
      {
        if (attrArray[i] is GraphQLAttribute)
          return attrArray[i] as GraphQLAttribute;
      }

      return null;
    }

    private static GraphQLOnConflictAttribute GetOnConflictAttribute(FieldInfo field)
    {
      if (field == null)
        return null;

      var attrArray = field.GetCustomAttributes(true);
      for (int i = 0; i < attrArray.Length; i++)
      {
        if (attrArray[i] is GraphQLOnConflictAttribute)
          return attrArray[i] as GraphQLOnConflictAttribute;
      }

      return null;
    }

    /// <summary>
    /// A blank preset matches every field. Otherwise the attribute's Preset is split on '|' and
    /// compared exactly, so "a|b" matches "a" or "b". An attribute with no Preset never matches a
    /// given preset.
    /// </summary>
    private static bool MatchPreset(GraphQLAttribute attr, string preset)
    {
      if (string.IsNullOrWhiteSpace(preset))
        return true;

      if (string.IsNullOrWhiteSpace(attr.Preset))
        return false;

      foreach (var p in attr.Preset.Split(new char[] { '|' }))
      {
        if (p == preset)
          return true;
      }
      return false;
    }

  }
}
