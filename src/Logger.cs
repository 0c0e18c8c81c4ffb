/*
 * Lazily creates one Logger under a lock and names its file KAPS_ plus a random number from 1 to
 * 99, then writes a start line through Log. SetFilename and Close only clear the shared fileOpened
 * flag, and Log returns at once while that flag is false.
 */
using System;

namespace KAPSApi
{
	class Logger
	{
		private static readonly object padlock = new object();
		private static string fileName;
		private static Logger instance;
		private static bool fileOpened = false;

		Logger()
		{
		}

		public static Logger Instance
		{
			get
			{
				// The lock makes concurrent first calls create only one instance.
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new Logger();

						Random rnd = new Random();
						int rand = rnd.Next(1, 100);

						string fn = $"KAPS_{rand}.log";

						instance.SetFilename(fn);
						instance.Log("[" + DateTime.Now.ToString("hh:mm:ss.fff tt") + "] Log started.");
					}
					
					return instance;
				}
			}
		}

		~Logger()
		{
			Close();
		}

		public void SetFilename(string fn)
		{
			if (fileOpened)
			{
				fileOpened = false;
			}
			fileName = fn;
			DEBUG.DEBUG_OUT(110, KAPSApi.MAIN.DbgHdr + "Logger::SetFilename(): _____LOGGING IS DISABLED_____\n");
		}

		public void Log(string msg)
		{
			if (!fileOpened)
			{
				return;
			}
		}

		public void Close()
		{
			if (fileOpened)
			{
				fileOpened = false;
			}
		}
	}
}
