/*
 * Lays out an icon and a localized label side by side, sizes the background to fit them, and adds
 * a collider so NGUI can detect input. It also exposes its height and identity through
 * IScrollableMenuElement.
 */
using UnityEngine;

public class ScrollableMenuButton : MonoBehaviour, IScrollableMenuElement
{
	public UISprite _icon;
	public UISprite _background;
	public UILabel _label;
	public float _padding;

	private void Awake()
	{
		_label.LocalizeText(_label.text);

		var labelSize = _label.CalculateScaledRelativeSize().x;
		var iconSize = _icon.transform.localScale.x;

		// Example: padding 10, label 100 and icon 20 give a scaleWidth of 160, which is doubled to
		// 320 for the background.
		var scaleWidth = _padding * 4 + labelSize + iconSize;

		// With the same numbers, the label is offset by (10+20)/2 = 15 and the icon by -(10+100)/2
		// = -55, pushing the two apart around the centre.
		_label.transform.SetLocalPosition((_padding + iconSize) / 2f);
		_icon.transform.SetLocalPosition(-(_padding + labelSize) / 2f);
		_background.transform.SetLocalScale(scaleWidth * 2f);

		NGUITools.AddWidgetCollider(gameObject);
	}

	public virtual void Refresh()
	{
	}

	/// <summary>
	/// Height is half the background's y scale.
	/// </summary>
	public float Height { get { return _background.transform.localScale.y / 2f; } }

	Transform IScrollableMenuElement.transform { get { return transform; } }
	GameObject IScrollableMenuElement.gameObject { get { return gameObject; } }
	string IScrollableMenuElement.name { get { return name; } set { name = value; } }
}
