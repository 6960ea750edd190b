/*
 * Fetches breach records from a HaveIBeenPwned-style web API and turns them into
 * HaveIBeenPwnedModel lists, either for one mail address or for all breaches. A single lazily
 * created instance configures process-wide TLS and certificate checking on first access, so
 * callers should obtain it through Instance before issuing requests. Per-address lookups translate
 * HTTP and network failures into the library's own exceptions, while the full breach list is
 * returned sorted and lets its errors propagate.
 */
using System;
using System.Net;
using System.Collections.Generic;
using AccountAlarm.Common.Model;
using System.IO;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AccountAlarm.HaveIBeenPwnedApi.Exceptions;
using System.Net.Sockets;

namespace AccountAlarm.HaveIBeenPwnedApi
{
    public class HaveIBeenPwnedAccess
    {
        /// <summary>
        /// Guards creation of the shared instance; the null check is repeated inside the lock so
        /// two threads racing past the first check still create only one object.
        /// </summary>
        private static readonly Object _accessLock = new object();
        private static HaveIBeenPwnedAccess _instance;

        /// <summary>
        /// The service's base address, read on every call from ACCOUNTALARM_API_V2_URL.
        /// </summary>
        private static string BaseUrl => Environment.GetEnvironmentVariable("ACCOUNTALARM_API_V2_URL") ?? "https://haveibeenpwned.com/api/v2/";

        private HaveIBeenPwnedAccess ()
        {

        }

        /// <summary>
        /// The first access also sets ServicePointManager globally to TLS 1.2 and installs the
        /// certificate callback, so it changes every HttpWebRequest in the process.
        /// </summary>
        public static HaveIBeenPwnedAccess Instance {
            get {
                if(_instance == null){
                    lock(_accessLock){
                        if(_instance == null){
                            _instance = new HaveIBeenPwnedAccess ();
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(_instance.ValidateServerCertificate);
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors at
        /// all.
        /// </summary>
        private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public List<HaveIBeenPwnedModel> GetResultsForMail(string mail)
        {
            // The address is appended to the path as given, with no URL encoding.
            string reqString = BaseUrl + "breachedaccount/" + mail;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(reqString);
                req.UserAgent = "Pwnage-Checker-For-iOS";
                // HttpWebRequest normally raises WebException for error statuses, so 404 and 429
                // usually reach the WebException handler rather than the branches below.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    JsonSerializer serializer = new JsonSerializer();
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        return serializer.Deserialize<List<HaveIBeenPwnedModel>>(jsonReader);
                    }
                }
                else if (resp.StatusCode == (HttpStatusCode)429)
                {
                    throw new TooManyRequestsException("There have been to many requests in a short amount of time");
                }else if(resp.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new NotFoundException();
                }
                else{
                    throw new Exception();
                }

            }
            catch (WebException ex)
            {
                // DNS or connection failures become NoInternetException; because it is thrown from
                // a catch clause, the general Exception handler further down does not intercept
                // it.
                if (ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new NoInternetException();
                }
                // A protocol error still carries the server response, so 404 and 429 are mapped to
                // the same errors as the success path; with no response the original exception is
                // rethrown. The response is closed on the way out, so its connection is released.
                using (HttpWebResponse errorResponse = ex.Response as HttpWebResponse)
                {
                    if (errorResponse == null)
                    {
                        throw ex;
                    }
                    if (errorResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new NotFoundException();
                    }
                    if ((int)errorResponse.StatusCode == 429)
                    {
                        throw new TooManyRequestsException("There have been to many requests in a short amount of time");
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception e)
            {
                // This handler sees exceptions thrown inside the try, including those raised for
                // non-OK statuses there. The lowercase message text is searched for "429" or "404"
                // to map them; anything else is rethrown unchanged.
                Console.WriteLine(e);
                if (e.Message.ToLower().IndexOf("429") > -1)
                {
                    throw new TooManyRequestsException("There have been to many requests in a short amount of time");
                }
                else if(e.Message.ToLower().IndexOf("404") > -1)
                {
                    throw new NotFoundException();
                }
                else{
                    throw e;
                }
            }
        }

        public List<HaveIBeenPwnedModel> GetAllBreaches()
        {
            // Unlike the per-address lookup, this method maps no status codes, so every request or
            // parsing failure reaches the caller as is.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(BaseUrl + "breaches");
            req.UserAgent = "Pwnage-Checker-For-iOS";
            try
            {
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    string result = sr.ReadToEnd();
                    List<HaveIBeenPwnedModel> ret_list = JsonConvert.DeserializeObject<List<HaveIBeenPwnedModel>>(result);
                    // Sorts in place by ModifiedDate in ascending order, so the breach modified
                    // longest ago comes first.
                    ret_list.Sort((r1, r2) => r1.ModifiedDate.CompareTo(r2.ModifiedDate));
                    return ret_list;
                }
            }
            catch (Exception e)
            {
                // Rethrows the caught exception without wrapping it.
                throw e;
            }
        }
    }
}
