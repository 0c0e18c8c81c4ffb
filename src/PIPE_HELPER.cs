using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace KAPSApi
{
    /// <summary>
    /// The app's side of the service's two named pipes. A request is one line,
    /// token|command|data, with the token from MAIN.Art(); the service answers one line, OK or
    /// UNAUTHORIZED.
    /// </summary>
    class PIPE_HELPER
    {
        private const string RequestPipeName = "KAPSApi";
        private const string NotifyPipeName = "KAPSApiNotify";
        // short, so an absent or busy service is not waited for
        private const int ConnectTimeoutMs = 500;

        private static NamedPipeClientStream m_NotifyPipe = null;

        private static void SendLine(Stream pipe, int command, string data)
        {
            byte[] line = Encoding.UTF8.GetBytes(MAIN.Art() + "|" + command + "|" + data + "\n");
            pipe.Write(line, 0, line.Length);
            pipe.Flush();
        }

        /// <summary>
        /// True only for OK; sets MAIN.UnauthorizedPipeAccess from the answer.
        /// </summary>
        private static bool ReadAnswer(StreamReader reader)
        {
            string answer = reader.ReadLine();
            MAIN.UnauthorizedPipeAccess = (answer == "UNAUTHORIZED");
            return (answer == "OK");
        }

        /// <summary>
        /// True when the service answered OK, or, without waitForReply, when the line went out.
        /// quiet leaves a failure unlogged.
        /// </summary>
        internal static bool SendUINoDelay(int command, string data, bool waitForReply, bool quiet)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", RequestPipeName, PipeDirection.InOut))
                {
                    pipe.Connect(ConnectTimeoutMs);
                    SendLine(pipe, command, data);
                    if (!waitForReply || ReadAnswer(new StreamReader(pipe)))
                        return true;
                }
                if (!quiet)
                    DEBUG.DEBUG_OUT(101, MAIN.DbgHdr + "PIPE_HELPER.SendUINoDelay(" + command + ") - not accepted, UnauthorizedPipeAccess=" + MAIN.UnauthorizedPipeAccess + "\n");
            }
            catch (Exception e)
            {
                if (!quiet)
                    DEBUG.LogException("PIPE_HELPER.SendUINoDelay(" + command + ")", e);
            }
            return false;
        }

        internal static bool SendClientDirectory(string directory)
        {
            return SendUINoDelay(1, directory, true, false);
        }

        /// <summary>
        /// Subscribes on the notification pipe and hands each line to MAIN.m_NotificationClient
        /// until the service closes the pipe. A failure to connect throws to the caller.
        /// </summary>
        internal static void HangOnNotificationPipe(int command, string data)
        {
            var pipe = new NamedPipeClientStream(".", NotifyPipeName, PipeDirection.InOut);
            m_NotifyPipe = pipe;
            using (pipe)
            {
                pipe.Connect(ConnectTimeoutMs);
                SendLine(pipe, command, data);
                var reader = new StreamReader(pipe);
                if (!ReadAnswer(reader))
                {
                    DEBUG.DEBUG_OUT(102, MAIN.DbgHdr + "PIPE_HELPER.HangOnNotificationPipe - not accepted\n");
                    return;
                }
                string notification;
                while ((notification = reader.ReadLine()) != null)
                {
                    MAIN.m_NotificationClient.Notify(notification);
                }
            }
        }

        /// <summary>
        /// Disposing the notification pipe wakes a read blocked on it.
        /// </summary>
        internal static void DisposeAllPipes()
        {
            if (m_NotifyPipe != null)
                m_NotifyPipe.Dispose();
        }
    }
}
