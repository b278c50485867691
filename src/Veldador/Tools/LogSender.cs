/*
 * At startup, uploads the previous session's player log for the signed-in user and deletes that
 * user's stored logs older than seven days. SendLogs does nothing for the ResponsableDeSite job or
 * when the log file is missing. The cleanup builds a delete mutation by text substitution, posts
 * it with the stored bearer token and reads the affected row count from the raw reply.
 */
using Veldador.Web;
using Veldador.Web.GQL;
using Proyecto26;
using RSG;
using System;
using System.Collections.Generic;
using IXMETEC.Tools;
using UnityEngine;

using Veldador.Config;
using Veldador.Modele;

namespace Veldador.Tools
{
    public static class LogSender
    {
        /// <summary>
        /// Expands %USERPROFILE% and adds the company and product folders under AppData/LocalLow to
        /// reach the previous session's log file.
        /// </summary>
        private static readonly string LogPath = Environment.ExpandEnvironmentVariables("%USERPROFILE%/AppData/LocalLow/") + UnityEngine.Application.companyName + "/" + UnityEngine.Application.productName + "/Player-prev.log";
        
        /// <summary>
        /// {0} and {1} are filled with Replace, not string.Format, which would reject the literal
        /// GraphQL braces.
        /// </summary>
        private static readonly string DeleteLogsQuery = "mutation{delete_logs_users(where:{user_id:{_eq:\"{0}\"}{1}}){affected_rows}}";
        private static readonly string DeleteLogsQuery_CreatedBefore = ",created_at:{_lte:\"{0}\"}";

        [RuntimeInitializeOnLoadMethod]
        public static async void SendLogs()
        {
            if (VeldadorConfig.CurrentJob == VeldadorConfig.Job.ResponsableDeSite || !System.IO.File.Exists(LogPath))
            {
                return;
            }
            
            // The user id, the upload and the cleanup all come from the sign-in, so it is awaited
            // first.
            await Authentication.WaitLoging();

            LogsUser log = new LogsUser
            {
                UserId = PlayerPrefs.GetString("user.id"),
                Content = Utilities.ReadFile(LogPath, false).Replace("\"", "''").Replace("\\", "/")
            };
            // Upload and cleanup start one after the other without waiting on each other; failures
            // are only logged.
            GraphQL.Insert(log, null, "insert").Then(delegate (ParsedJson response)
            {
                TaggedLog.Log(TaggedLog.LogTag.Test, "log_users sended");
            }).Catch(delegate (Exception error)
            {
                TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, "Failed to send log_users. Error : " + error);
            });

            ClearUserLogsBeforeLastWeek().Then(delegate (int count)
            {
                TaggedLog.Log(TaggedLog.LogTag.Test, $"{count} log_users deleted");
            }).Catch(delegate (Exception error)
            {
                TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, "Failed to delete log_users. Error : " + error);
            });
        }

        public static Promise<int> ClearUserLogsBeforeLastWeek()
        {
            return ClearUserLogs(DateTime.Now.AddDays(-7));
        }

        /// <summary>
        /// DateTime.MinValue means no date filter: {1} becomes empty and every log of the user
        /// matches. Any other date adds created_at ≤ that date in round-trip "o" format.
        /// </summary>
        public static Promise<int> ClearUserLogs(DateTime from)
        {
            Promise<int> promise = new Promise<int>();
            string query = DeleteLogsQuery.Replace("{0}", PlayerPrefs.GetString("user.id"));
            if (from != DateTime.MinValue)
            {
                query = query.Replace("{1}", DeleteLogsQuery_CreatedBefore.Replace("{0}", from.ToString("o")));
            }
            else
            {
                query = query.Replace("{1}", "");

            }

            // Quotes inside the mutation are escaped to \" before it is wrapped as the JSON body
            // {"query":"..."}.
            query = "{\"query\":\"" + query.Replace("\"", "\\\"") + "\"}";

            var options = new RequestHelper
            {
                Uri = WebURIs.HasuraUri,
                Method = "GET",
                Headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + PlayerPrefs.GetString("token") }
                },
                ContentType = "application/json",
                BodyString = query
            };

            RestClient.Post(options).Then(delegate (ResponseHelper response)
            {
                // Expects exactly one occurrence of "affected_rows" followed by a number ending at
                // "}}}". Example: ...\"affected_rows\" : 3}}} yields 3. Anything else resolves 0;
                // only a failed request rejects.
                string[] affectedRows = response.Text.Split(new string[] { "\"affected_rows\" : " }, StringSplitOptions.None);
                if (affectedRows.Length == 2)
                {
                    if (int.TryParse(affectedRows[1].Split(new string[] { "}}}" }, StringSplitOptions.None)[0], out int result))
                    {
                        promise.Resolve(result);
                    }
                    else
                    {
                        promise.Resolve(0);
                    }

                }
                else
                {
                    promise.Resolve(0);
                }
            }).Catch(delegate (Exception error)
            {
                promise.Reject(error);
            });

            return promise;
        }
    }
}
