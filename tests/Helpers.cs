using System;
using System.IO;
using EmulatorStandIn;
using Framework1;
using Xunit;

// Tests share LogOutput, the console and UDP port 1979, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Framework1.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Feeds one frame, drawn by the caller with the stand-in's FrameWriter, to the playfield.
        /// </summary>
        public static void Feed(Playfield playfield, int frameNo, Action<FrameWriter> draw)
        {
            FrameWriter frame = new FrameWriter();
            draw(frame);
            frame.Halt();
            playfield.Update(frame.ToPacket(frameNo, 1));
        }

        /// <summary>
        /// What LogOutput prints at the Info threshold while the action runs.
        /// </summary>
        public static string CaptureLog(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            LogOutput.Threshold = LogOutput.Categories.Info;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
                LogOutput.Threshold = LogOutput.Categories.Warning;
            }
            return log.ToString();
        }

        public static string RepositoryRoot
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..")); }
        }
    }
}
