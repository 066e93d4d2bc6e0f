/*
 * A stand-in for the game emulator's network side, not the game. It listens on UDP port 1979,
 * takes the host's 8-byte key datagrams ("ctmame", the key bits, a ping byte) and sends the
 * sender a 1026-byte frame about every 1/60 s: asteroids drifting at constant speeds, the ship
 * that the keys turn, thrust, fire and jump, a saucer for part of the game, the shots, the lives
 * and the score. No collisions or scoring. After the set number of frames it writes GAME OVER on
 * the screen for a second and exits.
 *
 *   mono bin/EmulatorStandIn.exe [--address 127.0.0.1] [--frames 1200]
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EmulatorStandIn
{
    public class Emulator
    {
        private const int Port = 1979;
        private const int Width = 1023, Height = 767;
        private const double TurnStep = 0.1, ThrustStep = 3, ShotSpeed = 8;
        private const int ShotFrames = 40, GameOverFrames = 60;
        private const byte HyperSpace = 0x01, Fire = 0x02, Thrust = 0x04, Right = 0x08, Left = 0x10;
        private static readonly string[] theKeyNames = { "HyperSpace", "Fire", "Thrust", "Right", "Left" };

        // A moving object: position, speed per frame, routine and scale (asteroids), frames left (shots).
        private class Body
        {
            public double X, Y, VX, VY;
            public int Routine, Scale, FramesLeft;
        }

        private Random theRandom = new Random(1979);
        private List<Body> theAsteroids = new List<Body>();
        private List<Body> theShots = new List<Body>();
        private Body theShip = new Body { X = Width / 2, Y = Height / 2 };
        private Body theSaucer = new Body { X = 0, Y = 600, VX = 2 };
        private double theHeading;
        private byte theLastKeys;
        private int theShotsFired;

        public static int Main(string[] args)
        {
            string address = "127.0.0.1";
            int frames = 1200;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--address") address = args[i + 1];
                else if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
            }
            new Emulator().Run(IPAddress.Parse(address), frames);
            return 0;
        }

        public Emulator()
        {
            int[] routines = { FrameWriter.Asteroid1, FrameWriter.Asteroid2, FrameWriter.Asteroid3, FrameWriter.Asteroid4 };
            int[] scales = { FrameWriter.SmallScale, FrameWriter.MediumScale, FrameWriter.BigScale, FrameWriter.BigScale };
            for (int i = 0; i < 8; i++)
            {
                // Whole units per frame, so the drawn positions move steadily.
                theAsteroids.Add(new Body { X = theRandom.Next(Width), Y = theRandom.Next(Height),
                    VX = theRandom.Next(1, 4) * (i % 2 == 0 ? 1 : -1), VY = theRandom.Next(-2, 3), Routine = routines[i % 4], Scale = scales[i % 4] });
            }
        }

        private void Run(IPAddress address, int frames)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(address, Port));
            Console.WriteLine("Emulator stand-in listening on " + address + ":" + Port + ", game of " + frames + " frames");

            EndPoint host = null;
            byte keys = 0, ping = 0;
            byte[] buffer = new byte[2048];
            int frameNo = 0, received = 0, framesThisSecond = 0, receivedThisSecond = 0;
            SortedDictionary<string, int> keySets = new SortedDictionary<string, int>();
            Stopwatch clock = Stopwatch.StartNew();
            double nextFrame = 0;
            long nextReport = 1000;

            while (frameNo < frames + GameOverFrames)
            {
                // One datagram a pass, so frames go out on time however many the host sends.
                if (socket.Poll(1000, SelectMode.SelectRead))
                {
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int n = socket.ReceiveFrom(buffer, ref sender);
                    if (n == 8 && Encoding.ASCII.GetString(buffer, 0, 6) == "ctmame")
                    {
                        if (host == null)
                            nextFrame = clock.ElapsedMilliseconds;
                        host = sender;
                        keys = buffer[6];
                        ping = buffer[7];
                        received++;
                        receivedThisSecond++;
                        string name = KeyNames(keys);
                        keySets[name] = keySets.ContainsKey(name) ? keySets[name] + 1 : 1;
                    }
                }
                if (host != null && clock.ElapsedMilliseconds >= nextFrame)
                {
                    nextFrame += 1000.0 / 60;
                    bool saucer = frameNo >= frames / 3 && frameNo < frames / 2;
                    if (frameNo < frames)
                        Step(keys, saucer);
                    socket.SendTo(Draw(frameNo >= frames, saucer).ToPacket(frameNo, ping), host);
                    frameNo++;
                    framesThisSecond++;
                }
                if (clock.ElapsedMilliseconds >= nextReport)
                {
                    nextReport += 1000;
                    StringBuilder line = new StringBuilder("Stand-in: " + framesThisSecond + " frames sent, " + receivedThisSecond
                        + " datagrams received, " + theShotsFired + " shots fired, heading " + theHeading.ToString("0.00") + ", key sets:");
                    foreach (KeyValuePair<string, int> set in keySets)
                        line.Append(" " + set.Key + " x" + set.Value);
                    Console.WriteLine(line);
                    keySets.Clear();
                    framesThisSecond = receivedThisSecond = 0;
                }
            }
            Console.WriteLine("Stand-in: game over after " + frames + " frames, " + received + " datagrams received, "
                + theShotsFired + " shots fired");
            socket.Close();
        }

        private static string KeyNames(byte keys)
        {
            string res = "[";
            for (int bit = 0; bit < theKeyNames.Length; bit++)
                if ((keys & (1 << bit)) != 0)
                    res += (res.Length > 1 ? "," : "") + theKeyNames[bit];
            return res + "]";
        }

        /// <summary>
        /// Moves the scene on by one frame under the keys held now; Fire and HyperSpace act on a
        /// new press only. The saucer crosses the screen in the second sixth of the game.
        /// </summary>
        private void Step(byte keys, bool saucerMoves)
        {
            if ((keys & Left) != 0) theHeading -= TurnStep;
            if ((keys & Right) != 0) theHeading += TurnStep;
            theHeading = Math.Atan2(Math.Sin(theHeading), Math.Cos(theHeading));
            if ((keys & Thrust) != 0)
            {
                theShip.X += ThrustStep * Math.Cos(theHeading);
                theShip.Y += ThrustStep * Math.Sin(theHeading);
            }
            bool pressed = (keys & ~theLastKeys & Fire) != 0;
            if (pressed)
            {
                theShots.Add(new Body { X = theShip.X, Y = theShip.Y, VX = ShotSpeed * Math.Cos(theHeading),
                    VY = ShotSpeed * Math.Sin(theHeading), FramesLeft = ShotFrames });
                theShotsFired++;
            }
            if ((keys & ~theLastKeys & HyperSpace) != 0)
            {
                theShip.X = theRandom.Next(Width);
                theShip.Y = theRandom.Next(Height);
            }
            theLastKeys = keys;
            Wrap(theShip);
            foreach (Body b in theAsteroids) Move(b);
            foreach (Body b in theShots) { Move(b); b.FramesLeft--; }
            theShots.RemoveAll(b => b.FramesLeft <= 0);
            if (saucerMoves)
                Move(theSaucer);
        }

        private static void Move(Body b)
        {
            b.X += b.VX;
            b.Y += b.VY;
            Wrap(b);
        }

        private static void Wrap(Body b)
        {
            b.X = (b.X % Width + Width) % Width;
            b.Y = (b.Y % Height + Height) % Height;
        }

        private FrameWriter Draw(bool gameOver, bool saucerShown)
        {
            FrameWriter frame = new FrameWriter();
            foreach (Body b in theAsteroids)
                frame.Asteroid((int) b.X, (int) b.Y, b.Routine, b.Scale);
            if (!gameOver)
            {
                frame.Ship((int) theShip.X, (int) theShip.Y, theHeading);
                if (saucerShown)
                    frame.SaucerAt((int) theSaucer.X, (int) theSaucer.Y);
                foreach (Body b in theShots)
                    frame.Shot((int) b.X, (int) b.Y);
                frame.Lives(3);
            }
            else
                frame.Text(400, 400, "GAME OVER");
            frame.Text(100, 700, "00");
            frame.Halt();
            return frame;
        }
    }
}
