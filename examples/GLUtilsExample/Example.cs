/*
 * A short example of the GLUtils library: a window with a background, a textured square that
 * moves and turns, a see-through square and a HUD square. Closing the window ends it.
 *
 *   mono bin/GLUtilsExample.exe        (xvfb-run -a mono bin/GLUtilsExample.exe without a display)
 */
using System.Drawing;
using GLUtils;

namespace GLUtilsExample
{
    /// <summary>
    /// A square that asks for the next frame each time it is drawn, so the scene keeps moving,
    /// and turns back at the sides of the view.
    /// </summary>
    public class Mover : GLObject
    {
        private GLScreen theScreen;

        public Mover(GLScreen screen, Vector3 position, Vector3 size) : base(position, size)
        {
            theScreen = screen;
        }

        public override void Draw()
        {
            if ((Position.X > 3 && Speed.X > 0) || (Position.X < -3 && Speed.X < 0))
                Speed = -1 * Speed;
            base.Draw();
            theScreen.Invalidate();
        }
    }

    public class Example
    {
        public static void Main()
        {
            LogOutput.Threshold = LogOutput.Categories.Info;
            GLScreen screen = new GLScreen();
            screen.CreateScreen();

            // A checkerboard texture drawn in code.
            Bitmap checker = new Bitmap(64, 64);
            using (Graphics g = Graphics.FromImage(checker))
            {
                g.Clear(Color.Orange);
                for (int x = 0; x < 64; x += 16)
                    for (int y = (x / 16 % 2) * 16; y < 64; y += 32)
                        g.FillRectangle(Brushes.DarkBlue, x, y, 16, 16);
            }
            GLScreen.LoadTextures(new GLTexture[] { new GLTexture("checker", checker) });

            // gluPerspective(45°) shows about 22 x 16.5 units at a depth of 20 and 7 x 5 at 6.
            GLObject background = new GLObject(new Vector3(0, 0, -20), new Vector3(24, 18, 1));
            background.ObjectType = GLObject.ObjectTypes.Background;
            background.Color = new Vector3(0.1f, 0.1f, 0.35f);

            Mover solid = new Mover(screen, new Vector3(0, 0, -10), new Vector3(3, 3, 1));
            solid.Texture = "checker";
            solid.Speed = new Vector3(1.5f, 0, 0);
            solid.RotationSpeed = new Vector3(0, 0, 0.8f);

            GLObject blended = new GLObject(new Vector3(1.5f, 1, -8), new Vector3(3, 2, 1));
            blended.UseAlphaBlending = true;
            blended.Color = new Vector3(1, 0.2f, 0.2f);

            GLObject hud = new GLObject(new Vector3(-2.4f, 1.8f, -6), new Vector3(1.6f, 0.5f, 1));
            hud.ObjectType = GLObject.ObjectTypes.HUD;
            hud.Color = new Vector3(0.2f, 1, 0.2f);

            screen.AddGLObject(new GLObject[] { background, solid, blended, hud });
            screen.ActivateScreen();
        }
    }
}
