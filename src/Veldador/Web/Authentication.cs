/*
 * Wraps each authentication endpoint in an RSG promise: every method builds a RequestHelper form
 * or JSON body, sends it through RestClient, then resolves or rejects its own promise from the
 * response. A successful LogIn stores the token and user fields in PlayerPrefs and sets IsLogged.
 * The GraphQL sender reads that stored token for its bearer header. LogOut clears the keys and
 * raises LoggedOut. IsCurrentTokenValid checks a stored token by making an API call that needs a
 * login, and WaitLoging polls IsLogged until a login succeeds.
 */
using Proyecto26;
using RSG;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Veldador.Web
{
  public class Authentication
  {
    /// <summary>
    /// Shared login flag. It is set true by a successful LogIn or token check, and false by their
    /// failures and by LogOut. WaitLoging polls it.
    /// </summary>
    public static bool IsLogged = false;
    public static bool IsDemoVersion = false;

    /// <summary>
    /// Raised at the end of LogOut, after the stored keys are deleted and IsLogged is false.
    /// </summary>
    public static event System.Action LoggedOut;

    public static Promise SignUp(string id, string email, string password)
    {
      // Any successful response resolves with no value and the body is ignored. A request error is
      // logged and then passed to Reject unchanged.
      Promise pSignup = new Promise();
      RequestHelper resParam = new RequestHelper()
      {
        Uri = WebURIs.AuthenticationUri + "signup",
        Method = "POST",
        ContentType = "application/x-www-form-urlencoded",
        SimpleForm = new Dictionary<string, string>() {
        { "name", id },
        { "email", email },
        { "password", password }
      }
      };

      RestClient.Post(resParam)
      .Then((signUpResponse) =>
      {
        pSignup.Resolve();
      })
      .Catch((error) =>
      {
        Debug.LogError(error.Message);
        pSignup.Reject(error);
      });

      return pSignup;
    }

    /// <summary>
    /// Same pattern as SignUp, but sent as a PUT carrying the validation token and the new
    /// password.
    /// </summary>
    public static Promise ValidateUser(string token, string password)
    {
      Promise pValidate = new Promise();
      RequestHelper resParam = new RequestHelper()
      {
        Uri = WebURIs.AuthenticationUri + "processValidationRequest",
        Method = "PUT",
        ContentType = "application/x-www-form-urlencoded",
        SimpleForm = new Dictionary<string, string>() {
        { "token", token },
        { "newPassword", password }, }
      };

      RestClient.Put(resParam)
      .Then((validationResponse) =>
      {
        pValidate.Resolve();
      })
      .Catch((error) =>
      {
        Debug.LogError(error.Message);
        pValidate.Reject(error);
      });

      return pValidate;
    }

    public static Promise LogIn(string email, string password)
    {
      RequestHelper resParam = new RequestHelper()
      {
        Uri = WebURIs.AuthenticationUri + "signin",
        Method = "POST",
        ContentType = "application/x-www-form-urlencoded",
        SimpleForm = new Dictionary<string, string>() {
        { "email", email },
        { "password", password }, }
      };

      var pLogin = new Promise();
      RestClient.Post(resParam)
      .Then((signInResponse) =>
      {
        // The user fields are read with ?. so that an absent key gives null instead of a
        // dereference. The token is read without it.
        var response = new ParsedJson(signInResponse.Text);
        PlayerPrefs.SetString("token", response["token"].stringValue);
        PlayerPrefs.SetString("user.id", response["user.id"]?.stringValue);
        PlayerPrefs.SetString("user.email", response["user.email"]?.stringValue);
        PlayerPrefs.SetString("user.name", response["user.name"]?.stringValue);
        PlayerPrefs.SetString("user.role", response["user.role"]?.stringValue);
        // The flag is raised only after every key is written, so code released by WaitLoging finds
        // the token already stored.
        IsLogged = true;
        pLogin.Resolve();
      })
      .Catch((error) =>
      {
        IsLogged = false;
        Debug.LogError(error.Message);
        pLogin.Reject(error);
      });

      return pLogin;
    }

    public static void LogOut()
    {
      // The logout log entry is sent before the keys are deleted, and only when a token exists.
      if (PlayerPrefs.HasKey("token"))
        Modele.Log.Send(Modele.Log.LogTypeEnum.LogOut);
      PlayerPrefs.DeleteKey("token");
      PlayerPrefs.DeleteKey("user.id");
      PlayerPrefs.DeleteKey("user.name");
      PlayerPrefs.DeleteKey("user.role");
      IsLogged = false;
      LoggedOut?.Invoke();
    }

    /// <summary>
    /// Resolves with the parsed response body. Errors are logged at normal level before rejection.
    /// </summary>
    public static Promise<ParsedJson> ForgetPass(string email)
    {
      Promise<ParsedJson> promise = new Promise<ParsedJson>();
      RequestHelper resParam = new RequestHelper()
      {
        Uri = WebURIs.AuthenticationUri + "sendResetEmail",
        Method = "POST",
        ContentType = "application/json",
        BodyString = "{\"email\":\"" + email + "\"}"
      };

      RestClient.Post(resParam)
      .Then((response) =>
      {
        promise.Resolve(new ParsedJson(response.Text));
      })
      .Catch((error) =>
      {
        Debug.Log(error.Message);
        promise.Reject(error);
      });

      return promise;
    }

    public static Promise<ParsedJson> ResetPassword(string resetToken, string password)
    {
      Promise<ParsedJson> promise = new Promise<ParsedJson>();
      RequestHelper resParam = new RequestHelper();
      resParam.Uri = WebURIs.AuthenticationUri + "resetPassword";
      resParam.Method = "PUT";
      resParam.ContentType = "application/json";
      // Backslashes are doubled before quotes are escaped, so the backslash added in front of a
      // quote is not doubled again. For example, the password a"b becomes "a\"b" in the body.
      resParam.BodyString = "{\"uid\":\"" + resetToken + "\",\"newPassword\":\"" + password.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";

      RestClient.Put(resParam)
      .Then((response) =>
      {
        promise.Resolve(new ParsedJson(response.Text));
      })
      .Catch((error) =>
      {
        Debug.Log(error.Message);
        promise.Reject(error);
      });

      return promise;
    }

    /// <summary>
    /// This promise never rejects: a blank stored token or a failed probe call both resolve false.
    /// </summary>
    public static Promise<bool> IsCurrentTokenValid()
    {
      Promise<bool> promise = new Promise<bool>();

      //Si pas de token on renvoie faux tout de suite
      if (string.IsNullOrWhiteSpace(PlayerPrefs.GetString("token")))
      {
        promise.Resolve(false);
        return promise;
      }

      //Un appel API nécessitant d'être connecté permet de déterminer si le token n'est plus valide
      Modele.Log.GetLogTypes()
      .Then((types) => {
        // A check that succeeds also marks the session as logged in, so WaitLoging callers are
        // released.
        IsLogged = true;
        promise.Resolve(true);
      })
      .Catch((err) =>
      {
        IsLogged = false;
        promise.Resolve(false);
      });

      return promise;
    }

    /// <summary>
    /// Checks the flag every 50 ms. The task completes only once IsLogged becomes true.
    /// </summary>
    public static async Task WaitLoging()
    {
      while (!IsLogged)
      {
        await Task.Delay(50);
      }
    }

  }
}
