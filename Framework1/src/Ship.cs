using System;

namespace Framework1
{
	/// <summary>
	/// Description of Ship.
	/// </summary>
	public class Ship: Sprite
	{
		private double thePhi;

		/// <summary>
		/// Unlike the other sprites, both radii equal the scale.
		/// </summary>
		public Ship(FramePacket.Candidate cand): base(cand, 1 * cand.GlobalScale, 1 * cand.GlobalScale)
		{
		}
		
		/// <summary>
        /// only inherited attributs, we add the angle (in rad)
        /// </summary>
		public double Phi
		{
			get { return thePhi; }
			set
			{
				// Values outside [-pi, pi] throw rather than wrap, so callers must normalise
				// first.
				if ( (value >= -Math.PI) && (value <= Math.PI) )
					thePhi = value;
				else
					throw new Exception("trying to set Ship Phi to " + value + " must be in [-pi,pi]");
			}
		}
	
		public override string ToString()
		{
			return "[ " + Position.ToString() + " Phi: " + Phi + " ]";
		}
		
		// used for self test
		public static void Test()
		{
			LogOutput.LogInfo("Testing Ship");
			LogOutput.LogInfo("  Generating ship at [0, 1] direction [10,11]} => r_h=10 r_c=10");
			Ship s = new Ship(FramePacket.Candidate.Test());
			s.Phi = 0.5;
			LogOutput.LogInfo("  " + s.ToString());
			LogOutput.LogInfo("Done.");
		}
	}
}
