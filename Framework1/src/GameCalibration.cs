namespace Framework1
{
	/// <summary>
	/// Description of GameCalibration.
	/// </summary>
	public class GameCalibration
	{

		public GameCalibration()
		{
		}
		
		/// <summary>
		/// Has no state, so a clone is just a new instance.
		/// </summary>
		public GameCalibration Clone()
		{
			return new GameCalibration();
		}
	}
}
