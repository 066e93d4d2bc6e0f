/*
 * Tests GLUtils without and with a window. GLObject.Animate is checked by how far an object moved,
 * since its speeds apply per second of elapsed time. GLScreen is checked in a real GLUT window:
 * textures are loaded, objects of each type are added, Redraw pumps GLUT events, and single pixels
 * are read back from the back buffer. Only one test opens a window, and it kills the screen at the
 * end.
 */
using System;
using System.Drawing;
using System.Threading;
using GLUtils;
using Tao.FreeGlut;
using Tao.OpenGl;
using Xunit;

namespace Framework1.Tests
{
    public class GLUtilsTests
    {
        public GLUtilsTests()
        {
            LogOutput.Threshold = LogOutput.Categories.Warning;
        }

        [Fact]
        public void AnimateMovesAndTurnsBySpeedTimesTheSecondsElapsed()
        {
            DateTime start = DateTime.Now;
            GLObject o = new GLObject(new Vector3(1, 2, 3));
            o.Speed = new Vector3(2, 0, -4);
            o.RotationSpeed = new Vector3(0, 0.5f, 0);
            Thread.Sleep(100);
            o.Animate(new Random());
            // With X speed 2, the elapsed seconds are half the X distance. After 0.1 s, for
            // instance, X is 1.2, Z is 2.6 and Rotation.Y is 0.05.
            double seconds = (o.Position.X - 1) / 2;
            // The sleep sets the lower bound. The time measured since start, which began before
            // the object was made, caps it.
            Assert.InRange(seconds, 0.099, (DateTime.Now - start).TotalSeconds);
            Assert.Equal(2, o.Position.Y);
            Assert.Equal(3 - 4 * seconds, o.Position.Z, 3);
            Assert.Equal(0.5 * seconds, o.Rotation.Y, 3);

            // The next call counts only the time since the last one.
            Thread.Sleep(50);
            o.Animate(new Random());
            // Only the new 50 ms or so must show up in X. An Animate that counted from the start
            // would also pass this upper bound, so the lower bound carries the check.
            Assert.InRange((o.Position.X - 1) / 2 - seconds, 0.049, (DateTime.Now - start).TotalSeconds - seconds);
        }

        /// <summary>
        /// glReadPixels counts from the lower left corner, and one RGB pixel takes three bytes.
        /// </summary>
        private static Color Pixel(int x, int y)
        {
            byte[] rgb = new byte[3];
            // Mesa under Xvfb keeps the frame just swapped in the back buffer; the front one reads black.
            Gl.glReadBuffer(Gl.GL_BACK);
            Gl.glReadPixels(x, y, 1, 1, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, rgb);
            return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Twenty event-loop passes 20 ms apart give GLUT at least 400 ms to run the redisplay the
        /// call to Invalidate asks for.
        /// </summary>
        private static void Redraw(GLScreen screen)
        {
            screen.Invalidate();
            for (int i = 0; i < 20; i++)
            {
                Glut.glutMainLoopEvent();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// GLUT can be initialised only once in a process, so this is the one test with a window.
        /// </summary>
        [Fact]
        public void ScreenLoadsTexturesAndDrawsItsObjectsInFourPasses()
        {
            GLScreen screen = new GLScreen();
            screen.CreateScreen();
            GLScreen.LoadTextures(new GLTexture[] { new GLTexture("stone", new Bitmap(16, 16)) });
            // Both names must map to distinct positive addresses. An empty name falls back to
            // "empty", and an unknown name gives -1.
            int stone = GLScreen.GetTextureAddress("stone");
            int empty = GLScreen.GetTextureAddress("empty");
            Assert.True(stone > 0 && empty > 0 && stone != empty);
            Assert.Equal(empty, GLScreen.GetTextureAddress(""));
            Assert.Equal(-1, GLScreen.GetTextureAddress("unknown"));

            GLObject background = new GLObject(new Vector3(0, 0, -20), new Vector3(24, 18, 1));
            background.ObjectType = GLObject.ObjectTypes.Background;
            background.Color = new Vector3(0, 0, 1);
            GLObject solid = new GLObject(new Vector3(-3, 0, -10), new Vector3(2, 2, 1));
            solid.Color = new Vector3(0, 1, 0);
            GLObject blended = new GLObject(new Vector3(3, 0, -10), new Vector3(2, 2, 1));
            blended.UseAlphaBlending = true;
            blended.Color = new Vector3(1, 0, 0);
            // A HUD object shows even behind a solid one.
            GLObject cover = new GLObject(new Vector3(0, 0, -5), new Vector3(1, 1, 1));
            GLObject hud = new GLObject(new Vector3(0, 0, -10), new Vector3(1, 1, 1));
            hud.ObjectType = GLObject.ObjectTypes.HUD;
            hud.Color = new Vector3(1, 0, 0);
            // The background comes last in the list, yet the pixels below expect it behind
            // everything.
            screen.AddGLObject(new GLObject[] { hud, cover, blended, solid, background });
            Redraw(screen);

            Assert.Equal(Color.FromArgb(0, 0, 255), Pixel(10, 10));
            // Left of centre only the green square and the blue background can show.
            Assert.Equal(Color.FromArgb(0, 255, 0), Pixel(146, 240));
            // The centre is where the solid cover sits in front of the HUD square; red there means
            // the HUD square is drawn over it.
            Assert.Equal(Color.FromArgb(255, 0, 0), Pixel(320, 240));
            // Right of centre the red square mixes with the blue background: red about half of
            // 255, blue kept at 255.
            Color mixed = Pixel(494, 240);
            Assert.InRange(mixed.R, 120, 135);
            Assert.Equal(255, mixed.B);

            // A new HUD colour showing at the centre confirms that the centre pixel comes from the
            // HUD square.
            hud.Color = new Vector3(1, 1, 0);
            Redraw(screen);
            Assert.Equal(Color.FromArgb(255, 255, 0), Pixel(320, 240));
            screen.Kill();
        }
    }
}
