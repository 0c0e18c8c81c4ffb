using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using KAPSApi;
using Microsoft.Win32;
using Xunit;

namespace KAPSApi.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Registry_ReadsPublishedState_AndKeepsRefWhenValueMissing()
        {
            // CreateSubKey opens the key or creates it, so the test needs write access to HKLM.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\K-APS"))
            {
                key.SetValue("SystemGuid", "guid-1");
                key.SetValue("PIEAPIStatus", "ready");
                key.SetValue("DBSPrimaryAdapterGuid", "adapter-1");
                key.SetValue("ProfiledNetworksJson", "[]");
                key.SetValue("BootCounter", 7L, RegistryValueKind.QWord);
                key.SetValue("PIEAPIVersion", 3L, RegistryValueKind.QWord);
                key.SetValue("PIEAPIVersionMINIMUM", 2L, RegistryValueKind.QWord);
                // Stored as a DWORD so the int branch of the number reader is covered; the others
                // are QWORDs.
                key.SetValue("UsingDriverScoring", 1, RegistryValueKind.DWord);
                key.SetValue("NumWifiAdapters", 2L, RegistryValueKind.QWord);
                key.SetValue("APScoreMaxDefault", 100L, RegistryValueKind.QWord);
                key.SetValue("APScoreMaxDefault_AC", 90L, RegistryValueKind.QWord);
                key.SetValue("APScoreMaxDefault_Mid_AC", 60L, RegistryValueKind.QWord);
                key.SetValue("APScoreMaxDefault_Low_AC", 30L, RegistryValueKind.QWord);

                Assert.Equal("guid-1", MAIN.SystemGuid());
                Assert.Equal("ready", MAIN.PIEAPIStatus());
                Assert.Equal("adapter-1", MAIN.DBSPrimaryAdapterGuid());
                Assert.Equal("[]", MAIN.ProfiledNetworksJson());
                Assert.Equal(7UL, MAIN.GetBootCounter());
                Assert.Equal(3UL, MAIN.GetPIEAPIVersion());
                Assert.Equal(2UL, MAIN.GetPIEAPIVersionMINIMUM());
                Assert.Equal(1UL, MAIN.GetUsingDriverScoring());
                Assert.Equal(2UL, MAIN.GetNumWifiAdapters());
                Assert.Equal(100UL, MAIN.APScoreMaxDefault());
                Assert.Equal(90UL, MAIN.APScoreMaxDefault_AC());
                Assert.Equal(60UL, MAIN.APScoreMaxDefault_Mid_AC());
                Assert.Equal(30UL, MAIN.APScoreMaxDefault_Low_AC());

                // With these values deleted, the getters return the caller's preset:
                // GetPIEAPIVersion returns what PIEAPIVersionNumber held, UsingDriverScoring falls
                // to 0, and SystemGuid keeps the last value read.
                key.DeleteValue("PIEAPIVersion");
                key.DeleteValue("UsingDriverScoring");
                key.DeleteValue("SystemGuid");
                MAIN.PIEAPIVersionNumber = ulong.MaxValue;
                Assert.Equal(ulong.MaxValue, MAIN.GetPIEAPIVersion());
                Assert.Equal(0UL, MAIN.GetUsingDriverScoring());
                Assert.Equal("guid-1", MAIN.SystemGuid());
            }
        }

        [Fact]
        public void StrobeAndToken_WithoutService()
        {
            // No service runs, so Initialize returns false, yet it still stores the first token
            // and the callback.
            Assert.False(MAIN.Initialize("first", "second", x => "strobe " + x));
            Assert.Equal("first", MAIN.Art());
            Assert.Equal("strobe x", MAIN.CallStrobeClient("x"));
            MAIN.UpdateArt("third");
            // A null token is ignored, so the earlier token stays.
            MAIN.UpdateArt(null);
            Assert.Equal("third", MAIN.Art());
            MAIN.DisconnectStrobe();
            Assert.Null(MAIN.CallStrobeClient("x"));

            // Null tokens leave the token unchanged, and a callback that throws makes
            // CallStrobeClient return null instead of passing the exception on.
            MAIN.Initialize(null, null, x => { throw new InvalidOperationException(); });
            Assert.Equal("third", MAIN.Art());
            Assert.Null(MAIN.CallStrobeClient("x"));
        }

        [Fact]
        public void IsUserAdministrator_FollowsUser()
        {
            Assert.Equal(Environment.UserName == "root", MAIN.IsUserAdministrator());
        }

        [Fact]
        public void Sleep_FalseWhenInterruptedOrOutOfRange()
        {
            Assert.True(MAIN.Sleep(1));
            // -1 would mean an endless wait, so -2 is the nearest value out of range; Sleep
            // reports it with false.
            Assert.False(MAIN.Sleep(-2));

            bool slept = true;
            var sleeper = new Thread(() => slept = MAIN.Sleep(10000));
            sleeper.Start();
            Thread.Sleep(200);
            // Interrupting the thread ends the 10-second sleep early, and Sleep returns false.
            sleeper.Interrupt();
            Assert.True(sleeper.Join(5000));
            Assert.False(slept);
        }

        [Fact]
        public void Unicode_EscapesAndRoundTrips()
        {
            Assert.Equal(@"\u0041\u00E9", MAIN.ToUnicodeString("A\u00e9"));
            Assert.Equal(@"\\u0041\\u00E9", MAIN.ToUnicodeStringEx("A\u00e9"));
            string text = "Caf\u00e9 \u65e5\u672c \"x\"";
            // Both escaped forms decode back to the same text, quotes and non-Latin letters
            // included.
            Assert.Equal(text, MAIN.FromUnicodeString(MAIN.ToUnicodeString(text)));
            Assert.Equal(text, MAIN.FromUnicodeString(MAIN.ToUnicodeStringEx(text)));
        }

        [Fact]
        public void CandidatesToJson_WritesFieldsAndHonoursLimits()
        {
            var candidate = new Candidate
            {
                ssid = "home", bssid = "aa:bb", channel = 36, band = "5GHz", auto = true, cat = "A",
                classStr = "ac", channelwidths = "80", load = 10, lq = 90, security = "WPA2", score = 77,
                mumimo = false, scanned = true, corporate = false, coint = 1, ano = 2, hasinternet = true,
            };
            // Every value is quoted, numbers included, booleans print as True or False, and fields
            // are separated by a comma and a space.
            string json = "{\"ssid\":\"home\", \"bssid\":\"aa:bb\", \"channel\":\"36\", \"band\":\"5GHz\", \"auto\":\"True\", "
                + "\"cat\":\"A\", \"class\":\"ac\", \"channelwidths\":\"80\", \"load\":\"10\", \"lq\":\"90\", "
                + "\"security\":\"WPA2\", \"score\":\"77\", \"mumimo\":\"False\", \"scanned\":\"True\", "
                + "\"corporate\":\"False\", \"coint\":\"1\", \"ano\":\"2\", \"hasinternet\":\"True\"}";
            Assert.Equal(json, MAIN.CandidateToJson(candidate));

            var three = new List<Candidate> { candidate, candidate, candidate };
            // A limit of 2 keeps the first two of three; with no limit all three are written, and
            // a limit of 0 or an empty list gives [].
            Assert.Equal("[" + json + ", " + json + "]", MAIN.CandidatesToJson(three, 2));
            Assert.Equal("[" + json + ", " + json + ", " + json + "]", MAIN.CandidatesToJson(three));
            Assert.Equal("[]", MAIN.CandidatesToJson(three, 0));
            Assert.Equal("[]", MAIN.CandidatesToJson(new List<Candidate>()));
            Assert.Throws<NullReferenceException>(() => MAIN.CandidatesToJson(null));
        }

        [Fact]
        public void ForegroundWindowTitle_CutTo127_EmptyWithoutWindow()
        {
            try
            {
                // Here the title comes from FOREGROUND_WINDOW_TITLE, and non-ASCII letters pass
                // through unchanged.
                Environment.SetEnvironmentVariable("FOREGROUND_WINDOW_TITLE", "Caf\u00e9 \u2014 editor");
                Assert.Equal("Caf\u00e9 \u2014 editor", MAIN.GetForegroundWindowTitle());
                Environment.SetEnvironmentVariable("FOREGROUND_WINDOW_TITLE", new string('t', 200));
                // A 200-character title comes back cut to its first 127 characters.
                Assert.Equal(new string('t', 127), MAIN.GetForegroundWindowTitle());
            }
            finally
            {
                // Cleared in finally so later tests see no title, which the last assertion relies
                // on to get an empty string.
                Environment.SetEnvironmentVariable("FOREGROUND_WINDOW_TITLE", null);
            }
            Assert.Equal("", MAIN.GetForegroundWindowTitle());
        }

        [Fact]
        public void Debug_PrintsOnlyListedLevels_AndLogsBracedPrefix()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                // SET_LEVELS keeps this array itself, so changing levels[0] to 102 below makes
                // level 102 print.
                int[] levels = { 101 };
                DEBUG.SET_LEVELS(levels);
                DEBUG.DEBUG_OUT(101, "shown;");
                DEBUG.DEBUG_OUT(102, "hidden;");
                levels[0] = 102;
                DEBUG.DEBUG_OUT(102, "changed;");
                // Printed while only 102 is listed; the braces come out as written, so the prefix
                // is not used as a format string.
                DEBUG.LogException("prefix {x}", new Exception("boom"));
                DEBUG.SET_LEVELS_ALL();
                DEBUG.DEBUG_OUT(200, "all;");
                // An empty list prints no level, so none; is absent from the output.
                DEBUG.SET_LEVELS(new int[] { });
                DEBUG.DEBUG_OUT(200, "none;");
                listener.Flush();
                Assert.Equal("shown;changed;" + MAIN.DbgHdr + "prefix {x} EXCEPTION - boom\nall;", output.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
