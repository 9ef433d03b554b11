/*
 * Sets MapExplore.selectedSkill to this object's skill while hovered and resets it to None on
 * exit. Awake overwrites any inspector value with None, so thisSkill must be assigned after Awake.
 */
using UnityEngine;

public class SkillMouseoverScript : MonoBehaviour {

    public skill thisSkill;

    void Awake()
    {
        thisSkill = skill.None;
    }

	void OnMouseEnter()
	{
        MapExplore.selectedSkill = thisSkill;
	}

	void OnMouseExit()
	{
        MapExplore.selectedSkill = skill.None;
    }
}
