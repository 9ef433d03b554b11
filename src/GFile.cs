/*
 * Reads and writes hero data at paths relative to the working directory. It lists names in Roster,
 * decodes fields packed into one pixel row of a roster image, and loads custom sprite textures. It
 * also keeps herodata.txt as one '|'-separated line per hero, keyed by the line's first field.
 */
using System;
using System.IO;
using UnityEngine;

static public class GFile {


	static public string[] GetHeroList() {
		string[] roster = Directory.GetFiles("Roster/");
		
		for (int i = 0; i < roster.Length; i++) {
			// Strips the 7-character "Roster/" prefix and a 4-character extension, so
			// "Roster/hero1.png" becomes "hero1"; a shorter name makes Substring throw.
			roster[i] = roster[i].Substring(7, roster[i].Length - (7 + 4));
		}
		return roster;
	}

	static public string[] LoadFromPNG(string hero) {
		Texture2D inputImage = new Texture2D(4,4);
		string path = "Roster/" + hero + ".png";
		FileStream image = new FileStream(path, FileMode.Open, FileAccess.Read);
		byte[] input = new byte[image.Length];
		image.Read(input, 0, (int)image.Length);
		inputImage.LoadImage(input);
		image.Close();

		// 91 slots: the hero name, six header fields from pixels (7,63) and (8,63), and three
		// channels from each of 28 pixels.
		string[] retArr = new string[1 + 3 + 3 + (28 * 3)];
		retArr[0] = hero;
		Color col = inputImage.GetPixel(7,63);
		// Channels are 0..1 floats scaled back to bytes. A byte with no matching enum member
		// prints as its number.
		retArr[1] = ((BB.Race)((byte)(col.r * 255))).ToString();
		retArr[2] = ((byte)(col.g * 255)).ToString();
		retArr[3] = ((BB.Skin)((byte)(col.b * 255))).ToString();
		col = inputImage.GetPixel(8,63);
		retArr[4] = ((BB.Profession)((byte)(col.r * 255))).ToString();
		retArr[5] = ((byte)(col.g * 255)).ToString();
		retArr[6] = ((BB.Plea)((byte)(col.b * 255))).ToString();
		
		for (int i = 0; i < 28; i++) {
			col = inputImage.GetPixel(9 + i, 63);
			// i=0 fills indices 7, 8 and 9 from pixel (9,63); i=27 fills 88, 89 and 90 from
			// (36,63).
			retArr[7 + (i * 3)] = ((byte)(col.r * 255)).ToString();
			retArr[8 + (i * 3)] = ((byte)(col.g * 255)).ToString();
			retArr[9 + (i * 3)] = ((byte)(col.b * 255)).ToString();
		}

		return retArr;
	}

	static public string[] LoadHero(string hero) {
		string path = "herodata.txt";
		string[] data;
		string[] buffer;
		string[] values = new string[0];
	
		data = File.ReadAllLines(path);
		
		for (int i = 0; i < data.Length; i++) {
			buffer = data[i].Split('|');
			// There is no break, so when names repeat the last matching line wins. An unmatched
			// name returns an empty array.
			if (buffer[0] == hero) {
				values = buffer;
			}
		}
		return values;
	}

	static public Texture2D LoadPNGToTexture(string hero) {
		Texture2D inputImage = new Texture2D(4, 4);
		string path = "CustomSprites/" + hero + ".png";
		FileStream image = new FileStream(path, FileMode.Open, FileAccess.Read);
		byte[] input = new byte[image.Length];
		image.Read(input, 0, (int)image.Length);
		inputImage.LoadImage(input);
		image.Close();
		return inputImage;
	}



	static public void SaveHero(string hero) {
		bool exists = false;
		string path = "herodata.txt";
		string[] arr = new string[0];
		
		try {
			arr = File.ReadAllLines(path);
		} catch {
			Debug.Log("Could not load the herodata file");
		}
		string[] inHero = hero.Split('|');
		string[] inText;

		for (int i = 0; i < arr.Length; i++) {
			inText = arr[i].Split('|');
			// The first line with the same key is replaced, and setting i = arr.Length ends the
			// loop; otherwise the line is appended. If the file cannot be read, it is rewritten
			// holding only this line.
			if (inHero[0] == inText[0]) {
				arr[i] = hero;
				exists = true;
				i = arr.Length;
			}
		}

		string[] arr2;

		if (exists) {
			arr2 = arr;
		} else {
			arr2 = new string[arr.Length + 1];
			for (int i = 0; i < arr.Length; i++) {
				arr2[i] = arr[i];
			}
			arr2[arr.Length] = hero;
		}
		
		File.WriteAllLines (path, arr2);
	}


}
