/*
 * Base for a match setup tile that shows an item's level 0 icon, name, description and cost.
 * Initialize fills the labels, sizes the tile and its box collider to fit the background and text,
 * and then calls Refresh. Refresh shows or hides the selection highlight by comparing _item with
 * SelectedItem, which each subclass maps to a stored choice.
 */
using UnityEngine;

[RequireComponent(typeof(MenuPageButton))]
public abstract class TileItem : MonoBehaviour {

	public	ItemType	_item;
	
	public	UILabel		_labelTitle;
	public	UILabel		_labelDescription;
	public	UILabel		_labelCost;
	public	UISprite	_icon;
	public	Vector2		_iconMaxDimensions;
	public	UISprite	_buttonBackground;
	public	UISprite	_selectedHighlight;
	/// <summary>
	/// When set, the cost label shows only a locked notice or nothing, and constrained items are
	/// faded.
	/// </summary>
	public	bool		_showConstrainedItemsAsLocked;

	[SerializeField]
	private	MenuPageButton		_button;
	[SerializeField]
	private	GoAnimator			_animator;
	[SerializeField]
	private	BoxCollider			_boxCollider;
	
	private	bool				_isFirstInitialize		= true;



	#region Item Accessors

	protected abstract ItemType SelectedItem {
		get;
	}

	#endregion



	#region Initialization

	/// <summary>
	/// Components not assigned in the inspector are looked up on this object.
	/// </summary>
	private void Awake() {

		if (_button == null) {
			_button = GetComponent<MenuPageButton>();
		}
		
		if (_animator == null) {
			_animator = GetComponent<GoAnimator>();
		}
		
		if (_boxCollider == null) {
			_boxCollider = GetComponent<BoxCollider>();
		}

	}
	

	
	public virtual void Initialize(ItemType item) {
		
		_item = item;
		ItemTypeData data = _item.GetData();
		
		_icon.ChangeSprite(data.Levels[0].Icon, _iconMaxDimensions);
		_labelTitle.text = data.Levels[0].Name;
		_labelDescription.text = data.Levels[0].Description;

		bool isConstrained = _showConstrainedItemsAsLocked ? _item.GetIsConstrained() : false;

		// In locked mode a free item hides the cost label. Otherwise it shows the "COST_FREE"
		// text.
		if (_labelCost != null && data.Levels[0].Cost == 0) {
			
			if (_showConstrainedItemsAsLocked) {
				_labelCost.gameObject.SetActive(false);
			} else {
				_labelCost.gameObject.SetActive(true);
				_labelCost.LocalizeText("COST_FREE");
			}
				
		} else if (_labelCost != null) {
			
			// For a paid item, locked mode shows the locked label when the item is constrained and
			// hides the cost label when it is not. Normal mode shows the level 0 cost in its
			// currency.
			if (_showConstrainedItemsAsLocked && isConstrained) {
				_labelCost.gameObject.SetActive(true);
				_labelCost.LocalizeText("MENU_PAUSED_SKILL_LOCKED");
			} else if (_showConstrainedItemsAsLocked && !isConstrained) {
				_labelCost.gameObject.SetActive(false);
			} else  {		
				_labelCost.gameObject.SetActive(true);
				_labelCost.LocalizeText("LABEL_CURRENCY_" + data.Levels[0].CurrencyType.ToString().ToUpper(), false, false, data.Levels[0].Cost);
			}
				
		}

		if (_showConstrainedItemsAsLocked) {

			float fadedState = isConstrained ? 0.5f : 1f;
			
			_icon.alpha = fadedState;
			_labelTitle.alpha = fadedState;
			_labelDescription.alpha = fadedState;

		}

		// This is the gap from the background's right edge to the title. For example, a background
		// at x = 0 that is 100 wide with the title at x = 60 gives 60 - 0 - 50 = 10.
		float xRelativeDifference = _labelTitle.transform.localPosition.x - _buttonBackground.transform.localPosition.x - _buttonBackground.transform.localScale.x / 2f;
		float xRelativeMaxContentWidth = Mathf.Max(_labelTitle.CalculateScaledRelativeSize().x, _labelDescription.CalculateScaledRelativeSize().x);
		
		// Continuing the example with a title width of 200 and a description width of 150, Width =
		// 100 + 10 + 200 = 310.
		Width = _buttonBackground.transform.localScale.x + xRelativeDifference + xRelativeMaxContentWidth;
		Height = _buttonBackground.transform.localScale.y;
		
		Vector3 colliderSize = _boxCollider.size;
		colliderSize.x = Width;
		_boxCollider.size = colliderSize;
		
		Vector3 colliderCenter = _boxCollider.center;
		// Shifts the collider right by (310 - 100) / 2 = 105 in the example, so that it spans from
		// the background's left edge to the end of the wider text.
		colliderCenter.x = (Width - _buttonBackground.transform.localScale.x) / 2f;
		_boxCollider.center = colliderCenter;
		
		_button.Context = _item;
		
		// SetDefaults runs only on the first Initialize, so that later re-initializations keep the
		// animator's first defaults.
		if (_isFirstInitialize) {
			_isFirstInitialize = false;
			_animator.SetDefaults();
		}
		
		Refresh();
		
	}
	
	#endregion
	
	
	
	#region Core Methods

	public virtual void Refresh() {
				
		// The checks on enabled make the highlight animation play only when the selection actually
		// changes, not on every Refresh.
		if (SelectedItem == _item && !_selectedHighlight.enabled) {
			_selectedHighlight.enabled = true;
			_animator.TryPlayAnimation("ShowHighlight");
		}
		
		if (SelectedItem != _item && _selectedHighlight.enabled) {
			// The highlight is disabled only when the animation completes, so it stays visible
			// while the animation runs.
			_animator.TryPlayAnimation("ShowHighlight", true, a => {
				_selectedHighlight.enabled = false;
			});
		}
		
	}
	
	#endregion
	
	
	
	#region Properties
	
	public float Width {
		get;
		private set;
	}
	
	
	
	public float Height {
		get;
		private set;
	}
	
	#endregion
	
}
