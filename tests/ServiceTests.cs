/*
 * Runs the KapsService program under mono as a child process and drives MAIN against it through
 * the two named pipes. Service collects the child's printed lines so a test can wait for proof
 * that a request was accepted. It also feeds the child's standard input, and the service sends
 * each line of that input to its notification subscribers. Parallel runs are disabled because MAIN
 * keeps static state and every service uses the same pipe names.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using KAPSApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KAPSApi.Tests
{
    /// <summary>
    /// The stand-in service as a process, fed through its standard input.
    /// </summary>
    class Service : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public Service(string args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(Service).Assembly.Location), "KapsService.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            // Registered before BeginOutputReadLine so no line is missed; a null Data marks the
            // end of output and is skipped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.True(Printed("serving"));
        }

        public bool Printed(string line)
        {
            string printed;
            // Lines are taken in order and each non-matching line is dropped, so successive calls
            // check order; each wait gives up after 10 seconds without a new line.
            while (lines.TryTake(out printed, 10000))
                if (printed.StartsWith(line))
                    return true;
            return false;
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            // Closing standard input ends the service's read loop, after which it closes its
            // subscriber pipes and exits.
            process.StandardInput.Close();
            process.WaitForExit(10000);
        }
    }

    class Recorder : IKAPSApiNotifyClient
    {
        /// <summary>
        /// Notify runs on the notification thread; the collection lets the test wait for each call
        /// with a timeout.
        /// </summary>
        public readonly BlockingCollection<string> Notifications = new BlockingCollection<string>();

        public void Notify(string notification)
        {
            Notifications.Add(notification);
        }
    }

    public class ServiceTests
    {
        [Fact]
        public void Initialize_ProbesSwitchesTokenAndSendsDirectory()
        {
            using (var service = new Service("first second"))
            {
                MAIN.NeedToSendCurrentDirectory = true;
                // The service accepts both tokens: command 0 goes out with the first, then the
                // token switches to the second, and command 1 sends the working directory, which
                // clears the pending flag.
                Assert.True(MAIN.Initialize("first", "second", null));
                Assert.True(service.Printed("command 0: "));
                Assert.True(service.Printed("command 1: " + Directory.GetCurrentDirectory()));
                Assert.Equal("second", MAIN.Art());
                Assert.False(MAIN.NeedToSendCurrentDirectory);
                Assert.False(MAIN.UnauthorizedPipeAccess);
            }
        }

        [Fact]
        public void Initialize_RefusedSecondToken_SetsFlagAndKeepsDirectoryPending()
        {
            using (var service = new Service("first"))
            {
                MAIN.NeedToSendCurrentDirectory = true;
                // Returns true because the first token got through, but the second is refused: the
                // refusal sets the flag, the directory stays pending and the refused token is
                // kept.
                Assert.True(MAIN.Initialize("first", "wrong", null));
                Assert.True(MAIN.UnauthorizedPipeAccess);
                Assert.True(MAIN.NeedToSendCurrentDirectory);
                Assert.Equal("wrong", MAIN.Art());
            }
        }

        [Fact]
        public void IsServiceRunning_AsksAgainAfterNoAndKeepsYes()
        {
            Assert.False(MAIN.Initialize("first", "second", null));
            Assert.False(MAIN.IsServiceRunning());
            using (var service = new Service("first"))
            {
                Assert.True(MAIN.IsServiceRunning());
            }
            // Once a true answer is seen it is kept, even after the service has exited.
            Assert.True(MAIN.IsServiceRunning());
        }

        [Fact]
        public void Notifications_ReachClient_RestartAfterDeath_AndDisposeEndsThread()
        {
            using (var service = new Service("token"))
            {
                var recorder = new Recorder();
                MAIN.UpdateArt("token");
                MAIN.m_NotificationClient = recorder;
                MAIN.StartNotificationThread();
                // Command -1 is the subscription request on the notification pipe.
                Assert.True(service.Printed("command -1: "));
                service.Send("first notification");
                service.Send("second notification");
                string notification;
                Assert.True(recorder.Notifications.TryTake(out notification, 10000));
                Assert.Equal("first notification", notification);
                Assert.True(recorder.Notifications.TryTake(out notification, 10000));
                Assert.Equal("second notification", notification);

                // a dead notification thread is replaced by the health thread
                var thread = MAIN.m_NotificationThread;
                // Killing the thread makes a new one subscribe again, which shows as a second
                // command -1.
                thread.Abort();
                Assert.True(thread.Join(5000));
                Assert.True(service.Printed("command -1: "));
                service.Send("third notification");
                Assert.True(recorder.Notifications.TryTake(out notification, 10000));
                Assert.Equal("third notification", notification);

                thread = MAIN.m_NotificationThread;
                // Dispose ends the thread and clears m_NotificationThread; the client is then
                // reset so later tests start without one.
                MAIN.Dispose();
                Assert.True(thread.Join(5000));
                Assert.Null(MAIN.m_NotificationThread);
                MAIN.m_NotificationClient = null;
            }
        }
    }
}
