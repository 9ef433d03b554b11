using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{

	#region Functions
	private void DoHealingChallenge(string name)
	{
		suspend = true;
		
		GameObject panel;
		
		Vector2 coords = new Vector2(Screen.width/2, Screen.height/2-2*60);
		
		int timesHealed = 0;
		foreach(SavedHero sh in Paging.page.heroes)
		{
			if (sh.name == name)
			{
				timesHealed = sh.timesHealed;
				break;
			}
		}
		
		// Every healer hired at the stronghold gives one more click.
		List<string> healerTypes = new List<string>();
		healerTypes.Add("Nun");
		healerTypes.Add("Herbalist");
		healerTypes.Add("Healer");
		healerTypes.Add("Medic");
		healerTypes.Add("Druid");
		healerTypes.Add("Doctor");
		int healers = 0;
		foreach(SavedHero sh in Paging.page.serviceProviders)
		{
			if (healerTypes.Contains(sh.crime))
			{
				healers++;
			}
		}
		
		challengeClicksLeft = 1 + healers;
		challengeBestResult = 0;
		
		panel = PGUI.MakeGUISquarePanel(cam,coords+new Vector2(0,-142), "Healing " + name);
		priorityGui.Add(panel);
		
		TextMesh clickText = PGUI.MakeLabel("ClicksLeft", panel.transform.position + new Vector3(0,80,-0.1f), "Clicks Left " + challengeClicksLeft.ToString(), 1, 100, false);
		priorityGui.Add(clickText.gameObject);
		
		// A result of 1 is a recovery. There is one recovery among the twelve slots, plus one for
		// every stage the hero has already spent wounded.
		challengeResults = new int[12];
		int recoveries = Mathf.Clamp(1 + timesHealed, 1, 12);
		for (int i = 0; i < recoveries; i++)
		{
			int good = -1;
			while(good != 0)
			{
				int slot = Mathf.RoundToInt(UnityEngine.Random.Range(0,12));
				
				if (challengeResults[slot] == 0)
				{
					challengeResults[slot] = 1;
					good = 0;
				}
			}
		}
		
		coords = new Vector2(Screen.width/2-80+32, Screen.height/2-2*60-142-80+32);
		
		challengeButtons = new GameObject[12];
		
		for (int i = 0; i < 12; i++)
		{
			int x = 0;
			int y = 0;
			
			// Same 2-4-4-2 diamond as DoChallenge.
			if (i < 2)
			{
				x = 1+i;
			}
			else if (i >= 10)
			{
				x = i-9;
				y = 3;
			}
			else if (i >= 2 && i < 6)
			{
				x = i-2;
				y = 1;
			}
			else
			{
				x = i-6;
				y = 2;
			}
			
			Vector2 iconPos = new Vector2(x*32, y*32);
			
			challengeButtons[i] = PGUI.MakeGUIChallengeButton(cam, (coords + iconPos));
			tk2dUIItem uiIBtn = challengeButtons[i].GetComponent<tk2dUIItem>();
			uiIBtn.OnClickUIItem+= ButtonHandler_HealInjury;
			
			priorityGui.Add(challengeButtons[i]);
		}
	}
	
	void EndCombatTurn(int actorIndex)
	{
		// The actor is marked TurnOver and leaves the active roster for the finished one. The
		// round rolls over in UpdateCombatQueue once ActiveRoster is empty, and DetermineRange
		// clears TurnOver when the actor's next turn begins.
		if (CombatRoster.Contains(actorIndex))
		{
			AddCondition(actors[actorIndex], condition.TurnOver);
			if (ActiveRoster.Contains(actorIndex))
			{
				ActiveRoster.Remove(actorIndex);
				FinishedRoster.Add(actorIndex);
			}
		}
	}
	
	int extraElementalDamage(int def, magicType element, int extra = 0)
	{
		// Each element is weak to its two neighbours on this wheel.
		magicType[] wheel = new magicType[]{magicType.Lux, magicType.Max, magicType.Nix, magicType.Rex, magicType.Pox};
		int e = System.Array.IndexOf(wheel, element);
		
		// Arcus is on no side of the wheel.
		if (e < 0)
		{
			return extra;
		}
		
		List<itemEffect> powers = new List<itemEffect>();
		powers.AddRange(actors[def].weapon.effects);
		powers.AddRange(actors[def].armour.effects);
		powers.AddRange(actors[def].accessory.effects);
		
		// A soul skill counts as an alignment of 50 percent.
		if (actors[def].skills.Contains(skill.Luxsoul)) { powers.Add(new itemEffect(ItPow.Luxalign, 50)); }
		if (actors[def].skills.Contains(skill.Maxsoul)) { powers.Add(new itemEffect(ItPow.Maxalign, 50)); }
		if (actors[def].skills.Contains(skill.Nixsoul)) { powers.Add(new itemEffect(ItPow.Nixalign, 50)); }
		if (actors[def].skills.Contains(skill.Poxsoul)) { powers.Add(new itemEffect(ItPow.Poxalign, 50)); }
		if (actors[def].skills.Contains(skill.Rexsoul)) { powers.Add(new itemEffect(ItPow.Rexalign, 50)); }
		
		foreach(itemEffect i in powers)
		{
			int a = -1;
			switch(i.Power)
			{
				case ItPow.Luxalign: a = 0; break;
				case ItPow.Maxalign: a = 1; break;
				case ItPow.Nixalign: a = 2; break;
				case ItPow.Rexalign: a = 3; break;
				case ItPow.Poxalign: a = 4; break;
			}
			
			if (a < 0)
			{
				continue;
			}
			
			// The alignment's own element is reduced by the full percentage, and its two
			// neighbours deal half of it as extra damage.
			if (a == e)
			{
				extra -= i.magnitude;
			}
			else if ((a+1)%5 == e || (a+4)%5 == e)
			{
				extra += i.magnitude/2;
			}
		}
		
		return extra;
	}
	
	Point FindValidSpace(Point p, bool checkOffLimits = true)
	{
		// Tiles held by a named actor are taken. With checkOffLimits, the off-limits tiles and the
		// tiles reserved by walks under way are taken as well.
		bool[,] taken = new bool[160,160];
		bool[,] eventWalkable = new bool[160,160];
		
		foreach(actor a in actors)
		{
			if (!Gmath.StringIsEmpty(a.name))
			{
				taken[a.position.x, a.position.y] = true;
			}
		}
		
		if (checkOffLimits)
		{
			foreach(Point o in offLimits)
			{
				taken[o.x, o.y] = true;
			}
			foreach(Point o in tempOffLimit)
			{
				taken[o.x, o.y] = true;
			}
		}
		
		foreach(EventData ed in activeFile.eventsList)
		{
			if (ed.walkable)
			{
				eventWalkable[ed.position.x, ed.position.y] = true;
			}
			else
			{
				taken[ed.position.x, ed.position.y] = true;
			}
		}
		
		Point best = p;
		float shortestDistance = 1000000;
		
		for (int y = 0; y < 160; y++)
		{
			for (int x = 0; x < 160; x++)
			{
				int floor = activeFile.floorData[x, y];
				int solid = activeFile.solidData[x, y];
				
				// Floor 1 to 239 is ground, 240 and up is water. A solid tile only lets an actor
				// stand on it when it is an open door, frame 7 of a door row below 192, or when a
				// walkable event sits there.
				if (floor > 0 && floor < 240 && !taken[x, y] && (solid == 0 || (solid <= 192 && (solid-1)%8 == 7) || eventWalkable[x, y]))
				{
					Point tile = new Point(x, y);
					float distance = Gmath.Hyp(p, tile);
					if (distance < shortestDistance)
					{
						shortestDistance = distance;
						best = tile;
					}
				}
			}
		}
		
		return best;
	}
	
	public static Vector3 GetCoordsFromPoint(Point p, float z = 0)
	{
		// The isometric cell is 80 by 40, the inverse of the cursor conversion in
		// UpdateForMovement: x is (gx - gy) * 40 and y is (gx + gy) * 20. Depth falls as gx + gy
		// grows, so tiles further down the map draw in front, and z lifts a layer toward the
		// camera (walls and actors 10, helpers 20, condition effects 100).
		int iso = 40*(p.x-p.y);
		int yal = 20*(p.x+p.y);
		Vector3 r = new Vector3(iso, yal, 500-(p.x+p.y+z));
		return r;
	}
	
	void GetFeedbackText()
	{
		cursorFeedback.text = string.Empty;
		
		// In combat the party's cursor shows the distance to the hovered tile, truncated as the
		// reach checks truncate it.
		if (turnBase && whoseTurn <= 3 && !mapC.Equals(actors[whoseTurn].position))
		{
			cursorFeedback.text = ((int)Gmath.Hyp(mapC, actors[whoseTurn].position)).ToString();
		}
	}
	
	moveSet GetMoveSet(actor a)
	{
		List<Point> range = new List<Point>();
		List<float> cost = new List<float>();
		
		// Entangled actors move two tiles at most.
		int allowance = a.useMove;
		if (CheckCondition(a, condition.Entangle))
		{
			allowance = Mathf.Min(allowance, 2);
		}
		
		bool[,] seen = new bool[160,160];
		bool[,] blocked = new bool[160,160];
		bool[,] eventWalkable = new bool[160,160];
		
		foreach(Point o in offLimits)
		{
			blocked[o.x, o.y] = true;
		}
		
		foreach(EventData ed in activeFile.eventsList)
		{
			if (ed.walkable)
			{
				eventWalkable[ed.position.x, ed.position.y] = true;
			}
			else
			{
				blocked[ed.position.x, ed.position.y] = true;
			}
		}
		
		// Breadth-first from the actor's tile over the four neighbours, one point of movement a
		// step, so the list runs from the start (cost 0) outward and the tiles costing the whole
		// allowance form the rim that DetermineRange marks.
		range.Add(a.position);
		cost.Add(0f);
		seen[a.position.x, a.position.y] = true;
		
		for (int i = 0; i < range.Count; i++)
		{
			if (cost[i] >= allowance)
			{
				continue;
			}
			
			for (int d = 0; d < 4; d++)
			{
				int x = range[i].x;
				int y = range[i].y;
				switch(d)
				{
					case 0: x++; break;
					case 1: x--; break;
					case 2: y++; break;
					case 3: y--; break;
				}
				
				if (x < 0 || y < 0 || x > 159 || y > 159 || seen[x, y])
				{
					continue;
				}
				
				int floor = activeFile.floorData[x, y];
				int solid = activeFile.solidData[x, y];
				
				// Same ground test as FindValidSpace. Closed doors, walls, props, other actors
				// and unwalkable events stop the walk.
				if (floor > 0 && floor < 240 && !blocked[x, y] && (solid == 0 || (solid <= 192 && (solid-1)%8 == 7) || eventWalkable[x, y]))
				{
					seen[x, y] = true;
					range.Add(new Point(x, y));
					cost.Add(cost[i] + 1f);
				}
			}
		}
		
		return new moveSet(range, cost);
	}
	
	List<Point> GetPath(moveSet ms, Point p)
	{
		// The path runs from p back to the start, [p, ..., start], because ActionMove walks it
		// from the end. A p outside the set gives the start alone.
		List<Point> steps = new List<Point>();
		int index = ms.range.IndexOf(p);
		if (index < 0)
		{
			index = 0;
		}
		steps.Add(ms.range[index]);
		
		// Each step back goes to a neighbour that was reached one step earlier.
		while (ms.cost[index] > 0)
		{
			Point here = ms.range[index];
			for (int i = 0; i < ms.range.Count; i++)
			{
				if (ms.cost[i] < ms.cost[index] && Mathf.Abs(ms.range[i].x - here.x) + Mathf.Abs(ms.range[i].y - here.y) == 1)
				{
					index = i;
					break;
				}
			}
			steps.Add(ms.range[index]);
		}
		
		// goodPath holds the tiles to be walked, destination first, without the start. It is
		// empty when the actor stays put.
		goodPath = new List<Point>(steps);
		goodPath.RemoveAt(goodPath.Count - 1);
		
		return steps;
	}
	
	void HealActor(int actorIndex, int amount)
	{
		// Same display as slip healing: the amount in the healing colour, "Max" when the heal
		// fills the actor up, and nothing when the actor was already full.
		string cString = amount.ToString();
		if (actors[actorIndex].HP == actors[actorIndex].HPMax)
		{
			cString = string.Empty;
		}
		else
		{
			actors[actorIndex].HP = Mathf.Clamp(actors[actorIndex].HP + amount, 0, actors[actorIndex].HPMax);
			if (actors[actorIndex].HP == actors[actorIndex].HPMax)
			{
				cString = "Max";
			}
		}
		gaudio.PlaySFX(23);
		AddFloatingText(cString, actors[actorIndex].position, healingColor, 2, 1.5f);
	}
	
	#endregion

}
