/*
 * Holds three public float components and returns new vectors for the sum and for a float times a
 * vector, leaving the operands unchanged; the factor comes first, as in -1 * Speed. The
 * parameterless constructor gives the zero vector.
 */
namespace GLUtils
{
    /// <summary>
    /// A position, size, color, rotation or speed in the three axes.
    /// </summary>
    public class Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3() : this(0, 0, 0) { }

        public static Vector3 operator +(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        public static Vector3 operator *(float factor, Vector3 v)
        {
            return new Vector3(factor * v.X, factor * v.Y, factor * v.Z);
        }
    }
}
