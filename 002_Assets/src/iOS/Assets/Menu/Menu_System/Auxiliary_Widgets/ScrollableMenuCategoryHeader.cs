/*
 * Sets up a fixed-height category header row for a scrollable menu. Initialize localizes the
 * label, applies the pivot and shifts the label horizontally to match that pivot. Height comes
 * from the inspector value, and Refresh does nothing.
 */
using UnityEngine;

public class ScrollableMenuCategoryHeader : MonoBehaviour, IScrollableMenuElement {

	public	float		_height;
	public	UILabel		_label;
	
	
	
	public void Initialize(string headerKey, UIWidget.Pivot pivot) {
		
		_label.LocalizeText(headerKey);
		_label.pivot = pivot;
		
		// Left-side pivots move the label to x = -310 and right-side pivots move it to x = 310.
		// Center, Top and Bottom pivots keep it at x = 0, so the label text lines up with that
		// side of the row.
		switch (pivot) {
			case UIWidget.Pivot.Left:			
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.BottomLeft:
				_label.transform.SetLocalPosition(-310f);
				break;
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.BottomRight:
				_label.transform.SetLocalPosition(310f);
				break;
			default:
				_label.transform.SetLocalPosition(0f);
				break;
		}
		
	}
	
	
	
	public void Refresh() {
		
		
		
	}

	
	
	#region Properties
	
	/// <summary>
	/// Reports the serialized _height as it is, whatever the label holds.
	/// </summary>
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
