/*
 * Filters diagnostic output by numeric level and forwards log lines, stamped with a 12-hour time,
 * to the Logger singleton. A message reaches Trace only when its level is in the levels array,
 * which starts empty, so nothing is traced until SET_LEVELS or SET_LEVELS_ALL runs.
 */
using System;

namespace KAPSApi
{
    class DEBUG
    {
        #region Levels
        static int[] levels = new int[] { };

        public static void SET_LEVELS(int[] array)
        {
            // Keeps the caller's array reference, so later changes to that array change the
            // filter.
            levels = array;
        }

        public static void SET_LEVELS_ALL ()
        {
            levels = new int[] { 101, 102, 106, 107, 108, 109, 110, 111, 112, 113, 114, 200 };
        }

        #endregion

        public static void DEBUG_OUT(int level, string message)
        {
            if (Array.IndexOf(levels, level) >= 0)
                System.Diagnostics.Trace.Write(message);
        }

        public static void LogException(string prefix, Exception e)
        {
            DEBUG_OUT(102, KAPSApi.MAIN.DbgHdr + prefix + " EXCEPTION - " + e.Message + "\n");
            var newmsg = String.Format("{0} EXCEPTION {1}", prefix, e.Message);
			Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] " + newmsg);
		}

        public static void Log (string logmsg)
        {
            Logger.Instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] " + logmsg);
        }
    }
}
