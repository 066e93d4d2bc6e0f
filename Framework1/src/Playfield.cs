using System;
using System.Collections.Generic;

namespace Framework1
{
	/// <summary>
	/// Holds the objects recognised in the latest frame and keeps asteroid and shot identities
	/// across frames to estimate their speed.
	/// </summary>
	public class Playfield
	{
		public const double WORLD_WIDTH   = 1023.0;
		public const double WORLD_HEIGHT  = 767.0;
		
		private List<Asteroid> theAsteroids;
		private List<Shot> theShots;
		private Saucer theSaucer;
		private Ship theShip;
		private FramePacket theFrame;
		private bool theGameEnded;
		
        #region (de)initialization
        /// <summary>
        /// constructor
        /// </summary>
		public Playfield()
		{
			theAsteroids = new List<Asteroid>();
			theShots = new List<Shot>();
		}
        #endregion

        #region Accessors
        /// <summary>
        /// Method to test for whether the ship has been spotted
        /// </summary>
        /// <value>
        /// <b>true</b> if the ship is detected
        /// </value>
		public bool ShipPresent
		{
			get { return (theShip != null); }
		}
		
        /// <summary>
        /// Method to test for whether the saucer has been spotted
        /// </summary>
        /// <value>
        /// <b>true</b> if the saucer is detected
        /// </value>
		public bool SaucerPresent
		{
			get { return (theSaucer != null); }
		}
		
        /// <summary>
        /// Get the saucer object
        /// </summary>
        /// <value>
        /// the saucer if detected, or <b>null</b> if not detected
        /// </value>
		public Saucer SaucerSprite
		{
			get { return theSaucer; }
		}
		
		/// <summary>
        /// Get the ship object
        /// </summary>
        /// <value>
        /// the ship if detected, or <b>null</b> if not detected
        /// </value>
		public Ship ShipSprite
		{
			get { return theShip; }
		}
		
		/// <summary>
        /// Get the current frame number
        /// </summary>
        /// <value>
        /// int
        /// </value>
		public int FrameNumber
		{
			// Throws if no frame has been parsed yet.
			get { return (theFrame.FrameNo); }
		}

		/// <summary>
        /// get the current contnt of the text with which a message has been written on screen
        /// </summary>
        /// <value>
        /// an empty string if no frames has been generated so far, 
        /// otherwise the StringOnScreen-attribute of the FramePacket at thel last generated frame.
        /// </value>
		public string ScreenText
		{
			get
			{
				if (theFrame != null)
					return theFrame.StringOnScreen;
				return "";
			}
		}

        /// <summary>
        /// List of all asteroids found so far.
        /// </summary>
        /// <value>
        /// list of Asteroids.
        /// </value>
		public List<Asteroid> Asteroids
		{
			get { return theAsteroids; }
		}

        /// <summary>
        /// List of all shots found so far.
        /// </summary>
        /// <value>
        /// list of Shots.
        /// </value>
		public List<Shot> Shots
		{
			get { return theShots; }
		}
		
        /// <summary>
        /// List of all asteroids found so far, sorted by their distance.
        /// </summary>
        /// <value>
        /// list of Asteroids. distance is calcualte regarding their position at the screen wiht respect to the position of te ship.
        /// <b>null</b> if no ship currently exists.
        /// </value>
		public List<Asteroid> AsteroidsByDistance
		{
			get
			{
		    	if (ShipPresent)
		    	{
					// Sorts the shared list in place, so Asteroids also comes back in this order
					// afterwards.
					theAsteroids.Sort(delegate(Asteroid a1, Asteroid a2)
					{
						// Distance is the length of the position difference, as in (300,400) away
						// giving 500.
						return ((a1 - theShip).Abs()).CompareTo((a2 - theShip).Abs());
					});
					return theAsteroids;
				}
				LogOutput.LogWarning("Playfield", "AstroidsByDistance not defiend because no Ship is present!");
				return null;
			}
		}
		
        /// <summary>
        /// tells whether the game has obviously been stopped. the decision is based on the screen-text and on the frame packages failing to parse at the end of the game.
        /// </summary>
        /// <value>
        /// <b>true</b> if the screen-text can be expected to say Game Overr. meaning the game has stopped. Also <b>true</b> if a frame package has signalled the end of the game.
        /// </value>
		public bool GameEnded
		{
			get
			{
				// Once set by a failed parse this stays true for the rest of the session.
				if (theGameEnded)
					return true;
					
				if (theFrame != null)
				{
					string s = theFrame.StringOnScreen;
					// Screen text is matched with the digit zero in place of the letter O, exactly
					// as written.
					return ((s.IndexOf("GAME 0VER") != -1) || (s.IndexOf("Y0UR SC0RE IS 0NE 0F THE TEN BEST") != -1));
				}
								
				return false;
			}
		}
		#endregion
		
        #region Methods
        /// <summary>
        /// sort the lists of asteroids and shots according to the arriving frame package.
        /// </summary>
        /// <param name="packet">a byte array representing  the arriving frame package, from which objects like ship, saucer, asteroids and shots are extracted.</param>
		public void Update(byte[] packet)
		{
			try
			{
				// A packet that fails to parse leaves the previous frame and objects in place.
				theFrame = new FramePacket(packet);
				LogOutput.LogDebug("Playfield", "retrieved packet  : \n" + theFrame.ToString() );
				LogOutput.LogDebug("Playfield", "disassebled packet: \n" + theFrame.Disassemble() );
				InterpretScreen();
				LogOutput.LogInfo("Playfield", this.ToString() );
			}
			catch (Exception e)
			{
			  	LogOutput.LogError("Playfield", "Error while parsing FramePacket: " + e.Message );
			  	// Only this exact parser message text marks the end of the game; any other parse
			  	// error is just logged.
			  	if (e.Message == "erste Befehl im Vectorram ist nicht JMPL")
			  	{
			  		LogOutput.LogInfo("Game has ended.");
			  		theGameEnded = true;
			  	}
			}
		}
		
        /// <summary>
        /// This function analyses the current FramePackage to look for all existing Asteroids, Shots, Saucer and Ship objects.
        /// Shots and Asteroids, which have been seen betfore are updated and the others are created. Newly created Sprites are added
        /// to the corresponding list. The association of whether already seen or not, is done by comparing the first point coordinates
        /// to the old list.
		/// Save Ship and Saucer objects or create them of the first time
        /// </summary>
		private void InterpretScreen()
		{
		    // 1. Loop over all asteroid candidates and match them against the old asteroid from the last frame
			List<Asteroid> newAsteroids = new List<Asteroid>();
			// Counts candidates that got a fresh object in this frame.
			int nNotMatched = 0;
			foreach(FramePacket.Candidate c in theFrame.AsteroidCandidates)
			{
				bool foundMatch = false;
				
				// if there already exist some asteroids: check for a match!
				foreach(Asteroid a in theAsteroids)
				{
					// Each candidate takes the first asteroid that matches and stops, so later
					// asteroids are not compared and their tracked state stays untouched.
					if (!foundMatch)
					{
						// Assignment inside the condition is deliberate: Match also updates speed
						// and last position when it succeeds.
						if (foundMatch = a.Match(c))
						{
							newAsteroids.Add(a);
						}
					}
				}
				
				
				if(!foundMatch)
				{
					Asteroid a = new Asteroid(c);
					// Type is fixed at creation; matched asteroids keep the type from when they
					// were first seen.
					a.Type = theFrame.GetAsteroidClass(c);
					newAsteroids.Add(a);
					nNotMatched++;
				}
			}
			if (nNotMatched > 0)
			{
				LogOutput.LogInfo("Playfield", nNotMatched + "Asteroids notMatched, " + newAsteroids.Count + " updated");
			}
			// clear() does not free the memory of the objects, because they can also be referenced by newAsteroids
			theAsteroids.Clear();
			// Asteroids that matched no candidate are dropped here, so an object missing for one
			// frame loses its speed history.
			theAsteroids = newAsteroids;
			
		    // 2. Loop over all shot candidates and match them against the old shots from the last frame
			List<Shot> newShots = new List<Shot>();
			nNotMatched = 0;
			foreach(FramePacket.Candidate c in theFrame.ShotCandidates)
			{
				bool foundMatch = false;
				
				// if there already exist some shots: check for a match!
				foreach(Shot s in theShots)
				{
					// Same first-match rule as for asteroids.
					if (!foundMatch)
					{
						if (foundMatch = s.Match(c))
						{
							newShots.Add(s);
						}
					}
				}
				
				if (!foundMatch)
				{
					Shot s = new Shot(c);
					newShots.Add(s);
					nNotMatched++;
				}
			}
			if (nNotMatched > 0)
			{
				LogOutput.LogInfo("Playfield", nNotMatched + " Shots notMatched, " + newShots.Count + " updated");
			}
			
			// clear() does not free the memory of the objects, because they can also be referenced by newShots
			theShots.Clear();
			theShots = newShots;
			
		    // 3. Save the saucer arriving in the new frame
			if (theFrame.SaucerCandidates.Count == 1)
			{
				// A non-matching saucer is replaced, which resets its speed estimate.
				if ((theSaucer == null) || (!theSaucer.Match(theFrame.SaucerCandidates[0])))
			   	{
					theSaucer = new Saucer(theFrame.SaucerCandidates[0]);			   		
			   	}
			}
			else
			{
				theSaucer = null;
			}
			   	
		    // 4. Save the ship arriving in the new frame, only if there is a ship (2 shipcandidates can be extracted=
			theShip = null;
			// A ship is only recognised from exactly two candidates; the heading comes from both
			// addresses and the first one's scale.
			if (theFrame.ShipCandidates.Count == 2)
			{
				theShip = new Ship(theFrame.ShipCandidates[0]);
				theShip.Phi = theFrame.GetShipPhi( theFrame.ShipCandidates[0].Address, theFrame.ShipCandidates[1].Address, theFrame.ShipCandidates[0].GlobalScale );
			}
		}
		
        /// <summary>
        /// returns a string containing the position and speed of objects
        /// </summary>
		public override string ToString()
		{
			string s = "[";
			if (ShipPresent)
				s = s + "Ship: " + ShipSprite.ToString() + "\n";
			if (SaucerPresent)
				s = s + "Saucer: " + SaucerSprite.ToString() + "\n";
			s = s + "Asteroids: ";
			
			if (ShipPresent)
			{
				// Going through AsteroidsByDistance re-sorts the asteroid list as a side effect of
				// logging.
				foreach(Asteroid a in AsteroidsByDistance)
					s = s + a.ToString() + "\n";
			}
			else
			{
				foreach(Asteroid a in theAsteroids)
					s = s + a.ToString() + "\n";
			}
			
			s = s + "\nShots";
			foreach(Shot sh in theShots)
				s = s + sh.ToString() + "\n";
			return s + "]";
		}
		#endregion
		
		/// <summary>
        /// used fir self-test.
        /// </summary>
		public static void Test()
		{
			LogOutput.LogInfo("Playfield", "Testing Playfield");
			Playfield p = new Playfield();
			// Too short to be a real frame; exercises the error path of Update.
			byte[] b = { 0x00, 0x01, 0x02, 0x03 }; 
			p.Update(b);
			LogOutput.LogInfo("Playfield", "   " + p.ToString());
			LogOutput.LogInfo("Playfield", "Done.");
		}
	}
}
