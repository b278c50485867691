// Stand-in for the game's sign-in webhook (signin, sendResetEmail, resetPassword), with the bodies
// and replies of src/Veldador/Web/Authentication.cs and AuthManager.cs. Users are the rows of the
// users table; passwords are stored plain. No mail is sent: the reset code a mail would carry is
// printed on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Veldador.Server
{
  sealed class SignIn
  {
    // The exact replies AuthManager.ForgetPassword and ChangePassword switch on.
    const string ResetMailSent = "Un email a été envoyé grâce aux informations fournies";
    const string PasswordChanged = "Le mot de passe a été modifié.";
    // The rule of AuthManager.ValidPassword.
    const string SpecialChars = "!@$%^*()_,.?\":{}|<>";
    const string PasswordRule = "Le mot de passe doit contenir au moins 10 caractères, dont une minuscule, une majuscule, un chiffre et un caractère spécial";

    readonly Database db;
    readonly Dictionary<string, string> tokens = new Dictionary<string, string>();      // token -> user id
    public Dictionary<string, string> Tokens => tokens;
    readonly Dictionary<string, string> resetCodes = new Dictionary<string, string>();  // code -> user id
    readonly Dictionary<string, string> codesSent = new Dictionary<string, string>();   // email -> last code

    public SignIn(Database db) { this.db = db; }

    /// <summary>The user a token issued by signin belongs to, or null.</summary>
    public JObject UserOfToken(string token)
    {
      return token != null && tokens.TryGetValue(token, out var id) ? Users.FirstOrDefault(u => (string)u["id"] == id) : null;
    }

    public string CodeSentTo(string email) => codesSent.TryGetValue(email ?? "", out var code) ? code : null;

    IEnumerable<JObject> Users => db.Table("users").Cast<JObject>();

    public Reply Handle(string method, string route, string contentType, string body)
    {
      Dictionary<string, string> form;
      try { form = ReadBody(contentType, body); }
      catch (Newtonsoft.Json.JsonException) { return Error(400, "Corps de requête invalide"); }
      switch (method + " " + route)
      {
        case "POST signin": return SignInUser(form);
        case "POST sendResetEmail": return SendResetEmail(form);
        case "PUT resetPassword": return ResetPassword(form);
        default: return Error(404, "Not found: " + method + " /" + route);
      }
    }

    /// <summary>Form fields of an x-www-form-urlencoded or a JSON body.</summary>
    static Dictionary<string, string> ReadBody(string contentType, string body)
    {
      var form = new Dictionary<string, string>();
      if (string.IsNullOrWhiteSpace(body))
        return form;
      if (contentType != null && contentType.Contains("json"))
      {
        if (Json.Parse(body) is JObject obj)
          foreach (var p in obj.Properties())
            form[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
        return form;
      }
      var fields = HttpUtility.ParseQueryString(body);
      foreach (string key in fields.AllKeys.Where(k => k != null))
        form[key] = fields[key];
      return form;
    }

    static string Field(Dictionary<string, string> form, string name) => form.TryGetValue(name, out var v) ? v?.Trim() : null;

    /// <summary>signin: email (or user name) and password; replies the token and the user.</summary>
    Reply SignInUser(Dictionary<string, string> form)
    {
      string login = Field(form, "email"), password = form.TryGetValue("password", out var p) ? p : null;
      if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
        return Error(400, "Email et mot de passe requis");
      var user = Users.FirstOrDefault(u => string.Equals((string)u["email"], login, StringComparison.OrdinalIgnoreCase) || (string)u["name"] == login);
      if (user == null || (string)user["password"] != password)
        return Error(401, "Identifiants ou mot de passe incorrect");
      string token = NewCode(32);
      tokens[token] = (string)user["id"];
      return new Reply(200, new JObject
      {
        ["token"] = token,
        ["user"] = new JObject { ["id"] = user["id"], ["email"] = user["email"], ["name"] = user["name"], ["role"] = user["role"] },
      });
    }

    /// <summary>sendResetEmail: {"email"}; replies a JSON string that AuthManager shows or maps.</summary>
    Reply SendResetEmail(Dictionary<string, string> form)
    {
      string email = Field(form, "email");
      if (string.IsNullOrEmpty(email))
        return new Reply(200, "empty_username");
      var user = Users.FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
      if (user == null)
        return new Reply(200, "invalid_email");
      string code = NewCode(6);
      resetCodes[code] = (string)user["id"];
      Mail((string)user["email"], "Code de réinitialisation du mot de passe pour " + user["email"] + " : " + code);
      return new Reply(200, ResetMailSent);
    }

    /// <summary>resetPassword: {"uid": the mailed code, "newPassword"}; replies a JSON string shown to the player.</summary>
    Reply ResetPassword(Dictionary<string, string> form)
    {
      string code = Field(form, "uid"), password = form.TryGetValue("newPassword", out var p) ? p : null;
      if (string.IsNullOrEmpty(code) || !resetCodes.TryGetValue(code, out var userId))
        return new Reply(200, "Code invalide ou expiré");
      if (password == null || !ValidPassword(password))
        return new Reply(200, PasswordRule);
      resetCodes.Remove(code);
      Users.First(u => (string)u["id"] == userId)["password"] = password;
      return new Reply(200, PasswordChanged);
    }

    void Mail(string email, string line)
    {
      codesSent[email] = line.Substring(line.LastIndexOf(' ') + 1);
      Console.WriteLine(line);
    }

    static bool ValidPassword(string pass) =>
      pass.Length >= 10 && pass.Any(char.IsLower) && pass.Any(char.IsUpper) && pass.Any(char.IsNumber) && pass.Any(c => SpecialChars.Contains(c));

    static string NewCode(int length)
    {
      const string digits = "0123456789", letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
      string alphabet = length <= 6 ? digits : letters;
      return new string(Enumerable.Range(0, length).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());
    }

    static Reply Error(int status, string message) => new Reply(status, new JObject { ["message"] = message });
  }
}
