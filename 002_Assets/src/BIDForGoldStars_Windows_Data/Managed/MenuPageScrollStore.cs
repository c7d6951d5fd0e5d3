/*
 * Builds the store page from a JSON configuration read from the STORE_CONFIGURATION setting,
 * falling back to the bundled default text asset. For each tab, the configuration's Categories
 * list item strings. Each string is resolved to a special entry, an ItemType or a purchasable
 * product SKU, wrapped, and instantiated as a StoreItemDisplay, with a header inserted ahead of
 * each category that produced items. The StoreProducts tab is filled only once the product list
 * has loaded, either during initialization or on first visit through ChangeTab. Static members
 * expose the Items tab's item types, cached per settings update, through a registered page
 * instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class MenuPageScrollStore : MenuPageScrollableTabbed
{
     public StoreItemDisplay _storeItemDisplayPrefab;

     public JoinMailingListManager _joinMailingListManagerPrefab;

     public TextAsset _defaultStoreConfiguration;

     public HintArrow _hintArrowPrefab;

     /// <summary>
     /// Static handle to the page instance; the static GetAvailableStoreItemTypes goes through it
     /// and returns an empty list when no instance is registered.
     /// </summary>
     private static InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageScrollStore> _instanceReference = new InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageScrollStore>();

     /// <summary>
     /// Static cache of the Items tab's item types; it is rebuilt when the settings update id
     /// differs from _settingsUpdateIdOnLastAvailableStoreItemTypesCheck.
     /// </summary>
     private static List<ItemType> _availableStoreItemTypes;

     private string _settingsUpdateIdOnLastAvailableStoreItemTypesCheck;

     /// <summary>
     /// Starts empty so Length checks work before any products load; each LoadProducts callback in
     /// this class replaces it.
     /// </summary>
     private static StoreProduct[] _storeProducts = new StoreProduct[0];

     /// <summary>
     /// Parsed configuration that the one-argument PopulateTab reads; it is held only while
     /// base.Initialize runs.
     /// </summary>
     private Hashtable _storeConfiguration;

     private HintArrow _hintArrowInstance;

     private bool _hadAHintItemAtShow;

     protected override void Initialize()
    {
        // Products are requested here only when PurchaseManager reports a cache; otherwise the
        // StoreProducts tab stays empty until ChangeTab loads them.
        if (PurchaseManager.instance.HasCachedProducts)
        {
            PurchaseManager.instance.LoadProducts(delegate(StoreProduct[] storeProducts)
            {
                _storeProducts = storeProducts;
            }, null);
        }
        // These are static events; both handlers ignore them while the page is not showing.
        StoreItemDisplay.OnItemsResized += StoreItemDisplay_OnItemsResized;
        StoreItemDisplay.OnHintArrowHidden += StoreItemDisplay_OnHintArrowHidden;
        string storeConfigurationJson = SettingsManager.GetString("STORE_CONFIGURATION", _defaultStoreConfiguration.text);
        _storeConfiguration = MiniJsonExtensions.hashtableFromJson(storeConfigurationJson);
        // The configuration must be parsed before this call and is dropped after it, so later
        // population has to parse it again, as the ChangeTab callback does.
        base.Initialize();
        _storeConfiguration = null;
        var joinMailingListManager = (JoinMailingListManager) UnityEngine.Object.Instantiate(_joinMailingListManagerPrefab);
        joinMailingListManager.transform.parent = this.transform;
    }

     protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        base.OnBeforeShow(direction);
        // Disabled while the store is on screen and re-enabled in OnBeforeHide.
        MenuPageCurrencyBalance.ButtonEnabled = false;
        // With an ItemType context the Items tab is forced, and GetMenuShowTween then tries to
        // scroll to that item.
        if (Context is ItemType && CurrentTab._name != "Items")
        {
            var tab = GetTabConfiguration("Items");
            if (tab != null)
            {
                ShowTabImmediate(tab, true);
            }
        }
    }

     protected override void OnBeforeHide(MenuPageStackDirection direction)
    {
        base.OnBeforeHide(direction);
        MenuPageCurrencyBalance.ButtonEnabled = true;
        // StoreItemDisplay_OnHintArrowHidden creates no arrow while this field is set, so clearing
        // it here lets a later showing create a fresh one.
        if (_hintArrowInstance != null)
        {
            _hintArrowInstance.HideAndDestroy();
            _hintArrowInstance = null;
        }
    }

     public override void ChangeTab(string tabName)
    {
        // The lazy path is taken only when no products are known and the tab has no elements. The
        // tab switch happens inside the callback, so the page stays on its current tab until the
        // products arrive. The configuration is reparsed because _storeConfiguration was released
        // after initialization.
        if (tabName == "StoreProducts" && _storeProducts.Length == 0 && GetTabConfiguration("StoreProducts").Elements.Count == 0)
        {
            PurchaseManager.instance.LoadProducts(delegate(StoreProduct[] storeProducts)
            {
                _storeProducts = storeProducts;
                string storeConfigurationJson = SettingsManager.GetString("STORE_CONFIGURATION", _defaultStoreConfiguration.text);
                Hashtable storeConfiguration = MiniJsonExtensions.hashtableFromJson(storeConfigurationJson);
                TabConfiguration tab = GetTabConfiguration("StoreProducts");
                PopulateTab(tab, storeConfiguration);
                // Height, element positions and drag colliders are redone because these displays
                // were added after initialization had set them up.
                tab.RecalculateHeight(this);
                RepositionTabElements(tab);
                SetupCollidersToDragContents();
                base.ChangeTab(tabName);
            }, null);
        }
        else
        {
            base.ChangeTab(tabName);
        }
    }

     protected override void PopulateTab(TabConfiguration tab)
    {
        // Skips StoreProducts until products exist, leaving that tab empty so the lazy path in
        // ChangeTab can fill it.
        if (tab._name != "StoreProducts" || _storeProducts.Length > 0)
        {
            PopulateTab(tab, _storeConfiguration);
        }
    }

     private void PopulateTab(TabConfiguration tab, Hashtable storeConfiguration)
    {
        // key records the lookup in progress so the error log can name the JSON key that failed.
        string key = null;
        try
        {
            Hashtable tabs = JsonDataExtensions.GetValueAsHashtable(storeConfiguration, key = "Tabs", true);
            Hashtable tabHashtable = JsonDataExtensions.GetValueAsHashtable(tabs, key = tab._name, true);
            ArrayList sectionsArrayList = JsonDataExtensions.GetValueAsArrayList(tabHashtable, key = "Categories", true);
            foreach (Hashtable section in sectionsArrayList)
            {
                int itemCounter = 0;
                foreach (string item in JsonDataExtensions.GetValueAsArrayList(section, key = "Items", true))
                {
                    Log.Debug(this, "Found item: {0}", item);
                    StoreItemDisplay itemDisplay = TryInstantiateItem(tab, item);
                    if (itemDisplay == null)
                    {
                        continue;
                    }
                    ++itemCounter;
                    tab.Elements.Add(itemDisplay);
                }
                // A category without a Header entry makes the Hashtable indexer return null, so
                // ToString throws into the catch, which logs the key Header and stops processing
                // the rest of this tab.
                string headerText = section[key = "Header"].ToString();
                // No header is added when its text is empty or when all of the category's items
                // resolved to null.
                if (String.IsNullOrEmpty(headerText) || itemCounter <= 0)
                {
                    continue;
                }
                ScrollableMenuCategoryHeader categoryHeader = InstantiateHeader(tab, headerText);
                // The header goes just before this category's items: with 5 elements before the
                // category and 3 items added, Count is 8 and the header is inserted at index 5.
                tab.Elements.Insert(tab.Elements.Count - itemCounter, categoryHeader);
            }
        }
        catch (Exception ex)
        {
            // Elements added before the failure stay in the tab.
            if (key != null)
            {
                Log.Error(this, "Error parsing store configuration json for tab {0} on key '{1}':\n{2}", tab._name, key, ex);
            }
            else
            {
                Log.Error(this, "Error parsing store configuration json for tab {0}\n{1}", tab._name, ex);
            }
        }
    }

     private bool TryGetStoreProductBySKU(string SKU, out StoreProduct storeProduct, out IconType storeProductIconType)
    {
        // An entry may be written as SKU,IconName. Only the text before the first comma is matched
        // as the SKU. The rest sets the icon when it names an IconType value case-insensitively,
        // and otherwise the icon stays None.
        int indexOfComma = SKU.IndexOf(',');
        storeProductIconType = IconType.None;
        if (indexOfComma > -1)
        {
            string storeProductIconString = SKU.Substring(indexOfComma + 1);
            SKU = SKU.Substring(0, indexOfComma);
            if (EnumUtil.IsDefinedCaseInsensitive(typeof(IconType), storeProductIconString))
            {
                storeProductIconType = (IconType) Enum.Parse(typeof(IconType), storeProductIconString, true);
            }
        }
        // Case-insensitive match against the loaded products; the first match wins, and an empty
        // product list yields false.
        storeProduct = _storeProducts.Where(delegate(StoreProduct item)
        {
            return String.Compare(item.SKU, SKU, true) == 0;
        }).FirstOrDefault();
        return storeProduct != null;
    }

     private StoreItemDisplay TryInstantiateItem(TabConfiguration tab, string item)
    {
        StoreItemWrapper storeItemWrapper = null;
        StoreProduct storeProduct = null;
        IconType storeProductIconType = IconType.None;
        // Checks run in order: the four special names first, then ItemType names, then product
        // SKUs, so a string that is both an ItemType name and a SKU becomes an item. A null return
        // makes PopulateTab skip the entry without counting it toward its category.
        if (item == "LikeFacebookApplicationPage")
        {
            // Special entries that are already done or switched off in settings are left out of
            // the store.
            if (FacebookSylatroManager.HasLikedApplicationPage)
            {
                return null;
            }
            storeItemWrapper = new StoreItemWrapperLikeFacebookApplicationPage();
        }
        else if (item == "JoinMailingList")
        {
            if (!SettingsManager.ButtonJoinMailingListEnabled)
            {
                return null;
            }
            storeItemWrapper = new StoreItemWrapperJoinMailingList();
        }
        else if (item == "WatchVideo")
        {
            if (SettingsManager.AdvertisingSystemVideo == AdvertisingSystem.None)
            {
                return null;
            }
            storeItemWrapper = new StoreItemWrapperWatchVideo();
        }
        else if (item == "RestorePurchases")
        {
            storeItemWrapper = new StoreItemWrapperRestorePurchases();
        }
        else if (EnumUtil.IsDefinedCaseInsensitive(typeof(ItemType), item))
        {
            storeItemWrapper = new StoreItemWrapperItemType((ItemType) Enum.Parse(typeof(ItemType), item, true));
        }
        else if (TryGetStoreProductBySKU(item, out storeProduct, out storeProductIconType))
        {
            storeItemWrapper = new StoreItemWrapperStoreProduct(storeProduct, storeProductIconType);
        }
        else
        {
            Log.Error(this, "Unable to find store item display match for item {0}", item);
            return null;
        }
        var itemDisplay = (StoreItemDisplay) UnityEngine.Object.Instantiate(_storeItemDisplayPrefab);
        itemDisplay.transform.parent = tab._content.transform;
        itemDisplay.transform.localScale = _storeItemDisplayPrefab.transform.localScale;
        // The clone takes the prefab's name instead of the suffixed name Unity gives instantiated
        // copies.
        itemDisplay.name = _storeItemDisplayPrefab.name;
        itemDisplay.gameObject.SetActive(true);
        itemDisplay.Initialize(storeItemWrapper);
        return itemDisplay;
    }

     private void StoreItemDisplay_OnHintArrowHidden(StoreItemDisplay item)
    {
        // At most one arrow exists at a time, and only while the page is showing; it is anchored
        // on the tab back button.
        if (!IsShowing || _hintArrowInstance != null)
        {
            return;
        }
        _hintArrowInstance = _hintArrowPrefab.ShowModal(_tabBackButton.transform, Vector3.zero);
    }

     private void StoreItemDisplay_OnItemsResized(StoreItemDisplay item)
    {
        if (!IsShowing)
        {
            return;
        }
        // Any display size change re-lays out the whole current tab.
        RepositionTabElements(CurrentTab);
    }

     private void ItemButton_Click(object context)
    {
        // Only Action contexts run; any other context is ignored.
        if (context is Action)
        {
            var action = (Action) context;
            action.Invoke();
        }
    }

     public static void TryShowAtStoreProductsTab()
    {
        // The menu opens only after products load, so the StoreProducts tab can be populated when
        // it is shown; StoreProducts is passed as the menu's extra argument.
        PurchaseManager.instance.LoadProducts(delegate(StoreProduct[] storeProducts)
        {
            _storeProducts = storeProducts;
            MenuPageManager.ShowMenu("Store", true, "StoreProducts");
        }, null);
    }

     protected override AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
    {
        // The scroll target is set here, before the show tween is built.
        if (Context is ItemType)
        {
            TryScrollToItem((ItemType) Context);
        }
        return base.GetMenuShowTween(direction);
    }

     private void TryScrollToItem(ItemType itemTypeToSelect)
    {
        var tab = GetTabConfiguration("Items");
        if (CurrentTab._name != "Items")
        {
            return;
        }
        // Sums the heights plus padding of the elements above the target, starting at minus one
        // padding. With padding 10 and two 100-high elements before the target, the position is
        // -10 + 110 + 110 = 210.
        float positionFromTop = -_itemPaddingItem;
        bool foundItemToSelect = false;
        foreach (IScrollableMenuElement element in CurrentTab.Elements)
        {
            if (element is StoreItemDisplay && ((StoreItemDisplay) element).StoreItemWrapper is StoreItemWrapperItemType && ((StoreItemWrapperItemType) ((StoreItemDisplay) element).StoreItemWrapper).ItemType == itemTypeToSelect)
            {
                foundItemToSelect = true;
                break;
            }
            positionFromTop += element.Height + _itemPaddingItem;
        }
        // Nothing changes when the item is not in the Items tab.
        if (!foundItemToSelect)
        {
            return;
        }
        // A pending visit-store task lowers the position by 60, which enlarges the resulting
        // offset.
        if (MissionManager.instance.HasAnIncompleteVisitStoreTask)
        {
            positionFromTop -= 60f;
        }
        // The offset is clamped between 1 and the current magnitude. With offset y -1.5 and
        // activeHeight 720, the visible height is 1080; a position of 210 gives space 870, and
        // 870/720 is about 1.21, so y becomes -1.21.
        float maxScrolledDifference = Mathf.Abs(SCROLL_FOOTER_VISIBLE_OFFSET.y);
        float scrollPanelVisibleAreaHeight = Mathf.Abs(SCROLL_FOOTER_VISIBLE_OFFSET.y * UIRoot.activeHeight);
        float space = scrollPanelVisibleAreaHeight - positionFromTop;
        SCROLL_FOOTER_VISIBLE_OFFSET.y = -Mathf.Clamp(space / UIRoot.activeHeight, 1f, maxScrolledDifference);
    }

     public static int GetCurrentlyAffordableItemsNotifierNumber()
    {
        // This mission tag switches notifier numbers off entirely.
        if (MissionManager.instance.MissionTags.Contains(MissionTag.ItemNotifierNumbersOff))
        {
            return 0;
        }
        // Counts the available Items-tab types that the tracker reports as newly affordable.
        var itemTracker = new AffordableItemTracker(GetAvailableStoreItemTypes(), true);
        itemTracker.CheckForNewlyAffordableItems();
        return itemTracker.NewlyAffordableItems.Count;
    }

     public static List<ItemType> GetAvailableStoreItemTypes()
    {
        if (!_instanceReference.HasInstance)
        {
            // The empty list returned here is new on each call and is not cached.
            Log.Error(string.Empty, "No instance of MenuPageScrollStore exists, unable to get available store item types.");
            return new List<ItemType>(0);
        }
        return _instanceReference.Instance.GetAvailableStoreItemTypesInternal();
    }

     private List<ItemType> GetAvailableStoreItemTypesInternal()
    {
        // Callers receive the cached list itself, which is shared across calls until the settings
        // update id changes.
        if (_availableStoreItemTypes != null && _settingsUpdateIdOnLastAvailableStoreItemTypesCheck == SettingsManager.SettingUpdateId)
        {
            return _availableStoreItemTypes;
        }
        // The id is stored before parsing, so a failed parse is also cached until the next
        // settings update.
        _settingsUpdateIdOnLastAvailableStoreItemTypesCheck = SettingsManager.SettingUpdateId;
        string storeConfigurationJson = SettingsManager.GetString("STORE_CONFIGURATION", _defaultStoreConfiguration.text);
        Hashtable storeConfiguration = MiniJsonExtensions.hashtableFromJson(storeConfigurationJson);
        _availableStoreItemTypes = new List<ItemType>();
        string key = null;
        try
        {
            Hashtable tabs = JsonDataExtensions.GetValueAsHashtable(storeConfiguration, key = "Tabs", true);
            Hashtable itemsTab = JsonDataExtensions.GetValueAsHashtable(tabs, key = "Items", true);
            ArrayList sectionsArrayList = JsonDataExtensions.GetValueAsArrayList(itemsTab, key = "Categories", true);
            foreach (Hashtable section in sectionsArrayList)
            {
                foreach (string item in JsonDataExtensions.GetValueAsArrayList(section, key = "Items", true))
                {
                    // Only ItemType names count; special entries and product SKUs in the Items tab
                    // are skipped.
                    if (EnumUtil.IsDefinedCaseInsensitive(typeof(ItemType), item))
                    {
                        _availableStoreItemTypes.Add((ItemType) Enum.Parse(typeof(ItemType), item, true));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Items found before the failure stay in the list that is returned and cached.
            if (key != null)
            {
                Log.Error(this, "Error parsing available store item type configuration json for tab Items on key '{0}':\n{1}", key, ex);
            }
            else
            {
                Log.Error(this, "Error parsing available store item type configuration json for tab Items\n{0}", ex);
            }
        }
        Log.Debug(this, "Found {0} available store item types", _availableStoreItemTypes.Count);
        return _availableStoreItemTypes;
    }

}
