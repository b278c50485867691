// Stand-in for the game's back end (sign-in webhook, Hasura GraphQL, storage bucket): one HTTP
// server on 127.0.0.1:8080 (also reached as localhost:8080) over JSON tables held in memory.
// The tables are loaded from a data folder at start and never written back to it; when a save file
// is given, the tables and the issued tokens are kept there after each change and read back at the
// next start, as a real server keeps its database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veldador.Server
{
  public sealed class BackEnd : IDisposable
  {
    /// <summary>The address the server answers on, such as http://127.0.0.1:8080/.</summary>
    public string Address { get; }
    public string DataFolder { get; }

    readonly HttpListener listener = new HttpListener();
    readonly object gate = new object();
    readonly Database db;
    readonly SignIn signIn;
    readonly Hasura hasura;
    readonly Thread loop;
    readonly string saveFile;

    BackEnd(string dataFolder, int port, string saveFile)
    {
      DataFolder = Path.GetFullPath(dataFolder);
      Address = "http://127.0.0.1:" + port + "/";
      db = new Database(DataFolder);
      signIn = new SignIn(db);
      this.saveFile = saveFile;
      if (saveFile != null && File.Exists(saveFile))
      {
        var saved = (JObject)Json.Parse(File.ReadAllText(saveFile));
        var tables = db.Snapshot();
        foreach (var t in ((JObject)saved["tables"]).Properties().Where(p => tables.ContainsKey(p.Name)))
          tables[t.Name] = (JArray)t.Value;
        db.Restore(tables);
        foreach (var t in ((JObject)saved["tokens"]).Properties()) signIn.Tokens[t.Name] = (string)t.Value;
      }
      hasura = new Hasura(db);
      listener.Prefixes.Add(Address);
      listener.Prefixes.Add("http://localhost:" + port + "/");
      listener.Start();
      loop = new Thread(Listen) { IsBackground = true, Name = "BackEnd" };
      loop.Start();
    }

    /// <summary>
    /// Starts the server on 127.0.0.1:port over the tables of dataFolder (default: the seed folder
    /// stubs/Server/data). The files are only read, so tests may point at the seed itself. With a
    /// saveFile, the state is read from it when it exists and written to it after each change.
    /// </summary>
    public static BackEnd Start(string dataFolder = null, int port = 8080, string saveFile = null)
    {
      return new BackEnd(dataFolder ?? SeedFolder(), port, saveFile);
    }

    void Save()
    {
      var state = new JObject
      {
        ["tables"] = new JObject(db.Snapshot().Select(t => new JProperty(t.Key, t.Value))),
        ["tokens"] = JObject.FromObject(signIn.Tokens),
      };
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(saveFile)));
      File.WriteAllText(saveFile, state.ToString());
    }

    /// <summary>stubs/Server/data, looked for above the running assembly, then above the current folder, then beside this source file.</summary>
    public static string SeedFolder()
    {
      foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
        {
          var candidate = Path.Combine(dir.FullName, "stubs", "Server", "data");
          if (File.Exists(Path.Combine(candidate, "schema.json")))
            return candidate;
        }
      string beside = Path.Combine(SourceFolder(), "data");
      if (File.Exists(Path.Combine(beside, "schema.json")))
        return beside;
      throw new DirectoryNotFoundException("stubs/Server/data not found above " + AppContext.BaseDirectory);
    }

    static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

    /// <summary>A copy of a table's rows as they are now (for instance the logs the game wrote).</summary>
    public JArray Table(string name)
    {
      lock (gate)
        return (JArray)db.Table(name).DeepClone();
    }

    /// <summary>The last reset code "mailed" to this address (also printed on standard output), or null.</summary>
    public string CodeSentTo(string email)
    {
      lock (gate)
        return signIn.CodeSentTo(email);
    }

    public void Dispose()
    {
      if (listener.IsListening)
        listener.Stop();
      listener.Close();
    }

    void Listen()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = listener.GetContext(); }
        catch (Exception) { return; } // stopped
        ThreadPool.QueueUserWorkItem(_ => Handle(context));
      }
    }

    void Handle(HttpListenerContext context)
    {
      var request = context.Request;
      var response = context.Response;
      try
      {
        string path = request.Url.AbsolutePath;
        if (path.StartsWith("/storage/"))
        {
          Storage(Uri.UnescapeDataString(path.Substring("/storage/".Length)), response);
          return;
        }
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
          body = reader.ReadToEnd();
        Reply reply;
        lock (gate)
        {
          if (path == "/v1/graphql")
            reply = hasura.Execute(request.Headers["Authorization"], body, signIn);
          else
            reply = signIn.Handle(request.HttpMethod, path.Trim('/'), request.ContentType, body);
          if (saveFile != null && (path != "/v1/graphql" || body.Contains("mutation")))
            Save();
        }
        Send(response, reply.Status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Json.Write(reply.Body)));
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("BackEnd: " + e);
        try { Send(response, 500, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Json.Write(new JObject { ["message"] = e.Message }))); }
        catch (Exception) { }
      }
    }

    static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
    {
      [".pdf"] = "application/pdf", [".srt"] = "application/x-subrip", [".png"] = "image/png",
      [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav",
      [".ogg"] = "audio/ogg", [".mp4"] = "video/mp4", [".webm"] = "video/webm",
      [".txt"] = "text/plain; charset=utf-8", [".json"] = "application/json; charset=utf-8",
    };

    /// <summary>GET of a file under data/storage, 404 for anything missing, outside, or of an unknown kind.</summary>
    void Storage(string relative, HttpListenerResponse response)
    {
      string root = Path.GetFullPath(Path.Combine(DataFolder, "storage")) + Path.DirectorySeparatorChar;
      string file = Path.GetFullPath(Path.Combine(root, relative));
      if (file.StartsWith(root) && File.Exists(file) && ContentTypes.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var type))
        Send(response, 200, type, File.ReadAllBytes(file));
      else
        Send(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found: /storage/" + relative));
    }

    static void Send(HttpListenerResponse response, int status, string contentType, byte[] bytes)
    {
      response.StatusCode = status;
      response.ContentType = contentType;
      response.ContentLength64 = bytes.Length;
      response.OutputStream.Write(bytes, 0, bytes.Length);
      response.Close();
    }
  }

  /// <summary>An HTTP status and a JSON body.</summary>
  sealed class Reply
  {
    public int Status;
    public JToken Body;
    public Reply(int status, JToken body) { Status = status; Body = body; }
  }

  static class Json
  {
    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

    /// <summary>Parses JSON text, keeping date-like strings as strings.</summary>
    public static JToken Parse(string text) => JsonConvert.DeserializeObject<JToken>(text, Settings);

    /// <summary>
    /// Compact JSON, except that a key is followed by " : ". The game finds affected_rows by
    /// splitting the reply on "\"affected_rows\" : " (Log.ClearUserLogs, LogSender.ClearUserLogs).
    /// </summary>
    public static string Write(JToken token)
    {
      var sb = new StringBuilder();
      Write(sb, token);
      return sb.ToString();
    }

    static void Write(StringBuilder sb, JToken token)
    {
      if (token is JObject obj)
      {
        sb.Append('{');
        sb.Append(string.Join(",", obj.Properties().Select(p => JsonConvert.ToString(p.Name) + " : " + Write(p.Value))));
        sb.Append('}');
      }
      else if (token is JArray array)
        sb.Append('[').Append(string.Join(",", array.Select(Write))).Append(']');
      else
        sb.Append((token ?? JValue.CreateNull()).ToString(Formatting.None));
    }
  }
}
