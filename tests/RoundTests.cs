/*
 * Round tests drive the game through the Game helper's text commands (button names, "wait"
 * seconds, "drag" and "key"), then check controller fields, UI objects found by name, the save
 * file and the captured console log. Each test builds its own Game in a fresh folder and disposes
 * of it afterwards, and the tests run one after another because the assembly disables parallel
 * runs. StartRound, PlantAt and Spin stand in for a player starting a round, placing a block and
 * toppling the stack. Two tests fix the Random seed first, so the ghost spots repeat from run to
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundTests
{
    [Fact]
    public void PlayShowsTheHowToThenPlantsBlocksAtGhostsAndTheCameraFollows()
    {
        using Game game = new Game();
        // The seed is set before Play so the spots that the twelve Plant taps land on come out the
        // same each run.
        UnityEngine.Random.InitState(3);
        game.Do("Play");
        Assert.NotNull(game.Find<Button>("HowTo"));
        // The how-to has to be dismissed and the 3.1 seconds waited out before the state reads
        // Game and the level sits at y 0.
        game.Do("HowTo", "wait 3.1");
        GameController gc = game.Controller;
        Assert.Equal(GameController.State.Game, gc.CurrentState);
        Assert.Equal(0, gc.Level.transform.position.y);
        // Each 0.6 second wait gives a ghost time to show before its Plant tap, and all twelve
        // taps must land, since the count text then reads 12.
        for (int i = 0; i < 12; i++) game.Do("wait 0.6", "Plant");
        game.Do("wait 0.4");
        Assert.Equal("12", gc.currentCountText.text);
        Assert.True(gc.currentHeight > 0);
        // The height scale's anchored y is expected to move down 100 units per unit of height, so
        // a height of 3 puts it at -300; the grade count is 10 plus the height.
        Assert.Equal(-100 * gc.currentHeight, gc.metrica.GetComponent<RectTransform>().anchoredPosition.y);
        Assert.Equal(10 + gc.currentHeight, gc.gradeCount);
        // The camera's target must be the twelfth planted block, the last in clonedCubes.
        Assert.Equal(gc.clonedCubes[11].transform.position, SmartCamera.instance.target);
        float angle = SmartCamera.instance.angle;
        // During a round a drag of 2 must turn the camera by more than 9 degrees; the menu test
        // checks that the same drag turns it by less than 1.
        game.Do("drag 2");
        Assert.True(SmartCamera.instance.angle - angle > 9);
        Assert.Contains("PlaySound blockPlantTop", game.Log);
        Assert.Contains("PlaySound blockPlantSide", game.Log);
    }

    [Fact]
    public void GhostNeverShowsOnAnOccupiedSpotOrBelowTheStartBlock()
    {
        using Game game = new Game();
        UnityEngine.Random.InitState(1);
        game.StartRound();
        GameController gc = game.Controller;
        // About 900 steps of 0.017 seconds, with a Plant tap on every 40th step; after each step
        // any visible ghost must be at or above the start block and at least 0.5 away from every
        // planted block and from the start block.
        for (int frame = 1; frame < 900; frame++)
        {
            game.Do(frame % 40 == 0 ? "Plant" : "wait 0.017");
            Vector3 ghost = gc.ghostBlock.transform.position;
            if (!gc.ghostBlock.activeSelf) continue;
            Assert.True(ghost.y >= gc.startBlock.transform.position.y);
            Assert.DoesNotContain(gc.clonedCubes.Append(gc.startBlock), block => (block.transform.position - ghost).magnitude < 0.5f);
        }
        // More than 15 blocks shows that the taps kept landing, so the loop did not pass on a
        // near-empty stack.
        Assert.True(gc.currentCount > 15);
    }

    [Fact]
    public void RecordSoundAndColourComeOncePerRunWhenTheBestHeightIsReached()
    {
        using Game game = new Game(launch: false);
        // The save is written before Launch so the run starts with a best height of 2.
        game.Write("gameData.dat", "{\"sound\":true,\"music\":true,\"best_height\":2}");
        game.Launch();
        game.StartRound();
        GameController gc = game.Controller;
        Assert.Equal(204.5f, gc.recordPointer.GetComponent<RectTransform>().anchoredPosition.y);
        // At height 1 the record pointer stays shown; heights 2 and 3 reach and pass the best, and
        // newRecord must play just once, with the pointer hidden and the height pointer taking its
        // colour.
        game.PlantAt(0, 1);
        Assert.True(gc.recordPointer.activeSelf);
        game.PlantAt(0, 2);
        game.PlantAt(0, 3);
        Assert.Equal(1, game.Count("PlaySound newRecord"));
        Assert.False(gc.recordPointer.activeSelf);
        Assert.Equal(gc.recordPointer.GetComponent<TextMeshProUGUI>().color, gc.heightPointer.GetComponent<TextMeshProUGUI>().color);

        // Spinning ends the round; after Restart the height pointer must be back at (0, 44/255,
        // 1), and repeating the three plants must play newRecord once more, two times in all.
        game.Spin(1);
        game.Do("wait 3.1", "Restart");
        Assert.Equal(new Color(0, 44 / 255f, 1), gc.heightPointer.GetComponent<TextMeshProUGUI>().color);
        game.PlantAt(0, 1);
        game.PlantAt(0, 2);
        game.PlantAt(0, 3);
        Assert.Equal(2, game.Count("PlaySound newRecord"));
    }

    [Fact]
    public void AchievementsUnlockAtHeight5And10And50AndCount30And100()
    {
        using Game game = new Game();
        // These are the same PlayCenter, SignSwitch, PlayCenter taps that sign in during the
        // sign-in test, done before the round starts.
        game.Do("PlayCenter", "SignSwitch", "PlayCenter");
        game.StartRound();
        List<string> unlocks = new List<string>();
        for (int count = 1; count <= 100; count++)
        {
            // Comparing the count of unlock lines before and after each plant shows whether that
            // plant unlocked something; the name is the text after ": " on the newest such line.
            int before = game.Count("achievement unlocked");
            // Twelve blocks beside the start block, then a column: height is count - 12.
            game.PlantAt(count <= 12 ? count : 0, count <= 12 ? 0 : count - 12);
            if (game.Count("achievement unlocked") > before) unlocks.Add(count + " " + game.Log.Split('\n').Last(l => l.Contains("achievement unlocked")).Split(": ")[1].Trim());
        }
        // Heights 5, 10 and 50 are reached at counts 17, 22 and 62, since height is count minus
        // 12; counts 30 and 100 unlock by count alone.
        Assert.Equal(new[] { "17 Worker", "22 Master", "30 Designer", "62 Architector", "100 Creator" }, unlocks);
    }

    [Fact]
    public void OnlyASpinAbove006EndsTheRound()
    {
        using Game game = new Game();
        game.StartRound();
        // A spin of exactly 0.06 about y must leave the round running after 0.1 seconds, while
        // 0.061 must end it within one 0.017 second frame.
        game.Spin(0.06f);
        game.Do("wait 0.1");
        Assert.Equal(GameController.State.Game, game.Controller.CurrentState);
        game.Spin(0.061f);
        game.Do("wait 0.017");
        Assert.Equal(GameController.State.GameOver, game.Controller.CurrentState);
    }

    [Fact]
    public void PlantWithNoGhostShowingDoesNothing()
    {
        using Game game = new Game();
        game.StartRound();
        // Right after the rise no ghost is showing, so the Plant tap must add no block and leave
        // the count at 0.
        Assert.False(game.Controller.ghostBlock.activeSelf);
        game.Do("Plant");
        Assert.Empty(game.Controller.clonedCubes);
        Assert.Equal("0", game.Controller.currentCountText.text);
    }

    [Fact]
    public void GameOverStopsMusicThenShowsResultsSavesBestsSubmitsHeightAndRunsTheBreak()
    {
        using Game game = new Game();
        game.Do("PlayCenter", "SignSwitch", "PlayCenter");
        game.StartRound();
        // Two blocks at height 1, side by side, give the expected results of count 2 and height 1.
        game.PlantAt(0, 1);
        game.PlantAt(1, 1);
        game.Spin(1);
        // One second after the spin the music has stopped but the results are not yet shown; 2.1
        // seconds more brings them.
        game.Do("wait 1");
        Assert.False(AudioController.instance.musicSource.isPlaying);
        Assert.Null(game.Find<TextMeshProUGUI>("ResultCount"));
        game.Do("wait 2.1");
        string[] results = { "ResultCount", "ResultBestCount", "ResultHeight", "ResultBestHeight" };
        Assert.Equal(new[] { "2", "2", "1", "1" }, results.Select(name => game.Find<TextMeshProUGUI>(name).text));
        // The bests are saved, the height is submitted to the cloud, and the break logs that the
        // ad timer is too low.
        Assert.Contains("\"best_height\":1,\"best_count\":2", game.Read("gameData.dat"));
        Assert.Contains("[Cloud] score submitted: 1", game.Log);
        Assert.Contains("[MyLog] ad_timer is too low", game.Log);
    }

    [Fact]
    public void MenuLowersTheLevelRestartClearsTheStackAndOptionsToggles()
    {
        using Game game = new Game();
        game.StartRound();
        // The stack's mass is noted before planting so the test can check that Restart puts it
        // back.
        float mass = game.Controller.Stack.GetComponent<Rigidbody>().mass;
        game.PlantAt(0, 1);
        GameObject cube = game.Controller.clonedCubes[0];
        game.Spin(1);
        game.Do("wait 3.1", "Restart");
        // Unity's overloaded == reports a destroyed object as null, so this checks that Restart
        // destroyed the planted cube.
        Assert.True(cube == null);
        Assert.Equal(mass, game.Controller.Stack.GetComponent<Rigidbody>().mass);
        Assert.Equal("0", game.Controller.currentCountText.text);
        Assert.Equal(GameController.State.Game, game.Controller.CurrentState);

        game.Spin(1);
        // Menu followed by a 3 second wait must lower the level to y -150 and show Play, and in
        // the menu a drag must barely move the camera.
        game.Do("wait 3.1", "Menu", "wait 3");
        Assert.Equal(-150, game.Controller.Level.transform.position.y);
        Assert.NotNull(game.Find<Button>("Play"));
        float angle = SmartCamera.instance.angle;
        game.Do("drag 2");
        Assert.True(SmartCamera.instance.angle - angle < 1);
        // Options toggles: the first tap shows the Music button and the second hides it.
        game.Do("Options");
        Assert.NotNull(game.Find<Button>("Music"));
        game.Do("Options");
        Assert.Null(game.Find<Button>("Music"));
    }

    [Fact]
    public void EscapeInTheMenuQuitsAndQuittingSavesTheResults()
    {
        using Game game = new Game(launch: false);
        // Escape in the menu must quit and save the loaded bests unchanged; after a relaunch, ten
        // blocks beside the start block raise the best count to 10 while the best height stays 4.
        game.Write("gameData.dat", "{\"sound\":true,\"music\":true,\"best_height\":4,\"best_count\":9}");
        game.Launch();
        game.Do("key Escape");
        Assert.True(Engine.quit);
        Assert.Contains("\"best_height\":4,\"best_count\":9", game.Read("gameData.dat"));

        game.Launch();
        game.StartRound();
        for (int x = 1; x <= 10; x++) game.PlantAt(x, 0);
        game.Do("key Escape");
        Assert.True(Engine.quit);
        Assert.Contains("\"best_height\":4,\"best_count\":10", game.Read("gameData.dat"));
    }
}
