/*
 * Wraps a REST breach-lookup service behind static methods that share one lazily built RestClient.
 * Each method builds a request for its path and executes it on that client. It then turns the HTTP
 * status into a return value or a typed exception. The mail and all-breaches lookups deserialize
 * JSON into HaveIBeenPwnedDtoV2 lists. The all-breaches lookup is awaited through a
 * callback-to-Task bridge. The password-range lookup returns raw text lines.
 */
using AbLog.Commons.Interfaces;
using AccountAlarm.Model.Exceptions;
using RestSharp;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System;

namespace AccountAlarm.Model.HaveIBeenPwned
{
    /// <summary>
    /// this class encapsulates the API to "Have I being Pwned"
    /// </summary>
    public static class HaveIBeenPwnedApi
    {
        /// <summary>
        /// Lazy defers creating the client, and reading its base address from the environment,
        /// until the first request. Changing the variable after that has no effect.
        /// </summary>
        private static readonly Lazy<RestClient> _restClient = new Lazy<RestClient>(SetupRestClient);
        private const string _userAgent = "AccountAlarm";
        /// <summary>
        /// In milliseconds: 10 * 1000 = 10 seconds per request.
        /// </summary>
        private const int _timeout = 10 * 1000;

        /// <summary>
        /// Constructs the rest client for the api
        /// </summary>
        /// <returns></returns>
        static RestClient SetupRestClient()
        {
            // Falls back to the built-in base address when ACCOUNTALARM_API_URL is unset.
            return new RestClient(Environment.GetEnvironmentVariable("ACCOUNTALARM_API_URL") ?? @"https://hackcheck.example/api/v1/")
            {
                UserAgent = _userAgent,
                Timeout = _timeout,
            };
        }

        /// <summary>
        /// Pointer to the rest client
        /// </summary>
        private static RestClient RestClient
        {
            get
            {
                return _restClient.Value;
            }
        }

        public static List<HaveIBeenPwnedDtoV2> GetBreachesForMail(IAbLog log, string mail)
        {
            RestRequest request = new RestRequest(@"breachedaccount/{mail}", Method.GET);
            request.AddUrlSegment("mail", mail);

            // Runs synchronously, so the caller blocks for up to the timeout.
            var response = RestClient.Execute<List<HaveIBeenPwnedDtoV2>>(request);
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return response.Data;
                case HttpStatusCode.NotFound:
                    throw new NotFoundException();
                default:
                    // Status 429 is matched by casting its numeric value to HttpStatusCode.
                    if(response.StatusCode == (HttpStatusCode)429)
                    {
                        throw new TooManyRequestsException("There have been to many requests in a short amount of time");
                    }
                    // Any other status, including transport failures, is reported with its
                    // description, error message and body text.
                    throw new HaveIBeenPwnedException("Status: " + response.StatusCode.ToString() + " " + response.StatusDescription
                                                                  + " " + response.ErrorMessage + " " + response.Content);
            }
        }

        /// <summary>
        /// returns all breaches of the api
        /// </summary>
        /// <returns></returns>
        public async static Task<List<HaveIBeenPwnedDtoV2>> GetAllBreaches()
        {
            RestRequest request = new RestRequest("breaches", Method.GET);

            // Response errors do not fault this task. Its result carries the status, which the
            // switch below inspects.
            var response = await GetAllBreachesAsync(RestClient,request);
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:                   
                    return response.Data;
                case HttpStatusCode.NotFound:
                    throw new NotFoundException();
                default:
                    if (response.StatusCode == (HttpStatusCode)429)
                    {
                        throw new TooManyRequestsException("There have been to many requests in a short amount of time");
                    }

                    throw new HaveIBeenPwnedException($"Status: {response.StatusDescription} {response.ErrorMessage} {response.Content}");
            }
        }

        /// <summary>
        /// This is our password api where we can check if a password is safe.
        /// </summary>
        /// <param name="hash">first 5 chars of a sh1 hash</param>
        /// <returns></returns>
        public static string[] GetPasswordsForHash(string hash)
        {
            // The hash prefix fills the {hash} placeholder in the range path.
            RestRequest request = new RestRequest(@"range/{hash}", Method.GET);
            request.AddUrlSegment("hash", hash);

            var response = RestClient.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The \r\n alternative comes first, so a CRLF pair splits once and not twice. A
                // trailing newline yields a final empty string.
                return Regex.Split(response.Content, @"\r\n|\r|\n");
            }
            // Every non-OK status, including 404 and 429, ends up here as the generic exception.
            throw new HaveIBeenPwnedException("Status: " + response.StatusDescription + " "
                                                         + response.ErrorMessage + " " + response.Content);
        }

        /// <summary>
        /// performs a rest request Async
        /// </summary>
        /// <param name="theRequest"></param>
        /// <returns></returns>
        static Task<IRestResponse<List<HaveIBeenPwnedDtoV2>>> GetAllBreachesAsync(RestClient theClient, RestRequest theRequest)
        {
            // The TaskCompletionSource turns the callback-based ExecuteAsync into an awaitable
            // Task that completes when the callback hands over the response.
            var tcs = new TaskCompletionSource<IRestResponse<List<HaveIBeenPwnedDtoV2>>>();
            theClient.ExecuteAsync<List<HaveIBeenPwnedDtoV2>>(theRequest, response =>
            {
                tcs.SetResult(response);
            });

            return tcs.Task;
        }
    }
}
