/*
 * Carries out three turn actions as coroutines on the shared map state: hesitating, walking an
 * actor to a tile, and a magic surge from one actor against another. Move and Surge take a
 * reckless flag. When it is set, CheckRisk gates the action, and a failed check in combat gives
 * the current actor Fumble and ends the turn. A successful reckless action in combat adds to the
 * actor's risk. Below 1 the head of ActiveRoster is moved to its back; at 1 the Daredevil branch
 * grants Defense, XP and skill effects and ends the turn. Each action then sets ready, reads
 * whoseTurn from the head of ActiveRoster and calls ProcessCannibalism, and these coroutines share
 * actors, whoseTurn, ActiveRoster, CombatRoster, offLimits and ready with the rest of MapExplore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class MapExplore : MonoBehaviour
{
    #region Action Handlers
    /// <summary>
    /// Gives the actor the Hesitant condition and, after a short pause, ends the turn at the head
    /// of ActiveRoster without moving or acting.
    /// </summary>
    private IEnumerator ActionHesitate(actor a)
    {
        // The combat mode is captured before the first yield, so the checks after the pause use
        // the mode the action started in, even if turnBase changes meanwhile.
        bool inCombat = turnBase;
        panelCursor.color = Color.clear;
        cursorFeedback.text = string.Empty;

        AddCondition(a, condition.Hesitant);

        // The "..." popup is shown only when status text updates are turned off in the config.
        if (!Paging.cfg.textStatusUpdate)
        {
            AddFloatingText("...", a.position, Color.white, 2, 1.5f);
        }

        yield return new WaitForSeconds(0.3f);

        // ProcessSlip runs before the turn is ended, and EndCombatTurn is guarded because an empty
        // roster has no head to pass.
        ProcessSlip();

        if (ActiveRoster.Count > 0)
        {
            EndCombatTurn(ActiveRoster[0]);
        }

        // Control is handed back only if this actor still holds the turn, or if the action started
        // in combat.
        if (a.Equals(actors[whoseTurn]) || inCombat == true)
        {
            ready = true;
        }

        // whoseTurn is read from the roster head only after the turn-ending calls, so it picks up
        // whichever head those calls leave.
        if (ActiveRoster.Count > 0)
        {
            whoseTurn = ActiveRoster[0];
        }

        ProcessCannibalism();
    }

    /// <summary>
    /// Walks actor a tile by tile to the reachable free tile nearest p and animates a hop on each
    /// step. For heroes it stops early on a step-on event tile and starts that event afterwards. It
    /// then settles risk and the turn the same way as ActionSurge.
    /// </summary>
    private IEnumerator ActionMove(actor a, Point p, bool reckless = false)
    {
        // The range indicator is refreshed only when the mover is the actor whose turn it is.
        if (actors[whoseTurn].Equals(a))
        {
            RefreshRangeIndicator();
        }

        bool inCombat = turnBase;
        int oldBehavior = a.behavior;
        if (!isStronghold) { panelCursor.color = Color.clear; }
        cursorFeedback.text = string.Empty;

        // Base risk for a reckless move. Each CombatRoster actor of another behavior standing
        // within truncated distance 1 adds 0.05, so a diagonal neighbour at 1.41 also counts; two
        // such neighbours give 0.3.
        float riskIncrease = 0.2f;
        if (a.Equals(actors[whoseTurn])) { ready = false; }
        bool turnOkay = true;

        // A non-reckless move skips CheckRisk, so turnOkay stays true and the move always goes
        // ahead.
        if (reckless == true) { turnOkay = CheckRisk(a); }
        Point eventPoint = new Point(0, 0);
        bool triggeredAnEvent = false;

        foreach (int i in CombatRoster)
        {
            if (actors[i].behavior != a.behavior && (int)Gmath.Hyp(actors[i].position, a.position) <= 1)
            {
                riskIncrease += 0.05f;
            }
        }

        if (turnOkay == true)
        {
            if (turnBase == true && reckless == true)
            {
                TriggerSubHalo();
            }

            // behavior is set to 1 only for the length of the walk; oldBehavior is restored once
            // the walk ends.
            a.behavior = 1;

            moveSet ms = GetMoveSet(a);
            Point nearestPoint = new Point(0, 0);
            // Picks the tile in the move set's range that is not in offLimits and lies closest to
            // p by straight-line distance. On a tie the first tile found is kept. If every tile is
            // off limits, nearestPoint stays at (0,0).
            float shortestDistance = 1000000;

            foreach (Point pp in ms.range)
            {
                if (!offLimits.Contains(pp))
                {
                    float distanceToP = Gmath.Hyp(pp, p);
                    if (distanceToP < shortestDistance)
                    {
                        shortestDistance = distanceToP;
                        nearestPoint = pp;
                    }
                }
            }

            List<Point> path = GetPath(ms, nearestPoint);
            // Frees the tile the actor leaves and reserves the destination before walking, so the
            // destination is already blocked while the walk animates.
            offLimits.Remove(a.position);
            offLimits.Add(nearestPoint);

            float stepLength = 0;
            // stepLength grows by deltaTime times timeBoost per frame and one tile is done at 1. A
            // boost of 5 therefore takes about 0.2 s per tile, and 10 takes about 0.1 s.
            float timeBoost = 5;

            if (turnBase == false && eventing == false && Paging.cfg.fastMovement)
            {
                timeBoost = 10;
            }

            // In a stronghold, any actor other than the party's first member walks at the normal
            // speed even when fast movement applies.
            if (isStronghold == true && a.name != Paging.page.party[0])
            {
                timeBoost = 5;
            }

            // The walk below always takes the list's last entry as the next tile, so the route is
            // consumed from its end; the entry dropped here is never walked to.
            path.RemoveAt(path.Count - 1);

            // An actor counts as a hero when its name matches one of the first four actors.
            bool isHero = false;
            for (int i = 0; i < 4; i++)
            {
                if (a.name == actors[i].name)
                {
                    isHero = true;
                }

            }
            if (isHero == true)
            {
                foreach (Point pp in path)
                {

                    // Looks for enabled step-on events on the route whose tile holds no named
                    // actor. Each match overwrites eventPoint, so only the last match found in
                    // list order is kept.
                    foreach (EventData ed in activeFile.eventsList)
                    {
                        if (pp.x == ed.position.x && pp.y == ed.position.y && ed.enabled == true && ed.stepOn == true)
                        {
                            bool actorpresent = false;
                            foreach (actor ac in actors)
                            {
                                if (!Gmath.StringIsEmpty(ac.name) && ac.position.x == ed.position.x && ac.position.y == ed.position.y)
                                {
                                    actorpresent = true;
                                    break;
                                }
                            }
                            if (actorpresent == false)
                            {

                                eventPoint = ed.position;
                                triggeredAnEvent = true;
                            }

                        }
                    }
                }
            }

            Point killThis = new Point(0, 0);

            // If goodPath is null or empty, the indexing throws. The catch then only logs, so no
            // camera zoom starts, no tempOffLimit entry is added, and killThis stays (0,0).
            try
            {

                tempOffLimit.Add(goodPath[0]);
                killThis = goodPath[0];

                if (actors[whoseTurn].Equals(a))
                {
                    // Projects tile (x,y) to screen space as ((x−y)·40, (x+y)·20); for example,
                    // tile (3,1) maps to (80,80).
                    Vector2 destination = new Vector2((goodPath[0].x - goodPath[0].y) * 40, ((goodPath[0].x + goodPath[0].y) * 20));
                    float timebase = 0.15f;
                    if (Paging.cfg.fastMovement == true && turnBase == false && eventing == false)
                    {
                        timebase = 0.08f;
                    }

                    float time;
                    if (triggeredAnEvent)
                    {
                        whoahHoldIt = true;
                        // The zoom lasts the straight-line distance times timebase. With a pending
                        // event it targets the event tile instead; the whoahHoldIt flag is also
                        // set here.
                        time = Gmath.Hyp(actors[whoseTurn].position, eventPoint) * timebase;
                        destination = new Vector2((eventPoint.x - eventPoint.y) * 40, ((eventPoint.x + eventPoint.y) * 20));

                    }
                    else
                    {
                        time = Gmath.Hyp(actors[whoseTurn].position, goodPath[0]) * timebase;
                    }

                    if (eventing == false)
                    {
                        StartCoroutine(ZoomTo(destination, time));
                    }
                }
            }
            catch
            {
                Debug.Log("Goodpath is not valid");
            }

            // Each frame moves the mini between the actor's current tile and the next one. The
            // tile position only changes when a step completes.
            while (path.Count > 0)
            {
                stepLength += Time.deltaTime * timeBoost;
                Vector3 p1 = GetCoordsFromPoint(a.position);
                Vector3 p2 = GetCoordsFromPoint(path[path.Count - 1]);

                // The last term offsets y by −10 at the middle of a step (stepLength 0.5) and by 0
                // at both ends. Mathf.SmoothStep clamps its third argument, so a stepLength above
                // 1 lands exactly on p2.
                a.mini.transform.position = new Vector3(
                    Mathf.SmoothStep(p1.x, p2.x, stepLength),
                    Mathf.SmoothStep(p1.y, p2.y, stepLength) + Mathf.SmoothStep(-10, 0, System.Math.Abs((stepLength * 2) - 1)),
                    Mathf.SmoothStep(p1.z, p2.z, stepLength)
                );
                if (stepLength >= 1)
                {
                    // The overshoot carries into the next step; for example, 1.07 leaves 0.07
                    // instead of restarting at 0.
                    stepLength %= 1;
                    a.position = path[path.Count - 1];
                    gaudio.PlaySFX(5, 0.5f, 1f, 0.6f);
                    path.RemoveAt(path.Count - 1);

                    // Reaching the event tile empties the route, so the walk ends there even if
                    // tiles remain.
                    if (triggeredAnEvent && a.position.x == eventPoint.x && a.position.y == eventPoint.y)
                    {
                        path = new List<Point>();
                    }
                }

                yield return new WaitForSeconds(0f);
            }

            a.behavior = oldBehavior;
            // After oldBehavior is restored, any of the first four actors that shares the mover's
            // name is set to behavior 0.
            for (int i = 0; i <= 3; i++)
            {
                if (a.name == actors[i].name)
                {
                    actors[i].behavior = 0;
                }
            }

            // Removes the goodPath tile added before the walk. If that step threw, killThis is
            // still (0,0).
            tempOffLimit.Remove(killThis);


            if (reckless == true)
            {
                if (inCombat == true)
                {
                    // WhisperWalk cancels all added risk. Risk is then clamped to 0..1, so
                    // reaching 1 starts the Daredevil branch.
                    if (a.skills.Contains(skill.WhisperWalk)) { riskIncrease = 0; }
                    a.risk = Mathf.Clamp(a.risk + riskIncrease, 0f, 1f);
                    if (a.risk < 1f)
                    {
                        if (ActiveRoster.Count > 0)
                        {
                            // Below full risk the turn passes by rotating the roster: the head
                            // goes to the back, so [2,5,0] becomes [5,0,2].
                            ActiveRoster.Add(ActiveRoster[0]);
                            ActiveRoster.RemoveAt(0);
                        }
                    }
                    else
                    {
                        // Only the first four actor indices earn the XP bonus. It grows by 0.1
                        // while below 1, then by 0.02; for example, 0.95 → 1.05 → 1.07.
                        if (whoseTurn <= 3)
                        {
                            AddFloatingText("Daredevil!", a.position, Color.white, 2, 1.5f, 30);
                            if (XPBonus < 1f)
                            {
                                XPBonus += 0.1f;
                            }
                            else
                            {
                                XPBonus += 0.02f;
                            }
                        }
                        AddCondition(actors[whoseTurn], condition.Defense);
                        if (actors[whoseTurn].skills.Contains(skill.Toughness))
                        {
                            // Toughness heals the current actor by HPMax divided by actorOffset,
                            // using integer division.
                            HealActor(whoseTurn, actors[whoseTurn].HPMax / actorOffset);
                            yield return new WaitForSeconds(0.3f);
                        }
                        // i takes each actor index held in a snapshot of CombatRoster.
                        foreach (int i in new List<int>(CombatRoster))
                        {
                            // Every CombatRoster actor on the same side as the current actor is
                            // checked here. EnergyWave resets their risk to 0, with a visual only
                            // for those still in ActiveRoster. HealingAura heals only those within
                            // truncated distance 1, the current actor included.
                            if (actors[i].behavior == actors[whoseTurn].behavior)
                            {
                                if (actors[whoseTurn].skills.Contains(skill.EnergyWave))
                                {
                                    actors[i].risk = 0;
                                    if (ActiveRoster.Contains(i))
                                    {
                                        activeEffects.Add(effects.spawnEffect(21, actors[i].mini.transform.position + new Vector3(0, -30, 0)));
                                        gaudio.PlaySFX(24, 0.8f, 1f, 0.2f);
                                    }
                                }
                                if ((int)Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 1)
                                {
                                    if (actors[whoseTurn].skills.Contains(skill.HealingAura))
                                    {
                                        HealActor(i, actors[i].HPMax / actorOffset);
                                        yield return new WaitForSeconds(0.3f);
                                    }

                                }

                            }
                        }
                        // After the Daredevil bonuses the turn is ended directly, without rotating
                        // the roster.
                        ProcessSlip();
                        if (ActiveRoster.Count > 0)
                        {
                            EndCombatTurn(ActiveRoster[0]);
                        }
                    }
                }
            }
            else
            {
                if (inCombat == true)
                {
                    ProcessSlip();
                    if (ActiveRoster.Count > 0)
                    {
                        EndCombatTurn(ActiveRoster[0]);
                    }
                }
            }
        }
        else
        {
            if (inCombat == true)
            {
                // When the risk check fails, the Fumble condition goes to the actor whose turn it
                // is, and the turn ends without moving.
                AddCondition(actors[whoseTurn], condition.Fumble);
                ProcessSlip();
                if (ActiveRoster.Count > 0)
                {
                    EndCombatTurn(ActiveRoster[0]);
                }
            }
        }

        // The one-frame wait lets the turn-ending calls settle before ready is set.
        yield return new WaitForSeconds(MapExplore.oneFrame);

        if (a.Equals(actors[whoseTurn]) || inCombat == true)
        {
            ready = true;
        }

        if (triggeredAnEvent == true)
        {
            // eventTriggers is indexed in step with activeFile.eventsList, so entry i of each list
            // must describe the same event. Only the first event on eventPoint is started.
            for (int i = 0; i < activeFile.eventsList.Count; i++)
            {
                if (activeFile.eventsList[i].position.x == eventPoint.x && activeFile.eventsList[i].position.y == eventPoint.y)
                {
                    StartCoroutine(ProcessEvent(eventTriggers[i].command, i));
                    break;
                }
            }
        }

        // The turn is not handed on until the started event clears eventing.
        while (eventing == true)
        {
            yield return new WaitForSeconds(oneFrame);
        }

        if (ActiveRoster.Count > 0)
        {
            whoseTurn = ActiveRoster[0];
        }
        if (eventing == true)
        {
            UpdateOffLimits();
        }
        ProcessCannibalism();
    }

    /// <summary>
    /// Resolves a magic surge from actor perp on actor def. It rolls damage, scales it by a running
    /// percentage built from gear, element, skills and conditions, plays the effects and applies
    /// the hit. Nearby allies of the defender take splash damage. The risk and turn are then
    /// settled as in ActionMove, with a base risk of 0.6.
    /// </summary>
    private IEnumerator ActionSurge(int perp, int def, bool reckless)
    {
        RefreshRangeIndicator();

        bool inCombat = turnBase;
        ready = false;
        panelCursor.color = Color.clear;
        cursorFeedback.text = string.Empty;

        actor a = actors[perp];

        float riskIncrease = 0.6f;
        float riskDamage = 0.0f;

        bool turnOkay = true;
        if (reckless == true) { turnOkay = CheckRisk(a); }

        if (turnOkay == true)
        {
            if (turnBase == true && reckless == true)
            {
                TriggerSubHalo();
            }

            // Both sides scale by magic: the attacker's attack against the defender's defense.
            // These two products set how many extra rolls the attacker gets.
            int perpFight = actors[perp].magic * actors[perp].attack;
            int defGuard = actors[def].magic * actors[def].defense;

            int roll = 0;
            int damage = 0;

            damage = CalculateBaseDamage(perp);

            // Starts at 2 extra rolls. Beating defGuard adds 1, and beating double it adds 1 more;
            // falling below adds −1, and below half (integer division) adds another −1. The result
            // is 0..4 before Lucky and Unlucky, each of which counts once.
            int extraRolls = 2;

            if (perpFight > defGuard) { extraRolls += 1; };
            if (perpFight > defGuard * 2) { extraRolls += 1; };
            if (perpFight < defGuard) { extraRolls -= 1; };
            if (perpFight < defGuard / 2) { extraRolls -= 1; };

            for (int i = 0; i < actors[perp].conditions.Count; i++)
            {
                if (actors[perp].conditions[i].thisCondition == condition.Lucky)
                {
                    extraRolls++;
                    break;
                }
            }

            for (int i = 0; i < actors[perp].conditions.Count; i++)
            {
                if (actors[perp].conditions[i].thisCondition == condition.Unlucky)
                {
                    extraRolls--;
                    break;
                }
            }

            // A positive count keeps the best of the base roll and the rerolls, a negative count
            // keeps the worst, and 0 leaves the single base roll. For example, 3 means four rolls,
            // keeping the highest.
            for (int i = 0; i < Math.Abs(extraRolls); i++)
            {
                roll = CalculateBaseDamage(perp);
                if ((extraRolls < 0 && roll < damage) || (extraRolls > 0 && roll > damage))
                {
                    damage = roll;
                }
            }

            // Flat bonus from integer division; for example, attack 12 × magic 15 = 180 adds 1.
            damage += (actors[perp].attack * actors[perp].magic) / 100;

            #region Extra Damage

            // Arcus is the fallback when no element source applies, and also the result when more
            // than one mana effect is worn.
            magicType element = magicType.Arcus;
            int magicCount = 0;

            int damagePercent = 100;

            // Each of the attacker's three gear slots is scanned alike. Magical raises the damage
            // percent, Risk raises the surge's risk by magnitude/100, RiskSpell builds riskDamage
            // for the hit, and each mana effect sets the element and counts one source.
            foreach (itemEffect i in actors[perp].weapon.effects)
            {
                if (i.Power == ItPow.Magical)
                {
                    damagePercent += i.magnitude;
                }
                if (i.Power == ItPow.Risk)
                {
                    riskIncrease += i.magnitude / 100f;
                }
                if (i.Power == ItPow.RiskSpell)
                {
                    riskDamage += i.magnitude / 100f;
                }
                if (i.Power == ItPow.Luxmana)
                {
                    element = magicType.Lux;
                    magicCount++;
                }
                if (i.Power == ItPow.Maxmana)
                {
                    element = magicType.Max;
                    magicCount++;
                }
                if (i.Power == ItPow.Nixmana)
                {
                    element = magicType.Nix;
                    magicCount++;
                }
                if (i.Power == ItPow.Poxmana)
                {
                    element = magicType.Pox;
                    magicCount++;
                }
                if (i.Power == ItPow.Rexmana)
                {
                    element = magicType.Rex;
                    magicCount++;
                }
            }
            foreach (itemEffect i in actors[perp].armour.effects)
            {
                if (i.Power == ItPow.Magical)
                {
                    damagePercent += i.magnitude;
                }
                if (i.Power == ItPow.Risk)
                {
                    riskIncrease += i.magnitude / 100f;
                }
                if (i.Power == ItPow.RiskSpell)
                {
                    riskDamage += i.magnitude / 100f;
                }
                if (i.Power == ItPow.Luxmana)
                {
                    element = magicType.Lux;
                    magicCount++;
                }
                if (i.Power == ItPow.Maxmana)
                {
                    element = magicType.Max;
                    magicCount++;
                }
                if (i.Power == ItPow.Nixmana)
                {
                    element = magicType.Nix;
                    magicCount++;
                }
                if (i.Power == ItPow.Poxmana)
                {
                    element = magicType.Pox;
                    magicCount++;
                }
                if (i.Power == ItPow.Rexmana)
                {
                    element = magicType.Rex;
                    magicCount++;
                }
            }
            foreach (itemEffect i in actors[perp].accessory.effects)
            {
                if (i.Power == ItPow.Magical)
                {
                    damagePercent += i.magnitude;
                }
                if (i.Power == ItPow.Risk)
                {
                    riskIncrease += i.magnitude / 100f;
                }
                if (i.Power == ItPow.RiskSpell)
                {
                    riskDamage += i.magnitude / 100f;
                }
                if (i.Power == ItPow.Luxmana)
                {
                    element = magicType.Lux;
                    magicCount++;
                }
                if (i.Power == ItPow.Maxmana)
                {
                    element = magicType.Max;
                    magicCount++;
                }
                if (i.Power == ItPow.Nixmana)
                {
                    element = magicType.Nix;
                    magicCount++;
                }
                if (i.Power == ItPow.Poxmana)
                {
                    element = magicType.Pox;
                    magicCount++;
                }
                if (i.Power == ItPow.Rexmana)
                {
                    element = magicType.Rex;
                    magicCount++;
                }
            }
            // A Mood Ring accessory counts as one more mana source, with the element taken from
            // moodRingMagic.
            if (actors[perp].accessory.name == "Mood Ring")
            {
                element = moodRingMagic;
                magicCount++;
            }
            // Soul skills set the element only when no gear gives one. If several are present, the
            // later checks win, so Rexsoul overrides the rest.
            if (magicCount < 1)
            {
                if (actors[perp].skills.Contains(skill.Luxsoul)) { element = magicType.Lux; }
                if (actors[perp].skills.Contains(skill.Maxsoul)) { element = magicType.Max; }
                if (actors[perp].skills.Contains(skill.Nixsoul)) { element = magicType.Nix; }
                if (actors[perp].skills.Contains(skill.Poxsoul)) { element = magicType.Pox; }
                if (actors[perp].skills.Contains(skill.Rexsoul)) { element = magicType.Rex; }
            }

            // Two or more sources, even two of the same element, force Arcus.
            if (magicCount > 1)
            {
                element = magicType.Arcus;
            }

            // The defender's element response adds to the running percentage; a negative return
            // lowers it.
            damagePercent += extraElementalDamage(def, element, 0);

            int dodgeChance = 0;

            // The defender's gear is scanned the same way. Warding lowers the damage percent and
            // Evasion raises the dodge chance, both by magnitude.
            foreach (itemEffect i in actors[def].weapon.effects)
            {
                if (i.Power == ItPow.Warding)
                {
                    damagePercent -= i.magnitude;
                }
                if (i.Power == ItPow.Evasion)
                {
                    dodgeChance += i.magnitude;
                }
            }
            foreach (itemEffect i in actors[def].armour.effects)
            {
                if (i.Power == ItPow.Warding)
                {
                    damagePercent -= i.magnitude;
                }
                if (i.Power == ItPow.Evasion)
                {
                    dodgeChance += i.magnitude;
                }
            }
            foreach (itemEffect i in actors[def].accessory.effects)
            {
                if (i.Power == ItPow.Warding)
                {
                    damagePercent -= i.magnitude;
                }
                if (i.Power == ItPow.Evasion)
                {
                    dodgeChance += i.magnitude;
                }
            }

            if (actors[def].skills.Contains(skill.Sidestep))
            {
                dodgeChance += 15;
            }
            if (actors[def].skills.Contains(skill.Slippery))
            {
                dodgeChance += 15;
            }
            if (actors[perp].skills.Contains(skill.Clumsy))
            {
                dodgeChance += 15;
            }
            if (CheckCondition(actors[def], condition.Defense) && actors[def].skills.Contains(skill.Untouchable))
            {
                dodgeChance += 50;
            }
            if (CheckCondition(actors[perp], condition.Daze))
            {
                dodgeChance += 25;
            }
            if (CheckCondition(actors[perp], condition.Grace))
            {
                dodgeChance -= 25;
            }
            if (CheckCondition(actors[def], condition.Shadowcloak))
            {
                dodgeChance += 25;
            }
            if (CheckCondition(actors[def], condition.Entangle))
            {
                dodgeChance -= 25;
            }

            // The hit is evaded when a roll of RollDice(100) falls below the summed dodge chance;
            // a chance at or below 0 cannot beat a non-negative roll.
            bool evade = (RollDice(100) < dodgeChance);

            // The critical check returns a percent bonus, and any positive bonus marks the hit as
            // critical.
            int criticalDamage = CheckForCriticalHit(perp);
            damagePercent += criticalDamage;
            bool critical = (criticalDamage > 0);

            bool isInspiring = false;

            // Inspiring counts when any CombatRoster actor on the attacker's side has it, the
            // attacker included. It adds level/5, truncated.
            foreach (int i in CombatRoster)
            {
                if (actors[i].skills.Contains(skill.Inspiring) && actors[i].behavior == actors[perp].behavior)
                {
                    isInspiring = true;
                    break;
                }
            }

            if (isInspiring) { damage += (int)(actors[perp].level / 5f); }
            if (actors[perp].skills.Contains(skill.Graceful)) { riskIncrease -= 0.1f; }
            if (actors[perp].skills.Contains(skill.Mana)) { riskIncrease -= 0.2f; }
            // Merciless adds 200 percentage points against a defender below half of its maximum
            // HP.
            if (actors[perp].skills.Contains(skill.Merciless) && actors[def].HP < (actors[def].HPMax / 2)) { damagePercent += 200; }
            // Staggering takes effect before the damage is applied, and only on a critical hit
            // against a defender still in ActiveRoster.
            if (actors[perp].skills.Contains(skill.Staggering) && ActiveRoster.Contains(def) && critical) { AddCondition(actors[def], condition.Fumble); EndCombatTurn(def); }
            if (actors[perp].skills.Contains(skill.Archmage)) { riskIncrease -= 0.3f; }
            if (actors[perp].skills.Contains(skill.Touched)) { damage += 3; }
            if (CheckCondition(actors[def], condition.Nexus)) { damage += 5; }
            // Focus halves risk after the skill reductions above. For example, 0.6 with Archmage
            // gives 0.3, and Focus brings it to 0.15.
            if (CheckCondition(actors[perp], condition.Focus)) { riskIncrease /= 2; }
            // Godless and Saturated scale the base damage before percentages apply, each
            // truncating; together they leave 54%.
            if (actors[def].skills.Contains(skill.Godless)) { damage = (int)(damage * 0.90f); }
            if (actors[def].skills.Contains(skill.Saturated)) { damage = (int)(damage * 0.60f); }

            float wardAmount = 1f;
            // Dispersal, unless the defender has Nexus: a roll of 2 leaves 90%, 3 leaves 80%, 4 or
            // 5 leave half, and 6 cancels the hit. Any other roll keeps the full amount.
            if (actors[def].skills.Contains(skill.Dispersal) && !CheckCondition(actors[def], condition.Nexus))
            {
                int wardChance = RollDice(6);
                switch (wardChance)
                {
                    case 2:
                        wardAmount = 0.9f;
                        break;
                    case 3:
                        wardAmount = 0.8f;
                        break;
                    case 4:
                    case 5:
                        wardAmount = 0.5f;
                        break;
                    case 6:
                        wardAmount = 0f;
                        break;
                }
            }

            // The check runs per condition entry, so repeated Defense or Fumble entries compound,
            // and each step truncates; for example, 150 with Defense becomes 75.
            for (int i = 0; i < actors[def].conditions.Count; i++)
            {
                if (actors[def].conditions[i].thisCondition == condition.Defense)
                {
                    damagePercent = (int)(damagePercent * 0.5f);
                }
                if (actors[def].conditions[i].thisCondition == condition.Fumble)
                {
                    damagePercent = (int)(damagePercent * 1.5f);
                }
            }

            // A critical hit also adds a flat 2 plus half the attacker's level, truncated.
            if (critical) { damage += 2 + (int)(actors[perp].level / 2f); }
            // The percent both scales the damage and adds percent/50. For example, 10 damage at
            // 150% gives 15 + 3 = 18, and even 0 damage at 100% yields 2. A negative result is
            // clamped to 0 on the next line.
            damage = (int)(damage * ((float)damagePercent / 100) + ((float)damagePercent / 50));
            damage = Mathf.Clamp(damage, 0, 999);
            // The Dispersal factor applies after the clamp, so it can still reduce a capped 999.
            damage = (int)(damage * wardAmount);

            #endregion

            bool halex = false;
            bool solaris = false;
            bool bifrost = false;

            foreach (itemEffect ie in actors[perp].weapon.effects)
            {
                if (ie.Power == ItPow.Bifrost)
                {
                    bifrost = true;
                }
                if (ie.Power == ItPow.Halex)
                {
                    halex = true;
                }
                if (ie.Power == ItPow.Solaris)
                {
                    solaris = true;
                }
            }
            if (actors[perp].skills.Contains(skill.Solaris))
            {
                solaris = true;
            }
            if (actors[perp].skills.Contains(skill.Halex))
            {
                halex = true;
            }

            // Helpless overrides both the evasion and every reduction above, since it sets damage
            // after the ward.
            if (actors[def].skills.Contains(skill.Helpless))
            {
                evade = false;
                damage = 999;
            }

            // Fixed visual and sound sequence. Its waits of 0.3 s and 1.5 s come before the hit
            // lands.
            activeEffects.Add(effects.spawnEffect(24, actors[perp].mini.transform.position - new Vector3(0f, 32f, 50f), new Color(1f, 1f, 1f)));
            gaudio.PlaySFX(24, 1f, 0.61f);

            StartCoroutine(CameraShake(40, 2f));
            gaudio.PlaySFX(255, 0.67f, 0.34f, 0.1f);

            gaudio.PlaySFX(50, 1f, 1f);
            activeEffects.Add(effects.spawnEffect(78, actors[perp].mini.transform.position, true));
            gaudio.PlaySFX(33, 1f, 0.58f);

            yield return new WaitForSeconds(0.3f);

            Vector2 zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
            StartCoroutine(ZoomTo(zoomTarget, 1));

            activeEffects.Add(effects.spawnEffect(79, actors[def].mini.transform.position - new Vector3(0f, 32f, 50f), new Color(1f, 1f, 1f)));
            yield return new WaitForSeconds(1.5f);

            activeEffects.Add(effects.spawnEffect(78, actors[def].mini.transform.position - new Vector3(0f, 0f, 50f), new Color(1f, 1f, 1f)));
            gaudio.PlaySFX(50, 1f, 1f, 0.2f);

            // The defender takes 1.2 times the computed damage, so 18 lands as 21. The last flag
            // marks a hit that came out as 0.
            ApplyDamage(def, (int)(damage * 1.2f), 0, critical, riskDamage, evade, (damage == 0));

            if (damage > 0)
            {
                // Splash starts from the same 1.2× value and reaches only allies of the defender
                // within truncated distance 2 that have a clear path from the defender.
                int splashdam = (int)(damage * 1.2f);

                List<int> actorList = new List<int>();

                // The roster is walked from its end, so the splash order runs from the last
                // matching entry to the first.
                for (int i = CombatRoster.Count - 1; i >= 0; i--)
                {
                    if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) <= 2 && ClearPathBetween(actors[def].position, actors[CombatRoster[i]].position, false))
                    {
                        actorList.Add(CombatRoster[i]);
                    }
                }

                foreach (int i in actorList)
                {
                    // Each splash target gets 20% less than the one before, cut before its own
                    // hit; for example, from 21 the targets take 16 and then 12.
                    splashdam = (int)(splashdam * 0.8f);
                    yield return new WaitForSeconds(0.3f);
                    zoomTarget = new Vector2(actors[i].mini.transform.position.x, actors[i].mini.transform.position.y);
                    activeEffects.Add(effects.spawnEffect(78, actors[i].mini.transform.position - new Vector3(0f, 0f, 50f), new Color(1f, 1f, 1f)));
                    gaudio.PlaySFX(50, 1f, 1f, 0.2f);
                    ApplyDamage(i, splashdam, 0, false, 0, false, false);
                }
            }

            bool abd = true;
            // CheckForDeath is called again until it returns false.
            while (abd == true)
            {
                abd = CheckForDeath();
            }

            // These reactions fire only for a hit that came out as 0 without an evasion. Backlash
            // and PsychicRipple each end someone's turn here, before the risk handling below.
            if ((damage == 0) && (evade == false))
            {
                if (actors[def].skills.Contains(skill.Conversion))
                {
                    yield return new WaitForSeconds(0.2f);
                    HealActor(def, (int)(actors[def].HPMax / 10f));
                }
                if (actors[def].skills.Contains(skill.Backlash))
                {
                    AddCondition(actors[perp], condition.Fumble);
                    EndCombatTurn(perp);
                }
                if (actors[perp].skills.Contains(skill.PsychicRipple))
                {
                    ClearCondition(actors[def], condition.Defense);
                    AddCondition(actors[def], condition.Fumble);
                    EndCombatTurn(def);
                }

            }

            yield return new WaitForSeconds(0.3f);

            if (reckless == true)
            {
                if (inCombat == true)
                {
                    // Skill reductions can push risk to 0 or below; any such value is raised to
                    // 0.1, so a reckless surge always adds some risk.
                    if (riskIncrease <= 0) { riskIncrease = 0.1f; }
                    a.risk = Mathf.Clamp(a.risk + riskIncrease, 0f, 1f);
                    if (a.risk < 1f)
                    {
                        if (ActiveRoster.Count > 0)
                        {
                            ActiveRoster.Add(ActiveRoster[0]);
                            ActiveRoster.RemoveAt(0);
                        }
                    }
                    else
                    {
                        if (whoseTurn <= 3)
                        {
                            AddFloatingText("Daredevil!", a.position, Color.white, 2, 1.5f, 30);
                            if (XPBonus < 1f)
                            {
                                XPBonus += 0.1f;
                            }
                            else
                            {
                                XPBonus += 0.02f;
                            }
                        }
                        AddCondition(actors[whoseTurn], condition.Defense);
                        if (actors[whoseTurn].skills.Contains(skill.Toughness))
                        {
                            HealActor(whoseTurn, actors[whoseTurn].HPMax / actorOffset);
                            yield return new WaitForSeconds(0.3f);
                        }
                        // i takes each actor index held in a snapshot of CombatRoster.
                        foreach (int i in new List<int>(CombatRoster))
                        {
                            if (actors[i].behavior == actors[whoseTurn].behavior)
                            {
                                if (actors[whoseTurn].skills.Contains(skill.EnergyWave))
                                {
                                    actors[i].risk = 0;
                                    if (ActiveRoster.Contains(i))
                                    {
                                        activeEffects.Add(effects.spawnEffect(21, actors[i].mini.transform.position + new Vector3(0, -30, -50)));
                                        gaudio.PlaySFX(24, 0.8f, 1f, 0.2f);
                                    }
                                }
                                if ((int)Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 1)
                                {
                                    if (actors[whoseTurn].skills.Contains(skill.HealingAura))
                                    {
                                        HealActor(i, actors[i].HPMax / actorOffset);
                                        yield return new WaitForSeconds(0.3f);
                                    }

                                }

                            }
                        }
                        ProcessSlip();
                        if (ActiveRoster.Count > 0)
                        {
                            EndCombatTurn(ActiveRoster[0]);
                        }
                    }
                }
            }
            else
            {
                if (inCombat == true)
                {
                    ProcessSlip();
                    if (ActiveRoster.Count > 0)
                    {
                        EndCombatTurn(ActiveRoster[0]);
                    }
                }
            }
        }
        else
        {
            if (inCombat == true)
            {
                AddCondition(actors[whoseTurn], condition.Fumble);
                ProcessSlip();
                if (ActiveRoster.Count > 0)
                {
                    EndCombatTurn(ActiveRoster[0]);
                }
            }
        }

        // Unlike the other two actions, the surge sets ready whether or not the attacker still
        // holds the turn.
        yield return new WaitForSeconds(MapExplore.oneFrame);
        ready = true;

        if (ActiveRoster.Count > 0)
        {
            whoseTurn = ActiveRoster[0];
        }
        ProcessCannibalism();
    }
    #endregion
}
