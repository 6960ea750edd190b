using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AbDefault;
using AbLanguage;
using AbLanguage.Model;
using AccountAlarm.Common.Logger;
using ServiceStandIn;
using Xunit;

// The stand-in is shared and limits the breach requests of all tests together, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccountAlarmTests
{
    /// <summary>
    /// Starts the service stand-in once on a free loopback port, points every service setting at it, keeps the
    /// stored files in a folder of their own and sets up the application as the program does.
    /// </summary>
    internal static class StandIn
    {
        public static readonly string Url;
        public static readonly StandInServer Server;

        static StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Server = new StandInServer(Url);
            Server.Start();

            Environment.SetEnvironmentVariable("ACCOUNTALARM_API_V2_URL", Url + "api/v2/");
            Environment.SetEnvironmentVariable("ACCOUNTALARM_API_URL", Url + "api/v1/");
            Environment.SetEnvironmentVariable("ACCOUNTALARM_TRANSLATION_URL", Url + "translate");
            Environment.SetEnvironmentVariable("ACCOUNTALARM_ACCESSCODE_URL", Url + "accesscode");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);

            AbstractApplication.Log = AccountAlarmLogger.Instance;
            AbstractApplication.Language = new LanguageSelection(LanguageMeta.English);
        }

        public static void Start()
        {
        }

        /// <summary>
        /// Waits out the stand-in's limit, which answers 429 to breach requests closer together than 1.5 s.
        /// </summary>
        public static void AwaitRateLimit()
        {
            Thread.Sleep(1600);
        }
    }
}
