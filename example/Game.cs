// The host's part, which Unity and the scene would do: builds the scene in code from the game's
// scripts and the stand-ins in stubs/, then plays typed input through it frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the pieces Build wires together, so that Run can drive input through them and Report can
/// read their state back after each step.
/// </summary>
public class Game
{
    public GameConfig config;
    public UIManager ui;
    public CharacterMovement movement;
    public PlayerRef[] players;
    public Obstruct obstruct;
    public Teleporter teleporter;
    /// <summary>
    /// Set through Application.quitting, which Build hooks; once it is true, Run stops playing the
    /// rest of its frames and the reading loop in Program ends.
    /// </summary>
    public bool quit;

    public static Game Build()
    {
        // Clear comes first so that a second Build starts from an empty scene with time at zero,
        // instead of adding to the old objects.
        Engine.Clear();
        ReInput.players.Setup(2);
        var game = new Game();
        Application.quitting += () => game.quit = true;

        // In the Engine shown, AddComponent on an object already in the scene runs Awake at once,
        // before any field assigned after it here; Start waits for the first Engine.Frame, by
        // which point every field below is filled in.
        game.config = Make("GameConfig").AddComponent<GameConfig>();
        var colors = new[] { new Color(1f, 0.9f, 0.6f), new Color(0.5f, 0.5f, 0.6f), new Color(0.2f, 0.1f, 0.3f) };
        // colors is indexed by the layer's offset from LAYER_INDEX_LIGHT, so this loop reads past
        // the array if more than three layers lie from LIGHT to DARK. Each entry stores a mask
        // bit, not an index: layer 8 would give 1 << 8 = 256.
        for (int layer = GameConfig.LAYER_INDEX_LIGHT; layer <= GameConfig.LAYER_INDEX_DARK; layer++)
            game.config.mapLayerColors.Add(new MapLayerColor { layer = 1 << layer, color = colors[layer - GameConfig.LAYER_INDEX_LIGHT] });

        var ui = Make("UIManager");
        game.ui = ui.AddComponent<UIManager>();
        for (int layer = GameConfig.LAYER_INDEX_LIGHT; layer <= GameConfig.LAYER_INDEX_DARK; layer++)
            game.ui.layerTips.Add(new UILayerTips { layerImage = Make(LayerMask.LayerToName(layer) + "Tip", ui.transform).AddComponent<Image>(), layerIndex = layer });
        var panel = Make("PausePanel", ui.transform);
        // Kept inactive so that GameObject.Find, which finds only active objects, cannot reach
        // "Exit" until the panel is shown; before that, "click:Exit" does nothing.
        panel.SetActive(false);
        game.ui.pauseInterface = panel.transform;
        Make("Exit", panel.transform).AddComponent<Button>().onClick.AddListener(game.ui.ExitGame);
        var result = Make("Result", ui.transform);
        // Report prints resultText only while this object is active.
        result.SetActive(false);
        game.ui.resultText = result.AddComponent<TMP_Text>();
        game.ui.player_0_HealthRoot = Make("Hearts0", ui.transform).transform;
        game.ui.player_1_HealthRoot = Make("Hearts1", ui.transform).transform;
        // Three hearts per player; HeartsShown counts the ones whose sprite is hasHeartSpite.
        for (int i = 0; i < 3; i++)
        {
            Make("Heart", game.ui.player_0_HealthRoot).AddComponent<Image>();
            Make("Heart", game.ui.player_1_HealthRoot).AddComponent<Image>();
        }
        // HeartsShown compares sprites by reference, so a heart counts as full only when it holds
        // this very Sprite object.
        game.ui.hasHeartSpite = new Sprite { name = "HeartFull" };
        game.ui.noHeartSpite = new Sprite { name = "HeartEmpty" };
        game.ui.pause = Make("Pause", ui.transform).AddComponent<Button>();
        game.ui.pause.onClick.AddListener(game.ui.PauseEvent);

        // A floor from -9 to 9 between two walls, and a ledge from 4 to the right wall at height 2.
        Solid("Ground", 0f, -0.5f, 18f, 1f, GameConfig.LAYER_INDEX_GROUND);
        Solid("Ledge", 6.5f, 1.75f, 5f, 0.5f, GameConfig.LAYER_INDEX_GROUND);
        // Each wall is 1 wide and centered at x ±9.5, so its inner face is at ±9, and it spans y
        // from 2.5 - 3 = -0.5 to 5.5.
        Solid("WallLeft", -9.5f, 2.5f, 1f, 6f, LayerMask.NameToLayer("Wall"));
        Solid("WallRight", 9.5f, 2.5f, 1f, 6f, LayerMask.NameToLayer("Wall"));

        // Players start at y 0.5 with a body 1 high, so their bottoms sit on the ground's top at
        // -0.5 + 0.5 = 0.
        game.players = new[] { Player("Player0", -3f), Player("Player1", 3f) };

        // The 0.5 box centered at y 2.25 has its bottom at 2.0, resting on the ledge top; with no
        // Rigidbody2D, the physics step never moves it by gravity, and bodies are pushed out of it
        // as out of the walls unless excludeLayers says otherwise.
        var obstruct = Make("Obstruct", null, 6f, 2.25f, GameConfig.LAYER_INDEX_MIDDLE);
        obstruct.tag = "Obstruct";
        obstruct.AddComponent<SpriteRenderer>();
        game.obstruct = obstruct.AddComponent<Obstruct>();
        game.obstruct.velocity = 1f;
        game.obstruct.m_colliderOnSameLayer = Box(obstruct, 0.5f, 0.5f);

        var teleporter = Make("Teleporter", null, -7f, 0.5f);
        // The trigger spans x -7.5 to -6.5 and y 0 to 1, so it reaches down to the floor where
        // players walk.
        Box(teleporter, 1f, 1f).isTrigger = true;
        game.teleporter = teleporter.AddComponent<Teleporter>();
        game.teleporter.idleAnimation = teleporter.AddComponent<Animation>();
        // The target at (7, 3) lies above the ledge, whose top is at 2.
        game.teleporter.targetPosition = Make("TeleportTarget", null, 7f, 3f).transform;

        // Prefab takes the template out of the scene, so the AddComponent calls below run no Awake
        // on it, and FindObjectsOfType, Report and physics never see it; each Instantiate copy
        // joins the scene and gets its own Awake.
        var bullet = Engine.Prefab(new GameObject("Bullet"));
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0f;
        // The sprite field points at the template's SpriteRenderer; Instantiate remaps it to each
        // clone's own renderer.
        bullet.AddComponent<BulletController>().sprite = bullet.AddComponent<SpriteRenderer>();

        // Made last because its fields point at the players and the bullet template; its Awake
        // still runs before those fields are assigned.
        game.movement = Make("CharacterMovement").AddComponent<CharacterMovement>();
        game.movement.player_0 = game.players[0].gameObject;
        game.movement.player_1 = game.players[1].gameObject;
        game.movement.UIManager = ui.transform;
        game.movement.groundedPM = new PhysicsMaterial2D { name = "Grounded" };
        game.movement.unGroundedPM = new PhysicsMaterial2D { name = "UnGrounded" };
        game.movement.bulletPrefab = bullet;
        // Child 0 is the FirePoint that Player makes, the only child a player is given.
        game.movement.firePoint_0 = game.players[0].transform.GetChild(0);
        game.movement.firePoint_1 = game.players[1].transform.GetChild(0);
        return game;
    }

    /// <summary>
    /// The position is local to parent, which with no parent is the world position; the parent is
    /// set first so that the value is read relative to it.
    /// </summary>
    private static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, int layer = 0)
    {
        var obj = new GameObject(name) { layer = layer };
        obj.transform.parent = parent;
        obj.transform.localPosition = new Vector3(x, y);
        return obj;
    }

    private static BoxCollider2D Box(GameObject obj, float width, float height)
    {
        var box = obj.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    /// <summary>
    /// Having no Rigidbody2D, this is static ground that the physics step pushes bodies out of.
    /// </summary>
    private static void Solid(string name, float x, float y, float width, float height, int layer) =>
        Box(Make(name, null, x, y, layer), width, height);

    private static PlayerRef Player(string name, float x)
    {
        var obj = Make(name, null, x, 0.5f, GameConfig.LAYER_INDEX_LIGHT);
        obj.tag = "Player";
        obj.AddComponent<Rigidbody2D>();
        var body = obj.AddComponent<CapsuleCollider2D>();
        body.size = new Vector2(0.5f, 1f);
        // The feet box is 0.1 high, and offset -0.45 places it from -0.5 to -0.4 relative to the
        // center, flush with the body's bottom; as a trigger, it is skipped when pushing out and
        // only takes part in trigger checks.
        var feet = Box(obj, 0.4f, 0.1f);
        feet.offset = new Vector2(0f, -0.45f);
        feet.isTrigger = true;
        var player = obj.AddComponent<PlayerRef>();
        player.spriteRenderers.Add(obj.AddComponent<SpriteRenderer>());
        player.groundCheckCollider = feet;
        player.sameLayerCollider = body;
        obj.AddComponent<PlayerHealth>();
        // Placed 0.6 right and 0.2 up; since the world position scales by the parent, flipping the
        // player's x scale to -1 puts it 0.6 to the left.
        var firePoint = Make("FirePoint", obj.transform, 0.6f, 0.2f);
        Make("Ready", firePoint.transform);
        return player;
    }

    // One typed line is one step: an optional count of frames (default 1), then what is held for
    // them: "0:Jump" (player 0 holds an action), "1:Move_Horizontal=-1" (an axis value), "Escape"
    // (a key), and once before the frames "click:Exit" (click the shown Button of that name) or
    // "menu:Player0:<item>" (run a component's context-menu item on that object).
    public void Run(string line)
    {
        // Example: "10 0:Jump 1:Move_Horizontal=-1" gives 10 frames, with player 0 holding Jump
        // and player 1's Move_Horizontal at -1 on all ten.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        int frames = 1;
        // Only a leading number counts; a count of 0 or below plays no frame, though click and
        // menu words still run.
        if (words.Count > 0 && int.TryParse(words[0], out int count))
        {
            frames = count;
            words.RemoveAt(0);
        }
        var held = new[] { new List<string>(), new List<string>() };
        var axes = new[] { new Dictionary<string, float>(), new Dictionary<string, float>() };
        var keys = new List<KeyCode>();
        foreach (var word in words)
        {
            // At most three parts, so any colons inside a menu item stay in parts[2].
            var parts = word.Split(':', 3);
            // click and menu run at once during parsing, in the order written and before any frame
            // of this step; click does nothing when the object is missing, inactive or has no
            // Button.
            if (parts[0] == "click")
                GameObject.Find(parts[1])?.GetComponent<Button>()?.onClick.Invoke();
            else if (parts[0] == "menu")
                RunMenuItem(GameObject.Find(parts[1]), parts[2]);
            else if (parts.Length == 1)
                keys.Add(Enum.Parse<KeyCode>(word));
            else
            {
                // Player numbers other than 0 and 1 index past held and axes and throw.
                int player = int.Parse(parts[0]);
                var axis = parts[1].Split('=');
                if (axis.Length == 2)
                    axes[player][axis[0]] = float.Parse(axis[1], CultureInfo.InvariantCulture);
                else
                    held[player].Add(parts[1]);
            }
        }
        // The same input is held on every frame of the step, and Input's down edge fires only on
        // the first of them, and not at all if the previous step ended holding the same key: "3
        // Escape" gives one GetKeyDown, and two "Escape" lines in a row give one as well.
        for (int frame = 0; frame < frames && !quit; frame++)
        {
            for (int player = 0; player < 2; player++)
                ReInput.players.GetPlayer(player).Hold(held[player], axes[player]);
            Input.Hold(keys);
            Engine.Frame();
        }
    }

    // What Unity's editor does with a component's context menu.
    private static void RunMenuItem(GameObject obj, string item)
    {
        // Every MonoBehaviour method marked with that item name is invoked with no arguments;
        // GetMethods returns only public methods, so a private one is not found.
        foreach (var behaviour in obj.GetComponents<MonoBehaviour>())
            foreach (var method in behaviour.GetType().GetMethods())
                if (method.GetCustomAttribute<ContextMenu>()?.menuItem == item)
                    method.Invoke(behaviour, null);
    }

    public int HeartsShown(int player)
    {
        var root = player == 0 ? ui.player_0_HealthRoot : ui.player_1_HealthRoot;
        // Two full hearts and one empty heart give 2.
        return Enumerable.Range(0, root.childCount).Count(i => root.GetChild(i).GetComponent<Image>().sprite == ui.hasHeartSpite);
    }

    public string Report()
    {
        var text = new StringBuilder();
        // Positions print with two decimals through Vector3's ToString.
        for (int i = 0; i < players.Length; i++)
        {
            var player = players[i];
            // A zero x scale counts as facing right.
            string facing = player.transform.localScale.x < 0f ? "left" : "right";
            text.AppendLine($"{player.gameObject.name} {LayerMask.LayerToName(player.gameObject.layer)} {player.transform.position} facing {facing} Health {player.Health} hearts {HeartsShown(i)}");
        }
        // FindObjectsOfType returns only active objects in the scene, so destroyed or inactive
        // ones and the bullet template are left out; obstructs are listed first, then bullets.
        foreach (var thing in UnityEngine.Object.FindObjectsOfType<Obstruct>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<BulletController>()))
            text.AppendLine($"{thing.gameObject.name} {LayerMask.LayerToName(thing.gameObject.layer)} {thing.transform.position}");
        if (ui.isPaused)
            text.AppendLine("paused");
        if (ui.resultText.gameObject.activeInHierarchy)
            text.AppendLine(ui.resultText.text);
        return text.ToString();
    }
}
