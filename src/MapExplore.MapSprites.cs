/*
 * Builds the map's visuals from activeFile. It makes three combined quad meshes for floor, props
 * and walls, places helper sprites for special tiles, and can set up a camp with tents. Each mesh
 * layer works the same way: it counts its tiles, allocates exactly sized vertex, triangle, UV and
 * colour arrays, and writes one quad per tile. Each quad is recorded as a pseudoSprite in a
 * tracker list, and its number is stored in a 160x160 lookup array, so later code can go from a
 * tile to its quad's vertex indices and edit the stored UV or colour arrays. The door-lock pass
 * reads specialData to place helper sprites, and for value 7 it blanks a wall quad through that
 * lookup and clears the tile's solidData. When the level's location entry has status 3, sleep
 * spots are collected, sorted by distance, reconciled with the selected services, handed to
 * providers and then heroes, and drawn as tents, with the floorData under each tent zeroed before
 * UpdateOffLimits runs.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class MapExplore : MonoBehaviour
{
    /// <summary>
    /// Reads and writes activeFile, the sprite collections, map, the three materials, the lookup
    /// arrays and the Paging state without checking them, so all of them must be ready before this
    /// is called. The order inside matters: the door-lock pass for value 7 relies on wallMeshArray,
    /// wallMeshTracker, wallUV and wallMF, which the wall layer fills just before it.
    /// </summary>
    private void CreateMapSprites()
    {
        // AmbientColor is read once. Every floor and prop vertex gets this tint, and walls start
        // from it before the darkening test.
        Color32 col = AmbientColor;

        // Every cell of floorMeshArray is set to -1 first, so a tile without a floor quad reads -1
        // instead of 0, which would alias the first quad in floorMeshTracker. The prop and wall
        // lookup arrays are not reset here.
        for (int i = 0; i < 160; i++)
        {
            for (int j = 0; j < 160; j++)
            {
                floorMeshArray[j, i] = -1;
            }
        }

        #region floor
        // Collection 4 supplies the floor sprite definitions. A floorData value v selects
        // definition v - 1.
        tk2dSpriteCollectionData theCollection = sprite.spriteCollections[4];

        // The first pass counts tiles so the arrays below can be allocated exactly. For example,
        // 1200 floor tiles give 4800 vertices and 7200 triangle indices.
        int meshcap = 0;
        int tileValue = 0;
        ushort[,] fd2 = activeFile.floorData;
        for (int x = 0; x < fd2.GetLength(0); x++)
        {
            for (int y = 0; y < fd2.GetLength(1); y++)
            {
                tileValue = fd2[x, y];
                // This test must stay identical to the one in the filling loop, because the arrays
                // sized from this count are indexed by the running quad number.
                if (tileValue > 0) meshcap++;
            }
        }

        // Keeps the vertex count under the 65535 limit of Unity's default 16-bit mesh index
        // format. If four times the count reaches 65000, the whole floor layer is skipped: no
        // mesh, no tracker and no floorCols are created.
        if (meshcap * 4 < 65000)
        {
            #region floor mesh
            // The tracker's Count doubles as the running quad number n. Quad n owns vertices 4n to
            // 4n+3 and triangle entries 6n to 6n+5.
            floorMeshTracker = new List<pseudoSprite>();

            var newVerts = new Vector3[meshcap * 4];
            var newTris = new int[meshcap * 6];
            var newNorms = new Vector3[meshcap * 4];
            var newUVs = new Vector2[meshcap * 4];
            var newCols = new Color32[meshcap * 4];

            // Floor quads sit at height 0 with no offset, while props and walls below use height
            // 10 and are shifted down.
            Vector3 floorOffset = new Vector3(0, 0, 0);
            Vector2 spriteSize = new Vector2(80, 62);

            // The outer loop runs over t, the second index, and the inner over k, so quads are
            // numbered row by row along t. Only the lookup arrays, not any formula, tie a tile to
            // its quad number.
            for (int t = 0; t < 160; t++)
            {
                for (int k = 0; k < 160; k++)
                {
                    if (activeFile.floorData[k, t] > 0)
                    {
                        pseudoSprite sample2 = new pseudoSprite();
                        // Example: when the tracker already holds 3 quads, startVert is 12, and
                        // this tile owns vertices 12 to 15. Those indices are recorded in sample2.
                        int startVert = floorMeshTracker.Count * 4;
                        sample2.vertices[0] = startVert;
                        sample2.vertices[1] = startVert + 1;
                        sample2.vertices[2] = startVert + 2;
                        sample2.vertices[3] = startVert + 3;
                        Vector3 spriteCoords = GetCoordsFromPoint(new Point(k, t), 0) + floorOffset;
                        // Corners run bottom-left, bottom-right, top-right, top-left around the
                        // tile point. With width 80 and height 62, the x offsets are -39.5 and
                        // 40.5 and the y offsets 0.5 and 62.5, so the quad is centred horizontally
                        // and rises from the point.
                        newVerts[startVert] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 1] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 2] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);
                        newVerts[startVert + 3] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);

                        // The two triangles share the diagonal from corner 0 to corner 2. For
                        // startVert 12 they are (12,13,14) and (12,14,15).
                        int startTri = floorMeshTracker.Count * 6;
                        newTris[startTri] = startVert;
                        newTris[startTri + 1] = startVert + 1;
                        newTris[startTri + 2] = startVert + 2;
                        newTris[startTri + 3] = startVert;
                        newTris[startTri + 4] = startVert + 2;
                        newTris[startTri + 5] = startVert + 3;

                        newNorms[0] = Vector3.up;
                        newNorms[1] = Vector3.up;
                        newNorms[2] = Vector3.up;
                        newNorms[3] = Vector3.up;

                        // floorData stores sprite numbers shifted up by one so that 0 can mean
                        // empty. A value of 5 uses spriteDefinitions[4].
                        int index = activeFile.floorData[k, t] - 1;

                        // The definition's UVs are applied in the order 2, 3, 1, 0 to corners 0 to
                        // 3. sample2 keeps the same four values next to its vertex indices.
                        newUVs[startVert] = theCollection.spriteDefinitions[index].uvs[2];
                        newUVs[startVert + 1] = theCollection.spriteDefinitions[index].uvs[3];
                        newUVs[startVert + 2] = theCollection.spriteDefinitions[index].uvs[1];
                        newUVs[startVert + 3] = theCollection.spriteDefinitions[index].uvs[0];
                        sample2.uvs[0] = theCollection.spriteDefinitions[index].uvs[2];
                        sample2.uvs[1] = theCollection.spriteDefinitions[index].uvs[3];
                        sample2.uvs[2] = theCollection.spriteDefinitions[index].uvs[1];
                        sample2.uvs[3] = theCollection.spriteDefinitions[index].uvs[0];

                        // All four corners take the ambient tint, and sample2.cols keeps a
                        // matching copy.
                        newCols[startVert] = col;
                        newCols[startVert + 1] = col;
                        newCols[startVert + 2] = col;
                        newCols[startVert + 3] = col;

                        sample2.cols[0] = col;
                        sample2.cols[1] = col;
                        sample2.cols[2] = col;
                        sample2.cols[3] = col;

                        sample2.coords = new Point(k, t);

                        // The quad number is stored before Add, so it equals the entry's index in
                        // floorMeshTracker once added.
                        floorMeshArray[k, t] = floorMeshTracker.Count;
                        floorMeshTracker.Add(sample2);
                    }
                }
            }

            // Vertices are assigned before triangles because Unity rejects triangle indices that
            // exceed the mesh's current vertex count.
            Mesh builtMesh = new Mesh();

            builtMesh.vertices = newVerts;
            builtMesh.triangles = newTris;
            builtMesh.normals = newNorms;
            builtMesh.uv = newUVs;
            builtMesh.colors32 = newCols;

            // floorCols is the same array handed to the mesh. Unity's colors32 setter copies it,
            // so later edits to floorCols appear only after it is assigned to the mesh again.
            floorCols = newCols;

            // One GameObject holds the whole floor layer: its MeshFilter receives the built mesh,
            // its renderer uses floorMat, and it is parented under map.
            GameObject meshFloor = new GameObject("MeshFloor");
            meshFloor.AddComponent<MeshFilter>();
            meshFloor.AddComponent<MeshRenderer>();
            meshFloor.renderer.material = floorMat;
            floorMF = meshFloor.GetComponent<MeshFilter>();
            floorMF.mesh = builtMesh;
            meshFloor.transform.parent = map.transform;
            #endregion
        }
        #endregion

        #region props
        // Collection 5 supplies prop sprites. Props are solidData values of 300 and above, while 1
        // to 299 are handled as walls further down.
        theCollection = sprite.spriteCollections[5];

        meshcap = 0;
        tileValue = 0;
        fd2 = activeFile.solidData;
        for (int x = 0; x < fd2.GetLength(0); x++)
        {
            for (int y = 0; y < fd2.GetLength(1); y++)
            {
                tileValue = fd2[x, y];
                if (tileValue >= 300) meshcap++;
            }
        }

        // The same vertex cap applies. Too many props skip the prop layer entirely, leaving
        // propMeshTracker, propUV and propCols untouched.
        if (meshcap * 4 < 65000)
        {
            #region props mesh
            propMeshTracker = new List<pseudoSprite>();

            var newVerts = new Vector3[meshcap * 4];
            var newTris = new int[meshcap * 6];
            var newNorms = new Vector3[meshcap * 4];
            var newUVs = new Vector2[meshcap * 4];
            var newCols = new Color32[meshcap * 4];

            // Props are raised to height 10 and shifted 40 down. With height 82, each quad spans y
            // from -39.5 to 42.5 relative to the raised tile point.
            Vector3 propOffset = new Vector3(0, -40, 0);
            Vector2 spriteSize = new Vector2(80, 82);

            for (int t = 0; t < 160; t++)
            {
                for (int k = 0; k < 160; k++)
                {
                    if (activeFile.solidData[k, t] >= 300)
                    {
                        pseudoSprite sample2 = new pseudoSprite();
                        int startVert = propMeshTracker.Count * 4;
                        sample2.vertices[0] = startVert;
                        sample2.vertices[1] = startVert + 1;
                        sample2.vertices[2] = startVert + 2;
                        sample2.vertices[3] = startVert + 3;
                        Vector3 spriteCoords = GetCoordsFromPoint(new Point(k, t), 10f) + propOffset;
                        newVerts[startVert] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 1] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 2] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);
                        newVerts[startVert + 3] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);

                        int startTri = propMeshTracker.Count * 6;
                        newTris[startTri] = startVert;
                        newTris[startTri + 1] = startVert + 1;
                        newTris[startTri + 2] = startVert + 2;
                        newTris[startTri + 3] = startVert;
                        newTris[startTri + 4] = startVert + 2;
                        newTris[startTri + 5] = startVert + 3;

                        newNorms[0] = Vector3.up;
                        newNorms[1] = Vector3.up;
                        newNorms[2] = Vector3.up;
                        newNorms[3] = Vector3.up;

                        // Prop values are offset by 301, unlike the offset of one used by floors
                        // and walls. For example, 305 selects definition 4.
                        int index = activeFile.solidData[k, t] - 301;

                        // If the definition lookup throws, the index is logged, any UVs not yet
                        // written stay at their zero defaults, and the quad is still added to the
                        // mesh and tracker.
                        try
                        {
                            newUVs[startVert] = theCollection.spriteDefinitions[index].uvs[2];
                            newUVs[startVert + 1] = theCollection.spriteDefinitions[index].uvs[3];
                            newUVs[startVert + 2] = theCollection.spriteDefinitions[index].uvs[1];
                            newUVs[startVert + 3] = theCollection.spriteDefinitions[index].uvs[0];
                            sample2.uvs[0] = theCollection.spriteDefinitions[index].uvs[2];
                            sample2.uvs[1] = theCollection.spriteDefinitions[index].uvs[3];
                            sample2.uvs[2] = theCollection.spriteDefinitions[index].uvs[1];
                            sample2.uvs[3] = theCollection.spriteDefinitions[index].uvs[0];
                        }
                        catch
                        {
                            Debug.Log("An error has occurred when setting UV coordinates at solid index " + index);
                        }

                        newCols[startVert] = col;
                        newCols[startVert + 1] = col;
                        newCols[startVert + 2] = col;
                        newCols[startVert + 3] = col;

                        sample2.cols[0] = col;
                        sample2.cols[1] = col;
                        sample2.cols[2] = col;
                        sample2.cols[3] = col;

                        sample2.coords = new Point(k, t);

                        propMeshArray[k, t] = propMeshTracker.Count;
                        propMeshTracker.Add(sample2);
                    }
                }
            }

            Mesh builtMesh = new Mesh();

            builtMesh.vertices = newVerts;
            builtMesh.triangles = newTris;
            builtMesh.normals = newNorms;
            builtMesh.uv = newUVs;
            // propUV and propCols keep the arrays given to the mesh. Like the floor colours, they
            // must be reassigned to the mesh for later edits to show.
            propUV = newUVs;
            builtMesh.colors32 = newCols;
            propCols = newCols;

            GameObject meshProps = new GameObject("MeshProps");
            meshProps.AddComponent<MeshFilter>();
            meshProps.AddComponent<MeshRenderer>();
            meshProps.renderer.material = propMat;
            propMF = meshProps.GetComponent<MeshFilter>();
            propMF.mesh = builtMesh;
            meshProps.transform.parent = map.transform;
            #endregion
        }
        #endregion

        #region walls
        // Collection 3 supplies wall sprites. Tiles pass Gmath.CheckRange with 1 and 299, and a
        // value v selects definition v - 1, for example 12 selects 11. The same test is used in
        // both the count pass and the fill pass, so the counts agree.
        theCollection = sprite.spriteCollections[3];

        meshcap = 0;
        tileValue = 0;
        fd2 = activeFile.solidData;
        for (int x = 0; x < fd2.GetLength(0); x++)
        {
            for (int y = 0; y < fd2.GetLength(1); y++)
            {
                tileValue = fd2[x, y];
                if (Gmath.CheckRange(tileValue, 1f, 299f)) meshcap++;
            }
        }

        if (meshcap * 4 < 65000)
        {
            #region wall mesh
            wallMeshTracker = new List<pseudoSprite>();

            var newVerts = new Vector3[meshcap * 4];
            var newTris = new int[meshcap * 6];
            var newNorms = new Vector3[meshcap * 4];
            var newUVs = new Vector2[meshcap * 4];
            var newCols = new Color32[meshcap * 4];

            // Walls are shifted 100 down with height 142, so each quad spans y from -99.5 to 42.5:
            // the same top edge as a prop, but reaching much lower.
            Vector3 wallOffset = new Vector3(0, -100, 0);
            Vector2 spriteSize = new Vector2(80, 142);

            for (int t = 0; t < 160; t++)
            {
                for (int k = 0; k < 160; k++)
                {
                    if (Gmath.CheckRange(activeFile.solidData[k, t], 1f, 299f))
                    {
                        pseudoSprite sample2 = new pseudoSprite();
                        int startVert = wallMeshTracker.Count * 4;
                        sample2.vertices[0] = startVert;
                        sample2.vertices[1] = startVert + 1;
                        sample2.vertices[2] = startVert + 2;
                        sample2.vertices[3] = startVert + 3;
                        Vector3 spriteCoords = GetCoordsFromPoint(new Point(k, t), 10f) + wallOffset;
                        newVerts[startVert] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 1] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f,
                                0);
                        newVerts[startVert + 2] = spriteCoords + new Vector3(0.5f + (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);
                        newVerts[startVert + 3] = spriteCoords + new Vector3(0.5f - (spriteSize.x / 2),
                                0.5f + spriteSize.y,
                                0);

                        int startTri = wallMeshTracker.Count * 6;
                        newTris[startTri] = startVert;
                        newTris[startTri + 1] = startVert + 1;
                        newTris[startTri + 2] = startVert + 2;
                        newTris[startTri + 3] = startVert;
                        newTris[startTri + 4] = startVert + 2;
                        newTris[startTri + 5] = startVert + 3;

                        newNorms[0] = Vector3.up;
                        newNorms[1] = Vector3.up;
                        newNorms[2] = Vector3.up;
                        newNorms[3] = Vector3.up;

                        int index = activeFile.solidData[k, t] - 1;

                        newUVs[startVert] = theCollection.spriteDefinitions[index].uvs[2];
                        newUVs[startVert + 1] = theCollection.spriteDefinitions[index].uvs[3];
                        newUVs[startVert + 2] = theCollection.spriteDefinitions[index].uvs[1];
                        newUVs[startVert + 3] = theCollection.spriteDefinitions[index].uvs[0];
                        sample2.uvs[0] = theCollection.spriteDefinitions[index].uvs[2];
                        sample2.uvs[1] = theCollection.spriteDefinitions[index].uvs[3];
                        sample2.uvs[2] = theCollection.spriteDefinitions[index].uvs[1];
                        sample2.uvs[3] = theCollection.spriteDefinitions[index].uvs[0];

                        // A wall starts with the ambient tint and turns black where no floor
                        // touches it.
                        Color32 temp = col;

                        // Tiles on the last row or column are blackened outright. Testing this
                        // first also keeps the neighbour test below from reading index 160.
                        if (k == 159 || t == 159)
                        {
                            temp = (Color32)Color.black;
                        }
                        else if (activeFile.floorData[k, t] == 0 && activeFile.floorData[k + 1, t + 1] == 0 && activeFile.floorData[k + 1, t] == 0 && activeFile.floorData[k, t + 1] == 0)
                        {
                            // The wall is blackened only when all four cells of the 2x2 block
                            // formed by this tile and its +1 neighbours in k and t lack floor. A
                            // wall at (10,20) keeps its tint if only floorData[11,21] is nonzero.
                            temp = (Color32)Color.black;
                        }

                        newCols[startVert] = temp;
                        newCols[startVert + 1] = temp;
                        newCols[startVert + 2] = temp;
                        newCols[startVert + 3] = temp;

                        sample2.cols[0] = temp;
                        sample2.cols[1] = temp;
                        sample2.cols[2] = temp;
                        sample2.cols[3] = temp;

                        sample2.coords = new Point(k, t);

                        // wallMeshArray maps the tile to its quad number, which the door-lock pass
                        // uses for value 7.
                        wallMeshArray[k, t] = wallMeshTracker.Count;
                        wallMeshTracker.Add(sample2);
                    }
                }
            }

            Mesh builtMesh = new Mesh();

            builtMesh.vertices = newVerts;
            builtMesh.triangles = newTris;
            builtMesh.normals = newNorms;
            builtMesh.uv = newUVs;
            // wallUV is kept so a single wall quad's UVs can be rewritten and reassigned below.
            wallUV = newUVs;
            builtMesh.colors32 = newCols;
            wallCols = newCols;

            GameObject meshWalls = new GameObject("MeshWalls");
            meshWalls.AddComponent<MeshFilter>();
            meshWalls.AddComponent<MeshRenderer>();
            meshWalls.renderer.material = wallMat;
            wallMF = meshWalls.GetComponent<MeshFilter>();
            wallMF.mesh = builtMesh;
            meshWalls.transform.parent = map.transform;
            #endregion
        }
        #endregion

        #region door locks
        // Scans specialData: values 1 to 6 name a helper sprite, 7 removes a wall, and any other
        // value adds nothing here.
        for (int i = 0; i < 160; i++)
        {
            for (int j = 0; j < 160; j++)
            {
                string sample = string.Empty;
                switch (activeFile.specialData[j, i])
                {
                    case 1:
                        sample = HelperDoorLock;
                        break;
                    case 2:
                        sample = HelperDoorLockRare;
                        break;
                    case 3:
                        sample = HelperDoorLockPrecious;
                        break;
                    case 4:
                        sample = HelperDoorLockMechanism;
                        break;
                    case 5:
                        sample = HelperExit;
                        // exitCoordinates records the exit tile. If several tiles hold 5, the last
                        // one in scan order wins.
                        exitCoordinates = new Point(j, i);
                        break;
                    case 6:
                        sample = HelperAuxExit;
                        break;
                    case 7: //saving basement
                            //eliminate wall and place a shift downstairs interactable instead
                        int meshIndex = wallMeshArray[j, i];
                        // Finds this tile's wall quad through wallMeshArray and wallMeshTracker,
                        // sets its four UVs to zero, and reassigns wallUV to the mesh, because the
                        // uv setter copies and edits to the array alone would not show.
                        pseudoSprite doorLines = wallMeshTracker[meshIndex];
                        wallUV[doorLines.vertices[0]] = Vector2.zero;
                        wallUV[doorLines.vertices[1]] = Vector2.zero;
                        wallUV[doorLines.vertices[2]] = Vector2.zero;
                        wallUV[doorLines.vertices[3]] = Vector2.zero;
                        wallMF.mesh.uv = wallUV;

                        // Clearing solidData means later reads of the data, including
                        // UpdateOffLimits at the end, no longer see a wall on this tile.
                        activeFile.solidData[j, i] = 0;
                        break;
                }

                // An empty name means this tile gets no helper sprite.
                if (sample != string.Empty)
                {
                    // The helper sprite uses its name both as sprite and animation, sits at height
                    // 20 raised 40 units, and is stored per tile in helperSprites.
                    helperSprites[j, i] = sprite.MakeAnimatedSprite(
                            sample,
                            GetCoordsFromPoint(new Point(j, i), 20) + new Vector3(0, 40, 0),
                            sample,
                            1
                        );
                }
            }
        }
        #endregion

        //see if we're loading before striking camp in Sheut
        bool stage = false;
        // Checks every location without stopping early. stage becomes true if any entry named
        // LevelToLoad has status 3.
        foreach (LocationPagingData location in Paging.page.locationState)
        {
            if (location.name == LevelToLoad && location.status == 3)
            {
                stage = true;
            }
        }

        // Everything below runs only in that case. sleepingArrangement is appended to rather than
        // replaced, so any spots it already held are kept and sorted along with the new ones.
        if (stage)
        {
            for (int i = 0; i < 160; i++)
            {
                for (int j = 0; j < 160; j++)
                {
                    // Sleep spots are specialData values from 200 up to 9999, so they never
                    // collide with the door values 1 to 7. The excess over 200 is the spot's
                    // distance: 205 gives distance 5.
                    if (activeFile.specialData[j, i] >= 200 && activeFile.specialData[j, i] < 10000)
                    {
                        sleepSpot temp = new sleepSpot();
                        temp.coords = new Point(j, i);
                        temp.distance = activeFile.specialData[j, i] - 200; //preferred dist to stairs
                        temp.occupant = string.Empty;
                        sleepingArrangement.Add(temp);
                    }
                }
            }

            // When heroes and selected services together outnumber the spots, selected services
            // are dropped from the end of the list. Heroes are never dropped; if heroes alone
            // outnumber the spots, every service is dropped.
            while (Paging.page.selectedServices.Count > 0 && (Paging.page.heroes.Count + Paging.page.selectedServices.Count) > sleepingArrangement.Count)
            {
                Paging.page.selectedServices.RemoveAt(Paging.page.selectedServices.Count - 1);
            }

            // A selection sort: each pass moves the smallest remaining distance into temp2.
            // Distances are at most 9799, so they always beat the 9999 start, and the strict
            // comparison keeps ties in scan order. Distances 7, 2, 2 come out as the first 2, the
            // second 2, then 7.
            List<sleepSpot> temp2 = new List<sleepSpot>();
            while (sleepingArrangement.Count > 0)
            {
                int smallest = 9999;
                int index = 0;
                for (int i = 0; i < sleepingArrangement.Count; i++)
                {
                    sleepSpot sample = sleepingArrangement[i];
                    if (sample.distance < smallest)
                    {
                        smallest = sample.distance;
                        index = i;
                    }
                }
                temp2.Add(sleepingArrangement[index]);
                sleepingArrangement.RemoveAt(index);
            }

            // Copying back leaves sleepingArrangement ordered nearest first. Later code relies on
            // this: providers take the nearest spots, and trimming from the end drops the
            // farthest.
            sleepingArrangement = new List<sleepSpot>();
            foreach (sleepSpot sample in temp2)
            {
                sleepingArrangement.Add(sample);
            }

            #region add or remove quartermaster and providers as needed
            // This block reconciles serviceProviders with selectedServices, one group at a time.
            // Each group is recognised by a set of crime values and is removed, kept or created
            // with a random crime from the set.
            if (Paging.page.stage)
            {
                //quartermaster
                bool hasQuartermaster = false;
                // For the quartermaster group, providers that exist but were not selected are
                // removed. If none exists but "Quartermaster" was selected, exactly one random
                // member is added.
                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (sample.crime == "Denmother" || sample.crime == "Barkeep" || sample.crime == "Provisioner")
                    {
                        hasQuartermaster = true;
                    }
                }

                if (hasQuartermaster)
                {
                    if (!Paging.page.selectedServices.Contains("Quartermaster"))
                    {
                        for (int i = 0; i < Paging.page.serviceProviders.Count; i++)
                        {
                            SavedHero sample = Paging.page.serviceProviders[i];
                            if (sample.crime == "Denmother" || sample.crime == "Barkeep" || sample.crime == "Provisioner")
                            {
                                Paging.page.serviceProviders.RemoveAt(i);
                            }
                        }
                    }
                }
                else
                {
                    if (Paging.page.selectedServices.Contains("Quartermaster"))
                    {
                        // Random.value can return 1.0, which makes pick 3, and the default case
                        // maps that to Denmother.
                        int pick = (int)(Random.value * 3);
                        actor temp = new actor();
                        switch (pick)
                        {
                            case 0:
                                temp = GetHero("Denmother");
                                break;
                            case 1:
                                temp = GetHero("Barkeep");
                                break;
                            case 2:
                                temp = GetHero("Provisioner");
                                break;
                            default:
                                temp = GetHero("Denmother");
                                break;
                        }

                        SavedHero tempSaved = new SavedHero();
                        // The new provider keeps only a name from AssignNameToMonster and the
                        // crime of the actor returned by GetHero.
                        tempSaved.name = AssignNameToMonster(temp);
                        tempSaved.crime = temp.crime;
                        Paging.page.serviceProviders.Add(tempSaved);
                        Debug.Log("Adding " + tempSaved.name + ", the " + tempSaved.crime + " to the scene");
                    }
                }

                //appraiser
                bool hasAppraiser = false;
                // The appraiser group follows the quartermaster pattern, but its presence check
                // stops at the first match.
                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (sample.crime == "Arbiter" || sample.crime == "Auditor" || sample.crime == "Debutante")
                    {
                        hasAppraiser = true;
                        break;
                    }
                }

                if (hasAppraiser)
                {
                    if (!Paging.page.selectedServices.Contains("Appraiser"))
                    {
                        for (int i = 0; i < Paging.page.serviceProviders.Count; i++)
                        {
                            SavedHero sample = Paging.page.serviceProviders[i];
                            if (sample.crime == "Arbiter" || sample.crime == "Auditor" || sample.crime == "Debutante")
                            {
                                Paging.page.serviceProviders.RemoveAt(i);
                            }
                        }
                    }
                }
                else
                {
                    if (Paging.page.selectedServices.Contains("Appraiser"))
                    {
                        int pick = (int)(Random.value * 3);
                        actor temp = new actor();
                        switch (pick)
                        {
                            case 0:
                                temp = GetHero("Arbiter");
                                break;
                            case 1:
                                temp = GetHero("Auditor");
                                break;
                            case 2:
                                temp = GetHero("Debutante");
                                break;
                            default:
                                temp = GetHero("Arbiter");
                                break;
                        }

                        SavedHero tempSaved = new SavedHero();
                        tempSaved.name = AssignNameToMonster(temp);
                        tempSaved.crime = temp.crime;
                        Paging.page.serviceProviders.Add(tempSaved);
                    }
                }

                //locksmith
                bool hasLocksmith = false;
                // For locksmiths, the removal loop stops after the first matching provider, so at
                // most one locksmith is dropped per call.
                List<string> haveTheseLocksmithsPlease = new List<string>();
                haveTheseLocksmithsPlease.Add("Locksmith");
                haveTheseLocksmithsPlease.Add("Burglar");
                haveTheseLocksmithsPlease.Add("Mountebank");
                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (haveTheseLocksmithsPlease.Contains(sample.crime))
                    {
                        hasLocksmith = true;
                        break;
                    }
                }

                if (hasLocksmith)
                {
                    if (!Paging.page.selectedServices.Contains("Locksmith"))
                    {
                        for (int i = 0; i < Paging.page.serviceProviders.Count; i++)
                        {
                            SavedHero sample = Paging.page.serviceProviders[i];
                            if (haveTheseLocksmithsPlease.Contains(sample.crime))
                            {
                                Paging.page.serviceProviders.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (Paging.page.selectedServices.Contains("Locksmith"))
                    {
                        // The random index is scaled by the list length, and GetHero is asked for
                        // that crime.
                        int pick = (int)(Random.value * haveTheseLocksmithsPlease.Count);
                        actor temp = GetHero(haveTheseLocksmithsPlease[pick]);

                        SavedHero tempSaved = new SavedHero();
                        tempSaved.name = AssignNameToMonster(temp);
                        tempSaved.crime = temp.crime;
                        Paging.page.serviceProviders.Add(tempSaved);
                    }
                }

                //blacksmith
                bool hasBlacksmith = false;
                // Blacksmiths follow the locksmith pattern: at most one is removed when the
                // service is not selected, and one random member is added when it is selected and
                // absent.
                List<string> haveTheseBlacksmithPlease = new List<string>();
                haveTheseBlacksmithPlease.Add("Blacksmith");
                haveTheseBlacksmithPlease.Add("Metallurgist");
                haveTheseBlacksmithPlease.Add("Forgemaster");
                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (haveTheseBlacksmithPlease.Contains(sample.crime))
                    {
                        hasBlacksmith = true;
                        break;
                    }
                }

                if (hasBlacksmith)
                {
                    if (!Paging.page.selectedServices.Contains("Blacksmith"))
                    {
                        for (int i = 0; i < Paging.page.serviceProviders.Count; i++)
                        {
                            SavedHero sample = Paging.page.serviceProviders[i];
                            if (haveTheseBlacksmithPlease.Contains(sample.crime))
                            {
                                Paging.page.serviceProviders.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (Paging.page.selectedServices.Contains("Blacksmith"))
                    {
                        int pick = (int)(Random.value * haveTheseBlacksmithPlease.Count);
                        actor temp = GetHero(haveTheseBlacksmithPlease[pick]);

                        SavedHero tempSaved = new SavedHero();
                        tempSaved.name = AssignNameToMonster(temp);
                        tempSaved.crime = temp.crime;
                        Paging.page.serviceProviders.Add(tempSaved);
                    }
                }

                //healer
                int healersSeen = 0;
                // Healers are counted rather than just detected: the number of "Healer" entries in
                // selectedServices sets how many healer providers should exist.
                List<string> haveTheseHealersPlease = new List<string>();
                haveTheseHealersPlease.Add("Nun");
                haveTheseHealersPlease.Add("Herbalist");
                haveTheseHealersPlease.Add("Healer");
                haveTheseHealersPlease.Add("Medic");
                haveTheseHealersPlease.Add("Druid");
                haveTheseHealersPlease.Add("Doctor");

                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (haveTheseHealersPlease.Contains(sample.crime))
                    {
                        healersSeen++;
                    }
                }

                int healersCalledFor = 0;
                foreach (string sample in Paging.page.selectedServices)
                {
                    if (sample == "Healer")
                    {
                        healersCalledFor++;
                    }
                }

                // The excess is removed one at a time from the end of serviceProviders. With 3
                // healers present and 1 called for, the two latest healers are removed.
                while (healersSeen > healersCalledFor)
                {
                    for (int i = Paging.page.serviceProviders.Count - 1; i >= 0; i--)
                    {
                        if (haveTheseHealersPlease.Contains(Paging.page.serviceProviders[i].crime))
                        {
                            Paging.page.serviceProviders.RemoveAt(i);
                            healersSeen--;
                            break;
                        }
                    }
                }
                // A shortfall is filled one at a time. Before each pick, crimes already present
                // among the providers are struck from the candidate list, so every added healer
                // differs from the existing ones. With a Nun present and 2 called for, the first
                // pick is from 5 names; if Medic is chosen, the second is from 4.
                for (; healersSeen < healersCalledFor; healersSeen++)
                {
                    foreach (SavedHero sample in Paging.page.serviceProviders)
                    {
                        if (haveTheseHealersPlease.Contains(sample.crime))
                        {
                            haveTheseHealersPlease.Remove(sample.crime);
                        }
                    }

                    int pick2 = (int)(Random.value * haveTheseHealersPlease.Count);
                    actor temp = GetHero(haveTheseHealersPlease[pick2]);

                    SavedHero tempSaved = new SavedHero();
                    tempSaved.name = AssignNameToMonster(temp);
                    tempSaved.crime = temp.crime;
                    Paging.page.serviceProviders.Add(tempSaved);
                }

                //porter
                int portersSeen = 0;
                // Porters use the same count-based reconciliation, driven by the number of
                // "Porter" entries.
                List<string> haveThesePortersPlease = new List<string>();
                haveThesePortersPlease.Add("Lug");
                haveThesePortersPlease.Add("Porter");
                haveThesePortersPlease.Add("Courier");
                haveThesePortersPlease.Add("Manservant");
                haveThesePortersPlease.Add("Aide");
                haveThesePortersPlease.Add("Strongman");

                foreach (SavedHero sample in Paging.page.serviceProviders)
                {
                    if (haveThesePortersPlease.Contains(sample.crime))
                    {
                        portersSeen++;
                    }
                }

                int portersCalledFor = 0;
                foreach (string sample in Paging.page.selectedServices)
                {
                    if (sample == "Porter")
                    {
                        portersCalledFor++;
                    }
                }

                while (portersSeen > portersCalledFor)
                {
                    for (int i = Paging.page.serviceProviders.Count - 1; i >= 0; i--)
                    {
                        if (haveThesePortersPlease.Contains(Paging.page.serviceProviders[i].crime))
                        {
                            Paging.page.serviceProviders.RemoveAt(i);
                            portersSeen--;
                            break;
                        }
                    }
                }
                for (; portersSeen < portersCalledFor; portersSeen++)
                {
                    foreach (SavedHero sample in Paging.page.serviceProviders)
                    {
                        if (haveThesePortersPlease.Contains(sample.crime))
                        {
                            haveThesePortersPlease.Remove(sample.crime);
                        }
                    }

                    int pick2 = (int)(Random.value * haveThesePortersPlease.Count);
                    actor temp = GetHero(haveThesePortersPlease[pick2]);

                    SavedHero tempSaved = new SavedHero();
                    tempSaved.name = AssignNameToMonster(temp);
                    tempSaved.crime = temp.crime;
                    Paging.page.serviceProviders.Add(tempSaved);
                }

                //merchant is complicated, we will often be extracting one from a collection of merchants
                List<string> shopkeepers = new List<string>();
                // Merchants are rebuilt from scratch: every provider whose crime is in this list
                // of 12 is removed, then one is added per "Merchant" entry.
                shopkeepers.Add("Baba");
                shopkeepers.Add("Smuggler");
                shopkeepers.Add("Trader");
                shopkeepers.Add("Trapper");
                shopkeepers.Add("Hunter");
                shopkeepers.Add("Farmer");
                shopkeepers.Add("Rancher");
                shopkeepers.Add("Survivalist");
                shopkeepers.Add("Worker");
                shopkeepers.Add("Labourer");
                shopkeepers.Add("Craftsman");
                shopkeepers.Add("Pirate");

                for (int i = Paging.page.serviceProviders.Count - 1; i >= 0; i--)
                {
                    if (shopkeepers.Contains(Paging.page.serviceProviders[i].crime))
                    {
                        Paging.page.serviceProviders.RemoveAt(i);
                    }
                }

                foreach (string sample in Paging.page.selectedServices)
                {
                    if (sample == "Merchant")
                    {
                        // Picks are made without replacement, since each chosen crime leaves
                        // shopkeepers, so two merchants never share a crime.
                        int pick2 = (int)(Random.value * shopkeepers.Count);
                        actor temp = GetHero(shopkeepers[pick2]);
                        shopkeepers.RemoveAt(pick2);
                        SavedHero tempSaved = new SavedHero();
                        tempSaved.name = AssignNameToMonster(temp);
                        tempSaved.crime = temp.crime;
                        Paging.page.serviceProviders.Add(tempSaved);
                    }
                }
            }
            #endregion

            #region erase excess if applicable
            // Providers are dropped from the end until heroes plus providers fit the spots, or none
            // is left, then spare far spots are trimmed so the count matches exactly.
            int needed = Paging.page.heroes.Count + Paging.page.serviceProviders.Count;
            // Example: with 4 heroes, 3 providers and 6 spots, needed starts at 7, one provider is
            // removed and needed becomes 6, so no spot is trimmed. With 10 spots, nothing is
            // removed and the three farthest spots go.
            for (; needed > sleepingArrangement.Count && Paging.page.serviceProviders.Count > 0; needed--)
            {
                Paging.page.serviceProviders.RemoveAt(Paging.page.serviceProviders.Count - 1);
            }

            // Because the list is sorted nearest first, trimming from the end discards the
            // farthest spots.
            while (sleepingArrangement.Count > needed)
            {
                sleepingArrangement.RemoveAt(sleepingArrangement.Count - 1);
            }
            #endregion

            // Providers fill spots 0 onward, the nearest ones. Each spot's index is a sprite
            // number in collection 7, chosen by crime group and used by MakeSprite below. An
            // unlisted crime falls back to 343, the same as merchants.
            for (int i = 0; i < Paging.page.serviceProviders.Count; i++)
            {
                sleepingArrangement[i].occupant = Paging.page.serviceProviders[i].name;
                switch (Paging.page.serviceProviders[i].crime)
                {
                    case "Denmother":
                    case "Barkeep":
                    case "Provisioner":
                        sleepingArrangement[i].index = 339;
                        break;
                    case "Arbiter":
                    case "Auditor":
                    case "Debutante":
                        sleepingArrangement[i].index = 340;
                        break;
                    case "Baba":
                    case "Smuggler":
                    case "Trader":
                    case "Trapper":
                    case "Hunter":
                    case "Farmer":
                    case "Rancher":
                    case "Survivalist":
                    case "Worker":
                    case "Labourer":
                    case "Craftsman":
                    case "Pirate":
                        sleepingArrangement[i].index = 343;
                        break;
                    case "Nun":
                    case "Herbalist":
                    case "Healer":
                    case "Medic":
                    case "Druid":
                    case "Doctor":
                        sleepingArrangement[i].index = 344;
                        break;
                    case "Lug":
                    case "Porter":
                    case "Courier":
                    case "Manservant":
                    case "Aide":
                    case "Strongman":
                        sleepingArrangement[i].index = 345;
                        break;
                    case "Locksmith":
                    case "Burglar":
                    case "Mountebank":
                        sleepingArrangement[i].index = 341;
                        break;
                    case "Blacksmith":
                    case "Metallurgist":
                    case "Forgemaster":
                        sleepingArrangement[i].index = 342;
                        break;
                    default:
                        sleepingArrangement[i].index = 343;
                        break;
                }
            }

            // Heroes take the spots after the providers: with 2 providers, the first hero gets
            // spot 2.
            int offset = Paging.page.serviceProviders.Count;

            // Heroes beyond the last spot get no tent.
            for (int i = 0; i < Paging.page.heroes.Count && i + offset < sleepingArrangement.Count; i++)
            {
                sleepingArrangement[i + offset].occupant = Paging.page.heroes[i].name;
                // The base index is 303 plus the hero's alignment. Intelligence above 0 replaces
                // it with 306, and the crime switch below, compared in lower case, overrides both:
                // 306 for the first group and 307 for the second.
                sleepingArrangement[i + offset].index = 303 + Paging.page.heroes[i].alignment;
                if (Paging.page.heroes[i].intelligence > 0)
                {
                    sleepingArrangement[i + offset].index = 306;
                }

                switch (Paging.page.heroes[i].crime.ToLower())
                {
                    case "ratling":
                    case "moonrat":
                    case "sasquatch":
                    case "yeti":
                    case "gnoll":
                    case "spriggan":
                    case "dryad":
                        sleepingArrangement[i + offset].index = 306;
                        break;
                    case "wendigo":
                    case "manaha":
                    case "banshee":
                    case "llorona":
                    case "zombie":
                    case "fresh zombie":
                    case "monolith":
                    case "acrolith":
                    case "wisp":
                    case "ectoplast":
                    case "ectoplasm":
                    case "ghost":
                    case "phantom":
                    case "wraith":
                    case "revenant":
                    case "imp":
                    case "fiend":
                    case "ifreet":
                    case "ashlord":
                    case "baelor":
                    case "demon creep":
                    case "bile exarch":
                    case "fire exarch":
                    case "ice exarch":
                    case "steel exarch":
                    case "flesh golem":
                    case "clay golem":
                    case "skeleton":
                    case "draugr":
                    case "dullahan":
                    case "lantern wight":
                        sleepingArrangement[i + offset].index = 307;
                        break;
                }
            }

            // Spots still without an occupant are dropped. The loop walks backward so RemoveAt
            // never shifts an entry not yet visited.
            for (int i = sleepingArrangement.Count - 1; i >= 0; i--)
            {
                if (sleepingArrangement[i].occupant == string.Empty)
                {
                    sleepingArrangement.RemoveAt(i);
                }
            }

            // One tent sprite is made per occupied spot, named "tent" plus its position. It uses
            // collection 7 and the spot's index, and sits at height 10, raised 40, with a z offset
            // of -1.
            for (int i = 0; i < sleepingArrangement.Count; i++)
            {
                sprite.MakeSprite(
                    "tent" + i,
                    GetCoordsFromPoint(new Point(sleepingArrangement[i].coords.x, sleepingArrangement[i].coords.y), 10) + new Vector3(0, 40, -1f),
                    7,
                    sleepingArrangement[i].index,
                    Color.white,
                    1
                );

                // A tent covers the 2x2 block from its spot toward +x and +y, and those floorData
                // cells are zeroed. The floor mesh was built earlier, so this changes the data
                // only, not the drawn floor quads.
                Point sample = sleepingArrangement[i].coords;
                activeFile.floorData[sample.x, sample.y] = 0;
                activeFile.floorData[sample.x + 1, sample.y] = 0;
                activeFile.floorData[sample.x, sample.y + 1] = 0;
                activeFile.floorData[sample.x + 1, sample.y + 1] = 0;
            }
        }

        // Runs last, after this method's edits to solidData (door value 7) and floorData (tents).
        UpdateOffLimits();
    }
}
