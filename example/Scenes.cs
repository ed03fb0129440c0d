// The host's part of the game: builds scene 0, the level scenes 1 to 5, the prefabs and the
// "LoadingCanvas" resource in code, as the engine's scene and prefab files would hold them. No art:
// sprites, textures and materials are blank.
using System;
using System.Collections.Generic;
using System.Linq;
using Tabtale;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Layer 2 is Unity's built-in Ignore Raycast layer. 8 and 9 are user layers, named here as the
    /// code uses them.
    /// </summary>
    private const int PinsLayer = 8, WinCheckLayer = 9, IgnoreRaycastLayer = 2;

    /// <summary>
    /// Each level scene's ropes: the circle their pins stand on (centre x, y and radius), the angle of
    /// the anchor, the step to each next pin (the last one is the dock) and the number of pins.
    /// </summary>
    public static readonly float[][][] Levels =
    {
        new[] { new[] { 0f, 0f, 1.8f, -90f, 30f, 4f } },
        new[] { new[] { 0f, 0f, 1.8f, -60f, -30f, 5f } },
        new[] { new[] { 0f, 1.9f, 1.2f, -90f, 30f, 4f }, new[] { 0f, -2.1f, 1.2f, 90f, 30f, 4f } },
        new[] { new[] { 0f, 0f, 1.8f, -90f, 30f, 6f } },
        new[] { new[] { 0f, 0f, 1.8f, 180f, 30f, 5f } },
    };

    /// <summary>
    /// The prefabs are built through Host.Prefab first, and the objects it returns are captured by
    /// scene 0's builder. Levels then fills scenes 1 to Levels.Length, which is 5.
    /// </summary>
    public static void Register()
    {
        Host.RegisterResource("LoadingCanvas", Host.Prefab(() =>
        {
            var canvas = Ui("LoadingCanvas", null).AddComponent<LoadingCanvas>();
            canvas.root = Ui("Root", canvas.transform);
            // The loading root starts hidden.
            canvas.root.SetActive(false);
            return canvas.gameObject;
        }));
        var levelButton = Host.Prefab(LevelButton);
        var requirements = Host.Prefab(() =>
        {
            var header = Ui("Requirements", null);
            Host.Set(header.AddComponent<RequirementsUpdater>(), "m_requirementsText", Ui("Text", header.transform, typeof(Text)).GetComponent<Text>(),
                "m_lock", Ui("Lock", header.transform));
            return header;
        });
        var pinModel = Host.Prefab(() =>
        {
            var model = Obj("PinModel", null);
            var material = new Material { name = "Pin", color = new Color(0.6f, 0.6f, 0.6f) };
            Obj("Mesh", model.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = material;
            return model;
        });
        var pinGlow = Host.Prefab(() => Obj("PinGlow", null, typeof(SpriteRenderer)));
        Host.RegisterScene(0, () => RootScene(levelButton, requirements, pinModel, pinGlow));
        for (int i = 1; i <= Levels.Length; i++)
        {
            // The copy matters: C# shares one for-loop variable across all iterations. Without it,
            // every builder would see 6 once the loop ends, and Levels[5] would throw.
            int scene = i;
            Host.RegisterScene(scene, () => Level(scene));
        }
    }

    private static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        // SetParent with false keeps local values, so a child starts at its parent's origin.
        // Builders that need a world position, such as Pin and Rope, set it after parenting.
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        // RectTransform is put first in the component list, so the UI components that follow are
        // added to an object that already has it.
        return Obj(name, parent, components.Prepend(typeof(RectTransform)).ToArray());
    }

    private static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static GameObject LevelButton()
    {
        var root = Ui("LevelButton", null);
        // Host.Set takes pairs of field name and value, because ButtonBehaviour's slot fields are
        // private and serialized.
        Host.Set(root.AddComponent<ButtonBehaviour>(), "m_first", Slot("Slot1", root.transform), "m_second", Slot("Slot2", root.transform));
        return root;
    }

    private static ButtonBehaviour.LevelSlot Slot(string name, Transform parent)
    {
        var button = Ui(name, parent, typeof(Image), typeof(Button));
        var slot = new ButtonBehaviour.LevelSlot
        {
            button = button.GetComponent<Button>(),
            illustration = Ui("Illustration", button.transform, typeof(Image)).GetComponent<Image>(),
            number = Ui("Number", button.transform, typeof(Text)).GetComponent<Text>(),
            completedMark = Ui("Completed", button.transform)
        };
        // The completed mark stays hidden until ButtonBehaviour.UpdateSlot shows it for a finished
        // level.
        slot.completedMark.SetActive(false);
        return slot;
    }

    private static void RootScene(GameObject levelButton, GameObject requirements, GameObject pinModel, GameObject pinGlow)
    {
        var camera = Obj("Main Camera", null, typeof(Camera));
        // The MainCamera tag is what lets Camera.main, used by Commands, find this camera.
        camera.tag = "MainCamera";
        // Sitting at z = -10, the camera looks at the z = 0 plane, where the levels are built.
        camera.transform.position = new Vector3(0, 0, -10);

        var manager = Obj("GameManager", null).AddComponent<GameManager>();
        manager.eventSystem = Obj("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();
        // Host.Set returns the object it filled, so the skin asset can be assigned in the same
        // statement.
        manager.stringSkins = Host.Set(ScriptableObject.CreateInstance<MaterialSkin>(), "m_skins", new[]
        {
            new MaterialSkin.SkinData { material = new Material { name = "String Red" }, skinColor = Color.red },
            new MaterialSkin.SkinData { material = new Material { name = "String Green" }, skinColor = Color.green },
        });
        manager.boardSkins = Host.Set(ScriptableObject.CreateInstance<MaterialSkin>(), "m_skins", new[]
        {
            new MaterialSkin.SkinData { material = new Material { name = "Board Wood" }, background = new Sprite { name = "Wood" },
                topShadow = new Color(0.3f, 0.2f, 0.1f), shadowColor = new Color(0.2f, 0.1f, 0.05f), floorGlow = Color.yellow },
            new MaterialSkin.SkinData { material = new Material { name = "Board Stone" }, background = new Sprite { name = "Stone" },
                topShadow = new Color(0.3f, 0.3f, 0.3f), shadowColor = new Color(0.1f, 0.1f, 0.1f), floorGlow = Color.white },
        });
        manager.pinSkins = Host.Set(ScriptableObject.CreateInstance<PrefabSkin>(), "m_skins", new[]
        {
            new PrefabSkin.SkinData { prefab = pinModel, activatePrefab = pinGlow, color = Color.white },
        });
        manager.levelsConfig = ScriptableObject.CreateInstance<LevelData>();
        // The first group needs no completed levels and has three free levels. The second needs
        // three and has one level behind a rewarded video. By ButtonBehaviour's numbering these
        // four are scenes 2 to 5, so scene 1, the one with the tutorial demo, is not in the grid.
        manager.levelsConfig.AllGroups = new LevelData.GroupDataWrapper { Group(0, false, false, false), Group(3, true) };

        manager.uiRoot = Ui("UI", null);
        manager.mainMenuCanvas = Ui("MainMenu", manager.uiRoot.transform);
        // The main menu starts hidden.
        manager.mainMenuCanvas.SetActive(false);
        var grid = Ui("Grid", manager.mainMenuCanvas.transform).AddComponent<GridManager>();
        var scroll = Ui("Scroll", grid.transform, typeof(ScrollRect), typeof(ScrollRectEnsureVisible)).GetComponent<ScrollRect>();
        scroll.content = (RectTransform)Ui("Content", scroll.transform).transform;
        Host.Set(grid, "m_levelPrefab", levelButton.GetComponent<ButtonBehaviour>(), "m_requirementsPrefab", requirements.GetComponent<RequirementsUpdater>(),
            "m_gridContent", scroll.content);
        // The outer DebugToggle carries DebugToggleLevels but no Button, and Tree yields it before
        // its child of the same name. So "click DebugToggle" finds nothing to click, while "click
        // DebugToggle 2" reaches the child's Button.
        var toggle = Ui("DebugToggle", manager.mainMenuCanvas.transform, typeof(DebugToggleLevels));
        Button("DebugToggle", toggle.transform, toggle.GetComponent<DebugToggleLevels>().ToggleLevels);
        Ui("RestorePurchases", manager.mainMenuCanvas.transform, typeof(Button), typeof(RestorePurchasesButton));
        Button("Quit", manager.mainMenuCanvas.transform, manager.ShowQuitPopUp);

        var popups = Ui("Popups", null);
        var rateUs = Ui("RateUsPopup", popups.transform).AddComponent<RateUsPopup>();
        Button("Rate", rateUs.transform, rateUs.Rate);
        Button("Later", rateUs.transform, rateUs.Later);
        Button("Never", rateUs.transform, rateUs.Never);
        manager.RateUsPopup = rateUs.gameObject;
        manager.RateUsPopup.SetActive(false);
        manager.QuitPopUp = Ui("QuitPopUp", popups.transform);
        Button("Yes", manager.QuitPopUp.transform, Application.Quit);
        // No only hides the quit popup; Yes, above, calls Application.Quit.
        Button("No", manager.QuitPopUp.transform, () => manager.QuitPopUp.SetActive(false));
        // Both popups start hidden.
        manager.QuitPopUp.SetActive(false);

        // The debug overlay is its own root, apart from the UI tree.
        var overlay = Ui("Debug", null);
        Ui("FPS", overlay.transform, typeof(TextMeshProUGUI), typeof(FPSCounter));
        Ui("SpeedModifier", overlay.transform, typeof(TMP_InputField));
    }

    private static LevelData.GroupData Group(int requiredLevels, params bool[] requiresAd)
    {
        var levels = new LevelData.GroupData.LevelConfigWrapper();
        levels.AddRange(requiresAd.Select(ad => new LevelData.GroupData.LevelConfig { scene = new SceneField(), illustration = new Sprite(), requiresAd = ad }));
        return new LevelData.GroupData { requiredLevels = requiredLevels, AllLevels = levels };
    }

    private static Vector3 OnCircle(float[] rope, int step)
    {
        // The angle is in degrees: the start angle plus one increment per step. For the first spec
        // {0, 0, 1.8, -90, 30, 4}, step 0 lands at (0, -1.8) and step 1, at -60°, lands at about
        // (0.9, -1.56).
        double angle = (rope[3] + rope[4] * step) * Math.PI / 180;
        return new Vector3(rope[0] + rope[2] * (float)Math.Cos(angle), rope[1] + rope[2] * (float)Math.Sin(angle));
    }

    /// <summary>
    /// The winning route of each rope goes from its anchor round its pins to its dock; WinCheck boxes
    /// stand on every point of it and between every two. Each rope may reach 1.4 times the length of all
    /// the level's routes, which linked ropes share.
    /// </summary>
    private static void Level(int scene)
    {
        // Each spec gives its pin count plus one points: the anchor at step 0, then the pins.
        // Level 1 has five points, at -90, -60, -30, 0 and 30 degrees.
        var routes = Levels[scene - 1].Select(spec => Enumerable.Range(0, (int)spec[5] + 1).Select(i => OnCircle(spec, i)).ToList()).ToList();
        // A 30° step on radius 1.8 is a chord of about 0.93, so level 1's four chords give 3.73
        // and each rope may reach 5.22. In scene 3 the two routes on radius 1.2 give about 2.48
        // each, and both ropes get 1.4 × 4.97 ≈ 6.96.
        float length = routes.Sum(route => route.Zip(route.Skip(1), Vector3.Distance).Sum()) * 1.4f;
        var board = Obj("Level", null, typeof(MeshRenderer));
        LevelUi(scene, board.GetComponent<MeshRenderer>());
        var pins = Obj("Pins", null);
        // The Pins root, which holds all the WinCheck boxes, is on the WinCheck layer. Each pin
        // with a collider moves itself to the Pins layer.
        pins.layer = WinCheckLayer;
        var ropes = Obj("Ropes", null, typeof(CompletionVerifier), typeof(HintSystem));
        var made = new List<PullRope>();
        foreach (var route in routes)
        {
            var rope = Rope(ropes.transform, route[0], length);
            // The anchor gets no pin here. Of the remaining points, index Count - 2 is the last,
            // so only the final pin carries the dock; in level 1 that is pin 3 of 0 to 3.
            rope.requiredPins.AddRange(route.Skip(1).Select((p, i) => Pin(pins.transform, p, i == route.Count - 2, true).transform));
            for (int i = 0; i < route.Count; i++)
            {
                // A route of n points gets n boxes on its points and n - 1 at the midpoints
                // between them; level 1 gets 9. All of them sit on the single Pins object.
                pins.AddComponent<BoxCollider>().center = route[i];
                if (i > 0)
                    pins.AddComponent<BoxCollider>().center = Vector3.Lerp(route[i - 1], route[i], 0.5f);
            }
            made.Add(rope);
        }
        // The size is set after the loop, so every box of every route gets the same 0.6 × 0.6 ×
        // 0.5 size.
        foreach (var box in pins.GetComponents<BoxCollider>())
            box.size = new Vector3(0.6f, 0.6f, 0.5f);
        // Only a level with exactly two ropes links them to each other; among the specs, that is
        // scene 3.
        if (made.Count == 2)
        {
            Host.Set(made[0], "m_pullRope", made[1]);
            Host.Set(made[1], "m_pullRope", made[0]);
        }
        if (scene == 1)
            TutorialDemo(made[0], pins.GetComponentsInChildren<Pin>().Last());
    }

    private static void LevelUi(int scene, MeshRenderer board)
    {
        var ui = Ui("LevelUI", null, typeof(LevelManager), typeof(EndScreen));
        var manager = ui.GetComponent<LevelManager>();
        Func<string, Image> image = name => Ui(name, ui.transform, typeof(Image)).GetComponent<Image>();
        // Skip and Hint start invisible, not interactable and inactive.
        Func<string, UnityAction, CanvasGroup> faded = (name, onClick) =>
        {
            var group = Button(name, ui.transform, onClick).gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0;
            group.interactable = false;
            group.gameObject.SetActive(false);
            return group;
        };
        var skip = faded("Skip", manager.SkipClicked);
        Ui("AdIcon", skip.transform);
        // One Back object serves both LevelManager's back button and EndScreen's prevButton.
        var back = Button("Back", ui.transform, manager.LoadPrevLevel).gameObject;
        var illustration = Ui("Illustration", ui.transform, typeof(Image), typeof(Illustration));
        illustration.GetComponent<Illustration>().image = new Texture { name = "Illustration " + scene };
        manager.tutorial = Ui("TutorialPanel", ui.transform);
        // The tutorial panel starts hidden.
        manager.tutorial.SetActive(false);
        Host.Set(manager, "_levelTxt", Ui("LevelText", ui.transform, typeof(Text)).GetComponent<Text>(), "m_skipButton", skip,
            "m_hintButton", faded("Hint", manager.HintClicked), "m_background", image("Background"), "m_block", board,
            "m_backButton", back, "m_blockShadow", image("BlockShadow"), "m_topShadow", image("TopShadow"),
            "m_shapeBackground", image("ShapeBackground"), "m_illustration", illustration.transform);
        var endScreen = ui.GetComponent<EndScreen>();
        endScreen.illustration = illustration.GetComponent<Illustration>();
        Host.Set(endScreen, "prevButton", back);
    }

    private static PullRope Rope(Transform parent, Vector3 anchor, float length)
    {
        var go = Obj("Rope", parent);
        go.transform.position = anchor;
        var rope = go.AddComponent<PullRope>();
        // The Anchor must be the rope's first child, because TutorialDemo finds it with
        // GetChild(0). Since the rope sits at the anchor point, the Anchor does too.
        var start = Obj("Anchor", go.transform, typeof(SpriteRenderer));
        // The anchor's pin is built without a collider and without a dock.
        Pin(go.transform, anchor, false, false);
        var handle = Obj("Handle", go.transform, typeof(CircleCollider2D), typeof(Docking), typeof(LineRenderer), typeof(Rigidbody2D));
        handle.GetComponent<CircleCollider2D>().radius = 1f;
        Obj("Tip", handle.transform);
        // The handle's range is a trigger tagged Player on the Ignore Raycast layer, with the same
        // default radius, apart from the handle's own collider of radius 1.
        var range = Obj("HandleRange", handle.transform, typeof(CircleCollider2D));
        range.tag = "Player";
        range.layer = IgnoreRaycastLayer;
        range.GetComponent<CircleCollider2D>().isTrigger = true;
        var gauge = Ui("Gauge", Obj("GaugeBack", go.transform, typeof(SpriteRenderer)).transform, typeof(Image));
        Host.Set(rope, "m_ropeLength", length, "m_startPoint", start.transform, "m_lengthIndicator", gauge.GetComponent<Image>(),
            "m_limitReached", Obj("LimitReached", go.transform), "m_handle", handle, "m_shadowsRenderer", Obj("Shadow", go.transform, typeof(LineRenderer)).GetComponent<LineRenderer>(),
            "m_physicsCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)),
            "m_movementCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(2, 2)),
            "m_physics", Enumerable.Range(0, 3).Select(i => Obj("Physics" + i, handle.transform).transform).ToList(),
            "m_circleCol", handle.GetComponent<CircleCollider2D>(), "m_range2D", range.GetComponent<CircleCollider2D>());
        return rope;
    }

    /// <summary>
    /// A pin on the Pins layer with its collider, range, glow and particles; the anchor's own pin has
    /// no collider, and the last pin of a route carries the dock.
    /// </summary>
    private static Pin Pin(Transform parent, Vector3 position, bool dock, bool collider)
    {
        var go = Obj("Pin", parent, typeof(SpriteRenderer));
        // The extra 0.1 on z puts the pin just behind the z = 0 plane, as seen from the camera at
        // z = -10.
        go.transform.position = position + Vector3.forward * 0.1f;
        var pin = go.AddComponent<Pin>();
        var colliders = new List<CircleCollider2D>();
        if (collider)
        {
            // Only pins with a collider go on the Pins layer. The anchor pin stays on the default
            // layer, 0.
            go.layer = PinsLayer;
            colliders.Add(go.AddComponent<CircleCollider2D>());
            colliders[0].radius = 0.15f;
        }
        var range = Obj("Range", go.transform, typeof(SpriteRenderer));
        // Range and HintParticles start inactive. Show finds them with GetComponentsInChildren,
        // which skips inactive objects by default, so ", range" and ", hint" appear only once they
        // are switched on.
        range.SetActive(false);
        var hint = Obj("HintParticles", go.transform, typeof(ParticleSystem));
        hint.SetActive(false);
        Host.Set(pin, "_colliders", colliders, "m_range", range, "m_spriterender", go.GetComponent<SpriteRenderer>(),
            "hintParticle", hint.GetComponent<ParticleSystem>(), "pinGlow", Obj("Glow", go.transform),
            "floorParticle", Obj("FloorParticles", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
        if (dock)
        {
            // The dock is a trigger of radius 0.5 tagged Dock, a child of the route's final pin.
            var dockCollider = Obj("Dock", go.transform, typeof(CircleCollider2D));
            dockCollider.tag = "Dock";
            dockCollider.GetComponent<CircleCollider2D>().radius = 0.5f;
            dockCollider.GetComponent<CircleCollider2D>().isTrigger = true;
        }
        return pin;
    }

    private static void TutorialDemo(PullRope rope, Pin snappingPin)
    {
        var demo = Obj("Tutorial", null, typeof(Animator), typeof(LineRenderer));
        // The Animator starts disabled, and TutorialClip moves the handle only while it is
        // enabled.
        demo.GetComponent<Animator>().enabled = false;
        var handle = Obj("DemoHandle", demo.transform);
        var start = rope.transform.GetChild(0);
        handle.transform.position = start.position;
        Host.Set(demo.AddComponent<Tutorial>(), "m_startPoint", start, "m_handle", handle.transform, "m_snappingPoint", snappingPin.transform,
            "m_arrow", Obj("Arrow", demo.transform).transform, "m_fingerAnimator", Obj("Finger", demo.transform, typeof(Animator)).GetComponent<Animator>());
        var clip = demo.AddComponent<TutorialClip>();
        clip.handle = handle.transform;
        clip.from = start;
        // The target is the first pin's point pushed 1.3 times farther from the origin: (0.9,
        // -1.56) becomes about (1.17, -2.03), just beyond that pin.
        clip.to = OnCircle(Levels[0][0], 1) * 1.3f;
    }
}

/// <summary>
/// Stands in for the tutorial's animation clip: while the demo's Animator plays, the demo handle slides
/// from the anchor to the release point for a second, then the clip's event calls Tutorial.Release.
/// </summary>
public class TutorialClip : MonoBehaviour
{
    public Transform handle;
    public Transform from;
    public Vector3 to;
    /// <summary>
    /// Seconds since the Animator was enabled; it is reset on enable and on every frame the
    /// Animator is off.
    /// </summary>
    private float m_time;

    private void OnEnable()
    {
        m_time = 0;
    }

    private void Update()
    {
        if (!GetComponent<Animator>().enabled)
        {
            m_time = 0;
            return;
        }
        m_time += Time.deltaTime;
        // Lerp clamps its t at 1, so the handle stops at the target.
        handle.position = Vector3.Lerp(from.position, to, m_time);
        // Release is called on this frame and on every later frame while the Animator stays
        // enabled.
        if (m_time >= 1)
            GetComponent<Tutorial>().Release();
    }
}
