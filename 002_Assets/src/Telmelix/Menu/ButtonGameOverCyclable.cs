/*
 * A base for game-over panel buttons that stack a top header and subheader, an icon, a bottom
 * header and subheader, and an action button inside a container sprite. Subclasses call Refresh
 * with texts and an icon. Refresh fills the labels, hides the button when its label ends up empty,
 * then Resize lays the stack out from the top down and shrinks the icon when the content is taller
 * than the container. With animation, the content fades out, is swapped and laid out while
 * invisible, then fades back in. Awake has to run first because it builds the fade list and wires
 * the button.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ButtonGameOverBase : MonoBehaviour
{
	/// <summary>
	/// Added to half of the total height to get the starting y, shifting the whole stack; the
	/// default of -3 moves it down by 3 units.
	/// </summary>
	public float _paddingOffset = -3f;

	public UISprite _icon;

	public UISprite _container;

	public UILabel _labelHeaderTop;

	public UILabel _labelSubheaderTop;

	public UILabel _labelHeaderBottom;

	public UILabel _labelSubheaderBottom;

	public MenuPageButtonColored _button;

	public float _paddingEdges;

	public float _paddingElements;

	public float _paddingLabels;

	public float _iconMaxHeight;

	private UIWidgetAlphaList _alphaList;

	public virtual void Awake()
	{
		// Points the button's events at this object.
		this._button.EventTarget = base.gameObject;
		this._alphaList = new UIWidgetAlphaList(1f);
		this._alphaList.AddChildren(base.gameObject);
		// The container and button background stay out of the fade list, so they remain visible
		// while the content fades.
		this._alphaList.Remove(this._container);
		this._alphaList.Remove(this._button._buttonBackground);
	}

	protected string GetLocalizedCost(int cost, CurrencyType currencyType)
	{
		// The key is LABEL_CURRENCY_ followed by the upper-cased currency enum name, and the cost
		// is the format argument.
		return SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("LABEL_CURRENCY_" + currencyType.ToString().ToUpper(), false, new object[]
		{
			cost
		}).text;
	}

	protected void Refresh(string headerTop, string subheaderTop, string headerBottom, string subheaderBottom, string buttonText, IconType icon, bool animate)
	{
		Action refresh = delegate
		{
			// A null text becomes empty, which clears the label instead of leaving old text.
			this._labelHeaderTop.LocalizeText(headerTop ?? string.Empty);
			this._labelSubheaderTop.LocalizeText(subheaderTop ?? string.Empty);
			this._labelHeaderBottom.LocalizeText(headerBottom ?? string.Empty);
			this._labelSubheaderBottom.LocalizeText(subheaderBottom ?? string.Empty);
			this._button._buttonLabel.LocalizeText(buttonText ?? string.Empty);
			// The button is shown only when its localized label is non-empty, so passing null
			// button text hides it.
			this._button.gameObject.SetActive(!string.IsNullOrEmpty(this._button._buttonLabel.text));
			// The icon is fitted to at most _iconMaxHeight; the width is unbounded.
			this._icon.ChangeSprite(icon, new Vector2?(new Vector2(float.MaxValue, this._iconMaxHeight)));
		};
		if (animate)
		{
			// Clicks are blocked during the 0.3 s fade-out. The collider is turned back on only
			// when the content is swapped.
			this._button.collider.enabled = false;
			GoTweenExtensions.AlphaTo(this._alphaList, 0.3f, 0f, false, true, new GoEaseType?(GoEaseType.CircOut), null).setOnCompleteHandler(delegate(AbstractGoTween tween)
			{
				this._button.collider.enabled = true;
				refresh();
				this.Resize();
				GoTweenExtensions.AlphaTo(this._alphaList, 0.3f, 1f, false, true, new GoEaseType?(GoEaseType.CircIn), null);
			});
		}
		else
		{
			// The collider is re-enabled here too, so a non-animated refresh always leaves the
			// button clickable.
			this._button.collider.enabled = true;
			refresh();
			this.Resize();
		}
	}

	private void Resize()
	{
		// The total height is summed in the same order the elements are placed below. For example,
		// with edges 4, labels 2, elements 5, top header 10, top subheader 8, icon 40 and a bottom
		// header of 10 only, the total is 8+10+8+2+5+40+5+10 = 88.
		float height = 0f;
		float containerHeight = this._container.transform.localScale.y;
		height += this._paddingEdges * 2f;
		float headerTopHeight = this._labelHeaderTop.CalculateScaledRelativeSize().y;
		height += headerTopHeight;
		float subheaderTopHeight = this._labelSubheaderTop.CalculateScaledRelativeSize().y;
		height += subheaderTopHeight;
		// The label gap counts only when both top labels have height. The gap after the top block
		// counts when at least one of them does.
		height += ((headerTopHeight <= 0f || subheaderTopHeight <= 0f) ? 0f : this._paddingLabels);
		height += ((headerTopHeight > 0f || subheaderTopHeight > 0f) ? this._paddingElements : 0f);
		height += this._icon.transform.localScale.y;
		// The gap below the icon is always added, even when both bottom labels are empty.
		height += this._paddingElements;
		float headerBottomHeight = this._labelHeaderBottom.CalculateScaledRelativeSize().y;
		height += headerBottomHeight;
		float subheaderBottomHeight = this._labelSubheaderBottom.CalculateScaledRelativeSize().y;
		height += subheaderBottomHeight;
		height += ((headerBottomHeight <= 0f || subheaderBottomHeight <= 0f) ? 0f : this._paddingLabels);
		// Only the icon absorbs overflow. With a total of 88 in an 80-high container, the overflow
		// is 8, the icon is fitted to 32, and the total becomes 80.
		if (height > containerHeight)
		{
			float overflow = height - containerHeight;
			height -= overflow;
			this._icon.ScaleRelativeToFit(new Vector2(float.MaxValue, this._icon.transform.localScale.y - overflow));
		}
		// The stack starts at half its height above the origin, so it is centered. Each element is
		// placed at top, and top then moves down by that element's height and the same gaps used
		// in the sum.
		float top = height / 2f + this._paddingOffset;
		top -= this._paddingEdges;
		this._labelHeaderTop.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(top), new float?(float.PositiveInfinity));
		top -= ((headerTopHeight <= 0f || subheaderTopHeight <= 0f) ? headerTopHeight : (headerTopHeight + this._paddingLabels));
		this._labelSubheaderTop.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(top), new float?(float.PositiveInfinity));
		top -= subheaderTopHeight;
		top -= ((headerTopHeight > 0f || subheaderTopHeight > 0f) ? this._paddingElements : 0f);
		this._icon.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(top), new float?(float.PositiveInfinity));
		// This reads the icon's scale after any overflow shrink, so the bottom labels follow the
		// smaller icon.
		top -= this._icon.transform.localScale.y;
		top -= this._paddingElements;
		this._labelHeaderBottom.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(top), new float?(float.PositiveInfinity));
		top -= ((headerBottomHeight <= 0f || subheaderBottomHeight <= 0f) ? headerBottomHeight : (headerBottomHeight + this._paddingLabels));
		this._labelSubheaderBottom.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(top), new float?(float.PositiveInfinity));
		top -= subheaderBottomHeight;
		top -= this._paddingEdges;
	}
}
