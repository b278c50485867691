/*
 * Builds filter text for GraphQL queries and mutations using _eq, _and, _or and _not operators.
 * Filters are stored by name, where a dotted name such as a.b stands for a nested field, and the
 * list is kept sorted by name. ToString renders them as nested objects, while MutationToString
 * merges shared path prefixes. In both, And groups take precedence over Or groups, which take
 * precedence over the object's own filters.
 */
using System;
using System.Collections.Generic;

namespace Veldador.Web.GQL
{
    public class GraphQLFilters
    {
        private List<string> Path = new List<string>();
        private List<Filter> Filters = new List<Filter>();
        private List<GraphQLFilters> AndFilters = new List<GraphQLFilters>();
        private List<GraphQLFilters> OrFilters = new List<GraphQLFilters>();
        private bool IsNot;


        /// <summary>
        /// Indexed by the numeric value of Operator, so this order must match the enum's
        /// declaration order: Equal maps to _eq and Contains to _contains.
        /// </summary>
        private static string[] OperatorStrings = new string[]
        {
            "_eq"   , "_neq"                      ,
            "_gt"   , "_gte"    , "_lt"   ,"_lte" ,
            "_in"   ,"_nin"     ,
            "_like" ,"_nlike"   , "_ilike","_nilike"    ,
            "_is_null"          ,"_contains"
        };

        private struct Filter
        {
            public string Name;
            public string Value;
            public Operator Ope;
        }

        public enum Operator
        {
            Equal,
            NotEqual,
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
            In,
            NotIn,
            Like,
            NotLike,
            Like_Insensitive,
            NotLike_Insensitive,
            IsNull,
            Contains,
        }

        public GraphQLFilters Add(string name, string value, Operator ope)
        {
            // String values get backslashes and double quotes escaped and are wrapped in quotes,
            // while Contains values are inserted as given. A null value becomes an empty quoted
            // string.
            if (ope != Operator.Contains)
                value = "\"" + value?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            Filters.Add(new Filter { Name = name, Value = value, Ope = ope });
            // Sorting by name puts filters that share a path prefix next to each other, which
            // MutationOwnFiltersToString relies on to merge them.
            if (Filters.Count > 1)
                Filters.Sort((Filter item1, Filter itme2) => item1.Name.CompareTo(itme2.Name));
            return this;
        }

        public void Add(string name, int value, Operator ope)
        {
            Filters.Add(new Filter { Name = name, Value = value.ToString(), Ope = ope });
            if (Filters.Count > 1)
                Filters.Sort((Filter item1, Filter itme2) => item1.Name.CompareTo(itme2.Name));
        }

        public void Add(string name, bool value, Operator ope)
        {
            Filters.Add(new Filter { Name = name, Value = value ? "true" : "false", Ope = ope });
            if (Filters.Count > 1)
                Filters.Sort((Filter item1, Filter itme2) => item1.Name.CompareTo(itme2.Name));
        }

        public void Not(bool not = true)
        {
            IsNot = not;
        }

        public void And(GraphQLFilters filters)
        {
            AndFilters.Add(filters);
        }

        public void Or(GraphQLFilters filters)
        {
            OrFilters.Add(filters);
        }

        /// <summary>
        /// Path works as a stack of segments. Blank segments are ignored, and the getters return
        /// null when too few segments exist.
        /// </summary>
        public void AddPath(string path) { if (!string.IsNullOrWhiteSpace(path)) Path.Add(path); }

        public void RemoveLastPath() { if (Path.Count > 0) Path.RemoveAt(Path.Count -1); }

        public string GetLastPath() { if (Path.Count > 0) return Path[Path.Count - 1]; return null; }
        public string GetLastPath_MinusOne() { if (Path.Count > 1) return Path[Path.Count - 2]; return null; }

        private string MatchPath(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            string[] names = name.Split('.');
            if (names.Length != Path.Count + 1) return null;
            for (int i = 0; i < names.Length - 1; i++)
                if (Path[i] != names[i]) return null;
            return names[names.Length - 1];
        }

        public override string ToString()
        {
            string filters;
            // Only one branch is rendered. When AndFilters is non-empty, OrFilters, the own
            // filters and IsNot are ignored, and an empty group result yields an empty string.
            if (AndFilters.Count > 0)
            {
                filters = FiltersToString(AndFilters);
                if (filters == "")
                    return filters;
                return "_and : [ " + filters + " ]";
            }
            else if (OrFilters.Count > 0)
            {
                filters = FiltersToString(OrFilters);
                if (filters == "")
                    return filters;
                return "_or : [ " + filters + " ]";
            }
            filters = OwnFiltersToString();
            if (IsNot)
                return "_not :" + filters + " ";
            return filters;
        }

        private string OwnFiltersToString()
        {
            if (Filters.Count == 0)
                return "";
            string ret = "{";
            for (int i = 0; i < Filters.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(Filters[i].Name))
                    continue;
                string[] names = Filters[i].Name.Split('.');
                string last_ret = "";
                for (int n = 0; n < names.Length; n++)
                {
                    ret += names[n] + ":{";
                    last_ret += "}";
                }
                // Each dotted segment opens one nested object and adds one closing brace. For
                // example, name a.b with Equal and value "x" gives {a:{b:{_eq:"x" }}}, where the
                // last brace closes the outer object. Filters that repeat a prefix produce
                // separate a:{...} keys.
                ret += OperatorStrings[(int)Filters[i].Ope] + ":" + Filters[i].Value + " " + last_ret + ",";
            }
            if (!string.IsNullOrWhiteSpace(ret))
                ret = " " + ret.Substring(0, ret.Length - 1) + "}";
            return ret;
        }

        private string FiltersToString(List<GraphQLFilters> filters)
        {
            if (filters == null)
                return "";
            string ret = "";
            for (int i = 0; i < filters.Count; i++)
                if (filters[i] != null)
                    ret += " " + filters[i].ToString() + ",";
            if (ret == "")
                return "";
            return ret.Substring(0, ret.Length - 1);
        }

        internal string MutationToString()
        {
            string filters;
            if (AndFilters.Count > 0)
            {
                filters = FiltersToString(AndFilters);
                if (filters == "")
                    return filters;
                return "_and : [ " + filters + " ]";
            }
            else if (OrFilters.Count > 0)
            {
                filters = FiltersToString(OrFilters);
                if (filters == "")
                    return filters;
                return "_or : [ " + filters + " ]";
            }
            filters = MutationOwnFiltersToString();
            // Unlike ToString, this wraps the negated filters in an extra pair of braces.
            if (IsNot)
                return "_not : { " + filters + " } ";
            return filters;
        }

        private string MutationOwnFiltersToString()
        {
            string ret = "";
            const char separator = '.';
            string[] names = new string[0];
            string[] prevNames = new string[0];
            for (int i = 0; i < Filters.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(Filters[i].Name))
                    continue;
                names = Filters[i].Name.Split(separator);
                // Example with names a.b then a.c, Equal on 1 and 2. The first opens a brace and
                // writes b:{_eq:1}. The second shares prefix a, so it closes nothing, adds a comma
                // and writes c:{_eq:2}. The final brace gives {b:{_eq:1},c:{_eq:2}}. The first
                // segment of a name is never written as a key.
                int NoOfCloses = MutationOwn_Closure(prevNames, names);
                ret += new string('}', NoOfCloses);
                int offset = prevNames.Length - 1 - NoOfCloses;
                if (offset <= 0)
                {
                    if (names.Length > 1)
                        ret += "{";
                    offset = 1;
                }
                for (; offset < names.Length - 1; offset++)
                    ret += "," + names[offset] + ": {";
                if (!string.IsNullOrWhiteSpace(ret) && ret[ret.Length - 1] != '{')
                    ret += ",";
                ret += names[names.Length - 1] + ":{" + OperatorStrings[(int)Filters[i].Ope] + ":" + Filters[i].Value + "}";
                prevNames = names;
            }
            // Closes the objects still open for the last name, one per segment beyond the first.
            ret += new string('}', names.Length - 1);
            return ret;
        }

        private int MutationOwn_Closure(string[] prev, string[] current)
        {
            // Returns how many objects opened for prev must close before current: prev's depth
            // (Length - 1) minus the number of leading parent segments the two share. For example,
            // prev a.b.c and current a.d share one segment, giving one close. A prev shorter than
            // current's parents gives 0.
            if (prev == null)
                return 0;
            if (current == null)
                return prev.Length - 1;
            int i = 0;
            for (i = 0; i < current.Length - 1; i++)
            {
                if (prev.Length <= i)
                    return 0;
                if (prev[i] != current[i])
                    break;
            }
            int NumberOfcloses = (prev.Length - 1) - i;
            if (NumberOfcloses > 0)
                return NumberOfcloses;
            return 0;
        }
    }
}
