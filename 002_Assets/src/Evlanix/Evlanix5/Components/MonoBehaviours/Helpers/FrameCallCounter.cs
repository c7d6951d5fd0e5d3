/// <summary>
/// Each CanCallThisFrame read advances a counter that wraps to zero past CallEvery; with CallEvery
/// 3, reads 3, 7 and 11 return true.
/// </summary>
public class FrameCallCounter {
	private int _callIndex;
	
	public FrameCallCounter (int callEvery) {
		CallEvery = callEvery;
	}
	
	public int CallEvery { get; set; }
	
	public bool CanCallThisFrame {
		get {
			_callIndex++;
			
			if (_callIndex > CallEvery) {
				_callIndex = 0;
			}
			
			if (_callIndex == CallEvery) {
				return true;
			}
			
			return false;
		}
	}
}
