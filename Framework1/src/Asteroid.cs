using System;

namespace Framework1
{
	/// <summary>
	/// Description of Asteroid.
	/// </summary>
	public class Asteroid: Sprite
	{
		private int theType;
		
		/// <summary>
		/// Crash radius is a tenth of the scale and hit radius the full scale, e.g. scale 10 gives
		/// 1 and 10.
		/// </summary>
		public Asteroid(FramePacket.Candidate cand): base(cand, 0.1 * cand.GlobalScale, 1 * cand.GlobalScale)
		{
		}
		
		/// <summary>
        /// only inherited attributs, we add the type, int  1 (small) , 2 medium  and 3 or 4 (large)
        /// </summary>
		public int Type
		{
			get { return theType; }
			set
			{
				// Only 1 to 4 is accepted; an unset Type reads 0.
				if (value > 0 && value < 5)
					theType = value;
				else
					throw new Exception("trying to set Asteroid ty to " + value + ". must be in [1,4]");
			}
		}
		
		/// <summary>
        /// returns all stired information
        /// </summary>
		public override string ToString()
		{
			string speed = "unknown";
			if (SpeedKnown)
				speed = Speed.ToString();
			return "[ " + Position.ToString() + " Speed: " + speed + " Type: " + Type + " ]";
		}
		
		/// <summary>
        /// used fir self-test.
        /// </summary>
		public static void Test()
		{
			LogOutput.LogInfo("Testing Asteroid");
			LogOutput.LogInfo("  Generating type 1 at [0, 0] scale 10 => r_h=1 r_c=10");
			Asteroid a = new Asteroid(FramePacket.Candidate.Test());
			a.Type = 3;
			LogOutput.LogInfo("  " + a.ToString());
			LogOutput.LogInfo("Done.");
		}
	}
}
