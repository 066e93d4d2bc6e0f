/*
 *  Collect some statistical data about the current run. 
 */
using System;
using System.Collections.Generic;
using Framework1;


namespace DataCollector
{
    public class Collector : StatisticsPluginTemplate
    {
        private int theFrameCount;
        private Queue<DateTime> theFrameTimes = new Queue<DateTime>();
        private DateTime theFirstFrameTime;


        public Collector()
        {
        }

        
        public double FpsLast1
        {
            get
            {
                // Gives -1 until two times are queued. Two times 0.02 s apart give 50; identical
                // times give infinity.
                if(theFrameTimes.Count <= 1) return -1.0;
                DateTime[] frameTimes = theFrameTimes.ToArray();
                TimeSpan diff = frameTimes[theFrameTimes.Count-1] - frameTimes[theFrameTimes.Count-2];

                return 1.0 / (diff.TotalSeconds);
            }
        }


        public double FpsLast10
        {
            get
            {
                // Gives -1 until ten times are queued. Ten times span nine frame intervals: if the
                // oldest and newest are 0.5 s apart, the result is 9 / 0.5 = 18.
                if (theFrameTimes.Count < 10) return -1.0;
                DateTime[] frameTimes = theFrameTimes.ToArray();
                TimeSpan diff = frameTimes[9] - frameTimes[0];

                return 9.0 / (diff.TotalSeconds);
            }
        }

        
        public double FpsTotal
        {
            get
            {
                // Measured up to now rather than to the last frame. Before any frame, the count is
                // zero, so this gives 0.
                DateTime currentTime = DateTime.Now;
                TimeSpan diff = currentTime - theFirstFrameTime;

                return theFrameCount / (diff.TotalSeconds);
            }
        }


        public override void UpdatePlayfield (Playfield playfield)
        {
            theFrameCount++;

            // Set only once, on the first frame.
            if (theFrameCount == 1) theFirstFrameTime = DateTime.Now;
            theFrameTimes.Enqueue (DateTime.Now);

            // The queue keeps only the ten newest times, oldest first, so frameTimes[0] in
            // FpsLast10 is the oldest kept frame.
            if (theFrameTimes.Count > 10) {
                theFrameTimes.Dequeue();
            }

            // print info every 100 frames, debug otherwise
            if(theFrameCount % 100 == 0)
            {
                LogOutput.LogInfo (ToString (), "FPS 1 : " + FpsLast1 + ", 10 : " + FpsLast10 + ", total : " + FpsTotal);
            }
            else
            {
				LogOutput.LogDebug (ToString (), "FPS 1 : " + FpsLast1 + ", 10 : " + FpsLast10 + ", total : " + FpsTotal);
			}
		}
		/* end of function UpdatePlayfield */
		
		/**
		 * Define the textual representation of this module.
		 */
		public override string ToString()
		{
		    return "DataCollector";
		}	
	} 
	/* end of class Collector */
}
