/*
 * Plays the game end to end through the Session base. Each test starts the host with Start or
 * StartLevel, then drives it with text commands: clicks on labelled buttons, keys, toggles,
 * typing, mouse actions and timed waits. It then checks the returned screen text, stored
 * PlayerPrefs values and fields of the running game. Run also keeps its last result in screen, so
 * a check on screen sees the state after the latest command. Waits advance game time, so many
 * checks hinge on timings: a chosen level appears one second after its press, and end-of-match
 * panels about two seconds after the match ends.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test per feature of the game, played through the example host.
/// </summary>
public class FeatureTests : Session
{
    [Fact]
    public void StartSavesSoundAndShowsTheMainMenuOverTheMovingBackground()
    {
        Start();
        Assert.Equal(1, PlayerPrefs.GetInt("Sound"));
        Assert.Contains("Panels: Background, Main menu\n", screen);
        Assert.Contains("Buttons: Play, Treasures, Options\n", screen);
        Assert.Contains("Main menu: show", screen);
        // After 0.2 seconds of game time the left torch's flame is already animating, with no
        // input given.
        Assert.Contains("Torch left Flame 1", Run("wait 0.2"));
        // By six seconds a second background layer has risen on top and is partway through its
        // fade; matching only "alpha 0." accepts any alpha below 1.
        Assert.Contains("Background 2 on top (alpha 0.", Run("wait 6"));
    }

    [Fact]
    public void MenusShowOnePanelWithAClickAndAMatchReturnsToItsMenu()
    {
        Start();
        Run("click Play");
        Assert.Contains("Panels: Background, Play menu\n", screen);
        // The trailing newline makes this match only when the single menu click is the only sound
        // played.
        Assert.Contains("Sounds: Click\n", screen);
        // The one-second wait covers the delay between choosing a level and the level loading, so
        // Pause exists when it is pressed.
        Run("click Campaign", "click 1", "wait 1", "click Pause");
        Assert.Contains("Pause menu", screen);
        Run("click Leave level");
        // Leaving a level returns to the level select it was started from, not to the main menu.
        Assert.Contains("Panels: Background, Level select\n", screen);
        // Two Back presses climb from level select through the play menu to the main menu, where
        // Options is found.
        Run("click Back", "click Back", "click Options");
        Assert.Contains("Panels: Background, Options menu\n", screen);
    }

    [Fact]
    public void LevelSelectUnlocksUpToTheLastBeatenLevelAndStartsOneASecondAfterThePress()
    {
        // Three beaten levels make levels 1 to 4 playable, with 5 and 6 locked in the button list
        // below.
        PlayerPrefs.SetInt("UnlockedLevels", 3);
        Start();
        Run("click Play", "click Campaign");
        Assert.Contains("Buttons: 1, 2, 3, 4, 5 (locked), 6 (locked), Previous, Next, Back\n", screen);
        // Level 4, the first level past those beaten, is shown as unlocking rather than as plain
        // or locked.
        Assert.Contains("Level 4: unlocking", screen);
        Assert.Contains("Temple page: 2\n", Run("wait 1"));
        // Pressing a locked level starts nothing.
        Assert.DoesNotContain("StartLevel", Run("click 5"));
        Run("click Next", "click Next");
        // After two Next presses the Next button is gone from the list, so page 4 is the last
        // page.
        Assert.Contains("Previous, Back\n", Run("wait 1"));
        Assert.Contains("Temple page: 4\n", screen);
        // At 0.9 seconds after the press, the loading screen is still fading and no maze is drawn;
        // the next 0.1 seconds completes the one-second delay.
        Run("click 4", "wait 0.9");
        Assert.Contains("Loading screen (fading)", screen);
        Assert.DoesNotContain("Maze |", screen);
        Assert.Contains("Maze |", Run("wait 0.1"));
        // For level 4 the loaded map reports temple 2, so in this case the level number equals the
        // temple plus two.
        Assert.Equal(4, Game.mapData.temple + 2);
    }

    [Fact]
    public void PlayingALevelDrawsTheMapShowsTheObjectiveAndMovesThePlayer()
    {
        StartLevel(1);
        Assert.Contains("Objective: \"Find the treasure\"", screen);
        // The maze line prints the connection value of each cell in the player's row, starting at
        // (0,0); the bits are 1 right, 2 up, 4 left and 8 down.
        Assert.Contains("Maze | #  1  5  6  2  # \n", screen);
        Assert.Contains("Player (0,0)", screen);
        // Cell (0,0) is 1, right only, so W (up) bumps a wall: the player stays at (0,0) and the
        // HitWall animation plays.
        Run("key W");
        Assert.Contains("Log: you Bump up\n", screen);
        Assert.Contains("Animator: HitWall", screen);
        // Each action gets 0.2 seconds to play out; the Right move is what produces the PlayerStep
        // sound.
        Assert.Contains("PlayerStep", Run("wait 0.2", "click Right", "wait 0.2"));
        Run("click Wait", "wait 0.2");
        Assert.Contains("Player (1,0)", screen);
        // Every player action is followed by one monster entry, here Blank, all on one
        // comma-separated log line that grows turn by turn.
        Assert.Contains("Log: you Bump up, - Blank, you Right, - Blank, you Wait, - Blank\n", screen);
        // The objective banner has gone once another 2.5 seconds pass.
        Assert.DoesNotContain("Objective:", Run("wait 2.5"));
    }

    [Fact]
    public void TheMonsterWalksTheShortestPathLogsItsStepsAndCatchesThePlayer()
    {
        StartLevel(2);
        Vector2Int start = Game.monster.position;
        // PathFind lists cells from the target back toward the start, so Last() is the monster's
        // first step.
        Vector2Int next = Game.mapData.PathFind(start, Game.player.position).Last();
        Run("click Wait", "wait 0.2");
        Assert.Equal(next, Game.monster.position);
        // The monster leaving its start cell marks that cell with a broken cage.
        Assert.Contains($"Cage ({start.x},{start.y}) Broken cage", screen);
        Assert.Matches("Log: you Wait, monster (Up|Down|Left|Right)\n", screen);
        Assert.Contains("MonsterStep", screen);
        // Up to 20 waited turns let the monster reach the player; the loop stops as soon as their
        // positions match.
        for (int turn = 0; turn < 20 && Game.monster.position != Game.player.position; turn++) Run("click Wait", "wait 0.2");
        Assert.Contains("Animator: Death", screen);
        // The game over panel comes 2.1 seconds after death; the player trail shows the player
        // never left (0,0).
        Run("wait 2.1");
        Assert.Contains("Panels: Game over panel", screen);
        Assert.Contains("Player trail: (0,0)\n", screen);
        Assert.Contains("Monster trail: ", screen);
        Run("click Retry");
        // After Retry the player presses W each turn until the Death animation shows; the final
        // screen has no wall-bump animation.
        for (int turn = 0; turn < 20 && !screen.Contains("Animator: Death"); turn++) Run("key W");
        Assert.Contains("Animator: Death", screen);
        Assert.DoesNotContain("HitWall", screen);
    }

    [Fact]
    public void AShotDownACorridorWinsAndOneIntoAWallLoses()
    {
        StartLevel(3);
        Assert.Contains("Trapped text", screen);
        // 1.1 seconds after the shot, the particle effect is still playing; 1.5 seconds more
        // brings the victory panel.
        Run("key Space", "key W", "wait 1.1");
        Assert.True(host.scene.animationScript.GetComponentInChildren<ParticleSystem>().isPlaying);
        Run("wait 1.5");
        Assert.Contains("Panels: Victory panel\n", screen);
        // Winning level 3 stores the trophy key Campaign1 with value 1.
        Assert.Equal(1, PlayerPrefs.GetInt("Campaign1"));
        // Retry restarts the level; a shot to the right plays Miss, and the game over panel
        // follows within 2.6 seconds.
        Assert.Contains("Animator: Miss", Run("click Retry", "click Gun", "click Shoot right"));
        Assert.Contains("Panels: Game over panel\n", Run("wait 2.6"));
    }

    [Fact]
    public void ReachingTheTreasureBeatsTheLevelAndTheNextIsUnlockedAfterARestart()
    {
        StartLevel(1);
        // Walk turns the shortest path to the treasure cell into movement keys.
        Run(Walk(Game.player.position, Game.mapData.victorySpawn));
        Run("wait 2.1");
        Assert.Contains("Panels: Victory panel\n", screen);
        Assert.Contains("Level cleared", screen);
        // Beating level 1 stores one unlocked level; after a restart, button 2 is open and 3 is
        // locked.
        Assert.Equal(1, PlayerPrefs.GetInt("UnlockedLevels"));
        Start();
        Assert.Contains("Buttons: 1, 2, 3 (locked)", Run("click Play", "click Campaign"));
    }

    [Fact]
    public void TheLastCampaignTrophyEndsInTheCrownScreenThenTheMainMenu()
    {
        StartLevel(6);
        // P ends the level as a win, as the trophy stored after the 2.1-second wait shows.
        Run("key P", "wait 2.1");
        Assert.Equal(1, PlayerPrefs.GetInt("Campaign4"));
        Assert.Equal(6, PlayerPrefs.GetInt("UnlockedLevels"));
        Assert.Contains("Crown panel", screen);
        Assert.Contains("Animator: Crown", screen);
        // The crown screen gives way to the main menu within five seconds.
        Run("wait 5");
        Assert.Contains("Panels: Background, Main menu\n", screen);
    }

    [Fact]
    public void PuzzleModePlaysTheChosenMapWithTheChosenHintAndThunder()
    {
        Start();
        Run("click Play", "click Campaign", "click 1", "wait 1.1", "click Pause", "click Leave level", "click Back");
        Run("click Puzzle", "click Chosen");
        // The star marks the current size option; the map chooser adds Cancel and Done to the six
        // map buttons.
        Assert.Contains("Buttons: Ruins, Well, Cellar, Garden, Catacombs, Labyrinth, Cancel, Done, Chosen *", screen);
        Run("click Ruins");
        Assert.Contains("Map name: \"Ruins\"", screen);
        Assert.Contains("Preview | 2 3 5 7 6 2\n", screen);
        // Cancel drops the chosen map, and the size selection falls back to Medium, as its star
        // shows.
        Assert.Contains("Medium *", Run("click Cancel"));
        Run("click Chosen", "click Well", "click Done", "click Puddles", "click Thunder", "click Start");
        Assert.Contains("Objective: \"Maze: Well\"", screen);
        Assert.Equal(EMonsterHintType.None, Game.mapData.monsterHintType);
        // Choosing Thunder gives thunder with delays from 5 to 7.
        Assert.Equal((true, 5, 7), (Game.mapData.hasThunder, Game.mapData.minThunderDelay, Game.mapData.maxThunderDelay));
        Run("key P", "wait 2.1");
        // Id 16 fits the packing checked in RuleTests: Chosen 0 + Puddles 4 + Thunder 12.
        Assert.Equal(1, PlayerPrefs.GetInt("Puzzle16"));
        // Puzzle wins leave the campaign unlock count untouched.
        Assert.Equal(0, PlayerPrefs.GetInt("UnlockedLevels"));
        Assert.Contains("Pictures: Puzzle treasure Puzzle trophy 16\n", screen);
        Run("click Menu", "click Large", "click Start");
        // After returning to the menu, Large starts a puzzle on a map of size 10.
        Assert.Equal(10, Game.mapData.size);
    }

    [Fact]
    public void TreasuresStandOnShelvesOfFiveCampaignFirstAndShowTheSelectedOne()
    {
        Start();
        Assert.Contains("No treasure yet", Run("click Treasures"));
        PlayerPrefs.SetInt("Campaign0", 1);
        PlayerPrefs.SetInt("Campaign2", 1);
        // Five puzzle trophies with one win each, plus id 35 with two wins below, fill more than
        // one shelf.
        foreach (int id in new[] { 3, 4, 5, 6, 7 }) PlayerPrefs.SetInt("Puzzle" + id, 1);
        PlayerPrefs.SetInt("Puzzle35", 2);
        // Leaving and reopening the treasure screen rebuilds the shelves from the values just
        // stored.
        Run("click Back", "click Treasures");
        // Campaign trophies fill their own shelf in rising order. Puzzle trophies start a new
        // shelf, highest id first, five per shelf. A win count above one is shown as x2.
        Assert.Contains("Shelves: [Campaign trophy 0, Campaign trophy 2], [Puzzle trophy 35 x2, Puzzle trophy 7, Puzzle trophy 6, " +
                        "Puzzle trophy 5, Puzzle trophy 4], [Puzzle trophy 3]\n", screen);
        Assert.DoesNotContain("No treasure yet", screen);
        Run("click Puzzle trophy 35");
        // The name follows id 35, Large + Mixed + Thunderstorm, and a second line gives the win
        // count.
        Assert.Contains("Treasure name: \"Large, Mixed, Thunderstorm\nCount: 2\"", screen);
        Assert.Contains("Display Puzzle trophy 35", screen);
    }

    [Fact]
    public void OptionsSilenceSoundPickFastAnimationsAndResetOrCheatProgress()
    {
        Start();
        // With sound off, no Sounds line appears; Cheat stores 1 unlocked level.
        Run("click Options", "toggle Sound off", "toggle Fast animations on", "click Cheat");
        Assert.DoesNotContain("Sounds:", screen);
        Assert.Equal((0, 1, 1), (PlayerPrefs.GetInt("Sound"), PlayerPrefs.GetInt("FastAnimations"), PlayerPrefs.GetInt("UnlockedLevels")));
        PlayerPrefs.SetInt("Campaign0", 1);
        PlayerPrefs.SetInt("Puzzle9", 3);
        // Reset zeroes the unlock count and every trophy count, including a count of 3.
        Run("click Reset progress");
        Assert.Equal((0, 0, 0), (PlayerPrefs.GetInt("UnlockedLevels"), PlayerPrefs.GetInt("Campaign0"), PlayerPrefs.GetInt("Puzzle9")));
        PlayerPrefs.SetInt("UnlockedLevels", 2);
        Start();
        // The Fast animations setting survives a restart through PlayerPrefs.
        Assert.Contains("Fast animations on", Run("click Options"));
        // Two stored unlocks open level 3, where a shot to the right misses.
        Run("click Back", "click Play", "click Campaign", "click 3", "wait 1", "click Gun", "click Shoot right");
        // The fast setting switches the miss to its fast animation, and sound is still off after
        // the restart.
        Assert.Contains("Animator: MissFast", screen);
        Assert.DoesNotContain("Sounds:", screen);
    }

    [Fact]
    public void AHelpPanelPopsUpOnceAfterItsDelayAndSkipShowsItAtOnce()
    {
        StartLevel(1);
        // The first help panel pops up between 3.7 and 4 seconds into the level.
        Assert.DoesNotContain("Help 0", Run("wait 3.7"));
        Assert.Contains("Help 0: ", Run("wait 0.3"));
        // Closing the help panel brings the objective back.
        Run("click Close help");
        Assert.DoesNotContain("Help 0", screen);
        Assert.Contains("Objective: ", screen);
        // The Help button reopens the panel on demand, and the objective stays shown with it.
        Assert.Contains("Help 0: ", Run("wait 3", "click Help"));
        Assert.Contains("Objective: ", screen);
        StartLevel(2);
        // On level 2, Skip shows help 1 at once and plays the Skip animation.
        Run("click Skip");
        Assert.Contains("Help 1: ", screen);
        Assert.Contains("Animator: Skip", screen);
        // Once closed, the panel stays shut through 7 more seconds.
        Assert.DoesNotContain("Help panel: open=true", Run("click Close help", "wait 7"));
    }

    [Fact]
    public void SoundsUseSixteenChannelsReusingTheLeastAdvancedAndLoopsUseEight()
    {
        Start();
        AudioManager audio = AudioManager.Instance;
        // The first 16 sources are the one-shot channels and the rest are loop channels, which the
        // Skip(16) checks below rely on.
        AudioSource[] channels = audio.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < 16; i++)
        {
            audio.PlaySFX(SFX.Click);
            // Clicks 0.02 seconds apart give each channel a different progress: channel 0 has run
            // 0.32 seconds when Victory is asked for, and channel 15 only 0.02.
            Run("wait 0.02");
        }
        audio.PlaySFX(SFX.Victory);
        // With all 16 busy, Victory takes channel 15, the one started last and so the least
        // advanced.
        Assert.Equal("Victory", channels[15].clip.name);
        // One-shot sounds play at a pitch between 0.9 and 1.1.
        Assert.InRange(channels[15].pitch, 0.9f, 1.1f);
        // One Thunder and eight TorchLoop requests meet only eight loop channels, so exactly eight
        // play.
        for (int i = 0; i < 9; i++) audio.PlayLoop(i == 0 ? SFX.Thunder : SFX.TorchLoop);
        Assert.Equal(8, channels.Skip(16).Count(c => c.isPlaying));
        audio.StopLoop(SFX.TorchLoop);
        // Stopping TorchLoop stops every channel playing it, and Thunder is left as the only loop.
        Assert.Equal("Thunder", channels.Skip(16).Single(c => c.isPlaying).clip.name);
        audio.StopAllLoops();
        Assert.DoesNotContain(channels, c => c.loop && c.isPlaying);
        host.scene.animationScript.GunshotEffect();
        // The gunshot flash shows at 0.02 seconds and is gone by 0.06, while its particles keep
        // playing.
        Assert.Contains("Gun flash", Run("wait 0.02"));
        Assert.DoesNotContain("Gun flash", Run("wait 0.04"));
        Assert.True(host.scene.animationScript.GetComponentInChildren<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void TheEditorDrawsWallsPuddlesAndSpawnsAndSavesAMapThatLoadsBackTheSame()
    {
        Start(editor: true);
        Run("click Small/Ruins");
        Assert.Contains("Inputs: Size \"6\", Name \"Small/Ruins\"", screen);
        // Cell (0,0) of Small/Ruins starts with connection 2, the up bit.
        Assert.Equal(2, Game.mapData.nodes[0][0].connections);
        // On this six-cell map, a world coordinate maps to cell floor(coordinate + 3): -2.5 is
        // column 0 and -1.5 is column 1. A left drag between them opens the wall, adding the right
        // bit: 2 + 1 = 3.
        Run("mouse down left -2.5 -2.5", "mouse move -1.5 -2.5", "mouse up left -1.5 -2.5");
        Assert.Equal(3, Game.mapData.nodes[0][0].connections);
        Assert.Contains("Maze | #  3  ", screen);
        Run("mouse down left -2.5 -1.5", "mouse move 0.5 -1.5", "mouse up left 0.5 -1.5");
        Assert.Equal(10, Game.mapData.nodes[0][1].connections);
        // A right drag from (0,0) to (0,1) closes that wall, removing the up bit: 3 - 2 = 1.
        Run("mouse down right -2.5 -2.5", "mouse move -2.5 -1.5", "mouse up right -2.5 -1.5");
        Assert.Equal(1, Game.mapData.nodes[0][0].connections);
        // With the Puddles tool, x 3.5 falls in column floor(6.5) = 6, outside the grid, and must
        // not throw.
        Assert.DoesNotContain("Exception", Run("click Puddles", "mouse down left 3.5 0.5"));
        Run("mouse up left 3.5 0.5", "mouse down left -2.5 -2.5", "mouse up left -2.5 -2.5");
        // The puddle placed on (0,0) shows as ~ after its connection value.
        Assert.Contains("Maze | #  1~ ", screen);
        // The point (0.5, 1.5) maps to cell (3,4), and the treasure point (2.5, 2.5) maps to
        // (5,5).
        Run("click Player", "mouse down left 0.5 1.5", "mouse up left 0.5 1.5", "toggle Player random off", "toggle Player visible on");
        Assert.Contains("Player marker (3,4)", screen);
        Run("click Treasure", "mouse down left 2.5 2.5", "mouse up left 2.5 2.5");
        Assert.Contains("Treasure marker (5,5)", screen);
        Run("type MinDistance 5", "toggle Thunder on", "type MinThunder 3", "type MaxThunder 6", "pick Hint 2", "toggle Can move off");
        Run("type Objective Keep out", "type Name Crypt", "click Save");
        string saved = File.ReadAllText("Assets/Resources/Maps/Crypt.txt");
        // Switching to Small/Well first means the values checked below come from the saved file,
        // not from the map still open in the editor.
        Run("click Small/Well");
        host.scene.editor.LoadMap("Crypt");
        MapData map = Game.mapData;
        // Loading leaves the file exactly as saved.
        Assert.Equal(saved, File.ReadAllText("Assets/Resources/Maps/Crypt.txt"));
        Assert.Equal((1, 1), (map.nodes[0][0].connections, map.nodes[0][0].obstacle));
        // Hint index 2 from the dropdown reads back as Mixed.
        Assert.Equal(("Keep out", EMonsterHintType.Mixed, new Vector2Int(3, 4), new Vector2Int(5, 5)),
            (map.objective, map.monsterHintType, map.playerSpawn, map.victorySpawn));
        Assert.Equal((true, true, false, true, 3, 6, 5), (map.playerVisible, map.hasTreasure, map.playerRandomPos, map.hasThunder,
            map.minThunderDelay, map.maxThunderDelay, map.minMonsterDistance));
        Assert.False(map.canMove);
        // A non-numeric size shows as a FormatException on the screen, and the editor still lists
        // its maps afterwards.
        Run("type Size x");
        Assert.Contains("Exception: FormatException", screen);
        Assert.Contains("Buttons: Campaign/1", screen);
    }
}
