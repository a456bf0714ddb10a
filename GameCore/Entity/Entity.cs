using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace GameCore
{

    /// <summary>
    /// Entity is the base class for all game objects in the game.
    /// It is an unit of behaviour that can be attached to a GameObject in a scene.
    /// </summary>
    public class Entity : AgsBehaviour, IUpdate, IFixedUpdate, IEntity
    {
        // Global index of all entities in the game.
        /// <summary>
        /// It is an static index to quickly find entities by its name.
        /// </summary>
        public static readonly Dictionary<string, HashSet<Entity>> idToEntitiesDict = new Dictionary<string, HashSet<Entity>>();

        /// <summary>
        /// Default collider radius of all entities.
        /// It is recommended to set it once when the scene is loaded.
        /// </summary>
        public static float defaultColliderRadius = 0.5f;

        private string _id;
        private HashSet<string> _customPoolIds;
        private bool _enableUpdate;
        private List<Action> _updaters;
        private bool _enableFixedUpdate;

        /// <summary>
        /// The light of entity.
        /// </summary>
        [HideInInspector]
        public Light2D lit;

        private string _modelId;

        /// <summary>
        /// Hierarchy label in editor.
        /// </summary>
        public override string GetHierarchyLabel()
        {
            return config?.ToString();
        }

        /// <summary>
        /// Awake with the game object is created.
        /// </summary>
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Start is called immediately before the first frame update.
        /// </summary>
        protected virtual void Start()
        {
        }

        /// <summary>
        /// Called by code to initialize the entity after it is created.
        /// </summary>
        protected virtual void Init()
        {
            idToEntitiesDict.GetOrSetNew(id).Add(this);
            _updaters?.Clear();
            InitModel();
            InitVarDict();

            initTime = Util.time;
            onInit?.Invoke();
        }

        /// <summary>
        /// An unique name for this entity in game. It is set automatically.
        /// </summary>
        public string id
        {
            get => _id ?? name;
            set => _id = value;
        }

        /// <summary>
        /// Display name of the entity.
        /// It is used by UI, mod can rename it via config.
        /// </summary>
        public string displayName
        {
            get => config?.finalDisplayName ?? id;
        }

        public string iconRichTextAndDisplayName
        {
            get => config?.iconRichTextAndDisplayName ?? id;
        }

        /// <summary>
        /// Binding 'Config' row in editor for quick access in editor.
        /// </summary>
        [ShowMembersInInspector(ignoreDefaults = true, foldout = false)]
        public ConfigAccessor config => Util.GetConfig(id);

        /// <summary>
        /// It is a shortcut for `config.IsType(typeId)`.
        /// It can be used when the entity is not all set, but still want to check its type.
        /// </summary>
        public bool IsType(string typeId) => config?.IsType(typeId) ?? false;

        /// <summary>
        /// It is a shortcut for `config.IsInPool(typeOrTagId)`.
        /// It can be used when the entity is not all set, but still want to check its type or pool.
        /// </summary>
        public bool IsTypeOrHasTag(string typeOrTagId) => config?.IsInPool(typeOrTagId) ?? false;

        /// <summary>
        /// It is a shortcut for `config.HasTag(tagId)`.
        /// It can be used when the entity is not all set, but still want to check its tag.
        /// </summary>
        public bool HasTag(string tagId) => config?.HasTag(tagId) ?? false;

        /// <summary>
        /// It is a shortcut to check if the entity is in a pool.
        /// </summary>
        public bool IsInPool(string poolId) => (config?.IsInPool(poolId) ?? false) || (_customPoolIds?.Contains(poolId) ?? false);

        /// <summary>
        /// Custom pool ids, it can be used to add extra pool ids to the entity without modifying its config.
        /// </summary>
        public HashSet<string> customPoolIdsOrNew => _customPoolIds ?? (_customPoolIds = new HashSet<string>());

        public void AddCustomPoolId(string poolId)
        {
            customPoolIdsOrNew.Add(poolId);
        }

        /// <summary>
        /// Invoked when the entity becomes initialized
        /// </summary>
        public AgsAction onInit => this.GetOrCreateEvent<AgsAction>();

        /// <summary>
        /// The time point when the entity is initialized. Use `Util.time`.
        /// You can use it to check how long the entity has been alive.
        /// </summary>
        public float initTime { get; private set; }

        [HideInInspector]
        public virtual Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        // Layer

        /// <summary>
        /// Layer of entity's game object.
        /// </summary>
        public int layer
        {
            get => gameObject.layer;
            set
            {
                gameObject.layer = value;
                onLayerChanged?.Invoke();
            }
        }

        /// <summary>
        /// Invoked after the layer of entity's game object has changed.
        /// </summary>
        public AgsAction onLayerChanged => this.GetOrCreateEvent<AgsAction>();

        // Update

        /// <summary>
        /// If true, the entity will call OnUpdate every frame.
        /// </summary>
        public bool enableUpdate
        {
            get => _enableUpdate;
            set
            {
                if (_enableUpdate == value) return;
                _enableUpdate = value;

                AddOrRemoveFromUpdateManager(value);

            }
        }

        // Add or remove this entity from the UpdateManager based on the enableUpdate property.
        private void AddOrRemoveFromUpdateManager(bool v)
        {
            if (v)
            {
                UpdateManager.main.Add(this);
            }
            else
            {
                UpdateManager.main.Remove(this);
            }
        }

        /// <summary>
        /// Called every frame if enableUpdate is true.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if (!isActiveInHierarchy) return;

            // call updaters
            for (int i = 0; i < updaters?.Count; i++)
            {
                updaters[i]?.Invoke();
            }
        }

        void IUpdate.OnUpdate()
        {
            OnUpdate();
        }

        /// <summary>
        /// A list of actions that will be called every frame if enableUpdate is true.
        /// </summary>
        public IReadOnlyList<Action> updaters => _updaters;

        /// <summary>
        /// Add a timer action that will be called after a duration.
        /// </summary>
        public void AddTimer(float duration, Action action)
        {
            float t = duration;
            Action timer = null;
            timer = () =>
            {
                t -= Time.deltaTime;
                if (t <= 0)
                {
                    action();
                    RemoveUpdater(timer); // 自动移除
                }
            };

            AddUpdater(timer);
        }

        /// <summary>
        /// Add an updater action that will be called every frame if enableUpdate is true.
        /// </summary>
        public void AddUpdater(Action updater)
        {
            _updaters ??= new List<Action>();
            _updaters.Add(updater);

            enableUpdate = true;
        }

        /// <summary>
        /// Remove an updater action.
        /// </summary>
        public void RemoveUpdater(Action updater)
        {
            _updaters?.Remove(updater);
        }

        // Fixed Update
        /// <summary>
        /// If true, the entity will call OnFixedUpdate every physics update.
        /// </summary>
        public bool enableFixedUpdate
        {
            get => _enableFixedUpdate;
            set
            {
                if (_enableFixedUpdate == value) return;
                _enableFixedUpdate = value;

                AddOrRemoveFromFixedUpdateManager(value);
            }
        }

        // Add or remove this entity from the FixedUpdateManager based on the enableFixedUpdate property.
        private void AddOrRemoveFromFixedUpdateManager(bool v)
        {
            if (v)
            {
                FixedUpdateManager.main.Add(this);
            }
            else
            {
                FixedUpdateManager.main.Remove(this);
            }
        }

        /// <summary>
        /// Called every physics update if enableFixedUpdate is true.
        /// </summary>
        protected virtual void OnFixedUpdate()
        {
        }

        void IFixedUpdate.OnFixedUpdate()
        {
            OnFixedUpdate();
        }

        // Enable
        /// <summary>
        /// Whether this entity is active in hierarchy.
        /// </summary>
        public bool isActiveInHierarchy { get; private set; }

        protected virtual void OnEnable()
        {
            isActiveInHierarchy = true;

            if (enableUpdate)
            {
                AddOrRemoveFromUpdateManager(true);
            }

            if (enableFixedUpdate)
            {
                AddOrRemoveFromFixedUpdateManager(true);
            }
        }

        protected virtual void OnDisable()
        {
            isActiveInHierarchy = false;

            if (enableUpdate)
            {
                AddOrRemoveFromUpdateManager(false);
            }

            if (enableFixedUpdate)
            {
                AddOrRemoveFromFixedUpdateManager(false);
            }
        }

        // Destroy
        /// <summary>
        /// Invoked when the entity is destroyed.
        /// </summary>
        public AgsAction onDestroy => this.GetOrCreateEvent<AgsAction>();

        public virtual void DestroySelf()
        {
            this.DestroyGameObject(); // wont trigger OnDestroy immediately
        }

        public virtual void DestroySelfWithBurnOutEffect()
        {
            Util.SpawnBurnOutEffect(model?.position ?? position);
            DestroySelf();
        }

        /// <summary>
        /// Burns out and destroys the entity when allDurationInSeconds have passed.
        /// </summary>
        public void DestroySelfWithBurnOutEffect(float allDurationInSeconds)
        {
            this.StartWaitForSeconds(allDurationInSeconds, DestroySelfWithBurnOutEffect);
        }

        protected virtual void OnDestroy()
        {
            onDestroy?.Invoke();
            idToEntitiesDict.GetOrSetNew(id).Remove(this);
        }

        /// <summary>
        /// Show a spawn effect and wait for a while to show the entity.
        /// It is useful when the entity is created in a place where it needs a while to appear.
        /// </summary>
        public Coroutine ShowSpawnEffect(float delay = 0, float duration = 1f)
        {
            this.SetActive(false);
            return Util.game.StartCoroutine(SpawnEffectRoutine(delay, duration));
        }

        private IEnumerator SpawnEffectRoutine(float delay, float duration = 1f)
        {
            if (delay > 0) yield return new WaitForSeconds(delay);
            SpawnEffect.Spawn(position);
            if (duration > 0) yield return new WaitForSeconds(duration);
            if (this == null) yield break;
            this.SetActive(true);
            model.StartAnimateFadeIn();
        }

        /// <summary>
        /// Play a fly animation from start to end.
        /// </summary>
        public Coroutine PlayFlyAnimation(Vector3 start, Vector3 end, float duration)
        {
            return this.StartAnimateFloat(0, 1, duration,
            v => transform.position = ParabolaAnim.Parabola(start, end, height: 2, v));
        }

        /// <summary>
        /// Create an entity by id.
        /// 通过ID生成实体
        /// </summary>
        /// <typeparam name="T">Type of the entity.</typeparam>
        /// <param name="id">Id of entity, will be used to find prefab. 如果对应类型的 Prefab 没有找到，返回 null。</param>
        /// <param name="position"></param>
        /// <param name="init">Action run after initlize process done.</param>
        /// <returns></returns>
        public static T Create<T>(string id, Vector3 position, Action<T> init = null) where T : Entity
            => Create(id, position, null, init);

        /// <summary>
        /// Create an entity by id.
        /// </summary>
        /// <typeparam name="T">Type of the entity.</typeparam>
        /// <param name="id">Id of entity. Used to find prefab.</param>
        /// <param name="position"></param>
        /// <param name="parent">Parent transform.</param>
        /// <param name="init">Action run after initlize process done.</param>
        /// <returns></returns>
        public static T Create<T>(string id, Vector3 position, Transform parent, Action<T> init = null) where T : Entity
        {
            var config = Util.GetConfigRandomInPoolOrSelf(id);
            if (config == null)
            {
                Debug.LogError(LocalizationUtil.Localize("生成实体失败，没有找到对应的配置：{0}").TryFormat(id));
                return null;
            }

            id = config.id;

            if (typeof(T) == typeof(Entity))
            {
                if (config?.shouldCreateDroppedItemForEntity == true) return DroppedItem.Create(id, 1, position, x => init?.Invoke(x as T)) as T;
            }

            var entityManagedType = config.managedType;
            var prefab = config.entityPrefab;
            if (prefab == null)
            {
                Debug.LogError(LocalizationUtil.Localize("生成实体失败，没有找到对应的预制体：{0}, 类型:{1}").TryFormat(config, entityManagedType));
                return null;
            }

            var clone = prefab.CloneGameObjectAsChild(parent, position);
            var instance = clone?.GetOrAddComponent(entityManagedType); // set entityManagedType
            if (!(instance is T result))
            {
                Debug.LogError(LocalizationUtil.Localize("生成实体失败，类型转换失败：{0}, 类型: {1}, 实例: {2}, 预制体: {3}").TryFormat(id, entityManagedType, typeof(T), clone, prefab));
                return null;
            }

            // run initlize
            result.id = id;
            result.transform.SetParent(parent);
            result.Init();
            init?.Invoke(result);

            return result;
        }

        // Colliders
        public Bounds colliderBounds => co != null ? co.bounds : new Bounds(position, Vector3.zero);

        /// <summary>
        /// Radius of collider.
        /// </summary>
        public virtual float colliderRadius
        {
            get
            {
                if (co != null)
                {
                    if (co is SphereCollider sc)
                        return sc.radius;
                    else if (co is BoxCollider bc)
                        return bc.size.x / 2;
                }
                return 0;
            }
            set
            {
                if (co is SphereCollider sc)
                {
                    sc.radius = value;
                    sc.center = new Vector3(0, value + 0.01f, -value / 2);
                }

                if (navMeshObstacle != null)
                {
                    navMeshObstacle.radius = Mathf.Max(value - 0.1f, 0.01f);
                }
            }
        }

        /// <summary>
        /// A collider for object to phisical collide with others.
        /// 筛选自己可能用到的所有 Collider
        /// </summary>
        public Collider co { get; private set; }

        /// <summary>
        /// A collider for object to phisical collide with others.
        /// </summary>
        [HideInInspector]
        public Collider coOrCreate => co != null ? co : (co = AddCollider());

        public void TryCreateCollider() => coOrCreate?.With(x => x.enabled = true);

        /// <summary>
        /// Physic collider of the entity.
        /// </summary>
        protected bool _allowCollider = true;
        public virtual bool allowCollider
        {
            get => _allowCollider;
            set
            {
                _allowCollider = value;
                if (value) TryCreateCollider();
                else
                {
                    if (co != null) DestroyImmediate(co);
                }
            }
        }

        protected virtual Collider AddCollider()
        {
            if (!allowCollider) return null;

            var res = this.AddComponent<SphereCollider>();
            res.center = new Vector3(0, defaultColliderRadius + 0.01f, 0);
            res.radius = defaultColliderRadius;
            return res;
        }

        /// <summary>
        /// Center position of entity.
        /// </summary>
        [HideInInspector]
        public Vector3 center => co != null ? co.bounds.center : position + Vector3.up * 0.5f;

        /// <summary>
        /// Top position of entity.
        /// </summary>
        [HideInInspector]
        public Vector3 top => co != null ? co.bounds.GetTop() : position + Vector3.up * 1;

        // 两个基础 Trigger
        /// <summary>
        /// A copy of projectileTrigger's event.
        /// </summary>
        public AgsAction<Projectile> onProjectileTriggerEnter { get; } = new AgsAction<Projectile>();

        /// <summary>
        /// Collider name for projectileTrigger.
        /// </summary>
        [HideInInspector]
        public string projectileTriggerName => "projectileTrigger";

        /// <summary>
        /// A collider trigger for projectile to hit the entity.
        /// </summary>
        public ProjectileTrigger projectileTrigger { get; private set; }

        /// <summary>
        /// A collider trigger for projectile to hit the entity.
        /// </summary>
        [HideInInspector]
        public ProjectileTrigger projectileTriggerOrCreate => projectileTrigger != null ? projectileTrigger : (projectileTrigger = CreateProjectileTrigger());

        ProjectileTrigger CreateProjectileTrigger()
        {
            var trigger = CreateChild<SphereCollider>(projectileTriggerName);
            trigger.gameObject.layer = layer;
            trigger.isTrigger = true;
            trigger.excludeLayers = GameLayer.All;
            trigger.radius = defaultColliderRadius + 0.5f;
            var result = trigger.AddComponent<ProjectileTrigger>(); // It is Entity's component 传递 layer
            result.onEnter = (p) =>
            {
                onProjectileTriggerEnter.Invoke(p);
            };

            result.ListenEvent(onLayerChanged, () =>
            {
                trigger.gameObject.layer = layer; // Auto refresh
            });
            return result;
        }

        /// <summary>
        /// Set projectileTrigger active.
        /// </summary>
        public void SetProjectileTriggerActive(bool v)
        {
            if (v) projectileTriggerOrCreate.SetActive(true);
            else projectileTrigger?.SetActive(false);
        }

        /// <summary>
        /// Collider name for itemTrigger.
        /// </summary>
        [HideInInspector]
        public string itemTriggerName => "itemTrigger";

        /// <summary>
        /// A collider trigger for item.
        /// </summary>
        public SphereCollider itemTrigger { get; private set; }

        /// <summary>
        /// A collider trigger for item.
        /// </summary>
        [HideInInspector]
        public SphereCollider itemTriggerOrCreate => itemTrigger != null ? itemTrigger : (itemTrigger = CreateItemTrigger());

        SphereCollider CreateItemTrigger()
        {
            var result = CreateChild<SphereCollider>(itemTriggerName);
            result.isTrigger = true;
            result.radius = 2;
            result.excludeLayers = GameLayer.All.Remove(GameLayer.DroppedItem);
            return result;
        }

        // Physics
        /// <summary>
        /// The rigidbody of entity.
        /// </summary>
        public Rigidbody rb { get; private set; }

        /// <summary>
        /// The rigidbody of entity, created when it is missing.
        /// </summary>
        [HideInInspector]
        public Rigidbody rbOrCreate => rb != null ? rb : (rb = AddRigidbody());

        Rigidbody AddRigidbody()
        {
            var result = this.AddComponent<Rigidbody>();
            result.useGravity = false;
            result.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            result.interpolation = RigidbodyInterpolation.Interpolate;
            result.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            return result;
        }

        /// <summary>
        /// NavMeshObstacle 可以挡住怪物的路线，但是不能挡住投射物 (辅助 Physic.draw)
        /// </summary>
        public NavMeshObstacle navMeshObstacle { get; private set; }

        [HideInInspector]
        public NavMeshObstacle navMeshObstacleOrCreate => navMeshObstacle != null ? navMeshObstacle : (navMeshObstacle = AddNavMeshObstacle());

        public void TryCreateNavMeshObstacle() => navMeshObstacleOrCreate?.With(x => x.enabled = true);

        /// <summary>
        /// NavMeshObstacle 可以挡住怪物的路线，但是不能挡住投射物 (辅助 Physic.draw)
        /// </summary>
        private bool _allowNavMeshObstacle = true;
        public virtual bool allowNavMeshObstacle
        {
            get => _allowNavMeshObstacle;
            set
            {
                _allowNavMeshObstacle = value;
                if (value) TryCreateNavMeshObstacle();
                else
                {
                    if (navMeshObstacle != null) DestroyImmediate(navMeshObstacle);
                }
            }
        }

        protected virtual NavMeshObstacle AddNavMeshObstacle()
        {
            if (!allowNavMeshObstacle) return null;

            var result = this.AddComponent<NavMeshObstacle>();
            result.shape = NavMeshObstacleShape.Capsule;
            result.radius = 0.05f;
            result.height = 2f;
            result.center = new Vector3(0, 1, 0);
            return result;
        }

        /// <summary>
        /// Radius of the cookie Prefab.
        /// </summary>
        [HideInInspector]
        public float shadowCookieRadius
        {
            get => shadowCookie == null ? 0 : shadowCookie.localScale.x;
            set
            {
                if (value > 0) shadowCookieOrCreate.localScale = Vector3.one * value;
                else if (shadowCookie != null) Destroy(shadowCookie.gameObject);
            }
        }

        public Transform shadowCookie { get; set; }

        [HideInInspector]
        public Transform shadowCookieOrCreate => shadowCookie != null ? shadowCookie : (shadowCookie = CreateShadowCookie());

        protected Transform CreateShadowCookie()
        {
            if (!allowShadowCookie) return null;

            var p = Util.assetManager.Misc.Get<GameObject>("shadowCookie")?.transform;
            var res = p?.CloneGameObjectAsChild(transform);
            res.localEulerAngles = new Vector3(90, 0, 0);
            return res;
        }

        /// <summary>
        /// If true, the shadow cookie will be created.
        /// </summary>
        private bool _allowShadowCookie = true;
        public virtual bool allowShadowCookie
        {
            get => _allowShadowCookie;
            set
            {
                _allowShadowCookie = value;
                if (value) shadowCookieOrCreate.ToString();
                else
                {
                    if (shadowCookie != null) Destroy(shadowCookie.gameObject);
                }
            }
        }

        // Light
        [HideInInspector]
        public Light2D litOrCreate => lit != null ? lit : (lit = AddLight());

        Light2D AddLight()
        {
            if (!allowLit) return null;
            return this.FindOrCreateChild(ref lit, "lit");
        }

        /// <summary>
        /// If true, a Light2D will be created for this entity.
        /// </summary>
        private bool _allowLit = true;
        public virtual bool allowLit
        {
            get => _allowLit;
            set
            {
                _allowLit = value;
                if (value) litOrCreate.enabled = true;
                else
                {
                    if (lit != null) Destroy(lit);
                }
            }
        }

        /// <summary>
        /// Id for find model.
        /// </summary>
        public virtual string modelId => _modelId ?? config?.modelId ?? "ui_unknown";
        public Model model { get; protected set; }
        protected virtual void InitModel()
        {
            if (model == null && modelId != null) SetModel(modelId);
        }

        /// <summary>
        /// Ratio of body model.
        /// </summary>
        private float _bodyRatio = 1;
        public float bodyRatio
        {
            get => _bodyRatio;
            set
            {
                _bodyRatio = value;
                model.localScaleUnit = value;
                RefreshColliderRadius();
            }
        }

        /// <summary>
        /// Ratio of physic collider and trigger collider.
        /// </summary>
        private float _colliderRatio = 1;
        public float colliderRatio
        {
            get => _colliderRatio;
            set
            {
                _colliderRatio = value;
                RefreshColliderRadius();
            }
        }

        void RefreshColliderRadius()
        {
            colliderRadius = defaultColliderRadius * colliderRatio * bodyRatio;
            if (projectileTrigger != null) projectileTrigger.radius = colliderRadius;
        }

        /// <summary>
        /// Depend on entityConfig.
        /// Set character body.
        /// </summary>
        /// <param name="modelId">If null will use the entityConfig.modelId</param>
        public virtual void SetModel(string modelId)
        {
            if (model != null) model.DestroyGameObject();

            _modelId = modelId;
            if (modelId == null)
            {
                return;
            }


            var res = Util.assetManager.Model.Get(modelId)?.transform;
            if (res != null)
            {
                model = res.CloneGameObjectAsChild(transform)
                    .AddComponent<Model>();
                model.name = "model";

                model.initialScale = res.localScale;
                model.gameObject.layer = gameObject.layer;
                model.localPosition = Vector3.zero;
                model.localScaleUnit = 1;

                var modelCollider = model.GetComponent<Collider>(); // get from model
                if (modelCollider != null)
                {
                    void CopyCollider(Collider from, Collider to)
                    {
                        if (from is SphereCollider sphere)
                        {
                            (to as SphereCollider).radius = sphere.radius * sphere.transform.localScale.x;
                            (to as SphereCollider).center = sphere.center.Multiply(sphere.transform.localScale);
                            return;
                        }

                        if (from is BoxCollider box)
                        {
                            (to as BoxCollider).size = box.size.Multiply(box.transform.localScale);
                            (to as BoxCollider).center = box.center.Multiply(box.transform.localScale);
                            return;
                        }
                    }
                    co = gameObject.AddComponent(modelCollider.GetType()) as Collider;
                    CopyCollider(modelCollider, co);
                    DestroyImmediate(modelCollider);
                }

                model.ResetToInitial();
                OnCreateModel(model);
            }
            else
            {
                Debug.LogError($"InitModel Failed, model '{modelId}' not found, entity:{this}");
            }
        }

        protected virtual void OnCreateModel(Model model)
        {
        }

        public virtual Coroutine PlayFallAnimation(float height = 10, float duration = 1, Action onEnd = null)
        {
            GetComponentsInChildren<Entity>().Foreach(x => x?.model?.PlayFallAnimation(height, duration));
            return model?.PlayFallAnimation(height, duration, onEnd);
        }

        // Var
        [DebugInfo]
        public string varDictDebugString => varDict.ToDebugString();

        [HideInInspector]
        public readonly VarDict varDict = new VarDict();

        [HideInInspector]
        public readonly VarDict eventVarDict = new VarDict(); // only store event vars

        protected virtual void OnCreateVar(string varId, VarBase v)
        {
            ConfigFieldValue minVaule = default;
            ConfigFieldValue maxValue = default;
            if (Util.configManager.TryGetFieldInitialValue(varId, out var res))
            {
                if (!v.SetValueAndInitialValueFromConfigFieldValue(res)) Debug.LogError($"OnCreateVar: {varId} defaultValue {res} not supported");
            }

            var c = Util.GetConfig(varId);
            if (c?.TryGetFieldValue(ConfigIds.field_minValue, out minVaule) == true
                && v is Var<double> varNumber0)    
                varNumber0.onProcessChange.AddListener((a, lastV) => Math.Max(a, (double)minVaule));
            if (c?.TryGetFieldValue(ConfigIds.field_maxValue, out maxValue) == true
                && v is Var<double> varNumber1)
                varNumber1.onProcessChange.AddListener((a, lastV) => Math.Min(a, (double)maxValue));

            Util.InvokeFieldScript(varId, this, v);
        }

        /// <summary>
        /// Create varDict.
        /// </summary>
        protected virtual void InitVarDict()
        {
            varDict.onCreateVar += OnCreateVar;
            foreach (var item in varDict.GetAll().EmptyIfNull())
            {
                OnCreateVar(item.Key, item.Value);
            }

            SetVarDictToConfigInitial(); // 建议尽量使用 var ，而不是 config 直接读写
        }

        /// <summary>
        /// Binding varDict and config.
        /// It will reset all vars to their initial values,
        /// then set the config fields to varDict.
        /// </summary>
        public virtual void SetVarDictToConfigInitial()
        {
            varDict.SetValuesToInitial();
            config.SetTo(varDict);
        }

        /// <summary>
        /// Attempts to retrieve a variable of a specified type by its identifier.
        /// </summary>
        public bool TryGetVar<T>(string id, out Var<T> r) => varDict.TryGetVar(id, out r);

        /// <summary>
        /// Checks whether a variable with the specified identifier exists.
        /// </summary>
        public bool HasVar(string id) => varDict.GetVar(id) != null;

        public bool hasAnyBuff => (this as Character)?.buffs?.Count > 0;

        /// <summary>
        /// Retrieves a variable of a specified type by its identifier.
        /// </summary>
        public Var<T> GetVar<T>(string id) => varDict.GetVar<T>(id);

        /// <summary>
        /// Retrieves or creates a variable of a specified type by its identifier,
        /// optionally initializing it with a default value.
        /// </summary>
        public Var<T> GetOrCreateVar<T>(string id, T initialValue = default) => varDict.GetOrCreateVar(id, initialValue);

        public Var<double> GetOrCreateVarNumber(string id, double initialValue = 0) => GetOrCreateVar(id, initialValue);

        public double GetVarValueNumber(string id, double fallbackValue = 0) => GetVar<double>(id) is { } a ? a : fallbackValue;

        public void PlusVarValueNumber(string id, double v) => SetVarValue(id, GetVarValueNumber(id) + v);

        public string GetVarValueString(string id, string fallbackValue = null) => GetVar<string>(id) is { } a ? a : fallbackValue;

        public bool GetVarValueBool(string id, bool fallbackValue = false) => TryGetVar<double>(id, out var a) ? a > 0 : fallbackValue;

        public int GetVarValueInt(string id, int fallbackValue = 0) => (int)GetVarValueNumber(id, fallbackValue);

        public GroupedStringList GetVarValueGroupedStringList(string id) => GetVar<GroupedStringList>(id);

        public Var<string> GetOrCreateVarString(string id) => GetOrCreateVar<string>(id, initialValue: null);

        /// <summary>
        /// Explictly sets the value of a variable by its identifier.
        /// </summary>
        public void SetVarValue<T>(string id, T value) => varDict.SetValue(id, value);

        public void SetVarValue<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string id = null) => SetVarValue(id, value);

        /// <summary>
        /// Retrieves or creates a variable of a specified type, using a default value if the variable doesn't exist.
        /// </summary>
        /// <param name="key">Id of var. Use member name by default.</param>
        public Var<T> GetOrCreateVar<T>(T defaultValue = default, [System.Runtime.CompilerServices.CallerMemberName] string key = null) => varDict.GetOrCreateVar(key, defaultValue);

        public Var<T> GetOrCreateEvent<T>([System.Runtime.CompilerServices.CallerMemberName] string id = null) where T : new() =>
            eventVarDict.GetVar<T>(id) ?? eventVarDict.CreateVar(id, new T());

        public Var<T> GetEvent<T>([System.Runtime.CompilerServices.CallerMemberName] string id = null) where T : new() => eventVarDict.GetVar<T>(id);

        protected virtual void Cleanup()
        {
            varDict.ClearEvents();
            eventVarDict.Clear();
        }

    }

}
