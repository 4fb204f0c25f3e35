/*
 * Shows the "no items" panel of the put-item menu and decides which shortcut buttons appear:
 * seller, battle, shop or time boxes. Awake wires each button to its index, and Init builds the
 * helper array once. Init then treats index i as one slot, pairing buttons[i], panels[i],
 * textsInButtons[i] and initializers[i]. Each helper's own IsSuitable is refined by the options.
 * The seller can be denied or checked against a reward filter, the battle helper shows only when a
 * mission for the needed item is found, and the time-box helper can be denied. A click calls the
 * matching helper's ButtonPressed, which presents another menu while hiding the current ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanelNoItems : MonoBehaviour
{
	public CommonMenu ParentMenu
	{
		get;
		private set;
	}

	public void Init( CommonMenu parentMenu, PutItemMenuOptions options )
	{
		this.ParentMenu = parentMenu;
		
		text.text = LocalizationManager.Instance.Get( "gui.menu.putitem.noItems" );

		// The helpers are kept across Init calls so that the mission id stored on the battle
		// helper lives on the same instance the click handler later uses.
		if( initializers == null )
		{
			this.initializers = new NoItemInitializer[]
			{
				new NoItem_seller(),
				new NoItem_battle(),
				new NoItem_openShop(),
				new NoItem_timeBoxes()
			};
		}

		// The loop is bounded by buttons.Length, so buttons, panels and texts must be ordered
		// seller, battle, shop, time boxes in the inspector; more than four buttons would index
		// past the helper array.
		for( int i = 0; i < buttons.Length; ++i )
		{
			var initializer = initializers[ i ];

			bool isPanelSuitable = initializer.IsSuitable;

			if( initializer is NoItem_seller )
			{
				// Either filter being set counts as seller mode, and only then is the seller asked
				// for a matching reward.
				bool hasSellerModeParams = options.IsRewardSuitable != null || options.IsItemFromBattleNeeded != null;
				if( options.DenySellerButton )
				{
					isPanelSuitable = false;
				}
				else if( isPanelSuitable && hasSellerModeParams )
				{
					// Reached only when the seller is unlocked and not denied, so this can only
					// narrow visibility further.
					isPanelSuitable = SellerManager.Instance.HasRewardToSell( options.IsItemFromBattleNeeded, options.IsRewardSuitable );
				}
			}
			else if( initializer is NoItem_battle )
			{
				// The battle helper's IsSuitable is always true and is ignored here; the button
				// shows only when a mission for the needed item exists.
				isPanelSuitable = false;
				if( options.IsItemFromBattleNeeded != null )
				{
					var itemWrapper = MissionsStorage.Instance.FindMissionForItemSearch( options.IsItemFromBattleNeeded );
					if( itemWrapper != null )
					{
						( ( NoItem_battle )initializer ).MissionIdForItemSearch = itemWrapper.Id;
						// The mission id was stored on the shared helper just above, so the later
						// click opens this mission.
						isPanelSuitable = true;
					}
				}
			}
			else if( initializer is NoItem_timeBoxes )
			{
				if( options.DenyTimeBoxButton )
				{
					isPanelSuitable = false;
				}
			}

			// Button text is refreshed only for visible slots; hidden slots keep whatever text
			// they had before.
			panels[ i ].gameObject.SetActive( isPanelSuitable );

			if( isPanelSuitable )
			{
				textsInButtons[ i ].text = LocalizationManager.Instance.Get( this.initializers[ i ].ButtonLocalization );
			}
		}
	}

	private void Awake()
	{
		for( int i = 0; i < buttons.Length; ++i )
		{
			// A per-iteration copy is needed because the lambdas would otherwise share the loop
			// variable and all end up with buttons.Length.
			int indexCopy = i;
			buttons[ i ].onClick.AddListener( () => {
				this.OnSmallButtonClicked( indexCopy );
			});
		}
	}

	private void OnSmallButtonClicked( int buttonIndex )
	{
		initializers[ buttonIndex ].ButtonPressed();
	}
	
	private abstract class NoItemInitializer
	{
		public abstract string	ButtonLocalization	{ get; }
		public abstract bool	IsSuitable			{ get; }
		
		public abstract void ButtonPressed();
	}

	private class NoItem_openShop : NoItemInitializer
	{
		public override string ButtonLocalization
		{
			get { return "gui.menu.putitem.openShop"; }
		}

		public override bool IsSuitable
		{
			get { return true; }
		}

		public override void ButtonPressed()
		{
			MenuManager.Instance.Present<AssistantPackShopMenu>( m => { m.Init( AssistantPackShopMenu.OpenState.Items, false, null ); }
				,MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed
				);
		}
	}

	private class NoItem_seller : NoItemInitializer
	{
		public override string ButtonLocalization
		{
			get { return "menu.trader.caption"; }
		}

		public override bool IsSuitable
		{
			get { return SellerManager.Instance.IsSellerUnlocked; }
		}

		public override void ButtonPressed()
		{
			MenuManager.Instance.Present<AssistantPackShopMenu>( m => { m.Init( AssistantPackShopMenu.OpenState.Seller, false, null ); }
				,MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed
				);
		}
	}
	
	private class NoItem_battle : NoItemInitializer
	{
		public int MissionIdForItemSearch
		{
			get;
			set;
		}
		
		public override string ButtonLocalization
		{
			get { return "gui.btn.tobattle"; }
		}

		public override bool IsSuitable
		{
			get { return true; }
		}

		/// <summary>
		/// Relies on MissionIdForItemSearch set during Init, then switches to the mission's set and
		/// presents the battle menu only from that callback.
		/// </summary>
		public override void ButtonPressed()
		{
			var mission = MissionsStorage.Instance.GetMission( MissionIdForItemSearch );
			SetManager.Instance.ChangeSet( mission.SetId, delegate {
				MenuManager.Instance.Present<EnterTheBattleMenu>( m => { m.Init( mission, true ); }
					,MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed
					);
			} );
		}
	}
	
	private class NoItem_timeBoxes : NoItemInitializer
	{
		public override string ButtonLocalization
		{
			get { return "gui.menu.putitem.findItem"; }
		}

		public override bool IsSuitable
		{
			get
			{
				var isAvailable = TimeBoxes.Instance.IsFeatureAvailable;
				var canClaim    = TimeBoxes.Instance.CanClaim;
				return isAvailable && canClaim;
			}
		}

		public override void ButtonPressed()
		{
			MenuManager.Instance.Present<TimeBoxesMenu>( m => { m.Init(); }
				,MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed
				);
		}
	}
	
	public enum Mode
	{
		UnitUpgrade,
		Seller
	}

	[ SerializeField ] private TextV2				text;
	[ SerializeField ] private Transform[]			panels;
	[ SerializeField ] private Button[]				buttons;
	[ SerializeField ] private TextV2[]				textsInButtons;
	private NoItemInitializer[]						initializers;
}
