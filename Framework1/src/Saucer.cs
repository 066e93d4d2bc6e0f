/*
 * A saucer sprite whose crash radius is 0.1 × and hit radius 1 × the candidate's GlobalScale; for
 * example, a scale of 10 gives 1 and 10.
 */
namespace Framework1
{
	/// <summary>
	/// Description of Saucer.
	/// </summary>
	public class Saucer: Sprite
	{
		public Saucer(FramePacket.Candidate cand): base(cand, 0.1 * cand.GlobalScale, 1 * cand.GlobalScale)
		{
		}
		
		// used for self test
		public static void Test()
		{
			LogOutput.LogInfo("Testing Saucer");
			LogOutput.LogInfo("  Generating saucer at [0, 0] scale 10 => r_h=1 r_c=10");
			Saucer s = new Saucer(FramePacket.Candidate.Test());
			LogOutput.LogInfo("  " + s.ToString());
			LogOutput.LogInfo("Done.");
		}
	}
}
