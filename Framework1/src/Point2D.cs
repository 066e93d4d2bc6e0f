using System;

namespace Framework1
{
	/// <summary>
	/// A position or a speed on the playfield, in screen units.
	/// </summary>
	public class Point2D
	{
		private double theX;
		private double theY;

		public Point2D(double x, double y)
		{
			theX = x;
			theY = y;
		}

		public Point2D(Point2D p): this(p.X, p.Y)
		{
		}

		public double X
		{
			get { return theX; }
			set { theX = value; }
		}

		public double Y
		{
			get { return theY; }
			set { theY = value; }
		}

		public static Point2D operator +(Point2D p1, Point2D p2)
		{
			return new Point2D(p1.X + p2.X, p1.Y + p2.Y);
		}

		public static Point2D operator -(Point2D p1, Point2D p2)
		{
			return new Point2D(p1.X - p2.X, p1.Y - p2.Y);
		}

		public static Point2D operator *(Point2D p, double factor)
		{
			return new Point2D(p.X * factor, p.Y * factor);
		}

		public static Point2D operator /(Point2D p, double divisor)
		{
			return new Point2D(p.X / divisor, p.Y / divisor);
		}

		/// <summary>
		/// The dot product.
		/// </summary>
		public static double operator *(Point2D p1, Point2D p2)
		{
			return p1.X * p2.X + p1.Y * p2.Y;
		}

		/// <summary>
		/// The length.
		/// </summary>
		public double Abs()
		{
			return Math.Sqrt(X * X + Y * Y);
		}

		/// <summary>
		/// The angle in [-pi, pi], as Math.Atan2 gives it.
		/// </summary>
		public double Phi()
		{
			return Math.Atan2(Y, X);
		}

		public override string ToString()
		{
			return "[" + X + ", " + Y + "]";
		}

		// used for self test
		public static Point2D Test()
		{
			LogOutput.LogInfo("Point2D", "Testing Point2D");
			Point2D p = new Point2D(3, 4);
			LogOutput.LogInfo("Point2D", "  " + p + " Abs: " + p.Abs() + " Phi: " + p.Phi());
			Point2D zero = p - new Point2D(p);
			LogOutput.LogInfo("Point2D", "  " + p + " - " + p + " = " + zero);
			LogOutput.LogInfo("Point2D", "Done.");
			return zero;
		}
	}
}
