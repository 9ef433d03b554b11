using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour {

    #region challenge

    /// <summary>
    /// Coroutine that resolves a finished challenge in stages: it locks the buttons, reveals each
    /// button's result with short delays, then applies the outcome for challengeBestResult and
    /// finally tears down the challenge GUI.
    /// </summary>
    private IEnumerator EndChallenge() {
        // The trigger flag is cleared before the first yield, so it reads false for the whole run
        // of this coroutine.
        triggerChallengeEnd = false;
        // Only the click components are destroyed here, so the buttons can no longer be pressed
        // but stay on screen for the reveal below.
        foreach (GameObject go in challengeButtons) {
            if (go != null) {
                Destroy(go.GetComponent<tk2dButton>());
                Destroy(go.GetComponent(typeof(tk2dUIItem)));
            }
        }

        yield return new WaitForSeconds(0.5f);

        // The bound of 12 matches the size that challengeButtons is reset to at the end of this
        // method.
        for (int i = 0; i < 12; i++) {
            if (challengeButtons[i] != null) {
                tk2dSprite spr = challengeButtons[i].GetComponent(typeof(tk2dSprite)) as tk2dSprite;
                // Buttons whose sprite id Gmath.CheckRange places in 109 to 112 are skipped and
                // get no sound, effect or delay; the rest get a result sprite counted down from
                // 112, so a result of 3 gives 109 and a result of 0 gives 112.
                if (!Gmath.CheckRange(spr.spriteId, 109f, 112f)) {
                    spr.SetSprite(112 - challengeResults[i]);

                    gaudio.PlaySFX(5, 1f, 1f, 0.8f, 0f, 1);
                    activeEffects.Add(effects.spawnEffect(2, spr.transform.position + new Vector3(0f, -12f, 0.8f)));

                    // This short pause per flipped button makes the results appear one after
                    // another.
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
        yield return new WaitForSeconds(1f);

        // This is true for any nonzero best result, including negative ones.
        if (challengeBestResult == 0) {
            priorityGuiSwitch = false;
        } else {
            priorityGuiSwitch = true;
        }

        // The default branch handles every value other than 2 and 3, including 0 and 1.
        switch (challengeBestResult) {
            default:
                {
                    // Damage is a quarter of HPMax, truncated: with HPMax 30 it is 7, and halving
                    // with integer division gives 3.
                    int damage = (int)((float)actors[whoseTurn].HPMax * 0.25f);
                    // At most one of the two halvings can apply, because each needs a different
                    // challengeStat.
                    if (actors[whoseTurn].skills.Contains(skill.Stamina) && challengeStat == "force")
                        damage /= 2;
                    if (actors[whoseTurn].skills.Contains(skill.Reflexive) && challengeStat == "guile")
                        damage /= 2;

                    ApplyDamage(whoseTurn, damage, 0, false, 0f);
                    // A result of 1 still takes full damage; it only adds the BARELY text.
                    if (challengeBestResult == 1)
                        AddFloatingText("BARELY", new Point(actors[whoseTurn].position.x + 1, actors[whoseTurn].position.y + 1), Color.white, 2, 1.5f);
                    light challengeFailBurst = new light();
                    Vector3 challengeFailPos = actors[whoseTurn].mini.transform.position;
                    // The default case covers "force" and any stat string not listed, and gives a
                    // red burst.
                    switch (challengeStat) {
                        default:
                            activeEffects.Add(effects.spawnEffect(9, new Vector3(challengeFailPos.x, challengeFailPos.y - 52f, 10f)));
                            challengeFailBurst.life = 1f;
                            challengeFailBurst.range = 8;
                            challengeFailBurst.color = new Color32(255, 90, 90, 255);
                            challengeFailBurst.grid = actors[whoseTurn].position;
                            break;
                        case "guile":
                            activeEffects.Add(effects.spawnEffect(10, new Vector3(challengeFailPos.x, challengeFailPos.y - 52f, 10f)));
                            challengeFailBurst.life = 1f;
                            challengeFailBurst.range = 8;
                            challengeFailBurst.color = new Color32(255, 200, 90, 255);
                            challengeFailBurst.grid = actors[whoseTurn].position;
                            break;
                        case "magic":
                            activeEffects.Add(effects.spawnEffect(7, new Vector3(challengeFailPos.x, challengeFailPos.y - 52f, 10f)));
                            challengeFailBurst.life = 1f;
                            challengeFailBurst.range = 8;
                            challengeFailBurst.color = new Color32(90, 200, 255, 255);
                            challengeFailBurst.grid = actors[whoseTurn].position;
                            break;
                    }
                    lightList.Add(challengeFailBurst);
                }
                break;
            case 3:
                AddFloatingText("Exp UP", actors[whoseTurn].position, Color.white, 2, 1.5f);
                // The bonus rises in steps of 0.25 until it reaches 1, then by 0.05: 0, 0.25, 0.5,
                // 0.75, 1.0, 1.05.
                if (XPBonus < 1f)
                    XPBonus += 0.25f;
                else
                    XPBonus += 0.05f;
                light challengePerfectBurst = new light();
                Vector3 challengePerfectPos = actors[whoseTurn].mini.transform.position;
                gaudio.PlaySFX(13, 0.8f, 1f, 0f, 0f, 1);
                activeEffects.Add(effects.spawnEffect(12, new Vector3(challengePerfectPos.x, challengePerfectPos.y - 52f, 10f)));
                // This burst has a life of 2, while the fail and good bursts use 1.
                challengePerfectBurst.life = 2f;
                challengePerfectBurst.range = 8;
                challengePerfectBurst.color = new Color32(90, 200, 255, 255);
                challengePerfectBurst.grid = actors[whoseTurn].position;
                lightList.Add(challengePerfectBurst);
                break;
            case 2:
                AddFloatingText("GOOD!", actors[whoseTurn].position, Color.white, 2, 1.5f);
                light challengeOkayBurst = new light();
                Vector3 challengeOkayPos = actors[whoseTurn].mini.transform.position;
                gaudio.PlaySFX(10, 0.8f, 0.9f, 0f, 0f, 1);
                challengeOkayBurst.life = 1f;
                challengeOkayBurst.range = 8;
                challengeOkayBurst.color = new Color32(40, 40, 40, 255);
                challengeOkayBurst.grid = actors[whoseTurn].position;
                lightList.Add(challengeOkayBurst);
                break;
        }

        // Results 2 and 3 can also grant a skill reward that depends on the stat that was tested.
        if (challengeBestResult >= 2) {
            switch (challengeStat) {
                case "force":
                    if (actors[whoseTurn].skills.Contains(skill.GetPumped))
                        HealActor(whoseTurn, actors[whoseTurn].HPMax / 4);
                    break;
                case "guile":
                    if (actors[whoseTurn].skills.Contains(skill.Repurpose)) {
                        // The catalogue is filtered on every call, and one Junk-slot item is
                        // picked at random and dropped on the actor's grid position.
                        List<item> justArtifacts = new List<item>();
                        foreach (item sortItem in ItemCatalogue) {
                            if (sortItem.slot == itemSlot.Junk)
                                justArtifacts.Add(sortItem);
                        }
                        DropItem(justArtifacts[UnityEngine.Random.Range(0, justArtifacts.Count)], actors[whoseTurn].position);
                    }
                    break;
                case "magic":
                    if (actors[whoseTurn].skills.Contains(skill.Alchemy)) {
                        // Potions are picked the same way as the Junk items above, but this branch
                        // needs the Alchemy skill.
                        List<item> justPotions = new List<item>();
                        foreach (item sortItem in ItemCatalogue) {
                            if (sortItem.slot == itemSlot.Potion)
                                justPotions.Add(sortItem);
                        }
                        DropItem(justPotions[UnityEngine.Random.Range(0, justPotions.Count)], actors[whoseTurn].position);
                    }
                    break;
            }
        }

        // The revealed buttons are now destroyed, and the array is replaced with 12 empty slots
        // for the next challenge.
        foreach (GameObject go in challengeButtons) {
            if (go != null)
                Destroy(go.gameObject);
        }
        challengeButtons = new GameObject[12];
        foreach (GameObject go in priorityGui) {
            if (go != null)
                Destroy(go.gameObject);
        }
        priorityGui = new List<GameObject>();

        // CheckForDeath is called again and again until it returns false, so it runs at least
        // once.
        bool abd = true;
        while (abd)
            abd = CheckForDeath();

        // The suspend flag is cleared only after all damage, drops, cleanup and death checks have
        // finished.
        suspend = false;
    }

    #endregion
}
