/*
 * Posts an address and its code as form parameters to the URL in ACCOUNTALARM_ACCESSCODE_URL, or
 * the default when that variable is unset.
 */
using System;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;
using RestSharp;

namespace AccountAlarm.Model
{
    /// <summary>
    /// The access-code service: it mails an address its access code.
    /// </summary>
    public static class CobiInvitationApi
    {
        private static string AccessCodeUrl => Environment.GetEnvironmentVariable("ACCOUNTALARM_ACCESSCODE_URL") ?? "https://hackcheck.example/accesscode";

        public static Task RequestAccessCode(string mail, string code, IAbLog log)
        {
            var request = new RestRequest(Method.POST);
            request.AddParameter("mail", mail);
            request.AddParameter("code", code);
            return new RestClient(AccessCodeUrl).ExecuteAsync(request).ContinueWith(task =>
            {
                // An unsuccessful answer is only logged, so the returned task still completes; if
                // the request itself faulted, task.Result throws here and the returned task faults
                // instead.
                if (!task.Result.IsSuccessful)
                    log.Error("Requesting the access code for " + mail + " failed: " + task.Result.StatusCode + " " + task.Result.ErrorMessage);
            });
        }
    }
}
