using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EmulatorStandIn;
using Xunit;

namespace Framework1.Tests
{
    public class NetworkTests
    {
        public NetworkTests()
        {
            LogOutput.Threshold = LogOutput.Categories.Warning;
        }

        [Fact]
        public void NetworkInterfaceSendsTheKeysAndRaisesFrameReceived()
        {
            using (UdpClient emulator = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1979)))
            {
                emulator.Client.ReceiveTimeout = 5000;
                NetworkInterface network = new NetworkInterface("127.0.0.1");
                network.CurrentKeys.PushKey(KeySet.Keys.Thrust);
                byte[] received = null;
                ManualResetEvent frameReceived = new ManualResetEvent(false);
                network.FrameReceived += (sender, e) => { received = e.framePackage; frameReceived.Set(); };
                network.Start();
                try
                {
                    IPEndPoint host = null;
                    Assert.Equal(new byte[] { 0x63, 0x74, 0x6D, 0x61, 0x6D, 0x65, 0x04, 0x01 }, emulator.Receive(ref host));
                    FrameWriter frame = new FrameWriter();
                    frame.Halt();
                    byte[] packet = frame.ToPacket(5, 1);
                    emulator.Send(packet, packet.Length, host);
                    Assert.True(frameReceived.WaitOne(5000));
                    Assert.Equal(packet, received);
                }
                finally
                {
                    network.Stop();
                }
            }
        }

        private static Process StartMono(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Helpers.RepositoryRoot, "bin", exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        [Fact]
        public async Task HostPlaysAGameAgainstTheStandInUntilGameOver()
        {
            using (Process standIn = StartMono("EmulatorStandIn.exe", "--frames 120"))
            {
                Assert.Contains("listening", standIn.StandardOutput.ReadLine());
                Task<string> standInOutput = standIn.StandardOutput.ReadToEndAsync();
                using (Process host = StartMono("Framework1.exe", "127.0.0.1"))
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
                    string log = await hostOutput;
                    Assert.Contains("Using bot plugin: Bot1Delta", log);
                    Assert.Contains("Total running time", log);
                    // The stand-in got key sets other than the empty one.
                    Assert.Matches(@"key sets:.* \[[A-Z]", await standInOutput);
                }
            }
        }
    }
}
