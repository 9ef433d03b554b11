/*
 * Shows a shop item's details in MapExplore's shared item detail panel on hover and hides the
 * panel on exit; clicks do nothing. The panel code mirrors ItemSlotScript but sets the panel's z
 * to 20 rather than 10. Nothing here assigns the sprite from thisItem.
 */
using UnityEngine;

public class ShopSlotScript : MonoBehaviour {

	public tk2dSprite thisSprite;
	public itemSlot slot;
	public item thisItem = new item();
	public bool accessible = true;
	
	void Awake()
	{
		thisSprite = GetComponent<tk2dSprite>();
		item i = new item();
		thisItem = i;
	}

	void OnMouseDown()
	{
	}

	void OnMouseOver()
	{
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

	void UpdateItemDetailPanel()
	{
		
		// Items with an empty name leave the panel untouched.
		if(thisItem.name != string.Empty)
		{
            MapExplore.IDP.panel.transform.position = new Vector3(MapExplore.IDP.panel.transform.position.x, MapExplore.IDP.panel.transform.position.y, 20);
			
			MapExplore.IDP.title.text = thisItem.name; 
			MapExplore.IDP.icon.SetSprite(thisSprite.spriteId);
			
			string details = thisItem.slot.ToString() + "\n";
			// Amounts starts with a blank line so its rows line up below the slot line in details.
			string amounts = "\n";
			
			foreach(itemEffect e in thisItem.effects)
			{
				if(e.Power != eItemEffect.None)
				{
					details = details+e.Power.ToString()+"\n";
					// Non-positive magnitudes still add an empty amounts row to keep both columns
					// aligned.
					if(e.magnitude>0)
						amounts = amounts+e.magnitude.ToString()+"\n";
					else amounts += "\n";
				}
			}
			
			MapExplore.IDP.details.text = details;
			MapExplore.IDP.amounts.text = amounts;
		}
	}
}
