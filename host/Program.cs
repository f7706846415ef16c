// The start: does the engine's part of the first scene (its objects and the assets the code loads
// by path, from the asset table), goes the way a player goes from the title (a save profile is
// chosen, the host starts, the player spawns in the lobby), runs frames through the engine
// stand-in and prints what happens (floors entered, UI panels opened, speech bubbles said). With
// standard input redirected, it then reads controller commands, one a line, standing in for the
// keyboard and gamepad.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Fixed time step passed to every EngineLoop.RunFrame call here, so 60 frames advance
    /// Time.time by one second.
    /// </summary>
    public const float Frame = 1f / 60f;

    /// <summary>
    /// Optional arguments: args[0] is how many frames to run after spawning (default 90) and
    /// args[1] is the profile slot (default 1). The order matters: the table is built, one frame
    /// lets the scene settle, the profile starts the host, and then frames run before commands are
    /// read.
    /// </summary>
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 90;
        int slot = args.Length > 1 ? int.Parse(args[1]) : 1;

        Boot();
        PrintLoaded();
        EngineLoop.RunFrame(Frame);
        // Unity's overloaded == treats a destroyed object as null, so this prints whether the
        // duplicate loader is still alive after its first frame.
        Console.WriteLine($"Second loader alive after a frame: {AssetTable.Objects["GameDataLoader (2)"] != null}");

        PlayerAvatar avatar = ChooseProfile(slot);
        Console.WriteLine($"Host started: {NetworkServer.active}; race {SaveManager.CurrentRun.GetInt("CurrentGame", -1)}, seed {SaveManager.CurrentRun.GetInt("Seed", 0)}");
        foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
        {
            Console.WriteLine($"Player {player.currentPlayerIdx} spawned (netId {player.netId}, host {player.isHost}, local {player.isLocalPlayer}), sapphire {player.LocalDataStorage.GetSapphire()}");
        }
        Console.WriteLine($"Dungeon loaded: stage {SaveManager.CurrentRun.GetString("StageName0", "?")}, {SaveManager.CurrentRun.GetInt("FloorCount", 0)} floors");
        Console.WriteLine($"Avatar: HP {avatar.hp}/{avatar.MaxHp}, MP {avatar.MP}/{avatar.MaxMp}, costume {avatar.currentCostume}");

        EngineLoop.RunFrames(frames, Frame);
        // Commands are read once the avatar stands on its first floor (a new profile's takes a second or so).
        for (int i = 0; i < 600 && Console.IsInputRedirected && FloorName(avatar.currentFloorGuid) == "(none)"; i++) EngineLoop.RunFrame(Frame);
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.00} s); avatar on floor {FloorName(avatar.currentFloorGuid)} at {avatar.transform.position}");
        PlayerInputController input = PlayerInputController.Instance;
        if (Console.IsInputRedirected)
        {
            ReadCommands(Console.In, avatar);
        }
        else
        {
            // With no command input, a scripted check runs instead: full right stick for 60 frames
            // (one second), then zero input plus one frame so the avatar stops before its position
            // is printed.
            input.moveAction.Set(new Vector2(1, 0));
            EngineLoop.RunFrames(60, Frame);
            input.moveAction.Set(Vector2.zero);
            EngineLoop.RunFrame(Frame);
            Console.WriteLine($"Moved right for a second: avatar at {avatar.transform.position}");
        }

        ((BratavexNetworkManager)NetworkManager.singleton).requestSelfLeave = true;
        // The host is stopped before the loader is destroyed, so the final line reports both the
        // network state and the teardown.
        NetworkManager.singleton.StopHost();
        UnityEngine.Object.Destroy(AssetTable.Objects["GameDataLoader"]);
        // Object.Destroy takes effect at the end of a frame, so one frame must run before the
        // pools and ItemDatabase.Count are checked.
        EngineLoop.RunFrame(Frame);
        Console.WriteLine($"Host stopped: {!NetworkServer.active}; loader destroyed, pools torn down: {SpriteFx.Pool == null && Bullet.Pool == null}, items left: {ItemDatabase.Count}");
        return 0;
    }

    /// <summary>Reads controller commands, one a line, printing what happens, until the input ends or the player quits (Application.Quit).</summary>
    public static void ReadCommands(TextReader reader, PlayerAvatar avatar)
    {
        PlayerInputController input = PlayerInputController.Instance;
        string floor = avatar.currentFloorGuid;
        // Seeding unitHps with the units already present means RunFrames reports only units that
        // appear later. It also means the first HP change is measured from this point.
        foreach (UnitAvatar unit in UnitAvatar.AllUnits) unitHps[unit] = unit.hp;
        // A snapshot of the panels already open, so that only panels opened by a command are
        // printed.
        List<UIBase> shown = UIManager.Instance.GetComponentsInChildren<UIBase>().Where(panel => panel.IsOpened).ToList();
        Dictionary<UI_SpeechBubble, string> said = new Dictionary<UI_SpeechBubble, string>();
        // The true argument also finds the notice while it is inactive. Its opened state is then
        // tracked edge-wise through noticed, so it is printed once each time it opens.
        UI_NewChapterNoti notice = UIManager.Instance.GetComponentInChildren<UI_NewChapterNoti>(true);
        bool noticed = false;
        bool quit = false;
        // Setting quit makes the loop's next read yield null, which ends it after the current
        // command. The handler is removed at the end so repeated calls don't stack handlers.
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        for (string line = reader.ReadLine(); line != null; line = quit ? null : reader.ReadLine())
        {
            Command(line.Trim(), input);
            if (notice.IsOpened && !noticed) Console.WriteLine($"Chapter notice: {notice.chapterNameText.text}");
            noticed = notice.IsOpened;
            foreach (UIBase panel in UIManager.Instance.GetComponentsInChildren<UIBase>())
            {
                if (panel.IsOpened && !shown.Contains(panel))
                {
                    // Lists only the interactable buttons. The pause note appears when
                    // Time.timeScale is exactly zero.
                    Console.WriteLine($"UI opens {panel.GetType().Name}: buttons [{string.Join(", ", panel.GetComponentsInChildren<Button>().Where(b => b.interactable).Select(b => b.name))}]{(Time.timeScale == 0f ? ", the game paused" : "")}");
                }
            }
            // The snapshot is taken again after printing, so a panel that closes and later reopens
            // is reported again.
            shown = UIManager.Instance.GetComponentsInChildren<UIBase>().Where(panel => panel.IsOpened).ToList();
            foreach (UI_SpeechBubble bubble in UIManager.Instance.GetComponentsInChildren<UI_SpeechBubble>())
            {
                // The speaker's name is prefixed only when nameText is non-empty, giving for
                // example "Guard: Halt" or just "Halt".
                string text = (bubble.nameText.text.Length > 0 ? bubble.nameText.text + ": " : "") + bubble.contextText.text;
                // A bubble is printed once it has reached its end (IsEOS) and only when its text
                // differs from the last text printed for that bubble. A bubble that says "Guard:
                // Halt" twice in a row is printed once.
                if (bubble.IsEOS && said.GetValueOrDefault(bubble) != text)
                {
                    said[bubble] = text;
                    Console.WriteLine($"Speech bubble over {(bubble.speaker ? bubble.speaker.name : "?")}: {text}");
                }
            }
            // The avatar is re-read from the camera's observer after every command. The Unity
            // truth test below skips floor reporting while there is none.
            avatar = GameCamera.Instance.Observer;
            if (avatar && avatar.currentFloorGuid != floor)
            {
                floor = avatar.currentFloorGuid;
                Console.WriteLine($"Avatar enters floor {FloorName(floor)} at {avatar.transform.position}");
            }
        }
        Application.quitting -= onQuit;
        if (quit) Console.WriteLine("The player quits: the program closes");
    }

    /// <summary>The engine's part: the asset table's prefabs and the first scene, which wakes (the loader first).</summary>
    public static void Boot()
    {
        AssetTable.Build();
    }

    /// <summary>The title: lists the save profiles and chooses profile slot (1 to 3), which starts the session as host.</summary>
    public static PlayerAvatar ChooseProfile(int slot)
    {
        UI_SaveProfilePanel title = UIManager.Instance.GetElement<UI_SaveProfilePanel>();
        title.Open();
        foreach (UI_SaveProfileButton button in title.buttons)
        {
            string text = button.profileInfoText.text;
            Console.WriteLine($"Profile {button.slotName}: {(text.Length == 0 ? "(empty)" : text.Replace("\n", " | "))}");
        }
        // The slot is clamped into 1..buttons.Length and then made zero-based. With three buttons,
        // slot 0 picks index 0 and slot 7 picks index 2.
        UI_SaveProfileButton chosen = title.buttons[Mathf.Clamp(slot, 1, title.buttons.Length) - 1];
        // Existence is checked before SelectProfile, so this shows whether the slot had a save
        // before this run.
        Console.WriteLine($"Choosing {chosen.slotName} (saved before: {SaveData.Exists(chosen.slotName)})");
        chosen.SelectProfile();
        SaveManager.Save();
        // The avatar returned is whatever the camera observes once the profile has been selected
        // and the save written.
        return GameCamera.Instance.Observer;
    }

    /// <summary>One controller command: move X Y, aim X Y, press/hold/release ACTION, wait N, click NAME, status or units.</summary>
    static void Command(string line, PlayerInputController input)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with "#" are skipped without being echoed.
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        Console.WriteLine("> " + line);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        // Searches PlayerInputController's public fields for an InputAction whose name matches the
        // second word, ignoring case. Returns null when none matches.
        InputAction Action() => typeof(PlayerInputController).GetFields().Select(f => f.GetValue(input)).OfType<InputAction>()
            .FirstOrDefault(a => string.Equals(a.name, words[1], StringComparison.OrdinalIgnoreCase));
        switch (words[0])
        {
            // move and aim keep their vector until the next move or aim command. A command of
            // "move 0 0" stops the avatar.
            case "move": input.moveAction.Set(new Vector2(Number(1), Number(2))); break;
            case "aim": input.aimAction.Set(new Vector2(Number(1), Number(2))); break;
            case "hold": Action().Set(1f); break;
            case "release": Action().Set(0f); break;
            // The action stays down for exactly one frame. The frame goes through RunFrames, so HP
            // changes and new units in that frame are printed.
            case "press":
                Action().Set(1f);
                RunFrames(1);
                Action().Set(0f);
                break;
            case "wait": RunFrames(int.Parse(words[1])); break;
            case "status": Console.WriteLine(Status()); break;
            case "units": Console.WriteLine(Units()); break;
            case "click":
                // The remaining words are joined with single spaces, so "click Start Button" looks
                // for an object named "Start Button". GameObject.Find only returns active objects.
                GameObject clicked = GameObject.Find(string.Join(" ", words.Skip(1)));
                Button button = clicked?.GetComponent<Button>();
                PointerEventData pointer = new PointerEventData { button = PointerEventData.InputButton.Left };
                // An interactable Button is clicked through its onClick. Otherwise the object's
                // pointer handlers get a left-button event, all pointer-down handlers first and
                // then all click handlers.
                if (button && button.interactable) button.onClick.Invoke();
                else if (clicked && clicked.GetComponents<MonoBehaviour>().Any(c => c is IPointerDownHandler || c is IPointerClickHandler))
                {
                    foreach (IPointerDownHandler handler in clicked.GetComponents<MonoBehaviour>().OfType<IPointerDownHandler>()) handler.OnPointerDown(pointer);
                    foreach (IPointerClickHandler handler in clicked.GetComponents<MonoBehaviour>().OfType<IPointerClickHandler>()) handler.OnPointerClick(pointer);
                }
                else Console.WriteLine("Nothing to click there");
                break;
            default: Console.WriteLine("Unknown command: " + words[0]); break;
        }
    }

    /// <summary>
    /// The last HP seen per unit. ReadCommands seeds it and RunFrames updates it, and it is never
    /// cleared.
    /// </summary>
    static readonly Dictionary<UnitAvatar, float> unitHps = new Dictionary<UnitAvatar, float>();

    /// <summary>Runs count frames, printing each unit that appears and each change of a unit's HP.</summary>
    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.RunFrame(Frame);
            foreach (UnitAvatar unit in UnitAvatar.AllUnits)
            {
                bool known = unitHps.TryGetValue(unit, out float hp);
                // A unit absent from unitHps is announced as new. A known unit is reported only
                // when its HP differs exactly from the stored value. For example, 30 then 22
                // prints "HP 30 -> 22/max", with ", dead" added if IsDead.
                if (!known) Console.WriteLine($"Unit {unit.name} appears at {unit.transform.position}, HP {unit.hp}/{unit.MaxHp}");
                else if (hp != unit.hp) Console.WriteLine($"Unit {unit.name} HP {hp} -> {unit.hp}/{unit.MaxHp}{(unit.IsDead ? ", dead" : "")}");
                unitHps[unit] = unit.hp;
            }
        }
    }

    /// <summary>One line: floor, position, HP, MP, gold, level and EXP, dice, sapphire, weapon (with its add-ons' texts), items held, inventory slots, miracles, move speed multiplier and custom stats.</summary>
    public static string Status()
    {
        PlayerAvatar avatar = GameCamera.Instance.Observer;
        WeaponSimple weapon = avatar.GetComponent<WeaponControllerSimple>().currentWeapon;
        LevelController level = avatar.GetComponent<LevelController>();
        // Inventory items are sorted by row (YIdx) and then column (XIdx). When an item has no
        // resolved Entity, its EntityID is shown instead of its name.
        string items = string.Join(", ", avatar.Inventory.inventoryMatrix.Values.OrderBy(item => item.YIdx).ThenBy(item => item.XIdx).Select(item => $"{item.Entity?.Name ?? item.EntityID.ToString()} x{item.Quantity} @{item.XIdx},{item.YIdx}"));
        // customStats is a non-public field of UnitAvatar read by reflection. Only the stats with
        // a non-zero value are printed.
        var stats = (Dictionary<string, int>)typeof(UnitAvatar).GetField("customStats", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(avatar);
        // The weapon's name comes from WeaponDatabase by its entityId and falls back to the
        // object's name. It reads "none" when no weapon is equipped.
        return $"Floor {FloorName(avatar.currentFloorGuid)} at {avatar.transform.position}; HP {avatar.hp}/{avatar.MaxHp}, MP {avatar.MP}/{avatar.MaxMp}, gold {avatar.Money}, "
            + $"level {level.currentLevel} (EXP {level.exp}), dice {avatar.rerollDice}, sapphire {avatar.localDataStorage.GetSapphire()}, "
            + $"weapon {(weapon ? WeaponDatabase.FindWeaponById(weapon.entityId)?.name ?? weapon.name : "none")}"
            + (weapon && weapon.addons.Count > 0 ? $" ({string.Join(" ", weapon.addons.Select(addon => addon.GetEffectText()))})" : "") + $", items [{items}] of {avatar.Inventory.CurrentInventoryStorage} slots, "
            + $"miracles [{string.Join(", ", avatar.GetComponent<MiracleController>().miracles)}], "
            + $"move x{avatar.moveSpeedMultiplier:0.##}, stats [{string.Join(", ", stats.Where(stat => stat.Value != 0).Select(stat => $"{stat.Key} {stat.Value}"))}]";
    }

    /// <summary>One line: the other units alive within 20 units of the avatar, with HP and position.</summary>
    public static string Units()
    {
        Vector3 position = GameCamera.Instance.Observer.transform.position;
        // Excludes every PlayerAvatar, not only the observed one, and keeps units strictly closer
        // than 20 units. "(Clone)" is removed from names, and "attacking" is shown while
        // attackPhase is not None.
        return "Units [" + string.Join(", ", CombatManager.Instance.AllCreatures.Where(u => !(u is PlayerAvatar) && Vector3.Distance(u.transform.position, position) < 20f)
            .Select(u => $"{u.name.Replace("(Clone)", "")} {u.hp}/{u.MaxHp} at {u.transform.position}{(u.attackPhase != EMonsterAttackPhase.None ? " attacking" : "")}")) + "]";
    }

    static string FloorName(string guid)
    {
        FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == guid);
        // "(none)" means no FloorGenerator has this guid. Main's wait loop compares against this
        // exact text.
        return floor ? floor.name : "(none)";
    }

    static void PrintLoaded()
    {
        Console.WriteLine("Databases loaded:");
        Print("Race", RaceDatabase.Count); Print("Quest", QuestDatabase.Count); Print("Faction", FactionDatabase.Count);
        Print("Unit", UnitDatabase.Count); Print("FarmAbility", FarmAbilityDatabase.Count); Print("Miracle", MiracleDatabase.Count);
        Print("ActiveSkill", ActiveSkillDatabase.Count); Print("WeaponSkill", WeaponSkillDatabase.Count); Print("Status", StatusDatabase.Count);
        Print("Costume", CostumeDatabase.Count); Print("Weapon", WeaponDatabase.Count); Print("Keyword", KeywordDatabase.Count);
        Print("Item", ItemDatabase.Count); Print("Prop", PropDatabase.Count); Print("Tile", TileDatabase.Count);
        Print("StatusEffect", StatusEffectDatabase.Count); Print("SocialID", SocialIDDatabase.Count); Print("AvatarSpawn", AvatarSpawnDatabase.Count);
        Print("TreeShopItem", TreeShopItemDatabase.Count); Print("UIMinimapElementImage", UIMinimapElementImageDatabase.Count);
        Print("Switch", SwitchDatabase.Count); Print("Key", KeyDatabase.Count); Print("EffectHUD", EffectHUDDatabase.Count);
        Print("Passive", PassiveDatabase.Count); Print("HardMode", HardModeDatebase.Count); Print("Lore", LoreDatabase.Count);
        Console.WriteLine($"Pools made: SilhouetteFx={SilhouetteFx.Pool != null} FanaticFlame={FanaticFlame.Pool != null} Scroll={Scroll.Pool != null} "
            + $"ActiveSkill={ActiveSkill.Pool != null} Bullet={Bullet.Pool != null} MeleeCollision={MeleeCollision.Pool != null} "
            + $"SpriteFx={SpriteFx.Pool != null} FireSpark={FireSpark.Pool != null} ParticleFx={ParticleFx.Pool != null}");
    }

    /// <summary>
    /// The name is left-aligned in 22 characters and the count right-aligned in 4, so the counts
    /// line up in one column.
    /// </summary>
    static void Print(string name, int count) => Console.WriteLine($"  {name,-22}{count,4} entries");
}
