/*
 * Carries the raw frame bytes that Playfield.Update parses.
 */
using System;

namespace Framework1
{
	public class FrameReceivedEventArgs: EventArgs
	{
		public byte[] framePackage;
	}
}
