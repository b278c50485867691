using System;
using System.IO;
using UnityStandIn;
using Veldador.Server;

namespace Game.Tests
{
    /// <summary>
    /// A fresh run of the game as the player starts it: the back end stand-in on its seed data, and
    /// the host booted on the first scene with an empty data folder.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public readonly BackEnd Server;
        public readonly Host Host;
        public readonly string DataFolder;

        GameRun(Action<BackEnd, string> prepare, string projectRoot)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "veldador-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Server = BackEnd.Start();
            prepare?.Invoke(Server, DataFolder);
            Host = Host.Boot("StartingScene", DataFolder, projectRoot);
            Host.Settle();
        }

        /// <summary>
        /// Starts the game; prepare may put files in the data folder first (stored PlayerPrefs), and
        /// projectRoot names another project folder (one with its own StreamingAssets).
        /// </summary>
        public static GameRun Start(Action<BackEnd, string> prepare = null, string projectRoot = null) => new GameRun(prepare, projectRoot);

        /// <summary>A run signed in from the form with the seeded player, past the terms.</summary>
        public static GameRun SignedIn()
        {
            var run = Start();
            run.SignIn();
            run.Do("click Accepter");
            return run;
        }

        /// <summary>Signs in from the form with the seeded player, or another account.</summary>
        public void SignIn(string login = "joueur@example.fr", string password = "Motdepasse1!")
        {
            Do("type \"Email ou nom d'utilisateur\" " + login);
            Do("type \"Mot de passe\" " + password);
            Do("click \"Se connecter\"");
        }

        /// <summary>The logs of a type the game has written on the back end.</summary>
        public Newtonsoft.Json.Linq.JObject[] Logs(string slug)
        {
            string typeId = (string)System.Linq.Enumerable.First(Server.Table("log_type"), t => (string)t["slug"] == slug)["id"];
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(Server.Table("logs").Children<Newtonsoft.Json.Linq.JObject>(), l => (string)l["log_type_id"] == typeId));
        }

        /// <summary>A token for the seeded player, from the back end's sign-in route.</summary>
        public static string Token(BackEnd server)
        {
            using var http = new System.Net.Http.HttpClient();
            var signin = http.PostAsync(server.Address + "signin", new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
                { ["email"] = "joueur", ["password"] = "Motdepasse1!" })).Result;
            return (string)Newtonsoft.Json.Linq.JObject.Parse(signin.Content.ReadAsStringAsync().Result)["token"];
        }

        /// <summary>A GraphQL request to the back end as the seeded player (to set up data the game then reads).</summary>
        public Newtonsoft.Json.Linq.JObject Gql(string query)
        {
            using var http = new System.Net.Http.HttpClient();
            string token = Token(Server);
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, Server.Address + "v1/graphql")
            { Content = new System.Net.Http.StringContent(new Newtonsoft.Json.Linq.JObject { ["query"] = query }.ToString()) };
            request.Headers.Add("Authorization", "Bearer " + token);
            return Newtonsoft.Json.Linq.JObject.Parse(http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The numbers of the items of the screen whose line holds this text, in screen order.</summary>
        public static System.Collections.Generic.List<int> Items(string screen, string text)
        {
            var numbers = new System.Collections.Generic.List<int>();
            foreach (var line in screen.Split('\n'))
                if (line.StartsWith("[") && line.Contains(text)) numbers.Add(int.Parse(line.Substring(1, line.IndexOf(']') - 1)));
            return numbers;
        }

        /// <summary>The host booted on no scene, with a data folder of its own, for the objects a test builds itself.</summary>
        public static Host Empty() => Host.Boot(null, Path.Combine(Path.GetTempPath(), "veldador-test-" + Guid.NewGuid().ToString("N")));

        public string Screen() => Host.Do("screen");
        public string Do(string command) => Host.Do(command);

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
