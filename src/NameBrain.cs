/*
 * Invents names from a sample list of real ones. The chosen file's words are split into
 * alternating runs of vowels and consonants, and each run is filed by its place in the word and by
 * whether it starts with a vowel. New words are then built by drawing from those pools in
 * alternation. OnGUI drives everything: a file button sets the base file and calls Initialize,
 * which loads the samples and earlier accepted names and rebuilds the pools. After that a grid of
 * candidates appears, each of which can be rejected or accepted into a list that is saved back to
 * disk. A coroutine started in Start draws a scrolling full-screen background behind the GUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.IO;
using UnityEngine;



public class NameBrain : MonoBehaviour {

    public Material bgCheckerboardMat;
    public GUISkin skin;

    /// <summary>
    /// Replaced by one of the three file buttons before Initialize runs; saveFile is derived from
    /// it.
    /// </summary>
    string baseFile       = "women.txt";
    string saveFile;
    List<string> GeneratedNames = new List<string>();

    List<string> words = new List<string>();

    /// <summary>
    /// Chunk pools rebuilt by AnalyzeWordList: wordVS/wordCS take first chunks, wordVJ/wordCJ
    /// middle chunks, wordVE/wordCE last chunks, with the V lists taking chunks whose first letter
    /// is a vowel.
    /// </summary>
    List<string> wordVS = new List<string>();
    List<string> wordVJ = new List<string>();
    List<string> wordVE = new List<string>();
    List<string> wordCS = new List<string>();
    List<string> wordCJ = new List<string>();
    List<string> wordCE = new List<string>();

    float wordAverageChunks;

    /// <summary>
    /// Only null versus non-null is tested; a value means a list was loaded and the name grid may
    /// be drawn.
    /// </summary>
    Nullable<bool> chosen;

    /// <summary>
    /// 48 slots laid out as 8 rows of 6; a null or empty slot is filled lazily the next time OnGUI
    /// reaches it.
    /// </summary>
    string[] sampleWords = new string[48];


	// Use this for initialization
	void Start () {

        StartCoroutine(UpdateCheckerboard());
  	}
	
    void OnGUI () {

        string info;
        // The grid stays hidden until a file button has loaded a non-empty list, since
        // GenerateWord needs filled pools.
        if (chosen != null)
        {

            info  = "Total Words " + words.Count.ToString();  
            info += "\nOpening Vowels " + wordVS.Count.ToString();  
            info += "\nOpening Consonants " + wordCS.Count.ToString();  
            info += "\nJoining Vowels " + wordVJ.Count.ToString();  
            info += "\nJoining Consonants " + wordCJ.Count.ToString();  
            info += "\nEnding Vowels " + wordVE.Count.ToString();  
            info += "\nEnding Consonants " + wordCE.Count.ToString();  
            info += "\nAverage Chunks/Word " + wordAverageChunks.ToString("0.0");  
            info += "\nNames Generated so far " + GeneratedNames.Count.ToString() + "\n";

            GUI.Label(new Rect(20, 20, 200, 700), info);

            int y0 = 180;

            for (int i = 0; i < sampleWords .Length; i++) {

                // Six columns 200 px apart and rows 65 px apart from y0; for example slot 7 sits
                // at x 220, y 245.
                int x = 20 + 200 * (i % 6);
                int y = y0 + 65 * (i / 6);

                GUI.Label(new Rect(x + 70, y, 190, 30), sampleWords[i]);

                // The label is drawn before the slot is filled, so a freshly generated word
                // appears on the following GUI pass.
                if (sampleWords[i] == String.Empty || sampleWords[i] == null) {
                    sampleWords[i] = GenerateWord();
                }

                if (GUI.Button(new Rect(x, y + 20, 90, 25), "Reject")) {
                    sampleWords[i] = GenerateWord();
                }

                if (GUI.Button(new Rect(x + 100, y + 20, 90, 25), "Accept")) {
                    GeneratedNames.Add(sampleWords[i]);
                    sampleWords[i] = GenerateWord();                    
                }
            
            
            }

            if (GUI.Button(new Rect(230, 20, 200, 30), "Regenerate All")) {
                for (int i = 0; i < sampleWords.Length; i++)
                {
                    sampleWords[i] = GenerateWord();
                }
            }

            if (GUI.Button(new Rect(440, 20, 200, 30), "Select all from Source")) {
                for (int i = 0; i < sampleWords.Length; i++)
                {
                    // Shows real sample words in the grid for comparison; accepting one adds it to
                    // the generated list like any other.
                    sampleWords[i] = words[UnityEngine.Random.Range(0, words.Count)];
                }
            }


            if (GUI.Button(new Rect(230, 60, 200, 30), "Save Generated Names")) {
                SaveGeneratedList();
            }


        }

        if (GUI.Button(new Rect(1070, 20, 200, 30), "Work on Men's Names")) {
            baseFile = "men.txt";
            chosen = true;
            // Reloads from disk, so accepted names not yet saved are replaced by the contents of
            // the save file.
            Initialize();
        }

        if (GUI.Button(new Rect(1070, 60, 200, 30), "Work on Women's Names")) {
            baseFile = "women.txt";
            chosen = true;
            Initialize();
        }

        if (GUI.Button(new Rect(1070, 100, 200, 30), "Work on Family Names")) {
            baseFile = "family.txt";
            chosen = true;
            Initialize();
        }



    }




    void AnalyzeWordList(List<string> theList) {

        wordVS = new List<string>();
        wordVJ = new List<string>();
        wordVE = new List<string>();
        wordCS = new List<string>();
        wordCJ = new List<string>();
        wordCE = new List<string>();

        // Total chunks across all words, used for the average shown in the info panel.
        int chunkCount = 0;

        foreach (string s in theList) {

            // Upper-casing is needed because IsAVowel only matches capital letters.
            List<string> chunks = BreakWordIntoChunks(s.ToUpper());

            for (int i = 0; i < chunks.Count;i++ ) {

                if (i == 0) {
                    if (IsAVowel(chunks[i].Substring(0,1))) {
                        wordVS.Add(chunks[i]);
                    } else {
                        wordCS.Add(chunks[i]);
                    }
                } else {
                    // The last chunk is checked before the joining case, so a two-chunk word gives
                    // one opening and one ending chunk and no joining chunk.
                    if (i + 1 == chunks.Count) {
                        if (IsAVowel(chunks[i].Substring(0, 1))) {
                            wordVE.Add(chunks[i]);
                        } else {
                            wordCE.Add(chunks[i]);
                        }
                    } else {
                        if (IsAVowel(chunks[i].Substring(0, 1))) {
                            wordVJ.Add(chunks[i]);
                        } else {
                            wordCJ.Add(chunks[i]);
                        }

                    }
                }
            }

            chunkCount += chunks.Count;

        }

        // Float division, so an empty list yields NaN rather than an exception; Initialize then
        // hides the grid.
        wordAverageChunks = (float)chunkCount / theList.Count;


    }



    List<string> BreakWordIntoChunks(string s) {

        List<string> chunks = new List<string>();

        Boolean isVowel     = IsAVowel(s.Substring(0, 1));
        // Seeding wasVowel from the first letter keeps the loop from emitting an empty chunk at
        // index 0.
        Boolean wasVowel    = isVowel;

        String chunk        = String.Empty;

        for (int i = 0; i < s.Length; i++) {

            isVowel = IsAVowel(s.Substring(i, 1));

            if (isVowel != wasVowel) {
                chunks.Add(chunk);
                chunk = String.Empty;
            }

            chunk += s.Substring(i, 1);
            wasVowel = isVowel;
        }

        chunks.Add(chunk);

        return chunks;
    }

    string GenerateWord() {

        // Unity's integer Range excludes the maximum, so words have 3 to 9 chunks.
        int chunkCount = UnityEngine.Random.Range(3, 10);
        string s = String.Empty;

        bool startAsVowel = false;

        
        // About 4 draws in 100 start with a vowel chunk; the rest start with a consonant chunk.
        if (UnityEngine.Random.Range(0, 100) < 4) {
            startAsVowel = true;
        }

        int vChunkEnd = chunkCount - 1;


        for (int i = 0; i < chunkCount; i++ ) {

            if (i == 0) {
                if (startAsVowel) {
                    s += wordVS[UnityEngine.Random.Range(0, wordVS.Count)];
                } else {
                    s += wordCS[UnityEngine.Random.Range(0, wordCS.Count)];
                }
            } else {
                // Vowel and consonant chunks alternate. With 3 chunks starting on a consonant the
                // picks are CS, VJ, CE; with 4 they are CS, VJ, CJ, VE, so the parity of the count
                // decides the ending pool.
                if (i == vChunkEnd) {
                    if (startAsVowel) {
                        s += wordVE[UnityEngine.Random.Range(0, wordVE.Count)];
                    } else {
                        s += wordCE[UnityEngine.Random.Range(0, wordCE.Count)];
                    }

                } else {
                    if (startAsVowel) {
                        s += wordVJ[UnityEngine.Random.Range(0, wordVJ.Count)];
                    } else {
                        s += wordCJ[UnityEngine.Random.Range(0, wordCJ.Count)];
                    }
                }
            }
            // Flipping after every chunk keeps the pool type alternating, matching how
            // BreakWordIntoChunks cut the samples.
            startAsVowel = !startAsVowel;
        }
        return s;
    }

    void Initialize() {

        // Must be set before LoadNewWordList, which reads the save file by this name; for example
        // men.txt gives generatedmen.txt.
        saveFile = "generated" + baseFile;
        LoadNewWordList();
        AnalyzeWordList(words);
        if (words.Count == 0) {
            chosen = null;
        }
    }


    /// <summary>
    /// Y counts as a vowel, and only single upper-case letters match.
    /// </summary>
    Boolean IsAVowel(string s) {

        switch(s)
        {
            case "A":
            case "E":
            case "I":
            case "O":
            case "U":
            case "Y":
                   return true;

            default:
                return false;
        }


    }

    void LoadNewWordList() {

        // Both lists are replaced, so switching files discards the previous file's names and
        // samples.
        GeneratedNames = new List<string>();
        words = new List<string>();

        // The folder sits next to the application's data folder, not inside it.
        String filePath = Application.dataPath + "/../WordSamples";

        // make filepath if it does not exist.
        if (!Directory.Exists(filePath)) {
            Directory.CreateDirectory(filePath);
        }
        // get the names previously recorded.
        if (File.Exists(filePath + "/" + saveFile)) {

            try {
                string line;

                using (StreamReader sr = new StreamReader(filePath + "/" + saveFile,System.Text.Encoding.Default)) {

                    do {
                        line = sr.ReadLine();
                        if (line != null) {
                            // Only the first space-separated field of each line is kept, so any
                            // extra columns after a name are ignored.
                            string[] entries = line.Split(' ');
                            if (entries.Length > 0) {
                                GeneratedNames.Add(entries[0]);
                            }

                        }
                    } while (line != null);

                    sr.Close();

                }
            } catch (Exception e) {
                Debug.Log("NOPE");
            }


        }
        // get the word sample itself
        if (File.Exists(filePath + "/" + baseFile)) {

            try {
                string line;

                using (StreamReader sr = new StreamReader(filePath + "/" + baseFile,System.Text.Encoding.Default)) {

                    do {
                        line = sr.ReadLine();
                        if (line != null) {
                            string[] entries = line.Split(' ');
                            // Unlike the save file, blank lines or lines starting with a space are
                            // skipped here.
                            if (entries.Length > 0 && entries[0].Length > 0) {
                                words.Add(entries[0]);
                            }

                        }
                    } while (line != null);

                    sr.Close();

                }
            } catch (Exception e) {
                Debug.Log("NOPE");
            }


        }


    }

    void SaveGeneratedList() {

        // Overwrites the whole file. Names loaded from it earlier are still in GeneratedNames, so
        // they are written back with the new ones.
        using (StreamWriter outputFile = new StreamWriter(Application.dataPath + "/../WordSamples/" + saveFile)) {
            foreach (string s in GeneratedNames) {
                outputFile.WriteLine(s);
            }
        } 

    }


    void TemporaryWordList() {
        words = new List<string>{ "INTERRUPT","AVERAGE","MULTINATIONAL"};

    }

    IEnumerator UpdateCheckerboard() {

        var meshVerts = new Vector3[4];
        // bottom left
        meshVerts[0] = new Vector3(0f, 0f, 100f);
        // bottom right
        meshVerts[1] = new Vector3(Screen.width, 0f, 100f);
        // top left
        meshVerts[2] = new Vector3(0f, Screen.height, 100f);
        // top right
        meshVerts[3] = new Vector3(Screen.width, Screen.height, 100f);

        var meshTris = new int[]{
        0, 1, 2,  // first triangle
        1, 3, 2   // second triangle
    };

        var meshNorms = new Vector3[]{
        Vector3.up,
        Vector3.up,
        Vector3.up,
        Vector3.up
    };
        var meshUVs = new Vector2[4];

        // The horizontal texture coordinate runs to the aspect ratio rather than 1, so texture
        // squares keep equal width and height on any screen.
        float ratio = ((float)Screen.width) / ((float)Screen.height);

        // bottom left
        meshUVs[0] = new Vector2(0, 0);
        // bottom right
        meshUVs[1] = new Vector2(ratio, 0);
        // top left
        meshUVs[2] = new Vector2(0, 1);
        // top right
        meshUVs[3] = new Vector2(ratio, 1);

        // vertex colors

        var meshVCols = new Color32[4];

        // Corner colours shade from white to dark across the quad; whether they show depends on
        // the material's shader.
        meshVCols[0] = Color.white;
        meshVCols[1] = Color.gray;
        meshVCols[2] = Color.gray;
        meshVCols[3] = new Color32(40, 40, 40, 40);

        var mesh = new Mesh();
        mesh.vertices = meshVerts;
        mesh.triangles = meshTris;
        mesh.normals = meshNorms;
        mesh.uv = meshUVs;
        mesh.colors32 = meshVCols;

        var go = new GameObject("BackgroundCheckerboard");
        var backgroundMF = go.AddComponent<MeshFilter>();
        var backgroundMR = go.AddComponent<MeshRenderer>();
        go.renderer.material = bgCheckerboardMat;

        backgroundMF.mesh = mesh;


        while (true) {

            // Each step moves the texture by 0.001 horizontally and 0.0005 vertically, about 0.06
            // and 0.03 units per second at 60 steps a second.
            for (int i = 0; i < meshUVs.Length; i++) {
                meshUVs[i] = new Vector2(meshUVs[i].x + 0.001f, meshUVs[i].y + 0.0005f);
            }

            // The array is reassigned each step so the offset reaches the mesh; changing meshUVs
            // alone does not update it.
            backgroundMF.mesh.uv = meshUVs;

        
            yield return new WaitForSeconds(1.0f / 60f);
        }
        
    }

}
