/*
 * Builds anonymous objects for common argument shapes (filter on id, user id or name, or sort
 * order) and turns any such object into GraphQL argument text. It does this by serializing the
 * object to JSON and rewriting the result with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Veldador.Web.GQL
{
  public static class GraphQLArgs
  {
    public static readonly string OrderByAsc = "asc";
    public static readonly string OrderByDesc = "desc";

    public static object WhereId(string id)
    {
      return new { where = new { id = new { _eq = id } } };
    }

    public static object WhereIdIn(string[] ids)
    {
      return new { where = new { id = new { _in = ids } } };
    }

    public static object WhereUserId(string id)
    {
      return new { where = new { user = new { id = new { _eq = id } } } };
    }

    public static object WhereName(string name)
    {
      return new { where = new { name = new { _eq = name } } };
    }

    public static object OrderBy(string propertyName, string sortOrder)
    {
      Dictionary<string, string> orderMethod = new Dictionary<string, string>();
      orderMethod.Add(propertyName, sortOrder);

      return new { order_by = orderMethod };
    }

    public static string ToString(object args)
    {
      // Removes the quotes around every key, so {"where":{"id":{"_eq":"7"}}} becomes
      // {where:{id:{_eq:"7"}}}.
      string argsStr = Regex.Replace(Newtonsoft.Json.JsonConvert.SerializeObject(args), "\"([^\"]+)\":", "$1:");
      // Inside order_by, asc and desc are left unquoted, as GraphQL expects enum values:
      // order_by:{date:"desc"} becomes order_by:{date:desc}.
      argsStr = Regex.Replace(argsStr, @"(order_by:{[^:]*:)" + "\"(" + OrderByAsc + "|" + OrderByDesc + ")\"", "$1$2");
      // Drops the outer braces, since callers supply their own parentheses or commas.
      return argsStr.Substring(1, argsStr.Length - 2);
    }



  }
}
