using System;
using UnityEngine;

[ExecuteInEditMode]
public class ButtonGameOverBase : MonoBehaviour
{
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
		this._button.EventTarget = base.gameObject;
		this._alphaList = new UIWidgetAlphaList(1f);
		this._alphaList.AddChildren(base.gameObject);
		this._alphaList.Remove(this._container);
		this._alphaList.Remove(this._button._buttonBackground);
	}

	protected string GetLocalizedCost(int cost, CurrencyType currencyType)
	{
		return SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("LABEL_CURRENCY_" + currencyType.ToString().ToUpper(), false, new object[]
		{
			cost
		}).text;
	}

	protected void Refresh(string headerTop, string subheaderTop, string headerBottom, string subheaderBottom, string buttonText, IconType icon, bool animate)
	{
		Action refresh = delegate
		{
			this._labelHeaderTop.LocalizeText(headerTop ?? string.Empty);
			this._labelSubheaderTop.LocalizeText(subheaderTop ?? string.Empty);
			this._labelHeaderBottom.LocalizeText(headerBottom ?? string.Empty);
			this._labelSubheaderBottom.LocalizeText(subheaderBottom ?? string.Empty);
			this._button._buttonLabel.LocalizeText(buttonText ?? string.Empty);
			this._button.gameObject.SetActive(!string.IsNullOrEmpty(this._button._buttonLabel.text));
			this._icon.ChangeSprite(icon, new Vector2?(new Vector2(float.MaxValue, this._iconMaxHeight)));
		};
		if (animate)
		{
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
			this._button.collider.enabled = true;
			refresh();
			this.Resize();
		}
	}

	private void Resize()
	{
		float num = 0f;
		float y = this._container.transform.localScale.y;
		num += this._paddingEdges * 2f;
		float num2 = num;
		float num3 = this._labelHeaderTop.CalculateScaledRelativeSize().y;
		num = num2 + num3;
		float num4 = num;
		float num5 = this._labelSubheaderTop.CalculateScaledRelativeSize().y;
		num = num4 + num5;
		num += ((num3 <= 0f || num5 <= 0f) ? 0f : this._paddingLabels);
		num += ((num3 > 0f || num5 > 0f) ? this._paddingElements : 0f);
		float num6 = num;
		num = num6 + this._icon.transform.localScale.y;
		num += this._paddingElements;
		float num7 = num;
		float num8 = this._labelHeaderBottom.CalculateScaledRelativeSize().y;
		num = num7 + num8;
		float num9 = num;
		float num10 = this._labelSubheaderBottom.CalculateScaledRelativeSize().y;
		num = num9 + num10;
		num += ((num8 <= 0f || num10 <= 0f) ? 0f : this._paddingLabels);
		if (num > y)
		{
			float num11 = num - y;
			num -= num11;
			this._icon.ScaleRelativeToFit(new Vector2(float.MaxValue, this._icon.transform.localScale.y - num11));
		}
		float num12 = num / 2f + this._paddingOffset;
		num12 -= this._paddingEdges;
		float y2 = num12;
		this._labelHeaderTop.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(y2), new float?(float.PositiveInfinity));
		num12 -= ((num3 <= 0f || num5 <= 0f) ? num3 : (num3 + this._paddingLabels));
		y2 = num12;
		this._labelSubheaderTop.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(y2), new float?(float.PositiveInfinity));
		num12 -= num5;
		num12 -= ((num3 > 0f || num5 > 0f) ? this._paddingElements : 0f);
		y2 = num12;
		this._icon.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(y2), new float?(float.PositiveInfinity));
		num12 -= this._icon.transform.localScale.y;
		num12 -= this._paddingElements;
		y2 = num12;
		this._labelHeaderBottom.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(y2), new float?(float.PositiveInfinity));
		num12 -= ((num8 <= 0f || num10 <= 0f) ? num8 : (num8 + this._paddingLabels));
		y2 = num12;
		this._labelSubheaderBottom.transform.SetLocalPosition(new float?(float.PositiveInfinity), new float?(y2), new float?(float.PositiveInfinity));
		num12 -= num10;
		num12 -= this._paddingEdges;
	}
}
