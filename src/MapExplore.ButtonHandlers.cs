/*
 * Handles tk2d UI button clicks for the map scene: buying keys, leaving the area, opening doors
 * with or without keys, toggling stronghold panels, the challenge and healing click games,
 * smithing, and closing shop or message dialogs. Most handlers destroy every object in
 * priorityGui, replace the list, and reset priorityGuiSwitch, suspend and sometimes staticSuspend
 * so play resumes. The yes/no message handlers return the answer through priorityGuiSwitch.
 * Closing a stronghold shop or smithy writes the stash and qm slot contents back into Paging.page
 * by item name before destroying sip. The file also has helpers for line rasterizing, critical hit
 * rolls, base damage, condition checks and cutscene choice.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{

	public void ButtonHandler_BuyKey(tk2dUIItem u)
	{
		// The button's GameObject name must parse as an int, or int.Parse throws. The number picks
		// both the key type and the merch slot whose price is charged. For example, name "1" adds
		// a rare key and deducts merch[1].price. A value of 0, or anything other than 1 or 2, adds
		// a normal key, but it still indexes merch, so it must be a valid slot.
		int num = int.Parse(u.gameObject.name);
		switch(num)
		{
		default:
			{
				Paging.page.kNor++;
				break;
			}
		case 1:
			{
				Paging.page.kRar++;
				break;
			}
		case 2:
			{
				Paging.page.kPre++;
				break;
			}
		}
		gaudio.PlaySFX(8, 1f, 1f, 0.2f, 0f, 1);
		// This deducts money without checking the balance here. Affordability is kept by the loop
		// below, which disables any button the player can no longer pay for.
		Paging.page.Money -= shop.merch[num].price;
		// Re-checks all three shop slots against the new balance and skips slots with an empty
		// name. For example, with 120 money left and prices of 100 and 150, slot 0 stays white and
		// clickable, while slot 1 gets grey labels, hidden button text and a disabled tk2dUIItem.
		for(int i = 0; i<3; i++)
		{
			if(!Gmath.StringIsEmpty(shop.merch[i].name))
			{
				if(Paging.page.Money<shop.merch[i].price)
				{
					shop.merch[i].nameLabel.color = Color.grey;
					shop.merch[i].priceLabel.color = Color.grey;
					shop.merch[i].button.GetComponentInChildren<TextMesh>().renderer.enabled = false;
					shop.merch[i].button.GetComponent<tk2dUIItem>().enabled = false;
				}
				else
				{
					shop.merch[i].nameLabel.color = Color.white;
					shop.merch[i].priceLabel.color = Color.white;
					shop.merch[i].button.GetComponentInChildren<TextMesh>().renderer.enabled = true;
					shop.merch[i].button.GetComponent<tk2dUIItem>().enabled = true;
				}
			}
		}
	}

	public void ButtonHandler_LeaveArea(tk2dUIItem u)
	{
		// The party can leave only when PartyTogether is true. ready is cleared first so nothing
		// else acts while the exit runs.
		if(this.PartyTogether())
		{
			ready = false;
			foreach(GameObject thisGo in priorityGui)
			{
				GameObject.Destroy(thisGo.gameObject);
			}
			priorityGui = new List<GameObject>();
			// When the first actor is "Barrod", the scene is left at once. The code stops all
			// sounds, stores the first four actor names in Paging.page.party and loads MapEditor,
			// so it needs at least four actors. Any other lead actor goes through the ExitLevel
			// coroutine instead.
			if(actors[0].name == "Barrod")
			{
				gaudio.StopAllSounds();
				Paging.page.party = new string[]{actors[0].name, actors[1].name, actors[2].name, actors[3].name};
				Application.LoadLevel("MapEditor");
			}
			else
			{
				StartCoroutine(ExitLevel());
			}
		}
		else if(!isStronghold)
		{
			foreach(GameObject thisGo in priorityGui)
			{
				GameObject.Destroy(thisGo.gameObject);
			}
			priorityGui = new List<GameObject>();
			DoEventMessage(string.Empty, "You can\'t leave the area while your party is separated!");
		}
	}

	public void ButtonHandler_OpenDoor(tk2dUIItem u)
	{
		ready = false;
		// Marks the current tile mapC as an open door in specialData and removes its helper sprite
		// if one exists.
		activeFile.specialData[mapC.x,mapC.y] = OpenDoorVal;
		if(helperSprites[mapC.x,mapC.y] != null)
		{
			GameObject.Destroy(helperSprites[mapC.x,mapC.y].gameObject);
		}
		// Removes the first door-switch binding at this tile. The break right after Remove is
		// needed because changing a List inside its own foreach would throw on the next step.
		foreach(EventBinding eb in activeFile.doorSwitchList)
		{
			if(eb.position.x == mapC.x && eb.position.y == mapC.y)
			{
				activeFile.doorSwitchList.Remove(eb);
				break;
			}
		}
		StartCoroutine(OpenDoor());
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
	}

	public void ButtonHandler_OpenDoorKNor(tk2dUIItem u)
	{
		// This key version spends a normal key. With the Jimmy skill, the acting actor gets 500
		// money back. It needs helperSprites at mapC to be non-null, and it leaves doorSwitchList
		// unchanged.
		ready = false;
		Paging.page.kNor--;
		if(actors[whoseTurn].skills.Contains(skill.Jimmy))
		{
			AddMoney(500);
		}
		gaudio.PlaySFX(8, 1f, 1f, 0f, 0f, 1);
		activeFile.specialData[mapC.x,mapC.y] = OpenDoorVal;
		GameObject.Destroy(helperSprites[mapC.x,mapC.y].gameObject);
		StartCoroutine(OpenDoor());
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
	}

	public void ButtonHandler_OpenDoorKRar(tk2dUIItem u)
	{
		ready = false;
		// Spends a rare key. With Jimmy, one normal key is returned, which is one tier lower.
		Paging.page.kRar--;
		if(actors[whoseTurn].skills.Contains(skill.Jimmy))
		{
			AddKey(key.Normal, 1);
		}
		gaudio.PlaySFX(8, 1f, 1f, 0f, 0f, 1);
		activeFile.specialData[mapC.x,mapC.y] = OpenDoorVal;
		GameObject.Destroy(helperSprites[mapC.x,mapC.y].gameObject);
		StartCoroutine(OpenDoor());
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
	}

	public void ButtonHandler_OpenDoorKPre(tk2dUIItem u)
	{
		ready = false;
		// Spends a premium key. With Jimmy, one rare key is returned.
		Paging.page.kPre--;
		if(actors[whoseTurn].skills.Contains(skill.Jimmy))
		{
			AddKey(key.Rare, 1);
		}
		gaudio.PlaySFX(8, 1f, 1f, 0f, 0f, 1);
		activeFile.specialData[mapC.x,mapC.y] = OpenDoorVal;
		GameObject.Destroy(helperSprites[mapC.x,mapC.y].gameObject);
		StartCoroutine(OpenDoor());
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
	}

	public void ButtonHandler_Cancel(tk2dUIItem u)
	{
		// Closes the prompt with no answer: priorityGuiSwitch goes back to null and suspend is
		// cleared. Unlike EventMessageOkay, it leaves staticSuspend untouched.
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
		priorityGuiSwitch = null;
		suspend = false;
	}

	public void ButtonHandler_CallParty(tk2dUIItem u)
	{
		// Only sets summonCountdown to 0.25 and plays a sound. The call does not happen here.
		summonCountdown = 0.25f;
		gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
	}

	public void ButtonHandler_SearchPing(tk2dUIItem u)
	{
		SearchPing();
	}

	public void ButtonHandler_ToggleBase(tk2dUIItem u)
	{
		gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
		// flag is the inverse of baseManage. While the management panel is open, the follow,
		// skill, search and exit icons are hidden and cannot be clicked; closing the panel
		// restores them.
		this.baseManage = !this.baseManage;
		bool flag = !this.baseManage;
		if(this.baseManage)
		{
			this.OpenStrongholdManagement();
		}
		else
		{
			this.CloseStrongholdManagement();
		}
		this.followIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.followIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.followIcon.GetComponent<tk2dButton>().enabled = flag;
		this.skillIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.skillIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.skillIcon.GetComponent<tk2dButton>().enabled = flag;
		this.searchIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.searchIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.searchIcon.GetComponent<tk2dButton>().enabled = flag;
		this.exitIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.exitIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.exitIcon.GetComponent<tk2dButton>().enabled = flag;
	}

	public void ButtonHandler_ToggleFollow(tk2dUIItem u)
	{
		this.follow = !this.follow;
		gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
	}

	public void ButtonHandler_ToggleItems(tk2dUIItem u)
	{
		gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
		// Works the same way as ToggleBase but hides the call icon instead of the follow icon. The
		// exitIcon lines are wrapped in try/catch because exitIcon can be null until BarrodPerks
		// creates it, and the toggle should still finish.
		this.inventoryManage = !this.inventoryManage;
		bool flag = !this.inventoryManage;
		if(this.inventoryManage)
		{
			this.OpenStrongholdInventory();
		}
		else
		{
			this.CloseStrongholdInventory();
		}
		this.callIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.callIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.callIcon.GetComponent<tk2dButton>().enabled = flag;
		this.skillIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.skillIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.skillIcon.GetComponent<tk2dButton>().enabled = flag;
		this.searchIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
		this.searchIcon.GetComponent<tk2dUIItem>().enabled = flag;
		this.searchIcon.GetComponent<tk2dButton>().enabled = flag;
		try
		{
			this.exitIcon.GetComponent<tk2dSprite>().renderer.enabled = flag;
			this.exitIcon.GetComponent<tk2dUIItem>().enabled = flag;
			this.exitIcon.GetComponent<tk2dButton>().enabled = flag;
		}
		catch
		{
		}
	}

	public void ButtonHandler_ToggleSkill(tk2dUIItem u)
	{
		this.showSkills = !this.showSkills;
		gaudio.PlaySFX(2, 1f, 1f, 0.3f, 0f, 1);
	}

	public void ButtonHandler_ChallengeIDSelf(tk2dUIItem u)
	{
		// The clicked button's position in challengeButtons gives the index of its hidden result.
		// Its button components are destroyed so it cannot be clicked again. The result is shown
		// as sprite 112 minus the result, so a result of 3 shows sprite 109.
		int num = System.Array.IndexOf<GameObject>(challengeButtons, u.gameObject);
		tk2dSprite component = u.gameObject.GetComponent<tk2dSprite>();
		GameObject.Destroy(u.GetComponent<tk2dButton>());
		GameObject.Destroy(u.GetComponent<tk2dUIItem>());
		component.SetSprite(112-challengeResults[num]);
		// Results 0, 1 and 3 each play their own sound mix, and any other result plays the default
		// actorOffset sound.
		switch(challengeResults[num])
		{
		default:
			gaudio.PlaySFX(actorOffset, 1f, 1f, 0f, 0f, 1);
			break;
		case 0:
			gaudio.PlaySFX(11, 1f, 1f, 0f, 0f, 1);
			break;
		case 1:
			gaudio.PlaySFX(actorOffset, 0.6f, 0.8f, 0f, 0f, 1);
			gaudio.PlaySFX(11, 0.6f, 1.2f, 0f, 0f, 1);
			break;
		case 3:
			gaudio.PlaySFX(actorOffset, 1f, 1.3f, 0f, 0f, 1);
			break;
		}
		activeEffects.Add(effects.spawnEffect(2, component.transform.position + new Vector3(0f, -12f, 0.8f), false, true));
		challengeClicksLeft--;
		foreach(GameObject go in priorityGui)
		{
			if(go.name == "ClicksLeft")
			{
				go.GetComponent<TextMesh>().text = "Clicks Left " + challengeClicksLeft;
			}
			// BRI is the best-result indicator. Its current value is read back from the sprite id
			// as 112 minus spriteId. With trade.Up a higher result wins; otherwise a lower one
			// does. For example, with Up, a BRI on sprite 111 (result 1) and a new result of 2,
			// the sprite changes to 110 and challengeBestResult becomes 2.
			if(go.name == "BRI")
			{
				int num2 = 112-go.GetComponent<tk2dSprite>().spriteId;
				int num3 = challengeResults[num];
				tk2dSprite sprite = go.GetComponent<tk2dSprite>();
				if(challengeTrade == trade.Up)
				{
					if(num3>num2)
					{
						sprite.SetSprite(112-num3);
						challengeBestResult = num3;
					}
				}
				else if(num3<num2)
				{
					sprite.SetSprite(112-num3);
					challengeBestResult = num3;
				}
			}
		}
		// This only matches on the first click, while the Cancel button still exists. Cancel is
		// replaced by a "Best Result" label and a BRI seeded with this click's result, and later
		// clicks update that BRI in the loop above. The break after Remove keeps the foreach from
		// continuing over a changed list.
		foreach(GameObject go in priorityGui)
		{
			if(go.name == "Cancel")
			{
				TextMesh ChallengeBestLabel = PGUI.MakeLabel("BRL", go.transform.position + new Vector3(0f, -16f, 0f), "Best Result", 1, 100, false, TextAnchor.LowerCenter);
				priorityGui.Add(ChallengeBestLabel.gameObject);
				tk2dSprite ChallengeBestIndicator = sprite.MakeSprite("BRI", go.transform.position + new Vector3(0f, 0f, 0f), 7, 112-challengeResults[num], Color.white, 1f);
				priorityGui.Add(ChallengeBestIndicator.gameObject);
				challengeBestResult = challengeResults[num];
				GameObject.Destroy(go.gameObject);
				priorityGui.Remove(go);
				break;
			}
		}
		// The challenge ends when the best possible result appears (3 when trading up, 0 when
		// trading down) or when no clicks remain. triggerChallengeEnd is only set here and is
		// acted on elsewhere.
		if((challengeTrade == trade.Up && challengeResults[num] == 3) || ((challengeTrade == trade.Down && (challengeResults[num] == 0)) || challengeClicksLeft == 0))
		{
			triggerChallengeEnd = true;
		}
	}

	public void ButtonHandler_EventMessageOkay(tk2dUIItem u)
	{
		
		// Unlike Cancel, this also clears staticSuspend.
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
		priorityGuiSwitch = null;
		suspend = false;
		staticSuspend = false;
	}

	public void ButtonHandler_EventCloseShop(tk2dUIItem u)
	{
		// Moves the item details panel to z -100 and clears its text before the shop GUI is
		// destroyed.
		IDP.panel.transform.position = new Vector3(IDP.panel.transform.position.x, IDP.panel.transform.position.y, -100f);
		IDP.details.text = string.Empty;
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		if(isStronghold && sip != null)
		{
			// Saves each stash slot by item name, and saves an empty string for a null slot or an
			// unnamed item.
			for(int i = 0; i<Paging.page.stash.Length; i++)
			{
				if(stash[i] == null || Gmath.StringIsEmpty(stash[i].thisItem.name))
				{
					Paging.page.stash[i] = string.Empty;
				}
				else
				{
					Paging.page.stash[i] = stash[i].thisItem.name;
				}
			}
			bool flag = false;
			// qm slots are saved only if at least one service provider has the crime Denmother,
			// Barkeep or Provisioner.
			foreach(SavedHero shero in Paging.page.serviceProviders)
			{
				if(shero.crime == "Denmother" || shero.crime == "Barkeep" || shero.crime == "Provisioner")
				{
					flag = true;
				}
			}
			if(flag)
			{
				for(int i = 0; i<Paging.page.qm.Length; i++)
				{
					if(qm[i] == null || Gmath.StringIsEmpty(qm[i].thisItem.name))
					{
						Paging.page.qm[i] = string.Empty;
					}
					else
					{
						Paging.page.qm[i] = qm[i].thisItem.name;
					}
				}
			}
			GameObject.Destroy(sip.gameObject);
		}
		priorityGui = new List<GameObject>();
		priorityGuiSwitch = null;
		suspend = false;
	}

	public void ButtonHandler_EventMessageTrue(tk2dUIItem u)
	{
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
		// Ends a yes/no prompt with true, which callers read from priorityGuiSwitch.
		priorityGuiSwitch = true;
		suspend = false;
		staticSuspend = false;
	}

	public void ButtonHandler_EventMessageFalse(tk2dUIItem u)
	{
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		priorityGui = new List<GameObject>();
		// Ends a yes/no prompt with false.
		priorityGuiSwitch = false;
		suspend = false;
		staticSuspend = false;
	}

	public void ButtonHandler_ExperienceNext(tk2dUIItem u)
	{
		Debug.Log("Experience Next");
	}

	public void ButtonHandler_RefundPoints(tk2dUIItem u)
	{
		Debug.Log("RefundPoints");
	}

	public void ButtonHandler_ClickStat(tk2dUIItem u)
	{
		Debug.Log("ClickStat");
	}

	public void ButtonHandler_PrioritizeService(tk2dUIItem u)
	{
		// The clicked panel's index in servicePanels picks the service name. The list is capped at
		// 16 entries, and the same service can be added more than once. UpdateServicesList then
		// redraws the list.
		string str = this.services[System.Array.IndexOf<GameObject>(this.servicePanels, u.gameObject)];
		Debug.Log("Clicked on " + str);
		if(this.selectedServices.Count<16)
		{
			this.selectedServices.Add(str);
		}
		gaudio.PlaySFX(4, 1f, 1f, 0.2f, 0f, 1);
		this.UpdateServicesList();
	}

	public void ButtonHandler_CancelService(tk2dUIItem u)
	{
		// The panel index is used directly as the index into selectedServices, so
		// selectedServicePanels must stay in the same order as that list.
		int index = System.Array.IndexOf<GameObject>(this.selectedServicePanels, u.gameObject);
		string str = this.selectedServices[index];
		Debug.Log("Clicked on " + str);
		this.selectedServices.RemoveAt(index);
		gaudio.PlaySFX(4, 1f, 1f, 0.2f, 0f, 1);
		this.UpdateServicesList();
	}

	/// <summary>
	/// Each healing tile shows sprite 113 plus its result. A result of 0 costs one click. Any other
	/// result sets clicks to 0 and ends healing at once. For example, with 3 clicks and results 0,
	/// 0, 2, the clicks left go 2, 1, then 0. challengeBestResult holds the most recent result, not
	/// the best one.
	/// </summary>
	public void ButtonHandler_HealInjury(tk2dUIItem u)
	{
		int num = System.Array.IndexOf<GameObject>(challengeButtons, u.gameObject);
		tk2dSprite component = u.gameObject.GetComponent<tk2dSprite>();
		GameObject.Destroy(u.GetComponent<tk2dButton>());
		GameObject.Destroy(u.GetComponent<tk2dUIItem>());
		component.SetSprite(113+challengeResults[num]);
		switch(challengeResults[num])
		{
		case 0:
			gaudio.PlaySFX(11, 1f, 1f, 0f, 0f, 1);
			break;
		case 1:
			gaudio.PlaySFX(actorOffset, 0.6f, 0.8f, 0f, 0f, 1);
			break;
		}
		challengeBestResult = challengeResults[num];
		activeEffects.Add(effects.spawnEffect(2, component.transform.position + new Vector3(0f, -12f, 0.8f), false, true));
		if(challengeBestResult == 0)
		{
			challengeClicksLeft--;
		}
		else
		{
			challengeClicksLeft = 0;
		}
		foreach(GameObject go in priorityGui)
		{
			if(go.name == "ClicksLeft")
			{
				go.GetComponent<TextMesh>().text = "Clicks Left " + challengeClicksLeft;
			}
		}
		if(challengeClicksLeft == 0)
		{
			triggerHealingEnd = true;
		}
	}

	public void ButtonHandler_TryCombine(tk2dUIItem u)
	{
		// A white CombineButton means combining is allowed; any other colour fails right away.
		if(this.CombineButton.color == Color.white)
		{
			// Combining needs an empty hand, meaning the floating item has no name. A recipe
			// matches when its inputs are in the two smith slots in either order. The first
			// matching recipe clears both slots to blank items with sprite 224 and puts its output
			// in the hand.
			if(ItemFloatingScript.thisItem.name == string.Empty)
			{
				bool flag = false;
				foreach(SmithRecipe recip in LookupScript.recipes)
				{
					if((this.smith[0].thisItem.name == recip.input1 && this.smith[1].thisItem.name == recip.input2) ||
					   (this.smith[1].thisItem.name == recip.input1 && this.smith[0].thisItem.name == recip.input2))
					{
						flag = true;
						this.smith[0].thisItem = new item();
						this.smith[0].thisSprite.SetSprite(224);
						this.smith[1].thisItem = new item();
						this.smith[1].thisSprite.SetSprite(224);
						ItemFloatingScript.thisItem = GetItem(recip.output);
						ItemFloatingScript.thisSprite.SetSprite(GetItem(recip.output).index);
						gaudio.PlaySFX(43, 0.3f, 1f, 0.2f, 0f, 1);
						break;
					}
				}
				if(!flag)
				{
					gaudio.PlaySFX(43, 0.3f, 0.7f, 0.2f, 0f, 1);
					AddFloatingText("Unsuccessful", actors[whoseTurn].position, Color.white, 1, 1f, -20, false);
				}
			}
			else
			{
				AddFloatingText("Hands Full!", actors[whoseTurn].position, Color.white, 1, 1f, -20, false);
			}
		}
		else
		{
			gaudio.PlaySFX(43, 0.3f, 0.7f, 0.2f, 0f, 1);
			AddFloatingText("Unsuccessful", actors[whoseTurn].position, Color.white, 1, 1f, -20, false);
		}
	}

	public void ButtonHandler_FinishedSmithing(tk2dUIItem u)
	{
		// This is wrapped in try/catch so a missing details panel does not stop the smithy from
		// closing.
		try
		{
			IDP.panel.transform.position = new Vector3(IDP.panel.transform.position.x, IDP.panel.transform.position.y, -100f);
			IDP.details.text = string.Empty;
		}
		catch
		{
			
		}
		// Items still in either smith slot are dropped at the first actor's position, so they are
		// not lost when the GUI is destroyed.
		for(int i = 0; i<2; i++)
		{
			if(!Gmath.StringIsEmpty(this.smith[i].thisItem.name))
			{
				DropItem(this.smith[i].thisItem, actors[0].position);
			}
		}
		foreach(GameObject thisGo in priorityGui)
		{
			GameObject.Destroy(thisGo.gameObject);
		}
		if(isStronghold && sip != null)
		{
			for(int i = 0; i<Paging.page.stash.Length; i++)
			{
				if(stash[i] == null || Gmath.StringIsEmpty(stash[i].thisItem.name))
				{
					Paging.page.stash[i] = string.Empty;
				}
				else
				{
					Paging.page.stash[i] = stash[i].thisItem.name;
				}
			}
			bool flag = false;
			foreach(SavedHero shero in Paging.page.serviceProviders)
			{
				if(shero.crime == "Denmother" || shero.crime == "Barkeep" || shero.crime == "Provisioner")
				{
					flag = true;
				}
			}
			if(flag)
			{
				for(int i = 0; i<Paging.page.qm.Length; i++)
				{
					if(qm[i] == null || Gmath.StringIsEmpty(qm[i].thisItem.name))
					{
						Paging.page.qm[i] = string.Empty;
					}
					else
					{
						Paging.page.qm[i] = qm[i].thisItem.name;
					}
				}
			}
			GameObject.Destroy(sip.gameObject);
		}
		priorityGui = new List<GameObject>();
		priorityGuiSwitch = null;
		suspend = false;
	}

	List<Point> BresenhamLine(Point p0, Point p1)
	{
		return BresenhamLine(p0.x, p0.y, p1.x, p1.y);
	}

	/// <summary>
	/// Bresenham line: steep lines swap x and y so the loop always steps along the longer axis, and
	/// the endpoints are swapped so that axis increases. Both endpoints are included, and the list
	/// may run from p1 to p0. The error grows by the minor-axis delta, and the minor coordinate
	/// steps when twice the error reaches the major delta. For example, (0,0) to (3,1) gives (0,0),
	/// (1,0), (2,1), (3,1). Equal endpoints give a single point.
	/// </summary>
	List<Point> BresenhamLine(int x0, int y0, int x1, int y1)
	{
		List<Point> list = new List<Point>();
		bool flag = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
		if(flag)
		{
			Swap(ref x0, ref y0);
			Swap(ref x1, ref y1);
		}
		if(x0 > x1)
		{
			Swap(ref x0, ref x1);
			Swap(ref y0, ref y1);
		}
		int num = x1 - x0;
		int num2 = Mathf.Abs(y1 - y0);
		int num3 = 0;
		int num6;
		if(y0 < y1)
		{
			num6 = 1;
		}
		else
		{
			num6 = -1;
		}
		int num4 = y0;
		for(int i = x0; i <= x1; i++)
		{
			if(flag)
			{
				list.Add(new Point(num4, i));
			}
			else
			{
				list.Add(new Point(i, num4));
			}
			num3 += num2;
			if(2 * num3 >= num)
			{
				num4 += num6;
				num3 -= num;
			}
		}
		return list;
	}

	void BarrodPerks()
	{
		// Creates the exit button only once, placed 36 units above the previous icon for each
		// iconstack step. Its text is removed, it shows sprite 187, it is wired to
		// ButtonHandler_LeaveArea, and it is parented to the camera so it follows the view.
		if(exitIcon == null)
		{
			gaudio.PlaySFX(actorOffset, 0.4f, 1.4f, 0f, -1f, 1);
			exitIcon = PGUI.MakeGUIFollowButton(cam, new Vector2(24f, 52f+(36f*iconstack)));
			GameObject.Destroy(exitIcon.GetComponent<TextMesh>());
			exitIcon.GetComponent<tk2dSprite>().SetSprite(187);
			tk2dUIItem item = exitIcon.GetComponent<tk2dUIItem>();
			item.OnClickUIItem += ButtonHandler_LeaveArea;
			exitIcon.transform.parent = cam.transform;
		}
	}

	int CalculateBaseDamage(int i)
	{
		// Level divided by 4 is truncated and used twice: it raises the RollDice argument and is
		// added as a flat bonus. For example, level 9 gives RollDice(actorOffset + 2) + 2.
		return (RollDice(actorOffset + (int)(actors[i].level / 4f))) + (int)(actors[i].level / 4f);
	}

	void CaptureScreenshot()
	{
		// Writes GOS.png into a Temp folder one directory above Application.dataPath.
		Application.CaptureScreenshot(Application.dataPath + "/../Temp/GOS.png");
	}

	bool CheckCondition(actor a, condition c)
	{
		// Returns true if any of the actor's conditions equals c.
		bool flag = false;
		foreach(PersonalCondition pco in a.conditions)
		{
			if(pco.thisCondition == c)
			{
				flag = true;
				break;
			}
		}
		return flag;
	}

	int CheckForCriticalHit(int perp)
	{
		// Adds up the Threat and Critical effect magnitudes from weapon, armour and accessory,
		// plus bonuses from skills. Threat is clamped to 0–100 and used as a percent chance, since
		// Random.Range(0, 100) returns 0–99: 100 always crits and 0 never does. On a crit, the
		// summed crit value is returned; otherwise 0. For example, weapon threat 5 plus Vicious
		// gives a 25% chance.
		int threat = 0;
		int crit = 0;
		foreach(itemEffect effect in actors[perp].weapon.effects)
		{
			if(effect.Power == ItPow.Threat)
			{
				threat += effect.magnitude;
			}
			if(effect.Power == ItPow.Critical)
			{
				crit += effect.magnitude;
			}
		}
		foreach(itemEffect effect in actors[perp].armour.effects)
		{
			if(effect.Power == ItPow.Threat)
			{
				threat += effect.magnitude;
			}
			if(effect.Power == ItPow.Critical)
			{
				crit += effect.magnitude;
			}
		}
		foreach(itemEffect effect in actors[perp].accessory.effects)
		{
			if(effect.Power == ItPow.Threat)
			{
				threat += effect.magnitude;
			}
			if(effect.Power == ItPow.Critical)
			{
				crit += effect.magnitude;
			}
		}
		if(actors[perp].skills.Contains(skill.Dangerous))
		{
			threat += 10;
			crit += 100;
		}
		if(actors[perp].skills.Contains(skill.Heartless))
		{
			crit += 100;
		}
		if(actors[perp].skills.Contains(skill.Opportunist))
		{
			threat += 10;
		}
		if(actors[perp].skills.Contains(skill.Vicious))
		{
			threat += 20;
		}
		threat = Mathf.Clamp(threat, 0, 100);
		bool roll = UnityEngine.Random.Range(0, 100) < threat;
		if(roll)
		{
			return crit;
		}
		else
		{
			return 0;
		}
	}

	cutscene CheckForCutscene()
	{
		// At most one level name matches, so only one branch sets cut. Sheltered Burrow and The
		// March Marina give their cutscenes only when the area is secured and the named follow-up
		// location is not yet in locationState.
		cutscene cut = cutscene.None;
		bool locationFound = false;
		if(LevelToLoad == "The Stocks of Lukatt")
		{
			cut = cutscene.FirstEscape;
		}
		if(LevelToLoad == "Sheltered Burrow")
		{
			if(this.areaSecured)
			{
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.name == "The Pious Pit")
					{
						locationFound = true;
					}
				}
				if(!locationFound)
				{
					cut = cutscene.NextMorning;
				}
			}
		}
		if(LevelToLoad == "The March Marina")
		{
			if(this.areaSecured)
			{
				foreach(LocationPagingData lpd in Paging.page.locationState)
				{
					if(lpd.name == "Knightwood Copse")
					{
						locationFound = true;
					}
				}
				if(!locationFound)
				{
					cut = cutscene.MarchMarina;
				}
			}
		}
		return cut;
	}
}
