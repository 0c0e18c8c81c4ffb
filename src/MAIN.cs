using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;


namespace KAPSApi
{
    class MAIN
    {
        /// <summary>
        /// Token returned by Art(); Initialize and UpdateArt ignore null, so an earlier value
        /// survives a null argument.
        /// </summary>
        private static string _Tok = "";
        internal static bool UnauthorizedPipeAccess = false;

		public static System.Threading.Mutex DataStateMutex = new System.Threading.Mutex();

		public static System.Threading.Mutex ConfigWriteMutex = new System.Threading.Mutex();

        /// <summary>
        /// Last probe result; IsServiceRunning reuses a true value for under 5 seconds.
        /// </summary>
        private static bool ServiceRunning = false;

		internal static int SelectedIndex = 0;
		internal static string SelectedGuid = "";
		internal static Guid SelectedGuidAsGuid = new Guid();

		internal static ulong BootCounter = 0;
		/// <summary>
		/// Starts at ulong.MaxValue and keeps it unless the REGISTRY call assigns the ref argument.
		/// </summary>
		internal static ulong PIEAPIVersionNumber = ulong.MaxValue;
		internal static ulong PIEAPIVersionNumberMIN = ulong.MaxValue;
        internal static ulong UsingDriverScoring = 0;
        internal static ulong NumWifiAdapters = 0;
        internal static ulong MaxScoreDefault = 0;

		internal static string SystemGuidString = "";
		internal static string PIEAPIStatusString = "";
		internal static string DBSPrimaryAdapterGuidString = "";


		internal static string ProfiledNetworksJsonString = "";
		/// <summary>
		/// Cleared only when SendClientDirectory succeeds inside Initialize while the service is
		/// running.
		/// </summary>
		internal static bool NeedToSendCurrentDirectory = true;

		/// <summary>
		/// Set by Initialize, invoked by CallStrobeClient and cleared by DisconnectStrobe.
		/// </summary>
		private static Func<string, string> _StrobeClient = null;
        
        internal static Thread m_NotificationThread = null;
        /// <summary>
        /// Loop condition for both the notification and health threads; StartNotificationThread
        /// sets it true and KillNotificationThread sets it false.
        /// </summary>
        internal static bool m_NotificationThreadRun = true;
        internal static Thread m_NotificationHealthThread = null;

		internal static bool m_IsAdmin = false;
		/// <summary>
		/// The notification thread waits on the pipe, and the health thread restarts it, only while
		/// this is non-null.
		/// </summary>
		internal static IKAPSApiNotifyClient m_NotificationClient = null;

		// for DEBUG_OUT:  "[K-APS/" + GetCurrentProcess().ProcessName + "]"
		internal static string DbgHdr = ("[K-APS/" + Process.GetCurrentProcess().ProcessName + "]");


		/// <summary>
		/// A failed construction in Initialize is logged and leaves this null, so the next
		/// Initialize call tries again.
		/// </summary>
		internal static WlanClient _wlanClient = null;





		/// <summary>
		/// Returns whether the service answered the first pipe probe. art becomes the token before
		/// that probe; when the service is running and art2 is non-null, art2 replaces it
		/// afterwards, so later callers of Art() see art2. A WlanClient construction failure is
		/// logged and does not stop initialization.
		/// </summary>
		public static bool Initialize(
                    string art,
                    string art2,
                    Func<string, string> ClientStrobe)
		{
            try
            {
                if (_wlanClient == null)
                {
					_wlanClient = new WlanClient();
					DEBUG.DEBUG_OUT(200, String.Format("MAIN.Initialize - created _wlanClient {0}\n", _wlanClient));
				}
            }
            catch (Exception e)
            {
                DEBUG.DEBUG_OUT(200, "MAIN.Initialize - EXCEPTION creating _wlanClient -- " + e.Message + "\n");
            }

			// let's always re-check - in case we're running with admin privs for the 1st time
			// or in case we're no longer falsely elevated
			m_IsAdmin = IsUserAdministrator();

            /////////
            _StrobeClient = ClientStrobe;
            if (null != art)
                _Tok = art;

            // The result decides whether art2 and the working directory are sent below.
            ServiceRunning = PIPE_HELPER.SendUINoDelay(0, "", true, false);


			// get initial values from Registry that ARE core/PIE state dependent
            REGISTRY.GetRegistryNumWifiAdapters(ref NumWifiAdapters);



            if (ServiceRunning)
            {
                if (null != art2)
                    _Tok = art2;
                // NeedToSendCurrentDirectory stays true when this send fails or the service is not
                // running.
                if (PIPE_HELPER.SendClientDirectory(Directory.GetCurrentDirectory()))
                    NeedToSendCurrentDirectory = false;
            }
            return ServiceRunning;
        }

        /// <summary>
        /// Returns the callback's result, or null when no callback is set or it throws; exceptions
        /// are logged and never reach the caller.
        /// </summary>
        internal static string CallStrobeClient(string x)
        {
            try
            {
                if (_StrobeClient != null)
                    return _StrobeClient(x);
            }
            catch (Exception e)
            {
                DEBUG.DEBUG_OUT(101, "CallStrobeClient - EXCEPTION " + e.Message + "\n");
				Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] CallStrobeClient - EXCEPTION " + e.Message);
			}
            return null;
        }

        /// <summary>
        /// CallStrobeClient returns null from now until Initialize supplies a new callback.
        /// </summary>
        internal static void DisconnectStrobe()
        {
            _StrobeClient = null;
        }

        internal static void UpdateArt (string art)
        {
            if (null != art)
                _Tok = art;
        }

        /// <summary>
        /// Threads are stopped before the pipes are disposed.
        /// </summary>
        public static void Dispose()
        {
            // because this can throw if the thread doesn't exist
			// or if the thread has been killed if KAPS went out & came back
            DEBUG.DEBUG_OUT(101, "MAIN-Dispose() - killing notification thread\n");
			Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] MAIN-Dispose(): killing notification thread");
			KillNotificationThread(true);
            PIPE_HELPER.DisposeAllPipes();
        }

        internal static string Art()
        {
            return _Tok;
        }

		/// <summary>
		/// Always clears the run flag, which makes both thread loops exit at their next check. With
		/// force it also interrupts the notification thread, which wakes it from Sleep or Join,
		/// stops the health thread, waits up to 1000 ms and aborts the thread if it has not ended,
		/// then drops the reference so StartNotificationThread can create a new one. Without force
		/// the reference stays set.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, ControlThread = true)]
        internal static void KillNotificationThread (bool force)
        {
            m_NotificationThreadRun = false;
            if (force && (m_NotificationThread != null))
            {
                m_NotificationThread.Interrupt();
                KillNotificationHealthThread();
                try
                {
                    // Join returns false when the thread has not ended after 1000 ms; any
                    // exception from Join or Abort is logged below.
                    if (! m_NotificationThread.Join(1000))
                        m_NotificationThread.Abort();
                }
                catch (Exception e)
                {
                    DEBUG.DEBUG_OUT(101, "KillNotificationThread - EXCEPTION " + e.Message + "\n");
					Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] KillNotificationThread - EXCEPTION " + e.Message);
				}

				// Cleared even when Join or Abort threw.
				m_NotificationThread = null;
			}

        }

		/// <summary>
		/// Any exception from Interrupt or Abort is logged, and then the reference is not cleared
		/// because the assignment comes after Abort.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, ControlThread = true)]
		internal static void KillNotificationHealthThread ()
        {
            try
            {
                // never the health thread itself, which calls this when it replaces a dead
                // notification thread
                if ((m_NotificationHealthThread != null) && (m_NotificationHealthThread != Thread.CurrentThread))
                {
                    m_NotificationHealthThread.Interrupt();
                    m_NotificationHealthThread.Abort();
                    m_NotificationHealthThread = null;
                }
            }
            catch (Exception e)
            {
                DEBUG.DEBUG_OUT(101, "KillNotificationHealthThread - EXCEPTION " + e.Message + "\n");
				Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] KillNotificationHealthThread - EXCEPTION " + e.Message);
			}
        }


        /// <summary>
        /// Creates a notification thread only when none is stored: a dead one is force-killed and
        /// replaced, a live one is kept. The run flag is set true in both cases. With
        /// startHealthThread, a new background health thread replaces any previous one, but only
        /// when a new notification thread was created. On any exception the notification thread is
        /// force-killed.
        /// </summary>
        internal static void StartNotificationThread(bool startHealthThread = true)
        {
            bool didStart = false;
            try
            {
                if (m_NotificationThread != null)
                {
                    if (!m_NotificationThread.IsAlive)
                    {
                        DEBUG.DEBUG_OUT(101, "StartNotificationThread - !m_NotificationThread.IsAlive - killing old thread\n");
						Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] StartNotificationThread - !m_NotificationThread.IsAlive - killing old thread");
						// The force kill clears m_NotificationThread so the null check below
						// creates a new thread; when the health thread calls this, the
						// KillNotificationHealthThread inside skips it because it is the current
						// thread.
						KillNotificationThread(true);
                    }
                    else
                    {
                        DEBUG.DEBUG_OUT(101, "StartNotificationThread - m_NotificationThread.IsAlive - leaving old thread\n");
                    }
                }
                // Must follow any kill above, which sets the flag false; otherwise the new
                // thread's loop would exit at once.
                m_NotificationThreadRun = true;
                if (m_NotificationThread == null)
                {
                    m_NotificationThread = new Thread(NotificationThreadFunc);
                    m_NotificationThread.Start();

                    if (startHealthThread)
                    {
                        KillNotificationHealthThread();
                        // IsBackground lets the process exit while this thread is still blocked in
                        // Join.
                        m_NotificationHealthThread = new Thread(NotificationThread_HealthChecker_ThreadFunc) { IsBackground = true };
                        m_NotificationHealthThread.Start();
                    }
                }

                didStart = true;
            }
            catch (Exception e)
            {
                didStart = false;
                DEBUG.DEBUG_OUT(101, "StartNotificationThread - EXCEPTION " + e.Message + "\n");
				Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] StartNotificationThread - EXCEPTION " + e.Message);
			}

            // didStart is false only when the try block threw.
            if (!didStart)
            {
                DEBUG.DEBUG_OUT(101, "StartNotificationThread - FAILURE, killing old thread if present\n");
				Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] StartNotificationThread - FAILURE, killing old thread if present");
				KillNotificationThread(true);
            }
        }



		//// for limiting overuse of pipe IPC to see if service is running
		private static DateTime lastSvcPoll = DateTime.Now;
        /// <summary>
        /// Returns true without IPC when the last result was true and under 5 seconds have passed
        /// since the last probe; otherwise it probes again and restarts the window. Example: a true
        /// probe at 10.0 s answers calls at 12 s and 14.9 s from cache, and a call at 15 s probes
        /// again. A false result is never cached, so every call made while the service is down
        /// probes.
        /// </summary>
        public static bool IsServiceRunning()
        {
            DateTime thisPollTime = DateTime.Now;
            // in case not going through KAPS main process
            if (ServiceRunning)
            {
                TimeSpan deltaTimespan = thisPollTime - lastSvcPoll;
                if (deltaTimespan.TotalSeconds < 5.0)
                {
                    return true;
                }
            }

            ServiceRunning = PIPE_HELPER.SendUINoDelay(0, "", true, true);
            lastSvcPoll = thisPollTime;
            return ServiceRunning;
        }

        /// <summary>
        /// Each getter below passes its static field to REGISTRY by ref and returns it, so a call
        /// that leaves the field unassigned returns the value from before.
        /// </summary>
        public static string SystemGuid()
        {
            REGISTRY.GetRegistrySystemGuid(ref SystemGuidString);
            return SystemGuidString;
        }

        public static string PIEAPIStatus()
        {
            REGISTRY.GetRegistryPIEAPIStatusString(ref PIEAPIStatusString);
            return PIEAPIStatusString;
        }

        public static string DBSPrimaryAdapterGuid()
        {
            REGISTRY.GetRegistryDBSPrimaryAdapterGuid(ref DBSPrimaryAdapterGuidString);
            return DBSPrimaryAdapterGuidString;
        }


        public static string ProfiledNetworksJson()
		{
			REGISTRY.GetProfiledNetworksJson(ref ProfiledNetworksJsonString);
            return ProfiledNetworksJsonString;
		}


        public static ulong GetBootCounter()
        {
            REGISTRY.GetRegistryBootCounter(ref BootCounter);
            return BootCounter;
        }

        public static ulong GetPIEAPIVersion()
        {
            REGISTRY.GetRegistryPIEAPIVersion(ref PIEAPIVersionNumber);
            return PIEAPIVersionNumber;
        }

		/// <summary>
		/// Reset to 0 first, so if the REGISTRY call does not assign it, 0 is returned rather than
		/// an older value.
		/// </summary>
		public static ulong GetUsingDriverScoring()
		{
            UsingDriverScoring = 0;
			REGISTRY.GetRegistryUsingDriverScoring(ref UsingDriverScoring);
			return UsingDriverScoring;
		}

		public static ulong GetPIEAPIVersionMINIMUM()
		{
			REGISTRY.GetRegistryPIEAPIVersionMINIMUM(ref PIEAPIVersionNumberMIN);
			return PIEAPIVersionNumberMIN;
		}

		public static ulong GetNumWifiAdapters()
        {
            REGISTRY.GetRegistryNumWifiAdapters(ref NumWifiAdapters);
            return NumWifiAdapters;
        }

        /// <summary>
        /// This and the three _AC variants share MaxScoreDefault, so each call overwrites the value
        /// the others last returned.
        /// </summary>
        public static ulong APScoreMaxDefault()
        {
            REGISTRY.GetRegistryAPScoreMaxDefault(ref MaxScoreDefault);
            return MaxScoreDefault;
        }

		public static ulong APScoreMaxDefault_AC()
		{
			REGISTRY.GetRegistryAPScoreMaxDefault_AC(ref MaxScoreDefault);
			return MaxScoreDefault;
		}
		public static ulong APScoreMaxDefault_Mid_AC()
		{
			REGISTRY.GetRegistryAPScoreMaxDefault_Mid_AC(ref MaxScoreDefault);
			return MaxScoreDefault;
		}
		public static ulong APScoreMaxDefault_Low_AC()
		{
			REGISTRY.GetRegistryAPScoreMaxDefault_Low_AC(ref MaxScoreDefault);
			return MaxScoreDefault;
		}

		/// <summary>
		/// Any exception while querying the Windows identity leaves isAdmin true, so a failed check
		/// reports administrator rights; both catch blocks log the same message.
		/// </summary>
		public static bool IsUserAdministrator()
		{
			bool isAdmin = true;
			try
			{
				System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
				System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(user);
				isAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			}
			catch (UnauthorizedAccessException)
			{
				DEBUG.DEBUG_OUT(102, DbgHdr + "MAIN.IsUserAdministrator: EXCEPTION, leaving isAdmin = true\n");
			}
			catch (Exception)
			{
				DEBUG.DEBUG_OUT(102, DbgHdr + "MAIN.IsUserAdministrator: EXCEPTION, leaving isAdmin = true\n");
			}
			return isAdmin;
		}

		#region Delay
		/// <summary>Suspends the current thread for a predetermined amount of time.</summary>
		/// <param name="ms">Time, in milliseconds, for which the thread must be suspended.</param>
		public static bool Sleep(int ms)
		{
			// Returns false when Thread.Sleep throws, for example a ThreadInterruptedException
			// after Interrupt, instead of propagating it.
			try
			{
				System.Threading.Thread.Sleep(ms);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}
		#endregion


		#region UnicodeHelpers
		internal static string ToUnicodeStringEx(string str)

		{

			// convert 'str' to a String

			string s = ToUnicodeString(str);



			// create the serializer

			DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(string));



			// use a MemoryStream

			MemoryStream ms = new MemoryStream();



			// serialize to the stream

			jsonSerializer.WriteObject(ms, s);



			// rewind the stream

			ms.Position = 0;



			// read out the result

			StreamReader sr = new StreamReader(ms);

			// StreamReader reads as UTF-8 by default, matching the serializer's default output
			// encoding.
			string d = sr.ReadToEnd();

			sr.Close();



			// trim and trailing quotes

			return d.Trim().Trim(new char[] { '\"' });

		}



		internal static string ToUnicodeString(string str)

		{

			StringBuilder sb = new StringBuilder();



			// enumerate each character

			foreach (char c in str)

			{

				// add the characrers to the result string

				sb.Append("\\u" + ((int)c).ToString("X4"));

			}



			// return the result string

			return sb.ToString();

		}



		internal static string FromUnicodeString(string unicode_escaped)

		{

			// copy the sting

			string s = unicode_escaped;



			// get the regular expression for unilcode literals

			Regex regex = new Regex(@"\\[uU]([0-9A-Fa-f]{4})");



			// convert unicode literals to ordinary characters

			s = regex.Replace(s, match => ((char)int.Parse(match.Value.Substring(2),

							System.Globalization.NumberStyles.HexNumber)).ToString());



			// remove escapes

			s = s.Replace("\\", "");



			// return the result string

			return s;

		}
		#endregion

		#region Candidate
		/// <summary>
		/// Builds the object by concatenation with every value written as a quoted string from its
		/// ToString; classStr is emitted under the key "class". The values are inserted as they
		/// are, with no escaping.
		/// </summary>
		internal static string CandidateToJson(Candidate candidate)
		{
			return "{" +
					"\"ssid\":\"" + candidate.ssid + "\"" +
					", \"bssid\":\"" + candidate.bssid + "\"" +
					", \"channel\":\"" + candidate.channel + "\"" +
					", \"band\":\"" + candidate.band + "\"" +
					", \"auto\":\"" + candidate.auto + "\"" +
					", \"cat\":\"" + candidate.cat + "\"" +
					", \"class\":\"" + candidate.classStr + "\"" +
					", \"channelwidths\":\"" + candidate.channelwidths + "\"" +
					", \"load\":\"" + candidate.load + "\"" +
					", \"lq\":\"" + candidate.lq + "\"" +
					", \"security\":\"" + candidate.security + "\"" +
					", \"score\":\"" + candidate.score + "\"" +
					", \"mumimo\":\"" + candidate.mumimo + "\"" +
					", \"scanned\":\"" + candidate.scanned + "\"" +
					", \"corporate\":\"" + candidate.corporate + "\"" +
					", \"coint\":\"" + candidate.coint + "\"" +
					", \"ano\":\"" + candidate.ano + "\"" +
					", \"hasinternet\":\"" + candidate.hasinternet + "\"" +
					"}";
		}
		/// <summary>
		/// A negative limit means no limit; otherwise at most limit items are written, and 0 yields
		/// []. Separately, the loop stops once i passes 10000, so at most 10001 items are written.
		/// Items are joined by ", ", so two candidates give [{...}, {...}].
		/// </summary>
		internal static string CandidatesToJson(List<Candidate> candidates, int limit = -1)
		{
			string ret = "[";
			var i = 0;
			var needspacing = false;
			foreach (Candidate c in candidates)
			{
				if ((limit >= 0) && (i >= limit))
					break;
				if (needspacing)
					ret += ", ";
				ret += CandidateToJson(c);
				needspacing = true;
				i++;
				if (i > 10000)
					break;
			}
			ret += "]";
			return ret;
		}
		#endregion


		#region Helpers
		/// <summary>
		/// Loops until the run flag is false: when a notification client is set it blocks in
		/// HangOnNotificationPipe, logs any exception and carries on, then sleeps 1 s.
		/// KillNotificationThread clears the flag before it interrupts, so an interrupt caught here
		/// is followed by a loop exit.
		/// </summary>
		private static void NotificationThreadFunc()
        {
            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThreadFunc: ENTRY\n");

			while (m_NotificationThreadRun)
            {
                if ((m_NotificationClient != null) && (m_NotificationThreadRun))
                {
                    try
                    {
                        PIPE_HELPER.HangOnNotificationPipe(-1, "");
                    }
                    catch (Exception e)
                    {
                        DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThreadFunc: EXCEPTION - " + e.Message + ", m_NotificationThreadRun=" + m_NotificationThreadRun + "\n");
                    }
                }

                // pause for 1s before looping again
                if (m_NotificationThreadRun)
                {
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThreadFunc: Sleep EXCEPTION - " + e.Message + "\n");
                    }
                }
			}
            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThreadFunc: EXITING\n");
        }

        /// <summary>
        /// Each pass calls StartNotificationThread(false), which replaces the notification thread
        /// if it has died, then blocks in Join until that thread ends and loops to replace it. With
        /// no notification client it skips the restart; with no thread it polls every 5 s, and
        /// after a failed Join it waits 2 s before the next pass.
        /// </summary>
        private static void NotificationThread_HealthChecker_ThreadFunc()
        {
            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc: ENTRY\n");

            while (m_NotificationThreadRun)
            {
                if ((m_NotificationClient != null) && (m_NotificationThreadRun))
                {
                    // Replaces a dead notification thread; the health thread itself stays.
                    StartNotificationThread(false);         // false = don't start yet another health thread!
                }
                if (m_NotificationThreadRun)
                {
                    if (m_NotificationThread != null)
                    {
                        bool joinException = false;
                        try
                        {
                            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc:[after StartNotificationThread] m_NotificationThread.Join\n");
                            // Join has no timeout; this thread leaves it only when the
                            // notification thread ends or this thread is interrupted or aborted.
                            m_NotificationThread.Join();      // ... WAIT HERE UNTIL NOTIFICATION THREAD DIES ... 
                            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc:[Notification thread terminated?] returned from m_NotificationThread.Join\n");
                        }
                        catch (Exception e)
                        {
                            joinException = true;
                            DEBUG.DEBUG_OUT(102, DbgHdr + String.Format("NotificationThread_HealthChecker_ThreadFunc: m_NotificationThread.Join EXCEPTION - {0} [m_NotificationThreadRun={1}]\n", e.Message, m_NotificationThreadRun));
                        }
                        DEBUG.DEBUG_OUT(102, DbgHdr + String.Format("NotificationThread_HealthChecker_ThreadFunc:[after join][m_NotificationThreadRun={0}][joinException={1}]\n", m_NotificationThreadRun, joinException));

                        // delay an extra 2s after an exception
                        if (joinException)
                        {
                            try
                            {
                                DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc:[after jointException] sleeping\n");
                                Thread.Sleep(2000);
                            }
                            catch (Exception e)
                            {
                                DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc: Sleep EXCEPTION - " + e.Message + "\n");
                            }
                        }
                    }
                    else
                    {
                        // no m_NotificationThread, wait 5s before looping again
                        try
                        {

                            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc:[after StartNotificationThread] sleeping\n");
                            Thread.Sleep(5000);
                        }
                        catch (Exception e)
                        {
                            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc: Sleep EXCEPTION - " + e.Message + "\n");
                        }
                    }
                }
			}
            DEBUG.DEBUG_OUT(102, DbgHdr + "NotificationThread_HealthChecker_ThreadFunc: EXITING\n");
        }
        #endregion


        /// <summary>
        /// Uses a 128-character buffer and returns its text only when GetWindowText returns a
        /// positive count; otherwise it returns an empty string.
        /// </summary>
        internal static string GetForegroundWindowTitle()
        {
            const int nChars = 128;
            StringBuilder Buff = new StringBuilder(nChars);
            IntPtr handle = NativeMethods.GetForegroundWindow();

            if (NativeMethods.GetWindowText(handle, Buff, nChars) > 0)
            {
                return Buff.ToString();
            }
            return "";
        }


	}
}
