/*
 * A non-living interactive character, kept in a static registry for lookup by id. Collision
 * listeners and a per-frame distance check track one nearby player. Entering opens a popup menu
 * option that calls Interact, and leaving closes it. Interaction exists only while
 * onPlayerInteract has a handler, which Init adds when a scenario id is configured. An npc
 * script's init may also attach one. Named actions in functions let other code trigger behaviour
 * by string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class Npc : Character
    {
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy, so it holds every Npc that has awoken and not
        /// yet been destroyed.
        /// </summary>
        public static readonly List<Npc> all = new List<Npc>();
        /// <summary>
        /// Linear search that returns the first Npc whose id matches, or null when none does, so
        /// duplicate ids resolve to the earliest registered.
        /// </summary>
        public static Npc FindNpc(string id)
        {
            foreach (var npc in all)
            {
                if (npc.id == id)
                    return npc;
            }
            return null;
        }
        public int dupId { get; internal set; }
        /// <summary>
        /// Tells apart copies that share one id, e.g. id "guard" with dupId 2 gives "guard/2".
        /// </summary>
        public string randomId => $"{this.id}/{dupId}";
        public bool interactable {get; private set;} = true;

        public System.Collections.Generic.Dictionary<string, System.Action> functions = new System.Collections.Generic.Dictionary<string, System.Action>();

        public bool hasInteraction => onPlayerInteract != null;
        public System.Action onStart;
        public System.Action onUpdate;
        public string interactMenuOptionText { get; set; }
        public System.Action<PlayerCharacter> onPlayerInteract { get; set; }
        public System.Action<PlayerCharacter> onPlayerEnter { get; set; }

        public override bool nonLife => true;
        public PlayerCharacter enteredPlayerCharacter { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            all.Add(this);
            navMeshObstacleOrCreate.enabled = true;
            coOrCreate.GetOrAddComponent<OnCollisionEnterListener>().SetListener(this, other =>
            {
                if (other.collider.TryGetComponent<PlayerCharacter>(out var pc))
                    OnPlayerEnter(pc);
            });
            coOrCreate.GetOrAddComponent<OnCollisionExitListener>().SetListener(this, other =>
            {
                if (other.collider.TryGetComponent<PlayerCharacter>(out var pc))
                    OnPlayerExit(pc);
            });
            shadowCookieRadius = 1;
            enableUpdate = true;
        }

        protected override void Start()
        {
            base.Start();
            onStart?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            all.Remove(this);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (enteredPlayerCharacter != null)
            {
                // Leaving is also detected when the player moves more than 2 units away or dies,
                // not only by collision exit.
                if (Vector3.Distance(enteredPlayerCharacter.position, position) > 2 || enteredPlayerCharacter.isDied)
                {
                    OnPlayerExit(enteredPlayerCharacter);
                }
            }

            onUpdate?.Invoke();
        }
        public Transform dialogBubble { get; private set; }

        protected override void Init()
        {
            base.Init();

            // A configured scenario makes the NPC interactable by adding a handler that opens and
            // runs that scenario.
            if (scenarioId != null)
            {
                onPlayerInteract += player =>
                {
                    Util.OpenUIScenarioAndRun(scenarioId, this);
                };
            }

            // The null-conditional makes a missing script table compare as false, so NPCs without
            // a script entry skip this.
            if (ScriptManager.Instance.npcScripts?.TryGetValue(id, out var ns) == true)
            {
                if (ns is not null)
                    ns.init?.Invoke(this);
            }

            InitDialogBubble();
        }

        public string scenarioId => config?.scenarioId;

        void InitDialogBubble()
        {
            // Bubbles appear only for NPCs with a scenario, and a repeated call or a missing
            // prefab changes nothing.
            if (scenarioId == null)
                return;
            if (dialogBubble != null)
                return;
            var prefab = Util.assetManager.Effect.Get("dialogBubble")?.transform;
            if (prefab == null)
                return;

            dialogBubble = prefab.CloneGameObjectAsChild(transform, true);
            // Sits at the model's top when a model exists, otherwise at the character's own top,
            // nudged slightly along z.
            dialogBubble.localPosition = new Vector3(0, model?.top.y ?? top.y, -0.01f);
            dialogBubble.localScale = prefab.localScale.Multiply(Util.modelScaleFor45DegreesCamera);

            var sr = dialogBubble.GetComponent<SpriteRenderer>();
            sr.sharedMaterial = Util.assetManager.Material.Get("sprite");

        }

        public void InvokeFunction(string id)
        {
            // An unknown id logs an error, while an id mapped to null silently does nothing.
            if (functions.TryGetValue(id, out var function))
            {
                if (function != null)
                {
                    function();
                }
            }
            else
            {
                Debug.LogError($"Npc function not found: {id}");
            }
        }

        public void InvokeMainFunction()
        {
            InvokeFunction("main");
        }

        public void SetMainFunction(System.Action action)
        {
            functions["main"] = action;
        }

        public void SetFunction(string id, System.Action action)
        {
            functions[id] = action;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Drops the open menu if a player was inside when the NPC is disabled, and forgets
            // that player.
            if (canInteract)
            {
                if(enteredPlayerCharacter != null)
                {
                    Util.uiPopupMenu?.Clear();
                }
            }
            enteredPlayerCharacter = null;
        }

        protected virtual void OnPlayerEnter(PlayerCharacter player)
        {
            // Only one player is tracked, so a second entering player replaces the first.
            enteredPlayerCharacter = player;
            onPlayerEnter?.Invoke(player);
            if (canInteract)
            {
                // Without custom text, the label is the localized default formatted with the
                // display name, and choosing it calls Interact, which rechecks canInteract then.
                Util.uiPopupMenu?.Open(new MenuOption(interactMenuOptionText ?? "交互({0})".Localize().TryFormat(config?.finalDisplayName), () => Util.inputManager.interactAction, () =>
                {
                    Interact(player);
                }));
            }
        }

        public bool dialogBubbleActive
        {
            // Reads false and ignores writes when no bubble was created.
            get => dialogBubble?.GetActiveSelf() ?? false;
            set => dialogBubble?.SetActive(value);
        }

        public bool canInteract => interactable && hasInteraction;

        public void SetInteractable(bool v)
        {
            interactable = v;
            // Hides the bubble together with interaction so the visual cue matches whether the NPC
            // responds.
            dialogBubbleActive = v;
        }

        public void Interact(PlayerCharacter player)
        {
            // Checked again because the menu action may run after interactable has changed.
            if (!canInteract)
                return;
            onPlayerInteract?.Invoke(player);
        }

        protected virtual void OnPlayerExit(PlayerCharacter player)
        {
            enteredPlayerCharacter = null;
            if (canInteract)
            {
                Util.uiPopupMenu?.Close();
            }
        }
    }
}
