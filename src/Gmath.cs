/*
 * Collects stateless helpers: modular wrapping, range and screen-rectangle tests, random rolls via
 * UnityEngine.Random, the distance between Points, and spelling small integers as English words
 * built from getOnes and getTens.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

static public class Gmath {
	
	static public int RollNumber(int val, int min, int max) {
		// Returns val modulo (max - min), shifted up by min. RollNumber(-1, 0, 4) gives (3 % 4) +
		// 0 = 3, and RollNumber(5, 2, 6) gives (9 % 4) + 2 = 3. max must exceed min, and val must
		// be at least min - max, since C# % keeps a negative sign.
		val = ((val + (max - min)) % (max - min) ) + min;
		
		return val;
	}

	static public bool CheckRange(float variable, float min, float max, bool inclusive = true) {
		bool returnval = false;
		
		// Inclusive mode accepts min through max; exclusive mode accepts min but not max.
		if (variable >= min && variable <= max && inclusive) {
			returnval = true;
		} else if (variable >= min && variable < max && !inclusive) {
			returnval = true;
		}
		
		return returnval;
	}

	static public bool CheckRange(this ushort variable, float min, float max, bool inclusive = true) {
		return CheckRange((float)variable, min, max, inclusive);
	}

	static public bool ClickRect(Vector2 inputPoint, Rect rectangle) {
		// Mirrors y against Screen.height to compare a bottom-origin point with a top-origin Rect.
		// Points on an edge count as outside.
		Vector2 actualpoint = new Vector2(inputPoint.x, Screen.height - inputPoint.y);
		
		if (actualpoint.x > rectangle.x && actualpoint.x < rectangle.x + rectangle.width) {
			if (actualpoint.y > rectangle.y && actualpoint.y < rectangle.y + rectangle.height) {
				return true;
			}
		}
		
		return false;
	}

	static public bool FlipCoin() {
		return (Random.value >= 0.5f);
	}

	static public bool Percent(int val) {
		// Percent(30) compares a roll in 0..99 with check <= 30 and passes for 31 of 100 rolls.
		// Percent(100) wraps to 0 and passes for one roll.
		val = val % 100;

		int check = Random.Range(0,100);
		bool returnVal = false;
		if (check <= val) {
			returnVal = true;
		}
		return returnVal;
	}

	static public float Hyp(Point a, Point b) {
		return Mathf.Sqrt(Mathf.Pow(Math.Abs(a.x - b.x), 2) + Mathf.Pow(Math.Abs(a.y - b.y), 2)); 
	}

	static public bool StringIsEmpty(string s) {
		// Null, empty and spaces-only strings count as empty; a tab or any other character does
		// not.
		if (s != null) {
			foreach (char c in s) {
				if (c != ' ') {
					return false;
				}
			}
		}
		return true;
	}

	static public string IntToWords(int s) {
		string returnString;
		// 345 becomes getOnes(3) + " hundred" + getTens(45), giving " three hundred forty five"
		// with a leading space; 0 yields " none".
		if (s >= 100) {
			returnString = getOnes(s / 100) + " hundred" + getTens(s % 100);
		} else {
			returnString = getTens(s % 100);
		}

		if (StringIsEmpty(returnString)) {
			returnString = " none";
		}

		return returnString;
	}


	static public string getOnes(int s) {
		string returnString = string.Empty;
		switch (s) {
			case 1:
				returnString = " one";
			break;
			case 2:
				returnString = " two";
			break;
			case 3:
				returnString = " three";
			break;
			case 4:
				returnString = " four";
			break;
			case 5:
				returnString = " five";
			break;
			case 6:
				returnString = " six";
			break;
			case 7:
				returnString = " seven";
			break;
			case 8:
				returnString = " eight";
			break;
			case 9:
				returnString = " nine";
			break;
		}
		return returnString;
	}
	
	/// <summary>
	/// Chooses by the tens digit. 10 to 19 use the inner switch, so 14 gives " fourteen", while 42
	/// gives " forty" + getOnes(2). Values of 100 or more, or negative values, give an empty
	/// string.
	/// </summary>
	static public string getTens(int s) {
		string returnString = string.Empty;
		switch (s / 10) {
			case 0:
				returnString = getOnes(s % 10);
			break;
			case 1:
				switch (s) {
					case 10:
						returnString = " ten";
					break;
					case 11:
						returnString = " eleven";
					break;
					case 12:
						returnString = " twelve";
					break;
					case 13:
						returnString = " thirteen";
					break;
					case 14:
						returnString = " fourteen";
					break;
					case 15:
						returnString = " fifteen";
					break;
					case 16:
						returnString = " sixteen";
					break;
					case 17:
						returnString = " seventeen";
					break;
					case 18:
						returnString = " eighteen";
					break;
					case 19:
						returnString = " nineteen";
					break;
				}

			break;
			case 2:
				returnString = " twenty" + getOnes(s % 10);
			break;
			case 3:
				returnString = " thirty" + getOnes(s % 10);
			break;
			case 4:
				returnString = " forty" + getOnes(s % 10);
			break;
			case 5:
				returnString = " fifty" + getOnes(s % 10);
				break;
			case 6:
				returnString = " sixty" + getOnes(s % 10);
				break;
			case 7:
				returnString = " seventy" + getOnes(s % 10);
				break;
			case 8:
				returnString = " eighty" + getOnes(s % 10);
				break;
			case 9:
				returnString = " ninety" + getOnes(s % 10);
				break;
		}

		return returnString;
	}

}
