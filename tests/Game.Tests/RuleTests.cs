/*
 * Checks the rules under the features by calling MapData, Monster, Trophy and the running
 * GameScript directly. Path tests use a hand-built ring map. The other tests start the host
 * through Session and load shipped or freshly written map files. Cells are addressed as
 * nodes[x][y], and connections holds one bit per open side: 1 right, 2 up, 4 left and 8 down.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the features rest on: path finding, shots, map loading, spawns, trophies and hints.
/// </summary>
public class RuleTests : Session
{
    /// <summary>
    /// The eight outer cells of a 3 by 3 grid joined in a ring; the centre is walled off.
    /// </summary>
    private static MapData Ring()
    {
        var map = new MapData { size = 3 };
        map.ResetData();
        // The ninth pair closes the loop back to (0,0); the centre (1,1) gets no bits and so is
        // unreachable.
        var ring = new[] { (0, 0), (1, 0), (2, 0), (2, 1), (2, 2), (1, 2), (0, 2), (0, 1), (0, 0) };
        for (int i = 0; i < 8; i++)
        {
            var (x1, y1) = ring[i];
            var (x2, y2) = ring[i + 1];
            // The leaving cell gets the bit for the step's direction: (0,0) to (1,0) is x rising,
            // so 1; (2,0) to (2,1) is y rising, so 2.
            byte bit = (byte)(x2 > x1 ? 1 : y2 > y1 ? 2 : x2 < x1 ? 4 : 8);
            map.nodes[x1][y1].connections |= bit;
            // The neighbour gets the opposite side: 1 and 2 shift left by two to 4 and 8, and 4
            // and 8 shift right to 1 and 2, so (1,0) gains 4.
            map.nodes[x2][y2].connections |= (byte)(bit < 4 ? bit << 2 : bit >> 2);
        }
        return map;
    }

    [Fact]
    public void PathFindTakesTheShortestWayNeverTurnsBackAndGivesNullWhenUnreachable()
    {
        MapData map = Ring();
        var path = map.PathFind(new Vector2Int(1, 0), new Vector2Int(0, 1));
        // Going left round the ring takes two steps, and the path lists the target first and
        // leaves the start out.
        Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(0, 0) }, path);
        // With the last move Right, turning back left is barred, so the path goes the long way:
        // (2,0), (2,1), (2,2), (1,2), (0,2), (0,1). That is six cells, with (2,0) as the first
        // step.
        path = map.PathFind(new Vector2Int(1, 0), new Vector2Int(0, 1), EDirection.Right);
        Assert.Equal(6, path.Count);
        Assert.Equal(new Vector2Int(2, 0), path.Last());
        // The walled-off centre and a path from a cell to itself both give null.
        Assert.Null(map.PathFind(new Vector2Int(0, 0), new Vector2Int(1, 1)));
        Assert.Null(map.PathFind(new Vector2Int(0, 0), new Vector2Int(0, 0)));

        var monster = new Monster(map) { position = new Vector2Int(1, 0), lastDirection = EDirection.Right };
        monster.CalculatePath(new Vector2Int(0, 1));
        Assert.Equal(EDirection.Right, monster.Move());
        Assert.Equal(new Vector2Int(2, 0), monster.position);
        monster.CalculatePath(new Vector2Int(1, 1));
        // With no path to the centre, the monster stays put, reports None and clears its last
        // direction.
        Assert.Equal(EDirection.None, monster.Move());
        Assert.Equal(EDirection.None, monster.lastDirection);
    }

    [Fact]
    public void AShotMissesOutOfLineAndOffTheEdgeOfTheGrid()
    {
        StartLevel(3);
        // At (1,1) the monster is out of the line of an upward shot, which misses.
        Game.monster.position = new Vector2Int(1, 1);
        Game.Shoot(EDirection.Up);
        Assert.Contains("Animator: Miss", Run("wait 0.02"));
        // StartMatch resets the match, putting the monster back where the final upward shot hits
        // it.
        Game.StartMatch();
        // Bit 4 opens the left side of (0,0), the grid's edge, so a shot to the left runs off the
        // grid and must miss without an exception.
        Game.mapData.nodes[0][0].connections |= 4;
        Game.Shoot(EDirection.Left);
        Assert.Contains("Animator: Miss", Run("wait 0.02"));
        Assert.DoesNotContain("Exception", screen);
        Game.StartMatch();
        Game.Shoot(EDirection.Up);
        Assert.Contains("Animator: Hit", Run("wait 0.02"));
    }

    [Fact]
    public void LoadMapReadsTheGridAppliesEachCommandAndOtherwiseTheDefaults()
    {
        Start();
        Directory.CreateDirectory("Assets/Resources/Maps/Test");
        // The lines are: the objective, the hint type (2, read back as Mixed), the size, one line
        // per x with two digits per cell (connection, then obstacle), and then one command per
        // line.
        File.WriteAllText("Assets/Resources/Maps/Test/All.txt", "Every command\n2\n3\n114000\n402000\n000080\nplayerVisible\n" +
            "monsterVisible\nnoGun\ncantMove\nplayerStart 0 1\nmonsterStart 2 2\nvictoryPosition 1 1\nthunder 3 5\nminDistance 2\nhelpPanel 1\n");
        File.WriteAllText("Assets/Resources/Maps/Test/Plain.txt", "No command\n1\n2\n1000\n4000\n");
        File.WriteAllText("Assets/Resources/Maps/Test/Empty.txt", "No monster\n0\n2\n1000\n4000\nnoMonster\n");

        // The second argument sets the temple; Plain, loaded without it, keeps temple 0.
        MapData map = Game.LoadMap("Test/All", 2);
        Assert.Equal((1, 1, 4), (map.nodes[0][0].connections, map.nodes[0][0].obstacle, map.nodes[0][1].connections));
        // With size 3, cell (0,0) is drawn at tile (-1,-1), an offset of -1 on both axes.
        Assert.Equal("1", Game.mazeTilemap.GetTile(new Vector3Int(-1, -1, 0)).name);
        Assert.Equal("Puddle", Game.obstacleTilemap.GetTile(new Vector3Int(-1, -1, 0)).name);
        Assert.Equal(("Every command", EMonsterHintType.Mixed, 3, 2), (map.objective, map.monsterHintType, map.size, map.temple));
        Assert.Equal((true, true, true, false, false), (map.playerVisible, map.monsterVisible, map.hasMonster, map.hasGun, map.canMove));
        Assert.Equal((new Vector2Int(0, 1), new Vector2Int(2, 2), new Vector2Int(1, 1)), (map.playerSpawn, map.monsterSpawn, map.victorySpawn));
        // Explicit start commands turn off random placement, and victoryPosition turns on the
        // treasure.
        Assert.Equal((false, false, true), (map.playerRandomPos, map.monsterRandomPos, map.hasTreasure));
        Assert.Equal((true, 3, 5, 2), (map.hasThunder, map.minThunderDelay, map.maxThunderDelay, map.minMonsterDistance));

        map = Game.LoadMap("Test/Plain");
        // Without commands, the defaults apply: hidden player and monster, monster and gun
        // present, and movement allowed.
        Assert.Equal((false, false, true, true, true), (map.playerVisible, map.monsterVisible, map.hasMonster, map.hasGun, map.canMove));
        Assert.Equal((true, true, false, false, 0, 0), (map.playerRandomPos, map.monsterRandomPos, map.hasTreasure, map.hasThunder,
            map.minMonsterDistance, map.temple));
        map = Game.LoadMap("Test/Empty");
        // noMonster also removes the gun, although noGun is absent.
        Assert.Equal((false, false), (map.hasMonster, map.hasGun));
    }

    [Fact]
    public void RandomSpawnsKeepTheMinimumDistanceOrFallBackToTheFurthestCell()
    {
        Start();
        MapData map = Game.LoadMap("Campaign/4");
        for (int i = 0; i < 10; i++)
        {
            Game.RandomizePositions(true, true);
            // Ten random draws all keep at least four steps between player and monster.
            Assert.True(map.PathFind(map.playerSpawn, map.monsterSpawn).Count >= 4);
        }
        // No cell is 99 steps away, so the monster falls back to the furthest cell, measured in
        // path steps.
        map.minMonsterDistance = 99;
        Game.RandomizePositions(true, true);
        int furthest = map.nodes.SelectMany(row => row).Where(n => n.position != map.playerSpawn)
            .Max(n => map.PathFind(map.playerSpawn, n.position).Count);
        Assert.Equal(furthest, map.PathFind(map.playerSpawn, map.monsterSpawn).Count);
    }

    [Fact]
    public void PuzzleTrophyIdsPackSizeHintAndThunderAndCountTheirWins()
    {
        // The ids shown fit size + 4 × hint + 12 × weather. Sizes are Chosen 0, Medium 2 and Large
        // 3; hints are Arrows 0, Puddles 1 and Mixed 2; weather runs 0 to 2 from none through
        // Thunder to Thunderstorm. So 23 = 3 + 8 + 12.
        Assert.Equal("Large, Mixed, Thunder", Trophy.GetName(ETrophy.Puzzle, 23));
        Assert.Equal("Chosen, Arrows, Thunder", Trophy.GetName(ETrophy.Puzzle, 12));
        Assert.Equal("Crown of Qhiztaca,\nthe Cursed King", Trophy.GetName(ETrophy.Campaign, 4));
        Assert.Equal("", Trophy.GetName(ETrophy.Campaign, 5));
        Start();
        // The arguments 2, 1, 2 give id 2 + 4 + 24 = 30; each win adds one to the stored count, so
        // two wins store 2.
        Game.StartPuzzle("Small/Ruins", 2, 1, 2);
        Game.BeatLevel();
        Game.BeatLevel();
        Assert.Equal(2, PlayerPrefs.GetInt("Puzzle30"));
        Assert.Equal("Medium, Puddles, Thunderstorm", Trophy.GetName(ETrophy.Puzzle, 30));
    }

    [Fact]
    public void PuddleHintsLogThePuddleOrBrickUnderTheMonsterAndThunderReplacesThem()
    {
        StartLevel(4);
        bool thunder = false;
        for (int turn = 0; turn < 5 && Game.monster.position != Game.player.position; turn++)
        {
            Run("click Wait", "wait 0.15");
            // The last entry of the log line is the monster's latest hint.
            string last = screen.Split('\n').First(l => l.StartsWith("Log: ")).Split(", ").Last();
            // Obstacle 1 is a puddle, so this is the hint expected unless thunder replaces it.
            bool puddle = Game.mapData.nodes[Game.monster.position.x][Game.monster.position.y].obstacle == 1;
            if (last == "monster Thunder")
            {
                thunder = true;
                Assert.Contains("Lightning", screen);
                Assert.Matches("Sounds: .*Thunder", screen);
            }
            else
            {
                Assert.Equal(puddle ? "monster Puddle" : "monster Brick", last);
            }
        }
        // At least one of the five turns must be a thunder turn.
        Assert.True(thunder);
    }
}
