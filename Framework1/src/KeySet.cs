/*
 * Stores the pressed keys as bit flags in a single byte and can pack them, with a ping byte, into
 * an eight-byte array.
 */
using System;

namespace Framework1
{
	public class KeySet
	{
		/// <summary>
		/// Each value is a separate bit, so keys combine with OR; for example, Fire plus Left gives
		/// 0x12.
		/// </summary>
		public enum Keys { HyperSpace = 0x01, Fire = 0x02, Thrust = 0x04, Right = 0x08, Left = 0x10 };
		private byte theKeys;
		
		public KeySet()
		{
		}
		
		public void PushKey(Keys key)
		{
			// Because this is an OR, pushing a key that is already pushed changes nothing; only
			// ReleaseKeys clears bits.
			theKeys |= (byte) key;
			LogOutput.LogDebug("KeySet", "Pushed " + key.ToString());
		}
		
		public bool IsPushed(Keys key)
		{
			return ((theKeys & (byte) key) != 0);
		}
		
		public byte[] ToByteArray(byte ping)
		{
			// The layout is six fixed header bytes, then the key byte, then the caller's ping
			// byte.
			byte[] res = new byte[8];
			
			res[0] = 0x63;
			res[1] = 0x74;
			res[2] = 0x6D;
			res[3] = 0x61;
			res[4] = 0x6D;
			res[5] = 0x65;
			res[6] = theKeys;
			res[7] = ping;
			
			return res;
		}
		
		public KeySet Clone()
		{
			KeySet clone = new KeySet();
			clone.theKeys = theKeys;
			return clone;
		}
		
		public void ReleaseKeys()
		{
			theKeys = 0x00;
		}
		
		public override string ToString()
		{
			string res = "[";

			// GetValues returns the keys in ascending value order, so Fire and Left print as
			// "[Fire,Left,]", with a trailing comma.
			foreach(Keys key in Enum.GetValues(typeof(Keys)))
			{
				if (IsPushed(key))
					res = res + key.ToString() + ",";
			}
			
			return res + "]";
		}
		
		public static void Test()
		{
			KeySet keys = new KeySet();
			
			LogOutput.LogInfo("KeySet", "Testing KeySet");
			
			keys.ReleaseKeys();
			LogOutput.LogInfo(keys.ToString());
			
			LogOutput.LogInfo("KeySet", "  Pushing Fire");
			keys.PushKey(Keys.Fire);
			LogOutput.LogInfo(keys.ToString());

			LogOutput.LogInfo("KeySet", "  Releasing Keys");
			keys.ReleaseKeys();
			LogOutput.LogInfo(keys.ToString());
						
			LogOutput.LogInfo("KeySet", "Done.");
		}
	}
}
