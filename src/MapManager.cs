/*
 * Builds a stage's tile map, divided into horizontal bands of rows called sectors, and streams it
 * in and out around the player. MakeMap fetches the stage's base terrain and object arrays and
 * scatters gold, boxes, enemies, shrines and items onto free ground cells using the shared random
 * generator. It then creates empty per-sector containers for terrain, objects and enemies, builds
 * a noise field for the raised side columns and renders the sectors around the starting row. Later
 * RenderTerrains calls compare the new window of live sectors with the old one, spawning pooled
 * blocks for sectors that enter and recycling blocks for sectors that leave. A pathfinding grid of
 * Nodes is built from the same arrays on request and stored in Map, which also keeps per-cell
 * object properties.
 */
using System.Collections.Generic;
using UnityEngine;

using Zentabex;
using SYNONEX;
using System.Linq;

/// <summary>
/// Scene component that owns the current Map. It creates per-sector container objects and decides
/// which sectors have live terrain, objects and enemies.
/// </summary>
public class MapManager : MonoBehaviour
{
#region VARIABLES
    public PlayManager pm;


    /// <summary>
    /// Replaced by every MakeMap call; CreatePathFindingGrid, rendering, gizmos and SpawnObjects
    /// all read its terrain and objects arrays, indexed [column, row], with row 0 at the far (top)
    /// end of the map.
    /// </summary>
    public Map map;

    /// <summary>
    /// Every placement routine draws from this one generator, so the order of the Add… calls and
    /// the number of draws each makes decide the final layout for a given generator state.
    /// </summary>
    System.Random prng{
        get{
            return GameManager.Instance.prng;
        }
    }

    public Transform terrainWrapper;
    public Transform objectsWrapper;
    public Transform enemyWrapper;

    // Layout
    public List<Transform> terrainSectorList = new List<Transform>();
    public List<Transform> objectsSectorList = new List<Transform>();
    public List<Transform> enemySectorList = new List<Transform>();

    /// <summary>
    /// Sector numbers that currently have live terrain; null until the first RenderTerrains call,
    /// which is how that call knows to render every listed sector rather than diff.
    /// </summary>
    int[] renderedSectorArray;

    [Header("Path Finding")]
    public Vector2 gridWorldSize;
    /// <summary>
    /// Set in InitPathFinding as twice nodeRadius; with the default radius of 0.5 it is 1, so one
    /// node matches one map cell.
    /// </summary>
    float nodeDiameter;
    int gridSizeX;
    int gridSizeY;

    [Header("Gizmo Options")]
    public bool displayTerrainGizmos;
    public bool displayObjectsGizmos;
    public bool displayPathFindingGizmos;

    /// <summary>
    /// Height offsets for raised blocks, indexed [column + Map.padding, row]; it covers the padding
    /// columns on both sides as well as the playable width.
    /// </summary>
    public float[,] mapNoise;
    #endregion

#region PATHFINDING

    /// <summary>
    /// Pass-through to map.grid, so it is null until CreatePathFindingGrid has run for the current
    /// map.
    /// </summary>
    public Node[,] grid{
        get{
            return map.grid;
        }
    }

    /// <summary>
    /// Must run after MakeMap, because CreatePathFindingGrid reads map.topLeft and the map's
    /// terrain and object arrays. Worked numbers: mapWidth 9, mapHeight 50, sectorHeight 10 and
    /// diameter 1 give a grid of 9 by 70 nodes.
    /// </summary>
    public void InitPathFinding(StageModel stageData){
        Debug.Log("InitPathFinding()");

        gridWorldSize.x = stageData.mapWidth;
        // The two extra sectors match Map's height, so the grid covers every map row.
        gridWorldSize.y = stageData.mapHeight + Map.sectorHeight * 2;
        nodeDiameter = nodeRadius * 2;
        gridSizeX = Mathf.RoundToInt(gridWorldSize.x / nodeDiameter);
        gridSizeY = Mathf.RoundToInt(gridWorldSize.y / nodeDiameter);
        CreatePathFindingGrid();
    }

    /// <summary>
    /// Total node count, e.g. 9 by 70 gives 630.
    /// </summary>
    public int MaxSize
    {
        get
        {
            return gridSizeX * gridSizeY;
        }
    }

    /// <summary>
    /// Builds one Node per cell. The loops index the terrain and objects arrays by grid
    /// coordinates, so gridSizeX and gridSizeY must not exceed the map's width and height, which
    /// holds when nodeDiameter is 1.
    /// </summary>
    void CreatePathFindingGrid()
    {
        Debug.Log("MapManager.CreatePathFindingGrid()");
        map.grid = new Node[gridSizeX, gridSizeY];
        Vector3 tl = map.topLeft;
        for (int y = 0; y < gridSizeY; y++)
        {
            for (int x = 0; x < gridSizeX; x++)
            {
                // Same placement formula as rendering and GetPositionFromMapNode: cell centres sit
                // half a unit in, and z decreases as the row number grows.
                Vector3 worldPoint = new Vector3(x + 0.5f, 0, tl.z - y - 0.5f);
                // A cell is walkable when its terrain is below block and its object is none,
                // standable, item, craft or villager. An enemy or nonstandable object, such as a
                // box or a shrine, blocks it. Map.UpdateGridValues repeats this rule and must stay
                // identical.
                bool walkable = pm.mm.map.terrain[x, y] < (int)MapTerrainType.block && (pm.mm.map.objects[x,y] == (int)MapObjectType.none || pm.mm.map.objects[x,y] == (int)MapObjectType.standable || pm.mm.map.objects[x,y] == (int)MapObjectType.item || pm.mm.map.objects[x,y] == (int)MapObjectType.craft || pm.mm.map.objects[x,y] == (int)MapObjectType.villager);
                // Flyable uses the same object list but compares terrain against floating instead
                // of block.
                bool flyable = pm.mm.map.terrain[x, y] < (int)MapTerrainType.floating && (pm.mm.map.objects[x,y] == (int)MapObjectType.none || pm.mm.map.objects[x,y] == (int)MapObjectType.standable || pm.mm.map.objects[x,y] == (int)MapObjectType.item || pm.mm.map.objects[x,y] == (int)MapObjectType.craft || pm.mm.map.objects[x,y] == (int)MapObjectType.villager);
                grid[x,y] = new Node(walkable, flyable, worldPoint, x, y);
            }
        }
    }

    /// <summary>
    /// Returns only the four orthogonal neighbours that lie inside the grid. A corner node gets 2
    /// and an edge node 3. Walkability is not filtered here and is left to the caller.
    /// </summary>
    public List<Node> GetNeighbours(Node node)
    {
        List<Node> neighbours = new List<Node>();

        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                // Skipping cells where both offsets have the same absolute value removes the
                // centre and all four diagonals.
                if (x == 0 && y == 0 || Mathf.Abs(x) == Mathf.Abs(y))
                    continue;

                int checkX = node.gridX + x;
                int checkY = node.gridY + y;

                if (checkX >= 0 && checkX < gridSizeX && checkY >= 0 && checkY < gridSizeY)
                {
                        neighbours.Add(grid[checkX, checkY]);
                }
            }
        }

        return neighbours;
    }
    #endregion




	/// <summary>
	/// Direct array lookup with no bounds check, so a MapNode outside the grid raises
	/// IndexOutOfRangeException.
	/// </summary>
	public Node NodeFromMapNode(MapNode mapNode)
	{
		return grid[mapNode.x, mapNode.y];
	}


    #region MAPMAKING
    /// <summary>
    /// Runs the whole setup in order: map data, sector containers, startup pools, noise, then the
    /// first render. Rendering must come last because it fills the sector containers and reads
    /// mapNoise.
    /// </summary>
    public void MakeMap(int stageNumber, string seed)
    {


        StageModel stageData = RepositoryManager.Instance.GetStageData(stageNumber);
        ThemeInfo themeData = RepositoryManager.Instance.themeDictionary[stageData.theme];

        MakeMapData(stageData, seed);
        // MakeSector also adds each sector's key to terrainSpawnedDictionary with Dictionary.Add,
        // which throws on a duplicate key, so it can only succeed once per manager unless that
        // dictionary is cleared.
        MakeSector(stageData);


        pm.op.InitStartupPools(stageData);

        // The noise size equals the padded width by the full map height, matching the indexes
        // RenderTerrain uses.
        mapNoise = Noise.GenerateNoiseMap(map.width + Map.padding * 2, stageData.mapHeight + Map.sectorHeight * 2, 1, noiseScale, noiseOctaves, noisePersistance, themeData.lacunarity, new Vector2(0, 0));
        // Treats the starting row as height minus sectorHeight plus one. For a height of 70 that
        // is row 59, which lies in sector 5 of 7, so sectors 3 to 6 are rendered first.
        RenderTerrains(map.height - (Map.sectorHeight + 1), stageData);
    }

    /// <summary>
    /// Town and tutorial stages keep the repository map unchanged. Battle stages get gold and boxes
    /// first. Every other stage type, battle and boss included, then gets enemies, shrines and one
    /// mushroom per eligible sector, and boss stages also get a gem. Earlier placements take tiles
    /// that later ones then treat as occupied.
    /// </summary>
    void MakeMapData(StageModel stageData, string seed)
    {
        map = RepositoryManager.Instance.GetStageDataSet(stageData, seed, false);

        if (stageData.stageType != StageType.town && stageData.stageType != StageType.tutorial)
        {
            if (stageData.stageType == StageType.battle)
            {
                AddGoldItemToObjectsData(stageData, seed);
                AddBoxToObjectData(stageData, seed);
            }
            AddEnemyToObjectsData(stageData, seed);
            AddShrineToObjectsData(stageData, seed);
            // The upper bound passed to the random generator is exclusive, so (1, 2) always yields
            // one mushroom per eligible sector.
            AddItemToObjectsData(stageData, seed, "mushroom", 1,2);
            if (stageData.stageType == StageType.boss)
            {
                // Random.Next returns the lower bound when both bounds are equal, so this places
                // exactly one gem per eligible sector.
                AddItemToObjectsData(stageData, seed, "gem", 1,1);
            }
        }
    }

    /// <summary>
    /// Places 0 to 2 gold coins as items in each eligible sector.
    /// </summary>
    void AddGoldItemToObjectsData(StageModel stageData, string seed)
    {
        // Integer division; mapHeight 50 and sectorHeight 10 give (50 + 20) / 10 = 7 sectors.
        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;
        for (int j=0; j<sectorCount; j ++){

            // This draw happens for every sector, including skipped ones, so it still advances the
            // shared generator.
            int spawnCount = prng.Next(0, 3);
            spawnCount = Mathf.Min(spawnCount, CountFreeGroundTiles(j, stageData.mapWidth));

            // The counter only advances on a successful placement, so the count is capped at the
            // sector's free ground tiles.
            for (int i=0; i<spawnCount; ){
                // The first sector and the last two get nothing. With 7 sectors only sectors 1 to
                // 4 receive items, which keeps the starting sector used by MakeMap clear.
                if (j == sectorCount-1 || j ==sectorCount-2){
                    break;
                }
                if (j == 0){
                    break;
                }

                int x = prng.Next(0, stageData.mapWidth);
                // Picks a random row inside sector j; e.g. j = 2 spans rows 20 to 29.
                int y = j * Map.sectorHeight + prng.Next(0, Map.sectorHeight);

                // Only ground with no object qualifies, the same test CountFreeGroundTiles counts,
                // so the retry loop always has enough targets to finish.
                if (map.terrain[x, y] < (int)MapTerrainType.block && map.objects[x, y] == (int)MapObjectType.none){


                    map.SetObjectData(new MapNode(x, y), MapObjectType.item);
                    ObjectProperty value = new ObjectProperty();
                    value.objectId = "coin_yellow";
                    map.SetObjectPropertyToObjectPropertyDic(new MapNode(x, y), value);

                    i++;
                }
            }          
        }
    }

     /// <summary>
     /// Generic form of the gold routine: places between minNumber and maxNumber - 1 items with the
     /// given objectId in each eligible sector. The seed argument does not affect placement.
     /// </summary>
     void AddItemToObjectsData(StageModel stageData, string seed, string objectId, int minNumber, int maxNumber)
    {
        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;
        for (int j = 0; j < sectorCount; j++)
        {

            

            int spawnCount = prng.Next(minNumber, maxNumber);
            spawnCount = Mathf.Min(spawnCount, CountFreeGroundTiles(j, stageData.mapWidth));

            for (int i = 0; i < spawnCount; )
            {
                if (j == sectorCount - 1 || j == sectorCount - 2)
                {
                    break;
                }
                if (j == 0)
                {
                    break;
                }

                int x = prng.Next(0, stageData.mapWidth);
                int y = j * Map.sectorHeight + prng.Next(0, Map.sectorHeight);

                if (map.terrain[x, y] < (int)MapTerrainType.block && map.objects[x, y] == (int)MapObjectType.none)
                {
                    map.SetObjectData(new MapNode(x, y), MapObjectType.item);
                    ObjectProperty value = new ObjectProperty();
                    value.objectId = objectId;
                    map.SetObjectPropertyToObjectPropertyDic(new MapNode(x, y), value);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Places 0 to 3 boxes per eligible sector as nonstandable objects, which makes those cells
    /// unwalkable once the pathfinding grid is built.
    /// </summary>
    void AddBoxToObjectData(StageModel stageData, string seed)
    {
        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;
        for (int j = 0; j < sectorCount; j++)
        {
            int spawnCount = prng.Next(0, 4);
            spawnCount = Mathf.Min(spawnCount, CountFreeGroundTiles(j, stageData.mapWidth));
            for (int i = 0; i < spawnCount; )
            {
                if (j == sectorCount - 1 || j == sectorCount - 2)
                {
                    break;
                }
                if (j == 0)
                {
                    break;
                }

                int x = prng.Next(0, stageData.mapWidth);
                int y = j * Map.sectorHeight + prng.Next(0, Map.sectorHeight);

                if (map.terrain[x, y] < (int)MapTerrainType.block && map.objects[x, y] == (int)MapObjectType.none)
                {
                    map.SetObjectData(new MapNode(x, y), MapObjectType.nonstandable);
                    ObjectProperty value = new ObjectProperty();
                    value.objectId = "box_type" + prng.Next(1,4);
                    value.objectId = "box_type1";
                    map.SetObjectPropertyToObjectPropertyDic(new MapNode(x, y), value);
                    i++;
                }
            }
        }
    }


    /// <summary>
    /// Places the stage boss at a fixed cell, then fills each eligible sector with regular enemies
    /// facing down.
    /// </summary>
    void AddEnemyToObjectsData(StageModel stageData, string seed)
    {


        int bossX = 4;
        int bossY = 9;
        // This overwrites whatever the repository placed at (4, 9) without a terrain check. Row 9
        // is in sector 0, which no later placement routine touches.
        map.SetObjectData(new MapNode(bossX, bossY), MapObjectType.enemy);
        ObjectProperty op = new ObjectProperty();
        op.objectId = stageData.boss;
        op.objectType = MapObjectType.enemy;
        op.generalParam1 = "boss";
        map.SetObjectPropertyToObjectPropertyDic(new MapNode(bossX, bossY), op);

        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;
        for (int j = 0; j < sectorCount; j++)
        {

            // Every eligible sector gets enemyCount enemies, or one on each free ground tile when
            // it has fewer, since the retry loop only advances on a free tile.
            int spawnCount = stageData.enemyCount;
            spawnCount = Mathf.Min(spawnCount, CountFreeGroundTiles(j, stageData.mapWidth));



            for (int i = 0; i < spawnCount; )
            {
                if (j == sectorCount - 1 || j == sectorCount - 2)
                {
                    break;
                }
                if (j == 0)
                {
                    break;
                }

                int x = prng.Next(0, stageData.mapWidth);
                int y = j * Map.sectorHeight + prng.Next(0, Map.sectorHeight);

                if (map.terrain[x, y] < (int)MapTerrainType.block && map.objects[x, y] == (int)MapObjectType.none)
                {

                    map.SetObjectData(new MapNode(x, y), MapObjectType.enemy);
                    ObjectProperty value = new ObjectProperty();
                    // Draws a value in [0, maxEnemyRangeValue) and maps it to an enemy id. It
                    // reads pm.currentStageData rather than the stageData argument, so that field
                    // must already be set.
                    int enemyBallRange = prng.Next(0, pm.currentStageData.maxEnemyRangeValue);
                    string enemyId = pm.currentStageData.GetEnemyIdUsingRangeValue(enemyBallRange);

                    value.objectId = enemyId;
                    value.objectType = MapObjectType.enemy;
                    value.direction = Direction.Down;
                    map.SetObjectPropertyToObjectPropertyDic(new MapNode(x, y), value);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Ground tiles (terrain below 9) with no object in the given sector, the most that a
    /// placement loop can fill there.
    /// </summary>
    int CountFreeGroundTiles(int sector, int width)
    {
        int count = 0;
        // Scans only rows of the given sector and columns below width, the same area the placement
        // loops sample.
        for (int y = sector * Map.sectorHeight; y < (sector + 1) * Map.sectorHeight; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (map.terrain[x, y] < (int)MapTerrainType.block && map.objects[x, y] == (int)MapObjectType.none)
                {
                    count++;
                }
            }
        }
        return count;
    }

     /// <summary>
     /// Tries to place three shrines, giving up after 50 attempts whether or not all three were
     /// placed. Rejections by distance or terrain each use up an attempt.
     /// </summary>
     void AddShrineToObjectsData(StageModel stageData, string seed)
    {

        int triesCount = 0;
        int targetShrineCount = 3;
        int successShrineCount = 0;

        List<MapNode> placedPointList = new List<MapNode>();

        while (successShrineCount < targetShrineCount && triesCount < 50)
        {
            triesCount++;
            // Bounds keep the four neighbours in range: width 9 gives x from 1 to 7, and a height
            // of 70 gives y from 11 to 58, which keeps shrines out of the first and last sectors.
            int x = prng.Next(1, stageData.mapWidth-1);
            int y = prng.Next(Map.sectorHeight + 1, (map.height - Map.sectorHeight - 1));

            if (placedPointList.Count > 0)
            {
                // The flag ends up false when a candidate lies within Manhattan distance 10 of an
                // already placed shrine, and that rejects the candidate.
                bool isFarFromOtherShrines = true;

                for (int i = 0; i < placedPointList.Count; i++)
                {

                    int manhattanDistance = Mathf.Abs(placedPointList[i].x - x) + Mathf.Abs(placedPointList[i].y - y);

                    if (manhattanDistance < 10)
                    {
                        isFarFromOtherShrines = false;
                        break;
                    }
                }

                if (isFarFromOtherShrines == false)
                {
                        continue;
                }
            }
            // A shrine needs its own cell and its four orthogonal neighbours to be free ground.
            // Only the centre cell becomes nonstandable, so the surrounding tiles stay open.
            if (map.terrain[x, y] < (int)MapTerrainType.block)
            {
                if (map.objects[x, y] == (int)MapObjectType.none)
                {
                    if (map.terrain[x, y - 1] < (int)MapTerrainType.block && map.objects[x, y - 1] == (int)MapObjectType.none)
                    {
                        if (map.terrain[x + 1, y] < (int)MapTerrainType.block && map.objects[x + 1, y] == (int)MapObjectType.none)
                        {
                            if (map.terrain[x, y + 1] < (int)MapTerrainType.block && map.objects[x, y + 1] == (int)MapObjectType.none)
                            {
                                if (map.terrain[x - 1, y] < (int)MapTerrainType.block && map.objects[x - 1, y] == (int)MapObjectType.none)
                                {
                                    map.SetObjectData(new MapNode(x, y), MapObjectType.nonstandable);
                                    ObjectProperty value = new ObjectProperty();
                                    string shrineId = "shrine";

                                    value.objectId = shrineId;
                                    value.objectType = MapObjectType.nonstandable;
                                    value.direction = Direction.Down;
                                    map.SetObjectPropertyToObjectPropertyDic(new MapNode(x, y), value);
                                    successShrineCount++;

                                    placedPointList.Add(new MapNode(x,y));

                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Creates three container objects per sector and indexes them by sector number in the matching
    /// lists. The object and enemy containers start inactive and are activated only when the sector
    /// is rendered.
    /// </summary>
    void MakeSector(StageModel stageData)
    {
        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;

        Vector3 tl = map.topLeft;

        for (int i = 0; i < sectorCount; i++)
        {

            GameObject terrainSectorGO = new GameObject();
            terrainSectorGO.transform.SetParent(terrainWrapper);
            terrainSectorGO.name = "terrainsector_" + i.ToString();
            terrainSectorGO.transform.position = tl + new Vector3(-i * Map.sectorHeight, 0, 0);
            terrainSectorList.Add(terrainSectorGO.transform);
            // Starts each sector's list of spawned terrain empty; RenderTerrain fills it and
            // DerenderTerrain empties it.
            terrainSpawnedDictionary.Add(i, new List<GameObject>());


            GameObject objectsSectorGO = new GameObject();
            objectsSectorGO.transform.SetParent(objectsWrapper);
            objectsSectorGO.name = "objectssector_" + i.ToString();
            objectsSectorGO.transform.position = tl + new Vector3(-i * Map.sectorHeight, 0, 0);
            objectsSectorGO.SetActive(false);
            objectsSectorList.Add(objectsSectorGO.transform);


            GameObject enemySectorGO = new GameObject();
            enemySectorGO.transform.SetParent(enemyWrapper);
            enemySectorGO.name = "enemysector_" + i.ToString();
            enemySectorGO.transform.position = tl + new Vector3(-i * Map.sectorHeight, 0, 0);
            enemySectorGO.SetActive(false);
            enemySectorList.Add(enemySectorGO.transform);

        }


    }
    #endregion

    #region SECTORIZING
    /// <summary>
    /// Keyed by sector number. Only the terrain dictionary is filled here, because object and enemy
    /// visibility is handled by toggling the sector containers instead.
    /// </summary>
    public Dictionary<int, List<GameObject>> terrainSpawnedDictionary = new Dictionary<int, List<GameObject>>();
    public Dictionary<int, List<GameObject>> objectsSpawnedDictionary = new Dictionary<int, List<GameObject>>();
    public Dictionary<int, List<GameObject>> enemySpawnedDictionary = new Dictionary<int, List<GameObject>>();
    /// <summary>
    /// Half the width of a pathfinding node. 0.5 gives one node per map cell, which
    /// CreatePathFindingGrid relies on when it indexes the map arrays.
    /// </summary>
    public float nodeRadius = 0.5f;
    public float noiseScale = 10;

    public int noiseOctaves = 5;
    public float noisePersistance = 5;
    public float noiseLacunarity = 2;

    /// <summary>
    /// Turns a player row into a window of live sectors and updates only what changed. Example with
    /// 7 sectors: row 59 gives {3,4,5,6}; moving to row 39 gives {1,2,3,4,5}, so sectors 1 and 2
    /// are rendered and sector 6 is unrendered.
    /// </summary>
    public void RenderTerrains(int playerPositionY, StageModel stageData)
    {
        int sectorCount = (stageData.mapHeight + Map.sectorHeight * 2) / Map.sectorHeight;
        int sectorIndex = (map.height - playerPositionY - 1) / Map.sectorHeight;
        int renderedSectorIndex = sectorCount - 1 - sectorIndex;

        List<int> sectorList = new List<int>();

        // A shift of 2 keeps up to five sectors live: the player's sector plus two on each side,
        // clipped to the range 0..sectorCount-1.
        int shift = 2;

        for (int i = renderedSectorIndex-shift; i < renderedSectorIndex+shift+1; i++)
        {
            if (i >= 0 && i < sectorCount)
            {
                sectorList.Add(i);
            }
        }


        if (renderedSectorArray == null)
        {

            RenderTerrains(sectorList.ToArray());
            renderedSectorArray = sectorList.ToArray();
        }
        else
        {
            int[] newerSectorArray = sectorList.ToArray();
             
            // Sectors in the new window but not the old one. Except also removes duplicates, so no
            // sector is rendered twice in one call.
            int[] sectorArrayForRender = newerSectorArray.Except(renderedSectorArray).ToArray();
            RenderTerrains(sectorArrayForRender);


            // Sectors that left the window are unrendered, which returns their blocks to the pool
            // and hides their object and enemy containers.
            int[] sectorArrayForDerender = renderedSectorArray.Except(newerSectorArray).ToArray();
            DerenderTerrains(sectorArrayForDerender);

            renderedSectorArray = sectorList.ToArray();
        }



    }

    /// <summary>
    /// Besides spawning terrain, this shows the sector's object and enemy containers and calls
    /// StartThink on every Enemy already parented under the sector.
    /// </summary>
    void RenderTerrains(int[] sectorNumbers)
    {
        for (int i=0; i<sectorNumbers.Length; i++)
        {
            int sectorNumber = sectorNumbers[i];
            RenderTerrain(sectorNumber, sectorNumber);

            objectsSectorList[sectorNumber].gameObject.SetActive(true);
            enemySectorList[sectorNumber].gameObject.SetActive(true);

            Enemy[] enemyArray = enemySectorList[sectorNumber].GetComponentsInChildren<Enemy>();

            foreach (Enemy enemy in enemyArray)
            {
                enemy.StartThink();
            }
        }
    }

    /// <summary>
    /// Counterpart of the array RenderTerrains: recycles the terrain and deactivates the sector's
    /// object and enemy containers, leaving the enemies themselves in place.
    /// </summary>
    void DerenderTerrains(int[] sectorNumbers)
    {
        for (int i = 0; i < sectorNumbers.Length; i++)
        {
            int sectorNumber = sectorNumbers[i];
            DerenderTerrain(sectorNumber);

            objectsSectorList[sectorNumber].gameObject.SetActive(false);
            enemySectorList[sectorNumber].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns pooled blocks for every cell of one sector, including Map.padding side columns on
    /// each side. Callers pass the same number twice, so the noise row works out to z.
    /// </summary>
    void RenderTerrain(int sectorNumber, int sectorIndex)
    {
        Vector3 tl = map.topLeft;
        int padding = Map.padding;
        // The theme comes from the current stage number in GameManager, not from the StageModel
        // used to build the map, and its lowercase name selects the block set.
        StageTheme theme = RepositoryManager.Instance.stageDictionary[GameManager.Instance.currentStageNumber].theme;

        for (int z = sectorNumber * Map.sectorHeight; z < (sectorNumber + 1) * Map.sectorHeight; z++)
        {
            for (int x = -padding; x < map.width + padding; x++)
            {
                Vector3 worldPoint = new Vector3(x + 0.5f, -0.5f, tl.z - z - 0.5f);
                // Side columns always use the outter block, sunk half a unit and raised by the
                // noise value at that cell.
                if (x < 0 || x >= map.width) // sides
                {
                    GameObject mPrefab = RepositoryManager.Instance.themeBlockDictionary[theme.ToString().ToLower()][(int)TerrainType.outter];
                    float mValue = mapNoise[x + padding, z - sectorNumber * Map.sectorHeight  + sectorIndex * Map.sectorHeight];
                    GameObject mObject = ObjectPool.Spawn(mPrefab, worldPoint + new Vector3(0, -0.5f + mValue, 0), Quaternion.identity);
                    terrainSpawnedDictionary[sectorNumber].Add(mObject);

                    mObject.transform.SetParent(terrainSectorList[sectorNumber]);
                }
                else
                {
                    // A normal ground cell touching the map edge, water or outter terrain in its 3
                    // by 3 block is changed to soilground. The change is written into map.terrain,
                    // so it persists after the sector is unrendered.
                    if (map.terrain[x, z] == (int)TerrainType.normalground ){

                        bool isAroundSideCorner = false;
                        for (int xx = x - 1; xx <= x + 1; xx++){
                            for (int yy = z - 1; yy <= z + 1; yy++){
                                if (xx < 0 || xx >= map.width || yy < 0 || yy>= map.height){
                                    isAroundSideCorner = true;
                                    break;
                                }
                                if (map.terrain[xx, yy] == (int)TerrainType.watertop
                                    || map.terrain[xx, yy] == (int)TerrainType.water
                                    || map.terrain[xx, yy] == (int)TerrainType.outter
                                    ){
                                    isAroundSideCorner = true;
                                    break;
                                }
                            }   
                        }
                        if (isAroundSideCorner){
                            map.terrain[x, z] = (int)TerrainType.soilground;
                        }
                    }


                    // The terrain code is used directly as the index into the theme's block list,
                    // so every code in the array needs a prefab at that position.
                    GameObject prefab = RepositoryManager.Instance.themeBlockDictionary[theme.ToString().ToLower()][map.terrain[x, z]];
                    GameObject g = null;

                    float value = mapNoise[x + padding, z - sectorNumber * Map.sectorHeight + sectorIndex * Map.sectorHeight];
                    
                    // Only outter cells inside the playable width get the noise height; every
                    // other block sits at the cell's base position.
                    if (map.terrain[x, z] == (int)TerrainType.outter)
                    {
                        g = ObjectPool.Spawn(prefab, worldPoint + new Vector3(0, -0.5f + value, 0), Quaternion.identity);
                        
                    }
                    else
                    {
                        g = ObjectPool.Spawn(prefab, worldPoint + new Vector3(0, 0, 0), Quaternion.identity);
                    }
                    terrainSpawnedDictionary[sectorNumber].Add(g);
                    g.transform.SetParent(terrainSectorList[sectorNumber]);


                    // Block
                    if (map.terrain[x, z] == (int)TerrainType.normalground)
                    {
                        Block block = g.GetComponent<Block>();
                        block.mapNode = new MapNode(x, z);

                        // A checkerboard on the block top: cells where x and z have the same
                        // parity are bright, e.g. (2, 4) is bright and (3, 4) is dark.
                        if ((x % 2 == 1 && z % 2 == 1) || (x % 2 == 0 && z % 2 == 0))
                        {
                            block.SetBlockTopBrightColor();
                        }
                        else
                        {
                            block.SetBlockTopDarkColor();
                        }
                    }

                    // WaterBlock

                    if (map.terrain[x, z] == (int)TerrainType.watertop || map.terrain[x, z] == (int)TerrainType.water)
                    {
                        // Water tiles pick an appearance from how many of their four orthogonal
                        // neighbours are water or watertop, with up meaning row z - 1.
                        WaterBlock waterBlock = g.GetComponent<WaterBlock>();

                        if (waterBlock != null)
                        {
                            int targetAppearanceId = 0;
                            int numberOfWaterAround = 0;

                            bool isUpWater = false;
                            bool isRightWater = false;
                            bool isDownWater = false;
                            bool isLeftWater = false;

                            Direction newDirection = Direction.Up;


                            if (z - 1 >= 0)
                            {
                                if (map.terrain[x, z - 1] == (int)TerrainType.water || map.terrain[x, z - 1] == (int)TerrainType.watertop)
                                {
                                    numberOfWaterAround++;
                                    isUpWater = true;
                                }
                            }

                            if (x + 1 < map.width)
                            {
                                if (map.terrain[x + 1, z] == (int)TerrainType.water || map.terrain[x + 1, z] == (int)TerrainType.watertop)
                                {
                                    numberOfWaterAround++;
                                    isRightWater = true;
                                }
                            }

                            if (z + 1 < map.height)
                            {
                                if (map.terrain[x, z + 1] == (int)TerrainType.water || map.terrain[x, z + 1] == (int)TerrainType.watertop)
                                {
                                    numberOfWaterAround++;
                                    isDownWater = true;
                                }
                            }

                            if (x - 1 >= 0)
                            {
                                if (map.terrain[x - 1, z] == (int)TerrainType.water || map.terrain[x - 1, z] == (int)TerrainType.watertop)
                                {
                                    numberOfWaterAround++;
                                    isLeftWater = true;
                                }
                            }

                            // Appearance ids 1 to 6 map to 0 to 4 water neighbours, with 2
                            // neighbours split into straight (3) and corner (4). Up is the default
                            // direction throughout.
                            if (numberOfWaterAround == 0)
                            {
                                targetAppearanceId = 1;
                            }
                            else if (numberOfWaterAround == 1)
                            {
                                // A single neighbour sets the direction toward it, e.g. water only
                                // on the left gives Left.
                                if (isRightWater)
                                {
                                    newDirection = Direction.Right;
                                }
                                else if (isDownWater)
                                {
                                    newDirection = Direction.Down;
                                }
                                else if (isLeftWater)
                                {
                                    newDirection = Direction.Left;
                                }
                                targetAppearanceId = 2;

                            }
                            else if (numberOfWaterAround == 2)
                            {
                                // For a straight run, a horizontal pair gives Right and a vertical
                                // pair keeps Up.
                                if ((isUpWater && isDownWater) || (isRightWater && isLeftWater))
                                {
                                    if (isRightWater)
                                    {
                                        newDirection = Direction.Right;
                                    }
                                    targetAppearanceId = 3;
                                }
                                else
                                {
                                    // For a corner, the direction is the first side of the pair
                                    // going clockwise: up and right give Up, right and down give
                                    // Right, down and left give Down, left and up give Left.
                                    if (isRightWater && !isUpWater)
                                    {
                                        newDirection = Direction.Right;
                                    }
                                    else if (isDownWater && !isRightWater)
                                    {
                                        newDirection = Direction.Down;
                                    }
                                    else if (isLeftWater && !isDownWater)
                                    {
                                        newDirection = Direction.Left;
                                    }
                                    targetAppearanceId = 4;
                                }
                            }
                            else if (numberOfWaterAround == 3)
                            {
                                // With three neighbours, the direction points at the one side that
                                // is not water.
                                if (!isRightWater)
                                {
                                    newDirection = Direction.Right;
                                }
                                else if (!isDownWater)
                                {
                                    newDirection = Direction.Down;
                                }
                                else if (!isLeftWater)
                                {
                                    newDirection = Direction.Left;
                                }

                                targetAppearanceId = 5;

                            }
                            else if (numberOfWaterAround == 4)
                            {
                                targetAppearanceId = 6;
                            }

                            waterBlock.Init(targetAppearanceId, newDirection);
                        }
                    }
                }
                
            }
        }
    }
    /// <summary>
    /// Returns every block spawned for the sector to the pool and clears the list, so a later
    /// render spawns a fresh set.
    /// </summary>
    void DerenderTerrain(int sectorNumber)
    {
        
        List<GameObject> gameObjectList = terrainSpawnedDictionary[sectorNumber];
        foreach (GameObject g in gameObjectList)
        {
            ObjectPool.Recycle(g);
        }
        gameObjectList.Clear();

    }

    #endregion

    #region GIZOMOS
    /// <summary>
    /// Editor drawing. Terrain cells are cyan for padding, black for normal ground and white
    /// otherwise. Object cells other than none, craft, item and standable are drawn as blue cubes.
    /// Pathfinding nodes are white when walkable and red when not.
    /// </summary>
    void OnDrawGizmos()
    {
        if (displayTerrainGizmos)
        {
            if (map != null && map.terrain != null)
            {
                Vector3 tl = map.topLeft;
                int padding = Map.padding;

                for (int y = 0; y < map.height; y++)
                {
                    for (int x = -padding; x < map.width + padding; x++)
                    {
                        if (x < 0 || x >= map.width)
                        {
                            Gizmos.color = Color.cyan;
                        }
                        else
                        {
                            Gizmos.color = (map.terrain[x, y] == (int)TerrainType.normalground) ? Color.black : Color.white;
                        }
                        Vector3 pos = new Vector3(x + 0.5f, -0.5f, tl.z - y - 0.5f);
                        Gizmos.DrawWireCube(pos, Vector3.one);

                    }
                }
            }
        }

        if (displayObjectsGizmos)
        {
            if (map != null && map.objects != null)
            {
                Vector3 tl = map.topLeft;

                for (int y = 0; y < map.height; y++)
                {
                    for (int x = 0; x < map.width; x++)
                    {
                        // The objects gizmo's list of ignored types leaves out villager, so
                        // villager cells are drawn even though the pathfinding rule treats them as
                        // walkable.
                        if (map.objects[x, y] != (int)MapObjectType.none
                            && map.objects[x, y] != (int)MapObjectType.craft
                            && map.objects[x, y] != (int)MapObjectType.item
                            && map.objects[x, y] != (int)MapObjectType.standable
                            )
                        {
                            Gizmos.color = Color.blue;

                            Vector3 pos = new Vector3(x + 0.5f, 0.5f, tl.z - y - 0.5f);
                            Gizmos.DrawCube(pos, Vector3.one * 0.8f);
                        }
                    }
                }
            }
        }

        // The outline of the pathfinding area is drawn whatever the gizmo flags are, centred on
        // half of gridWorldSize.
        Gizmos.DrawWireCube(new Vector3(gridWorldSize.x / 2, 0, gridWorldSize.y / 2), new Vector3(gridWorldSize.x, 1, gridWorldSize.y));

        if (grid != null && displayPathFindingGizmos)
        {
            foreach (Node n in grid)
            {
                Gizmos.color = (n.walkable) ? Color.white : Color.red;
                Gizmos.DrawCube(n.worldPosition, Vector3.one * 0.8f);
            }
        }




    }
    #endregion

#region Objects

    /// <summary>
    /// Turns the map's object codes into live objects cell by cell, passing each cell's stored
    /// property along. None and villager cells spawn nothing here.
    /// </summary>
    public void SpawnObjects(StageModel stageData)
    {
        for (int y = 0; y < map.height; y++)
        {
            for (int x = 0; x < map.width; x++)
            {
                if (map.objects[x, y] == (int)MapObjectType.enemy)
                {
                    pm.em.SpawnEnemy(new MapNode(x, y), map.GetObjectPropertyFromObjectPropertyDic(new MapNode(x, y)), GameManager.Instance.GetGameDifficulty());
                }
                else if (map.objects[x, y] == (int)MapObjectType.item)
                {
                    pm.om.SpawnObject(new MapNode(x, y), MapObjectType.item, map.GetObjectPropertyFromObjectPropertyDic(new MapNode(x, y)), -1, 1, false);
                }
                else if (map.objects[x, y] == (int)MapObjectType.nonstandable)
                {
                    pm.om.SpawnObject(new MapNode(x, y), MapObjectType.nonstandable, map.GetObjectPropertyFromObjectPropertyDic(new MapNode(x, y)), -1, 1, false);
                }
                else if (map.objects[x, y] == (int)MapObjectType.standable)
                {
                    pm.om.SpawnObject(new MapNode(x, y), MapObjectType.standable, map.GetObjectPropertyFromObjectPropertyDic(new MapNode(x, y)), -1, 1, false);
                }
                else if (map.objects[x, y] == (int)MapObjectType.craft)
                {
                    ObjectProperty craftProperty = map.GetObjectPropertyFromObjectPropertyDic(new MapNode(x, y));
                    // Enum.Parse throws when the craft property's contents string is not an
                    // ItemType name.
                    ItemType itemType = (ItemType)System.Enum.Parse(typeof(ItemType), craftProperty.contents);
                    StageModel nextStageData = RepositoryManager.Instance.stageDictionary[GameManager.Instance.nextBattleStageNumber];
                    // The craft item id is based on the next battle stage's difficulty clamped to
                    // 1 to 10. It is written onto the property object held in the map's dictionary
                    // before spawning.
                    craftProperty.objectId = CraftManager.Instance.GetCraftItemId(itemType, Mathf.Clamp(nextStageData.difficulty, 1, 10));
                    pm.om.SpawnObject(new MapNode(x, y), MapObjectType.craft, craftProperty, -1, 1, false);
                }
            }
        }
    }

    /// <summary>
    /// Restores enemies and objects from saved records instead of the map arrays, using the
    /// difficulty stored in the save.
    /// </summary>
    public void SpawnObjects(SaveData saveData){

        foreach (SaveEnemyData data in saveData.enemyData){
            pm.em.SpawnEnemy(data.mapNode, data, saveData.gameDifficulty);
        }
        foreach (SaveObjectData data in saveData.objectData){
            pm.om.SpawnObject(data);
        }
    }
#endregion

    /// <summary>
    /// Converts a cell to its world centre at height 0, e.g. (2, 3) on a 70-row map gives (2.5, 0,
    /// 66.5). This matches the node positions, because topLeft.z equals the row count.
    /// </summary>
    public Vector3 GetPositionFromMapNode(MapNode grid)
    {
        return new Vector3(grid.x + 0.5f, 0, map.height - grid.y - 0.5f);
    }
}

/// <summary>
/// Map data for a stage: terrain and object codes per cell, the pathfinding grid, and a per-cell
/// dictionary of object properties.
/// </summary>
[System.Serializable]
public class Map
{
	/// <summary>
	/// Number of decorative side columns rendered on each side; it is not part of the width or the
	/// arrays.
	/// </summary>
	public static int padding = 6;
	/// <summary>
	/// Rows per sector; the map's height includes two extra sectors beyond the stage's mapHeight.
	/// </summary>
	public static int sectorHeight = 10;
    public static int bossSectorHeight = 30;

    public int width;
    public int height;
    public int[,] terrain;
    public int[,] objects;

    public Node[,] grid;
    public string seed;

    /// <summary>
    /// Allocates both arrays at mapWidth by mapHeight + 2 × sectorHeight, so height and the array
    /// lengths agree.
    /// </summary>
    public Map(StageModel stageData, string _seed)
    {
        width = stageData.mapWidth;
        height = stageData.mapHeight + sectorHeight * 2;
        seed = _seed;
        terrain = new int[stageData.mapWidth, stageData.mapHeight + sectorHeight * 2];
        objects = new int[stageData.mapWidth, stageData.mapHeight + sectorHeight * 2];
    }

    /// <summary>
    /// z equals the terrain array's row count, so row y sits at z = rows - y - 0.5. Replacing the
    /// array through SetTerrainDatas changes this value.
    /// </summary>
    public Vector3 topLeft
    {
        get
        {
            return new Vector3(0, 0, terrain.GetLength(1));
        }
    }

    /// <summary>
    /// Uses integer division, so an odd size is rounded down, e.g. width 9 gives x = 4.
    /// </summary>
    public Vector3 center
    {
        get
        {
            return new Vector3(terrain.GetLength(0)/2, 0, terrain.GetLength(1)/2);
        }
    }

    /// <summary>
    /// Replaces the array reference without changing width or height, so the new array must have
    /// the same dimensions.
    /// </summary>
    public void SetTerrainDatas(int[,] _terrain)
    {
        terrain = _terrain;
    }

    public void SetObjectDatas(int[,] _objects)
    {
        objects = _objects;
    }

    /// <summary>
    /// Only the object code is written; the matching property has to be set separately through
    /// SetObjectPropertyToObjectPropertyDic.
    /// </summary>
    public void SetObjectData(MapNode mapNode, MapObjectType objectType)
    {
        objects[mapNode.x, mapNode.y] = (int) objectType;
    }

    /// <summary>
    /// Recomputes one node after its terrain or object changes, using the same rule as
    /// CreatePathFindingGrid. The grid must already exist.
    /// </summary>
    public void UpdateGridValues(MapNode mapNode)
    {
        int x = mapNode.x;
        int y = mapNode.y;

        bool walkable = terrain[x,y] < (int)MapTerrainType.block && (objects[x,y] == (int)MapObjectType.none || objects[x,y] == (int)MapObjectType.standable || objects[x,y] == (int)MapObjectType.item || objects[x,y] == (int)MapObjectType.craft || objects[x,y] == (int)MapObjectType.villager);
        bool flyable = terrain[x, y] < (int)MapTerrainType.floating && (objects[x,y] == (int)MapObjectType.none || objects[x,y] == (int)MapObjectType.standable || objects[x,y] == (int)MapObjectType.item || objects[x,y] == (int)MapObjectType.craft || objects[x,y] == (int)MapObjectType.villager);
        grid[x,y].walkable = walkable;
        grid[x,y].flyable = flyable;
    }

    /// <summary>
    /// Nested lookup, column then row, holding properties only for cells that were given one.
    /// </summary>
    Dictionary<int, Dictionary<int, ObjectProperty>> objectPropertyDic
        = new Dictionary<int, Dictionary<int, ObjectProperty>>();

    /// <summary>
    /// Adds the inner dictionary for the column on first use, then inserts or overwrites the
    /// property for the row.
    /// </summary>
    public void SetObjectPropertyToObjectPropertyDic(MapNode mapNode, ObjectProperty op)
    {
        if (!objectPropertyDic.ContainsKey(mapNode.x))
        {
            objectPropertyDic.Add(mapNode.x, new Dictionary<int, ObjectProperty>());
        }

        if (!objectPropertyDic[mapNode.x].ContainsKey(mapNode.y))
        {
            objectPropertyDic[mapNode.x].Add(mapNode.y, op);
        }
        else
        {
            objectPropertyDic[mapNode.x][mapNode.y] = op;

        }
    }

    /// <summary>
    /// Returns null for cells without a stored property, and SpawnObjects passes that null through
    /// unchanged.
    /// </summary>
    public ObjectProperty GetObjectPropertyFromObjectPropertyDic(MapNode mapNode)
    {
        if (
            objectPropertyDic.ContainsKey(mapNode.x)
            && objectPropertyDic[mapNode.x].ContainsKey(mapNode.y)
        )
        {
            return objectPropertyDic[mapNode.x][mapNode.y];
        }
        return null;
    }

    /// <summary>
    /// Removes only the property; the cell's object code and any empty inner dictionary stay as
    /// they are.
    /// </summary>
    public void RemoveObjectPropertyFromObjectPropertyDic(MapNode mapNode)
    {
        if (
            objectPropertyDic.ContainsKey(mapNode.x)
            && objectPropertyDic[mapNode.x].ContainsKey(mapNode.y)
        )
        {
            objectPropertyDic[mapNode.x].Remove(mapNode.y);
        }
    }
}
