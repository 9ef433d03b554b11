/*
 * Static fields hold shared state that any code can reach without an instance: sprite and name
 * lists, progress and config objects created when the class loads, a list of holdoverHero records,
 * the cutscene to load (None at start) and a demo flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

    public class Paging : MonoBehaviour
    {

        public static tk2dSpriteCollectionData modsprites;
        public static List<string> modlist;


        public static Progress page = new Progress();
        public static config cfg = new config();

	
	public static List<holdoverHero> HOHero = new List<holdoverHero>();
	public static cutscene LoadScene = cutscene.None;
	
	
	public static bool isDemo = false;
	
        void Start()
        {
            
		
        }
    }
    public class holdoverHero{
		public string name = string.Empty;
		public string crime = string.Empty;
		public int portraitCollection;
		public int portraitIndex;
		public float preXP;
		public float postXP;
		public bool guilt;
		public bool plea;

		public int alignment;
		public int attack;
		public int defense;
		public int utility;
		public int force;
		public int guile;
        public int magic;

        /// <summary>
        /// Starts null, so a list must be assigned before any skill is added.
        /// </summary>
        public List<int> skills;
	}
