/*
 * Holds a clock choice: real time (0) or game time (1).
 */
namespace ZensaLor {
	public enum TimeType {
		RealTime = 0,
		GameTime = 1,
	}
	
}
