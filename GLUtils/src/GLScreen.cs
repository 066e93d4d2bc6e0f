using System;
using System.Collections.Generic;

using Tao.FreeGlut;
using Tao.OpenGl;
using System.Drawing;
using System.Drawing.Imaging;

namespace GLUtils
{
    /// <summary>
    /// This calls handles the OpenGL screen
    /// </summary>
    public class GLScreen
    {
        #region Variables
        private const int theWidth = 640;
        private const int theHeight = 480;
        private const int theColorDepth = 16;

        private int theWindowId = -1;
        
        private LinkedList<GLObject> theObjects = new LinkedList<GLObject>();

        private static int[] theTextureAddresses;
        private static GLTexture[] theTextures;

        private Random rnd = new Random();
        #endregion

        public GLScreen()
        {
            LogOutput.LogDebug("GLScreen", "Creating GLScreen");
        }

        #region Texturehandling
        private static int theEmptyTextureAddress = -1;

        /// <summary>
        /// Gets the memory address, given the name of the texture
        /// </summary>
        /// <param name="textureName">The name of the texture</param>
        /// <returns>The memory address of the texture</returns>
        public static int GetTextureAddress(string textureName)
        {
            // An empty name and "empty" both map to the generated white texture, which is -1 until
            // LoadTextures has run. A null name falls through to the search and finds no match.
            if ((textureName == "") || (textureName == "empty"))
                return theEmptyTextureAddress;

            int index = -1;

            if (theTextures != null)
                for (int i = 0; i < theTextures.Length; i++)
                {
                    // There is no break here, so if two textures share a name the last one wins.
                    if (textureName == theTextures[i].Name)
                        index = i;
                }

            if (index == -1)
                return -1;

            // This relies on theTextureAddresses being allocated alongside theTextures in
            // LoadTextures, with matching indexes.
            return theTextureAddresses[index];
        }

        /// <summary>
        /// Loads the textures
        /// </summary>
        public static void LoadTextures(GLTexture[] textures)
        {
            LogOutput.LogDebug("GLScreen", "Creating empty texture");

            // Generate the id for the empty texture
            Gl.glGenTextures(1, out theEmptyTextureAddress);

            // Create a new bitmap
            Bitmap b = new Bitmap(128, 128);
            using (Graphics bg = Graphics.FromImage(b))
            using (SolidBrush white = new SolidBrush(Color.White))
                bg.FillRectangle(white, 0, 0, b.Width, b.Height);

            // Lock bits
            BitmapData bmpdata;
            Rectangle rect = new Rectangle(0, 0, b.Width, b.Height);

            // The data is locked as 24bpp, and glTexImage2D reads it with GL_BGR_EXT because
            // System.Drawing stores pixels in blue-green-red order.
            bmpdata = b.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            
            // Map the memory block of the texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, theEmptyTextureAddress);
            // The upload assumes rows are tightly packed. A 128-pixel row is 384 bytes, so the
            // default 4-byte alignment of GL matches the bitmap stride.
            Gl.glTexImage2D(
                Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB8, b.Width, b.Height,
                0, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, bmpdata.Scan0);

            // Interpolate texture lighting
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);

            // Cleanup
            b.UnlockBits(bmpdata);
            b.Dispose();

            LogOutput.LogDebug("GLScreen", "Loading " + textures.Length + " textures");

            // Set textures
            theTextures = (GLTexture[])textures.Clone();
            theTextureAddresses = new int[theTextures.Length];

            // Enable and generate textures
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glGenTextures(theTextureAddresses.Length, theTextureAddresses);

            if (theTextureAddresses.Length > 0)
                LogOutput.LogDebug("GLScreen", "Texture1 index: " + theTextureAddresses[0]);
            if (theTextureAddresses.Length > 1)
                LogOutput.LogDebug("GLScreen", "Texture2 index: " + theTextureAddresses[1]);

            // Create textures and set parameters
            for (int i = 0; i < theTextureAddresses.Length; i++)
            {
                Bitmap bmp = theTextures[i].Texture;
                // System.Drawing rows run top-down, while GL texture rows run bottom-up. Rotating
                // 180 degrees and then mirroring in X amounts to a vertical flip, which keeps the
                // image upright given the texture coordinates used in GLObject.Draw.
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
                // Bitmap rows are padded to 4 bytes. A width where width*3 is not a multiple of 4
                // would need a matching unpack alignment.
                BitmapData bmpd = bmp.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                Gl.glBindTexture(Gl.GL_TEXTURE_2D, theTextureAddresses[i]);
                Gl.glTexImage2D(
                    Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB8, bmp.Width, bmp.Height,
                    0, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, bmpd.Scan0);

                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);

                bmp.UnlockBits(bmpd);

                bmp.Dispose();
            }
        }

        /// <summary>
        /// This rebinds the white texture and resets the color to white rather than binding texture
        /// 0. It does nothing before LoadTextures has run.
        /// </summary>
        public static void UnbindTexture()
        {
            if (theEmptyTextureAddress != -1)
            {
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, theEmptyTextureAddress);
                Gl.glColor3f(1, 1, 1);
            }
        }
        #endregion

        #region GLObject handling
        /// <summary>
        /// Adds a GLObject to the list of managed objects
        /// </summary>
        /// <param name="obj">The object to add</param>
        public void AddGLObject(GLObject obj)
        {
            theObjects.AddLast(obj);
        }

        /// <summary>
        /// Adds multiple GLObjects to the list of managed objects
        /// </summary>
        /// <param name="objects">The objects to add</param>
        public void AddGLObject(GLObject[] objects)
        {
            foreach (GLObject obj in objects)
                theObjects.AddLast(obj);
        }

        /// <summary>
        /// Removes a GLObject from the list of managed objects
        /// </summary>
        /// <param name="obj">The object to remove</param>
        public void RemoveGLObject(GLObject obj)
        {
            theObjects.Remove(obj);
        }

        /// <summary>
        /// Removes all GLObjects from the list of managed objects
        /// </summary>
        public void RemoveAllGLObjects()
        {
            theObjects.Clear();
        }
        #endregion

        public void CreateScreen()
        {
            LogOutput.LogInfo("GLScreen", "Activating");

            LogOutput.LogDebug("GLScreen", "Initializing GLUT");
            Glut.glutInit();

            LogOutput.LogDebug("GLScreen", "Initializing display mode");
            // A depth buffer is requested here because DrawScene depends on depth testing.
            Glut.glutInitDisplayMode(Glut.GLUT_DOUBLE | Glut.GLUT_DEPTH);

            LogOutput.LogDebug("GLScreen", "Initializing window size");
            Glut.glutInitWindowSize(theWidth, theHeight);

            LogOutput.LogDebug("GLScreen", "Initializing window position");
            Glut.glutInitWindowPosition(0, 0);

            LogOutput.LogDebug("GLScreen", "Creating window");
            theWindowId = Glut.glutCreateWindow("OpenGL");

            LogOutput.LogDebug("GLScreen", "Initializing OpenGL screen");
            // The GL state setup and the callbacks need a window to exist, so each step checks the
            // id.
            if (theWindowId != -1)
                InitializeGl();

            LogOutput.LogDebug("GLScreen", "Registering display callback");
            if (theWindowId != -1)
                Glut.glutDisplayFunc(new Glut.DisplayCallback(DrawScene));

            LogOutput.LogDebug("GLScreen", "Registering resizing callback");
            if (theWindowId != -1)
                Glut.glutReshapeFunc(new Glut.ReshapeCallback(ResizeScene));
        }

        /// <summary>
        /// Stars the window (i.e. main loop of the program)
        /// </summary>
        public void ActivateScreen()
        {
            if (theWindowId != -1)
            {
                LogOutput.LogDebug("GLScreen", "Entering main loop");
                Glut.glutMainLoop();
            }
            else
                LogOutput.LogWarning("GLScreen", "No window active, cannot enter main loop");
        }

        /// <summary>
        /// Invalidates the window, i.e. force a redisplay of the window
        /// </summary>
        public void Invalidate()
        {
            if (theWindowId != -1)
                Glut.glutPostRedisplay();
            else
                LogOutput.LogDebug("GLScreen", "No window active, cannot invalidate");
        }

        #region Programvens own functions
        /// <summary>
        /// Resizes the window, i.e. sets the correct size of the viewport and
        /// rezizes the window
        /// </summary>
        private void ResizeScene(int width, int height)
        {
            LogOutput.LogDebug("GLScreen", "Resizing");
            
            // Set current height to 1 if equal to 0
            if (height == 0)
                height = 1;

            // Calculate ratio to (re)size window
            double ratio = (double)width / height;

            // Set new dimentions of the window
            Gl.glViewport(0, 0, width, height);

            // Reset the window
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // Set perspective
            Glu.gluPerspective(45, ratio, 0.1, 100);

            // Set the model type
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        /// <summary>
        /// Initializes the OpenGL screen
        /// </summary>
        private void InitializeGl()
        {
            // View as if you were outside the box
            Gl.glCullFace(Gl.GL_BACK);

            // Set the shading model
            Gl.glShadeModel(Gl.GL_SMOOTH);

            // Set the background color to black
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 1.0f);

            // Set up the depth buffer
            Gl.glClearDepth(1.0);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            // This is additive blending: the destination is not scaled down, so see-through
            // objects brighten whatever is behind them, and overlaps can saturate toward white.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
        }

        /// <summary>
        /// Draws all GLObjects to the screen
        /// </summary>
        private void DrawScene()
        {
            // Clear the current matrix
            Gl.glLoadIdentity();

            Gl.glDepthMask(true);

            // Clear the current buffer
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
       
            // If there is at least one object in the object list
            if (theObjects.Count > 0)
            {
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(true);

                // First, draw all background objects
                LinkedListNode<GLObject> node = theObjects.First;
                // A do-while is safe here only because of the Count > 0 check above. Each pass
                // runs Animate, so the passes must stay disjoint or an object would move twice per
                // frame.
                do
                {
                    if (node.Value.ObjectType == GLObject.ObjectTypes.Background)
                    {
                        // Objects animate only when a frame is drawn. Because Animate uses elapsed
                        // time, movement stays correct even when frames are irregular.
                        node.Value.Animate(rnd);
                        if (node.Value.IsVisible)
                            node.Value.Draw();
                    }
                  
                    node = node.Next;
                } while (node != null);

                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(true);

                // Second, draw all normal objects that do not use alpha blending
                node = theObjects.First;
                do
                {
                    if ((node.Value.ObjectType == GLObject.ObjectTypes.Normal) && !node.Value.UseAlphaBlending)
                    {
                        // The result of Collide is ignored. Subclasses act on collisions inside
                        // their override.
                        node.Value.Collide(theObjects);
                        node.Value.Animate(rnd);
                        if (node.Value.IsVisible)
                            node.Value.Draw();
                    }

                    node = node.Next;

                } while (node != null);

                Gl.glEnable(Gl.GL_DEPTH_TEST);
                // See-through objects are still depth-tested against the solid ones but do not
                // write depth, so they do not hide each other. This is why they must be drawn
                // after all solid objects.
                Gl.glDepthMask(false);

                // Third, draw all normal objects that do use alpha blending
                node = theObjects.First;
                do
                {
                    if ((node.Value.ObjectType == GLObject.ObjectTypes.Normal) && node.Value.UseAlphaBlending)
                    {
                        node.Value.Collide(theObjects);
                        node.Value.Animate(rnd);
                        if (node.Value.IsVisible)
                            node.Value.Draw();
                    }

                    node = node.Next;

                } while (node != null);

                // Finally, draw all HUD objects, i.e. always on top
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                node = theObjects.First;
                do
                {
                    if (node.Value.ObjectType == GLObject.ObjectTypes.HUD)
                    {
                        node.Value.Animate(rnd);
                        if (node.Value.IsVisible)
                            node.Value.Draw();
                    }

                    node = node.Next;
                } while (node != null);
            }
            
            Gl.glFlush();
            // Double buffering is on, so the frame appears only after the buffer swap.
            Glut.glutSwapBuffers();
        }

        /// <summary>
        /// Destroys the window
        /// </summary>
        public void Kill()
        {
            if (theWindowId == -1)
                LogOutput.LogDebug("GLScreen", "No window active, cannot destroy");
            else
            {
                LogOutput.LogDebug("GLScreen", "Destroying OpenGL window");
                Glut.glutDestroyWindow(theWindowId);
                // The id is reset so that later calls to Invalidate or ActivateScreen only log
                // instead of using a destroyed window.
                theWindowId = -1;
            }
        }
        #endregion
    }
}
