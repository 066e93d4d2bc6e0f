using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EmulatorStandIn;
using Microsoft.CSharp;
using Xunit;

namespace Framework1.Tests
{
    public class NetworkTests
    {
        public NetworkTests()
        {
            // xUnit makes a new instance for each test, so every test starts at the Warning
            // threshold whatever an earlier test set.
            LogOutput.Threshold = LogOutput.Categories.Warning;
        }

        [Fact]
        public void NetworkInterfaceSendsTheKeysAndRaisesFrameReceived()
        {
            // This socket plays the emulator on loopback port 1979, where the interface sends its
            // keys.
            using (UdpClient emulator = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1979)))
            {
                // With a timeout, Receive throws after five seconds instead of hanging the test
                // when no packet comes.
                emulator.Client.ReceiveTimeout = 5000;
                NetworkInterface network = new NetworkInterface("127.0.0.1");
                network.CurrentKeys.PushKey(KeySet.Keys.Thrust);
                byte[] received = null;
                ManualResetEvent frameReceived = new ManualResetEvent(false);
                // The handler stores the package and signals, so WaitOne below blocks until the
                // event has been raised.
                network.FrameReceived += (sender, e) => { received = e.framePackage; frameReceived.Set(); };
                network.Start();
                try
                {
                    // Receive fills host with the sender's endpoint, which is where the frame is
                    // sent back.
                    IPEndPoint host = null;
                    // The expected bytes are the whole key packet, including the Thrust key pushed
                    // before Start.
                    Assert.Equal(new byte[] { 0x63, 0x74, 0x6D, 0x61, 0x6D, 0x65, 0x04, 0x01 }, emulator.Receive(ref host));
                    FrameWriter frame = new FrameWriter();
                    frame.Halt();
                    byte[] packet = frame.ToPacket(5, 1);
                    emulator.Send(packet, packet.Length, host);
                    Assert.True(frameReceived.WaitOne(5000));
                    // The package raised must be byte for byte the packet sent.
                    Assert.Equal(packet, received);
                }
                finally
                {
                    // Stopping in finally keeps a failed assertion from leaving the interface
                    // running.
                    network.Stop();
                }
            }
        }

        /// <summary>
        /// The exe path is quoted so a folder with spaces stays one argument; UseShellExecute must
        /// be false for output redirection.
        /// </summary>
        private static Process StartMono(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs the host in the folder against the stand-in's game of 120 frames and returns what
        /// the host and then the stand-in printed.
        /// </summary>
        private static async Task<string[]> PlayGame(string folder)
        {
            string bin = Path.Combine(Helpers.RepositoryRoot, "bin");
            using (Process standIn = StartMono(Path.Combine(bin, "EmulatorStandIn.exe"), "--frames 120"))
            {
                Assert.Contains("listening", standIn.StandardOutput.ReadLine());
                Task<string> standInOutput = standIn.StandardOutput.ReadToEndAsync();
                using (Process host = StartMono(Path.Combine(folder, "Framework1.exe"), "127.0.0.1"))
                {
                    Task<string> hostOutput = host.StandardOutput.ReadToEndAsync();
                    bool ended = host.WaitForExit(60000) && standIn.WaitForExit(10000);
                    if (!ended)
                    {
                        host.Kill();
                        standIn.Kill();
                    }
                    Assert.True(ended);
                    Assert.Equal(0, host.ExitCode);
                    return new string[] { await hostOutput, await standInOutput };
                }
            }
        }

        [Fact]
        public async Task HostPlaysAGameAgainstTheStandInUntilGameOver()
        {
            string[] logs = await PlayGame(Path.Combine(Helpers.RepositoryRoot, "bin"));
            Assert.Contains("Plugin registered: DataCollector", logs[0]);
            // The FPS line must carry two decimal numbers, for the 1 and 10 averages.
            Assert.Matches(@"DataCollector\(T\d+\) - Info: FPS 1 : [0-9.]+, 10 : [0-9.]+", logs[0]);
            Assert.Contains("Creating new thread for plugin VisualizationPlugin", logs[0]);
            Assert.Contains("Using bot plugin: Bot1Delta", logs[0]);
            Assert.Contains("Stopping all visualization plugins", logs[0]);
            Assert.Contains("Total running time", logs[0]);
            // The stand-in got key sets other than the empty one.
            Assert.Matches(@"key sets:.* \[[A-Z]", logs[1]);
        }

        // A statistics add-on that sends a calibration and logs what the host relays to it, after
        // two types that cannot be created.
        private const string theProbe = @"
            using Framework1;
            public class Generic<T> { }
            public class Throwing { public Throwing() { throw new System.Exception(""no""); } }
            public class Probe : StatisticsPluginTemplate
            {
                private GameCalibration theSent = new GameCalibration();
                private int theFrames;
                public override void UpdatePlayfield(Playfield playfield)
                {
                    if (++theFrames == 10)
                    {
                        ChangeCalibrationEventArgs e = new ChangeCalibrationEventArgs();
                        e.calibration = theSent;
                        OnChangeCalibration(e);
                    }
                }
                public override void UpdateCalibration(GameCalibration calibration)
                {
                    LogOutput.LogInfo(""Probe"", ""calibration, a clone: "" + (calibration != theSent));
                }
                public override void UpdateBotStatus(BotStatus status)
                {
                    LogOutput.LogInfo(""Probe"", ""bot status "" + status);
                }
            }";

        [Fact]
        public async Task HostRelaysCalibrationAndBotStatusToEveryAddOn()
        {
            // A fixed temporary folder; the copies overwrite, so a rerun over an old folder still
            // works.
            string folder = Path.Combine(Path.GetTempPath(), "Framework1.Relays");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(Helpers.RepositoryRoot, "bin")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            // The probe is compiled against the copied host and OutputUtils.dll and written into
            // the same folder the host runs from.
            CompilerParameters options = new CompilerParameters(new string[] {
                Path.Combine(folder, "Framework1.exe"), Path.Combine(folder, "OutputUtils.dll") },
                Path.Combine(folder, "Probe.dll"));
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options, theProbe);
            // Any compile error fails the test before a game starts.
            Assert.Empty(compiled.Errors);

            string log = (await PlayGame(folder))[0];
            Assert.Contains("Plugin registered: StatisticsPlugin", log);
            // A line from the Probe category shows the compiled add-on was loaded and logged.
            Assert.Contains("Probe(T", log);
            // True means the calibration relayed to Probe was not the object it sent.
            Assert.Contains("calibration, a clone: True", log);
            Assert.Contains("bot status Status: Number of targets", log);
            Directory.Delete(folder, true);
        }
    }
}
