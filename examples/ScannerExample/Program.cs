/*
 * Starts one check per command-line address and waits until one report per address has arrived, or
 * one minute has passed, then cancels all scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AccountAlarm.Common.Logger;
using AccountAlarm.Common.Model;
using AccountAlarm.EmailScanner;

namespace ScannerExample
{
    /// <summary>
    /// Checks the addresses given on the command line with the Scanner and prints each report as it arrives.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments the count is zero, so the wait returns at once.
            var reports = new CountdownEvent(args.Length);
            // In a console program Progress has no synchronization context, so reports arrive on
            // thread pool threads.
            Scanner.Instance.Statusreporter = new Progress<Tuple<string, List<HaveIBeenPwnedModel>>>(report =>
            {
                Console.WriteLine(report.Item1 + ": " + report.Item2.Count + " breach(es)");
                foreach (HaveIBeenPwnedModel breach in report.Item2)
                {
                    Console.WriteLine("  " + breach.Title + " (" + breach.Domain + "): " + breach.Description);
                }
                reports.Signal();
            });

            Scanner.Instance.CheckAllMails(AccountAlarmLogger.Instance, args.Select(mail => new MailCheckModel(mail)).ToList());
            // After one minute the scans are cancelled whether or not every report came in.
            reports.Wait(TimeSpan.FromMinutes(1));
            Scanner.Instance.CancelAllTasks();
        }
    }
}
