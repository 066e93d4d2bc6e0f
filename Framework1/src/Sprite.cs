using System;
namespace Framework1
{
    /// <summary>
    /// Description of Sprite.
    /// </summary>
    public abstract class Sprite
	{
		/// <summary>
		/// Largest change in speed magnitude, in screen units per frame, still accepted as the same
		/// object.
		/// </summary>
		private const double MaxSpeedDifference = 1;
		
		private FramePacket.Candidate theLastCand;
		private Point2D theSpeed;
		private double theCrashRadius;
		private double theHitRadius;
		private int theNFound;

        #region (de)initialization
		/// <summary>
		/// Speed starts unknown and is only set by the first successful Match.
		/// </summary>
		public Sprite(FramePacket.Candidate cand, double crashRadius, double hitRadius)
		{
			theLastCand = cand;
			theNFound = 0;
			theSpeed = null;
			theHitRadius = hitRadius;
			theCrashRadius = crashRadius;
		}
        #endregion

        #region Accessors
		public Point2D Position
		{
			get { return theLastCand.Position; }
		}
		
		public Point2D Direction
		{
			get { return Speed; }
		}
		
		public bool SpeedKnown
		{
			get { return (theSpeed != null); }
		}
		
        /// <summary>
        /// speed of the sprite; throws if it is not known yet
        /// </summary>
		public Point2D Speed
		{
			get
			{
				if (theSpeed == null)
					throw new System.ArgumentNullException("the speed has not been initialised, properly this is th first time this object is found!");
				return theSpeed;
			}
		}
		
		public double CrashRadius
		{
			get { return theCrashRadius; }
		}
		
		public double HitRadius
		{
			get { return theHitRadius; }
		}	
        #endregion
		
        #region Methods
		/// <summary>
        /// test if new candidate is an update to current sprite
        /// </summary>
        /// <param name="cand">the candidate with which the object is compared</param>
        /// <returns><b>true</b> if the candidate equals the last candidate and belongs to a later frame</returns>
		public bool Match(FramePacket.Candidate cand)
		{
			// Identity depends on Candidate.Equals; the later frame number also keeps the divisor
			// below from being zero or negative.
			bool res = (cand.Equals(theLastCand) && (cand.FrameNumber > theLastCand.FrameNumber));
			
			if (res)
			{
				Point2D deltaPos = cand.Position - Position;
				// Per-frame displacement, e.g. moving (20,10) over 2 frames gives (10,5).
				deltaPos = deltaPos / (cand.FrameNumber - theLastCand.FrameNumber);
				
				if (theNFound == 0)
				{
					theSpeed = deltaPos;
				}
				else
				{
					//check if the found candidate has a simenlar speed as the old one
					LogOutput.LogDebug("Sprite", "SpeedAngle: " + Math.Abs(deltaPos.Phi() - theSpeed.Phi()));
					LogOutput.LogDebug("Sprite", "SpeedDifference: " + Math.Abs(deltaPos.Abs() -theSpeed.Abs()) );
					// Only the magnitude is compared; a change of direction at the same speed
					// still matches.
					if (Math.Abs(deltaPos.Abs() -theSpeed.Abs()) > MaxSpeedDifference)
				    	res = false;
				  	else
				  		theSpeed = (theSpeed * theNFound + deltaPos) / (theNFound + 1);
				}
			}
			
			if (res)
			{
				// A rejected candidate leaves the last position, speed and count unchanged.
				theNFound++;
				theLastCand = cand;
			}
			
			LogOutput.LogDebug("Sprite", "n = " + theNFound);
			
			return res;
		}
		
		public bool InFrame(int frameNo)
		{
			return (theLastCand.FrameNumber == frameNo);
		}
		
		public override string ToString()
		{
			string speed = "unknown";
			if (SpeedKnown)
				speed = Speed.ToString();
			return "[ Pos:" + Position.ToString() + " Speed:" + speed + " r_crash = " + theCrashRadius + " r_hit= " + theHitRadius + " ]";
		}
		
		public static Point2D operator -(Sprite s1, Sprite s2)
		{
			return s1.Position - s2.Position;
		}
		#endregion
	}
}
