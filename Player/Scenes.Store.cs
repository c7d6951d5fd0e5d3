// Store part of scene 1: the store page's tabs, its configuration and row prefab (inactive, as its code implies: it finds its
// page on activation), the mailing-list prefab, the currency balance button, a blank atlas for the sprites that change sprite
// (rows, affordable-item notifier numbers) and the god-mode gesture input (off while GOD_MODE_GESTURE_SEQUENCE is empty).
using UnityEngine;

public static partial class Scenes
{
    static partial void BuildStore()
    {
        UIAtlas atlas = Child(s_uiRoot, "StoreAtlas").AddComponent<UIAtlas>();
        MenuPageScrollStore store = PageNamed<MenuPageScrollStore>("Store");
        if (store != null)
        {
            Tabs(store, "Items", "Items", "StoreProducts");
            store._defaultStoreConfiguration = Resources.Load<TextAsset>("StoreConfiguration");
            store._joinMailingListManagerPrefab.gameObject.AddComponent<JoinMailingListService>();
            StoreItemDisplay row = store._storeItemDisplayPrefab;
            row.gameObject.SetActive(false);
            Configure(row._backgroundButton, "ItemButton_Click");
            Object.DestroyImmediate(row._buttonUnlock._button.gameObject);
            row._buttonUnlock._button = Configure(row._buttonUnlock.GetComponent<MenuPageButtonColored>(), "ItemButton_Click");
            foreach (UISprite sprite in row.GetComponentsInChildren<UISprite>(true)) sprite.atlas = atlas;
        }

        MenuPageCurrencyBalance balance = PageNamed<MenuPageCurrencyBalance>("CurrencyBalance");
        if (balance != null) Configure(balance._buttonCurrencyBalance, "ButtonCurrency_OnClick");
        MenuPageMain main = PageNamed<MenuPageMain>("Main");
        MenuPageScrollGameOver gameOver = PageNamed<MenuPageScrollGameOver>("GameOver");
        MenuPageScrollMatchSetup matchSetup = PageNamed<MenuPageScrollMatchSetup>("MatchSetup");
        foreach (UISprite notifier in new[] { main != null ? main._notifierNumberSprite : null, gameOver != null ? gameOver._notifierNumber : null, matchSetup != null ? matchSetup._notifierNumber : null })
            if (notifier != null && notifier.atlas == null) notifier.atlas = atlas;

        new GameObject("GodModeGestureInput").AddComponent<GodModeGestureInput>();
    }
}
