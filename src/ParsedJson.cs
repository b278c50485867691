/*
 * Parses a JSON-like string into a tree of ParsedJson nodes and maps that tree onto C# objects or
 * back to text. The constructor calls Parse, which picks the node kind from the first and last
 * characters or by trying int, float and bool parses. Objects and arrays pass their inner text to
 * ParseSubObject, which repeatedly splits off one member with GetKeysContent and parses it as a
 * child node. Indexers read children by position or by dotted path. ToObject builds a requested
 * type by reflection, matching public fields by name or by a GraphQL attribute name, and ToString
 * renders a compact form or an indented, type-tagged form.
 */
using System.Collections.Generic;
using UnityEngine;
using Veldador.Web.GQL;
using System.Reflection;
using System;
using System.Collections;
using System.Globalization;

public class ParsedJson
{
    //
    // Creation
    //
    Dictionary<string, ParsedJson> dictionary = new Dictionary<string, ParsedJson>();
    List<ParsedJson> array = new List<ParsedJson>();
    public string stringValue;
    /// <summary>
    /// int.MinValue marks "no int". ToObject checks it to decide whether a float request can fall
    /// back to the int.
    /// </summary>
    public int intValue = int.MinValue;
    /// <summary>
    /// float.MinValue marks "no float". An int parse overwrites it with the int's value.
    /// </summary>
    public float floatValue = float.MinValue;
    public bool boolValue;
    /// <summary>
    /// Stays None for blank input, and array parsing relies on that to drop empty items.
    /// </summary>
    ValueType type;
    enum ValueType
    {
        None,
        Int,
        Float,
        String,
        Bool,
        Object,
        Array
    }
    /// <summary>
    /// Returns a copy, so changing the list leaves the node's keys untouched.
    /// </summary>
    public List<string> Keys
    {
        get { return new List<string>(dictionary.Keys); }
    }
    public int Count
    {
        get
        {
            if (type == ValueType.Array)
                return array.Count;
            else if (type == ValueType.Object)
                return dictionary.Count;
            // Scalar and None nodes report -1 rather than 0.
            return -1;
        }
    }

    public ParsedJson(string json)
    {
        Parse(json);
    }

    public ParsedJson this[int i]
    {
        get
        {
            // An index past the end, or a node that is not an array, gives null.
            if (type == ValueType.Array && array.Count > i)
                return array[i];
            else
                return null;
        }
        set
        {
            // Setting replaces an existing item or appends when i equals Count. Any larger index
            // is ignored, as is any node that is not an array.
            if (type != ValueType.Array)
                return;
            if (array.Count > i)
                array[i] = value;
            else if (array.Count == i)
                array.Add(value);
        }
    }
    public ParsedJson this[string key]
    {
        get
        {
            if (type == ValueType.Object)
            {
                // Splits on the first dot only, so "a.b.c" looks up "a" and passes "b.c" down
                // recursively. When the head exists, a literal key containing a dot is never
                // checked.
                var splits = key.Split(new char[] { '.' }, 2);
                if (splits.Length > 1 && dictionary.ContainsKey(splits[0]))
                    return dictionary[splits[0]][splits[1]];
                else if (dictionary.ContainsKey(key))
                    return dictionary[key];
                return null;
            }
            if (type == ValueType.Array)
            {
                var splits = key.Split(new char[] { '.' }, 2);
                int index;

                // In arrays the path head must be a numeric index: for "1.name", item 1 is asked
                // for "name".
                if (splits.Length > 1 && int.TryParse(splits[0], out index) && array.Count > index)
                    return array[index][splits[1]];
                else if (int.TryParse(key, out index) && array.Count > index)
                    return array[index];
                return null;
            }
            return null;
        }
        set
        {
            // Only replaces values under keys that already exist, descending by dotted path like
            // the getter. It never adds a key, and array or scalar nodes ignore it.
            if (type == ValueType.Object)
            {
                var splits = key.Split(new char[] { '.' }, 2);
                if (splits.Length > 1 && dictionary.ContainsKey(splits[0]))
                    dictionary[splits[0]][splits[1]] = value;
                if (dictionary.ContainsKey(key))
                    dictionary[key] = value;
                return;
            }
        }
    }
    /// <summary>
    /// Unlike Count, this is -1 for objects too.
    /// </summary>
    public int Length
    {
        get
        {
            if (type == ValueType.Array)
                return array.Count;
            else
                return -1;
        }
    }
    public bool IsNone
    {
        get { return type == ValueType.None; }
    }

    //
    // To CSharp Object
    //
    public object ToObject(Type U, bool jsonB = false)
    {

        // jsonB returns the node's compact text instead of converting it, whatever U is.
        if (jsonB)
        {
            return this.ToString(false); // get as string
        }

        if (U == typeof(int))
        {
            // Only an Int node converts; anything else, including a float such as 2.0, yields
            // int.MinValue.
            if (type != ValueType.Int)
                return int.MinValue;
            else
                return intValue;
        }
        else if (U == typeof(float))
        {
            // Both markers survive only on object, array and empty nodes or through the public
            // fields, so this fallback covers an intValue set without a floatValue.
            if (floatValue == float.MinValue && intValue != int.MinValue)
                return (float)intValue;
            else
                return floatValue;
        }
        else if (U == typeof(bool))
        {
            return boolValue;
        }
        else if (U == typeof(string))
        {
            // There is no type check here: numbers, bools, objects and arrays never set
            // stringValue, so they give null.
            return stringValue;
        }
        else if (U.IsArray)
        {
            // Arrays and lists convert each element recursively with the element type.
            return ParseArray(U);
        }
        else if (typeof(IList).IsAssignableFrom(U))
        {
            return ParseList(U);
        }
        else
        {
            return this.ParseComplexObject(U);
        }
    }

    Array ParseArray(Type U)
    {
        System.Type itemType = U.GetElementType();
        // Items are gathered into a List of the element type and copied into an array of that
        // type, so the result is, for example, int[] rather than object[].
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));

        for (int i = 0; i < array.Count; i++)
        {
            list.Add(array[i].ToObject(itemType));
        }
        Array destinationArray = Array.CreateInstance(itemType, list.Count);
        list.CopyTo(destinationArray, 0);
        return destinationArray;
    }
    IList ParseList(Type U)
    {
        // Takes the first generic argument, so U must be generic, such as List<int>. The result is
        // always a new List of that item type, not an instance of U.
        System.Type itemType = U.GetGenericArguments()[0];
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        for (int i = 0; i < array.Count; i++)
        {
            list.Add(array[i].ToObject(itemType));
        }
        return list;
    }
    object ParseComplexObject(Type U)
    {

        object obj;
        FieldInfo[] infos;


        // CreateInstance needs a public parameterless constructor. GetFields returns public fields
        // only, so properties are never filled.
        obj = Activator.CreateInstance(U);
        infos = U.GetFields();

        for (int i = 0; i < infos.Length; i++)
        {
            string key;
            // The attribute's name wins when it is not blank; otherwise the field name is the JSON
            // key.
            GraphQLAttribute gqlAttr = GraphQL.GetGraphQLAttribute(infos[i]);
            if (gqlAttr != null && !string.IsNullOrWhiteSpace(gqlAttr.Name))
            {
                key = gqlAttr.Name;
            }
            else
            {
                key = infos[i].Name;
            }


            // Fields without a matching key keep whatever the constructor gave them.
            if (dictionary.ContainsKey(key))
            {
                // A Jsonb attribute makes the field receive the member's compact text instead of a
                // converted value.
                infos[i].SetValue(obj, dictionary[key].ToObject(infos[i].FieldType, gqlAttr != null && gqlAttr.Jsonb));
            }
        }
        return obj;
    }

    void Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return;

        json = json.Trim();

        // Only the outer characters decide the kind, and they are stripped before the inner text
        // is parsed.
        if (json[0] == '{' && json[json.Length - 1] == '}')
        {
            // type must be set before ParseSubObject, because that method chooses object or array
            // handling from it.
            type = ValueType.Object;
            ParseSubObject(json.Substring(1, json.Length - 2));
        }
        else if (json[0] == '[' && json[json.Length - 1] == ']')
        {
            type = ValueType.Array;
            ParseSubObject(json.Substring(1, json.Length - 2));
        }
        else if (json[0] == '"' && json[json.Length - 1] == '"')
        {
            type = ValueType.String;
            // Quotes are stripped without unescaping, so a sequence such as \n stays as two
            // characters.
            stringValue = json.Substring(1, json.Length - 2);
        }
        else if (json[0] == '\'' && json[json.Length - 1] == '\'')
        {
            type = ValueType.String;
            stringValue = json.Substring(1, json.Length - 2);
        }
        else if (int.TryParse(json, out intValue))
        {
            // A failed int.TryParse writes 0 into intValue, and float.TryParse likewise zeroes
            // floatValue. A node that reaches a later branch therefore loses the MinValue markers:
            // "1.5" ends with intValue 0 and floatValue 1.5.
            type = ValueType.Int;
            floatValue = intValue;
        }
        else if (float.TryParse(json, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
        {
            // Invariant culture makes "1.5" parse the same way under any system locale.
            type = ValueType.Float;
        }
        else if (bool.TryParse(json, out boolValue))
        {
            type = ValueType.Bool;
        }
        else
        {
            // Any other bare text, such as an unquoted word, becomes a String node. The literal
            // null becomes a String node whose stringValue stays null.
            if (json != "null")
                stringValue = json;
            type = ValueType.String;
        }
    }
    void ParseSubObject(string innerJson)
    {

        // Empty braces or brackets leave a container with no children.
        if (string.IsNullOrWhiteSpace(innerJson))
            return;
        string rest;
        do
        {
            // Each pass consumes one member and continues with the text after its comma. The loop
            // ends when rest is blank, or null after an error.
            if (type == ValueType.Object)
                ParseSingleObject(innerJson, out rest);
            else if (type == ValueType.Array)
                ParseSingleItem(innerJson, out rest);
            else
            {
                Debug.LogError("Failed to parse a complex object. json : " + innerJson.Substring(0, 30));
                return;
            }

            innerJson = rest;
        } while (!string.IsNullOrWhiteSpace(rest));
    }
    void ParseSingleObject(string json, out string rest)
    {
        var splits = ParseKey(json);
        // On a malformed key, rest is null, so ParseSubObject stops and the remaining members of
        // this object are dropped.
        if (splits == null || splits.Length < 2)
        {
            Debug.LogError("Failed to parse an object's field. json : " + json.Substring(0, Mathf.Min(30, json.Length)));
            rest = null;
            return;
        }

        var key = splits[0];
        var content = GetKeysContent(splits[1], out rest);

        // A duplicate key keeps the first value and abandons every later member of this object.
        if (dictionary.ContainsKey(key))
        {
            Debug.Log("Key already exists : " + key + ". json : " + json.Substring(0, Mathf.Min(30, json.Length)));
            rest = null;
            return;
        }
        // Trimming matters for unquoted keys, which collect the spaces before the colon: `id : 5`
        // reads as "id ".
        dictionary.Add(key.Trim(new char[] { ' ' }), new ParsedJson(content));
    }
    /// <summary>
    /// Returns the key and the text after its colon. For ` "id" : 5`, leading whitespace is
    /// skipped, the quotes open and close "id", the second loop consumes " :", and the result is
    /// ["id", " 5"].
    /// </summary>
    string[] ParseKey(string innerJson)
    {
        string key = "";
        bool isKeyNamTypedYet = false;
        bool isKeyTerminated = false;
        int nextIndex = 0;

        for (nextIndex = 0; nextIndex < innerJson.Length; nextIndex++)
        {
            if (isKeyNamTypedYet || !char.IsWhiteSpace(innerJson[nextIndex]))
            {
                if (innerJson[nextIndex] != '"')
                {
                    if (innerJson[nextIndex] == ':')
                    {
                        if (isKeyNamTypedYet)
                        {
                            isKeyTerminated = true;
                            // Steps back so the increment below leaves nextIndex on this colon,
                            // letting the second loop consume it just as it does for quoted keys.
                            nextIndex--;
                        }
                        else
                        {
                            // A colon before any key character means the key is missing.
                            Debug.Log("Failed to read the key. Acharacter was met before opening double cote. json : " + innerJson.Substring(0, Mathf.Min(30, innerJson.Length)));
                            return null;
                        }
                    }
                    else
                    {
                        if (!isKeyNamTypedYet)
                        {
                            isKeyNamTypedYet = true;
                        }
                        key += innerJson[nextIndex];
                    }
                }
                else
                {
                    if (!isKeyNamTypedYet)
                        isKeyNamTypedYet = true;
                    else
                        isKeyTerminated = true;
                }

            }

            if (isKeyTerminated)
            {
                nextIndex++;
                break;
            }
        }

        bool isParseTerminated = false;
        // Only whitespace may sit between the key's end and the colon. If the text ends first, the
        // value part is empty rather than an error.
        while (!isParseTerminated && nextIndex < innerJson.Length)
        {
            if (!char.IsWhiteSpace(innerJson[nextIndex]))
            {
                if (innerJson[nextIndex] == ':')
                    isParseTerminated = true;
                else
                {
                    Debug.Log("Failed to parse an object's field. An unwanted character was met before the ':'. json : " + innerJson.Substring(0, Mathf.Min(30, innerJson.Length)));
                    return null;
                }
            }
            nextIndex++;
        }



        return new string[] { key, innerJson.Substring(nextIndex) };
    }
    string GetKeysContent(string content, out string rest)
    {
        // Scans to the first comma outside brackets, braces, parentheses and quotes, and returns
        // the text before it. For `1, [2,3]` it returns "1" with rest " [2,3]".
        int parenthesisDepth = 0;
        int brackedDepth = 0;
        int braceDepth = 0;
        bool singleQuotationOpened = false;
        bool doubleQuotationOpened = false;
        bool ignoreChar;

        int backSlashCount = 0;
        bool isParseDone = false;

        int i = 0;
        for (i = 0; i < content.Length; i++)
        {
            ignoreChar = false;

            switch (content[i])
            {
                case '\\':
                    ignoreChar = true;
                    // Runs of backslashes are counted, so a quote toggles only after an even
                    // count: \" stays inside a string while \\" closes it.
                    backSlashCount++;
                    break;
                case '{':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        braceDepth++;
                    break;
                case '}':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        braceDepth--;
                    break;
                case '[':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        brackedDepth++;
                    break;
                case ']':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        brackedDepth--;
                    break;
                case '(':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        parenthesisDepth++;
                    break;
                case ')':
                    if (!singleQuotationOpened && !doubleQuotationOpened)
                        parenthesisDepth--;
                    break;
                case '\'':
                    if (backSlashCount % 2 == 0 && !doubleQuotationOpened)
                        singleQuotationOpened = !singleQuotationOpened;
                    break;
                case '"':
                    if (backSlashCount % 2 == 0 && !singleQuotationOpened)
                        doubleQuotationOpened = !doubleQuotationOpened;
                    break;
                case ',':
                    if (parenthesisDepth == 0 && brackedDepth == 0 && braceDepth == 0 && !singleQuotationOpened && !doubleQuotationOpened)
                        isParseDone = true;
                    break;
            }

            if (isParseDone)
                break;
            // Any other character resets the count, so only backslashes directly before a quote
            // matter.
            if (!ignoreChar)
                backSlashCount = 0;

        }
        // With no comma, i reaches the end and rest is empty. TrimStart removes every leading
        // comma, so an empty slot in `1,,2` is skipped.
        rest = content.Substring(i).TrimStart(new char[] { ',' });
        return content.Substring(0, i);
    }
    void ParseSingleItem(string json, out string rest)
    {
        var parsedJson = new ParsedJson(GetKeysContent(json, out rest));
        // Blank items parse to None and are not added, so `[1, ,2]` yields two items.
        if (!parsedJson.IsNone)
            array.Add(parsedJson);
    }

    //
    // To String
    //
    public override string ToString()
    {
        return ToString("", false);
    }
    public string ToString(bool magnify = false)
    {
        return ToString("", magnify);
    }
    public string ToString(string prefix, bool magnify = false) //prefix : white spaces for making it alligned
    {
        // The prefix applies only in magnified form.
        if (!magnify)
            prefix = "";
        switch (type)
        {
            case ValueType.None:
                return prefix + "None";
            case ValueType.Int:
                if (magnify)
                    return prefix + intValue.ToString() + " (int)";
                return intValue.ToString();
            case ValueType.Float:
                if (magnify)
                    return prefix + floatValue.ToString() + " (float)";
                // Replacing commas with periods keeps compact float output in JSON form under
                // cultures that use a decimal comma.
                return floatValue.ToString().Replace(',', '.');
            case ValueType.String:
                // Strings are quoted in both forms without escaping their content.
                return prefix + '\"' + stringValue + '\"';
            case ValueType.Bool:
                if (magnify)
                    return prefix + boolValue.ToString() + " (bool)";
                return boolValue.ToString();
            case ValueType.Object:
                // Compact form omits the outer braces and key quotes: {"a":{"b":1}} becomes a :{b :1}.
                string values = "";

                foreach (var elem in dictionary.Keys)
                {
                    if (magnify)
                        values += elem + " :\n" + dictionary[elem].ToString(prefix + '\t', magnify) + '\n';
                    else
                        values += elem + " :" + dictionary[elem].ToNestedString() + ',';
                }
                if (!magnify)
                    values = values.TrimEnd(new char[] { ',' });
                return prefix + values;
            case ValueType.Array:
                string values1 = "";
                for (int i = 0; i < array.Count; i++)
                {
                    if (magnify)
                        values1 += array[i].ToString(magnify) + '\n';
                    else
                        values1 += (i > 0 ? "," : "") + array[i].ToNestedString();
                }
                // Compact arrays keep their brackets, while magnified ones are bare
                // newline-separated items.
                return magnify ? values1 : "[" + values1 + "]";
        }
        return "";
    }

    /// <summary>
    /// The compact form of a value inside an object or array, where an object keeps its braces.
    /// </summary>
    string ToNestedString()
    {
        return type == ValueType.Object ? "{" + ToString("", false) + "}" : ToString("", false);
    }
}
