/*
 * Parses one received vector RAM packet. The constructor turns the bytes into little-endian 16-bit
 * words, walks them as a display list and sorts recognised instructions into asteroid, ship, shot
 * and saucer candidate lists, counting lives as it goes. Every decoder reads words through the
 * private indexer: GetObCode takes the top nibble, GetPosition decodes two-word coordinate
 * instructions, and GetProgram and GetCharacter resolve jump targets. The constructor,
 * StringOnScreen and Disassemble repeat the same walk, stepping over the operand word of two-word
 * instructions and stopping at HALT. Candidate records where and at which scale an object was
 * drawn, and its Equals compares two candidates with a position tolerance.
 */
using System;
using System.Collections.Generic;

namespace Framework1
{
    public class FramePacket
    {
        /// <summary>
        /// Number of 16-bit words scanned; the input array must hold at least 2 * 513 = 1026 bytes,
        /// since bytes 1024 and 1025 are also read as frame number and ping.
        /// </summary>
        private const int theFrameLength = 513;
        private char theFrameNo;
        private char thePing;
        /// <summary>
        /// Raised once for each jump to the ShipUp program found during the constructor's scan,
        /// starting from zero for every packet.
        /// </summary>
        private int theRemainingLives;
        private byte[] theVectorRam = new  byte[2*theFrameLength];
        /// <summary>
        /// The constructor sets every entry to -1 and no other method here writes it; the
        /// GlobalScale property hands out this array itself.
        /// </summary>
        private int[] theGlobalScale = new int[theFrameLength];
        /// <summary>
        /// Word k is built from bytes 2k (low) and 2k+1 (high) of the packet; all decoding reads
        /// from this array.
        /// </summary>
        private ushort[] theVectorRamWords = new ushort[theFrameLength];

        // the Candidate lists that are filled
        private List<Candidate> theAsteroidCandidates = new List<Candidate>();
        private List<Candidate> theShipCandidates = new List<Candidate>();
        private List<Candidate> theShotCandidates = new List<Candidate>();
        private List<Candidate> theSaucerCandidates = new List<Candidate>();

        /// <summary>
        /// Throws unless word 0 is a jump, then walks the words once, keeping the position and
        /// global scale of the latest LABS; each candidate is stamped with that LABS position, not
        /// with the offset of its own vector.
        /// </summary>
        public FramePacket(byte[] array)
        {
            // array[1] is the high byte of word 0, so 0xE0 or 0xE2 means its top nibble is 0xE000,
            // the JMPL opcode.
            if (array[1] != 0xE0 && array[1] != 0xE2) 
                throw new System.Exception("erste Befehl im Vectorram ist nicht JMPL");
            for (int idx = 0; idx < theFrameLength; ++idx)
            {
                // Little-endian assembly: bytes 0x00 and 0xE2 give the word 0xE200, a JMPL.
                theVectorRamWords[idx] = (ushort) (array[2 * idx] + array[2 * idx + 1] * 0x100);
                theVectorRam[idx] = array[idx];
                theGlobalScale[idx] = -1;
            }
            // Both are single bytes held as char; ToString and Disassemble print them as ints.
            theFrameNo = (char)array[1024];
            thePing = (char)array[1025];
            // Stays 0 until the first LABS, so any vector before it is decoded with global scale 0
            // and the origin as position.
            int currentScalefactor = 0;
            // Changed in place on each LABS; Candidate builds its own Point2D from it, so
            // candidates made earlier keep their positions.
            Point2D currentLabs = new Point2D(0d, 0d);
            for (int idx = 0; idx < theFrameLength; ++idx)
            {
                ObCodes code = GetObCode(idx);
                if (code == ObCodes.LABS)
                {
                    // just a check
                    int[] temparray = GetPosition(idx, 0);
                    // GetPosition runs with gsf 0 here and applies no division for LABS; its third
                    // value, the high nibble of the second word, becomes the new global scale
                    // factor.
                    currentLabs.X = temparray[0];
                    currentLabs.Y = temparray[1];
                    currentScalefactor = temparray[2];
                    
                }

                // VCTR0 to VCTR9 are two-word vector instructions; the third GetPosition value is
                // the high nibble of their second word, which Disassemble prints as Z.
                if ((code >= (ObCodes.VCTR0)) && (code <= (ObCodes.VCTR9)))
                {
                    int[] tempPosition = GetPosition(idx, currentScalefactor);
                    // A VCTR6 with Z 12 counts as a ship part; each matching vector adds its own
                    // candidate, all with the same LABS position.
                    if (code == (ObCodes.VCTR6))
                        if (tempPosition[2] == 12)
                            theShipCandidates.Add(new Candidate(currentLabs, currentScalefactor, idx, this[idx], theFrameNo));

                    if (code == (ObCodes.VCTR7))
                    {
                        // A VCTR7 of zero length with Z 15 counts as a shot.
                        if (tempPosition[0] == 0 && tempPosition[1] == 0 && tempPosition[2] == 15)
                        {
                            theShotCandidates.Add(new Candidate(currentLabs, currentScalefactor, idx, this[idx], theFrameNo));
                        }
                    }
                }
                // Both subroutine calls and jumps are checked; GetProgram takes the target from
                // the low 12 bits.
                if ((code == ObCodes.JSRL) || (code == ObCodes.JMPL))
                {
                    VectorROMPrograms program = GetProgram(idx);
                    // This range test depends on Asteroid1 to Asteroid4 being numerically
                    // consecutive in VectorROMPrograms.
                    if (program >= VectorROMPrograms.Asteroid1 && program <= VectorROMPrograms.Asteroid4)
                        theAsteroidCandidates.Add(new Candidate(currentLabs, currentScalefactor, idx, this[idx], theFrameNo));
                    if (program == VectorROMPrograms.Saucer)
                        theSaucerCandidates.Add(new Candidate(currentLabs, currentScalefactor, idx, this[idx], theFrameNo));

                    if (program == VectorROMPrograms.ShipUp)
                        ++theRemainingLives;
                }
                // VCTR and LABS occupy two words, so the operand word is skipped rather than
                // decoded as an opcode; a LABS at word 3 uses words 3 and 4 and the next pass
                // starts at word 5.
                if (code <= ObCodes.LABS)
                    ++idx;
                // Setting idx to the limit ends the loop after the increment, so words after HALT
                // are never examined.
                if ((code == ObCodes.HALT))
                    idx = theFrameLength;
            }
        }

        /// <summary>
        /// These getters return the lists themselves, so a caller's changes show up in ToString.
        /// </summary>
        public List<Candidate> AsteroidCandidates
        {
            get { return theAsteroidCandidates; }
        }

        public List<Candidate> ShipCandidates
        {
            get { return theShipCandidates; }
        }

        public List<Candidate> ShotCandidates
        {
            get { return theShotCandidates; }
        }

        public List<Candidate> SaucerCandidates
        {
            get { return theSaucerCandidates; }
        }


        public char FrameNo
        {
            get { return theFrameNo; }
        }

        public char Ping
        {
            get { return thePing; }
        }

        public int[] GlobalScale
        {
            get { return theGlobalScale; }
        }

        /// <summary>
        /// Every decoder reads words through this indexer; an index past theFrameLength throws
        /// instead of returning data.
        /// </summary>
        private ushort this[int i]
        {
            get
            {
                if (i <= theFrameLength)
                    return theVectorRamWords[i];
                else
                    throw new System.Exception("FramePacket index out of bounds: " +
                        i + " (max is " + theFrameLength);
            }
        }

        /// <summary>
        /// Joins, in display order, the character of each JSRL into a character routine; JMPL
        /// targets are not included, and the result is empty when no such call occurs.
        /// </summary>
        public string StringOnScreen
        {
            get
            {
                string output = "";
                for (int i = 0; i < theFrameLength; ++i)
                {
                    // Like the constructor, this scan skips the second word of a two-word opcode.
                    ObCodes code = GetObCode(i);

                    if (code == ObCodes.JSRL)
                    {
                        VectorROMPrograms program = GetProgram(i);
                        if (program == VectorROMPrograms.Character)
                        {
                            output += GetCharacter(i);
                        }
                    }
                    if (code <= ObCodes.LABS)
                        ++i;
                    if (code == ObCodes.HALT)
                        i = theFrameLength;
                }
                return output;
            }
        }

        /// <summary>
        /// Lists the lives count and then every candidate grouped by kind, one per line: ship
        /// parts, asteroids, saucers, shots.
        /// </summary>
        public override string ToString()
        {
            string returnString = "[ VectorRam Frame: " + (int)FrameNo + ", Ping: " + (int)Ping + "\n";
            returnString += "  " + theRemainingLives + " Lives remain\n";
            
            foreach (Candidate cand in theShipCandidates)
                returnString += "  ShipPart  " + cand.ToString() + "\n";
            foreach (Candidate cand in theAsteroidCandidates)
                returnString += "  Asteroid  " + cand.ToString() + "\n";
            foreach (Candidate cand in theSaucerCandidates)
                returnString += "  Saucer    " + cand.ToString() + "\n";
            foreach (Candidate cand in theShotCandidates)
                returnString += "  Shot      " + cand.ToString() + "\n";

            return returnString += "]";
        }


        /// <summary>
        /// Gives one line per instruction with word index, hex value and opcode, plus decoded
        /// operands; the trailing number counts instructions, so a two-word instruction counts
        /// once.
        /// </summary>
        public string Disassemble()
        {
            string returnString = "[ VectorRam Disassbeled: " + (int)FrameNo + ", Ping: " + (int)Ping;
            int cycles = 0;
            int currentScalefactor = 0;
            // Word index of the first ship-pattern vector since the latest LABS, or -1 while none
            // has been seen.
            int currentShipAddress = -1;
            for (int i = 0; i < theFrameLength; ++i)
            {
                ushort tempU = theVectorRamWords[i];
                returnString += "\n" + i + "\t" + tempU.ToString("X");
                ObCodes code = GetObCode(i);
                returnString += "\t" + code.ToString();
                if ((code >= (ObCodes.VCTR0)) && (code <= (ObCodes.VCTR9)))
                {
                    int[] tempPosition = GetPosition(i, currentScalefactor);
                    returnString += "\t( [" + tempPosition[0] + ", " + tempPosition[1] + "] Z: " + tempPosition[2] + " )";
                    if (code == (ObCodes.VCTR6))
                    {
                        if (tempPosition[2] == 12)
                        {
                            // The first VCTR6 with Z 12 after a LABS is only marked; each later
                            // one shows GetShipPhi of the first vector minus the current one.
                            if (currentShipAddress == -1)
                            {
                                currentShipAddress = i;
                                returnString +=" ShipCandidate!";
                            }
                            else
                                returnString += " Ship! phi: " + GetShipPhi(currentShipAddress, i, currentScalefactor);
                        }
                    }
                }
                if (code == (ObCodes.LABS))
                {
                    int[] tempPosition = GetPosition(i, 0);
                    returnString += "\t( [" + tempPosition[0] + ", " + tempPosition[1] + "] GSF: " + tempPosition[2] + " )";
                    // A LABS sets the scale used for the following vectors and starts a new ship
                    // search.
                    currentScalefactor = tempPosition[2];
                    currentShipAddress = -1;
                }
                if ((code == (ObCodes.JSRL)) || (code == (ObCodes.JMPL)))
                {
                    VectorROMPrograms program = GetProgram(i);
                    returnString += "\t( " + program;
                    if (program == VectorROMPrograms.Character)
                    {
                        returnString += ": " + GetCharacter(i);
                    }
                    returnString += " )";
                }
                if (code <= ObCodes.LABS)
                    ++i;
                if ((code == (ObCodes.HALT)))
                    i = theFrameLength;
                ++cycles;
            }
            return returnString += "\n" + cycles + "]";
        }

        // returns ObCode from frame 
        private ObCodes GetObCode(int i)
        {
            // The top nibble is compared with each ObCodes value; 0x6F2A, for instance, masks to
            // 0x6000 and yields VCTR6.
            ushort tempU = this[i];
            ObCodes retval = ObCodes.UNKN;
            foreach (ObCodes code in Enum.GetValues(typeof(ObCodes)))
            {
                if ((tempU & 0xF000) == (ushort)code)
                    retval = code;
            }
            
            return retval;
        }

        /// <summary>
        /// Throws unless the word is JSRL or JMPL; the low 12 bits are matched exactly against the
        /// named programs, so 0xC8F3 gives 0x8F3, Asteroid1, and an address matching no name gives
        /// Unknown.
        /// </summary>
        private VectorROMPrograms GetProgram(int i)
        {
            VectorROMPrograms retval = VectorROMPrograms.Unknown;
            ushort tempU = this[i];
            if ((tempU & 0xF000) != 0xC000 && (tempU & 0xf000) != 0xE000) 
                throw new System.Exception("GetProgram: trying to get VectorROMProgram for non Jump ObCode " + GetObCode(i));
            tempU = (ushort) (tempU & 0x0FFF);
            foreach (VectorROMPrograms prog in Enum.GetValues(typeof (VectorROMPrograms)))
            {
                if (tempU == (ushort) prog)
                {
                    retval = prog;
                }
            }
            // Any target from CharacterA to Character9 is reported as Character, overriding an
            // exact CharacterA or Character9 match.
            if (tempU >= (ushort) VectorROMPrograms.CharacterA && tempU <= (ushort) VectorROMPrograms.Character9)
                retval = VectorROMPrograms.Character;
            return retval;
        }

        /// <summary>
        /// Target addresses of the character routines, one per glyph; GetCharacter turns the
        /// matching name into display text.
        /// </summary>
        private enum Characters : int
        {
            A = 0xA78 , 
            B = 0xA80 , 
            C = 0xA8D , 
            D = 0xA93 , 
            E = 0xA9B , 
            F = 0xAA3 , 
            G = 0xAAA , 
            H = 0xAB3 , 
            I = 0xABA , 
            J = 0xAC1 , 
            K = 0xAC7 , 
            L = 0xACD , 
            M = 0xAD2 , 
            N = 0xAD8 , 
            O = 0xADD , 
            P = 0xAE3 , 
            Q = 0xAEA , 
            R = 0xAF3 , 
            S = 0xAFB , 
            T = 0xB02 , 
            U = 0xB08 , 
            V = 0xB0E , 
            W = 0xB13 , 
            X = 0xB1A , 
            Y = 0xB1F , 
            Z = 0xB26 , 
            SPACE = 0xB2C , 
            ONE = 0xB2E , 
            TWO = 0xB32 , 
            THREE = 0xB3A , 
            FOUR = 0xB41 , 
            FIVE = 0xB48 , 
            SIX = 0xB4F , 
            SEVEN = 0xB56 , 
            EIGHT = 0xB5B , 
            NINE = 0xB63 
        }

        /// <summary>
        /// Throws for non-jump words and for targets outside A to NINE; a target inside that range
        /// that equals no entry yields "?".
        /// </summary>
        private string GetCharacter(int i)
        {
            ushort tempU = this[i];
            if ((tempU & 0xF000) != 0xC000 && (tempU & 0xf000) != 0xE000)
                throw new System.Exception("GetCharacter: trying to get VectorROMProgram for non Jump ObCode " + GetObCode(i));
            tempU = (ushort)(tempU & 0x0FFF);
            if (!(tempU >= (int) Characters.A && tempU <= (int) Characters.NINE))
                throw new Exception("trying to get Chararacter for non Character ROM: " + tempU.ToString("X"));
            string output = "?";
            foreach (Characters msg in Enum.GetValues(typeof(Characters)))
            {
                if (tempU == (int)msg)
                {
                    output = msg.ToString();
                }
            }
            // Names stand for themselves except SPACE and the digit names; there is no zero entry,
            // so the O routine is returned as "0".
            switch (output)
            {
                case "SPACE":
                    {
                        output = " ";
                        break;
                    }
                case "O":
                    {
                        output = "0";
                        break;
                    }
                case "ONE":
                    {
                        output = "1";
                        break;
                    }
                case "TWO":
                    {
                        output = "2";
                        break;
                    }
                case "THREE":
                    {
                        output = "3";
                        break;
                    }
                case "FOUR":
                    {
                        output = "4";
                        break;
                    }
                case "FIVE":
                    {
                        output = "5";
                        break;
                    }
                case "SIX":
                    {
                        output = "6";
                        break;
                    }
                case "SEVEN":
                    {
                        output = "7";
                        break;
                    }
                case "EIGHT":
                    {
                        output = "8";
                        break;
                    }
                case "NINE":
                    {
                        output = "9";
                        break;
                    }
            }
            
            return output;
        }

        // GetPosition returns the [x, y] positions of an ObCode instrunction at frame[i]
        private int[] GetPosition(int i, int gsf)
        {
            // Reads the instruction word and the one after it, so i + 1 must also be within range.
            // The guard throws only for top nibbles above LABS, so VCTR0 to VCTR9 and LABS pass.
            ushort t1 = this[i];
            ushort t2 = this[i + 1];

            if ((t1 & 0xF000) > 0xA000 || (t1 & 0xF000) < 0)
                if ((t1 & 0xF000) != 0xA000)
                    throw new System.Exception("trying to get Position for non Point ObCode " + GetObCode(i));
            int[] output = new int[3];

            // y is the low 10 bits of the first word and x of the second, each negated when bit
            // 0x400 is set; a second word 0x7405 gives x = -5 and third value 7.
            output[1] = (t1 & 0x3FF);
            if ((t1 & 0x400) != 0) output[1] *= -1;
            output[0] = (t2 & 0x3FF);
            if ((t2 & 0x400) != 0) output[0] *= -1;

            output[2] = (t2 >> 12);

            // LABS coordinates are returned unscaled; only vector lengths are divided.
            if ((t1 & 0xF000) != 0xA000)
            {
                int scale = (t1 & 0xF000) >> 12;
                // The logged divisor uses the opcode scale alone, before gsf is added.
                LogOutput.LogDebug("FramePacket", "scale: " + scale + ", gsf: " + gsf + " => " + (1 << (9 - scale)) );
                scale += gsf;
                scale %= 16;
                // The divisor is 2^(9 - (opcode scale + gsf) mod 16); e.g. scale 6 with gsf 1 gives
                // 2^2, so 400 becomes 100.
                output[0] = output[0]/(1 << ((9 - scale) & 0x1F));
                output[1] = output[1] / (1 << ((9 - scale) & 0x1F));
            }
            return output;
        }

        /// <summary>
        /// Decodes the vectors at a1 and a2 with the same global scale and returns Phi of the first
        /// minus the second; both addresses must pass GetPosition's opcode check.
        /// </summary>
        public double GetShipPhi(int a1, int a2, int gsf)
        {
            int[] pos1 = GetPosition(a1, gsf);
            int[] pos2 = GetPosition(a2, gsf);
            Point2D position1 = new Point2D(pos1[0], pos1[1]); 
            Point2D position2 = new Point2D(pos2[0], pos2[1]);
            Point2D diff = position1-position2;
            LogOutput.LogDebug("FramePacket", "Ship with l1 =\t" + position1.Abs() + " l2 =\t" + position2.Abs()
                + " diff =\t" + diff.Abs() + " phi =\t" + diff.Phi());
            return diff.Phi();
        } 

        /// <summary>
        /// Re-reads the jump at cand.Address in this packet's words and returns 1 to 4 for
        /// Asteroid1 to Asteroid4, throwing for any other program.
        /// </summary>
        public int GetAsteroidClass(Candidate cand)
        {
            VectorROMPrograms program = GetProgram(cand.Address);
            if (program < VectorROMPrograms.Asteroid1 || program > VectorROMPrograms.Asteroid4)
                throw new System.Exception("trying to get Asteroid type for non Asteroid " + program);
            int klass = 0;
            switch (program)
            {
                case VectorROMPrograms.Asteroid1:
                    klass = 1;
                    break;
                case VectorROMPrograms.Asteroid2:
                    klass = 2;
                    break;
                case VectorROMPrograms.Asteroid3:
                    klass = 3;
                    break;
                case VectorROMPrograms.Asteroid4:
                    klass = 4;
                    break;
            }
            return klass;
        }

        /// <summary>
        /// Each value is an opcode placed in bits 12 to 15, so a masked word compares directly; the
        /// order supports range tests such as code &lt;= LABS.
        /// </summary>
        private enum ObCodes : int
        {
            VCTR0 = 0x0000,
            VCTR1 = 0x1000,
            VCTR2 = 0x2000,
            VCTR3 = 0x3000,
            VCTR4 = 0x4000,
            VCTR5 = 0x5000,
            VCTR6 = 0x6000,
            VCTR7 = 0x7000,
            VCTR8 = 0x8000,
            VCTR9 = 0x9000,
            LABS = 0xA000,
            HALT = 0xB000,
            JSRL = 0xC000,
            RTSL = 0xD000,
            JMPL = 0xE000,
            SVEC = 0xF000,
            UNKN = 0x0001
        }

        /// <summary>
        /// Jump target addresses of known routines, compared with the low 12 bits of a jump word;
        /// Character and Unknown lie above 0xFFF, so no masked target can equal them.
        /// </summary>
        public enum VectorROMPrograms : int
        {
            CopyRight = 0x852,
            Explosion3 = 0x880,
            Explosion2 = 0x896,
            Explosion1 = 0x8B5,
            Explosion0 = 0x8D0,
            Asteroid1  = 0x8F3,
            Asteroid2  = 0x8FF,
            Asteroid3  = 0x90D,
            Asteroid4  = 0x91A,     
            Saucer     = 0x929,  
            ShipUp     = 0xA6D,
            CharacterA = 0xA78,
            Character9 = 0xB63,

            Character  = 0x2000,
            Unknown    = 0x1000
        }

        /// <summary>
        /// This class represents a possible Candidate for teh Bot to shoot at.
        /// It offers an equality check.
        /// </summary>
        public class Candidate
        {
            // the position of the candidate
            private Point2D thePosition;
            // the code of the candidate
            private ushort theCode;
            // the GlobalScaleFactor
            private int theGlobalScale = -1;
            // the location of the code in VectorRam
            private int theAddress = -1;
            // the Frame
            private int theFrameNumber = -1;

            /// <summary>
            /// Candidates whose positions differ by less than this, measured with Abs of the
            /// difference, count as the same object in Equals.
            /// </summary>
            private const double MaxDifference = 25d;

            /// <summary>
            /// frameNo receives the packet's char frame number widened to int.
            /// </summary>
            public Candidate(Point2D p, int gsf, int addr, ushort code, int frameNo)
            {
                theCode = code;
                theFrameNumber = frameNo;
                thePosition = new Point2D(p);
                theGlobalScale = gsf;
                theAddress = addr;
            }

            // equals Operator
            public bool Equals(Candidate cand)
            {
                // Needs the same instruction word, same global scale and positions under
                // MaxDifference apart; frame number is ignored. Two asteroids with equal word and
                // scale match at 20 units apart but not at 30. A null argument throws. It
                // overloads rather than overrides object.Equals, so it runs only when the argument
                // is typed as Candidate.
                return Code == cand.Code && (Position - cand.Position).Abs() < MaxDifference &&
                       cand.GlobalScale == GlobalScale;
            }

            public Point2D Position
            {
                get { return thePosition; }
            }

            public int GlobalScale
            {
                get { return theGlobalScale; }
            }

            public int Address
            {
                get { return theAddress; }
            }

            public int FrameNumber
            {
                get { return theFrameNumber; }
            }

            /// <summary>
            /// Exposes the stored ushort word as an int.
            /// </summary>
            public int Code
            {
                get { return theCode; }
            }

            public override string ToString()
            {
                return "Candidate @ " + theAddress + ", " + thePosition.ToString() + 
                    " with scale: " + theGlobalScale;
            }

            /// <summary>
            /// Builds a candidate at Point2D.Test() with zero scale, address, code and frame
            /// number, logs it and returns it.
            /// </summary>
            static public Candidate Test()
            {
                LogOutput.LogInfo("Candidate", "Testing Candidate:");
                Point2D pt = Point2D.Test();
                Candidate cand = new Candidate(pt, 0, 0, 0, 0);
                LogOutput.LogInfo("Candidate", "   " + cand);
                LogOutput.LogInfo("Candidate", "Done.");
                return cand;
            }

        }
    }
}
