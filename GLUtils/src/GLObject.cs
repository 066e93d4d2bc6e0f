using System;
using System.Collections.Generic;

using Tao.OpenGl;

namespace GLUtils
{
    /// <summary>
    /// A flat textured square centred on its position and scaled by Size.X and Size.Y. Size.Z is
    /// never used in drawing.
    /// </summary>
    public class GLObject
    {
        /// <summary>
        /// Different types of layers on which GLObjects are drawn
        /// </summary>
        public enum ObjectTypes
        {
            Background = 0,
            Normal = 1,
            HUD = 2
        };

        #region Variables
        /// <summary>
        /// Selects which pass of GLScreen.DrawScene draws this object.
        /// </summary>
        protected ObjectTypes theObjectType = ObjectTypes.Normal;

        protected Vector3 theColor = new Vector3(1, 1, 1);
        
        protected Vector3 thePosition;
        protected Vector3 theRotation = new Vector3();
        protected Vector3 theSize;

        protected string theTexture;

        protected bool theIsVisible = true;
        protected bool theUseAlphaBlending;
        protected float theAlphaBlending = 0.5f;

        /// <summary>
        /// The first Animate call measures elapsed time from construction, so an object created
        /// long before it is first drawn jumps once.
        /// </summary>
        protected DateTime theLastUpdate = DateTime.Now;
        protected Vector3 theSpeed = new Vector3();
        protected Vector3 theRotationSpeed = new Vector3();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the GLObject by setting its position and size
        /// </summary>
        public GLObject(Vector3 position, Vector3 size)
        {
            thePosition = position;
            theSize = size;
        }

        /// <summary>
        /// Initializes the GLObject by setting its position
        /// </summary>
        public GLObject(Vector3 position) : this(position, new Vector3(1, 1, 1)) { }

        /// <summary>
        /// Initializes the GLObject with some default values
        /// </summary>
        public GLObject() : this(new Vector3(0, 0, 0)) { }
        #endregion

        #region General properties
        /// <summary>
        /// The type of object: background, normal or HUD-object
        /// </summary>
        public ObjectTypes ObjectType
        {
            get { return theObjectType;  }
            set { theObjectType = value;  }
        }

        /// <summary>
        /// The color of the object
        /// </summary>
        public Vector3 Color
        {
            get { return theColor;  }
            set { theColor = value;  }
        }

        /// <summary>
        /// The position of the object
        /// </summary>
        public Vector3 Position
        {
            get { return thePosition;  }
            set { thePosition = value;  }
        }

        /// <summary>
        /// The rotation of the object
        /// </summary>
        public Vector3 Rotation
        {
            get { return theRotation;  }
            set { theRotation = value;  }
        }


        /// <summary>
        /// The size of the object
        /// </summary>
        public Vector3 Size
        {
            get { return theSize;  }
            set { theSize = value;  }
        }

        /// <summary>
        /// The name of the texture (empty for none)
        /// </summary>
        public string Texture
        {
            get { return theTexture;  }
            set { theTexture = value;  }
        }
        #endregion

        #region Visibility and alpha blendiing properties
        /// <summary>
        /// Determines whether the object is visible
        /// </summary>
        public bool IsVisible
        {
            get { return theIsVisible; }
            set { theIsVisible = value; }
        }

        /// <summary>
        /// Determines whether alpha blending is used 
        /// </summary>
        public bool UseAlphaBlending
        {
            get { return theUseAlphaBlending;  }
            set { theUseAlphaBlending = value;  }
        }

        /// <summary>
        /// Alpha transparency value in the range [0, 1]
        /// </summary>
        public float AlphaBlending
        {
            get { return theAlphaBlending;  }
            set { theAlphaBlending = value; }
        }
        #endregion

        #region Translation properties
        /// <summary>
        /// The translation of the object in x, y and z axes
        /// </summary>
        public Vector3 Speed
        {
            get { return theSpeed;  }
            set { theSpeed = value;  }
        }

        /// <summary>
        /// The rotation around the x, y and z axes
        /// </summary>
        public Vector3 RotationSpeed
        {
            get { return theRotationSpeed; }
            set { theRotationSpeed = value;  }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Draws the object to the screen
        /// </summary>
        public virtual void Draw()
        {
            // Reinitialize the current matrix
            Gl.glLoadIdentity();

            // Translate
            Gl.glTranslatef(thePosition.X, thePosition.Y, thePosition.Z);
            // Rotation is kept in radians and converted to degrees here, because glRotatef expects
            // degrees. Axes apply in X, Y, Z order, so changing the order changes the final
            // orientation.
            Gl.glRotatef((float)(180f / Math.PI * theRotation.X), 1, 0, 0);
            Gl.glRotatef((float)(180f / Math.PI * theRotation.Y), 0, 1, 0);
            Gl.glRotatef((float)(180f / Math.PI * theRotation.Z), 0, 0, 1);

            // When transparency is used...
            if (theUseAlphaBlending)
            {
                // Enable blending and set the alpha value
                Gl.glEnable(Gl.GL_BLEND);
                // The alpha value only takes effect while GL_BLEND is enabled, and it works
                // together with the blend function set up by GLScreen.
                Gl.glColor4f(theColor.X, theColor.Y, theColor.Z, theAlphaBlending);
            }
            else
            {
                // Otherwise, disable blending
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glColor3f(theColor.X, theColor.Y, theColor.Z);
            }

            // When no texture is set...
            int tex = GLScreen.GetTextureAddress(theTexture);
            // A missing or unknown texture name falls back to the white empty texture, so the
            // square still shows in its plain color. If textures were never loaded, both lookups
            // return -1 and whatever texture is already bound stays in use.
            if (tex == -1) tex = GLScreen.GetTextureAddress("empty");

            if (tex != -1)
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, tex);

            // Draw all triangles
            Gl.glBegin(Gl.GL_TRIANGLE_STRIP);

            // Triangle #1
            Gl.glTexCoord2f(0, 0); 
            // The four corners form a triangle strip in the order top-left, top-right,
            // bottom-left, bottom-right, so two triangles cover the square. Reordering them would
            // leave gaps or crossed triangles.
            Gl.glVertex3f(-0.5f * theSize.X, 0.5f * theSize.Y, 0);

            Gl.glTexCoord2f(1, 0);
            Gl.glVertex3f(0.5f * theSize.X, 0.5f * theSize.Y, 0);

            Gl.glTexCoord2f(0, 1);
            Gl.glVertex3f(-0.5f * theSize.X, -0.5f * theSize.Y, 0);

            Gl.glTexCoord2f(1, 1);
            Gl.glVertex3f(0.5f * theSize.X, -0.5f * theSize.Y, 0);

            Gl.glEnd();

            // Blending is switched off after each draw so that the next object does not inherit
            // it.
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Determines whether this object collides with some other object 
        /// </summary>
        /// <param name="objects">The set of objects to compare with</param>
        public virtual bool Collide(LinkedList<GLObject> objects)
        {
            // By default, there is no collision.
            return false;
        }

        /// <summary>
        /// Performs object translation during time
        /// </summary>
        public virtual void Animate(Random rnd)
        {
            // Calculate time elapsed since last update
            float seconds = (float)(0.001 * (DateTime.Now - theLastUpdate).TotalMilliseconds);

            // Calculate the change in position
            Vector3 change = seconds * Speed;

            // Move the object
            thePosition += change;

            // Rotate the object
            theRotation += seconds * RotationSpeed;

            // The timestamp is read again instead of reusing the earlier value, so the short gap
            // between the two reads is never counted.
            theLastUpdate = DateTime.Now;
        }
        #endregion
    }
}
