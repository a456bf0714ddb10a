// The host: what Unity does for the game and no more. It builds the game's scene (the root objects with the
// game's own components, as the scene file would hold them), loads it, runs the engine stand-in's frames, delivers
// the player's input typed on standard input, and hands the other lines to the game's debug console (the Tester runs
// them). The log goes to the console.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Febucci.UI;
using GameCore;
using IngameDebugConsole;
using UnityEngine;
using Unity.AI.Navigation;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

static class Program
{
    static int Main()
    {
        EngineLoop.RegisterScene(HostScene.name, HostScene.Build);
        SceneManager.LoadScene(HostScene.name);
        var keyboard = new GameObject(nameof(TypedLines)).AddComponent<TypedLines>();
        Object.DontDestroyOnLoad(keyboard.gameObject);

        var input = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() is not ("quit" or "exit")) keyboard.lines.Enqueue(line);
        }) { IsBackground = true };
        input.Start();

        // The game's time runs while a line plays (a line takes a second, `wait` the time it names), and stands
        // still while the player types the next.
        while ((input.IsAlive || keyboard.busy) && !EngineLoop.hasQuit)
        {
            if (keyboard.busy) EngineLoop.Tick();
            Thread.Sleep(1);
        }

        // The program ends when the game quits (its quit handlers ran at the end of a frame), or after `quit`.
        Application.Quit();
        EngineLoop.Tick();
        return 0;
    }
}

// The player's keyboard, mouse and gamepad: a typed line is the player's input (press, hold, release, click, drag,
// point, copy) or goes to the game's debug console, during a frame, as Unity's input would. The next line waits a
// second of frames, one frame after a line that only changes what is held or where (hold, release, point, copy),
// or the time a `wait` line asks; then the state is logged.
class TypedLines : MonoBehaviour
{
    const int framesPerLine = 60;

    public readonly ConcurrentQueue<string> lines = new();
    int wait = framesPerLine;
    InputControl tapped;

    public bool busy => wait > 0 || !lines.IsEmpty;

    void Update()
    {
        if (wait > 0)
        {
            if (--wait == 0)
            {
                Actuate(tapped, null);
                tapped = null;
                LogState();
            }
            return;
        }
        if (!lines.TryDequeue(out var line)) return;
        wait = framesPerLine;
        Debug.Log("> " + line);
        if (Play(line.Trim()) is { } frames) wait = frames;
        else DebugLogConsole.ExecuteCommand(line);
    }

    // The lines a player's input is typed as, giving the frames to wait; null for any other line.
    int? Play(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault(), words.Length)
        {
            case ("press", 2):
                var action = Action(words[1]);
                tapped = Actuate(Control(action), 1f);
                action.Tap();
                return framesPerLine;
            case ("hold", 2 or 4):
                action = Action(words[1]);
                var value = words.Length == 4 ? new Vector2(Number(2), Number(3)) : (Vector2?)null;
                Actuate(Control(action), value ?? (object)1f);
                if (value is { } vector) action.SetValue(vector);
                else action.Press();
                return 1;
            case ("release", 2):
                action = Action(words[1]);
                Actuate(Control(action), null);
                action.Release();
                return 1;
            case ("key", 2):
                var key = Device<Keyboard>()[words[1]] ?? throw new ArgumentException("No key " + words[1]);
                TapBoundActions(key.path);
                tapped = Actuate(key, 1f);
                return framesPerLine;
            case ("click", 2):
                EventSystem.current.Click(Find(words[1]));
                return framesPerLine;
            case ("drag", 3):
                EventSystem.current.Drag(Find(words[1]), Find(words[2]));
                return framesPerLine;
            case ("point", 3):
                Input.mousePosition = new Vector3(Number(1), Number(2));
                return 1;
            case ("copy", > 1):
                GUIUtility.systemCopyBuffer = line.Substring(line.IndexOf(' ') + 1).Trim();
                return 1;
            case ("type", > 2):
                var field = Find(words[1]).GetComponent<TMP_InputField>() ?? throw new ArgumentException(words[1] + " is no input field");
                field.text = line.Substring(line.IndexOf(words[1], words[0].Length) + words[1].Length).Trim();
                return 1;
            case ("wait", 2):
                return Math.Max(1, Mathf.CeilToInt(Number(1) / Time.fixedDeltaTime));
        }
        return null;
    }

    // "Map/Action" or an action name of Resources/Misc/gameInput.inputactions.
    static InputAction Action(string name) =>
        Util.inputManager.asset.FindAction(name) ?? throw new ArgumentException("No input action " + name);

    // The control a player works the action with: its keyboard or mouse binding, else its gamepad binding (as
    // rebound), on that device (plugged in when first used).
    static InputControl Control(InputAction action)
    {
        var paths = action.bindings.Select(x => x.effectivePath).Where(x => x?.StartsWith('<') == true).ToList();
        var path = paths.FirstOrDefault(x => !x.StartsWith("<Gamepad>")) ?? paths.FirstOrDefault();
        InputDevice device = path == null ? null
            : path.StartsWith("<Keyboard>") ? Device<Keyboard>() : path.StartsWith("<Mouse>") ? Device<Mouse>() : Device<Gamepad>();
        return device?[path.Substring(path.IndexOf('/') + 1)];
    }

    // A key tapped taps the actions bound to it; a key of a composite (WASD) gives its direction for that frame.
    static void TapBoundActions(string keyPath)
    {
        foreach (var action in Util.inputManager.asset)
            foreach (var binding in action.bindings.Where(x => x.effectivePath == keyPath))
            {
                if (!binding.isPartOfComposite) action.Tap();
                else action.SetValue(binding.name switch { "up" => new Vector2(0, 1), "down" => new Vector2(0, -1), "left" => new Vector2(-1, 0), _ => new Vector2(1, 0) });
                action.Release();
            }
    }

    static T Device<T>() where T : InputDevice, new() => InputSystem.devices.OfType<T>().FirstOrDefault() ?? InputSystem.AddDevice<T>();

    // Puts the control down with the value (a button with any value), or up with none.
    static InputControl Actuate(InputControl control, object value)
    {
        if (control is Vector2Control) InputState.Change(control, value as Vector2? ?? (value == null ? Vector2.zero : Vector2.one));
        else if (control != null) InputState.Change(control, value == null ? 0f : 1f);
        return control;
    }

    // NAME or NAME#N: the N-th (from 1, in hierarchy order) active object so named in the topmost open screen that has one.
    static GameObject Find(string target)
    {
        var name = target.Split('#')[0];
        var n = target.Contains('#') ? int.Parse(target.Substring(name.Length + 1)) : 1;
        foreach (var screen in Enumerable.Reverse(UIOverlay.allEnabledOverlays))
            if (screen && screen.GetComponentsInChildren<Transform>().Where(x => x.name == name).ElementAtOrDefault(n - 1) is { } found)
                return found.gameObject;
        throw new ArgumentException($"No {target} in the open screens");
    }

    // The player's character, money and stage (in a battle its time, monsters, kills and damage; the NPCs there and
    // where they stand), the open screen (a talent tree's balance), the message strips shown, and what can be clicked
    // or dragged in the screen (a talent with its level).
    static void LogState()
    {
        if (!Util.game) return;
        var character = Util.playerCharacter;
        var screen = UIOverlay.currentUIOverlay;
        var state = $"[{character?.config}] hp {character?.hp.value}/{character?.maxHp.value}, mp {character?.mp.value}/{character?.maxMp.value} at {character?.position}, money {Util.player?.money}, stage {Util.game.currentStageNumber} {Util.stage?.config}, open: {screen?.GetType().Name}";
        if (Util.game.isBattling)
            state += $", battle {Util.game.battleTime:0.0}s: monsters {Util.stage?.monsters.Count}, kills {character?.killCountInStage}, damage {character?.totalDamageInStage:0}";
        if (Util.stage?.npcs.Where(x => x).Select(x => $"{x.config} at {x.position}").ToList() is { Count: > 0 } npcs)
            state += ", npcs: " + string.Join(", ", npcs);
        if (screen is UIItemTree { isAddBalanceEffect: true } tree)
            state += ", " + tree.uiInventory.infoText.text;
        if (Util.player?.uiRoot.uiCanvas.GetComponentsInChildren<UIMessageStrip>().Where(x => x.canvasGroup.alpha > 0).Select(x => $"\"{x.text.text}\"").ToList() is { Count: > 0 } messages)
            state += ", messages: " + string.Join(", ", messages);
        if (screen)
        {
            var all = screen.GetComponentsInChildren<Transform>();
            var names = all.Where(x => x.GetComponent<UIInventorySlot>() || x.GetComponent<Button>() is { } button && button.isActiveAndEnabled && button.IsInteractable()
                    || x.GetComponent<TMP_InputField>()?.isActiveAndEnabled == true)
                .Select(x =>
                {
                    var same = all.Where(y => y.name == x.name).ToList();
                    var text = x.GetComponent<UIInventorySlot>() is { item: { isTalent: true, maxTalentLevel: > 0 } } slot ? $"{slot} lv {slot.item.talentLevel}/{slot.item.maxTalentLevel}" : x.GetComponent<UIInventorySlot>()?.ToString() ?? x.GetComponent<UIButton>()?.textString ?? x.GetComponent<TMP_InputField>()?.text ?? x.GetComponentInChildren<TMP_Text>()?.text;
                    return (same.Count > 1 ? $"{x.name}#{same.IndexOf(x) + 1}" : x.name) + (string.IsNullOrEmpty(text) ? "" : $" \"{text}\"");
                });
            state += "; click/drag: " + string.Join(", ", names);
        }
        Debug.Log(state);
    }
}

public static class HostScene
{
    public const string name = "Main";

    // The build's AppConfig prefab (Resources/AppConfig): a playtest build, so the demo, release and debugging
    // gates keep their answers (release-only content stays locked, no cheats unlocked).
    public static void LoadAppConfig()
    {
        var prefab = Resources.Load<GameObject>(nameof(AppConfig));
        if (prefab.GetComponent<AppConfig>()) return;
        var config = prefab.AddComponent<AppConfig>();
        config.versionCode = "0.1.0";
        config.SetDevelopmentStage(DevelopmentStage.Playtest);
    }

    // What the prefab assets hold beyond blank objects: the components the code gets without creating them,
    // and RectTransform roots for the UI prefabs.
    static void FillPrefabs()
    {
        var stage = Resources.Load<GameObject>("CorePrefab/stage").transform;
        if (!stage.Find("border"))
            Child<NavMeshSurface>(Child<Transform>(stage, "border"), "ground");
        var player = Resources.Load<GameObject>("CorePrefab/player").transform;
        if (!player.Find("cam"))
        {
            // The camera looks down on the ground at 45 degrees (its follow keeps it 50 units back along its view).
            var cam = Child<Camera>(player, "cam");
            cam.gameObject.AddComponent<PlayerCamera>();
            cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
        }
        // The player character's footstep dust, which its walk emits.
        var playerCharacter = Resources.Load<GameObject>("Entity/type_PlayerCharacter").transform;
        if (!playerCharacter.Find("footstep"))
            Child<ParticleSystem>(playerCharacter, "footstep");
        foreach (var category in new[] { "UIOverlay", "UIEffect", "UIWidget" })
            foreach (GameObject ui in ResourcesFileLister.LoadAllDeep(category, typeof(GameObject)))
                ui.AddComponent<RectTransform>();
        var trigger = Resources.Load<GameObject>("Misc/nextStageTrigger");
        if (!trigger.GetComponent<BoxCollider>())
            trigger.AddComponent<BoxCollider>().isTrigger = true;
        // The UI factory's widgets: a button or toggle with its image and text (a toggle shows its state by a
        // checkmark, a button sizes itself by its layout element), a scroll rect with its viewport and content.
        foreach (var widget in new[] { "uiButton", "uiToggle" })
        {
            var button = Resources.Load<GameObject>("UIWidget/" + widget).transform;
            if (button.GetComponent<Button>()) continue;
            button.gameObject.AddComponent<Button>().targetGraphic = button.gameObject.AddComponent<Image>();
            Child<TMP_Text>(button, "text");
            if (widget == "uiToggle") Child<Image>(button, "checkmark");
            else button.gameObject.AddComponent<LayoutElement>();
        }
        // A labeled field lays out its label and its field group in a row, and the group its field.
        var labeledField = Resources.Load<GameObject>("UIWidget/uiLabeledField");
        if (!labeledField.GetComponent<HorizontalLayoutGroup>())
        {
            labeledField.AddComponent<HorizontalLayoutGroup>();
            Child<HorizontalLayoutGroup>(labeledField.transform, "fieldGroup");
        }
        var widgetScrollRect = Resources.Load<GameObject>("UIWidget/uiScrollRect");
        if (!widgetScrollRect.GetComponent<ScrollRect>())
        {
            var scrollRect = widgetScrollRect.AddComponent<ScrollRect>();
            scrollRect.viewport = Child<RectTransform>(scrollRect, "viewport");
            scrollRect.content = Child<RectTransform>(scrollRect.viewport, "content");
        }
        var danger = Resources.Load<GameObject>("UIEffect/UIDanger");
        if (!danger.GetComponent<PlayableDirector>())
            danger.AddComponent<PlayableDirector>().duration = 3;
        var messageStrip = Resources.Load<GameObject>("UIEffect/uiMessageStrip");
        if (!messageStrip.GetComponent<CanvasGroup>())
            messageStrip.AddComponent<CanvasGroup>();
        var gameMap = Resources.Load<GameObject>("UIOverlay/UIGameMap").transform;
        if (!gameMap.Find("uiScrollView"))
        {
            var scrollView = Child<ScrollRect>(gameMap, "uiScrollView");
            scrollView.viewport = Child<RectTransform>(scrollView, "viewport");
            scrollView.content = Child<RectTransform>(scrollView.viewport, "content");
            ImageButton(Child<LayoutElement>(scrollView.content, "uiNodeGroup"), "uiNodePrefab");
            Child<RawImage>(Child<RectTransform>(scrollView.content, "uiLineGroup"), "uiLinePrefab");
            ItemDetail(gameMap, "uiItemDetail");
        }
        var itemTree = Resources.Load<GameObject>("UIOverlay/UIItemTree").transform;
        if (!itemTree.Find("uiInventory"))
        {
            InventoryPanel(itemTree, "uiInventory");
            ItemDetail(itemTree, "uiItemDetail");
        }
        var talent = Resources.Load<GameObject>("UIOverlay/UICharacterInitialInventory").transform;
        if (!talent.Find("inventoryPanel"))
        {
            var panel = Child<RectTransform>(talent, "inventoryPanel");
            ItemDetail(panel, "itemDetail");
            ImageButton(panel, "confirmButton");
            var buttonGroup = Child<RectTransform>(panel, "buttonGroup");
            foreach (var button in new[] { "weaponButton", "difficultyButton", "skillButton", "armorButton" })
                ImageButton(buttonGroup, button);
            Child<Image>(panel, "portraitImage");
            Child<TMP_Text>(panel, "titleText");
            Child<TMP_Text>(panel, "descriptionText");
        }
        var inventoryOverlay = Resources.Load<GameObject>("UIOverlay/UIInventoryOverlay").transform;
        if (!inventoryOverlay.Find("uiInventoryPanel"))
        {
            InventoryPanel(inventoryOverlay, "uiInventoryPanel");
            ItemDetail(inventoryOverlay, "uiItemDetail");
            ImageButton(inventoryOverlay, "closeButton");
        }
        var itemSelector = Resources.Load<GameObject>("UIOverlay/UIItemSelector").transform;
        if (!itemSelector.Find("uiInventory"))
        {
            InventoryPanel(itemSelector, "uiInventory");
            ItemDetail(itemSelector, "uiItemDetail");
        }
        var scenario = Resources.Load<GameObject>("UIOverlay/UIScenario").transform;
        if (!scenario.Find("textBox_dialogMode"))
        {
            // The dialog and story text boxes: their text is animated by a typewriter.
            foreach (var textBox in new[] { "textBox_dialogMode", "textBox_storyMode" })
            {
                var textComp = Child<TMP_Text>(Child<RectTransform>(Child<RectTransform>(scenario, textBox), "textView"), "textComp");
                textComp.gameObject.AddComponent<TextAnimator_TMP>();
                textComp.gameObject.AddComponent<TypewriterByCharacter>();
            }
            ItemDetail(scenario, "uiItemDetail");
        }
        var characterSelect = Resources.Load<GameObject>("UIOverlay/UICharacterSelect").transform;
        if (!characterSelect.Find("characterPanel"))
        {
            var characterPanel = Child<RectTransform>(characterSelect, "characterPanel");
            ItemDetail(characterPanel, "itemDetail");
            // The character carousel: a portrait card cloned onto each of its points, which are ordered by their canvases.
            var view = Child<UIAlbumView>(characterPanel, "characterView");
            view.prefab = Child<RectTransform>(view, "prefab");
            Child<Image>(view.prefab, "portraitImage");
            Child<Image>(view.prefab, "weaponImage");
            view.instanceGroup = Child<RectTransform>(view, "instanceGroup");
            view.pointGroup = Child<RectTransform>(view, "pointGroup");
            for (var i = 0; i < 3; i++)
                Child<Canvas>(view.pointGroup, "point" + i).sortingOrder = i == 1 ? 1 : 0;
        }
        var pause = Resources.Load<GameObject>("UIOverlay/UIPause").transform;
        if (!pause.Find("uiTabGroup"))
        {
            var panels = Child<RectTransform>(Child<UITabGroup>(pause, "uiTabGroup"), "panelContainer");
            GalleryPanel(panels, nameof(UIGalleryPanel));
            var systemPanels = Child<RectTransform>(Child<UITabGroup>(Child<RectTransform>(panels, nameof(UIPauseScreenSystemPanel)), "uiTabGroup"), "panelContainer");
            SettingsPanel(systemPanels, nameof(UIGameSettingsPanel));
            var inventoryPanel = Child<RectTransform>(panels, nameof(UIPausePlayerInventoryPanel));
            InventoryPanel(inventoryPanel, "uiInventoryPanel");
            ItemDetail(inventoryPanel, "uiItemDetail");
        }
        var gameOverSettle = Resources.Load<GameObject>("UIOverlay/UIGameOverSettle").transform;
        if (!gameOverSettle.Find("fieldPanel"))
        {
            Child<TMP_Text>(gameOverSettle, "titleText");
            ImageButton(gameOverSettle, "closeButton");
            var fieldPanel = Child<RectTransform>(gameOverSettle, "fieldPanel");
            var fieldPrefab = Child<RectTransform>(Child<RectTransform>(fieldPanel, "fieldGroup"), "fieldPrefab");
            Child<TMP_Text>(fieldPrefab, "labelText");
            Child<TMP_Text>(fieldPrefab, "valueText");
            var willUnlockField = Child<RectTransform>(fieldPanel, "willUnlockField");
            Child<TMP_Text>(willUnlockField, "willUnlockText");
            Child<TMP_Text>(willUnlockField, "hintText");
        }
        var settle = Resources.Load<GameObject>("UIEffect/UISettle").transform;
        if (!settle.Find("panel"))
            Child<Image>(Child<RectTransform>(Child<RectTransform>(Child<RectTransform>(settle, "panel"), "rateGroup"), "ratePrefab"), "fill");
        foreach (var spriteEffect in new[] { "spawnEffect", "itemFlyEffect", "dialogBubble" })
        {
            var effect = Resources.Load<GameObject>("Effect/" + spriteEffect);
            if (!effect.GetComponent<SpriteRenderer>())
                effect.AddComponent<SpriteRenderer>();
        }
        // The lottery wheel: the overlay is its own close button, the wheel spins by itself to the chosen segment,
        // each segment shows an icon and a count.
        var lotteryWheel = Resources.Load<GameObject>("UIOverlay/UILotteryWheelOverlay").transform;
        if (!lotteryWheel.GetComponent<Button>())
        {
            ImageButton(lotteryWheel.gameObject.AddComponent<Button>());
            var wheel = Child<UILotteryWheel>(Child<RectTransform>(lotteryWheel, "panel"), "uiLotteryWheel");
            wheel.enableAutoPlay = true;
            var segment = Child<RectTransform>(Child<RectTransform>(wheel, "itemGroup"), "itemPrefab");
            Child<Image>(segment, "icon");
            Child<TMP_Text>(segment, "countText");
        }
        // The item reward effect: the overlay is its own button; the reward slots, a title and a description.
        var rewardEffect = Resources.Load<GameObject>("UIOverlay/UIItemRewardEffect").transform;
        if (!rewardEffect.GetComponent<Button>())
        {
            ImageButton(rewardEffect.gameObject.AddComponent<Button>());
            SlotPrefab(Child<RectTransform>(rewardEffect, "uiSlotGroup"));
            Child<TMP_Text>(rewardEffect, "titleText");
            Child<TMP_Text>(rewardEffect, "descriptionText");
        }
        // The reward selector: the slots to choose from, each with its detail, and its buttons.
        var rewardSelector = Resources.Load<GameObject>("UIOverlay/UIRewardSelector").transform;
        if (!rewardSelector.Find("uiSlotGroup"))
        {
            ItemDetail(SlotPrefab(Child<RectTransform>(rewardSelector, "uiSlotGroup")), "uiItemDetail");
            var buttonGroup = Child<RectTransform>(rewardSelector, "buttonGroup");
            foreach (var button in new[] { "confirmButton", "cancelButton", "inventoryButton" })
                ImageButton(buttonGroup, button);
            Child<TMP_Text>(rewardSelector, "titleText");
        }
        // The use-item effect: the used item's slot with its ghost and the message, ended by its director.
        var useItem = Resources.Load<GameObject>("UIEffect/UIUseItem").transform;
        if (!useItem.GetComponent<PlayableDirector>())
        {
            useItem.gameObject.AddComponent<PlayableDirector>().duration = 2;
            SlotPrefab(SlotPrefab(useItem, "uiSlot"), "uiSlotGhost");
            Child<TMP_Text>(useItem, "descriptionText");
        }
        var hud = Resources.Load<GameObject>("UIOverlay/UIHud").transform;
        if (!hud.Find("passStageProgressBar"))
        {
            var slider = Child<Slider>(Child<RectTransform>(hud, "passStageProgressBar"), "slider");
            slider.fillRect = Child<Image>(slider, "fill").transform as RectTransform;
        }
        var shop = Resources.Load<GameObject>("UIOverlay/UIShop").transform;
        if (!shop.Find("shopItemPanel"))
        {
            var panel = Child<ScrollRect>(shop, "shopItemPanel");
            panel.viewport = Child<RectTransform>(panel, "viewport");
            SlotPrefab(Child<RectTransform>(panel.viewport, "uiShopItemGroup"));
            InventoryPanel(shop, "uiInventoryPanel");
            ItemDetail(shop, "uiItemDetail");
        }
        var gameOver = Resources.Load<GameObject>("UIOverlay/UIGameOver").transform;
        if (!gameOver.Find("uiInventoryPanel"))
        {
            InventoryPanel(gameOver, "uiInventoryPanel");
            ItemDetail(gameOver, "uiItemDetail");
        }
        var gallery = Resources.Load<GameObject>("UIOverlay/UIGalleryOverlay").transform;
        if (!gallery.Find("uiGalleryPanel"))
            GalleryPanel(gallery, "uiGalleryPanel");
        var settings = Resources.Load<GameObject>("UIOverlay/UIGameSettings").transform;
        if (!settings.Find("uiGameSettingsPanel"))
        {
            Child<TMP_Text>(settings, "titleText");
            ImageButton(settings, "closeButton");
            SettingsPanel(settings, "uiGameSettingsPanel");
        }
        // The forge screen closes on a click anywhere: the screen is a button.
        var forge = Resources.Load<GameObject>("UIOverlay/UIForgeEffect").transform;
        if (!forge.GetComponent<Button>())
        {
            ImageButton(forge.gameObject.AddComponent<Button>());
            foreach (var slot in new[] { "uiItemA", "uiItemB", "uiResultItem" })
                SlotPrefab(forge, slot);
        }
    }

    // The inventory panel prefab: two scroll rects, each holding a slot group in its content, and the slot that follows a drag.
    static void InventoryPanel(Component parent, string name)
    {
        var inventoryPanel = Child<RectTransform>(parent, name);
        SlotPrefab(inventoryPanel, "draggingUIItem");
        foreach (var scrollRectName in new[] { "scrollRect", "secondScrollRect" })
        {
            var scrollRect = Child<AgsScrollRect>(inventoryPanel, scrollRectName);
            scrollRect.viewport = Child<RectTransform>(scrollRect, "viewport");
            scrollRect.content = Child<RectTransform>(scrollRect.viewport, "content");
            SlotPrefab(Child<RectTransform>(scrollRect.content, "uiInventoryItemGroup"));
        }
    }

    // The item detail prefab: the description and the field group have layout elements, each field is a button.
    static RectTransform ItemDetail(Component parent, string name)
    {
        var itemDetail = Child<RectTransform>(parent, name);
        var itemPrefab = Child<RectTransform>(Child<RectTransform>(itemDetail, "itemGroup"), "itemPrefab");
        Child<TMP_Text>(itemPrefab, "descriptionText").gameObject.AddComponent<LayoutElement>();
        var fieldInfoGroup = Child<LayoutElement>(itemPrefab, "fieldInfoGroup");
        ImageButton(fieldInfoGroup, "fieldInfo");
        return itemDetail;
    }

    // A button as the prefabs hold it: its image is the graphic it tints.
    static void ImageButton(Component parent, string name) => ImageButton(Child<Button>(parent, name));

    static void ImageButton(Button button) => button.targetGraphic = button.gameObject.AddComponent<Image>();

    // The slot prefab of a slot group: a button (a click selects it), the item icon an image, the port template an animated image.
    static RectTransform SlotPrefab(Component group, string name = "uiSlotPrefab")
    {
        var slot = Child<RectTransform>(group, name);
        ImageButton(slot.gameObject.AddComponent<Button>());
        var content = Child<RectTransform>(slot, "content");
        Child<Image>(content, "iconImage");
        Child<Image>(Child<RectTransform>(content, "cellPortGroup"), "cellPortPrefab").gameObject.AddComponent<SpriteAnimator>();
        return slot;
    }

    // The gallery panel: the inventory panel of all items and their detail.
    static void GalleryPanel(Component parent, string name)
    {
        var panel = Child<RectTransform>(parent, name);
        InventoryPanel(panel, "uiInventoryPanel");
        ItemDetail(panel, "uiItemDetail");
    }

    // The settings panel: its tab group shows each tab in the one container "default".
    static void SettingsPanel(Component parent, string name) =>
        Child<RectTransform>(Child<RectTransform>(Child<UITabGroup>(Child<RectTransform>(parent, name), "uiTabGroup"), "panelContainer"), "default");

    // The scene: App at the root, holding the managers, the UI root (canvas, event system, camera), the game and the tester.
    public static void Build()
    {
        LoadAppConfig();
        FillPrefabs();
        new GameObject(nameof(UpdateManager)).AddComponent<UpdateManager>();
        new GameObject(nameof(FixedUpdateManager)).AddComponent<FixedUpdateManager>();
        new GameObject(nameof(ThreadManager)).AddComponent<ThreadManager>();
        var app = new GameObject(nameof(App)).AddComponent<App>();
        var assetManager = Child<AssetManager>(app, nameof(AssetManager));
        // Its runtime prefab groups hold a blank default: an effect or object without art of its own is made from it.
        Child<Transform>(Child<Transform>(assetManager, "Effect"), "default");
        Child<Transform>(Child<Transform>(assetManager, "Misc"), "default");
        Child<Transform>(Child<Transform>(assetManager, "UIEffect"), "default").gameObject.AddComponent<RectTransform>();
        Child<ConfigManager>(app, nameof(ConfigManager));
        var uiRoot = Child<UIRoot>(app, nameof(UIRoot));
        var canvas = Child<Canvas>(uiRoot, "uiCanvas");
        canvas.gameObject.AddComponent<RectTransform>();
        canvas.gameObject.AddComponent<CanvasScaler>();
        Child<EventSystem>(uiRoot, "uiEventSystem");
        canvas.worldCamera = Child<Camera>(uiRoot, "uiCamera");
        Child<Game>(app, nameof(Game));
        Child<Tester>(app, nameof(Tester));
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
