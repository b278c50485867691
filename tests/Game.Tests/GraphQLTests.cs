using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityStandIn;
using Veldador.Modele;
using Veldador.Web.GQL;
using Xunit;

namespace Game.Tests
{
    /// <summary>The GraphQL text that GraphQL.cs writes and what it reads back, over a local listener.</summary>
    public class GraphQLTests
    {
        /// <summary>Answers one request with the given reply; returns the request's body and Authorization header.</summary>
        static (string body, string auth) Answer(HttpListener listener, int status, string reply)
        {
            var ctx = listener.GetContext();
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            string auth = ctx.Request.Headers["Authorization"];
            var bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.StatusCode = status;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
            return (body, auth);
        }

        /// <summary>Sends through the game's GraphQL to a local listener; returns what it sent last and what it settled with.</summary>
        static (string body, string auth, T result, Exception error) Exchange<T>(Func<RSG.Promise<T>> send, int status, string reply, int requests = 1)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8080/");
            listener.Start();
            var host = Host.Boot(dataFolder: Path.Combine(Path.GetTempPath(), "veldador-tests"));
            PlayerPrefs.SetString("token", "jeton");
            T result = default;
            Exception error = null;
            bool settled = false;
            var answered = Task.Run(() => { var last = Answer(listener, status, reply); for (int n = 1; n < requests; n++) last = Answer(listener, status, reply); return last; });
            send().Then(r => { result = r; settled = true; }).Catch(e => { error = e; settled = true; });
            for (int i = 0; i < 300 && !settled; i++) host.Frame();
            Assert.True(settled);
            var (body, auth) = answered.Result;
            return (body, auth, result, error);
        }

        static (string body, string auth, Log.LogType[] rows, Exception error) Query(int status, string reply) =>
            Exchange(() => GraphQL.Query<Log.LogType>(), status, reply);

        [Fact]
        public void QueryRejectsAnErrorsOnlyReplyAndAnHttpError()
        {
            Assert.NotNull(Query(200, "{\"errors\":[{\"message\":\"field 'log_type' not found\"}]}").error);
            Assert.NotNull(Query(500, "oops").error);
        }

        /// <summary>A query or a delete of an array type asks for the fields of its item type.</summary>
        [Fact]
        public void AQueryOfAnArrayTypeAsksForItsItemType()
        {
            var (body, _, _, error) = Exchange(() => GraphQL.Query<Log.LogType[]>(), 200, "{\"data\":{\"log_type\":[]}}");
            Assert.Null(error);
            string query = (string)Newtonsoft.Json.Linq.JObject.Parse(body)["query"];
            GraphQLParser.Parser.Parse(query);
            Assert.StartsWith("query { log_type{id name description slug", query);
            Assert.Contains("returning {id name description slug", Mutation(() => GraphQL.Delete<Log.LogType[]>(GraphQLArgs.WhereId("t1"))));
        }
    
        /// <summary>A log insert with the "insert" preset: no id or logType written, and a raw jsonb line break escaped for JSON.</summary>
        [Fact]
        public void LogInsertWritesOnlyTheInsertFieldsAndEscapesLineBreaks()
        {
            var log = new Log { UserID = "u1", LogTypeID = "t1", _data = "{a:1,\nb:\"x\"}", DataKey = "k" };
            var (body, _, result, error) = Exchange(() => GraphQL.Insert(log, null, "insert"), 200,
                "{\"data\":{\"insert_logs\":{\"affected_rows\":1,\"returning\":[{\"id\":\"l1\"}]}}}");
            Assert.Null(error);
            string query = (string)Newtonsoft.Json.Linq.JObject.Parse(body)["query"];
            Assert.StartsWith("mutation { insert_logs ( objects : [", query);
            Assert.Contains("data: {a:1,\nb:\"x\"}", query);
            Assert.Contains("user_id: \"u1\"", query);
            Assert.DoesNotContain("id: null", query);
            Assert.DoesNotContain("logType :", query);
            Assert.Equal(1, result["insert_logs.affected_rows"].intValue);
        }

        [GraphQLClass("door")]
        public class Door
        {
            [GraphQLOnConflict]
            [GraphQL("id", "edit|edit_conflict")] public string id;
            [GraphQL("open", "edit|edit_conflict")] public bool Open;
            [GraphQL("lock", "edit")] public Part Lock;
            [GraphQL("parts", "edit", false, "short")] public Part[] Parts;
        }

        [GraphQLClass("part")]
        public class Part
        {
            [GraphQL("name", "short")] public string Name;
            [GraphQL("weight")] public float Weight;
        }

        static string Mutation(Func<RSG.Promise<ParsedJson>> send)
        {
            var (body, _, _, error) = Exchange(send, 200, "{\"data\":{}}");
            Assert.Null(error);
            string query = (string)Newtonsoft.Json.Linq.JObject.Parse(body)["query"];
            GraphQLParser.Parser.Parse(query);
            return System.Text.RegularExpressions.Regex.Replace(query, @"\s+", " ");
        }

        /// <summary>
        /// An upsert and an update of a list: a bool as GraphQL's true, a null nested object left out,
        /// an array of objects as a nested insert of plain objects with the field's internal preset,
        /// on_conflict and returning from the item type.
        /// </summary>
        [Fact]
        public void MutationsOfAListWriteValidGraphQL()
        {
            var door = new Door { id = "d1", Open = true, Parts = new[] { new Part { Name = "gond", Weight = 2 } } };
            string upsert = Mutation(() => GraphQL.Upsert(new[] { door }, null, "edit"));
            Assert.Contains("open: true", upsert);
            Assert.Contains("parts : { data : [ { name: \"gond\" } ] }", upsert);
            Assert.Contains("update_columns:[id open ]", upsert);
            Assert.Contains("returning {id open lock{name weight }parts{name }}", upsert);
            Assert.Contains("returning {id open", Mutation(() => GraphQL.Update(new System.Collections.Generic.List<Door> { door }, GraphQLArgs.WhereId("d1"), "edit")));
        }

        /// <summary>A filter's string value keeps its quote and backslash inside the literal; Not makes its own filters a _not field.</summary>
        [Fact]
        public void FiltersEscapeTheirValueAndNotNestsOwnFilters()
        {
            var filters = new GraphQLFilters().Add("name", "a\"b\\", GraphQLFilters.Operator.Equal);
            filters.Not();
            GraphQLParser.Parser.Parse("query { door(where: {" + filters + "}) { id } }");
            Assert.Equal("_not : {name:{_eq:\"a\\\"b\\\\\" }} ", filters.ToString());
        }

        /// <summary>The game logs of a scenario are the player's "game" logs whose data holds that scenario id.</summary>
        [Fact]
        public void GameLogsOfAScenarioAreThePlayersGameLogsOfIt()
        {
            var (body, _, _, error) = Exchange(() => { PlayerPrefs.SetString("user.id", "u1"); return Log.GetGameLogs("s1"); }, 200, "{\"data\":{\"logs\":[]}}");
            Assert.Null(error);
            string query = (string)Newtonsoft.Json.Linq.JObject.Parse(body)["query"];
            Assert.Contains("where:{logType:{slug:{_eq:\"game\"}},user_id:{_eq:\"u1\"},data:{_contains:{scenario_id:\"s1\"}}}", query);
        }

        /// <summary>A second InitCache rebuilds the revisions of a scenario instead of adding them again.</summary>
        [Fact]
        public void ReloadingTheScenariosKeepsOneEntryPerRevision()
        {
            var (_, _, count, error) = Exchange(() =>
            {
                var counted = new RSG.Promise<int>();
                Scenario.InitCache().Then(() => Scenario.InitCache().Then(() => counted.Resolve(Scenario.Revisions["s1"].Count)));
                return counted;
            }, 200, "{\"data\":{\"scenario\":[{\"id\":\"r1\",\"scenarioType\":{\"slug\":\"revision\"},\"linked_scenario_id\":\"s1\"}]}}", 2);
            Assert.Null(error);
            Assert.Equal(1, count);
        }
    }
}
