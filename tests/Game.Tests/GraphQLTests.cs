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

        static (string body, string auth, Log.LogType[] rows, Exception error) Query(int status, string reply)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8080/");
            listener.Start();
            var host = Host.Boot(dataFolder: Path.Combine(Path.GetTempPath(), "veldador-tests"));
            PlayerPrefs.SetString("token", "jeton");
            Log.LogType[] rows = null;
            Exception error = null;
            bool settled = false;
            var answered = Task.Run(() => Answer(listener, status, reply));
            GraphQL.Query<Log.LogType>().Then(r => { rows = r; settled = true; }).Catch(e => { error = e; settled = true; });
            for (int i = 0; i < 300 && !settled; i++) host.Frame();
            Assert.True(settled);
            var (body, auth) = answered.Result;
            return (body, auth, rows, error);
        }

        [Fact]
        public void QueryWritesTheTableAndItsFieldsAndReadsTheRows()
        {
            var (body, auth, rows, error) = Query(200, "{\"data\":{\"log_type\":[{\"id\":\"7\",\"name\":\"Connexion\",\"description\":\"\",\"slug\":\"login\"}]}}");
            Assert.Null(error);
            Assert.Equal("{\"query\":\"query { log_type{id name description slug }}\"}", body);
            Assert.Equal("Bearer jeton", auth);
            Assert.Equal("7", rows[0].id);
            Assert.Equal("login", rows[0].Slug);
        }

        [Fact]
        public void QueryRejectsAnErrorsOnlyReplyAndAnHttpError()
        {
            Assert.NotNull(Query(200, "{\"errors\":[{\"message\":\"field 'log_type' not found\"}]}").error);
            Assert.NotNull(Query(500, "oops").error);
        }
    }
}
