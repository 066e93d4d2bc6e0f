using System;
using System.Collections.Generic;
using System.Threading;
using EmulatorStandIn;
using Xunit;

namespace Framework1.Tests
{
    public class AddOnTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts at the Warning threshold
        /// even after the log test sets Error on the static LogOutput.
        /// </summary>
        public AddOnTests()
        {
            LogOutput.Threshold = LogOutput.Categories.Warning;
        }

        /// <summary>
        /// Feeds each frame to the playfield and hands it to the bot as the host does: the keys
        /// that the bot asks for are reported back to it. Returns the keys of each frame.
        /// </summary>
        private static List<string> Drive(BotPluginTemplate bot, List<BotStatus> statuses, params Action<FrameWriter>[] frames)
        {
            List<string> keys = new List<string>();
            // The key string is recorded before it is reported back, so the list holds what the
            // bot asked for. The asserts below expect one entry per frame.
            bot.ChangeKeys += (sender, e) => { keys.Add(e.keys.ToString()); bot.UpdateCurrentKeys(e.keys); };
            bot.ChangeBotStatus += (sender, e) => statuses.Add(e.status);
            Playfield playfield = new Playfield();
            for (int i = 0; i < frames.Length; i++)
            {
                // Frames are numbered from 1, one apart, so a bot sees consecutive frame numbers.
                Helpers.Feed(playfield, i + 1, frames[i]);
                bot.UpdatePlayfield(playfield);
            }
            return keys;
        }

        [Fact]
        public void Bot1DeltaThrustsAwayAndTurnsTowardAnAsteroidOnCollisionCourse()
        {
            List<BotStatus> statuses = new List<BotStatus>();
            // Ship at (500, 400), heading 0. The asteroid moves from y 434 to 430, 4 units toward
            // the ship in one frame. No keys are expected on the first frame, when its speed is
            // not known yet. Thrust and Right are expected on the second, with one entry in the
            // second status's Targets2.
            List<string> keys = Drive(new Bot1Delta.Bot(), statuses,
                w => { w.Ship(500, 400, 0); w.Asteroid(520, 434, FrameWriter.Asteroid1, FrameWriter.SmallScale); },
                w => { w.Ship(500, 400, 0); w.Asteroid(520, 430, FrameWriter.Asteroid1, FrameWriter.SmallScale); });
            Assert.Equal(new[] { "[]", "[Thrust,Right,]" }, keys);
            Assert.Equal(2, statuses.Count);
            Assert.Single(statuses[1].Targets2);
        }

        [Fact]
        public void Bot1DeltaFiresAtAnAsteroidAheadButNeverTwoFramesRunning()
        {
            // The big asteroid is 200 units ahead along heading 0 and never moves. The expected
            // keys give nothing on frame 1, then Fire on frames 2 and 4 and an empty set on frame
            // 3.
            Action<FrameWriter> frame = w => { w.Ship(500, 400, 0); w.Asteroid(700, 400, FrameWriter.Asteroid3, FrameWriter.BigScale); };
            List<string> keys = Drive(new Bot1Delta.Bot(), new List<BotStatus>(), frame, frame, frame, frame);
            Assert.Equal(new[] { "[]", "[Fire,]", "[]", "[Fire,]" }, keys);
        }

        [Fact]
        public void Bot1DeltaTurnsTowardASaucerWhoseSpeedIsNotKnownYet()
        {
            List<BotStatus> statuses = new List<BotStatus>();
            List<string> keys = Drive(new Bot1Delta.Bot(), statuses, w => { w.Ship(500, 400, 0); w.SaucerAt(500, 600); });
            Assert.Equal(new[] { "[Right,]" }, keys);
            Assert.IsType<Saucer>(Assert.Single(statuses[0].Targets1));
        }

        [Fact]
        public void Bot1AlphaTurnsTowardTheNearestAsteroidJumpsWhenItIsCloseAndFiresEveryOtherFrame()
        {
            // The small asteroid is 30 units away toward positive y and the big one is about 500
            // away. So HyperSpace and Right are expected every frame, with Fire on frames 1 and 3
            // only.
            Action<FrameWriter> frame = w =>
            {
                w.Ship(500, 400, 0);
                w.Asteroid(100, 100, FrameWriter.Asteroid3, FrameWriter.BigScale);
                w.Asteroid(500, 430, FrameWriter.Asteroid1, FrameWriter.SmallScale);
            };
            List<string> keys = Drive(new Bot1Alpha.Bot(), new List<BotStatus>(), frame, frame, frame);
            Assert.Equal(new[] { "[HyperSpace,Fire,Right,]", "[HyperSpace,Right,]", "[HyperSpace,Fire,Right,]" }, keys);
        }

        [Fact]
        public void Bot1AlphaPrefersANearerSaucerAndThrustsTowardAFarTarget()
        {
            // From (100, 700), the saucer at (100, 200) is 500 away and the asteroid at (900, 100)
            // is 1000 away (800, 600). So the bot is expected to turn Left toward negative y,
            // thrust and fire. In the second frame there is no ship and no keys are expected.
            List<string> keys = Drive(new Bot1Alpha.Bot(), new List<BotStatus>(),
                w => { w.Ship(100, 700, 0); w.Asteroid(900, 100, FrameWriter.Asteroid3, FrameWriter.BigScale); w.SaucerAt(100, 200); },
                w => w.Asteroid(900, 100, FrameWriter.Asteroid3, FrameWriter.BigScale));
            Assert.Equal(new[] { "[Fire,Thrust,Left,]", "[]" }, keys);
        }

        [Fact]
        public void DataCollectorGivesNoRateUntilEnoughFramesCame()
        {
            DataCollector.Collector collector = new DataCollector.Collector();
            Playfield playfield = new Playfield();
            collector.UpdatePlayfield(playfield);
            Assert.Equal(-1, collector.FpsLast1);
            // With the first frame, nine frames 20 ms apart: enough for FpsLast1 but not for
            // FpsLast10.
            for (int i = 2; i <= 9; i++)
            {
                Thread.Sleep(20);
                collector.UpdatePlayfield(playfield);
            }
            Assert.True(collector.FpsLast1 > 0);
            Assert.Equal(-1, collector.FpsLast10);
            Thread.Sleep(20);
            collector.UpdatePlayfield(playfield);
            // Ten frames at least 20 ms apart span nine intervals: at most 50 frames a second.
            Assert.InRange(collector.FpsLast10, 1, 50.5);
        }

        [Fact]
        public void LogOutputModuleThresholdOverridesTheGlobalOne()
        {
            string log = Helpers.CaptureLog(() =>
            {
                // Global threshold Error: Chatty may log Debug, and Quiet's second setting,
                // Silence, replaces Info, so even its error "two" is dropped.
                LogOutput.Threshold = LogOutput.Categories.Error;
                LogOutput.SetModuleThreshold("Chatty", LogOutput.Categories.Debug);
                LogOutput.SetModuleThreshold("Quiet", LogOutput.Categories.Info);
                LogOutput.SetModuleThreshold("Quiet", LogOutput.Categories.Silence);
                LogOutput.LogDebug("Chatty", "one");
                LogOutput.LogError("Quiet", "two");
                // Other has no module threshold and falls back to Error, so this warning is
                // dropped, while the module-less error "four" is kept.
                LogOutput.LogWarning("Other", "three");
                LogOutput.LogError("four");
                LogOutput.RemoveModuleThreshold("Chatty");
                LogOutput.RemoveModuleThreshold("Quiet");
                // With its module threshold removed, Chatty falls back to Error and this debug
                // line is dropped. Removing an unknown module logs an error instead of throwing.
                LogOutput.LogDebug("Chatty", "five");
                LogOutput.RemoveModuleThreshold("Unknown");
            });
            Assert.Contains("Chatty(T", log);
            Assert.Contains(" - Debug: one\n", log);
            Assert.DoesNotContain("two", log);
            Assert.DoesNotContain("three", log);
            Assert.Contains("\nError: four\n", log);
            Assert.DoesNotContain("five", log);
            Assert.Contains("Error: No threshold specified for module Unknown", log);
        }

        [Fact]
        public void SelfTestsLogWhatTheyBuild()
        {
            string log = Helpers.CaptureLog(() =>
            {
                KeySet.Test();
                Playfield.Test();
                Asteroid.Test();
                Ship.Test();
                Saucer.Test();
                Shot.Test();
            });
            Assert.Contains("[Fire,]", log);
            // A parse error is expected in the log, yet the block must finish for the asserts to
            // run, so the self tests log errors without throwing.
            Assert.Contains("Error while parsing FramePacket", log);
            Assert.Contains("Point2D(T", log);
            Assert.Contains("[ [0, 0] Speed: unknown Type: 3 ]", log);
            Assert.Contains("[ [0, 0] Phi: 0.5 ]", log);
            Assert.Contains("[ Pos:[0, 0] Speed:unknown r_crash = 0 r_hit= 0 ]", log);
        }
    }
}
