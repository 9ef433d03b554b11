/*
 * Drives one inventory or equipment slot that trades items with the cursor-held item in
 * ItemFloatingScript's static fields. A click swaps slot and cursor contents. A mouse release over
 * a slot other than the one the drag started from swaps again, so click, drag and release moves an
 * item. Swaps are gated by accessible, MapExplore.staticSuspend and a slot-type check, and each
 * one sets MapExplore.updateEquipment. Hovering fills MapExplore's shared item detail panel, and
 * when MapExplore.consumeThisItem is set the hovered slot is emptied.
 */
using UnityEngine;

public class ItemSlotScript : MonoBehaviour {

	public tk2dSprite thisSprite;
	public itemSlot slot;
	public item thisItem = new item();
	public bool accessible = true;

	void Awake()
	{
		thisSprite = GetComponent<tk2dSprite>();
		item i = new item();
		thisItem = i;
		SetIcon();
	}

	void OnMouseDown()
	{

		if(accessible && !MapExplore.staticSuspend)
		{
			// A swap is allowed when the carried item has index 224, this is a Potion slot, or the
			// carried item's slot type equals this slot's type.
			if(ItemFloatingScript.thisItem.index==224 || slot==itemSlot.Potion || ItemFloatingScript.thisItem.slot==slot)
			{	
				Swap(ref thisItem, ref ItemFloatingScript.thisItem);
				ItemFloatingScript.thisSprite.SetSprite(ItemFloatingScript.thisItem.index);
				// Recording the origin lets OnMouseOver ignore a release over this same slot,
				// which has already swapped on mouse down.
				ItemFloatingScript.cameFrom = gameObject;

				MapExplore.gaudio.PlaySFX((int) SoundEffects.Click, 0.2f, 1.8f, 0,0,1);
				MapExplore.updateEquipment = true;
				SetIcon();
			}
		}

		UpdateItemDetailPanel();
    }

	void OnMouseOver()
	{
		// Completes a drag: the button was released over this slot while a pickup origin exists.
		if(ItemFloatingScript.cameFrom!=null && accessible && !MapExplore.staticSuspend && Input.GetMouseButtonUp(0))
		{


			if(!ItemFloatingScript.cameFrom.Equals(gameObject)){
				if(ItemFloatingScript.thisItem.index==224 || slot==itemSlot.Potion || ItemFloatingScript.thisItem.slot==slot)
				{	
					Swap(ref thisItem, ref ItemFloatingScript.thisItem);
					ItemFloatingScript.thisSprite.SetSprite(ItemFloatingScript.thisItem.index);
                    
                    MapExplore.gaudio.PlaySFX((int)SoundEffects.Click, 0.2f, 1.2f, 0, 0, 1);
					MapExplore.updateEquipment = true;
					SetIcon();
				}
			}
		}
		
		// Runs every frame the mouse is over the slot, so selectedItem always follows the hovered
		// slot.
		MapExplore.selectedItem = thisItem;
        
        if (MapExplore.consumeThisItem) {

			// Consumption empties this slot with a fresh item, shows sprite 224 and hides the
			// detail panel.
			thisItem = new item();
			thisSprite.SetSprite(224);
			MapExplore.IDP.panel.transform.position = new Vector3(MapExplore.IDP.panel.transform.position.x, MapExplore.IDP.panel.transform.position.y, -100);
			MapExplore.IDP.details.text = string.Empty;

			MapExplore.consumeThisItem = false;
			MapExplore.updateEquipment = true;
		}
	}

	void OnMouseEnter()
	{
		UpdateItemDetailPanel();
    }
    
    void OnMouseExit()
	{
		MapExplore.IDP.panel.transform.position = new Vector3(MapExplore.IDP.panel.transform.position.x, MapExplore.IDP.panel.transform.position.y, -100);
		MapExplore.IDP.details.text = string.Empty;
	}

	public void SetItem(item i)
	{
		thisItem = i;
		SetIcon();
	}

	void Swap<T>(ref T a, ref T b) 
	{ 
		T c = a; 
		a = b; 
		b = c; 
	}
        
    void SetIcon()
    {
        // With index 224, Weapon, Armour and Accessory slots show sprites 94, 95 and 96. Every
        // other slot type uses the item's own index.
        if (thisItem.index == 224)
        {
            switch (slot)
            {
                case (itemSlot.Weapon):
                    thisSprite.SetSprite(94);
                    break;
                case (itemSlot.Armour):
                    thisSprite.SetSprite(95);
                    break;
                case (itemSlot.Accessory):
                    thisSprite.SetSprite(96);
                    break;
                default:
                    thisSprite.SetSprite(thisItem.index);
                    break;
            }
        } else thisSprite.SetSprite(thisItem.index);
    }

    private void UpdateItemDetailPanel()
    {

        // Nameless items leave the panel as it is. Only the panel's z is toggled: 10 here shows
        // it, and -100 hides it.
        if (thisItem.name != string.Empty)
        {
            MapExplore.IDP.panel.transform.position = new Vector3(MapExplore.IDP.panel.transform.position.x, MapExplore.IDP.panel.transform.position.y, 10);

            MapExplore.IDP.title.text = thisItem.name;
            MapExplore.IDP.icon.SetSprite(thisSprite.spriteId);

            string details = thisItem.slot.ToString() + "\n";
            // Amounts starts with a blank line so each row lines up with the effect rows, which
            // follow the slot line in details.
            string amounts = "\n";

            foreach (itemEffect e in thisItem.effects)
            {
                if (e.Power != eItemEffect.None)
                {
                    details = details + e.Power.ToString() + "\n";
                    // A non-positive magnitude still adds an empty row to keep alignment. For
                    // example, effects (A, 5), (None, 3) and (B, 0) on a weapon give details
                    // "Weapon\nA\nB\n" and amounts "\n5\n\n".
                    if (e.magnitude > 0)
                    {
                        amounts = amounts + e.magnitude.ToString() + "\n";
                    }
                    else
                    {
                        amounts += "\n";
                    }
                }
            }

            MapExplore.IDP.details.text = details;
            MapExplore.IDP.amounts.text = amounts;
        }
    }
}
