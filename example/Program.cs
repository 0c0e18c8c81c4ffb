/*
 * Shows a console app using the KAPSApi client. It initializes with two tokens from the command
 * line and a callback that answers each request by prefixing it with fixed text. It prints whether
 * the service answered and whether a token was refused, prints every value the service publishes,
 * then prints notifications until Enter is pressed. The client must be set before the notification
 * thread starts, and Dispose ends that thread.
 */
using System;
using KAPSApi;

namespace Example
{
    /// <summary>
    /// Prints each notification the service sends.
    /// </summary>
    class Printer : IKAPSApiNotifyClient
    {
        public void Notify(string notification)
        {
            Console.WriteLine("notification: " + notification);
        }
    }

    /// <summary>
    /// An app using KAPSApi: mono Example.exe TOKEN TOKEN2
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Both tokens must be given; with fewer arguments the indexing throws before anything
            // is printed.
            bool running = MAIN.Initialize(args[0], args[1], request => "example got " + request);
            Console.WriteLine("service running: " + running + ", unauthorized: " + MAIN.UnauthorizedPipeAccess);

            Console.WriteLine("SystemGuid: " + MAIN.SystemGuid() + ", PIEAPIStatus: " + MAIN.PIEAPIStatus()
                + ", DBSPrimaryAdapterGuid: " + MAIN.DBSPrimaryAdapterGuid());
            Console.WriteLine("BootCounter: " + MAIN.GetBootCounter() + ", PIEAPIVersion: " + MAIN.GetPIEAPIVersion()
                + " (minimum " + MAIN.GetPIEAPIVersionMINIMUM() + "), NumWifiAdapters: " + MAIN.GetNumWifiAdapters()
                + ", UsingDriverScoring: " + MAIN.GetUsingDriverScoring());
            Console.WriteLine("APScoreMaxDefault: " + MAIN.APScoreMaxDefault() + ", _AC: " + MAIN.APScoreMaxDefault_AC()
                + ", _Mid_AC: " + MAIN.APScoreMaxDefault_Mid_AC() + ", _Low_AC: " + MAIN.APScoreMaxDefault_Low_AC());
            Console.WriteLine("ProfiledNetworksJson: " + MAIN.ProfiledNetworksJson());

            MAIN.m_NotificationClient = new Printer();
            MAIN.StartNotificationThread();
            Console.WriteLine("listening for notifications; press Enter to stop");
            Console.ReadLine();
            MAIN.Dispose();
        }
    }
}
