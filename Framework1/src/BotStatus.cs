using System.Collections.Generic;

namespace Framework1
{
    /// <summary>
    /// This class save the status of the BotPlugin.
    /// It's up to the BotPlugin to implement this status or ignore it completely.
    /// </summary>
    public class BotStatus
    {
        // the two target lists for ship1 and ship2
        private List<Sprite> theTargets1 = new List<Sprite>();
        /// <summary>
        /// Lists are created once and only exposed by reference; the bot fills and clears them.
        /// </summary>
        private List<Sprite> theTargets2 = new List<Sprite>();

        public BotStatus()
        {
        }

        /// <summary>
        /// Gets the target list of the first ship
        /// </summary>
        public List<Sprite> Targets1
        {
            get { return theTargets1; }
        }

        /// <summary>
        /// Gets the target list of the second ship
        /// </summary>
        public List<Sprite> Targets2
        {
            get { return theTargets2; }
        }

        public override string ToString()
        {
          // Reports only the sizes of the two target lists.
          return "Status: Number of targets " + theTargets1.Count + ", " + theTargets2.Count;
        }
    }
}
