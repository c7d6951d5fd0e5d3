/*
 * Blank element for a scrollable menu: it fills whatever Height is assigned, refreshes nothing,
 * and forwards transform, gameObject and name to the component.
 */
using UnityEngine;

public class ScrollableMenuElementSpacer : MonoBehaviour, IScrollableMenuElement {
	
	public float Height { get; set; }
	
	public void Refresh() {
	}
	
	Transform IScrollableMenuElement.transform {
		get {
			return this.transform;
		}
	}
	
	GameObject IScrollableMenuElement.gameObject {
		get {
			return this.gameObject;
		}
	}
	
	string IScrollableMenuElement.name {
		get {
			return this.name;
		}
		set {
			this.name = value;
		}
	}
}
