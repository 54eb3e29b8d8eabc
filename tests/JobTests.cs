/*
 * Tests drive the game through Example as a player would, pressing keys and running frames, then
 * read the state back from the engine's object list, the game's static instances (LevelManager.i,
 * TimeManager.i, Music.I, Text.I) and the printed screen. Each test starts from its own boot, so
 * no state carries between tests. Place walks the cursor to a tile by a breadth-first search over
 * the level's tiles and places a character there. Round adds a full round of shots and waits out
 * the rewind. The positions the tests use assume the ten-tile arena that the boot builds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is static: one test at a time, each from a fresh boot.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test for each job of the game, pressing keys and running frames as the example does.</summary>
public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so the constructor boots once per test.
    /// </summary>
    public JobTests() => Example.Boot();

    /// <summary>
    /// The keys are unit steps and the values are WASD. The search expands in this order, and the
    /// path is read back through it.
    /// </summary>
    static readonly Dictionary<Vector2, KeyCode> Steps = new()
    {
        [Vector2.up] = KeyCode.W, [Vector2.down] = KeyCode.S, [Vector2.left] = KeyCode.A, [Vector2.right] = KeyCode.D,
    };

    static List<Vector2> Tiles => LevelManager.i.tiles;
    static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
    static int Count(string name) => Engine.Objects.Count(o => o.name == name);
    static int BatteriesLit => Engine.Objects.Count(o => o.GetComponent<UnityEngine.UI.Image>()?.sprite?.name == "battery on");

    /// <summary>
    /// Sorting by number makes index 0 the first placed and Last the newest.
    /// </summary>
    static CharacterActionManager[] Characters => GameObject.FindGameObjectsWithTag("Character")
        .Select(o => o.GetComponent<CharacterActionManager>()).OrderBy(c => c.number).ToArray();

    /// <summary>Walks the cursor over the arena to (x, y) and places a character there.</summary>
    static CharacterActionManager Place(int x, int y)
    {
        Vector2 start = Find("Cursor(Clone)").transform.position, target = new(x, y);
        var cameFrom = new Dictionary<Vector2, Vector2> { [start] = start };
        var queue = new Queue<Vector2>(new[] { start });
        // The target must be a tile reachable over tiles; otherwise the queue empties and Dequeue
        // throws.
        while (!cameFrom.ContainsKey(target))
        {
            var at = queue.Dequeue();
            // TryAdd both marks a tile visited and skips tiles already reached.
            foreach (var next in Steps.Keys.Select(s => at + s).Where(n => Tiles.Contains(n) && cameFrom.TryAdd(n, at))) queue.Enqueue(next);
        }
        var keys = new List<KeyCode>();
        // Walking back from the target and inserting at the front gives the forward keys. For
        // example, from (0,0) to (-1,1), up is found before left, so the keys are W then A.
        for (var at = target; at != start; at = cameFrom[at]) keys.Insert(0, Steps[at - cameFrom[at]]);
        keys.ForEach(k => Example.Press(k));
        Example.Press(KeyCode.Space);
        return Characters.Last();
    }

    static void Play(KeyCode key, int ticks)
    {
        // Each press is one second of frames. Ten presses use up the ten batteries of a round.
        for (int i = 0; i < ticks; i++) Example.Press(key);
    }

    /// <summary>A whole round standing still, shooting up, then the rewind.</summary>
    static CharacterActionManager Round(int x, int y)
    {
        var character = Place(x, y);
        Play(KeyCode.UpArrow, 10);
        // Three seconds lets the rewind finish.
        Example.Run(3);
        return character;
    }

    [Fact]
    public void Start_LoadsTheLevelFromBoot()
    {
        Assert.Equal("level", SceneManager.GetActiveScene().name);
        Assert.Same(Find("Music").GetComponent<Music>(), Music.I);
        Assert.Equal(10, Tiles.Count);
        Assert.All(Tiles.Take(9), t => Assert.True(Mathf.Abs(t.x) <= 1 && Mathf.Abs(t.y) <= 1));
        // The tenth tile touches one of the nine tiles of the 3×3 block around the origin.
        Assert.Contains(Steps.Keys, s => Tiles.Take(9).Contains(Tiles[9] + s));
        Assert.Equal(Vector3.zero, Find("Cursor(Clone)").transform.position);
        var screen = Example.ScreenText();
        Assert.Contains("ROUND 0/20", screen);
        Assert.Equal(10, BatteriesLit);
        Assert.Equal(3, Engine.Objects.Count(o => o.name.StartsWith("Clock") && ((RectTransform)o.transform).anchoredPosition.y == 500));
        Assert.InRange(Camera.main.orthographicSize, 2.9f, 3.6f);
    }

    [Fact]
    public void PlaceCharacter_MovesTheCursorOverTheArenaAndPlaces()
    {
        var cursor = Find("Cursor(Clone)").transform;
        Example.Press(KeyCode.W);
        Example.Press(KeyCode.A);
        Assert.Equal(new Vector3(-1, 1, 0), cursor.position);
        // This presses whichever step leaves the arena from (-1,1), and the cursor stays put.
        Example.Press(Steps.First(s => !Tiles.Contains(new Vector2(-1, 1) + s.Key)).Value);
        Assert.Equal(new Vector3(-1, 1, 0), cursor.position);

        Example.Press(KeyCode.Space);
        Assert.Null(Find("Cursor(Clone)"));
        Assert.Equal(new Vector3(-1, 1, 0), Characters.Single().transform.position);
        Assert.Contains("ROUND 1/20", Example.ScreenText());
    }

    [Fact]
    public void Move_StepsOneTilePerTickAndUndoesStepsOffTheArena()
    {
        var character = Place(0, 0);
        var sprite = character.GetComponent<SpriteRenderer>();
        Example.Press(KeyCode.D);
        Assert.Equal(new Vector3(1, 0, 0), character.transform.position);
        // One step darkens one battery, spawns one move sound, and facing right leaves the sprite
        // unflipped.
        Assert.Equal((9, 1, false), (BatteriesLit, Count("MoveSound(Clone)"), sprite.flipX));
        Example.Press(KeyCode.A);
        Example.Press(KeyCode.A);
        Assert.True(sprite.flipX);
        Example.Press(KeyCode.W);
        Assert.Equal((new Vector3(-1, 1, 0), true), (character.transform.position, sprite.flipX));

        Example.Press(Steps.First(s => !Tiles.Contains(new Vector2(-1, 1) + s.Key)).Value);
        Assert.Equal(new Vector3(-1, 1, 0), character.transform.position);
        // The refused step still costs a battery and plays a sound: five moves give five and five.
        Assert.Equal((5, 5), (BatteriesLit, Count("MoveSound(Clone)")));
    }

    [Fact]
    public void Shoot_KillsTheNearestFromTheThirdCharacterOn()
    {
        var first = Place(-1, 0);
        Example.Press(KeyCode.LeftArrow, 0.1);
        Assert.Equal((0, 1), (Count("Laser(Clone)"), Count("LaserSound(Clone)")));
        Example.Run(0.5);
        Assert.Equal(9, BatteriesLit);
        // These finish the first round with its nine remaining ticks, then play the second at
        // (1,0).
        Play(KeyCode.LeftArrow, 9);
        Example.Run(2);
        Round(1, 0);

        var third = Place(1, 0);
        Assert.Equal("gun", third.GetComponent<SpriteRenderer>().sprite.name);
        Example.Press(KeyCode.LeftArrow, 0.1);
        Example.Press(KeyCode.W, 0.1);
        var laser = Find("Laser(Clone)").GetComponent<SpriteRenderer>();
        // Shooting left from (1,0), the third kills the first at (-1,0) but spares the second on
        // its own tile.
        Assert.Equal((new Vector3(0.5f, 0, 0), 1.25f), (laser.transform.position, laser.size.x));
        Assert.Equal((true, false), (first.CurrentState.dead, Characters[1].CurrentState.dead));
        Assert.Equal(new Vector3(1, 0, 0), third.CurrentState.position);
        Assert.Single(third.actionHistory);
        Example.Run(1);
        Assert.Null(Find("Laser(Clone)"));

        Example.Press(KeyCode.UpArrow, 0.1);
        // A shot with nothing in its way draws a beam 99.25 long.
        Assert.Equal(99.25f, Find("Laser(Clone)").GetComponent<SpriteRenderer>().size.x, 3);
    }

    [Fact]
    public void EndOfRound_RewindsEveryoneAndClonesReplayTheirKeys()
    {
        var first = Place(0, 0);
        Example.Press(KeyCode.D);
        Example.Press(KeyCode.W);
        Play(KeyCode.UpArrow, 7);
        // The tenth tick ends the round: the first becomes a clone and the music plays at pitch -2
        // during the rewind.
        Example.Press(KeyCode.UpArrow, 1.2);
        Assert.True(first.isClone);
        Assert.Equal(-2, Music.I.audioSource.pitch);

        var walked = new List<Vector3>();
        // Only changes of position are recorded, so the rewind's path reads (1,1), (1,0), then the
        // start.
        for (int frame = 0; frame < 150; frame++)
        {
            Engine.Frame();
            if (walked.LastOrDefault() != first.CurrentState.position) walked.Add(first.CurrentState.position);
        }
        Assert.Equal(new[] { new Vector3(1, 1, 0), new Vector3(1, 0, 0), Vector3.zero }, walked);
        Assert.Equal(1, Music.I.audioSource.pitch);
        Assert.Equal(10, Tiles.Count);
        Assert.NotEqual(Vector3.zero, Find("Cursor(Clone)").transform.position);

        Place(-1, -1);
        Example.Press(KeyCode.UpArrow);
        // In the next round the clone replays D, then W.
        Assert.Equal(new Vector3(1, 0, 0), first.transform.position);
        Example.Press(KeyCode.UpArrow);
        Assert.Equal(new Vector3(1, 1, 0), first.transform.position);
        Play(KeyCode.UpArrow, 8);
        Example.Run(2);
        // The second full round adds the eleventh tile.
        Assert.Equal(11, Tiles.Count);
    }

    [Fact]
    public void Failure_CostsAClockAndTheThirdEndsTheGame()
    {
        Round(-1, -1);
        Round(0, -1);
        Round(1, -1);
        // After the three rounds at the bottom, each round at (-1,1) fails: a clock goes, the
        // failed character goes, and the round count stays at 3.
        for (int health = 2; health >= 0; health--)
        {
            Round(-1, 1);
            Assert.Equal(health, TimeManager.i.health);
            Assert.Equal(3, Characters.Length);
            Assert.Contains("ROUND 3/20", Example.ScreenText());
            Assert.True(((RectTransform)Find("Clock 3").transform).anchoredPosition.y < 400);
        }
        Assert.Contains("Game over", Example.ScreenText());
        // Space after game over starts again from health 3, with no characters and round 0.
        Example.Press(KeyCode.Space);
        Assert.Equal((3, 0), (TimeManager.i.health, Characters.Length));
        Assert.Contains("ROUND 0/20", Example.ScreenText());
    }

    [Fact]
    public void Win_KeepsTheNewestAsACloneAndSpaceRestarts()
    {
        // Lowering the target to two rounds makes the second round a win.
        TimeManager.i.wincondition = 2;
        Round(-1, -1);
        Assert.DoesNotContain("Congratulations", Example.ScreenText());
        Round(1, -1);
        var newest = Characters.Single();
        // After the win only the newest remains, kept as clone number 2.
        Assert.Equal((2, true), (newest.number, newest.isClone));
        Assert.Contains("Congratulations", Example.ScreenText());
        Example.Press(KeyCode.Space);
        Assert.Empty(Characters);
        Assert.Contains("ROUND 0/20", Example.ScreenText());
    }

    [Fact]
    public void RestartAndQuit()
    {
        var music = Music.I;
        var level = LevelManager.i;
        Place(0, 0);
        Example.Press(KeyCode.D);
        // F11 rebuilds the level with a new LevelManager, while the same Music survives the
        // reload.
        Example.Press(KeyCode.F11);
        Assert.Equal((0, 3, 10), (Characters.Length, TimeManager.i.health, Tiles.Count));
        Assert.NotSame(level, LevelManager.i);
        Assert.Same(music, Music.I);
        Assert.Contains("ROUND 0/20", Example.ScreenText());
        Example.Press(KeyCode.Escape);
        Assert.True(Engine.quit);
    }

    [Fact]
    public void StoryMessages_SlideUpTypeOutAndSlideDown()
    {
        var panel = (RectTransform)Find("Message").transform;
        var label = Text.I.textMeshPro;
        // Space then one more frame: the text is still empty and the panel has barely left -600.
        Example.Press(KeyCode.Space, 2 / 60.0);
        Assert.Equal("", label.text);
        Assert.InRange(panel.anchoredPosition.y, -600, -597);
        Example.Run(1);
        Assert.InRange(panel.anchoredPosition.y, -500, -400);
        const string first = "Sweet, the Time Watch is finally mine. Like stealing candy from a dead scientist. Now to test it.";
        // Each frame adds at most one character, and a frame that adds one has the typing sound
        // playing.
        for (int frame = 0; frame < 600 && label.text != first; frame++)
        {
            var before = label.text;
            Engine.Frame();
            Assert.StartsWith(before, label.text);
            Assert.InRange(label.text.Length, before.Length, before.Length + 1);
            if (label.text.Length > before.Length) Assert.True(Text.I.typingAudio.isPlaying);
        }
        Assert.Equal(new Vector2(0, -400), panel.anchoredPosition);
        Assert.Equal(first, label.text);
        Example.Run(4);
        Assert.Equal(-600, panel.anchoredPosition.y);

        Play(KeyCode.UpArrow, 10);
        Example.Run(2);
        // Each later placement shows the next story message, checked by its opening words.
        foreach (var start in new[] { "Nailed it!", "Shit, the watch", "Did I just" })
        {
            Example.Press(KeyCode.Space);
            Example.Run(4);
            Assert.StartsWith(start, label.text);
            Play(KeyCode.DownArrow, 10);
            Example.Run(2);
        }

        // A Show partway through a message clears the text and starts the panel again from the
        // bottom, then types only "Two.".
        Text.I.Show("One.");
        Example.Run(0.5);
        Text.I.Show("Two.");
        Assert.Equal("", label.text);
        Assert.InRange(panel.anchoredPosition.y, -600, -597);
        Example.Run(3);
        Assert.Equal("Two.", label.text);
    }

    [Fact]
    public void Hud_FollowsTheRoundsAndTheMovesLeft()
    {
        Assert.False(TimeManager.i.tut1.activeSelf || TimeManager.i.tut2.activeSelf);
        Place(-1, -1);
        Assert.True(TimeManager.i.tut1.activeSelf);
        Play(KeyCode.UpArrow, 3);
        var lit = Engine.Objects.Where(o => o.GetComponent<UIBattery>() != null).Select(o => o.GetComponent<UnityEngine.UI.Image>().sprite.name == "battery on");
        // Batteries go dark from the end: after three moves the first seven of the ten, in
        // creation order, are still lit.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => i < 7), lit);
        Play(KeyCode.UpArrow, 7);
        Example.Run(3);
        Round(0, -1);
        Assert.False(TimeManager.i.tut1.activeSelf || TimeManager.i.tut2.activeSelf);
        Assert.Contains("ROUND 2/20", Example.ScreenText());
        Place(1, -1);
        Assert.True(TimeManager.i.tut2.activeSelf);
    }

    [Fact]
    public void Background_TintsDriftsAndFillsTheCameraView()
    {
        var background = Find("Background");
        var material = background.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Contains(material.color with { a = 1 }, new[] { Color.red, Color.blue, Color.yellow });
        Assert.Equal(0.5f, material.color.a);
        var offset = material.mainTextureOffset;
        Example.Run(1);
        var drift = material.mainTextureOffset - offset;
        Assert.NotEqual(Vector2.zero, drift);
        Assert.True(Mathf.Abs(drift.x) <= 0.05f && Mathf.Abs(drift.y) <= 0.05f);
        var camera = Camera.main;
        Assert.True(Vector3.Distance(camera.transform.position + new Vector3(0, 0, 10), background.transform.position) < 0.01f);
        // The expected scale is the camera's width at a 1920/1080 aspect by its height: for size
        // 3, that is 5.33 by 3.
        var fill = new Vector3(camera.orthographicSize * 1920 / 1080, 1, camera.orthographicSize);
        Assert.True(Vector3.Distance(fill, background.transform.localScale) < 0.01f);
    }

    [Fact]
    public void Walls_ShowOnePieceOnEachTileWithNothingAbove()
    {
        Round(0, 0);
        Round(0, 0);
        Assert.Equal(11, Tiles.Count);
        foreach (var tile in Engine.Objects.Where(o => o.GetComponent<Tile>() != null))
        {
            Vector2 at = tile.transform.position;
            bool left = Tiles.Contains(at + Vector2.left), right = Tiles.Contains(at + Vector2.right);
            // A tile with a right neighbour only shows "wallleft", and one with no neighbour on
            // either side shows "wallSeparate".
            var piece = !left && !right ? "wallSeparate" : !left ? "wallleft" : !right ? "wallRight" : "wall";
            var shown = tile.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.gameObject.name);
            Assert.Equal(Tiles.Contains(at + Vector2.up) ? new string[0] : new[] { piece }, shown);
        }
    }

    [Fact]
    public void CharacterLook_ClonesTintedAndNumberedDeadFramesOnce()
    {
        var first = Round(-1, 0);
        Round(0, -1);
        Place(1, 0);
        var tint = new Color(0.5f, 1, 1, 0.8f);
        var looks = Characters.Select(c => (c.GetComponent<SpriteRenderer>().color, c.numberText.text, c.GetComponent<SpriteRenderer>().sortingOrder, c.numberText.sortingOrder));
        // Sorting orders step by two per number: character n draws at 50+2n and its number at
        // 51+2n, so the third is at 56 and 57.
        Assert.Equal(new[] { (tint, "1", 52, 53), (tint, "2", 54, 55), (Color.white, "", 56, 57) }, looks);

        var sprite = first.GetComponent<SpriteRenderer>();
        var frames = new List<string> { sprite.sprite.name };
        Engine.Press(KeyCode.LeftArrow);
        for (int frame = 0; frame < 60; frame++, Engine.Frame())
            if (frames.Last() != sprite.sprite.name) frames.Add(sprite.sprite.name);
        // The death frames blink once through "dead1" and then settle on "dead2".
        Assert.Equal(new[] { "character", "dead1", "character", "dead1", "dead2" }, frames);
        Play(KeyCode.DownArrow, 9);
        Example.Run(3);
        Assert.Equal("character", sprite.sprite.name);
    }

    [Fact]
    public void Camera_EasesToFitTheArenaAsItGrows()
    {
        (float size, Vector3 position) Fit()
        {
            float minX = Tiles.Min(t => t.x), maxX = Tiles.Max(t => t.x), minY = Tiles.Min(t => t.y), maxY = Tiles.Max(t => t.y);
            // Size is the larger of the width's fit and the height's fit. For x and y both from -1
            // to 1 that is max(2/3.3+2, 1+2) = 3. The camera sits 0.8 above the arena's centre.
            return (Mathf.Max((Mathf.Abs(minX) + Mathf.Abs(maxX)) / 3.3f + 2f, (Mathf.Abs(minY) + Mathf.Abs(maxY)) / 2f + 2f),
                new Vector3((maxX + minX) / 2f, (maxY + minY) / 2f + 0.8f, -10));
        }
        // Just after boot the camera is still easing down, between 0.01 and 0.1 above its fit.
        Assert.InRange(Camera.main.orthographicSize - Fit().size, 0.01f, 0.1f);
        Example.Run(2);
        Assert.Equal(Fit().size, Camera.main.orthographicSize, 3);
        Round(0, 0);
        Round(0, 0);
        Example.Run(2);
        Assert.Equal(Fit().size, Camera.main.orthographicSize, 3);
        Assert.True(Vector3.Distance(Fit().position, Camera.main.transform.position) < 0.001f);
    }

    [Fact]
    public void Shots_ComeBeforeMovesAndDeathsAfterEveryShot()
    {
        Round(0, 1);
        Round(0, 1);
        Round(-1, 1);
        Place(1, 1);
        Example.Press(KeyCode.LeftArrow);
        // Both clones standing at (0,1) die from the one shot.
        Assert.Equal(new[] { true, true, false, false }, Characters.Select(c => c.CurrentState.dead));
        Play(KeyCode.DownArrow, 9);
        Example.Run(3);

        // The clone's replayed shot comes before the new character's step out of its way.
        var fifth = Place(0, 1);
        Example.Press(KeyCode.S);
        // The fifth dies on its own tile before it can take its step.
        Assert.Equal((true, new Vector3(0, 1, 0)), (fifth.CurrentState.dead, fifth.CurrentState.position));
        Example.Run(3);
        Assert.Equal(2, TimeManager.i.health);

        // Hit by the new character, the clone still fires its shot of that tick.
        Place(1, -1);
        Example.Press(KeyCode.UpArrow);
        Assert.Equal(new[] { true, true, false, true, false }, Characters.Select(c => c.CurrentState.dead));
    }
}
