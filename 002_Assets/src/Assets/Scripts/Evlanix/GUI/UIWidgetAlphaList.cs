/*
 * Keeps a maximum alpha for each registered widget. Setting Alpha assigns each widget its maximum
 * times the shared alpha, so a maximum of 0.8 with Alpha 0.5 gives 0.4. Adding a widget again
 * replaces its maximum, Add without a value uses the widget's current alpha, and AddChildren
 * includes inactive children.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class UIWidgetAlphaList {
	private float _alpha = 1f;
	private Dictionary<UIWidget, float> _widgets = new Dictionary<UIWidget, float>();

	public UIWidgetAlphaList(float alpha){
		_alpha = alpha;
	}
	public UIWidgetAlphaList(float alpha, GameObject childrenParent){
		_alpha = alpha;
		AddChildren(childrenParent);
	}

	public void Add(UIWidget widget){
		Add(widget, widget.alpha);
	}
	public void Add(UIWidget widget, float maxAlpha){
		_widgets[widget] = maxAlpha;
	}

	public void AddRange(IEnumerable<UIWidget> widgets){
		widgets.ForEach( delegate(UIWidget widget){
			Add(widget);
		});
    }
    public void AddChildren(GameObject gameObject){
		AddRange(gameObject.GetComponentsInChildren<UIWidget>(true));
	}

	public bool Remove(UIWidget widget){
		return _widgets.Remove(widget);
	}

	public float Alpha{
		get{ return _alpha; }
		set{
			_alpha = value;
			_widgets.ForEach(delegate(KeyValuePair<UIWidget, float> i) {
				i.Key.alpha = i.Value * _alpha;
			});
		}
	}
}
