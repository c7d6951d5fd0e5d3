/*
 * Shows a localized credit text line in a scrollable menu. Its height is measured once in
 * Initialize from the label's scaled size, so Height does not follow later text changes.
 */
using UnityEngine;

public class ScrollableMenuCreditText : MonoBehaviour, IScrollableMenuElement {
	
	public	UILabel	_label;
	
	private	float	_height;



	public void Initialize(string text) {

		_label.LocalizeText(text);
		// Caches the height right after localizing, so the measurement reflects the final
		// localized text.
		_height = _label.CalculateScaledRelativeSize().y;
		
	}



	public void Refresh() {
		
		
		
	}

	
	
	#region Properties
	
	public float Height {
		get {
			return _height;
		}
	}
	
	Transform IScrollableMenuElement.transform {
		get {
			return transform;
		}
	}
	
	GameObject IScrollableMenuElement.gameObject {
		get {
			return gameObject;
		}
	}
	
	string IScrollableMenuElement.name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}
	
	#endregion	
	
}
