/*
 * Sets up a seeded run and then turns console lines into frame steps of a three-scene game. Start
 * points all printing at the given writer, registers one builder per scene name and loads Menu,
 * which runs that builder. Command parses a line, either fires a button's onClick, queues a touch
 * or counts out steps, and advances the frame loop. On the stage it then prints a status line read
 * from KianaMoveInEditor.instance. The builders only create objects and fill the fields of the
 * game's components, wiring buttons to methods and timeline signals and animation events to
 * callbacks. Start must run before the first Command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Host program: builds the menu, dialogue and stage scenes in code with the stand-in engine, as the
/// engine's scenes and assets would, then takes one command a line (click NAME, touch X, wait
/// SECONDS) and steps the frames. It adds no game logic of its own.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Start runs before reading, so the Menu scene exists before the first command; the loop
        // ends when ReadLine returns null at the end of input.
        Start(Console.Out);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Command(line);
        }
    }

    public static void Start(TextWriter screen)
    {
        Engine.Output = screen;
        // A fixed seed of 1 makes the same commands give the same random values, and so the same
        // printed run.
        UnityEngine.Random.InitState(1);
        Screen.width = 1080;
        // The builders must be registered before LoadScene, which looks a builder up by its scene
        // name.
        SceneManager.Register("Menu", Menu);
        SceneManager.Register("Dialogue", Dialogue);
        SceneManager.Register("Stage", Stage);
        SceneManager.LoadScene("Menu");
    }

    /// <summary>click and touch take one frame; on the stage a status line follows each command.</summary>
    public static void Command(string line)
    {
        // RemoveEmptyEntries drops empty words, so "wait  1.5" with two spaces still gives exactly
        // two words.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float number = 0;
        // && binds tighter than ||, so the number is parsed only for touch and wait, while click
        // accepts any name. The invariant culture makes "0.5" parse whatever the machine's locale.
        // "click" alone or "touch abc" is rejected.
        bool known = words.Length == 2 && (words[0] == "click"
            || (words[0] == "touch" || words[0] == "wait") && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number));
        if (!known)
        {
            Engine.Output.WriteLine("? " + line + "  (click NAME, touch X or wait SECONDS)");
            return;
        }
        switch (words[0])
        {
            case "click":
                // An unknown name, an inactive object or one without a Button finds nothing and
                // does nothing, but the frame below still steps.
                GameObject.Find(words[1])?.GetComponent<Button>()?.onClick.Invoke();
                Engine.Step();
                break;
            case "touch":
                // The touch's y is always 0. The touch is queued and only becomes current on the
                // step that follows.
                Input.AddTouch(number, 0);
                Engine.Step();
                break;
            case "wait":
                // The step count is seconds over deltaTime, rounded. With deltaTime 0.02, "wait 1"
                // gives 50 steps. Math.Round rounds halves to even, so "wait 0.01" gives
                // round(0.5) = 0 steps. A negative time gives none.
                for (int i = (int)Math.Round(number / Time.deltaTime); i > 0; i--) Engine.Step();
                break;
        }
        // This is checked after the steps, so a click that loads another scene prints a status
        // line only once the stage is active.
        if (SceneManager.GetActiveScene().name == "Stage")
        {
            KianaMoveInEditor kiana = KianaMoveInEditor.instance;
            CounterController combo = kiana.comboCounter;
            // Invariant formatting keeps the decimal point fixed. The time is padded to six
            // characters to match the engine's own printed lines.
            Engine.Output.WriteLine(FormattableString.Invariant($"[{Time.time,6:F2}] status: Kiana at {kiana.transform.position}, combo {combo.conterText.text} {(combo.wordRoot.activeSelf ? "shown" : "hidden")}"));
        }
    }

    /// <summary>
    /// The parent is set before localPosition, so x and y end up relative to the parent. Activity
    /// is set last, so a hidden object is created and then hidden.
    /// </summary>
    static GameObject Obj(string name, float x = 0, float y = 0, Transform parent = null, bool active = true)
    {
        var o = new GameObject(name);
        o.transform.parent = parent;
        o.transform.localPosition = new Vector3(x, y, 0);
        o.SetActive(active);
        return o;
    }

    /// <summary>
    /// The button sits at the scene's root under the given name, which is the name "click NAME"
    /// looks up.
    /// </summary>
    static GameObject Button(string name, UnityAction action)
    {
        var o = Obj(name);
        o.AddComponent<Button>().onClick.AddListener(action);
        return o;
    }

    static void Menu()
    {
        var menu = Obj("Menu").AddComponent<MenuManager>();
        string[] info = { "Kiana: strikes in two lanes", "BaiMi: the white portrait", "HeiMi: the black portrait" };
        // The index builds one ChaInfo per info line, each with its own image; only ChaImage0
        // starts active, matching the text shown first.
        menu.cha = info.Select((text, i) => new ChaInfo { chaInfo = text, chaImage = Obj("ChaImage" + i, active: i == 0) }).ToArray();
        menu.text = Obj("ChaText").AddComponent<TextMeshProUGUI>();
        menu.text.text = info[0];
        // Dialogue is one of the names registered in Start.
        menu.sceneName = "Dialogue";
        Button("Next", menu.ChaNumberAdd);
        Button("Go", menu.GoNextScene);
    }

    static void Dialogue()
    {
        var dialogue = Obj("Dialogue");
        dialogue.AddComponent<AudioSource>();
        var dia = dialogue.AddComponent<DiaManager>();
        dia.textUI = Obj("DiaText").AddComponent<TextMeshProUGUI>();
        dia.liHuiBai = Obj("LiHuiBai");
        dia.liHuiHei = Obj("LiHuiHei");
        dia.pressClip = new AudioClip("Press");
        dia.wordClip = new AudioClip("Word");
        Color white = new Color(1, 1, 1), red = new Color(1, 0.3f, 0.3f);
        dia.dia = new List<MiniDia>
        {
            new MiniDia { liHui = Lihui.BaiMi, wenAn = "Cannons ahead.", color = white },
            new MiniDia { liHui = Lihui.HeiMi, wenAn = "Strike them!", color = red },
            new MiniDia { liHui = Lihui.BaiMi, wenAn = "Two lanes.", color = white },
            new MiniDia { liHui = Lihui.HeiMi, wenAn = "Go!", color = red },
        };
        dia.nextB = Button("Next", dia.NextDia);
        // A second MenuManager is used only for its sceneName, Stage; its cha and text fields are
        // left unset.
        var loader = Obj("StageLoader").AddComponent<MenuManager>();
        loader.sceneName = "Stage";
        dia.StartB = Button("Start", loader.GoNextScene);
    }

    static void Stage()
    {
        // The templates' parent is inactive, so no template is live in the hierarchy. Instantiate
        // clones at the root and copies each template's own active flag, which is true, so the
        // clones are live.
        Transform templates = Obj("Templates", active: false).transform;
        GameObject Particles(string name, Transform parent)
        {
            var o = Obj(name, parent: parent);
            o.AddComponent<ParticleSystem>();
            return o;
        }
        GameObject Flyer(string name)
        {
            var o = Obj(name, parent: templates);
            o.AddComponent<Animator>();
            // A flyer's 0.5 by 0.5 box has no Rigidbody2D, so it only counts as touching an object
            // that has one, such as the lane boxes or Behind.
            o.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            return o;
        }
        GameObject burst = Particles("Burst", templates);
        GameObject Cannon(string name, float speed)
        {
            var o = Flyer(name);
            var move = o.AddComponent<CannonMovement>();
            move.speed = speed;
            move.burstTemplate = burst;
            return o;
        }
        Transform Point(string name, float x, float y, Transform parent = null) => Obj(name, x, y, parent).transform;
        PlayableDirector Timeline(string name) => Obj(name).AddComponent<PlayableDirector>();

        GameObject perfectNormal = Particles("PerfectNormal", templates);
        GameObject perfectFever = Particles("PerfectFever", templates);
        var star = Flyer("Star");
        star.AddComponent<SpriteRenderer>();
        var starMove = star.AddComponent<CartlingStar>();
        starMove.speed = 6;
        starMove.burstTemplate = burst;
        var titan = Flyer("Titan");
        var titanMove = titan.AddComponent<NormalTitanMovement>();
        titanMove.speed = 6;
        titanMove.burstTemplate = burst;
        titanMove.starTemplate = Particles("StarBurst", templates);

        // Missile curves from the bosses' spawn point: 1-4 end on the low lane, 1 and 5-7 on the high.
        Transform[] curve = { Point("Curve1", 5, 0), Point("Curve2", 3, 3), Point("Curve3", 1, -3), Point("Curve4", -1, -2), Point("Curve5", 3, -3), Point("Curve6", 1, 4), Point("Curve7", -1, 2) };
        BBLMovement Boss(string name)
        {
            // The boss stands at (6, 0). Its spawn point is a child at local (-1, 0), which puts
            // it at (5, 0) in the world. That single transform serves as both spawn points.
            var o = Obj(name, 6, 0);
            o.AddComponent<Animator>();
            Obj(name + "Sprite", parent: o.transform).AddComponent<SpriteRenderer>().sharedMaterial = new Material(name + "Flash");
            var boss = o.AddComponent<BBLMovement>();
            // The missile templates are given low first, then high.
            boss.cannonTemplates = new[] { Cannon(name + "LowMissile", 8), Cannon(name + "HighMissile", 8) };
            boss.spawnPos = boss.cartlingSpawnPos = Point(name + "Spawn", -1, 0, o.transform);
            (boss.controlPoint1, boss.controlPoint2, boss.controlPoint3, boss.controlPoint4) = (curve[0], curve[1], curve[2], curve[3]);
            (boss.controlPoint5, boss.controlPoint6, boss.controlPoint7) = (curve[4], curve[5], curve[6]);
            boss.cartlingBulletTemplate = Cannon(name + "Bullet", 10);
            boss.cartlingStarTemplate = star;
            boss.upPos = Point(name + "Up", 6, 2);
            boss.downPos = Point(name + "Down", 6, 0);
            return boss;
        }

        var combo = Obj("Combo", 0, 3);
        combo.AddComponent<Animator>();
        var counter = combo.AddComponent<CounterController>();
        // The word root starts hidden, so the text beneath it, although active itself, is not live
        // until the root is shown.
        counter.wordRoot = Obj("ComboWord", parent: combo.transform, active: false);
        counter.normalRoot = Obj("ComboNormal", parent: counter.wordRoot.transform, active: false);
        counter.feverRoot = Obj("ComboFever", parent: counter.wordRoot.transform, active: false);
        counter.conterText = Obj("ComboText", parent: counter.wordRoot.transform).AddComponent<TextMeshProUGUI>();

        // The hit boxes stand on the lanes in front of her; behind her, what is missed breaks the combo.
        CollisionTriggerController Box(string name, float y)
        {
            // Each box is 2 by 2 at x = -3, so the boxes span y 1 to 3 and -3 to -1. Each starts
            // disabled and overlaps nothing until enabled. The Rigidbody2D lets the boxes touch
            // the flyers.
            var o = Obj(name, -3, y);
            o.tag = "Player";
            var box = o.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2, 2);
            box.enabled = false;
            o.AddComponent<Rigidbody2D>();
            var ctc = o.AddComponent<CollisionTriggerController>();
            (ctc.perfectNormal, ctc.perfectFever, ctc.cc) = (perfectNormal, perfectFever, counter);
            return ctc;
        }
        var behind = Obj("Behind", -6, 0);
        // At x = -6, this strip is 10 tall, covering y -5 to 5 and so both lanes.
        behind.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 10);
        behind.AddComponent<Rigidbody2D>();

        // Kiana starts at (-4, -2), the same place as LowPos.
        var kiana = Obj("Kiana", -4, -2);
        var k = kiana.AddComponent<KianaMoveInEditor>();
        k.enableGamePlay = true;
        k.pd = Timeline("Director");
        k.lowPos = Point("LowPos", -4, -2);
        k.highPos = Point("HighPos", -4, 2);
        // Every cannon spawn point is at x = 10: the low one at y -2 (the low lane), the high one
        // at 2 and the ground one at -2.5.
        k.cannonLowSpawnPos = Obj("CannonLowSpawn", 10, -2);
        k.cannonHighSpawnPos = Obj("CannonHighSpawn", 10, 2);
        k.cannonGroundSpawnPos = Obj("CannonGroundSpawn", 10, -2.5f);
        k.cannonTemplates = new[] { Cannon("LowCannon", 8), Cannon("HighCannon", 8) };
        k.ctc1 = Box("UpBox", 2);
        k.ctc2 = Box("DownBox", -2);
        // The colliders are read back from the same objects as ctc1 and ctc2, so each box and its
        // controller belong together.
        k.upBox = k.ctc1.GetComponent<BoxCollider2D>();
        k.downBox = k.ctc2.GetComponent<BoxCollider2D>();
        k.flyBBLMovement = Boss("BBL");
        k.flyHMYJMovement = Boss("HMYJ");
        k.titanTemplate = titan;
        k.flyBBLEnter = Timeline("FlyBBLEnter");
        k.KOFlyBBLStart = Timeline("KOFlyBBLStart");
        k.KOFlyBBLEnd = Timeline("KOFlyBBLEnd");
        // The callback runs on the step whose time span after Play covers one second; the final
        // scene change's signal covers two seconds.
        k.KOFlyBBLEnd.AddSignal(1, k.ResumeFromAttackingBoss);
        k.flyHMYJEnter = Timeline("FlyHMYJEnter");
        k.KOFlyHMYJStart = Timeline("KOFlyHMYJStart");
        k.KOFlyHMYJEnd = Timeline("KOFlyHMYJEnd");
        k.KOFlyHMYJEnd.AddSignal(1, k.ResumeFromAttackingBoss);
        k.finalSceneChange = Timeline("FinalSceneChange");
        k.finalSceneChange.AddSignal(2, k.PlayerChangedToNacl);
        k.finalBossFightPlay = Timeline("FinalBossFight");
        k.finishPlay = Timeline("Finish");
        k.cameraShake = Obj("Main Camera").AddComponent<CameraShake>();
        (k.perfectNormal, k.perfectFever) = (perfectNormal, perfectFever);

        // Each attack clip ends with the event ResumeAttackType.
        Animator Skin(string name, bool shown, out GameObject spriteMesh)
        {
            // Each skin is a child of Kiana. Each of the five attack clips sends ResumeAttackType
            // 0.3 seconds into the state, about 15 steps at speed 1.
            var o = Obj(name, parent: kiana.transform);
            var animator = o.AddComponent<Animator>();
            foreach (string clip in new[] { "KianaGroundAttack1", "KianaGroundOrAirAttack1", "KianaGroundOrAirAttack2", "KianaAirAttackUp", "KianaAirAttackDown" })
            {
                animator.AddEvent(clip, 0.3f, "ResumeAttackType");
            }
            o.AddComponent<KianaChildHelper>();
            // Only the hatted skin's mesh starts shown; the other two start hidden.
            spriteMesh = Obj(name + "SpriteMesh", parent: o.transform, active: shown);
            return animator;
        }
        k.kianaWithHat = Skin("KianaWithHat", true, out k.kianaWithHatSpriteMesh);
        k.kianaNoHat = Skin("KianaNoHat", false, out k.kianaNoHatSpriteMesh);
        k.kianaNacl = Skin("KianaNacl", false, out k.kianaNaclSpriteMesh);
        k.kianaHenShin = Particles("KianaHenShin", kiana.transform);
        k.kianaHenShin.SetActive(false);

        var energy = Obj("EnergyPoint", 6, 0);
        energy.AddComponent<Animator>();
        energy.AddComponent<SpriteRenderer>().sharedMaterial = new Material("EnergyFlash");
        var ep = energy.AddComponent<FlyTitanMovement>();
        ep.cannonTemplate = Cannon("EnergyMissile", 8);
        // The energy point uses the bosses' curve points. Its spawn point sits at (5, 0), like a
        // boss's.
        ep.spawnPos = ep.cartlingSpawnPos = Point("EnergySpawn", -1, 0, energy.transform);
        (ep.controlPoint1, ep.controlPoint2, ep.controlPoint3, ep.controlPoint4) = (curve[0], curve[1], curve[2], curve[3]);
        (ep.controlPoint5, ep.controlPoint6, ep.controlPoint7) = (curve[4], curve[5], curve[6]);
        ep.cartlingBulletTemplate = Cannon("EnergyBullet", 10);
        ep.cartlingStarTemplate = star;
        ep.upPos = Point("EnergyUp", 6, 2);
        ep.downPos = Point("EnergyDown", 6, 0);
        k.energyPointMovement = ep;
        // The status line in Command reads this counter's text and word root.
        k.comboCounter = counter;
    }
}
