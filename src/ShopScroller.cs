/*
 * Drives the wardrobe's two-row scrolling grid of clothing buttons and the buy and equip flow
 * behind it. Start builds four lists of wardrobe indices, one per filter, after UnlockClothes
 * updates the unlock flags from map progress. Update polls the filter chosen in the Scaleform HUD,
 * and SwitchFilter rebuilds the visible buttons from the matching list. Taps in TouchUp equip,
 * preview, unequip or explain a lock. A preview keeps the earlier outfit in BufferedOutfit until
 * PurchaseClothing or CancelClothing runs; the HUD requests these through flags that Update reads.
 * ShopEquip keeps both character views and the button states in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopScroller: Scroller
{
	public enum EShopFilter
	{
		All,
		Purchased,
		Unlocked,
		Featured,
		Count,
	};
	public GalsafenHelper galsafen;
	public GalsafenHelper galsafenMirror;
	
	/// <summary>
	/// Count means "no filter yet", so the first assignment from Update saves no scroll state and
	/// always triggers SwitchFilter.
	/// </summary>
	public EShopFilter _CurrentFilter = EShopFilter.Count;
	/// <summary>
	/// Setting a different filter stores the scroll position and interval of the outgoing filter,
	/// then switches. _CurrentFilter must change before SwitchFilter runs, because SwitchFilter
	/// reads it to restore the new filter's saved scroll.
	/// </summary>
	public EShopFilter CurrentFilter
	{
		get { return _CurrentFilter; }
		set { 
			if(_CurrentFilter != value) {
				if(_CurrentFilter != EShopFilter.Count) {
					ScrollPositions[(int)_CurrentFilter] = this.scrollPosition;
					ScrollIntervals[(int)_CurrentFilter] = this.scrollInterval;
				}
				
				_CurrentFilter = value;
				SwitchFilter(value);
			}
		}
	}
	
	/// <summary>
	/// Saved scroll state per filter, indexed by the filter value. Entries start at zero, so a
	/// filter shows from the top on its first visit.
	/// </summary>
	private float[] ScrollPositions = new float[(int)EShopFilter.Count];
	private int[] ScrollIntervals = new int[(int)EShopFilter.Count];
	
	private ScaleformUI sfUI = null;
	
	/// <summary>
	/// Wardrobe indices visible under each filter, in ascending order. The index held in
	/// DefaultOutfit[4] is left out of every list but Featured.
	/// </summary>
	private List<int> All = null;
	private List<int> Purchased = null;
	private List<int> Unlocked = null;
	private List<int> Featured = null;
	
	/// <summary>
	/// The outfit as it was before the first preview; non-null only while a purchase preview is
	/// showing.
	/// </summary>
	private int[] BufferedOutfit = null;
	/// <summary>
	/// Wardrobe index being previewed for purchase, or -1 when none. PreviewCost and
	/// PreviewCostType are copied from its button, with type 0 for coins and 1 for premium
	/// currency.
	/// </summary>
	private int PreviewItem = -1;
	private int PreviewCost = 0;
	private int PreviewCostType = 0;
	
	public WordWrapTextMesh emptyText = null;
	
	private bool tutorialLoaded = false;
	
	/// <summary>
	/// Test buttons; in distribution builds the method returns before drawing them.
	/// </summary>
	public void OnGUI()
	{
		if(GameData.Instance.IsDistribution) {
			if(GUI.Button(new Rect(200,-1000,125, 25),"DO NOTHING")){
			}
			return;	
		}
		if(GUI.Button(new Rect(0,0,100, 25),"Unlock all")){ // Unlock Clothes
			// Clears the unlock flags and refills them with true for every wardrobe entry, then
			// rebuilds only the Unlocked filter list.
			GameData.Instance.GetGalsafenData().Unlocked.Clear();
			for(int i=GameData.Instance.GetGalsafenData().Unlocked.Count; i<WardrobeData.getDataCount(); i++) {
				GameData.Instance.GetGalsafenData().Unlocked.Add(true);
			}
			Unlocked = GenerateItemList(galsafen.Unlocked);
		}
		if(GUI.Button(new Rect(100,0,100, 25),"100 Coins")){
			GameData.Instance.GetPlayerData().AddCoins(100, false, false);
		}
		if(GUI.Button(new Rect(200,0,100, 25),"100 Premium")){
			GameData.Instance.GetPlayerData().AddPremiumCurrency(100, false);
		}
	}
		
	/// <summary>
	/// Loads wardrobe data only when none is loaded yet, shows the dress HUD, and sets up the
	/// hidden empty-list message before the base scroller starts.
	/// </summary>
	protected override void Awake()
	{
		if(WardrobeData.getDataCount() <= 0) {
			ResourceManager.AddSearchPath("data");
			WardrobeData.load();
		}
		
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();
		if(sfUI) {
			sfUI.ShowUI(ScaleformUI.UIScreen.DressHud);
		}
		
		if(emptyText != null)
		{
			emptyText.Width = 5;
			emptyText.Text = Strings.emptyShop;
			emptyText.renderer.sortingLayerName = "Foreground";
			emptyText.gameObject.SetActive(false);
		}
		
	    base.Awake();
	}

	/// <summary>
	/// Purchased is built before UnlockClothes runs but Unlocked after it, so Unlocked includes
	/// newly unlocked items.
	/// </summary>
	protected override void Start()
	{
		All = GenerateItemList();
		Purchased = GenerateItemList(galsafen.Purchased);
		UnlockClothes();
		Unlocked = GenerateItemList(galsafen.Unlocked);
		GameAnalytics.GetInstance().WardrobeVisited();
	}
	
	/// <summary>
	/// Unlocks and features items by map progress, starting at wardrobe index 6; lower indices are
	/// never touched. With first locked gate 4 the threshold is 3: a zone 2 item becomes unlocked,
	/// a zone 3 item is featured and unlocked, a zone 4 item is featured but stays locked, and zone
	/// 5 and above are skipped. Purchased items are never flagged unlocked. The Unlocked flags are
	/// padded with false up to index i before the flag is set. Featured is rebuilt from scratch on
	/// each call.
	/// </summary>
	protected void UnlockClothes()
	{
		Featured = new List<int>();
		
		int zoneThreshold = GameData.Instance.GetFirstLockedGate()-1;
		for(int i=6; i<WardrobeData.getDataCount(); ++i) {
			int zone = WardrobeData.getData(i).unlockZone;
			if(zone < zoneThreshold) {
				if(i >= galsafen.Purchased.Count || !galsafen.Purchased[i]) {
					if(i >= galsafen.Unlocked.Count) {
						int itemsToAdd = i - galsafen.Unlocked.Count + 1;
						for(int j=0; j<itemsToAdd; ++j) {
							galsafen.Unlocked.Add(false);
						}
					}
					galsafen.Unlocked[i] = true;
				} 
			} else if(zone == zoneThreshold) {
				Featured.Add(i);
				if(i >= galsafen.Purchased.Count || !galsafen.Purchased[i]) {
					if(i >= galsafen.Unlocked.Count) {
						int itemsToAdd = i - galsafen.Unlocked.Count + 1;
						for(int j=0; j<itemsToAdd; ++j) {
							galsafen.Unlocked.Add(false);
						}
					}
					galsafen.Unlocked[i] = true;
				}
			} else if(zone == zoneThreshold + 1) {
				Featured.Add(i);
			}
		}
	}
	
	/// <summary>
	/// Lists every wardrobe index except the one in DefaultOutfit[4].
	/// </summary>
	protected List<int> GenerateItemList()
	{
		int default_hair = galsafen.DefaultOutfit[4];
		List<int> itemList = new List<int>();
		for(int i=0; i<WardrobeData.getDataCount(); i++) {
			if(i != default_hair) {
				itemList.Add(i);
			}
		}
		
		return itemList;
	}
	
	/// <summary>
	/// Lists the indices whose flag is true, skipping DefaultOutfit[4]; entries past the end of
	/// boolArray count as false.
	/// </summary>
	protected List<int> GenerateItemList(List<bool> boolArray)
	{
		List<int> itemsList = new List<int>();
		int default_hair = galsafen.DefaultOutfit[4];
		for(int i=0; i<boolArray.Count; i++) {
			if(boolArray[i] && i != default_hair) {
				itemsList.Add(i);
			}
		}
		
		return itemsList;
	}
	
	/// <summary>
	/// Rebuilds the grid for a filter. It shows the empty message only when the Unlocked list is
	/// empty, resets scroll to the top and computes the scroll limit. It then releases every active
	/// button, lays out up to activeSize new ones, and moves to the scroll position saved for this
	/// filter.
	/// </summary>
	protected void SwitchFilter(EShopFilter newFilter)
	{
		switch(newFilter) {
		case EShopFilter.All:
			buttonCount = All.Count;
			emptyText.gameObject.SetActive(false);
			break;
		case EShopFilter.Purchased:
			buttonCount = Purchased.Count;
			emptyText.gameObject.SetActive(false);
			break;
		case EShopFilter.Unlocked:
			buttonCount = Unlocked.Count;
			if(Unlocked.Count == 0) {
				emptyText.gameObject.SetActive(true);
			} else {
				emptyText.gameObject.SetActive(false);
			}
			break;
		case EShopFilter.Featured:
			buttonCount = Featured.Count;
			emptyText.gameObject.SetActive(false);
			break;
		}
		
		// Start pos should always be at the top
		Vector3 startPos = new Vector3(scrollbarMin, scrollbar.transform.position.y, scrollbar.transform.position.z);
		scrollbar.transform.position = startPos;
		scrollInterval = 0;
		scrollPosition = 0;
		
		float aspect = Camera.main.aspect;
		int userScrollTolerance = 0;  //this value changes depending on the aspect ration of the device we are on.  this is needed to offset sized for devices that have odd number of total items but even number of items that fit into the scroller view.
		if (aspect < 0.5625f)
			{
				userScrollTolerance = 2;
			}
			else
			{
				userScrollTolerance = 1;
			}
		
		// scroll max depends on total amount of buttons.
		scrollIntervalMax = Mathf.Max(0, ((buttonCount+1)-(activeSize-2))/2 + userScrollTolerance);
		
		int buttonCountTemp = Mathf.Min(buttonCount, activeSize);		
		
		// Destroy all active buttons
		int activeCount = activeButtons.Count;
		// Always releases index 0, since each release shifts the remaining buttons down; the loop
		// count is taken before the loop starts.
		for(int i=0; i<activeCount; i++) {
			if(activeButtons[0] != null) {			
				ReleasePoolButton(0);
			}
		}
		
		// Instantiate active buttons
		for(int i=0; i<buttonCountTemp; i++) {
			if((buttons.Count > 0) && (buttons[0] != null)) {
				// Even i fills the top row and odd i the bottom row of column i / 2, so button 3
				// goes to column 1, bottom row.
				int y = i % 2;
				int x = i / 2;
				
				Vector3 buttonPosition = Vector3.zero;
				buttonPosition.x = buttonSize.x/2 + offsetX + 
					(x) * (buttonSize.x + spacingX) + offsetX;
				buttonPosition.y = buttonSize.y/2 - (y) * 
					(buttonSize.y + spacingY) + spacingY + offsetY;
				
				ActivatePoolButton(buttonPosition, activeButtons.Count, i);
			}
		}
		
		// Uses the scroll state stored for the new filter, which is all zeros on a first visit.
		Vector3 newCamPos = new Vector3(ScrollPositions[(int)_CurrentFilter] - ScrollIntervals[(int)_CurrentFilter]*scrollIntervalSize, 0, 0);
		Scroll(newCamPos);
		UpdateScrollBar();
	}

	protected override void Update()
	{
		// The HUD filter is read every frame, but the setter only rebuilds when the value changes.
		CurrentFilter = (EShopFilter)sfUI.WardrobeFilter;
		// HUD requests arrive as flags, which are cleared here after handling so each request runs
		// once.
		if(sfUI.PurchaseClothing) {
			PurchaseClothing();
			sfUI.PurchaseClothing = false;
		}
		if(sfUI.CancelClothing) {
			CancelClothing();
			sfUI.CancelClothing = false;
		}
		
		base.Update();
		
		int highestBeat = GameData.Instance.GetLevelInfo().GetHighestLevelComplete();
		// Loads the shop tutorial named after the level beyond the highest completed one. This
		// happens once per scene, and only if the player has not yet seen that tutorial; TouchUp
		// records it as seen when an item is equipped.
		if(!sfUI.LoadingNewScene && !tutorialLoaded && tutorialDialog != null && GameData.Instance.GetPlayerData().highestShopTutorialSeen < highestBeat+1) {
			GameData.Instance.tempHighestShopTutorialSeen = highestBeat+1;
			tutorialDialog.LoadTutorial("Shop"+(highestBeat+1));
			tutorialLoaded = true;
		}
		
		// On a wardrobe refresh, any preview is cancelled first. Each visible button then re-reads
		// its cost, currency and locked text from the wardrobe data.
		if(GameData.Instance.RefreshWardrobe == true) {
			// reset shop bar and stuff
			sfUI.ShowDressHudShopBar();
			CancelClothing();
			
			GameData.Instance.RefreshWardrobe = false;
			// update buttons
			for(int i=0; i<activeButtons.Count; i++) {
				ShopButton button = (ShopButton)activeButtons[i];
				bool updateCost = false;
				if(button.Cost != WardrobeData.getData(button.ItemIndex).cost) {
					button.Cost = WardrobeData.getData(button.ItemIndex).cost;
					updateCost = true;
				}
				if(button.ItemIndex >= 0) {
				
					// update button state
					SpriteButton.EButtonState buttonState = GetItemButtonState(button.ItemIndex);
					WardrobeData.Data item = WardrobeData.getData(button.ItemIndex);
					if(buttonState == SpriteButton.EButtonState.Fourth) {
						button.CostText.text = string.Format(Strings.levelLocked, MapZoneData.getData(item.unlockZone).levelStart);
					}
					
					// swap currencyIcons if need be
					bool purchaseItemUpdate = false;
					// Currency icons are switched only for buttons in state First, Second or
					// Third.
					if(button.CurrencyType != item.currencyType) {
						if(		buttonState == SpriteButton.EButtonState.First || buttonState == SpriteButton.EButtonState.Second ||
								buttonState == SpriteButton.EButtonState.Third) {
							button.CurrencyType = item.currencyType;
							if(PreviewItem == button.ItemIndex) {
								PreviewCostType = item.currencyType;
								purchaseItemUpdate = true;
							}
							if(button.CurrencyType == 0) {
								button.CoinIcon.SetActive(true);
								button.StarIcon.SetActive(false);
							} else if(button.CurrencyType == 1) {
								button.CoinIcon.SetActive(false);
								button.StarIcon.SetActive(true);
							}
						}		
					}
					
					// check for refresh on purchase/cancel screen
					if(PreviewItem == button.ItemIndex) {
						if(button.Cost != item.cost || purchaseItemUpdate || updateCost) {
							purchaseItemUpdate = false;
							PreviewCost = item.cost;
							button.Cost = item.cost;
							if(button.CurrencyType == 0) {
								sfUI.ShowDressHudPurchaseBar(button.Cost);
							} else {
								sfUI.ShowDressHudPurchaseBar(button.Cost, true);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps a grid position to a wardrobe index through the current filter's list. It returns -1
	/// past the end of the list, and the position itself when no filter is set.
	/// </summary>
	protected int GetWardrobeIndex(int index)
	{
		switch(CurrentFilter) {
		case EShopFilter.All:
			if(index < All.Count) {
				if(index < 0 || index >= All.Count) {
					return -1;
				}
				return All[index];
			}
			return -1;
		case EShopFilter.Purchased:
			if(index < Purchased.Count) {
				return Purchased[index];
			}
			return -1;
		case EShopFilter.Unlocked:
			if(index < Unlocked.Count) {
				return Unlocked[index];
			}
			return -1;
		case EShopFilter.Featured:
			if(index < Featured.Count) {
				return Featured[index];
			}
			return -1;
		default:
			return index;
		}
	}
	
	/// <summary>
	/// Configures buttons[0] from its wardrobe entry before the base call activates it. The state
	/// combines ownership with whether the item is worn: worn and purchased shows Selected, worn
	/// and only unlocked shows Third, and anything else takes the state from GetItemButtonState.
	/// When a position has no item, the button is still activated but hidden.
	/// </summary>
	protected override void ActivatePoolButton(Vector3 pos, int insertIndex, int dataIndex = 0)
	{
		ShopButton button = (ShopButton)buttons[0];
		if(button != null) {
			int wardrobeIndex = GetWardrobeIndex(dataIndex);
			WardrobeData.Data item = null;
			if(wardrobeIndex >= 0) {
				item = WardrobeData.getData(wardrobeIndex);
			}
			if(item != null) {
				button.name = "ShopButton_" + item.spriteName;
				button.ItemIndex = wardrobeIndex;
				button.CurrencyType = item.currencyType;
				button.Cost = item.cost;
				button.ItemSpriteName = item.spriteName;
				// The item's type is converted to EClothingType by name, so Enum.Parse throws
				// unless both enums share that member name.
				button.Type = (EClothingType)Enum.Parse(typeof(EClothingType), item.type.ToString());
				#region Set icons
				
				// if item is currently equipped, highlight it
				bool equipped = false;
				foreach(int i in galsafen.CurrentOutfit) {
					if(i == button.ItemIndex) {
						equipped = true;
						break;
					}
				}

				// get current highlight state
				SpriteButton.EButtonState itemButtonState = GetItemButtonState(button.ItemIndex);
				
				if(itemButtonState == SpriteButton.EButtonState.Fourth) {
					button.CostText.text = string.Format(Strings.levelLocked, MapZoneData.getData(item.unlockZone).levelStart);
				}
				
				// make sure that highlighting is made correctly (if equipped)
				if(equipped) {
					if(itemButtonState == SpriteButton.EButtonState.Up) {
						button.State = SpriteButton.EButtonState.Selected;
					} else if(itemButtonState == SpriteButton.EButtonState.First) {
						button.State = SpriteButton.EButtonState.Third;
					}
				} else {
					button.State = itemButtonState;
				}
				#endregion

				// everything went ok, call the base function
				base.ActivatePoolButton(pos, insertIndex, dataIndex);
			} else {
				// something went wrong, hide the button
				base.ActivatePoolButton(pos, insertIndex, dataIndex);
				activeButtons[insertIndex].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns Up for purchased, First for unlocked but not purchased, and Fourth otherwise. An
	/// index past the end of either flag list counts as false.
	/// </summary>
	protected SpriteButton.EButtonState GetItemButtonState(int dataIndex)
	{
		if(galsafen.Purchased.Count > dataIndex &&
			galsafen.Purchased[dataIndex]) {
			return SpriteButton.EButtonState.Up;
		}
		if(galsafen.Unlocked.Count > dataIndex &&
			galsafen.Unlocked[dataIndex]) {
			return SpriteButton.EButtonState.First;
		}
		return SpriteButton.EButtonState.Fourth;
	}
	
	protected override void ReleasePoolButton(int index)
	{
		base.ReleasePoolButton(index);
	}
	
	/// <summary>
	/// Touches are ignored while a popup is open, so the grid neither scrolls nor registers presses
	/// beneath it.
	/// </summary>
	protected override void TouchDown(Vector2 inputPos)
	{
		if(!sfUI.IsPopupActive() && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
			base.TouchDown(inputPos);
		}
	}
	
	/// <summary>
	/// Acts only on a tap released over the same shop button that was pressed, and not after a
	/// scroll. The button's state picks the action: Down equips, Second previews for purchase,
	/// Selected unequips and Fifth shows the locked message.
	/// </summary>
	protected override void TouchUp(Vector2 inputPos)
	{
		if(!isScrolling) {
			GameObject gameObject = HitObject(inputPos);
						
			if(gameObject != null && currentButton == gameObject.GetComponent<ShopButton>())
			{
				ShopButton currentShopButton = currentButton as ShopButton;
				if(currentShopButton == null) {
					return;
				}
		
				if(currentShopButton.State == SpriteButton.EButtonState.Down
						&& currentShopButton.State != SpriteButton.EButtonState.Selected) { // Equip item
					// cancel purchase screen, if it is on.
					PreviewItem = -1;
					// Restores the pre-preview outfit first, so a pending preview item is not left
					// worn alongside the new item.
					if(BufferedOutfit != null) {
						foreach(int i in BufferedOutfit) {
							ShopEquip(i);
						}
						BufferedOutfit = null;
					}
					
					// equip item
					ShopEquip(currentShopButton.ItemIndex);
					sfUI.ShowDressHudShopBar();
					CommitClothes();
					if(tutorialLoaded && tutorialDialog != null) {
						int highestBeat =  GameData.Instance.GetLevelInfo().GetHighestLevelComplete();
						GameData.Instance.GetPlayerData().highestShopTutorialSeen = highestBeat+1;
						tutorialDialog.ProcessDismiss(TutorialData.DismissType.shopItem);
					}
				} else if(currentShopButton.State == SpriteButton.EButtonState.Second)	{ // Show Purchase Dialog
					PreviewItem = currentShopButton.ItemIndex;
					PreviewCost = currentShopButton.Cost;
					PreviewCostType = currentShopButton.CurrencyType;

					// Reset preview and do item swaps
					if(BufferedOutfit == null) {
						// The first preview saves the worn outfit. Later previews re-equip that
						// saved outfit before showing the next item, so only one previewed item is
						// worn at a time.
						BufferedOutfit = galsafen.CurrentOutfit.Clone() as int[];
					} else {
						foreach(int i in BufferedOutfit) {
							ShopEquip(i);
						}
					}
					
					ShopEquip(currentShopButton.ItemIndex);
					currentShopButton.State = SpriteButton.EButtonState.Third;
					
					// call Scaleform
					if(currentShopButton.CurrencyType == 0) {
						sfUI.ShowDressHudPurchaseBar(currentShopButton.Cost);
					} else {
						sfUI.ShowDressHudPurchaseBar(currentShopButton.Cost, true);
					}
				} else if(currentShopButton.State == SpriteButton.EButtonState.Selected) { // Unequip
					// Item 1 and default outfit items cannot be taken off; the tutorial dismiss
					// below still runs either way.
					if(currentShopButton.ItemIndex != 1 && !ArrayContains(currentShopButton.ItemIndex, galsafen.DefaultOutfit))
					{
						// cancel purchase screen, if it is on.
						PreviewItem = -1;
						if(BufferedOutfit != null) {
							foreach(int i in BufferedOutfit) {
								ShopEquip(i);
							}
							BufferedOutfit = null;
						}
						
						if(currentShopButton.Type == EClothingType.Dress) {
							ShopEquip(1); // < -- Note:  Magic Number.  Reference default body
						} else {
							// Non-dress items are replaced by the default item for their slot,
							// found through GetSlot.
							ShopEquip(galsafen.DefaultOutfit[(int)GetSlot(currentShopButton.Type)]);
						}
						sfUI.ShowDressHudShopBar();
						CommitClothes();
						currentShopButton.State = SpriteButton.EButtonState.Up;
					}
					if(tutorialLoaded && tutorialDialog != null) {
						tutorialDialog.ProcessDismiss(TutorialData.DismissType.shopItem);
					}
				} else if(currentShopButton.State == SpriteButton.EButtonState.Fifth) {
					// Locked state
					WardrobeData.Data item = WardrobeData.getData(currentShopButton.ItemIndex);
					sfUI.SetPopupDetails(PopUps.Popup.MessageWindow,
							Strings.shopLockedTitle,
							string.Format(Strings.shopLocked, MapZoneData.getData(item.unlockZone).levelStart));
					sfUI.ShowPopup(PopUps.Popup.MessageWindow);
				}
				
				currentShopButton.ButtonUp();
			}
		}
	}
	
	/// <summary>
	/// Dress and Top share the Top slot, Skirt and Pants the Bottom slot, and both shoe types the
	/// Shoes slot. All accessory types share one slot, and any other type returns Count.
	/// </summary>
	public EGalsafenSlot GetSlot(EClothingType type)
	{
		switch(type) {
		case EClothingType.Hat:
			return EGalsafenSlot.Hat;
		case EClothingType.Dress:
			return EGalsafenSlot.Top;
		case EClothingType.Top:
			return EGalsafenSlot.Top;
		case EClothingType.Skirt:
			return EGalsafenSlot.Bottom;
		case EClothingType.Pants:
			return EGalsafenSlot.Bottom;
		case EClothingType.Shoes:
			return EGalsafenSlot.Shoes;
		case EClothingType.ShoesWithSocks:
			return EGalsafenSlot.Shoes;
		case EClothingType.AccHat:
		case EClothingType.AccHead:
		case EClothingType.AccNeck:
		case EClothingType.AccWings:
		case EClothingType.AccHand:
			return EGalsafenSlot.Accessory;
		default:
			return EGalsafenSlot.Count;
		}
	}
	
	/// <summary>
	/// Stores a copy of the worn outfit in saved game data, so later equips do not alter the saved
	/// one.
	/// </summary>
	public void CommitClothes()
	{
		GameData.Instance.GetGalsafenData().Clothes = galsafen.CurrentOutfit.Clone() as int[];
	}
	
	private bool ArrayContains<T>(T item, T[] array)
	{
		foreach (var arrayItem in array)
		{
			if (item.Equals(arrayItem))
				return true;
		}
		return false;
	}
	
	public void PurchaseClothing()
	{
		// There is nothing to buy unless a preview is active.
		if(PreviewItem < 0) {
			return;
		}
		
		if(PreviewCostType == 0) {
			if(PreviewCost <= GameData.Instance.GetPlayerData().TotalCoins) {
				string spriteName = string.Empty;
				if(PreviewItem >= 0) {
					spriteName = WardrobeData.getData(PreviewItem).spriteName;
				}
				
				GameData.Instance.GetPlayerData().SpendCoins(PreviewCost,
						PreviewItem,
						spriteName,
						AnalyticsItemTypeData.Type.regular,
						1,
						GameAnalytics.PurchaseLocation.CostumeShop);
				GameAnalytics.GetInstance().ClothingPurchased(PreviewItem, spriteName, PreviewCost, 0);
			} else {
				// Without enough coins, this opens the currency shop and returns with the preview
				// left in place.
				sfUI.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Coins);
				sfUI.ShowPopup(PopUps.Popup.CurrencyShop, this);
				return;
			}
		} 
		else if(PreviewCostType == 1) {
		
			if(PreviewCost <= GameData.Instance.GetPlayerData().TotalPremiumCurrency) {
			
				string spriteName = string.Empty;
				if(PreviewItem >= 0) {
					spriteName = WardrobeData.getData(PreviewItem).spriteName;
				}
				
				GameData.Instance.GetPlayerData().SpendPremiumCurrency(PreviewCost,
						PreviewItem,
						spriteName,
						AnalyticsItemTypeData.Type.regular,
						1,
						GameAnalytics.PurchaseLocation.CostumeShop);
				GameAnalytics.GetInstance().ClothingPurchased(PreviewItem, spriteName, 0, PreviewCost);
			} else {
				sfUI.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Premium);
				sfUI.ShowPopup(PopUps.Popup.CurrencyShop, this);
				return;
			}
		}
		
		// update data
		if(PreviewItem >= GameData.Instance.GetGalsafenData().Purchased.Count) {
			for(int i=GameData.Instance.GetGalsafenData().Purchased.Count; i<PreviewItem; ++i) {
				GameData.Instance.GetGalsafenData().Purchased.Add(false);
			}
			GameData.Instance.GetGalsafenData().Purchased.Add(true);
		} else {
			GameData.Instance.GetGalsafenData().Purchased[PreviewItem] = true;
		}
		GameData.Instance.GetGalsafenData().Unlocked[PreviewItem] = false;
		
		// update the filters since something changed
		int purchasedInsert = Purchased.FindIndex(a => a > PreviewItem);
		if(purchasedInsert >= 0) {
			Purchased.Insert(purchasedInsert, PreviewItem);
		} else {
			Purchased.Add(PreviewItem);
		}
		Unlocked.Remove(PreviewItem);

		// The previewed item is still worn, so committing keeps it in the saved outfit.
		CommitClothes();
		
		// fake press shop button
		foreach(SpriteButton sb in activeButtons) {
			ShopButton sbShop = sb as ShopButton;
			
			if(sbShop == null) {}
			else if(sbShop.ItemIndex.Equals(PreviewItem)) {
				sbShop.State = SpriteButton.EButtonState.Selected;
				break;
			}
		}
		PreviewItem = -1;
		BufferedOutfit = null;
		sfUI.ShowDressHudShopBar();
	}
	
	/// <summary>
	/// Puts back the outfit saved before the preview and saves it. With no preview active, only the
	/// current outfit is saved.
	/// </summary>
	public void CancelClothing()
	{
		PreviewItem = -1;
		if(BufferedOutfit != null) {
			foreach(int i in BufferedOutfit) {
				ShopEquip(i);
			}
			BufferedOutfit = null;
		}
		CommitClothes();
	}
	
	/// <summary>
	/// Equips one item on both character views and refreshes the visible buttons. Invalid or
	/// already-worn indices return at once, which lets callers re-equip a whole saved outfit while
	/// changing only what differs. The type comes from wardrobe data unless btnType is given.
	/// </summary>
	protected void ShopEquip(int itemIndex, EClothingType btnType = EClothingType.Count)
	{
		if(itemIndex < 0 || itemIndex >= WardrobeData.getDataCount() ||
				ArrayContains(itemIndex, galsafen.CurrentOutfit)) {
			return;
		}
		
		// figure out the clothing type
		EClothingType itemType = EClothingType.Count;
		if(btnType == EClothingType.Count) {
			itemType = (EClothingType)Enum.Parse(typeof(EClothingType), WardrobeData.getData(itemIndex).type.ToString());
		} else {
			itemType = btnType;
		}

		int[] unequip;
		galsafen.Equip(itemIndex, out unequip);
		galsafenMirror.Equip(itemIndex);
		
		// Lists the types that share space with the new item. A dress conflicts with tops and all
		// bottoms, a top with dresses and tops, any bottom with dresses and bottoms, shoes with
		// both shoe types, and accessories with each other.
		List<EClothingType> unequipTypes = new List<EClothingType>();
		switch(itemType) {
			case EClothingType.Hat:
				unequipTypes.Add(EClothingType.Hat);
				break;
			case EClothingType.Dress: {
				unequipTypes.Add(EClothingType.Dress);
				unequipTypes.Add(EClothingType.Skirt);
				unequipTypes.Add(EClothingType.Top);
				unequipTypes.Add(EClothingType.Bottom);
				unequipTypes.Add(EClothingType.Pants);
				break;
			}
			case EClothingType.Top: {
				unequipTypes.Add(EClothingType.Dress);
				unequipTypes.Add(EClothingType.Top);
				break;
			}
			case EClothingType.Bottom: {
				unequipTypes.Add(EClothingType.Dress);
				unequipTypes.Add(EClothingType.Skirt);
				unequipTypes.Add(EClothingType.Bottom);
				unequipTypes.Add(EClothingType.Pants);
				break;
			}
			case EClothingType.Skirt:
			case EClothingType.Pants: {
				unequipTypes.Add(EClothingType.Dress);
				unequipTypes.Add(EClothingType.Skirt);
				unequipTypes.Add(EClothingType.Bottom);
				unequipTypes.Add(EClothingType.Pants);
				break;
			}
			case EClothingType.Shoes: {
				unequipTypes.Add(EClothingType.Shoes);
				unequipTypes.Add(EClothingType.ShoesWithSocks);
				break;
			}
			case EClothingType.ShoesWithSocks: {
				unequipTypes.Add(EClothingType.Shoes);
				unequipTypes.Add(EClothingType.ShoesWithSocks);
				break;
			}
			
			case EClothingType.AccHat:
			case EClothingType.AccHead:
			case EClothingType.AccNeck:
			case EClothingType.AccWings:
			case EClothingType.AccHand: {
				unequipTypes.Add(EClothingType.AccHat);
				unequipTypes.Add(EClothingType.AccHead);
				unequipTypes.Add(EClothingType.AccNeck);
				unequipTypes.Add(EClothingType.AccWings);
				unequipTypes.Add(EClothingType.AccHand);
				break;
			}
		}
		
		// on Scroller check toggle state of everything not pressed that is of inEquipType
		foreach(SpriteButton sb in activeButtons) {
			ShopButton sbShop = sb as ShopButton;
			
			if(sbShop == null) { continue; }
			else if(sbShop != currentButton && sbShop.ItemIndex != itemIndex)
			{
				if(unequipTypes.Contains(sbShop.Type)) {
					sbShop.State = GetItemButtonState(sbShop.ItemIndex);
				}
			} else if(sbShop.ItemIndex == itemIndex)
			{
				sbShop.State = SpriteButton.EButtonState.Selected;
			}
			if(unequip != null && unequip.Length > 0) {
				for(int i=0; i<unequip.Length; i++) {
					if(unequip[i] == sbShop.ItemIndex) {
						sbShop.State = SpriteButton.EButtonState.Selected;
						break;
					}
				}
			}
		}
	}
	
}
