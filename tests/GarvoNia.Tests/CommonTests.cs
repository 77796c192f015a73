/*
 * Tests Config's ini and json settings, MHCommon's server addresses, EventMgr's receivers and
 * dispatch thread, and TimerMgr's queued start. Config, EventMgr and TimerMgr are single shared
 * instances whose state outlives a test, so several tests put back the values they change, and the
 * event tests reset dispatch with TestSupport.InitEventsHere first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GarvoNia.Common;
using Xunit;

namespace GarvoNia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void IniKeepsValuesAcrossSectionsAndGivesDefaultForMissingKey()
        {
            Config config = Config.Instance();
            // Read before any write, so the fourth argument is what comes back for a key the file
            // lacks.
            Assert.Equal("0", config.ReadIniString("wallpaper", "administrator", "0", "round.ini"));

            config.WriteIniString("wallpaper", "administrator", "1", "round.ini");
            config.WriteIniString("other", "administrator", "7", "round.ini");
            config.WriteIniString("wallpaper", "server", "https://localhost:5001", "round.ini");
            // One key is written in two sections and overwritten once; the reads below expect the
            // last value per section, with the other section and the other key unaffected.
            config.WriteIniString("wallpaper", "administrator", "0", "round.ini");

            Assert.Equal("0", config.ReadIniString("wallpaper", "administrator", "x", "round.ini"));
            Assert.Equal("7", config.ReadIniString("other", "administrator", "x", "round.ini"));
            Assert.Equal("https://localhost:5001", config.ReadIniString("wallpaper", "server", "x", "round.ini"));
            Assert.Equal("x", config.ReadIniString("wallpaper", "missing", "x", "round.ini"));
            Assert.True(File.Exists(MHCommon.InitWallPaperTempPath + "round.ini"));
        }

        [Fact]
        public void SettingsStartAtTheirDefaultsAndAreWrittenWhenChanged()
        {
            Config config = Config.Instance();
            // The expected defaults of a fresh data folder, before any Set call.
            Assert.True(config.GetBoolValue("optimize_notify"));
            Assert.False(config.GetBoolValue("startup"));
            Assert.Equal(0, config.GetIntValue("last_day"));
            Assert.Equal("", config.GetStringValue("recent"));

            config.SetIntValue("last_day", 20261213);
            config.SetBoolValue("optimize_notify", value: false);

            Assert.Equal(20261213, config.GetIntValue("last_day"));
            Assert.False(config.GetBoolValue("optimize_notify"));
            string saved = File.ReadAllText(MHCommon.InitWallPaperTempPath + "config.json");
            Assert.Contains("20261213", saved);
            Assert.Contains("optimize_notify", saved);
            // Both values are put back because Config is one shared instance whose values persist
            // in config.json.
            config.SetBoolValue("optimize_notify", true);
            config.SetIntValue("last_day", 0);
        }

        [Fact]
        public void ServerSettingPointsEveryAddressAtAnotherServer()
        {
            Assert.StartsWith("https://", MHCommon.GetResourceUrl());
            // Switching setIsPublished must change the feedback address; it is set back to true
            // before the rest of the test.
            MHCommon.setIsPublished(false);
            string inner = MHCommon.GetFeedbackUrl();
            MHCommon.setIsPublished(true);
            Assert.NotEqual(inner, MHCommon.GetFeedbackUrl());

            // A server value in wp.ini must replace the host of every address; it has a trailing
            // slash to check that the slash is not doubled.
            Config.Instance().WriteIniString("wallpaper", "server", "https://localhost:5001/", "wp.ini");
            try
            {
                Assert.StartsWith("https://localhost:5001/", MHCommon.GetResourceUrl());
                Assert.StartsWith("https://localhost:5001/", MHCommon.GetFeedbackUrl());
                Assert.StartsWith("https://localhost:5001/", MHCommon.GetUpdateInfoUrl());
                Assert.DoesNotContain("//", MHCommon.GetResourceUrl().Substring(8));
            }
            finally
            {
                // The empty server value is written back in finally, so later tests get the
                // default addresses even when an assert fails.
                Config.Instance().WriteIniString("wallpaper", "server", "", "wp.ini");
            }
        }
    }

    public class EventMgrTests
    {
        public EventMgrTests()
        {
            TestSupport.InitEventsHere();
        }

        [Fact]
        public void ReceiversRunUntilUnregisteredAndRunOnceOnesOnlyOnce()
        {
            List<string> seen = new List<string>();
            // true keeps the receiver after it runs and false drops it after its first run; the
            // returned number is what unregistering takes.
            int stay = EventMgr.Instance().register_event_recver("T_EVENT", () => seen.Add("stay"), true);
            EventMgr.Instance().register_event_recver("T_EVENT", () => seen.Add("once"), false);
            EventMgr.Instance().register_event_recver("T_OTHER", () => seen.Add("other"), true);

            EventMgr.Instance().send_event("T_EVENT");
            EventMgr.Instance().send_event("T_EVENT");
            EventMgr.Instance().unregister_event_recver("T_EVENT", stay);
            EventMgr.Instance().send_event("T_EVENT");
            EventMgr.Instance().send_event("T_NOBODY");

            // Trace: the first send runs stay then once, the second only stay, the third none
            // after unregistering, and T_NOBODY none.
            Assert.Equal(new[] { "stay", "once", "stay" }, seen);
        }

        /// <summary>
        /// Keeps posted callbacks without running them, so the test decides when and on which
        /// thread they run.
        /// </summary>
        private class RecordingContext : SynchronizationContext
        {
            public readonly List<SendOrPostCallback> posted = new List<SendOrPostCallback>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Add(d);
                }
            }
        }

        [Fact]
        public void EventSentFromAnotherThreadRunsOnTheUiContext()
        {
            RecordingContext ui = new RecordingContext();
            int uiThread = Environment.CurrentManagedThreadId;
            int ranOn = -1;
            EventMgr.Instance().register_event_recver("T_FROM_DOWNLOAD", () => ranOn = Environment.CurrentManagedThreadId, true);
            SynchronizationContext.SetSynchronizationContext(ui);
            EventMgr.Instance().InitEventMgr();
            SynchronizationContext.SetSynchronizationContext(null);

            Thread download = new Thread(() => EventMgr.Instance().send_event("T_FROM_DOWNLOAD"));
            download.Start();
            download.Join();
            // The send from the other thread must only post to the captured context, so the
            // receiver has not run yet.
            Assert.Equal(-1, ranOn);
            Assert.Single(ui.posted);

            // Running the posted callback here plays the UI thread's part, so the receiver runs on
            // the test thread.
            ui.posted[0](null);
            Assert.Equal(uiThread, ranOn);
            // Restores inline dispatch for later tests, since EventMgr keeps the context it
            // captured.
            TestSupport.InitEventsHere();
        }
    }

    public class TimerMgrTests
    {
        [Fact]
        public void TimerRegisteredBeforeInitRunsItsCountOnceInitialised()
        {
            // No context is current after this, so InitTimer below captures none and the actions
            // run on pool threads; hence the Interlocked counters.
            TestSupport.InitEventsHere();
            int twice = 0;
            int once = 0;
            TimerMgr.Instance().regist_timer(() => Interlocked.Increment(ref twice), 20.0, 2);
            Thread.Sleep(150);
            // Before InitTimer the timer is only queued, so nothing runs; this holds only while
            // TimerMgr has not been initialised earlier in the process.
            Assert.Equal(0, twice);

            TimerMgr.Instance().InitTimer();
            TimerMgr.Instance().regist_timer(() => Interlocked.Increment(ref once), 10.0, 1);
            // 400 ms leaves room for both 20 ms runs and the single 10 ms run; the counts then
            // check that no run goes past its limit.
            Thread.Sleep(400);

            Assert.Equal(2, twice);
            Assert.Equal(1, once);
        }
    }
}
