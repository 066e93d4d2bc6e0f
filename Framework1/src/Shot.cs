/*
 * A shot sprite with a crash radius of 0.1 × and a hit radius of 1 × GlobalScale; Playfield
 * matches it to candidates frame by frame.
 */
namespace Framework1
{
	/// <summary>
	/// Description of Shot.
	/// </summary>
	public class Shot: Sprite
	{
		public Shot(FramePacket.Candidate cand): base(cand, 0.1 * cand.GlobalScale, 1 * cand.GlobalScale)
		{
		}
		
		// used for self test
		public static void Test()
		{
			LogOutput.LogInfo("Testing Shot");
			LogOutput.LogInfo("  Generating shot at [0, 0] => r_h=0 r_c=0");
			Shot s = new Shot(FramePacket.Candidate.Test());
			LogOutput.LogInfo("  " + s.ToString());
			LogOutput.LogInfo("Done.");
		}
	}
}
