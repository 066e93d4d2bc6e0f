/*
 * Part of the emulator stand-in (not the game): writes one frame the way the emulator sends it,
 * a vector RAM display list of 512 little-endian words, then the frame number and the last ping.
 * The stand-in and the tests build their frames with it.
 */
using System;

namespace EmulatorStandIn
{
    public class FrameWriter
    {
        public const int Asteroid1 = 0x8F3, Asteroid2 = 0x8FF, Asteroid3 = 0x90D, Asteroid4 = 0x91A;
        public const int Saucer = 0x929, ShipUp = 0xA6D;
        public const int BigScale = 0, MediumScale = 15, SmallScale = 14;

        // The character routines in the order of theCharacters; a zero is drawn as the letter O.
        private const string theCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ 123456789";
        private static readonly int[] theCharacterRoutines = {
            0xA78, 0xA80, 0xA8D, 0xA93, 0xA9B, 0xAA3, 0xAAA, 0xAB3, 0xABA, 0xAC1, 0xAC7, 0xACD, 0xAD2,
            0xAD8, 0xADD, 0xAE3, 0xAEA, 0xAF3, 0xAFB, 0xB02, 0xB08, 0xB0E, 0xB13, 0xB1A, 0xB1F, 0xB26,
            0xB2C, 0xB2E, 0xB32, 0xB3A, 0xB41, 0xB48, 0xB4F, 0xB56, 0xB5B, 0xB63 };

        private ushort[] theWords = new ushort[512];
        private int theCount;

        /// <summary>
        /// Every display list starts with JMPL.
        /// </summary>
        public FrameWriter()
        {
            Word(0xE001);
        }

        public void Labs(int x, int y, int scale)
        {
            Word(0xA000 | Coordinate(y));
            Word((scale << 12) | Coordinate(x));
        }

        public void Vctr(int opcode, int dx, int dy, int brightness)
        {
            Word((opcode << 12) | Coordinate(dy));
            Word((brightness << 12) | Coordinate(dx));
        }

        public void Jsrl(int routine)
        {
            Word(0xC000 | routine);
        }

        public void Halt()
        {
            Word(0xB000);
        }

        public void Asteroid(int x, int y, int routine, int scale)
        {
            Labs(x, y, scale);
            Jsrl(routine);
        }

        public void SaucerAt(int x, int y)
        {
            Labs(x, y, MediumScale);
            Jsrl(Saucer);
        }

        /// <summary>
        /// Two VCTR6 of brightness 12 whose difference points along the heading (radians).
        /// </summary>
        public void Ship(int x, int y, double heading)
        {
            double c = Math.Cos(heading), s = Math.Sin(heading);
            Labs(x, y, 0);
            Vctr(6, (int) Math.Round(400 * c - 200 * s), (int) Math.Round(400 * s + 200 * c), 12);
            Vctr(6, (int) Math.Round(-400 * c - 200 * s), (int) Math.Round(-400 * s + 200 * c), 12);
        }

        /// <summary>
        /// A shot is a dot: a zero-length VCTR7 of brightness 15.
        /// </summary>
        public void Shot(int x, int y)
        {
            Labs(x, y, 0);
            Vctr(7, 0, 0, 15);
        }

        public void Lives(int n)
        {
            for (int i = 0; i < n; i++)
                Jsrl(ShipUp);
        }

        public void Text(int x, int y, string text)
        {
            Labs(x, y, 0);
            foreach (char c in text)
                Jsrl(theCharacterRoutines[theCharacters.IndexOf(c == '0' ? 'O' : c)]);
        }

        public byte[] ToPacket(int frameNumber, int ping)
        {
            byte[] packet = new byte[1026];
            for (int i = 0; i < theWords.Length; i++)
            {
                packet[2 * i] = (byte) theWords[i];
                packet[2 * i + 1] = (byte) (theWords[i] >> 8);
            }
            packet[1024] = (byte) frameNumber;
            packet[1025] = (byte) ping;
            return packet;
        }

        private void Word(int word)
        {
            theWords[theCount++] = (ushort) word;
        }

        // Ten bits of magnitude and the sign bit 0x400.
        private static int Coordinate(int value)
        {
            return value < 0 ? 0x400 | (-value & 0x3FF) : value & 0x3FF;
        }
    }
}
