using System;
using EmulatorStandIn;
using Xunit;

namespace Framework1.Tests
{
    public class FrameTests
    {
        public FrameTests()
        {
            LogOutput.Threshold = LogOutput.Categories.Warning;
        }

        [Fact]
        public void FramePacketDecodesEveryKindOfObject()
        {
            FrameWriter w = new FrameWriter();
            w.Asteroid(100, 200, FrameWriter.Asteroid1, FrameWriter.SmallScale);
            w.Asteroid(300, 400, FrameWriter.Asteroid2, FrameWriter.MediumScale);
            w.Asteroid(500, 600, FrameWriter.Asteroid3, FrameWriter.BigScale);
            w.Asteroid(700, 100, FrameWriter.Asteroid4, FrameWriter.BigScale);
            w.Ship(512, 384, 1.0);
            w.Shot(520, 390);
            w.SaucerAt(50, 60);
            w.Lives(3);
            w.Text(400, 400, "GAME OVER");
            w.Halt();
            FramePacket f = new FramePacket(w.ToPacket(42, 7));

            // Asteroid routines 1 to 4 are expected to decode as classes 1 to 4, in writing order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, f.AsteroidCandidates.ConvertAll(f.GetAsteroidClass));
            Assert.Equal("[100, 200]", f.AsteroidCandidates[0].Position.ToString());
            Assert.Equal(FrameWriter.SmallScale, f.AsteroidCandidates[0].GlobalScale);
            Assert.Equal(2, f.ShipCandidates.Count);
            // Ship writes two VCTR6 vectors; the heading 1.0 is recovered from them to one decimal
            // place.
            Assert.Equal(1.0, f.GetShipPhi(f.ShipCandidates[0].Address, f.ShipCandidates[1].Address, f.ShipCandidates[0].GlobalScale), 1);
            Assert.Equal("[520, 390]", Assert.Single(f.ShotCandidates).Position.ToString());
            Assert.Equal("[50, 60]", Assert.Single(f.SaucerCandidates).Position.ToString());
            // Lives(3) writes three JSRL calls to the ShipUp routine.
            Assert.Contains("3 Lives remain", f.ToString());
            // FrameWriter draws the letter O and the digit 0 with one routine, and the parser
            // reads it back as the digit.
            Assert.Equal("GAME 0VER", f.StringOnScreen);
            // Frame number and ping come from the packet's last two bytes, 1024 and 1025.
            Assert.Equal(42, f.FrameNo);
            Assert.Equal(7, f.Ping);
            Assert.Contains("Ship! phi", f.Disassemble());
            Assert.Contains("Character: G", f.Disassemble());
        }

        [Fact]
        public void FramePacketRefusesAFrameThatDoesNotStartWithJmpl()
        {
            byte[] packet = new FrameWriter().ToPacket(1, 1);
            // Byte 1 is the high byte of the first little-endian word, so the JMPL 0xE001 becomes
            // 0xA001 and the constructor is expected to throw.
            packet[1] = 0xA0;
            Assert.Throws<Exception>(() => new FramePacket(packet));
        }

        [Fact]
        public void PlayfieldMatchesAsteroidsAcrossFramesAndEstimatesTheirSpeed()
        {
            Playfield p = new Playfield();
            Helpers.Feed(p, 1, w => w.Asteroid(100, 100, FrameWriter.Asteroid1, FrameWriter.SmallScale));
            Asteroid first = Assert.Single(p.Asteroids);
            Assert.False(first.SpeedKnown);
            Assert.Equal(1, first.Type);

            // Two frames later: the speed is the displacement per frame.
            Helpers.Feed(p, 3, w => w.Asteroid(106, 108, FrameWriter.Asteroid1, FrameWriter.SmallScale));
            Assert.Same(first, Assert.Single(p.Asteroids));
            // (106 - 100, 108 - 100) = (6, 8) over frames 1 to 3 gives (3, 4) per frame.
            Assert.Equal("[3, 4]", first.Speed.ToString());

            // (109, 112) is one more step of (3, 4), so the same asteroid is kept.
            Helpers.Feed(p, 4, w => w.Asteroid(109, 112, FrameWriter.Asteroid1, FrameWriter.SmallScale));
            Assert.Same(first, Assert.Single(p.Asteroids));

            // A speed that changes by more than 1 per frame makes it a new asteroid.
            Helpers.Feed(p, 5, w => w.Asteroid(120, 112, FrameWriter.Asteroid1, FrameWriter.SmallScale));
            // From (109, 112) to (120, 112) is (11, 0) against the expected (3, 4).
            Assert.NotSame(first, Assert.Single(p.Asteroids));
            Assert.False(p.Asteroids[0].SpeedKnown);
        }

        [Fact]
        public void PlayfieldKeepsShipSaucerAndShotsAndSortsAsteroidsByDistance()
        {
            Playfield p = new Playfield();
            Helpers.Feed(p, 1, w =>
            {
                w.Asteroid(900, 700, FrameWriter.Asteroid3, FrameWriter.BigScale);
                w.Asteroid(520, 420, FrameWriter.Asteroid2, FrameWriter.MediumScale);
                w.SaucerAt(10, 10);
            });
            Assert.False(p.ShipPresent);
            // Without a ship there is nothing to measure distance from, so the sorted list stays
            // null.
            Assert.Null(p.AsteroidsByDistance);
            Assert.True(p.SaucerPresent);

            Helpers.Feed(p, 2, w =>
            {
                w.Asteroid(900, 700, FrameWriter.Asteroid3, FrameWriter.BigScale);
                w.Asteroid(520, 420, FrameWriter.Asteroid2, FrameWriter.MediumScale);
                w.Ship(500, 400, -2.0);
                w.Shot(600, 400);
            });
            // The saucer counts as present only while the current frame draws it.
            Assert.False(p.SaucerPresent);
            Assert.Equal(-2.0, p.ShipSprite.Phi, 1);
            Assert.Equal("[500, 400]", p.ShipSprite.Position.ToString());
            Assert.Equal("[600, 400]", Assert.Single(p.Shots).Position.ToString());
            // From the ship, (520, 420) is about 28 away and (900, 700) is 500, so type 2 comes
            // before type 3.
            Assert.Equal(new[] { 2, 3 }, p.AsteroidsByDistance.ConvertAll(a => a.Type));
            Assert.False(p.GameEnded);
        }

        [Fact]
        public void PlayfieldSeesTheGameEndByTextOrByAFrameThatIsNotJmpl()
        {
            Playfield p = new Playfield();
            Helpers.Feed(p, 1, w => w.Text(400, 400, "GAME OVER"));
            Assert.True(p.GameEnded);

            p = new Playfield();
            Helpers.Feed(p, 1, w => w.Lives(2));
            Assert.False(p.GameEnded);
            // A packet of zeros starts with word 0, not JMPL. Playfield is expected to end the
            // game, not throw as FramePacket does.
            p.Update(new byte[1026]);
            Assert.True(p.GameEnded);
        }

        [Fact]
        public void KeySetMakesTheEightByteDatagram()
        {
            KeySet keys = new KeySet();
            keys.PushKey(KeySet.Keys.Left);
            keys.PushKey(KeySet.Keys.Fire);
            keys.PushKey(KeySet.Keys.Fire);
            Assert.Equal(new byte[] { 0x63, 0x74, 0x6D, 0x61, 0x6D, 0x65, 0x12, 0x01 }, keys.ToByteArray(1));
            Assert.Equal("[Fire,Left,]", keys.ToString());
            KeySet clone = keys.Clone();
            keys.ReleaseKeys();
            Assert.Equal("[]", keys.ToString());
            // The clone is expected to keep Left after the original releases its keys.
            Assert.True(clone.IsPushed(KeySet.Keys.Left));
        }
    }
}
