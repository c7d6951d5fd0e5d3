/*
 * Tile picker dialog. Initialize binds each tile to the item at the same index and sizes the
 * background to the widest tile plus padding on both sides. Before each show, the items are copied
 * and the selected item is swapped into the centred tile's slot; clicking a tile stores it,
 * refreshes the tiles and closes the dialog.
 */
using UnityEngine;
using ZensaLor;

public abstract class MenuPageSetupAbstractTilePanel : MenuPageSetupAbstractPanel
{
	public Transform _containerTitle;
	public UISprite _containerBackground;
	public ItemType[] _items;
	public TileItem _tileCentered;
	public TileItem[] _tiles;

	protected abstract ItemType SelectedItem { get; set; }
	
	public float _paddingHorizontal = 20f;

	private ItemType[] _itemsActual;
	private bool _isFirstShow = true;

	protected override void Initialize()
	{
		base.Initialize();

		float widestTile = 0f;
		int index = 0;
		// _items needs at least as many entries as _tiles.
		_tiles.ForEach(tile => 
		{
			tile.Initialize(_items[index++]);
			if (tile.Width > widestTile)
				widestTile = tile.Width;
		});

		_containerBackground.transform.SetLocalScale(widestTile + _paddingHorizontal * 2f);
		_containerTitle.SetLocalPosition(widestTile / 2f + _containerBackground.transform.localPosition.x + _paddingHorizontal);
	}


	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);

		int indexCentered = 0;
		int indexSelected = 0;

		for (int i = 0; i < _tiles.Length; i++)
		{
			if (_tiles [i] == _tileCentered)
			{
				indexCentered = i;
				break;
			}
		}

		_itemsActual = new ItemType[_items.Length];
		_items.CopyTo(_itemsActual, 0);

		var itemCentered = _itemsActual [indexCentered];

		for (int i = 0; i < _itemsActual.Length; i++)
		{
			if (_itemsActual [i] == this.SelectedItem)
			{
				indexSelected = i;
				break;
			}
		}

		// Example: with items [A,B,C,D], the centred tile at index 1 and D selected, the tiles
		// show A,D,C,B. If the selection isn't found, index 0 is moved to the centre.
		ArrayUtils.SwapElements(ref _itemsActual, indexCentered, indexSelected);

		for (int i = 0; i < _tiles.Length; i++)
			_tiles [i].Initialize(_itemsActual [i]);
	}

	protected virtual void ButtonItem_Click(ItemType item)
	{
		this.SelectedItem = item;

		_tiles.ForEach(tile =>
		{
			tile.Refresh();
		});

		ButtonHide_Click();
	}
}
