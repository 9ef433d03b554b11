/*
 * Runs one magic attack from actor perp against actor def as a coroutine, from deciding whether
 * the turn goes ahead to handing the turn on. A successful cast builds a base damage value and a
 * damage percentage from stats, equipment effects, skills and conditions, plus a dodge chance for
 * the defender. One of five presentation branches then animates the spell and calls ApplyDamage
 * for the target and any splash targets; the branch is picked by weapon effects and skills, and
 * the first match wins. Afterwards it resolves deaths and zero-damage reactions, updates the
 * caster's risk gauge for reckless casts, and advances the combat roster. The ready flag is
 * cleared at the start and set true again only in the final steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class MapExplore : MonoBehaviour {
    #region Combat
            /// <summary>
            /// perp and def index into actors. When reckless is true, CheckRisk gates the cast and
            /// the caster's risk rises afterwards; otherwise risk is never touched. Every path ends
            /// the same way: ready is set back to true, whoseTurn is taken from the front of
            /// ActiveRoster, and ProcessCannibalism is called.
            /// </summary>
            private IEnumerator ActionBlast(int perp, int def, bool reckless) {
                RefreshRangeIndicator();
                // turnBase is copied once here, so every later combat check uses the mode from the
                // start of the cast, even if turnBase changes during the many yields below.
                var inCombat = turnBase;
    
                // ready stays false until the last steps of the coroutine. The cursor panel and
                // feedback text are blanked while the spell plays out.
                ready = false;
                panelCursor.color = Color.clear;
                cursorFeedback.text = string.Empty;
    
                // a aliases actors[perp] and is the object whose risk is updated at the end.
                var a = actors[perp];
                // riskIncrease starts at 0.6 of a full gauge and is adjusted below by equipment
                // Risk effects and by skills. riskDamage starts at zero; only RiskSpell effects
                // add to it before it is passed to ApplyDamage.
                var riskIncrease = 0.6f;
                var riskDamage = 0f;
    
                // turnOkay chooses between the full attack and the fumble path at the end. A
                // non-reckless cast can only fail through the weapon check below.
                var turnOkay = true;
    
    
                // For a reckless cast, CheckRisk(a) decides whether the attempt succeeds.
                if (reckless)
                    turnOkay = CheckRisk(a);
    
    
                // A weapon with this exact name can only be used by the two actor names listed.
                // Anyone else fails the turn even if the reckless check passed, because this check
                // overrides turnOkay after it.
                var validUser = true;
                if (actors[perp].weapon.name == "Chocolatier Rod" && actors[perp].name != "Greening" && actors[perp].name != "Barrod")
                    validUser = false;
    
                if (!validUser)
                    turnOkay = false;
    
    
    
                // Everything in this block runs only for a successful cast. Damage, dodge and
                // critical values are worked out first, then exactly one effect branch applies
                // them.
                if (turnOkay) {
                    // TriggerSubHalo is called only for reckless casts in turn-based mode.
                    if (turnBase && reckless)
                        TriggerSubHalo();
    
                    // Both sides scale a stat by their magic. Comparing the two products decides
                    // how many extra damage rolls are taken below.
                    var perpFight = actors[perp].magic * actors[perp].attack;
                    var defGuard = actors[def].magic * actors[def].defense;
    
                    var roll = 0;
                    var damage = 0;
    
                    // This first roll is the baseline that any extra rolls are compared against.
                    damage = CalculateBaseDamage(perp);
    
                    // The stat comparison gives extraRolls from -2 to +2, and Lucky and Unlucky
                    // shift it by one each. For example, perpFight 60 against defGuard 25 beats
                    // both 25 and 50 for +2. perpFight 10 against 25 is below 25 and below 12 (the
                    // integer half) for -2. Equal values give 0.
                    var extraRolls = 0;
                    if (perpFight > defGuard)
                        extraRolls++;
                    if (perpFight > defGuard * 2)
                        extraRolls++;
                    if (perpFight < defGuard)
                        extraRolls--;
                    if (perpFight < defGuard / 2)
                        extraRolls--;
    
                    // The loop breaks on the first Lucky entry, so several Lucky conditions still
                    // add only one roll. Unlucky below works the same way, and having both cancels
                    // out.
                    for (var i = 0; i < actors[perp].conditions.Count; i++)
                        if (actors[perp].conditions[i].thisCondition == condition.Lucky) {
                            extraRolls++;
                            break;
                        }
    
                    for (var i = 0; i < actors[perp].conditions.Count; i++)
                        if (actors[perp].conditions[i].thisCondition == condition.Unlucky) {
                            extraRolls--;
                            break;
                        }
    
                    // Each pass rolls CalculateBaseDamage again and keeps the better or worse
                    // result. Zero extraRolls keeps the first roll.
                    for (var i = 0; i < Math.Abs(extraRolls); i++) {
                        // A positive count keeps the highest of 1 + extraRolls rolls, and a
                        // negative count keeps the lowest. With extraRolls 3, the best of four
                        // rolls is used.
                        roll = CalculateBaseDamage(perp);
                        if ((extraRolls < 0 && roll < damage) || (extraRolls > 0 && roll > damage))
                            damage = roll;
                    }
    
    
                    // Adds a flat bonus of attack times magic over 100, using integer division.
                    // Attack 12 and magic 9 give 108 / 100 = 1.
                    damage += actors[perp].attack * actors[perp].magic / 100;
    
                    // element starts as Arcus and damagePercent as 100, meaning unmodified.
                    // magicCount counts every mana-type effect on the caster's gear, including
                    // repeats of the same kind.
                    var element = magicType.Arcus;
                    var magicCount = 0;
                    var damagePercent = 100;
                    // The weapon, armour and accessory loops follow the same rules. Magical adds
                    // its magnitude to damagePercent. Risk and RiskSpell add magnitude / 100 to
                    // the two risk values. Each mana effect sets element and bumps magicCount.
                    // Later matches overwrite element, but more than one match forces Arcus
                    // further down anyway.
                    foreach (var i in actors[perp].weapon.effects) {
                        if (i.Power == ItPow.Magical) damagePercent += i.magnitude;
                        if (i.Power == ItPow.Risk) riskIncrease += i.magnitude / 100f;
                        if (i.Power == ItPow.RiskSpell) riskDamage += i.magnitude / 100f;
                        if (i.Power == ItPow.Luxmana) {
                            element = magicType.Lux;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Maxmana) {
                            element = magicType.Max;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Nixmana) {
                            element = magicType.Nix;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Poxmana) {
                            element = magicType.Pox;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Rexmana) {
                            element = magicType.Rex;
                            magicCount++;
                        }
                    }
    
                    // Armour effects follow the same rules, and their totals add to those from the
                    // weapon.
                    foreach (var i in actors[perp].armour.effects) {
                        if (i.Power == ItPow.Magical) damagePercent += i.magnitude;
                        if (i.Power == ItPow.Risk) riskIncrease += i.magnitude / 100f;
                        if (i.Power == ItPow.RiskSpell) riskDamage += i.magnitude / 100f;
                        if (i.Power == ItPow.Luxmana) {
                            element = magicType.Lux;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Maxmana) {
                            element = magicType.Max;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Nixmana) {
                            element = magicType.Nix;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Poxmana) {
                            element = magicType.Pox;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Rexmana) {
                            element = magicType.Rex;
                            magicCount++;
                        }
                    }
    
                    // Accessory effects use the same rules and keep adding into the same totals.
                    foreach (var i in actors[perp].accessory.effects) {
                        if (i.Power == ItPow.Magical) damagePercent += i.magnitude;
                        if (i.Power == ItPow.Risk) riskIncrease += i.magnitude / 100f;
                        if (i.Power == ItPow.RiskSpell) riskDamage += i.magnitude / 100f;
                        if (i.Power == ItPow.Luxmana) {
                            element = magicType.Lux;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Maxmana) {
                            element = magicType.Max;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Nixmana) {
                            element = magicType.Nix;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Poxmana) {
                            element = magicType.Pox;
                            magicCount++;
                        }
    
                        if (i.Power == ItPow.Rexmana) {
                            element = magicType.Rex;
                            magicCount++;
                        }
                    }
    
                    // This accessory name adds moodRingMagic as one more element source. Combined
                    // with any mana effect on the gear, it pushes magicCount past one.
                    if (actors[perp].accessory.name == "Mood Ring") {
                        element = moodRingMagic;
                        magicCount++;
                    }
    
                    // Soul skills choose the element only when gear supplied none. They are
                    // checked in a fixed order with no else, so an actor with several soul skills
                    // ends up with the last match: Rex over Pox over Nix over Max over Lux.
                    if (magicCount < 1) {
                        if (actors[perp].skills.Contains(skill.Luxsoul)) element = magicType.Lux;
                        if (actors[perp].skills.Contains(skill.Maxsoul)) element = magicType.Max;
                        if (actors[perp].skills.Contains(skill.Nixsoul)) element = magicType.Nix;
                        if (actors[perp].skills.Contains(skill.Poxsoul)) element = magicType.Pox;
                        if (actors[perp].skills.Contains(skill.Rexsoul)) element = magicType.Rex;
                    }
    
                    // Two or more gear sources, even two of the same kind, make the cast plain
                    // Arcus.
                    if (magicCount > 1) element = magicType.Arcus;
    
                    // This weapon name always casts Arcus because the check comes after every
                    // other rule, so soul skills and gear cannot change it.
                    if (actors[perp].weapon.name == "Chocolatier Rod") element = magicType.Arcus;
    
                    // The value from extraElementalDamage for this defender and final element is
                    // added straight to damagePercent as percentage points.
                    damagePercent += extraElementalDamage(def, element);
    
                    // The defender's gear works against the caster across all three slots. Warding
                    // subtracts its magnitude from damagePercent, and Evasion adds its magnitude
                    // to the dodge chance.
                    var dodgeChance = 0;
                    foreach (var i in actors[def].weapon.effects) {
                        if (i.Power == ItPow.Warding) damagePercent -= i.magnitude;
                        if (i.Power == ItPow.Evasion) dodgeChance += i.magnitude;
                    }
    
                    foreach (var i in actors[def].armour.effects) {
                        if (i.Power == ItPow.Warding) damagePercent -= i.magnitude;
                        if (i.Power == ItPow.Evasion) dodgeChance += i.magnitude;
                    }
    
                    foreach (var i in actors[def].accessory.effects) {
                        if (i.Power == ItPow.Warding) damagePercent -= i.magnitude;
                        if (i.Power == ItPow.Evasion) dodgeChance += i.magnitude;
                    }
    
                    // Each listed defender skill adds 15 to the dodge chance, and Clumsy on the
                    // caster adds 15 more. The condition checks below add or remove 25 each.
                    // Untouchable adds 50 only while the defender holds Defense.
                    if (actors[def].skills.Contains(skill.Sidestep)) dodgeChance += 15;
                    if (actors[def].skills.Contains(skill.Slippery)) dodgeChance += 15;
                    if (actors[perp].skills.Contains(skill.Clumsy)) dodgeChance += 15;
    
    
                    if (CheckCondition(actors[def], condition.Defense) && actors[def].skills.Contains(skill.Untouchable))
                        dodgeChance += 50;
                    if (CheckCondition(actors[perp], condition.Daze)) dodgeChance += 25;
                    if (CheckCondition(actors[perp], condition.Grace)) dodgeChance -= 25;
                    if (CheckCondition(actors[def], condition.Shadowcloak)) dodgeChance += 25;
                    if (CheckCondition(actors[def], condition.Entangle)) dodgeChance -= 25;
    
                    // evade is decided here for every branch except bifrost, which rolls it again
                    // for each projectile. Helpless and undead solaris targets force it to false
                    // later.
                    var evade = RollDice(100) < dodgeChance;
    
                    // preCritDamagePercent keeps the percentage before the critical bonus, so the
                    // bifrost branch can add a fresh critical roll for each projectile. It is
                    // captured before the Merciless bonus and the Defense and Fumble scaling
                    // below, so those do not enter the per-projectile percentage.
                    var criticalDamage = CheckForCriticalHit(perp);
                    var preCritDamagePercent = (float)damagePercent;
                    damagePercent += criticalDamage;
                    // Any positive critical bonus counts as a critical hit. That also adds flat
                    // damage further down and can trigger Staggering.
                    var critical = criticalDamage > 0;
    
                    var isInspiring = false;
                    // CombatRoster holds actor indexes and includes the caster, so an Inspiring
                    // caster inspires itself. One Inspiring combatant with matching behavior is
                    // enough to add level / 5, for example 2 at level 14.
                    foreach (var i in CombatRoster)
                        if (actors[i].skills.Contains(skill.Inspiring) && actors[i].behavior == actors[perp].behavior) {
                            isInspiring = true;
                            break;
                        }
    
                    if (isInspiring)
                        damage += (int)(actors[perp].level / 5);
    
                    // Graceful, Mana and Archmage lower riskIncrease by 0.1, 0.2 and 0.3, and
                    // Focus then halves the total, so the order matters. For example, 0.6 with
                    // Mana becomes 0.4, then 0.2 under Focus. The 0.1 floor is applied only when
                    // the gauge is updated at the end.
                    if (actors[perp].skills.Contains(skill.Graceful))
                        riskIncrease -= 0.1f;
    
                    if (actors[perp].skills.Contains(skill.Mana))
                        riskIncrease -= 0.2f;
                    // Merciless adds 200 percentage points while the defender's HP is below the
                    // integer half of its HPMax.
                    if (actors[perp].skills.Contains(skill.Merciless) && actors[def].HP < actors[def].HPMax / 2)
                        damagePercent += 200;
    
                    // Staggering on a critical hit makes the defender fumble and ends its combat
                    // turn right away, before any damage is shown. It applies only when def is in
                    // ActiveRoster.
                    if (actors[perp].skills.Contains(skill.Staggering) && ActiveRoster.Contains(def) && critical) {
                        AddCondition(actors[def], condition.Fumble);
                        EndCombatTurn(def);
                    }
    
                    if (actors[perp].skills.Contains(skill.Archmage))
                        riskIncrease -= 0.3f;
    
                    // Touched, and Nexus on the defender, add flat damage before the percentage is
                    // applied, so the percentage scales them too.
                    if (actors[perp].skills.Contains(skill.Touched))
                        damage += 3;
    
                    if (CheckCondition(actors[def], condition.Nexus))
                        damage += 5;
    
                    if (CheckCondition(actors[perp], condition.Focus))
                        riskIncrease /= 2;
    
                    // Godless and Saturated stack multiplicatively and truncate at each step: 20
                    // becomes 18, then 10.
                    if (actors[def].skills.Contains(skill.Godless))
                        damage = (int)(damage * 0.9f);
                    if (actors[def].skills.Contains(skill.Saturated))
                        damage = (int)(damage * 0.6f);
    
                    var wardAmount = 1f;
                    // Dispersal calls RollDice(6) unless the defender is under Nexus. Results 2 to
                    // 6 map to 90, 80, 50, 50 and 0 percent of the final damage. Any other result
                    // leaves wardAmount at 1.
                    if (actors[def].skills.Contains(skill.Dispersal) && !CheckCondition(actors[def], condition.Nexus)) {
                        var wardChance = RollDice(6);
                        switch (wardChance) {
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
    
                    // The scaling is applied once per matching condition entry, so two Defense
                    // entries quarter the percentage. For example, 150 with Defense becomes 75,
                    // and a later Fumble entry turns 75 into 112.
                    for (var i = 0; i < actors[def].conditions.Count; i++)
                        if (actors[def].conditions[i].thisCondition == condition.Defense)
                            damagePercent = (int)(damagePercent * 0.5f);
                        else if (actors[def].conditions[i].thisCondition == condition.Fumble)
                            damagePercent = (int)(damagePercent * 1.5f);
    
                    // A critical hit adds 2 plus half the caster's level as flat damage before
                    // scaling, for example 2 + 5 = 7 at level 10.
                    if (critical)
                        damage += 2 + (int)(actors[perp].level / 2);
    
                    // The formula is damage × damagePercent / 100, plus damagePercent / 50,
                    // truncated. Damage 10 at 150 percent gives 15 + 3 = 18. Because of the added
                    // term, even zero base damage yields 2 at 100 percent. A zero result therefore
                    // needs a percentage below 50, or a negative one from Warding that the clamp
                    // raises to 0.
                    damage = (int)(damage * (damagePercent / 100f) + damagePercent / 50f);
                    // The clamp to 0..999 comes before Dispersal, so a Dispersal result of 6 still
                    // brings the hit down to 0.
                    damage = Mathf.Clamp(damage, 0, 999);
    
                    damage = (int)(damage * wardAmount);
    
                    // Only the first true flag is used, in the branch order bifrost, halex,
                    // solaris, gustomancy. Bifrost and gustomancy come only from weapon effects;
                    // halex and solaris can also come from skills.
                    var halex = false;
                    var solaris = false;
                    var bifrost = false;
                    var gustomancy = false;
    
                    foreach (var ie in actors[perp].weapon.effects) {
                        if (ie.Power == ItPow.Bifrost)
                            bifrost = true;
                        if (ie.Power == ItPow.Halex)
                            halex = true;
                        if (ie.Power == ItPow.Solaris)
                            solaris = true;
                        if (ie.Power == ItPow.Gustomancy)
                            gustomancy = true;
                    }
    
                    if (actors[perp].skills.Contains(skill.Solaris))
                        solaris = true;
                    if (actors[perp].skills.Contains(skill.Halex))
                        halex = true;
    
                    // Helpless sets up a certain 999-damage hit. The bifrost branch, however,
                    // recomputes damage and evade for each projectile and overwrites both.
                    if (actors[def].skills.Contains(skill.Helpless)) {
                        evade = false;
                        damage = 999;
                    }
    
                    // Bifrost spawns twelve projectiles around the caster and scatters them. It
                    // then flies them one by one at the defender, each with its own damage roll.
                    if (bifrost) {
                        activeEffects.Add(effects.spawnEffect(15, actors[perp].mini.transform.position - new Vector3(0, 32, 50), //smash effect
                            new Color(0.4f, 0.4f, 0.4f)));
    
                        gaudio.PlaySFX(14, 0.6f);
    
                        // The projectiles are kept in this array because the second loop moves
                        // these same objects onto the target.
                        var projectiles = new GameObject[12];
                        gaudio.PlaySFX(45, 0.6f);
                        // Each step spawns one projectile and one light, a twelfth of a second
                        // apart, so spawning takes about one second.
                        for (var p = 0; p < 12; p++) {
                            projectiles[p] = effects.spawnEffect(52, //spell projectile effect
                                actors[perp].mini.transform.position + new Vector3(Random.Range(-20, 20), -32 + Random.Range(-20, 20), -50));
    
                            var burst = new light();
                            burst.life = 1f;
                            burst.range = 3;
                            burst.color = new Color32(170, 140, 200, 255);
                            burst.grid = actors[perp].position;
                            lightList.Add(burst);
    
                            yield return new WaitForSeconds(1f / 12);
    
                            var targetDistance = 100;
    
                            // The scatter target lies on a circle of radius 100 below the caster.
                            // horiDistance is random across roughly -100..100, and vertDistance =
                            // sqrt(100² − h²). For h = 60, vertDistance is 80, so the point is 60
                            // across and 80 down.
                            var horiDistance = (int)(Random.value * (targetDistance * 2) - targetDistance);
                            var vertDistance = (int)Mathf.Sqrt(Mathf.Pow(targetDistance, 2) - Mathf.Pow(horiDistance, 2));
    
                            var targetPosition = actors[perp].mini.transform.position + new Vector3(horiDistance, vertDistance * -1, -30);
    
                            StartCoroutine(MoveObjectTo(projectiles[p], targetPosition, 0.3f, 0.3f, false, true));
                        }
    
                        // A short pause lets the scatter moves finish before the camera zooms to
                        // the defender.
                        yield return new WaitForSeconds(0.3f);
    
                        var zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
                        StartCoroutine(ZoomTo(zoomTarget, 1f));
    
                        // Each projectile flies to the defender in turn. The sound pitch starts at
                        // 1.2 and drops by 1/24 per projectile, to about 0.74 for the last one.
                        for (var p = 0; p < 12; p++) {
                            StartCoroutine(MoveObjectTo(projectiles[p], actors[def].mini.transform.position + new Vector3(0, -24, -30), 0.1f, 0f, true, false));
                            gaudio.PlaySFX(46, 0.4f, 1.2f - p / 24f); //thok
                            yield return new WaitForSeconds(0.1f);
    
                            activeEffects.Add(effects.spawnEffect(53, //smash effect
                                actors[def].mini.transform.position - new Vector3(0, 32, 50), new Color(0.4f, 0.4f, 0.4f)));
    
                            // Per-projectile damage is a single base roll plus the
                            // attack-times-magic bonus. Extra rolls, Inspiring, Touched, Nexus,
                            // Godless, Saturated and the Helpless value are not reapplied here.
                            // Evade, critical and Dispersal are rolled fresh for each hit.
                            damage = CalculateBaseDamage(perp);
                            damage += actors[perp].attack * actors[perp].magic / 100;
    
                            evade = RollDice(100) < dodgeChance;
    
                            criticalDamage = CheckForCriticalHit(perp);
                            // Each projectile's percentage is the stored pre-critical value plus
                            // that projectile's own critical bonus.
                            damagePercent = (int)(preCritDamagePercent + criticalDamage);
                            critical = criticalDamage > 0;
    
                            wardAmount = 1f;
                            if (actors[def].skills.Contains(skill.Dispersal) && !CheckCondition(actors[def], condition.Nexus)) {
                                var wardChance = RollDice(6);
                                switch (wardChance) {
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
    
                            if (critical)
                                damage += 2 + (int)(actors[perp].level / 2);
    
                            damage = (int)(damage * (damagePercent / 100f) + damagePercent / 50f);
                            damage = Mathf.Clamp(damage, 0, 999);
    
                            damage = (int)(damage * wardAmount);
    
                            // Each hit applies one eighth of its computed damage with integer
                            // division, so 16 deals 2 and anything under 8 deals 0. The
                            // zero-damage flag, however, tests the full value. Twelve hits of 16
                            // total 24.
                            ApplyDamage(def, damage / 8, 0, critical, riskDamage, evade, damage == 0);
    
                            // LifeDrain here heals from the full per-projectile damage, not the
                            // eighth that was applied. It reads the defender's HP after the hit,
                            // so the heal is at least 1 and at most the defender's remaining HP.
                            if (!evade && damage > 0 && actors[perp].skills.Contains(skill.LifeDrain)) {
                                var healAmount = Mathf.Clamp((int)(damage * 0.1f), 1, actors[def].HP);
                                HealActor(perp, healAmount);
                            }
    
                            // In this branch the zero-damage reactions can fire for each
                            // projectile. Each zero-damage hit can heal the defender or make
                            // someone fumble and end their turn again.
                            if (damage == 0 && !evade) {
                                if (actors[def].skills.Contains(skill.Conversion)) {
                                    yield return new WaitForSeconds(0.2f);
                                    HealActor(def, actors[def].HPMax / 10);
                                }
    
                                if (actors[def].skills.Contains(skill.Backlash)) {
                                    AddCondition(actors[perp], condition.Fumble);
                                    EndCombatTurn(perp);
                                }
    
                                if (actors[perp].skills.Contains(skill.PsychicRipple)) {
                                    ClearCondition(actors[def], condition.Defense);
                                    AddCondition(actors[def], condition.Fumble);
                                    EndCombatTurn(def);
                                }
                            }
                        }
    
    
                        // After the volley, Arximum splash uses the last projectile's damage and
                        // evade. Half of that damage goes to every same-behavior combatant exactly
                        // one tile from the defender by truncated Hyp distance, excluding the
                        // defender.
                        if (actors[perp].skills.Contains(skill.Arximum) && !evade && damage > 0) {
                            var splashdam = damage / 2;
                            var actorList = new List<int>();
                            // Targets are collected into a new list first, and the damage loop
                            // then walks that list, yielding between hits.
                            for (var i = CombatRoster.Count - 1; i >= 0; i--)
                                if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) == 1)
                                    actorList.Add(CombatRoster[i]);
                            foreach (var i in actorList) {
                                yield return new WaitForSeconds(0.1f);
                                activeEffects.Add(effects.spawnEffect(53, //smash effect
                                    actors[i].mini.transform.position - new Vector3(0, 32, 50), new Color(0.4f, 0.4f, 0.4f)));
                                ApplyDamage(i, splashdam, 0, false, 0, false, false);
                            }
                        }
                    } else if (halex) {
                        // Halex plays a long staged animation. It then deals the damage computed
                        // above to the defender and to every same-behavior combatant in range, and
                        // dazes each of them.
                        activeEffects.Add(effects.spawnEffect(22,
                            actors[perp].mini.transform.position - new Vector3(0, 32, 50), new Color(0.4f, 0.4f, 0.4f)));
                        gaudio.PlaySFX(33, 0.6f); //pasu
    
                        var burst = new light();
                        burst.life = 1f;
                        burst.range = 3;
                        burst.color = new Color32(255, 140, 255, 255);
                        burst.grid = actors[perp].position;
                        lightList.Add(burst);
                        yield return new WaitForSeconds(0.3f);
    
                        var zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
    
                        activeEffects.Add(effects.spawnEffect(54, //freeze related effect
                            actors[def].mini.transform.position - new Vector3(0, 32, 50), new Color(1f, 1f, 1f)));
    
                        gaudio.PlaySFX(47, 1f, 1.2f);
                        StartCoroutine(ZoomTo(zoomTarget, 1f));
    
                        // The timing runs 0.3 s, then 1.6 s to the light shake, 2 s to the heavy
                        // shake, and 0.2 s before damage: about 4.1 s in all.
                        yield return new WaitForSeconds(1.6f);
    
                        StartCoroutine(CameraShake(5, 3f));
    
                        yield return new WaitForSeconds(2f);
    
                        StartCoroutine(CameraShake(30, 1.5f));
    
                        burst = new light();
                        burst.life = 2f;
                        burst.range = 6;
                        burst.color = new Color32(255, 140, 255, 255);
                        burst.grid = actors[def].position;
                        lightList.Add(burst);
                        yield return new WaitForSeconds(0.2f);
    
    
                        // The radius is 2, or 3 with Arximum, measured by truncated Hyp distance
                        // from the defender. The scan also finds the defender at distance 0, so it
                        // is removed after taking its own hit and is not hit twice.
                        var range = 2;
                        if (actors[perp].skills.Contains(skill.Arximum))
                            range++;
    
                        var splashdam = damage;
                        var actorList = new List<int>();
                        for (var i = CombatRoster.Count - 1; i >= 0; i--)
                            if (actors[CombatRoster[i]].behavior == actors[def].behavior && (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) <= range)
                                actorList.Add(CombatRoster[i]);
                        // ApplyDamage gets false for both critical and evade here, so the dodge
                        // roll does not stop these hits. Splash targets take the full damage, not
                        // half.
                        ApplyDamage(def, splashdam, 0, false, 0, false, false);
                        AddCondition(actors[def], condition.Daze);
                        actorList.Remove(def);
    
                        foreach (var i in actorList) {
                            yield return new WaitForSeconds(0.1f);
                            ApplyDamage(i, splashdam, 0, false, 0, false, false);
                            AddCondition(actors[i], condition.Daze);
                        }
    
                        // LifeDrain still checks evade even though these hits ignore it. It heals
                        // from one hit's damage, however many targets were struck.
                        if (!evade && damage > 0 && actors[perp].skills.Contains(skill.LifeDrain)) {
                            var healAmount = Mathf.Clamp((int)(damage * 0.1f), 1, actors[def].HP);
                            HealActor(perp, healAmount);
                        }
                    } else if (solaris) {
                        // Solaris gives an undead defender a fixed large hit and spreads splash
                        // damage further.
                        var isUndead = false;
                        var splodeRange = 0;
    
                        // Replace removes each listed word and its trailing space wherever it
                        // appears in crime. The remaining base creature type is then compared
                        // against the undead list.
                        var testString = actors[def].crime.Replace("Lurking ", string.Empty);
                        testString = testString.Replace("Boss ", string.Empty);
                        testString = testString.Replace("Summoned ", string.Empty);
                        testString = testString.Replace("Idle ", string.Empty);
                        testString = testString.Replace("Static ", string.Empty);
    
                        switch (testString) {
                            case "Ghost":
                            case "Phantom":
                            case "Vampire":
                            case "Nosferatu":
                            case "Mohrg":
                            case "Wraith":
                            case "Revenant":
                            case "Mummy":
                            case "Pharoah":
                            case "Zombie":
                            case "Fresh Zombie":
                            case "Skeleton":
                            case "Draugr":
                            case "Banshee":
                            case "Llorona":
                            case "Lantern Wight":
                                isUndead = true;
                                break;
                        }
    
                        // These specific actor names count as undead whatever their crime string
                        // says.
                        switch (actors[def].name) {
                            case "Byrne":
                            case "Frico":
                            case "Lord Magister Josiah":
                            case "Rakanratep":
                                isUndead = true;
                                break;
                        }
    
    
                        // An undead target cannot evade. Its computed damage is replaced by
                        // Random.Range(500, 600), an int from 500 to 599 because the int upper
                        // bound is exclusive, and splodeRange becomes 2.
                        if (isUndead) {
                            evade = false;
                            damage = Random.Range(500, 600);
                            splodeRange += 2;
                        }
    
                        activeEffects.Add(effects.spawnEffect(23,
                            actors[perp].mini.transform.position - new Vector3(0, 32, 50), new Color(0.4f, 0.4f, 0.4f)));
                        gaudio.PlaySFX(31, 0.6f); //su
    
                        yield return new WaitForSeconds(0.3f);
    
                        var zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
    
                        activeEffects.Add(effects.spawnEffect(55, //geled related effect
                            actors[def].mini.transform.position - new Vector3(0, 32, 50), new Color(1f, 1f, 1f)));
                        gaudio.PlaySFX(48, 1f, 1.2f); //gyaat
    
                        var burst = new light();
                        burst.life = 1f;
                        burst.range = 3;
                        burst.color = new Color32(255, 140, 50, 255);
                        burst.grid = actors[perp].position;
                        lightList.Add(burst);
                        StartCoroutine(ZoomTo(zoomTarget, 1f));
    
                        // The staging follows the halex timing of 0.3 s, 1.6 s, 2 s and 0.2 s. The
                        // first light is on the caster, then two more are on the defender.
                        yield return new WaitForSeconds(1.6f);
                        StartCoroutine(CameraShake(5, 3f));
    
                        burst = new light();
                        burst.life = 1f;
                        burst.range = 6;
                        burst.color = new Color32(255, 200, 130, 255);
                        burst.grid = actors[def].position;
                        lightList.Add(burst);
                        yield return new WaitForSeconds(2f);
                        StartCoroutine(CameraShake(30, 1.5f));
    
                        burst = new light();
                        burst.life = 2f;
                        burst.range = 6;
                        burst.color = new Color32(255, 140, 50, 255);
                        burst.grid = actors[def].position;
                        lightList.Add(burst);
                        yield return new WaitForSeconds(0.2f);
    
                        if (!evade && damage > 0 && actors[perp].skills.Contains(skill.LifeDrain)) {
                            var healAmount = Mathf.Clamp((int)(damage * 0.1f), 1, actors[def].HP);
                            HealActor(perp, healAmount);
                        }
    
                        activeEffects.Add(effects.spawnEffect(28,
                            actors[def].mini.transform.position - new Vector3(0, 32, 50), new Color(1f, 1f, 1f)));
    
                        // The defender gets Pain after this call whether or not it evaded.
                        ApplyDamage(def, damage, 0, critical, riskDamage, evade, damage == 0);
                        AddCondition(actors[def], condition.Pain);
    
                        // By operator precedence this reads (Arximum and a landed hit) or
                        // splodeRange > 0, so undead targets always splash, even without Arximum.
                        // The radius is 1 plus splodeRange, which is 3 for undead. Each target
                        // also needs ClearPathBetween from the defender. Splash damage is half, so
                        // 250 to 299 for an undead hit.
                        if (actors[perp].skills.Contains(skill.Arximum) && !evade && damage > 0 || splodeRange > 0) {
                            var splashdam = damage / 2;
                            var actorList = new List<int>();
                            for (var i = CombatRoster.Count - 1; i >= 0; i--)
                                if (actors[CombatRoster[i]].behavior == actors[def].behavior &&
                                    CombatRoster[i] != def &&
                                    (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) <= 1 + splodeRange &&
                                    ClearPathBetween(actors[def].position, actors[CombatRoster[i]].position))
                                    actorList.Add(CombatRoster[i]);
                            foreach (var i in actorList) {
                                yield return new WaitForSeconds(0.2f);
                                activeEffects.Add(effects.spawnEffect(28,
                                    actors[i].mini.transform.position - new Vector3(0, 32, 50), new Color(1f, 1f, 1f)));
                                ApplyDamage(i, splashdam, 0, false, 0, false, false);
                            }
                        }
                    } else if (gustomancy) {
                        // In gustomancy, the launch effect and the projectile start at whoseTurn's
                        // position rather than perp's. The projectile rises first, then
                        // accelerates onto the defender.
                        activeEffects.Add(effects.spawnEffect(86,
                            actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
    
                        var lightCol = new Color32(140, 0, 250, 255);
                        var burst = new light();
                        burst.life = 2f;
                        burst.range = 12;
                        burst.color = lightCol;
                        burst.grid = actors[perp].position;
                        lightList.Add(burst);
                        gaudio.PlaySFX(53, 0.6f, 0.6f);
                        yield return new WaitForSeconds(1f);
    
                        var projectile = effects.spawnEffect(88, //spell projectile effect
                            GetCoordsFromPoint(actors[whoseTurn].position, 10));
    
                        // z stays at 20 for the whole flight. The rise starts phase at 0.5, the
                        // SmoothStep midpoint, so the projectile begins 50 units below its spawn
                        // point. Adding Time.deltaTime each frame makes the rise last about half a
                        // second.
                        var originalPosition = new Vector3(projectile.transform.position.x, projectile.transform.position.y, 20);
                        var takeoffPosition = originalPosition + new Vector3(0, -100, 0);
                        var phase = 0.5f;
                        while (phase < 1) {
                            var tempPos = new Vector3(Mathf.SmoothStep(originalPosition.x, takeoffPosition.x, phase), Mathf.SmoothStep(originalPosition.y, takeoffPosition.y, phase), originalPosition.z);
                            projectile.transform.position = tempPos;
                            yield return new WaitForSeconds(0);
                            phase += Time.deltaTime;
                        }
    
                        gaudio.PlaySFX(54, 0.6f, 0.7f);
                        var targetPosition = GetCoordsFromPoint(actors[def].position, 0) + new Vector3(0, -32, 0);
                        var zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
                        StartCoroutine(ZoomTo(zoomTarget, 0.6f));
    
                        // In the second leg, accel is multiplied by 1.2 before it is added to
                        // phase. The steps start at 0.0006, then 0.00072, so the projectile speeds
                        // up as it nears the target.
                        phase = 0f;
                        var accel = 0.0005f;
                        while (phase < 1) {
                            var tempPos = new Vector3(Mathf.Lerp(takeoffPosition.x, targetPosition.x, phase), Mathf.Lerp(takeoffPosition.y, targetPosition.y, phase), originalPosition.z);
                            projectile.transform.position = tempPos;
                            yield return new WaitForSeconds(oneFrame);
                            accel *= 1.2f;
                            Mathf.Clamp(accel, 0, 0.002f);
                            phase += accel;
                        }
    
                        {
                            // The loop exits as soon as phase reaches 1, after drawing a position
                            // with phase still below 1. This step places the projectile exactly on
                            // the target for the final frame.
                            var tempPos = new Vector3(Mathf.Lerp(takeoffPosition.x, targetPosition.x, 1f), Mathf.Lerp(takeoffPosition.y, targetPosition.y, 1f), originalPosition.z);
                            projectile.transform.position = tempPos;
                        }
                        yield return new WaitForSeconds(oneFrame);
    
                        // Emission and looping are switched off on every particle system under the
                        // projectile, so no new particles spawn after impact.
                        var childPS = projectile.GetComponentsInChildren<ParticleSystem>();
                        for (var i = 0; i < childPS.Length; i++) {
                            childPS[i].enableEmission = false;
                            childPS[i].loop = false;
                        }
    
                        var thisPS = projectile.GetComponentsInChildren<ParticleSystem>();
                        for (var i = 0; i < thisPS.Length; i++) {
                            thisPS[i].enableEmission = false;
                            thisPS[i].loop = false;
                        }
    
                        // The shake and impact effect show only on a hit. The damage call below
                        // still runs on a miss and receives the evade flag.
                        if (!evade) {
                            StartCoroutine(CameraShake(60, 1f));
                            activeEffects.Add(effects.spawnEffect(87, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //steel impact
                        }
    
                        if (!evade && damage > 0 && actors[perp].skills.Contains(skill.LifeDrain)) {
                            var healAmount = Mathf.Clamp((int)(damage * 0.1f), 1, actors[def].HP);
                            HealActor(perp, healAmount);
                        }
    
                        ApplyDamage(def, damage, 0, critical, riskDamage, evade, damage == 0);
    
                        // An item is dropped at the defender's position on every gustomancy cast,
                        // hit or miss, and at each splash target below.
                        DropItem(GetItem("Moist Cake"), actors[def].position);
    
    
                        // This is the same adjacent-only Arximum splash as in bifrost, using this
                        // cast's single damage value.
                        if (actors[perp].skills.Contains(skill.Arximum) && !evade && damage > 0) {
                            var splashdam = damage / 2;
                            var actorList = new List<int>();
                            for (var i = CombatRoster.Count - 1; i >= 0; i--)
                                if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) == 1)
                                    actorList.Add(CombatRoster[i]);
                            foreach (var i in actorList) {
                                yield return new WaitForSeconds(0.2f);
                                activeEffects.Add(effects.spawnEffect(87, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //steel impact
                                ApplyDamage(i, splashdam, 0, false, 0, false, false);
                                DropItem(GetItem("Moist Cake"), actors[i].position);
                            }
                        }
                    } else {
                        // In the default branch, the projectile, launch effects, sounds and light
                        // color follow element. Arcus and any element without a case fall to the
                        // default case.
                        GameObject projectile;
                        Color32 lightCol;
                        switch (element) {
                            default:
                                projectile = effects.spawnEffect(63, //arcane projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(15, 1f); //pew
                                activeEffects.Add(effects.spawnEffect(15, //smash effect
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), new Color(0.4f, 0.4f, 0.4f)));
                                gaudio.PlaySFX(14, 0.6f);
                                lightCol = new Color32(200, 200, 200, 255);
                                break;
                            case magicType.Lux:
                                projectile = effects.spawnEffect(58, //lux projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(34, 1f); //kakon
                                activeEffects.Add(effects.spawnEffect(22, //pasu
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
                                gaudio.PlaySFX(33, 0.6f);
                                lightCol = new Color32(255, 200, 255, 255);
                                break;
                            case magicType.Max:
                                projectile = effects.spawnEffect(59, //magmax projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(32, 1f); //kashu
                                activeEffects.Add(effects.spawnEffect(23, //su
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
                                gaudio.PlaySFX(31, 0.6f);
                                lightCol = new Color32(255, 200, 200, 255);
                                break;
                            case magicType.Nix:
                                projectile = effects.spawnEffect(60, //nix projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(30, 1f); //kokyuu
                                activeEffects.Add(effects.spawnEffect(24, //geled
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
                                gaudio.PlaySFX(29, 0.6f); //gon
                                lightCol = new Color32(200, 200, 255, 255);
                                break;
                            case magicType.Pox:
                                projectile = effects.spawnEffect(61, //pox projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(27, 1f); //keho
                                activeEffects.Add(effects.spawnEffect(25, //blip
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
                                gaudio.PlaySFX(28, 0.6f);
                                lightCol = new Color32(128, 128, 0, 255);
                                break;
                            case magicType.Rex:
                                projectile = effects.spawnEffect(62, //rex projectile
                                    GetCoordsFromPoint(actors[whoseTurn].position, 10));
                                gaudio.PlaySFX(26, 1f); //ken
                                activeEffects.Add(effects.spawnEffect(26, //blitz
                                    actors[whoseTurn].mini.transform.position - new Vector3(0, 32, 10), Color.white));
                                gaudio.PlaySFX(25, 0.6f);
                                lightCol = new Color32(200, 255, 200, 255);
                                break;
                        }
    
                        var burst = new light();
                        burst.life = 2f;
                        burst.range = 6;
                        burst.color = lightCol;
                        burst.grid = actors[perp].position;
                        lightList.Add(burst);
    
                        // This is the same rise and accelerating flight as in gustomancy.
                        var originalPosition = new Vector3(projectile.transform.position.x, projectile.transform.position.y, 20);
                        var takeoffPosition = originalPosition + new Vector3(0, -100, 0);
                        var phase = 0.5f;
                        while (phase < 1) {
                            var tempPos = new Vector3(Mathf.SmoothStep(originalPosition.x, takeoffPosition.x, phase), Mathf.SmoothStep(originalPosition.y, takeoffPosition.y, phase), originalPosition.z);
                            projectile.transform.position = tempPos;
                            yield return new WaitForSeconds(0);
                            phase += Time.deltaTime;
                        }
    
                        var targetPosition = GetCoordsFromPoint(actors[def].position, 0) + new Vector3(0, -32, 0);
                        var zoomTarget = new Vector2(actors[def].mini.transform.position.x, actors[def].mini.transform.position.y);
                        StartCoroutine(ZoomTo(zoomTarget, 0.6f));
    
                        phase = 0f;
                        var accel = 0.0005f;
                        while (phase < 1) {
                            var tempPos = new Vector3(Mathf.Lerp(takeoffPosition.x, targetPosition.x, phase), Mathf.Lerp(takeoffPosition.y, targetPosition.y, phase), originalPosition.z);
                            projectile.transform.position = tempPos;
                            yield return new WaitForSeconds(oneFrame);
                            accel *= 1.2f;
                            Mathf.Clamp(accel, 0, 0.002f);
                            phase += accel;
                        }
    
                        {
                            var tempPos = new Vector3(Mathf.Lerp(takeoffPosition.x, targetPosition.x, 1f), Mathf.Lerp(takeoffPosition.y, targetPosition.y, 1f), originalPosition.z);
                            projectile.transform.position = tempPos;
                        }
                        yield return new WaitForSeconds(oneFrame);
    
                        var childPS = projectile.GetComponentsInChildren<ParticleSystem>();
                        for (var i = 0; i < childPS.Length; i++) {
                            childPS[i].enableEmission = false;
                            childPS[i].loop = false;
                        }
    
                        // This reads the root's own ParticleSystem with GetComponent, so the next
                        // two lines need the projectile's root to carry one.
                        var thisPS = projectile.GetComponent<ParticleSystem>();
                        thisPS.enableEmission = false;
                        thisPS.loop = false;
    
                        if (!evade) {
                            // The impact effect is chosen per element and appears only on a hit.
                            switch (element) {
                                default:
                                    activeEffects.Add(effects.spawnEffect(7, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //thunder impact
                                    break;
                                case magicType.Lux:
                                    activeEffects.Add(effects.spawnEffect(27, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //lux impact
                                    break;
                                case magicType.Max:
                                    activeEffects.Add(effects.spawnEffect(28, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //max impact
                                    break;
                                case magicType.Nix:
                                    activeEffects.Add(effects.spawnEffect(29, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //nix impact
                                    break;
                                case magicType.Pox:
                                    activeEffects.Add(effects.spawnEffect(30, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //pox impact
                                    break;
                                case magicType.Rex:
                                    activeEffects.Add(effects.spawnEffect(31, actors[def].mini.transform.position + new Vector3(0, -48, -50))); //rex impact
                                    break;
                            }
    
                            // Imarcus adds an element-specific condition on a landed, non-zero
                            // hit, unless the defender is in Defense. Arcus has no case here and
                            // adds nothing.
                            if (actors[perp].skills.Contains(skill.Imarcus) && !CheckCondition(actors[def], condition.Defense) && damage > 0 && !evade)
                                switch (element) {
                                    case magicType.Lux:
                                        AddCondition(actors[def], condition.Daze);
                                        break;
                                    case magicType.Max:
                                        AddCondition(actors[def], condition.Pain);
                                        break;
                                    case magicType.Nix:
                                        AddCondition(actors[def], condition.Nexus);
                                        break;
                                    case magicType.Pox:
                                        AddCondition(actors[def], condition.Poison);
                                        break;
                                    case magicType.Rex:
                                        AddCondition(actors[def], condition.Entangle);
                                        break;
                                }
                        }
    
                        // The heal is computed before ApplyDamage, so its cap uses the defender's
                        // HP before this hit. Damage 25 heals 2; damage 5 rounds to 0 and is
                        // raised to 1.
                        if (!evade && damage > 0 && actors[perp].skills.Contains(skill.LifeDrain)) {
                            var healAmount = Mathf.Clamp((int)(damage * 0.1f), 1, actors[def].HP);
                            HealActor(perp, healAmount);
                        }
    
                        // Both the evade flag and the result of damage == 0 are passed, even on a
                        // miss.
                        ApplyDamage(def, damage, 0, critical, riskDamage, evade, damage == 0);
    
                        // Each splash hit reuses the element's impact effect at the neighbour. It
                        // deals half damage with no critical, no risk damage and evade false.
                        if (actors[perp].skills.Contains(skill.Arximum) && !evade && damage > 0) {
                            var splashdam = damage / 2;
                            var actorList = new List<int>();
                            for (var i = CombatRoster.Count - 1; i >= 0; i--)
                                if (actors[CombatRoster[i]].behavior == actors[def].behavior && CombatRoster[i] != def && (int)Gmath.Hyp(actors[def].position, actors[CombatRoster[i]].position) == 1)
                                    actorList.Add(CombatRoster[i]);
                            foreach (var i in actorList) {
                                yield return new WaitForSeconds(0.2f);
                                switch (element) {
                                    default:
                                        activeEffects.Add(effects.spawnEffect(7, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //thunder impact
                                        break;
                                    case magicType.Lux:
                                        activeEffects.Add(effects.spawnEffect(27, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //lux impact
                                        break;
                                    case magicType.Max:
                                        activeEffects.Add(effects.spawnEffect(28, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //max impact
                                        break;
                                    case magicType.Nix:
                                        activeEffects.Add(effects.spawnEffect(29, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //nix impact
                                        break;
                                    case magicType.Pox:
                                        activeEffects.Add(effects.spawnEffect(30, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //pox impact
                                        break;
                                    case magicType.Rex:
                                        activeEffects.Add(effects.spawnEffect(31, actors[i].mini.transform.position + new Vector3(0, -48, -50))); //rex impact
                                        break;
                                }
    
                                ApplyDamage(i, splashdam, 0, false, 0, false, false);
                            }
                        }
                    }
    
                    // CheckForDeath runs at least once, and again after each call that returns
                    // true.
                    var abd = true;
                    while (abd)
                        abd = CheckForDeath();
    
    
                    // These reactions read damage and evade as the chosen branch left them; for
                    // bifrost, those are the last projectile's values. Conversion heals the
                    // defender by a tenth of its max HP. Backlash makes the caster fumble and ends
                    // its turn. PsychicRipple strips the defender's Defense, makes it fumble and
                    // ends its turn.
                    if (damage == 0 && !evade) {
                        if (actors[def].skills.Contains(skill.Conversion)) {
                            yield return new WaitForSeconds(0.2f);
                            HealActor(def, actors[def].HPMax / 10);
                        }
    
                        if (actors[def].skills.Contains(skill.Backlash)) {
                            AddCondition(actors[perp], condition.Fumble);
                            EndCombatTurn(perp);
                        }
    
                        if (actors[perp].skills.Contains(skill.PsychicRipple)) {
                            ClearCondition(actors[def], condition.Defense);
                            AddCondition(actors[def], condition.Fumble);
                            EndCombatTurn(def);
                        }
                    }
    
                    // A short pause before the turn is advanced.
                    yield return new WaitForSeconds(0.3f);
    
                    // Risk changes only for reckless casts in combat. Such a cast skips
                    // ProcessSlip and EndCombatTurn unless the gauge fills.
                    if (reckless) {
                        if (inCombat) {
                            // A non-positive increase is raised to 0.1, so each reckless cast adds
                            // something, and risk is kept within 0..1. With risk 0.5 and an
                            // increase of 0.6, the sum 1.1 clamps to 1 and the full-gauge branch
                            // runs.
                            if (riskIncrease <= 0)
                                riskIncrease = 0.1f;
                            a.risk = Mathf.Clamp(a.risk + riskIncrease, 0, 1);
                            if (a.risk < 1) {
                                // Below full risk, the front entry of ActiveRoster moves to the
                                // back, so the whoseTurn assignment at the end picks the next
                                // entry.
                                if (ActiveRoster.Count > 0) {
                                    ActiveRoster.Add(ActiveRoster[0]);
                                    ActiveRoster.RemoveAt(0);
                                }
                            } else {
                                // When whoseTurn is 3 or less, a full gauge shows the floating
                                // text and raises XPBonus. It rises by 0.1 while below 1, then by
                                // 0.02; for example, 0.95 becomes 1.05, and each later step adds
                                // 0.02.
                                if (whoseTurn <= 3) {
                                    AddFloatingText("Daredevil!", a.position, Color.white, 2, 1.5f);
                                    if (XPBonus < 1f)
                                        XPBonus += 0.1f;
                                    else
                                        XPBonus += 0.02f;
                                }
    
                                // The full-gauge effects act on whoseTurn, not perp. Defense is
                                // added, and Toughness heals HPMax divided by actorOffset.
                                AddCondition(actors[whoseTurn], condition.Defense);
                                if (actors[whoseTurn].skills.Contains(skill.Toughness)) {
                                    HealActor(whoseTurn, actors[whoseTurn].HPMax / actorOffset);
                                    yield return new WaitForSeconds(0.3f);
                                }
    
                                // A copy of CombatRoster is enumerated, so changes to the roster
                                // during the yields and heals cannot break the loop. EnergyWave
                                // resets risk to 0 for every same-behavior combatant, the current
                                // actor included. HealingAura heals those within distance 1, which
                                // also covers the current actor at distance 0.
                                foreach (var i in new List<int>(CombatRoster))
                                    if (actors[i].behavior == actors[whoseTurn].behavior) {
                                        if (actors[whoseTurn].skills.Contains(skill.EnergyWave)) {
                                            actors[i].risk = 0;
                                            if (ActiveRoster.Contains(i)) {
                                                activeEffects.Add(effects.spawnEffect(21, actors[i].mini.transform.position + new Vector3(0, -30, -50))); //gush
                                                gaudio.PlaySFX(24, 0.8f, 1f, 0.2f);
                                            }
                                        }
    
                                        if ((int)Gmath.Hyp(actors[i].position, actors[whoseTurn].position) <= 1 && actors[whoseTurn].skills.Contains(skill.HealingAura)) {
                                            HealActor(i, actors[i].HPMax / actorOffset);
                                            yield return new WaitForSeconds(0.3f);
                                        }
                                    }
    
                                // ProcessSlip runs, then EndCombatTurn for whoever is at the front
                                // of ActiveRoster. The count check avoids indexing an empty
                                // roster.
                                ProcessSlip();
                                if (ActiveRoster.Count > 0)
                                    EndCombatTurn(ActiveRoster[0]);
                            }
                        }
                    } else if (inCombat) {
                        // A non-reckless cast in combat ends the turn the same way, without
                        // touching risk.
                        ProcessSlip();
                        if (ActiveRoster.Count > 0)
                            EndCombatTurn(ActiveRoster[0]);
                    }
                } else if (inCombat) {
                    // A failed cast in combat gives whoseTurn Fumble and ends the turn. Outside
                    // combat, a failed cast only goes on to the shared final steps below.
                    AddCondition(actors[whoseTurn], condition.Fumble);
                    ProcessSlip();
                    if (ActiveRoster.Count > 0)
                        EndCombatTurn(ActiveRoster[0]);
                }
    
                // Waits one frame, then sets ready back to true and takes whoseTurn from the front
                // of ActiveRoster if the roster is not empty.
                yield return new WaitForSeconds(oneFrame);
                ready = true;
                if (ActiveRoster.Count > 0)
                    whoseTurn = ActiveRoster[0];
    
                // ProcessCannibalism runs at the end of every path, in or out of combat and
                // whether the cast succeeded or failed.
                ProcessCannibalism();
            }
    
    #endregion
}
