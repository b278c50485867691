using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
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
            PlayerPrefs.SetString("token", "jeton");
            Log.LogType[] rows = null;
            Exception error = null;
            var settled = new ManualResetEventSlim();
            GraphQL.Query<Log.LogType>().Then(r => { rows = r; settled.Set(); }).Catch(e => { error = e; settled.Set(); });
            var (body, auth) = Answer(listener, status, reply);
            Assert.True(settled.Wait(5000));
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
