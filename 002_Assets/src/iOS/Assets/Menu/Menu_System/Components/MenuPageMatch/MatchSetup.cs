/*
 * Stores and charges the player's match setup. The chosen weapon, game mode and three preloaded
 * powerup slots are read from and written to SettingsManager. GetMatchSetupTotalCosts merges the
 * weapon cost and powerup costs per currency. CanAffordMatchSetup checks those totals against
 * balances, and TryChargeForMatchSetup deducts them and hands the powerups to PlayerController.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MatchSetup {
	
	public static ItemType MatchWeapon {
		get {
			return (ItemType)SettingsManager.GetInt("GAME_STATUS_MATCH_WEAPON", 51);
		}
		set {
			SettingsManager.SetInt("GAME_STATUS_MATCH_WEAPON", (int)value);
		}
	}
	
	
	
	public static ItemType GameMode {
		get {
			return (ItemType)SettingsManager.GetInt("GAME_STATUS_GAME_MODE", 600);
		}
		set {
			SettingsManager.SetInt("GAME_STATUS_GAME_MODE", (int)value);
		}
	}
		
	
	
	public static ItemType[] PreLoadedPowerUps {
		get {
			
			// The settings string is parsed only once and then cached, so the three-entry check
			// runs only on that first load.
			if (_preLoadedPowerUps == null) {
				
				string preloadedPowerupsString = SettingsManager.GetString("GAME_STATUS_PRELOADED_POWERUPS", "None,None,None");
				_preLoadedPowerUps = preloadedPowerupsString.ToEnumList<ItemType>().ToArray();
				
				if (_preLoadedPowerUps.Length != 3) {
					
					// Data with other than three entries is replaced by three entries of the
					// enum's default value.
					_preLoadedPowerUps = new ItemType[3];
					Log.Error(string.Empty, "Found invalid data for setting 'GAME_STATUS_PRELOADED_POWERUPS', defaulting to empty array");
					
				}
				
			}
			
			return _preLoadedPowerUps.Duplicate();
			
		}
		set {
			
			_preLoadedPowerUps = value;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			bool useSeparator = false;
			
			// Joins the names with commas, for example {A, B, None} becomes "A,B,None", the same
			// format the getter parses.
			_preLoadedPowerUps.ForEach(i => {
			                           
				if (useSeparator) {
					sb.Append(",");
				}
				
				sb.Append(i.ToString());
				useSeparator = true;
				
			});
			
			SettingsManager.SetString("GAME_STATUS_PRELOADED_POWERUPS", sb.ToString());
			
		}
	}
	
	
	
	private static ItemType[] _preLoadedPowerUps;
	
	
	
	/// <summary>
	/// Merges totals per currency. For example, a weapon costing 100 Coins plus powerups costing
	/// {Coins: 50, Gems: 2} gives {Coins: 150, Gems: 2}.
	/// </summary>
	private static Dictionary<CurrencyType, int> GetMatchSetupTotalCosts() {
		
		int		cost = 0;
		CurrencyType	costCurrencyType	= CurrencyType.Coins;

		Dictionary<CurrencyType, int> matchTotalCosts = new Dictionary<CurrencyType, int>();

		MenuPageSetupWeapons.GetCostForWeapon(MatchSetup.MatchWeapon, out costCurrencyType, out cost);
		
		if (!matchTotalCosts.ContainsKey(costCurrencyType)) {
			matchTotalCosts.Add(costCurrencyType, cost);
		} else {
			matchTotalCosts[costCurrencyType] += cost;
		}
		
		Dictionary<CurrencyType, int> costsPowerups = null;
		string failedPowerup = string.Empty;

		MenuPageSetupPowerUps.GetCostForPowerups(MatchSetup.PreLoadedPowerUps, out costsPowerups, out failedPowerup);
		
		foreach (KeyValuePair<CurrencyType, int> pair in costsPowerups) {
				
			if (!matchTotalCosts.ContainsKey(pair.Key)) {
				matchTotalCosts.Add(pair.Key, pair.Value);
			} else {
				matchTotalCosts[pair.Key] += pair.Value;
			}
				
		}

		return matchTotalCosts;
		
	}
	

	/// <summary>
	/// A currency missing from currencyDifferences adds 0 to the balance. For example, a balance of
	/// 120 with a difference of 40 covers a cost of 150.
	/// </summary>
	public static bool CanAffordMatchSetup(Dictionary<CurrencyType, int> currencyDifferences = null) {

		Dictionary<CurrencyType, int> matchTotalCosts = GetMatchSetupTotalCosts();

		foreach (KeyValuePair<CurrencyType, int> pair in matchTotalCosts) {

			int difference = 0;

			if (currencyDifferences != null) {
				currencyDifferences.TryGetValue(pair.Key, out difference);
			}

			if (SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(pair.Key) + difference < pair.Value) {
				return false;
			}	

		}

		return true;

	}
			
		
	
	/// <summary>
	/// Checks every currency before deducting any, so a shortfall in one currency charges nothing.
	/// </summary>
	public static void TryChargeForMatchSetup(bool silent, System.Action<bool> callback) {

		Dictionary<CurrencyType, int> matchTotalCosts = GetMatchSetupTotalCosts();
		
		foreach (KeyValuePair<CurrencyType, int> pair in matchTotalCosts) {
			
			if (SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(pair.Key) < pair.Value) {
				
				if (silent) {

					callback(false);				

				} else {

					SingletonMonoBehaviour<PurchaseManager>.instance.ShowGetMoreCurrencyMessageBox(pair.Key, pair.Value, result => {

						if (result) {
							// After the get-more-currency box reports success, the whole check is
							// repeated with freshly computed costs. The same callback is passed
							// on, so that the outer call reports nothing more.
							TryChargeForMatchSetup(silent, callback);
						} else {
							callback(false);
						}

					});

				}

				return;
				
			}
			
		}
		
		foreach (KeyValuePair<CurrencyType, int> pair in matchTotalCosts) {
			SingletonMonoBehaviour<PurchaseManager>.instance.DecrementCurrencyBalance(pair.Key, pair.Value);
		}
		
		// The powerups are handed to the next game only after a successful charge.
		SingletonMonoBehaviour<PlayerController>.instance.SetPowerupSlotsNextGame(MatchSetup.PreLoadedPowerUps);
		
		callback(true);
		
	}
	
}
