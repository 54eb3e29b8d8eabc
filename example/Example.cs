// Does the host's part for the game's scripts on the engine stand-in in stubs/: the scenes and prefabs
// that the editor would hold, the frame loop, the keys read from standard input, and the screen
// printed as text in place of drawing. Art is blank: each sprite carries only a name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Example
{
    /// <summary>
    /// Reads one word per line: a number runs that many seconds of frames and a key name presses
    /// that key. Anything else prints a notice and skips the echo and the reprint. The loop ends
    /// when the engine sets quit or input runs out.
    /// </summary>
    public static void Main()
    {
        Boot();
        Console.Write(ScreenText());
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            var word = line.Trim();
            // Numbers are tried first and with the invariant culture, so "1.5" always runs 90
            // frames and a digit never reaches the key parse. IsDefined rejects parsed values that
            // are not a declared key, such as combined names.
            if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Run(seconds);
            else if (Enum.TryParse<KeyCode>(word, out var key) && key != KeyCode.None && Enum.IsDefined(key)) Press(key);
            else
            {
                Console.WriteLine($"not a key or a number: {word}");
                continue;
            }
            Console.WriteLine($"> {word}");
            Console.Write(ScreenText());
        }
    }

    /// <summary>A fresh boot: makes the prefabs, registers the scenes, loads "boot" and runs one second.</summary>
    public static void Boot()
    {
        // Reset comes first, so a second call, such as each test's, builds everything anew.
        Engine.Reset();
        // Both sounds are prefabs holding only an AudioSource: the move sound goes to the
        // character and the laser sound goes to the level's TimeManager.
        var moveSound = Engine.Prefab(new GameObject("MoveSound", typeof(AudioSource)));
        var laserSound = Engine.Prefab(new GameObject("LaserSound", typeof(AudioSource)));

        var laser = new GameObject("Laser", typeof(SpriteRenderer), typeof(Laser));
        laser.GetComponent<SpriteRenderer>().sprite = Art("laser");
        laser.GetComponent<SpriteRenderer>().size = new Vector2(1, 0.25f);

        var tile = new GameObject("Tile", typeof(SpriteRenderer), typeof(Tile));
        tile.GetComponent<SpriteRenderer>().sprite = Art("tile");
        // The four wall pieces are children of the tile, and Tile gets them through these fields;
        // the wall test expects at most one of them active.
        var walls = tile.GetComponent<Tile>();
        walls.wall = Piece("wall", tile);
        walls.wallleft = Piece("wallleft", tile);
        walls.wallRight = Piece("wallRight", tile);
        walls.wallSeparate = Piece("wallSeparate", tile);

        // The "Character" tag is what the tests' FindGameObjectsWithTag lookup depends on.
        var character = new GameObject("Character", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CharacterActionManager), typeof(PlayerInput)) { tag = "Character" };
        var manager = character.GetComponent<CharacterActionManager>();
        manager.notDeadSpriteGun = Art("gun");
        // The chained assignment gives the renderer its starting sprite, the same Sprite object as
        // the no-gun look.
        manager.notDeadSpriteWithoutGun = character.GetComponent<SpriteRenderer>().sprite = Art("character");
        manager.deadSprite1 = Art("dead1");
        manager.deadSprite2 = Art("dead2");
        manager.moveSoundPrefab = moveSound;
        manager.laser = Engine.Prefab(laser);
        // This is a world-space TextMeshPro under the character, unlike the canvas labels, which
        // are TextMeshProUGUI.
        manager.numberText = Child(new GameObject("Number", typeof(TextMeshPro)), character).GetComponent<TextMeshPro>();
        character.GetComponent<PlayerInput>().manager = manager;

        var cursor = new GameObject("Cursor", typeof(SpriteRenderer), typeof(CharacterSpawner));
        cursor.GetComponent<SpriteRenderer>().sprite = Art("cursor");
        // The cursor prefab carries the character prefab, so the level needs to create only the
        // cursor.
        cursor.GetComponent<CharacterSpawner>().character = Engine.Prefab(character);
        Engine.Prefab(tile);
        Engine.Prefab(cursor);

        // Scenes are builders keyed by name. "boot" holds only the music, and the first test finds
        // "level" active after this boot's one second.
        Engine.scenes["boot"] = () =>
        {
            var music = new GameObject("Music", typeof(AudioSource), typeof(Music));
            music.GetComponent<Music>().audioSource = music.GetComponent<AudioSource>();
        };
        // The lambda captures the prefabs, so each load of "level" builds fresh objects from the
        // same ones.
        Engine.scenes["level"] = () => Level(tile, cursor, laserSound);
        SceneManager.LoadScene("boot");
        // One second is 60 frames, as Run counts them.
        Run(1);
    }

    /// <summary>The scene "level", in the order its objects start.</summary>
    static void Level(GameObject tile, GameObject cursor, GameObject laserSound)
    {
        // The MainCamera tag is what Camera.main finds. The tests expect the background 10 units
        // in front of this camera.
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);

        var background = new GameObject("Background", typeof(MeshRenderer), typeof(Offset));
        background.GetComponent<MeshRenderer>().sharedMaterial = new Material { color = new Color(1, 1, 1, 0.5f) };
        background.GetComponent<Offset>().meshRenderer = background.GetComponent<MeshRenderer>();

        // The tile list starts empty here, yet the first test counts ten tiles after boot.
        var level = new GameObject("LevelManager", typeof(LevelManager)).GetComponent<LevelManager>();
        level.tilePrefab = tile;
        level.tiles = new List<Vector2>();

        var time = new GameObject("TimeManager", typeof(TimeManager)).GetComponent<TimeManager>();
        time.playerSpawner = cursor;
        time.laserSoundPrefab = laserSound;
        // An overlay canvas: the UI's positions are screen pixels, its centre the screen's centre.
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        // These texts are placeholders: the screen the tests read shows rewritten ones such as
        // "ROUND 0/20".
        time.winconditiontext = Label("Round", "Round", 0, 500, canvas);
        time.gameover = Label("Game over", "Game over", 0, 0, canvas);
        time.congratulationstext = Label("Congratulations", "Congratulations", 0, 0, canvas);
        // Only the GameObjects are kept, because the tutorials are shown by toggling their active
        // state.
        time.tut1 = Label("Tutorial 1", "Tutorial 1", 0, -300, canvas).gameObject;
        time.tut2 = Label("Tutorial 2", "Tutorial 2", 0, -300, canvas).gameObject;

        var panel = Child(new GameObject("Message", typeof(RectTransform), typeof(AudioSource), typeof(Text)), canvas);
        var message = panel.GetComponent<Text>();
        message.rectTransform = (RectTransform)panel.transform;
        // The tests see this panel at rest near -600 and sliding up to -400 while a message shows.
        message.rectTransform.anchoredPosition = new Vector2(0, -400);
        message.rectTransform.sizeDelta = new Vector2(1600, 200);
        message.typingAudio = panel.GetComponent<AudioSource>();
        message.textMeshPro = Label("Text", "Message", 0, 0, panel);
        // The Skip label is placed relative to the panel, 700 right and 50 down.
        message.textMeshProSkip = Label("Skip", "Skip", 700, -50, panel);

        var batteries = Child(new GameObject("Batteries", typeof(RectTransform)), canvas);
        batteries.transform.localPosition = new Vector3(-900, 500, 0);
        Sprite on = Art("battery on"), off = Art("battery off");
        // There are ten batteries 40 pixels apart, from -900 to -540 across. Tests expect all lit
        // at the start and one fewer after each move.
        for (int i = 0; i < 10; i++)
        {
            var battery = Child(new GameObject($"Battery {i}", typeof(RectTransform), typeof(Image), typeof(UIBattery)), batteries).GetComponent<UIBattery>();
            battery.transform.localPosition = new Vector3(40 * i, 0, 0);
            battery.on = on;
            battery.off = off;
            battery.image = battery.GetComponent<Image>();
        }

        // Clocks for health 1 to 3 sit at x 700, 800 and 900. Each records which health it stands
        // for.
        for (int health = 1; health <= 3; health++)
        {
            var clock = Child(new GameObject($"Clock {health}", typeof(RectTransform), typeof(Image), typeof(UIClock)), canvas).GetComponent<UIClock>();
            clock.transform.localPosition = new Vector3(600 + 100 * health, 500, 0);
            clock.image = clock.GetComponent<Image>();
            clock.image.sprite = Art("clock");
            clock.health = health;
        }

        // The copy is named "Cursor(Clone)", and the tests find it under that name.
        Object.Instantiate(cursor);
    }

    static Sprite Art(string name) => new() { name = name };

    /// <summary>
    /// SetParent is called before any caller sets localPosition, so the offsets Label and the loops
    /// give are from the parent.
    /// </summary>
    static GameObject Child(GameObject child, GameObject parent)
    {
        child.transform.SetParent(parent.transform);
        return child;
    }

    static GameObject Piece(string name, GameObject tile)
    {
        var piece = Child(new GameObject(name, typeof(SpriteRenderer)), tile);
        piece.GetComponent<SpriteRenderer>().sprite = Art(name);
        return piece;
    }

    static TextMeshProUGUI Label(string name, string text, float x, float y, GameObject parent)
    {
        var label = Child(new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI)), parent);
        label.transform.localPosition = new Vector3(x, y, 0);
        label.GetComponent<TextMeshProUGUI>().text = text;
        return label.GetComponent<TextMeshProUGUI>();
    }

    public static void Run(double seconds)
    {
        // The loop runs Round(seconds × 60) frames: 0.1 s gives 6 frames and zero or negative
        // gives none. Quit is checked every frame, so it stops a run partway through.
        for (int i = 0; i < Math.Round(seconds * 60) && !Engine.quit; i++) Engine.Frame();
    }

    /// <summary>Presses the key for one frame, then runs on to the end of the given time.</summary>
    public static void Press(KeyCode key, double seconds = 1)
    {
        Engine.Press(key);
        // Engine.Press takes up the first frame, so the default adds 59 frames to make one second,
        // and 2/60.0 adds one.
        Run(seconds - 1 / 60.0);
    }

    /// <summary>A line for each active object that shows something, children indented under their parent.</summary>
    public static string ScreenText() => string.Concat(Engine.Objects.Where(o => o.transform.parent == null).Select(o => Lines(o, "")));

    static string Lines(GameObject o, string indent)
    {
        // An inactive object hides its whole subtree.
        if (!o.activeInHierarchy) return "";
        // Children are built first, so a parent with nothing of its own still prints when a
        // descendant does.
        var children = string.Concat(o.transform.Cast<Transform>().Select(t => Lines(t.gameObject, indent + "  ")));
        var shows = new List<string>();
        if (o.GetComponent<SpriteRenderer>() is { } sprite)
        {
            shows.Add("sprite " + sprite.sprite?.name);
            if (sprite.flipX) shows.Add("flipped");
            if (sprite.color != Color.white) shows.Add("color " + Rgba(sprite.color));
            shows.Add("order " + sprite.sortingOrder);
            // Size prints only when set, as on the laser's 1×0.25.
            if (sprite.size != Vector2.zero) shows.Add(F("size {0:0.00}x{1:0.00}", sprite.size.x, sprite.size.y));
        }
        if (o.GetComponent<TextMeshPro>() is { } label) shows.Add($"text \"{label.text}\", order {label.sortingOrder}");
        // A disabled label prints nothing.
        if (o.GetComponent<TextMeshProUGUI>() is { enabled: true } ui) shows.Add($"text \"{ui.text}\"");
        if (o.GetComponent<Image>() is { } image) shows.Add("image " + image.sprite?.name);
        if (o.GetComponent<MeshRenderer>() is { enabled: true } mesh)
            shows.Add($"color {Rgba(mesh.sharedMaterial.color)}, offset " + F("{0:0.00} {1:0.00}", mesh.sharedMaterial.mainTextureOffset.x, mesh.sharedMaterial.mainTextureOffset.y));
        if (o.GetComponent<Camera>() is { } camera) shows.Add(F("size {0:0.00}", camera.orthographicSize));
        // Pitch prints only when it is not 1, as when the music plays at -2.
        if (o.GetComponent<AudioSource>() is { } audio && audio.pitch != 1) shows.Add(F("pitch {0:0.00}", audio.pitch));
        if (shows.Count == 0 && children == "") return "";
        var at = o.transform.position;
        // A line looks like "  Skip (700.00, -450.00): text "Skip"", with an indent of two spaces
        // per level.
        return F("{0}{1} ({2:0.00}, {3:0.00})", indent, o.name, at.x, at.y) + (shows.Count > 0 ? ": " + string.Join(", ", shows) : "") + "\n" + children;
    }

    /// <summary>
    /// "0.##" drops trailing zeros, so 0.5 prints as "0.5" and 1 as "1".
    /// </summary>
    static string Rgba(Color c) => F("{0:0.##} {1:0.##} {2:0.##} {3:0.##}", c.r, c.g, c.b, c.a);
    /// <summary>
    /// The invariant culture keeps "." as the decimal point on every machine.
    /// </summary>
    static string F(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
}
