/*
 * Builds a tile grid from a text resource in which each character is a terrain code, crops it to a
 * size limit and places 2x2 castles. For a new world it also hands castles out to randomly chosen
 * players. Save stores only the crop rectangle and resource name, so Load rebuilds the same grid
 * but creates no players. Refresh, GetVision and GetDestinations all run one cost-limited flood
 * fill over the tiles: the first two compute fog of war and tinting, and GetDestinations also
 * finds move and attack targets. A BuildMap overload must run before any other call, since it
 * creates the tile array everything else reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class Map {

    /// <summary>
    /// Row-major grid of mapWidth * mapHeight tiles, indexed by x + y * mapWidth. Every slot is
    /// filled by the end of BuildMap.
    /// </summary>
    Tile[] tiles;
    /// <summary>
    /// In a new world, each castle given to a player is moved to the end of this list while the
    /// castles are handed out.
    /// </summary>
    public List<Castle> castles;
    public List<Player> players;

    public int mapWidth;
    public int mapHeight;
    /// <summary>
    /// Offset of the cropped window inside the source text. It is saved so that Load can cut out
    /// the same window again.
    /// </summary>
    public int mapX;
    public int mapY;
    public string mapName;

    /// <summary>
    /// Static, so it is shared by every Map. HighlightTile sets it together with highlightDelay.
    /// </summary>
    public static Tile highlightedTile;
    public static float highlightDelay;

    #region Saving/loading

    /// <summary>
    /// Writes five values in a fixed order that Load reads back in the same order. Tiles are not
    /// written: they are rebuilt from the named resource.
    /// </summary>
    public void Save(SaveData data)
    {
        data.Put(mapX);
        data.Put(mapY);
        data.Put(mapWidth);
        data.Put(mapHeight);
        data.Put(mapName);
    }

    /// <summary>
    /// Reads the crop rectangle and name in Save's order, then calls the overload of BuildMap that
    /// adds no players and sets no castle sides.
    /// </summary>
    public static Map Load(SaveData data, int versionNumber)
    {
        int x = data.LoadInt;
        int y = data.LoadInt;
        int w = data.LoadInt;
        int h = data.LoadInt;
        string mapName = data.LoadString;

        Map map = new Map();
        map.BuildMap(mapName, x, y, w, h);

        return map;
    }
    #endregion
    /// <summary>
    /// A save with zero wins gets the "Tutorial" resource; any other count gets "World1". BuildMap
    /// turns worldSize 1 into a 48-tile limit, 2 into 64, and any other value into 32.
    /// </summary>
    public static Map CreateWorld(int worldSize)
    {
        Map map = new Map();

        string mapName = "World1";
        if (Unlockables.Instance.Wins == 0) mapName = "Tutorial";

        map.BuildMap(mapName, worldSize);

        return map;
    }

    int MapTiles
    {
        get { return mapWidth * mapHeight; }
    }

    /// <summary>
    /// Does nothing for AI players. It starts with every tile marked unseen and clears tiles seen
    /// by the player's units and each castle's footprint. Then it sets vision on each tile and
    /// tints every tile for the current selection.
    /// </summary>
    public void Refresh(Player player, Unit selectedUnit)
    {
        if (player.aiControlled) return;
        
        HashSet<Tile> blacks = new HashSet<Tile>();
        foreach (Tile tile in tiles) blacks.Add(tile);

        foreach (Unit u in player.units)
        {
            foreach (Tile t in GetVision(u))
            {
                if (blacks.Contains(t))
                    blacks.Remove(t);
            }
        }
        // Castles reveal only their own four tiles: the position and the tiles at +1 x, at +1 y,
        // and at +1 in both.
        foreach (Castle castle in player.castles)
        {
            Tile t = At(castle.position);
            if (blacks.Contains(t))
                blacks.Remove(t);
            t = At(castle.position.x + 1, castle.position.y);
            if (blacks.Contains(t))
                blacks.Remove(t);
            t = At(castle.position.x + 1, castle.position.y + 1);
            if (blacks.Contains(t))
                blacks.Remove(t);
            t = At(castle.position.x, castle.position.y + 1);
            if (blacks.Contains(t))
                blacks.Remove(t);
        }

        // With the vision rune, every tile is shown, whatever was computed above.
        if (Unlockables.HasRune(Unlockables.VISION))
        {
            foreach (Tile tile in tiles) tile.SetVision(true);
        }
        else
        {
            foreach (Tile tile in tiles) tile.SetVision(!blacks.Contains(tile));
        }

        // With nothing selected, own castles and tiles where the player can act get full
        // brightness. Enemy castles, enemy units and all other tiles are dimmed to 0.7.
        if (selectedUnit == null)
        {
            foreach (Tile tile in tiles)
            {
                if (tile.castle != null)
                {
                    if (tile.castle.side == player)
                        tile.sprite.SetTintColor(new Color(1f, 1f, 1f, 1f));
                    else
                        tile.sprite.SetTintColor(new Color(0.7f, 0.7f, 0.7f, 1f));
                }
                else if (tile.unit != null && tile.unit.side != player)
                    tile.sprite.SetTintColor(new Color(0.7f, 0.7f, 0.7f, 1f));
                else if (player.CanDoAction(tile.position))
                {
                    tile.sprite.SetTintColor(new Color(1f, 1f, 1f, 1f));
                }
                else
                {
                    tile.sprite.SetTintColor(new Color(0.7f, 0.7f, 0.7f, 1f));
                }
            }
        }
        else
        {
            // With a unit selected, each reachable tile is bright if the unit has leadership or
            // its side can act there, green-tinted if not. Tiles that are not reachable are
            // dimmed.
            List<Tile> dests = GetDestinations(selectedUnit);
            foreach (Tile tile in tiles)
            {
                bool isDestination = (dests.Contains(tile));
                if (isDestination)
                {
                    if (selectedUnit.Leadership > 0 || selectedUnit.side.CanDoAction(tile.position))
                    {
                        tile.sprite.SetTintColor(new Color(1f, 1f, 1f, 1f));
                    }
                    else
                    {
                        tile.sprite.SetTintColor(new Color(0.3f, 1f, 0.3f, 1f));
                    }
                }
                else
                {
                    tile.sprite.SetTintColor(new Color(0.7f, 0.7f, 0.7f, 1f));
                }
            }
        }
    }

    /// <summary>
    /// Returns -1 for any coordinate off the grid. For example, on a 10-wide map (3, 2) gives 3 + 2
    /// * 10 = 23.
    /// </summary>
    private int TileIndex(int x, int y)
    {
        if (x < 0 || y < 0 || x >= mapWidth || y >= mapHeight)
            return -1;
        return x + (y * mapWidth);
    }

    /// <summary>
    /// Any position off the grid resolves to Tile.Void, never to an exception, so callers can probe
    /// neighbours freely.
    /// </summary>
    public Tile At(int x, int y)
    {
        // Get index
        int i = TileIndex(x, y);
        // Outside of map contents, return Void by default
        if (i < 0 || i >= tiles.Length)
            return Tile.Void;

        // Otherwise, return tile at that index
        return tiles[i];
    }

    public Tile At(Pos pos)
    {
        return At(pos.x, pos.y);
    }

    /// <summary>
    /// Inverse of TileIndex: on a 10-wide map, id 23 gives (23 % 10, 23 / 10) = (3, 2).
    /// </summary>
    private Pos PosOf(int id)
    {
        return new Pos(id % mapWidth, id / mapWidth);
    }

    /// <summary>
    /// Builds a new world from the named resource. It randomly crops the map, parses tiles, fixes
    /// road and river images, assigns castles to players and adds the border.
    /// </summary>
    private void BuildMap(string mapName, int worldSize)
    {
        castles = new List<Castle>();
        players = new List<Player>();
        // Read in map data
        TextAsset data = Resources.Load(mapName) as TextAsset;

        // Split into lines
        string[] lines = data.text.Split('\n');

        // Rows are split on '\n' only, and the width is taken from the first row alone.
        int mapDataHeight = lines.Length;
        int mapDataWidth = lines[0].Length;

        // Determine scale of generated map
        int maxSize = 32;
        // Any worldSize other than 1 or 2 keeps the 32-tile limit.
        if (worldSize == 1) maxSize = 48;
        if (worldSize == 2) maxSize = 64;


        // Each side is the smaller of the source size and the limit. A 40x80 source with limit 48
        // gives a 40x48 map.
        mapWidth = Mathf.Min(mapDataWidth, maxSize);
        mapHeight = Mathf.Min(mapDataHeight, maxSize);
        tiles = new Tile[MapTiles];

        // Crop X and Y
        int mX = 0;
        int mY = 0;
        if (mapWidth < mapDataWidth)
        {
            // Unity's integer Random.Range excludes the upper bound. An 80-row source cropped to
            // 48 therefore gets an offset from 0 to 31, and the last possible window starts at row
            // 31.
            mX = Random.Range(0, mapDataWidth - mapWidth);
        }
        if (mapHeight < mapDataHeight)
        {
            mY = Random.Range(0, mapDataHeight - mapHeight);
        }
        mapX = mX;
        mapY = mY;

        this.mapName = mapName;



        // Barbarians are added first, so players[0] is the barbarians and the human player, added
        // first in the loop below, is players[1].
        Player barbarians = Player.CreateBarbarians();
        players.Add(barbarians);

        for (int y = 0; y < mapHeight; y++)
        { 
            // Source rows and columns are read with the crop offset added, while tiles are stored
            // at 0-based map coordinates.
            string line = lines[y + mY];
            for (int x = 0; x < mapWidth; x++)
            {
                char code = line[x + mX];
                int i = TileIndex(x, y);
                // A character that matches no code leaves the slot null; the pass after parsing
                // turns it into open ground.
                if (code == '.')
                    tiles[i] = Tile.Open;
                else if (code == ',')
                {
                    // Road and bridge codes on the outer ring become open ground or river instead.
                    if (x > 0 && y > 0 && x < mapWidth - 1 && y < mapHeight - 1)
                        tiles[i] = Tile.Road;
                    else
                        tiles[i] = Tile.Open;
                }
                else if (code == 'f')
                    tiles[i] = Tile.Forest;
                else if (code == 'M')
                    tiles[i] = Tile.Mountain;
                else if (code == 'r')
                    tiles[i] = Tile.River;
                else if (code == 'b')
                {
                    // Same rule as for roads: a bridge on the outer ring becomes plain river.
                    if (x > 0 && y > 0 && x < mapWidth - 1 && y < mapHeight - 1)
                        tiles[i] = Tile.Bridge;
                    else
                        tiles[i] = Tile.River;
                }
                else if (code == '~')
                    tiles[i] = Tile.Lake;
                else if (code == '+')
                    tiles[i] = Tile.Rough;
                else if (code == 'X' && x > 0 && y > 0 && x < mapWidth - 2 && y < mapHeight - 2)
                {
                    // Castle
                    Castle castle = Castle.Create(PosOf(i), null);
					// 'X' makes a castle only if x + 1 and y + 1 stay off the last column and row,
					// so all four slots written here lie inside the array. The four quarters get
					// part numbers 0 to 3: origin, right, below, below-right.
					tiles [i] = Tile.Castle (castle, 0);
                    tiles[i + 1] = Tile.Castle(castle, 1);
                    tiles[i + mapWidth] = Tile.Castle(castle, 2);
                    tiles[i + 1 + mapWidth] = Tile.Castle(castle, 3);

                    // Every castle starts out barbarian. The player loop below later picks some of
                    // them for players.
                    castle.side = barbarians;
                    castles.Add(castle);
                }
            }
        }

        // Road and river images depend on their neighbours, so they are fixed only after parsing
        // has placed every tile. A null slot is filled here before its own check.
        for (int i = 0; i < MapTiles; i++)
        {
            if (tiles[i] == null) tiles[i] = Tile.Open;
            if (tiles[i].terrain == Tile.ROAD) FixTileImage(i);
            if (tiles[i].terrain == Tile.RIVER) FixTileImage(i);
            tiles[i].SetPosition(PosOf(i));
        }

        // One player per three castles, up to 7. For example, 12 castles give 4 players and 30
        // castles still give 7.
        int numPlayers = 7;
        if (castles.Count / 3 < numPlayers)
            numPlayers = castles.Count / 3;

        List<int> playersLeft = new List<int>();
        // Candidate player ids are every index into Player.playerNames.
        for (int i = 0; i < Player.playerNames.Length; i++)
        {
            playersLeft.Add(i);
        }

        // The tutorial always has exactly two players, drawn from ids 0 and 6.
        if (Unlockables.Instance.Wins == 0)
        {
            numPlayers = 2;
            playersLeft = new List<int>();
            playersLeft.Add(0);
            playersLeft.Add(6);
        }

        for (int i = 0; i < numPlayers; i++)
        {
            // Randomly select a castle
            int castleId = Random.Range(0, castles.Count - i);
            // In the tutorial, the first player takes castle 0, which then moves to the end of the
            // list. For the second player, Count - 2 is then the castle that was last in the
            // original list.
            if (Unlockables.Instance.Wins == 0)
            {
                if (i == 0) castleId = 0;
                if (i == 1) castleId = castles.Count - 2;
            }

            // Randomly select a player
            int playerIndex = Random.Range(0, playersLeft.Count);
            // The first player always gets GameSetup.selectedPlayer. Remove works by value, so the
            // randomly drawn id stays available if it differs.
            int realId = playersLeft[playerIndex];
            if (i == 0) realId = GameSetup.selectedPlayer;
            playersLeft.Remove(realId);

            // Move castle to end of list
            Castle castle = castles[castleId];
            castles.Remove(castle);
            castles.Add(castle);

            Player player = new Player(castle, Player.playerNames[realId]);
            if (i == 0)
                player.aiControlled = false;

            player.playerId = realId;
            player.SetupEmpire();
            castle.InitCity();
            players.Add(player);

            // Only the first player gets the gold boost, the camera zoom and an immediate fog
            // Refresh. This runs before the remaining players are created.
            if (i == 0)
            {
                player.gold += Unlockables.Instance.initialGoldBoost;
                player.aiControlled = false;
                player.ZoomToCapitol();
                Refresh(player, null);
            }
        }

        // Castles still sided with barbarians after the assignment are registered with the
        // barbarian player.
        foreach (Castle castle in castles)
        {
            if (castle.side == barbarians)
                barbarians.AddCastle(castle);
        }

        AddMapBorder();
    }

    /// <summary>
    /// Rebuilds a saved map from its stored crop rectangle with no randomness. It creates the tiles
    /// and castles but no players.
    /// </summary>
    private void BuildMap(string mapName, int mapX, int mapY, int mapWidth, int mapHeight)
    {
        castles = new List<Castle>();
        players = new List<Player>();
        // Read in map data
        TextAsset data = Resources.Load(mapName) as TextAsset;

        // Split into lines
        string[] lines = data.text.Split('\n');

        this.mapWidth = mapWidth;
        this.mapHeight = mapHeight;
        this.mapX = mapX;
        this.mapY = mapY;
        tiles = new Tile[MapTiles];

        this.mapName = mapName;

        for (int y = 0; y < mapHeight; y++)
        {
            string line = lines[y + mapY];
            for (int x = 0; x < mapWidth; x++)
            {
                char code = line[x + mapX];
                int i = TileIndex(x, y);
                if (code == '.')
                    tiles[i] = Tile.Open;
                else if (code == ',')
                {
                    // Same outer-ring rule as in the new-world overload, measured against the
                    // saved width and height.
                    if (x > 0 && y > 0 && x < mapWidth - 1 && y < mapHeight - 1)
                        tiles[i] = Tile.Road;
                    else
                        tiles[i] = Tile.Open;
                }
                else if (code == 'f')
                    tiles[i] = Tile.Forest;
                else if (code == 'M')
                    tiles[i] = Tile.Mountain;
                else if (code == 'r')
                    tiles[i] = Tile.River;
                else if (code == 'b')
                {
                    if (x > 0 && y > 0 && x < mapWidth - 1 && y < mapHeight - 1)
                        tiles[i] = Tile.Bridge;
                    else
                        tiles[i] = Tile.River;
                }
                else if (code == '~')
                    tiles[i] = Tile.Lake;
                else if (code == '+')
                    tiles[i] = Tile.Rough;
                else if (code == 'X' && x > 0 && y > 0 && x < mapWidth - 2 && y < mapHeight - 2)
                {
                    // Castle
                    Castle castle = Castle.Create(PosOf(i), null);
                    tiles[i] = Tile.Castle(castle, 0);
                    tiles[i + 1] = Tile.Castle(castle, 1);
                    tiles[i + mapWidth] = Tile.Castle(castle, 2);
                    tiles[i + 1 + mapWidth] = Tile.Castle(castle, 3);

                    // Castle side is left as Castle.Create set it; this overload does not assign
                    // barbarians.
                    castles.Add(castle);
                }
            }
        }

        for (int i = 0; i < MapTiles; i++)
        {
            if (tiles[i] == null) tiles[i] = Tile.Open;
            if (tiles[i].terrain == Tile.ROAD) FixTileImage(i);
            if (tiles[i].terrain == Tile.RIVER) FixTileImage(i);
            tiles[i].SetPosition(PosOf(i));
        }


        AddMapBorder();
    }

    /// <summary>
    /// Places black 12x12 "Dirt" sprites on the ring one tile outside the map. Tiles are 16 units
    /// apart, and each sprite is offset 2 units.
    /// </summary>
    private void AddMapBorder()
    {
        RagePixelSpriteSheet spriteSheet = Tile.baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
        for (int x = -1; x <= mapWidth; x++)
        {
            for (int y = -1; y <= mapHeight; y++)
            {
                if (x == -1 || y == -1 || x == mapWidth || y == mapHeight)
                {
                    // + binds tighter than &, so this tests whether x + y is even, which gives a
                    // checkerboard. For example, (-1, -1) gives 0 and gets a sprite, while (0, -1)
                    // gives 1 and is skipped.
                    if ((x + y + 2 & 1) == 0)
                    {
                        GameObject go = new GameObject();
                        go.AddComponent<RagePixelSprite>();
                        go.GetComponent<RagePixelSprite>().spriteSheet = spriteSheet;

                        RagePixelSprite sprite = go.GetComponent<RagePixelSprite>();
                        sprite.StopAnimation();
                        sprite.SetSprite("Dirt");
                        sprite.SetTintColor(Color.black);
                        sprite.SetSize(12, 12);

                        go.transform.position = new Vector3(x * 16 + 2, y * 16 + 2, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the road or river frame from a 4-bit mask of matching neighbours and applies it to
    /// both the normal and the vision sprite.
    /// </summary>
    private void FixTileImage(int i)
    {
        Tile tile = tiles[i];


        if (tile.terrain == Tile.ROAD)
        {
            // Neighbours are found by index: ±mapWidth gives the tile above or below, and ±1 gives
            // the tile left or right. A road with roads above and below gets code 1 + 2 = 3, which
            // selects frame 1.
            int code = 0;
            if (TileIsRoad(i - mapWidth)) code += 1;
            if (TileIsRoad(i + mapWidth)) code += 2;
            if (TileIsRoad(i - 1)) code += 4;
            if (TileIsRoad(i + 1)) code += 8;

            //	    1
            //	 4  X  8
            //	    2

            int spriteId = 0;
            if (code == 0) spriteId = 0;
            if (code == 1) spriteId = 1;
            if (code == 2) spriteId = 1;
            if (code == 3) spriteId = 1;
            if (code == 4) spriteId = 0;
            if (code == 5) spriteId = 2;
            if (code == 6) spriteId = 9;
            if (code == 7) spriteId = 3;
            if (code == 8) spriteId = 0;
            if (code == 9) spriteId = 8;
            if (code == 10) spriteId = 7;
            if (code == 11) spriteId = 4;
            if (code == 12) spriteId = 0;
            if (code == 13) spriteId = 5;
            if (code == 14) spriteId = 6;
            if (code == 15) spriteId = 0;


            // The vision sprite gets the same frame, so the road looks the same inside and outside
            // fog.
            tile.sprite.SetSprite("Road", spriteId);

            tile.visionSprite.SetSprite("Road", spriteId);
        }
        if (tile.terrain == Tile.RIVER)
        {
            int code = 0;
            if (TileIsRiver(i - mapWidth)) code += 1;
            if (TileIsRiver(i + mapWidth)) code += 2;
            // The column checks stop a tile on the first or last column from counting a tile on
            // the neighbouring row as its left or right neighbour.
            if (i % mapWidth > 0 && TileIsRiver(i - 1)) code += 4;
            if (i % mapWidth < mapWidth - 1 && TileIsRiver(i + 1)) code += 8;

            //	    1
            //	 4  X  8
            //	    2

            int spriteId = 0;
            // Codes with no entry here (7, 11, 13, 14, 15) keep frame 0. For example, river below
            // and to the left gives 2 + 4 = 6, which selects frame 3.
            if (code == 0) spriteId = 0;
            if (code == 1) spriteId = 1;
            if (code == 2) spriteId = 1;
            if (code == 3) spriteId = 1;
            if (code == 4) spriteId = 0;
            if (code == 5) spriteId = 5;
            if (code == 6) spriteId = 3;
            if (code == 8) spriteId = 0;
            if (code == 9) spriteId = 2;
            if (code == 10) spriteId = 4;
            if (code == 12) spriteId = 0;

            tile.sprite.SetSprite("River", spriteId);
            tile.visionSprite.SetSprite("River", spriteId);
        }
    }

    /// <summary>
    /// Castles and bridges count as road, so a road next to them is drawn joined to them.
    /// </summary>
    bool TileIsRoad(int i)
    {
        // Neighbours are found by index, so the left or right neighbour can wrap onto the next
        // or previous row.
        if (i < 0 || i >= MapTiles)
            return false;

        // During the pass after parsing, tiles later in the array can still be null, because that
        // pass fills each slot only when it reaches it.
        Tile tile = tiles[i];
        if (tile == null)
            return false;

        if (tile.terrain == Tile.ROAD)
            return true;
        if (tile.terrain == Tile.CASTLE)
            return true;
        if (tile.terrain == Tile.BRIDGE)
            return true;

        return false;
    }

    /// <summary>
    /// Lakes and bridges count as river, so a river is drawn joined to them.
    /// </summary>
    bool TileIsRiver(int i)
    {
        if (i < 0 || i >= MapTiles)
            return false;

        Tile tile = tiles[i];
        if (tile == null)
            return false;

        if (tile.terrain == Tile.LAKE)
            return true;
        if (tile.terrain == Tile.RIVER)
            return true;
        if (tile.terrain == Tile.BRIDGE)
            return true;

        return false;
    }

    /// <summary>
    /// Flood-fills outward from the unit with a cost limit. Every tile it takes off the queue
    /// within the limit is visible, including blocking tiles, but the fill only spreads past tiles
    /// it can pass.
    /// </summary>
    public List<Tile> GetVision(Unit unit)
    {
        // Need a disctionary, otherwise we end up re-expanding areas
        List<Tile> openSet = new List<Tile>();
		Dictionary<Tile, int> times = new Dictionary<Tile, int>();
        HashSet<Tile> closedSet = new HashSet<Tile>();
        List<Tile> destinations = new List<Tile>();

        // A unit on a castle starts from its own tile and the three tiles at +1 x, +1 y and +1
        // both, all at cost 0.
        if (At(unit.position).castle != null)
        {
            openSet.Add(At(unit.position));
            openSet.Add(At(unit.position.x + 1, unit.position.y));
            openSet.Add(At(unit.position.x + 1, unit.position.y + 1));
            openSet.Add(At(unit.position.x, unit.position.y + 1));
        }
        else
        {
            openSet.Add(At(unit.position));
        }

        foreach (Tile tile in openSet)
        {
            times.Add(tile, 0);
        }

        // March adds 1 for human units with speed 5 or less that can be promoted. Wings adds 2
        // only when March does not apply. Webbed, checked last, overrides both and sets movement
        // to 2.
        int movement = unit.data.speed;
        if (!unit.side.aiControlled && Unlockables.HasRune(Unlockables.MARCH) && unit.data.speed <= 5 && unit.data.promotable)
        {
            movement++;
        }
        else
            if (!unit.side.aiControlled && Unlockables.HasRune(Unlockables.WINGS) && unit.data.flies)
        {
            movement += 2;
        }

        if (unit.HasBonus(Unit.WEBBED)) movement = 2;

        // Tiles are taken in insertion order and closed at once. AddTile can lower the cost only
        // of tiles still waiting in the queue.
        while (openSet.Count > 0)
        {
            Tile tile = openSet[0];
            openSet.Remove(tile);

            closedSet.Add(tile);
            int time = getTime(times, tile);

            // Costs are doubled: an orthogonal step costs 2 (1 from a road tile), a diagonal step
            // costs 3, and rough adds 1. With speed 3 the limit is 6, so three open orthogonal
            // steps or two diagonal steps are allowed. A tile at exactly 6 is still included.
            if (time > movement * 2) continue;

            bool impassable = false;
            bool castleSpecial = false;

            // The tile is added before any terrain check, so enemies and blocking terrain are seen
            // even though the fill does not spread past them.
            destinations.Add(tile);

            if (tile.Occupied)
            {
                if (tile.unit.side != unit.side)
                {
                    impassable = true;
                }
            }
            else if (tile.IsCastle)
            {
                // Leaving a castle tile costs nothing, so all four quarters and their neighbours
                // share one cost.
                castleSpecial = true;
            }
            else if (tile.Empty)
            {
                // Slow terrain can be entered but, for units that do not fly, the fill does not
                // continue past it.
                if (tile.IsSlow && !unit.data.flies)
                {
                    impassable = true;
                }
                // For ForestMaster units, forest is not blocking and leaving it is free, just as
                // for castle tiles.
                if (tile.IsForest && unit.data.ability == "ForestMaster")
                {
                    impassable = false;
                    castleSpecial = true;
                }
            }
            else
            {
                if (!unit.data.flies)
                    impassable = true;
            }

            // The start tile (cost 0) always spreads, even if it counts as blocking, and units
            // that fly spread from every tile.
            if (!impassable || time == 0 || unit.data.flies)
            {
                // The cost is set by the tile being left, not the one entered. Leaving a road
                // costs 1 instead of 2, but only for units that do not fly.
                int adjDist = time + ((tile.IsRoad && !unit.data.flies) ? 1 : 2);
                int diaDist = time + 3;
                if (tile.IsRough && !unit.data.flies)
                {
                    adjDist += 1;
                    diaDist += 1;
                }
                if (castleSpecial)
                {
                    adjDist = time;
                    diaDist = time;
                }

                AddTile(tile.position.x + 1, tile.position.y, adjDist, openSet, times, closedSet);
                AddTile(tile.position.x - 1, tile.position.y, adjDist, openSet, times, closedSet);
                AddTile(tile.position.x, tile.position.y + 1, adjDist, openSet, times, closedSet);
                AddTile(tile.position.x, tile.position.y - 1, adjDist, openSet, times, closedSet);

                AddTile(tile.position.x + 1, tile.position.y + 1, diaDist, openSet, times, closedSet);
                AddTile(tile.position.x + 1, tile.position.y - 1, diaDist, openSet, times, closedSet);
                AddTile(tile.position.x - 1, tile.position.y + 1, diaDist, openSet, times, closedSet);
                AddTile(tile.position.x - 1, tile.position.y - 1, diaDist, openSet, times, closedSet);
            }
        }
        return destinations;
    }

    /// <summary>
    /// A delay of 1 is stored with the tile. Both values are static and shared by all maps.
    /// </summary>
    public static void HighlightTile(Tile tile)
    {
        highlightDelay = 1;
        highlightedTile = tile;
    }

    /// <summary>
    /// Runs the same flood as GetVision but sorts tiles into moves and attack candidates and
    /// records prev links through AddTile. The unit's own tile is appended at the end, whether or
    /// not it was already listed.
    /// </summary>
    public List<Tile> GetDestinations(Unit unit)
    {
        // Need a disctionary, otherwise we end up re-expanding areas
        List<Tile> openSet = new List<Tile>();
        Dictionary<Tile, int> times = new Dictionary<Tile, int>();
        HashSet<Tile> closedSet = new HashSet<Tile>();
        List<Tile> destinations = new List<Tile>();
		List<Tile> attackDestinations = new List<Tile>();

        if (At(unit.position).castle != null)
        {
            openSet.Add(At(unit.position));
            openSet.Add(At(unit.position.x + 1, unit.position.y));
            openSet.Add(At(unit.position.x + 1, unit.position.y + 1));
            openSet.Add(At(unit.position.x, unit.position.y + 1));
        }
        else
        {
            openSet.Add(At(unit.position));
        }

        foreach (Tile tile in openSet)
        {
            // Start tiles get no prev, so a chain of prev links ends at the unit's starting
            // footprint.
            tile.prev = null;
            times.Add(tile, 0);
        }

        int movement = unit.data.speed;
        if (!unit.side.aiControlled && Unlockables.HasRune(Unlockables.MARCH) && unit.data.speed <= 5 && unit.data.promotable)
        {
            movement++;
        }
        else
            if (!unit.side.aiControlled && Unlockables.HasRune(Unlockables.WINGS) && unit.data.flies)
        {
            movement += 2;
        }

        if (unit.HasBonus(Unit.WEBBED)) movement = 2;

        while (openSet.Count > 0)
        {
            Tile tile = openSet[0];
            openSet.Remove(tile);

            closedSet.Add(tile);
            int time = getTime(times, tile);

            if (time > movement * 2) continue;

            bool impassable = false;
            bool castleSpecial = false;

            if (tile.Occupied)
            {
                // An enemy unit blocks further spreading. At cost 0 it stands inside the starting
                // footprint and is a direct destination; further away it only becomes an attack
                // candidate. A friendly unit is a destination only if CanMerge allows it.
                if (tile.unit.side != unit.side)
                {
                    if (time > 0)
                        attackDestinations.Add(tile);
                    else
                        destinations.Add(tile);
                    impassable = true;
                }
                else if (unit.CanMerge(tile.unit)) destinations.Add(tile);
            }
            else if (tile.IsCastle)
            {
                // Own castles count only while they have space. In this fill castle tiles do not
                // make leaving free; AddTile instead makes moves inside one castle's footprint
                // free.
                if (tile.castle.side == unit.side)
                {
                    if (tile.castle.HasSpace)
                        destinations.Add(tile);
                }
                else
                {
                    if (time > 0)
                        attackDestinations.Add(tile);
                    else
                        destinations.Add(tile);
                }
            }
            else if (tile.Empty)
            {
                // Every reachable empty tile is a destination, including slow terrain the fill
                // does not spread past.
                destinations.Add(tile);
                if (tile.IsSlow && !unit.data.flies)
                {
                    impassable = true;
                }
                if (tile.IsForest && unit.data.ability == "ForestMaster")
                {
                    impassable = false;
                    castleSpecial = true;
                }
            }
            else
            {
                if (!unit.data.flies)
                    impassable = true;
            }

            if (!impassable || time == 0 || unit.data.flies)
            {
                int adjDist = time + ((tile.IsRoad && !unit.data.flies) ? 1 : 2);
                int diaDist = time + 3;
                if (tile.IsRough && !unit.data.flies)
                {
                    adjDist += 1;
                    diaDist += 1;
                }
                if (castleSpecial)
                {
                    adjDist = time;
                    diaDist = time;
                }

                AddTile(tile.position.x + 1, tile.position.y, adjDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x - 1, tile.position.y, adjDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x, tile.position.y + 1, adjDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x, tile.position.y - 1, adjDist, openSet, times, closedSet, tile, time);

                AddTile(tile.position.x + 1, tile.position.y + 1, diaDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x + 1, tile.position.y - 1, diaDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x - 1, tile.position.y + 1, diaDist, openSet, times, closedSet, tile, time);
                AddTile(tile.position.x - 1, tile.position.y - 1, diaDist, openSet, times, closedSet, tile, time);
            }
        }

        // An attack candidate is kept if the unit, when not in a castle, is already within range
        // 1, or if some empty destination lies one step from the enemy unit or its castle.
        foreach (Tile enemy in attackDestinations)
        {
            bool show = false;
            // Can attack from current space
            if (At(unit.position).castle == null && unit.position.range(enemy.position) <= 1)
            {
                show = true;
            }
            // Can attack from adjacent space
            if (show == false)
            {
                if (enemy.castle == null)
                {
                    foreach (Tile dest in destinations)
                    {
                        if (!dest.Empty) continue;
                        if (dest.position.range(enemy.position) == 1)
                        {
                            show = true; break;
                        }
                    }
                }
                else
                {
                    foreach (Tile dest in destinations)
                    {
                        if (!dest.Empty) continue;
                        if (enemy.position.rangeToCastle(dest.position) == 1)
                        {
                            show = true; break;
                        }
                    }
                }
            }
            if (show)
            {
                destinations.Add(enemy);
                // Attacking a castle targets its whole footprint. The Contains checks stop tiles
                // already listed, including the enemy tile just added, from being added again.
                if (enemy.castle != null)
                {
                    Tile tile;
                    // The index is computed from the castle's origin. Castles are only created
                    // where x + 1 and y + 1 fit on the map, so index + 1 + mapWidth stays inside
                    // the array.
                    int index = enemy.castle.position.x + (enemy.castle.position.y * mapWidth);
                    tile = tiles[index];
                    if (!destinations.Contains(tile)) destinations.Add(tile);
                    tile = tiles[index + 1];
                    if (!destinations.Contains(tile)) destinations.Add(tile);
                    tile = tiles[index + mapWidth];
                    if (!destinations.Contains(tile)) destinations.Add(tile);
                    tile = tiles[index + 1 + mapWidth];
                    if (!destinations.Contains(tile)) destinations.Add(tile);
                }
            }
        }

        // For human units only, shows tutorial guides for the listed targets. When showGuide
        // returns true, the camera is centred on the castle (+16, the middle of its 32-unit
        // footprint) or on the unit (+8, the middle of a tile).
        if (!unit.side.aiControlled)
        {
            foreach (Tile tile in destinations)
            {
                if (tile.castle != null && tile.castle.side != unit.side)
                {
                    bool shouldCenter = false;
                    if (tile.castle.Defender == null) shouldCenter = BattleGuide.showGuide(BattleGuide.STEAL_CASTLE, tile);
                    else
                    {
                        if (tile.castle.Defender.EffectivePower < unit.EffectiveAttackPower)
                            shouldCenter = BattleGuide.showGuide(BattleGuide.ATTACK_CASTLE, tile);
                        // Equal power triggers neither the attack guide nor the grouping guide.
                        if (tile.castle.Defender.EffectivePower > unit.EffectiveAttackPower)
                            BattleGuide.showGuide(BattleGuide.GROUP_TOGETHER);
                    }
                    if (shouldCenter)
                        Camera.main.transform.position = new Vector3(tile.castle.position.x * 16 + 16, tile.castle.position.y * 16 + 16,
                        Camera.main.transform.position.z);
                }
                if (tile.unit != null && tile.unit.side != unit.side)
                {
                    if (tile.unit.EffectivePower < unit.EffectiveAttackPower)
                        if (BattleGuide.showGuide(BattleGuide.ATTACK_ENEMY, tile))
                            Camera.main.transform.position = new Vector3(tile.unit.position.x * 16 + 8, tile.unit.position.y * 16 + 8,
                            Camera.main.transform.position.z);
                    if (tile.unit.EffectivePower > unit.EffectiveAttackPower)
                    {
                        BattleGuide.showGuide(BattleGuide.GROUP_TOGETHER);
                    }
                    if (tile.unit.Leadership > 0)
                    {
                        BattleGuide.showGuide(BattleGuide.ENEMY_LEADER, tile);
                    }
                }
            }
            BattleGuide.showGuide(BattleGuide.FIND_CASTLES);
        }
        // The unit's own tile is always a valid answer, so selecting it again is accepted.
        destinations.Add(At(unit.position));
        return destinations;
    }

	/// <summary>
	/// Used by GetDestinations. A step between two tiles of the same castle keeps the cost of the
	/// tile being left, so moving within a castle is free. A new tile records old as its prev.
	/// </summary>
	private void AddTile(int x, int y, int time, List<Tile> openSet, Dictionary<Tile, int> times, HashSet<Tile> closedSet, Tile old, int oldTime)
    {
        Tile tile = At(x, y);
		if (old.castle != null && tile.castle == old.castle) {
			time = oldTime;
		}
        if (tile == Tile.Void)
            return;
        if (closedSet.Contains(tile))
            return;

        // A tile that is already queued only has its cost lowered, if the new one is smaller.
        // Removing and re-adding the key replaces its value.
        if (times.ContainsKey(tile))
        {
            if (time < times[tile])
            {
                times.Remove(tile);
                times.Add(tile, time);
            }
            return;
        }
        tile.prev = old;
        openSet.Add(tile);
        times.Add(tile, time);
    }

    /// <summary>
    /// Used by GetVision. It does the same queueing as the other overload but records no prev and
    /// has no castle shortcut.
    /// </summary>
    private void AddTile(int x, int y, int time, List<Tile> openSet, Dictionary<Tile, int> times, HashSet<Tile> closedSet)
    {
        Tile tile = At(x, y);
        if (tile == Tile.Void)
            return;
        if (closedSet.Contains(tile))
            return;

        if (times.ContainsKey(tile))
        {
            if (time < times[tile])
            {
                times.Remove(tile);
                times.Add(tile, time);
            }
            return;
        }
        openSet.Add(tile);
        times.Add(tile, time);
    }

    /// <summary>
    /// Returns 0 for a tile that has no entry. Every queued tile got an entry from the start loop
    /// or AddTile, so the 0 is only a fallback.
    /// </summary>
    private int getTime(Dictionary<Tile, int> times, Tile tile)
    {
        if (times.ContainsKey(tile))
        {
            return times[tile];
        }
        else
        {
            return 0;
        }
    }

}
