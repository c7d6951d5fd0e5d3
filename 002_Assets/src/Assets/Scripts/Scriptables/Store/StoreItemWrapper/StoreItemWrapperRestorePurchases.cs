/*
 * A store entry whose button restores earlier purchases through PurchaseManager. Its texts are
 * localized once, at construction. The base class gives it zero cost and makes it never count as
 * purchased, so it can be pressed again and again.
 */
using UnityEngine;

public class StoreItemWrapperRestorePurchases : StoreItemWrapperNonCurrency {
    private string _name;
    private string _description;
    private string _buttonText;

    public StoreItemWrapperRestorePurchases() {
        _name = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_RESTORE_PURCHASES_NAME");
        _description = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_RESTORE_PURCHASES_DESC");
        _buttonText = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_BUTTON_RESTORE");
    }

    public override string Name {
        get {
            return _name;
        }
    }

    public override string Description {
        get {
            return _description;
        }
    }

    public override string ButtonText {
        get {
            return _buttonText;
        }
    }

    public override IconType Icon {
        get {
            return IconType.ZombieHeadBloody;
        }
    }

    public override void TryPurchase() {
        PurchaseManager.instance.RestorePurchases();
    }
}
