/*
 * A static table of smithing recipes, each combining two item names into one output name, filled
 * once per LookupScript Awake. Most weapon lines upgrade by combining two identical items, step by
 * step, ending in a "Soul" item. The rod and tome lines also branch when combined with one of five
 * gems. Rings take a gem, and an obsidian line builds a figure part by part. The table only stores
 * names, and how they are matched is left to whatever reads recipes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One recipe row pairing two input item names with one output item name.
/// </summary>
public class SmithRecipe
{
    /// <summary>
    /// The two inputs can be the same name, as in most upgrade steps, or differ, as in gem and part
    /// recipes.
    /// </summary>
    public string input1;
    public string input2;
    public string output;

    public SmithRecipe(string i1, string i2, string op)
    {
        input1 = i1;
        input2 = i2;
        output = op;
    }
}

public class LookupScript : MonoBehaviour
{
    /// <summary>
    /// Static and only appended to here, so each LookupScript instance that wakes adds the full
    /// table again.
    /// </summary>
    public static List<SmithRecipe> recipes = new List<SmithRecipe>();

    /// <summary>
    /// Awake runs before any Start, so the table is filled before other scripts' Start methods read
    /// it.
    /// </summary>
    void Awake()
    {
        PopulateRecipesList();
    }

    void PopulateRecipesList()
    {
        // 69 entries in all. In the repeated-item lines, each output becomes the next row's input:
        // Worn Knife, Dagger, Baselard, Mandkatch, Assassin Soul.
        recipes.Add(new SmithRecipe("Worn Knife", "Worn Knife", "Dagger"));
        recipes.Add(new SmithRecipe("Dagger", "Dagger", "Baselard"));
        recipes.Add(new SmithRecipe("Baselard", "Baselard", "Mandkatch"));
        recipes.Add(new SmithRecipe("Mandkatch", "Mandkatch", "Assassin Soul"));
        recipes.Add(new SmithRecipe("Battered Blade", "Battered Blade", "Broadsword"));
        recipes.Add(new SmithRecipe("Broadsword", "Broadsword", "Claymore"));
        recipes.Add(new SmithRecipe("Claymore", "Claymore", "Bradkatch"));
        recipes.Add(new SmithRecipe("Bradkatch", "Bradkatch", "Mercenary Soul"));
        recipes.Add(new SmithRecipe("Crude Pike", "Crude Pike", "Broadhead"));
        recipes.Add(new SmithRecipe("Broadhead", "Broadhead", "Notched Spear"));
        recipes.Add(new SmithRecipe("Notched Spear", "Notched Spear", "Winged Pike"));
        recipes.Add(new SmithRecipe("Winged Pike", "Winged Pike", "Guardian Soul"));
        recipes.Add(new SmithRecipe("Bludgeon", "Bludgeon", "Warhammer"));
        recipes.Add(new SmithRecipe("Warhammer", "Warhammer", "Morgenstern"));
        recipes.Add(new SmithRecipe("Morgenstern", "Morgenstern", "Mace"));
        recipes.Add(new SmithRecipe("Mace", "Mace", "Paladin Soul"));
        recipes.Add(new SmithRecipe("Hatchet", "Hatchet", "Waraxe"));
        recipes.Add(new SmithRecipe("Waraxe", "Waraxe", "Bearded Axe"));
        recipes.Add(new SmithRecipe("Bearded Axe", "Bearded Axe", "Jamdkatch"));
        recipes.Add(new SmithRecipe("Jamdkatch", "Jamdkatch", "Marauder Soul"));
        // The bow, pick and axe lines follow the same four-step pattern.
        recipes.Add(new SmithRecipe("Makeshift Bow", "Makeshift Bow", "Recurve Bow"));
        recipes.Add(new SmithRecipe("Recurve Bow", "Recurve Bow", "Stiff Recurve"));
        recipes.Add(new SmithRecipe("Stiff Recurve", "Stiff Recurve", "Compound Arch"));
        recipes.Add(new SmithRecipe("Compound Arch", "Compound Arch", "Shrike Soul"));
        recipes.Add(new SmithRecipe("Rusted Pick", "Rusted Pick", "Warpick"));
        recipes.Add(new SmithRecipe("Warpick", "Warpick", "Warsickle"));
        recipes.Add(new SmithRecipe("Warsickle", "Warsickle", "Warscythe"));
        recipes.Add(new SmithRecipe("Warscythe", "Warscythe", "Mantis Soul"));
        // The whip line has five steps rather than four before its Soul.
        recipes.Add(new SmithRecipe("Tough Rope", "Tough Rope", "Rope Whip"));
        recipes.Add(new SmithRecipe("Rope Whip", "Rope Whip", "Rawhide Whip"));
        recipes.Add(new SmithRecipe("Rawhide Whip", "Rawhide Whip", "Supple Rawhide"));
        recipes.Add(new SmithRecipe("Supple Rawhide", "Supple Rawhide", "Cable Whip"));
        recipes.Add(new SmithRecipe("Cable Whip", "Cable Whip", "Wasp Soul"));
        recipes.Add(new SmithRecipe("Warped Branch", "Warped Branch", "Hedge Rod"));
        recipes.Add(new SmithRecipe("Hedge Rod", "Hedge Rod", "Divining Rod"));
        recipes.Add(new SmithRecipe("Divining Rod", "Divining Rod", "Magus Rod"));
        // Magus Rod is input1 of six rows, so input2 alone decides which of them applies.
        recipes.Add(new SmithRecipe("Magus Rod", "Magus Rod", "Mountain Soul"));
        // Each of the five gems turns Magus Rod into a different rod.
        recipes.Add(new SmithRecipe("Magus Rod", "Sapphire", "Spellbinder Rod"));
        recipes.Add(new SmithRecipe("Magus Rod", "Ruby", "Blast Rod"));
        recipes.Add(new SmithRecipe("Magus Rod", "Emerald", "Flourish Rod"));
        recipes.Add(new SmithRecipe("Magus Rod", "Diamond", "Flash Rod"));
        recipes.Add(new SmithRecipe("Magus Rod", "Onyx", "Entropy Rod"));
        recipes.Add(new SmithRecipe("Salvaged Mantra", "Salvaged Mantra", "Abstract Print"));
        recipes.Add(new SmithRecipe("Abstract Print", "Abstract Print", "Taboo Manifest"));
        recipes.Add(new SmithRecipe("Taboo Manifest", "Taboo Manifest", "Arcane Tome"));
        recipes.Add(new SmithRecipe("Arcane Tome", "Arcane Tome", "Spark Soul"));
        // Arcane Tome branches the same way as Magus Rod, pairing with each gem.
        recipes.Add(new SmithRecipe("Arcane Tome", "Ruby", "Maxicon"));
        recipes.Add(new SmithRecipe("Arcane Tome", "Sapphire", "Nixicon"));
        recipes.Add(new SmithRecipe("Arcane Tome", "Emerald", "Rexicon"));
        recipes.Add(new SmithRecipe("Arcane Tome", "Diamond", "Luxicon"));
        recipes.Add(new SmithRecipe("Arcane Tome", "Onyx", "Poxicon"));
        // Stud Buckler has only an Onyx recipe and no repeated-item chain.
        recipes.Add(new SmithRecipe("Stud Buckler", "Onyx", "Void Buckler"));
        // Lucky Ring plus any of the five gems gives the matching gem ring.
        recipes.Add(new SmithRecipe("Lucky Ring", "Ruby", "Ruby Ring"));
        recipes.Add(new SmithRecipe("Lucky Ring", "Sapphire", "Sapphire Ring"));
        recipes.Add(new SmithRecipe("Lucky Ring", "Emerald", "Emerald Ring"));
        recipes.Add(new SmithRecipe("Lucky Ring", "Diamond", "Diamond Ring"));
        recipes.Add(new SmithRecipe("Lucky Ring", "Onyx", "Onyx Ring"));
        // Pairs of identical obsidian make the parts used further down.
        recipes.Add(new SmithRecipe("Toad Obsidian", "Toad Obsidian", "Obsidian Arm"));
        recipes.Add(new SmithRecipe("Beast Obsidian", "Beast Obsidian", "Obsidian Head"));
        recipes.Add(new SmithRecipe("Warm Obsidian", "Warm Obsidian", "Obsidian Leg"));
        // Two Jagged Obsidian make the starting figure, which the rows below build up.
        recipes.Add(new SmithRecipe("Jagged Obsidian", "Jagged Obsidian", "Legless Devil"));
        recipes.Add(new SmithRecipe("Glittering Obsidian", "Glittering Obsidian", "Obsidian Wing"));
        // Each step adds one part: two legs, two arms, two wings, then a head.
        recipes.Add(new SmithRecipe("Legless Devil", "Obsidian Leg", "One-Legged Devil"));
        recipes.Add(new SmithRecipe("One-Legged Devil", "Obsidian Leg", "Armless Devil"));
        recipes.Add(new SmithRecipe("Armless Devil", "Obsidian Arm", "One-Armed Devil"));
        recipes.Add(new SmithRecipe("One-Armed Devil", "Obsidian Arm", "Wingless Devil"));
        recipes.Add(new SmithRecipe("Wingless Devil", "Obsidian Wing", "One-Winged Devil"));
        recipes.Add(new SmithRecipe("One-Winged Devil", "Obsidian Wing", "Headless Devil"));
        // The last row, Headless Devil plus Obsidian Head, yields Devil Adonis.
        recipes.Add(new SmithRecipe("Headless Devil", "Obsidian Head", "Devil Adonis"));
    }
}
