/*
 * Plain holder for a panel object, its text labels and its sprites; the empty constructor leaves
 * every field null.
 */
using UnityEngine;

public class QuickPanel
{
	public GameObject panel;
	public TextMesh title;
	public TextMesh rClick;
	public TextMesh lClick;
	public tk2dSprite hearts;
	public tk2dSprite frontGauge;
	public tk2dSprite backGauge;
	public tk2dSprite lWing;
	public tk2dSprite rWing;
	public tk2dSprite endTurn;
	
	public QuickPanel() {
	}
}
