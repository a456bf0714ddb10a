/*
 * Static helpers, mostly for building and handing out item rewards, plus scrolling, text
 * formatting, physics queries and feedback upload. Reward items come from TryCreateItem, which
 * draws from config pools through the given System.Random and the player's capacity checks.
 * CreateRandomItemsForReward and CreateItemsForItemBox repeat that draw, CreateItemBox wraps the
 * result in an interactable NPC, and RewardItemsWithEffect puts the items into the player's
 * inventory when that NPC is used. Physics queries share one static collider buffer, so each
 * result must be consumed before the next query runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;
using Request = UnityEngine.Networking.UnityWebRequest;

namespace GameCore
{
    public static partial class Util
    {
        // =================================================================
        // 滚动条
        // =================================================================
        public static void ScrollToElement(ScrollRect scrollRect, RectTransform elem)
        {
            // Only the scroll rect is checked; the element is read unconditionally below.
            if (!scrollRect)
            {
                return;
            }

            // Both rects are read through the same helper so the element and the content are
            // measured in one space.
            var point = elem.GetActualRect();
            var content = scrollRect.content.GetActualRect();

            var csz = content.size;
            var cmin = content.min;
            
            // Element center as a fraction of the content size, e.g. center 300 in content from 0
            // to 1000 gives 0.3.
            var anchoredElemPos = (point.center - cmin).Divide(csz);
            var center = RectTransformExtensions.GetPointByNormalizedPoint(point, Vector2Extension.Snap(anchoredElemPos, 1f));

            var ieEnd = (center - cmin).Divide(csz);

            // Stretches the target away from 0.5 by 1.5 so edge elements scroll further, e.g. 0.8
            // becomes 0.95 and 0.2 becomes 0.05; results outside 0..1 are clamped in ScrollTo.
            ieEnd = (ieEnd - new Vector2(0.5f, 0.5f)) * 1.5f + new Vector2(0.5f, 0.5f);
            ScrollTo(scrollRect, ieEnd); 
        }

        /// <summary>
        /// Eases toward the target rather than jumping: for 0.3 unscaled seconds each late update
        /// moves a fraction of the remaining distance.
        /// </summary>
        public static void ScrollTo(ScrollRect scrollRect, Vector2 normalizedPos)
        {
            var bounds = new Rect(0f, 0f, 1f, 1f);
            scrollRect.SetLateUpdaterForSecondsUnscaled("LerpPos", 0.3f, () =>
            {
                // The callback runs on later frames, so the scroll rect may have been destroyed by
                // then.
                if (!scrollRect) return;
                
                // Vector3.Lerp clamps its factor to 0..1, so a large delta time still cannot
                // overshoot the clamped target.
                scrollRect.normalizedPosition = Vector3.Lerp(scrollRect.normalizedPosition, normalizedPos.ClampPosition(bounds.min, bounds.max), Time.fixedUnscaledDeltaTime * 12f);
            });
        }
        
        // =================================================================
        // 字符串格式化
        // =================================================================

        public static Regex regex_stringFormat = new("\\{([^}]+)\\}", RegexOptions.Compiled);

        /// <summary>字段显示名中含有 {..} 时, 按字段的值和所在物品格式化</summary>
        public static bool TryFormatFieldUIText(string str, out string result, string value = null, ConfigAccessor cfg = null, EquippedField field = null)
        {
            result = null;
            // A string with no {..} group, or a null string, leaves result null and reports false
            // so callers can keep the plain text.
            if (str == null || !regex_stringFormat.IsMatch(str))
                return false;
            // The field's own item and that item's inventory are passed as context, so
            // placeholders can refer to the owning item.
            result = FormatCommandString(str, cfg, value, field, field?.selfItem?.ownerInventory, field?.selfItem);
            return true;
        }

        // =================================================================
        // 图块
        // =================================================================

        public static float modelScaleYFor45DegreesCamera = 1.5f;

        /// <summary>
        /// Built on every access, so later changes to the Y factor take effect immediately.
        /// </summary>
        public static Vector3 modelScaleFor45DegreesCamera => new(1f, modelScaleYFor45DegreesCamera, 1f);

        // =================================================================
        // 氛围
        // =================================================================

        private static ObjectPool<List<Entity>> entityListPool = new(() => new(), x => x.Clear());

        /// <summary>范围内的实体, 列表用完后随返回值一起释放</summary>
        public static PooledObject<List<Entity>> OverlapSphereEntity(Vector3 pos, float radius, LayerMask layerMask, out List<Entity> entities)
        {
            // The list comes from the pool already cleared; the caller must dispose the returned
            // handle, which returns and clears the list, and must not keep using entities
            // afterward.
            var pooled = entityListPool.Get(out entities);
            // OverlapSphereAll yields a view of the shared buffer, fully consumed here before any
            // other query can overwrite it.
            foreach (var co in OverlapSphereAll(pos, radius, layerMask))
            {
                var e = co.GetComponentInParent<Entity>();
                // Several colliders under one entity would otherwise add it several times.
                if (e != null && !entities.Contains(e))
                    entities.Add(e);
            }
            return pooled;
        }

        // =================================================================
        // 物理
        // =================================================================

        /// <summary>
        /// for local use
        /// </summary>
        private static Collider[] colliderBuffer = new Collider[1024];

        /// <summary>
        /// NonAlloc returns how many colliders it wrote, capped at 1024 by the buffer length; the
        /// segment is only valid until the next call reuses the buffer.
        /// </summary>
        public static ArraySegment<Collider> OverlapSphereAll(Vector3 pos, float radius, int layerMask = Physics.AllLayers)
            => new(colliderBuffer, 0, Physics.OverlapSphereNonAlloc(pos, radius, colliderBuffer, layerMask));

        // =================================================================
        // 战斗特效
        // =================================================================

        private static Action<ParticleSystem> initBloodSplashPs = ps =>
        {
            // Sets up a particle system as a flat, horizontal blood splash drawn behind other
            // sprites, with particles that last 60 seconds.
            var psr = ps.GetComponent<ParticleSystemRenderer>();
            psr.renderMode = ParticleSystemRenderMode.HorizontalBillboard;
            psr.sortingOrder = -3;
            psr.sharedMaterial = assetManager.Material.Get("bloodSplash", instanced: true);
                        
            var main = ps.main;
            main.startLifetime = 60f;

            ps.gameObject.layer = GameLayer.Default.index;
        };

        /// <summary>
        /// Only reorders the arguments for WorldTextEffect.Spawn.
        /// </summary>
        public static WorldTextEffect CreateFloatingText(Vector3 pos, string text, Color color) => WorldTextEffect.Spawn(text, color, pos);

        // =================================================================
        // UI 射线检测
        // =================================================================

        private static List<RaycastResult> uiRaycastBuffer = new();

        // =================================================================
        // 富文本标签
        // =================================================================

        public static Dictionary<string, string> richTagNameToIdDict = new()
        {
            ["跳动"] = "bounce",
            ["悬挂"] = "dangle",
            ["渐变"] = "fade",
            ["摆动"] = "pend",
            ["彩虹"] = "rainb",
            ["旋转"] = "rot",
            ["抖动"] = "shake",
            ["变大"] = "incr",
            ["大号字"] = "size=150%",
            ["居中对齐"] = "align=center",
            ["居右对齐"] = "align=right",
            ["滑动"] = "slide",
            ["摇摆"] = "swing",
            ["波浪"] = "wave",
            ["摇摆"] = "wiggle",
            ["红色"] = "color=red",
            ["蓝色"] = "color=blue",
            ["绿色"] = "color=green",
            ["黄色"] = "color=yellow",
            ["灰色"] = "color=grey",
            ["紫色"] = "color=purple",
            ["半透明"] = "color=#FFFFFF66",
        };

        /// <summary>
        /// Matches "&lt;name@text&gt;" where name has no '@'; e.g. "&lt;跳动|红色@hi&gt;" becomes
        /// "&lt;tag.跳动|红色&gt;hi&lt;/tag&gt;" before the generic tag replacement runs.
        /// </summary>
        public static Regex remapRichTextTagIdsRegex = new("<([^@]+)@([^>]+)>", RegexOptions.Compiled);

        /// <summary>把 "&lt;标签名|标签名@文本&gt;" 转为富文本标签</summary>
        public static string ResolveRichTextTags(this string str, object debugInfo = null)
        {
            // Null passes straight through so callers can chain this on optional text.
            if (str == null) return null;
            str = remapRichTextTagIdsRegex.Replace(str, m => $"<tag.{m.Groups[1].Value}>{m.Groups[2].Value}</tag>");
            return ReplaceTagsForRichText(str, debugInfo);
        }

        // =================================================================
        // item box
        // =================================================================
        internal static void SetOrRemoveCount(Dictionary<string, double> dict, string id, double count)
        {
            // A zero or negative count means the entry is removed rather than stored; a null
            // dictionary makes both branches do nothing.
            if (count <= 0d)
            {
                dict?.Remove(id);
                return;
            }

            dict?.Set(id, count);
        }

        internal static bool IsNonImmediateItem(Item item)
        {
            // A missing item or config counts as immediate (false), so only real items or buffs
            // can qualify.
            if (item?.config?.isItemOrBuff != true)
                return false;

            // Returns true only when the config was found and is not of the immediate item type.
            return item.config?.IsType(ConfigIds.type_ImmedItem) == false;
        }

        internal static Npc CreateUIRewardSelectorNpc(IList<(Item, double)> items, Vector3 pos)
        {
            // The spawned NPC carries the reward list by reference, so later changes to the list
            // change what the player receives.
            var npc = Util.stage.CreateEntity<Npc>(ConfigIds.npc_battleRewardNpc, pos, null);
            // Rewarding completes before the NPC removes itself.
            npc.onPlayerInteract += async player =>
            {
                await Util.RewardItemsWithEffect(player, items);
                npc.DestroySelf();
            };
            return npc;
        }

        internal static Vector3 GetItemsDropPos(Vector3 center, int count, int index)
        {
            float radius = 1.5f;
            // One item is placed 1.5 units forward of the center, since a ring of one would have
            // no spread.
            if (count <= 1)
            {
                return center + (Vector3.forward * radius);
            }
            else
            {
                // 2. 计算当前索引对应的角度 (θ)
                //    将圆周 (2 * PI) 平均分成 count 份
                float angleInRadians = (float)(2 * Math.PI * index / count);
            
                // 3. 稍微调整半径和偏移量，让物品不要紧贴着中心点
                //    可以根据需要调整这些值
                radius += (count-1) * 0.2f; // 半径随物品数量略微增加
                
                // 4. 使用三角函数计算相对位置
                float x = Mathf.Cos(angleInRadians) * radius;
                // With count 4 and index 1 the radius is 2.1, giving center + (0, 0, 2.1); the
                // height stays at the center's.
                float z = Mathf.Sin(angleInRadians) * radius;
            
                // 5. 返回计算出的最终位置
                return center + new Vector3(x, 0, z);
            }
        }


        public static bool IsValidItemForShop(this ConfigAccessor config, int? stageNumber = null)
        {
            // Only concrete item configs can be sold.
            if (config == null || !config.isItem || config.isAbstract) return false;
            if (config.disallowInShop || config.isScenarioOnly) return false;
            // Without a stage number, stage restrictions are not checked at all.
            return stageNumber == null || config.CanAppearInStageNumber(stageNumber.Value);
        }

        public static bool IsValidItemForItemBox(ConfigAccessor config)
        {
            if (config == null || !config.isItem || config.isAbstract) return false;
            // Shop-only items are also excluded, so a config can be valid for the shop but not for
            // item boxes.
            return !config.disallowInItemBox && !config.onlyAllowInShop && !config.isScenarioOnly;
        }

        /// <summary>可与其他物品合并进同一个物品盒的物品</summary>
        public static bool IsValidItemForItemBox(Item item) => IsNonImmediateItem(item) && IsValidItemForItemBox(item.config);

        public static Npc CreateItemBox(IList<(Item item, double count)> items, Vector3 center)
        {
            // Null items and non-positive counts are dropped before deciding what to spawn.
            var list = items?.Where(x => x.item != null && x.count > 0).ToList();
            if (list.IsNullOrEmpty() || stage == null) return null;
            // A single entry whose config is itself an NPC is spawned as that NPC directly, using
            // the item id as the entity config id.
            if (list.Count == 1 && list[0].item.config?.isNpc == true) return stage.CreateEntity<Npc>(list[0].item.id, center);
            return CreateUIRewardSelectorNpc(list, center);
        }

        /// <summary>
        /// No stage number is passed, so only the item-box rules and the caller's filter restrict
        /// the pool; affixes are still rolled.
        /// </summary>
        public static IList<Item> CreateItemsForItemBox(int count, System.Random random = null, int star = 0, Func<ConfigAccessor, bool> filter = null)
            => CreateRandomItemsForReward(count, random, star, null, x => IsValidItemForItemBox(x) && (filter == null || filter(x)));

        /// <summary>从所有物品中随机 count 个不重复的物品 (可能带词缀)</summary>
        public static IList<Item> CreateRandomItemsForReward(int count, System.Random random = null, int star = 0, int? stageNumber = null, Func<ConfigAccessor, bool> filter = null)
        {
            // Without a supplied generator the result is not reproducible between calls.
            random ??= new System.Random();
            var list = new List<Item>();
            for (int i = 0; i < count; i++)
            {
                // The extra filter rejects ids already picked, so the list holds distinct item
                // ids.
                var item = TryCreateItem(ConfigIds.type_Item, ConfigIds.type_Affix, star, stageNumber, random,
                    x => (filter == null || filter(x)) && !list.Any(y => y.id == x.id));
                // When the pool has no more acceptable configs the loop stops, so fewer than count
                // items may be returned.
                if (item == null)
                    break;
                list.Add(item);
            }
            return list;
        }

        /// <summary>剧本中的物品: id 为具体物品时就是它, 为池时在池中随机</summary>
        public static Item CreateRandomRewardItemForScenario(string id, System.Random random)
        {
            var config = GetConfigRandomInPoolOrSelf(id, null, random, true);
            // A null config, when no config is found, yields a null item rather than throwing.
            return config == null ? null : Item.Create(config.id);
        }

        /// <summary>物品进入玩家背包并播放获得特效, 放不下的掉落在玩家周围</summary>
        public static Task RewardItemsWithEffect(PlayerCharacter player, IList<(Item item, double count)> items)
        {
            // Completes synchronously; the Task return only lets callers await it.
            if (player == null || items == null) return Task.CompletedTask;
            var gained = new List<Item>();
            for (int i = 0; i < items.Count; i++)
            {
                var (item, count) = items[i];
                // Entries with no item or a non-positive count are skipped without taking a drop
                // slot.
                if (item == null || count <= 0) continue;
                // Items the inventory refuses are dropped on a ring around the player, placed by
                // their index in the full list, so positions of skipped or accepted entries stay
                // empty.
                if (player.AddItem(item, count))
                    gained.Add(item);
                else
                    DropItemDelayPickup(item, count, GetItemsDropPos(player.position, items.Count, i));
            }
            // Only items that actually entered the inventory get the reward effect.
            if (gained.Count > 0)
                OpenUIItemRewardEffect(gained.ToArray());
            return Task.CompletedTask;
        }

        /// <summary>从 count 个稀有度为 quality 的物品中选一个</summary>
        public static void OpenChoosingItemBox(PlayerCharacter player, Npc npc, int quality, int count, Action onFinish = null)
        {
            // An unknown quality gives a null rarity, which turns off the rarity filter below.
            var rarityId = GetRarityByIndex(quality)?.id;
            // The generator is seeded from the NPC's random id and the stage number, so the same
            // NPC in the same stage offers the same choices.
            var items = CreateItemsForItemBox(count, CreateRandom($"{npc?.randomId}/{currentStageNumber}/ChoosingItemBox"), 0, x => rarityId == null || x.finalRarityId == rarityId);
            OpenUIRewardSelectorWithTransition(ui =>
            {
                ui.SetItems(items.ToArray());
                ui.onConfirm = uiSlot =>
                {
                    var item = uiSlot?.item;
                    // If the player can't take the item, the callback stops here, and neither the
                    // discovery record nor onFinish runs.
                    if (item == null || player?.AddItem(item, 1) != true) return;
                    AddDiscoveredItem(item);
                    onFinish?.Invoke();
                };
            });
        }

        internal static Item TryCreateItem(string itemPoolId, string affixPoolId, int star, int? stageNumber, System.Random random, Func<ConfigAccessor, bool> filter = null)
        {
            // Candidates must pass the caller's filter, the stage check and, when a player
            // character exists, both inventory capacity checks for one unit.
            var itemCfg = GetConfigRandomInPool(itemPoolId, x =>
            {
                if (filter != null && !filter(x))
                    return false;

                if (stageNumber.HasValue && !x.CanAppearInStageNumber(stageNumber.Value))
                    return false;
                
                // With no player character both null-conditional checks compare false, so capacity
                // is not enforced.
                if (playerCharacter?.CheckAddItem(x, 1, out _) == false)
                    return false;
                
                if(playerCharacter?.WillExceedMaxItemCount(x, 1, out _) == true)
                    return false;
                    
                return true;
            }, random);

            if (itemCfg == null)
                return null;

            // The affix is chosen after the item so only affixes that can attach to that item are
            // considered; a null affix pool means no affix.
            var affixCfg = affixPoolId != null ? GetConfigRandomInPool(affixPoolId, x => x.CanAffixAddToItem(itemCfg), random)  : null;
    
            // The item's own seed comes from the same generator, so a seeded generator reproduces
            // both the picks and the items.
            var item = Item.CreateWithAffix(itemCfg?.id, affixCfg?.id, random.Next());
            // Upgrades up to star times, stopping early once the item reaches its maximum star.
            for (int i = 0; i < star; i++)
            {
                if (item?.isStarMax == true)
                    break;
                
                item?.UpgradeStar(out _);
            }

            return item;
        }
        
        internal static string GetSomeFieldText(ConfigAccessor fieldConfig, int index)
        {
            if (fieldConfig == null)
            {
                return null;
            }

            var baseFieldConfig = fieldConfig.inheritConfig;
            // The argument at index is read from this config, and its meaning is taken from the
            // same index on the inherited config.
            var argStr = fieldConfig.genericFieldArgs?.Elem(index);
            var baseArgStr = baseFieldConfig?.genericFieldArgs?.Elem(index);
            
            // 特殊处理 ObjId 参数
            if(baseArgStr == "ObjId")
            {
                // When the inherited argument type is ObjId the value is a config id, shown as
                // that config's display name in yellow; an unknown id yields null.
                var obj = GetConfig(argStr);
                argStr = obj?.finalDisplayName?.AddRichTagColor(ThemeColors.yellow);
            }

            return argStr;
        }        

        internal static bool CheckConfig(ConfigAccessor c, bool checkAppear, int? stageNumber, Func<ConfigAccessor, bool> filter)
        {
            // Checks run cheapest first: abstract configs, then the caller's filter, then pool
            // appearance rules.
            if (c.isAbstract)
                return false;
            
            if (filter != null && !filter(c))
                return false;
                
            if (checkAppear && !c.CanAppearInPool(stageNumber, null, true))
                return false;
            
            return true;
        }

        internal static IEnumerable<ConfigAccessor> GetNonAbstractDerivedConfigs(ConfigAccessor obj)
        {
            if (obj?.derivedConfigs == null)
                yield break;

            foreach (var c in obj.derivedConfigs)
            {
                // Abstract configs are descended into instead of returned, so the result is every
                // concrete descendant found depth-first.
                if (c.isAbstract)
                {
                    foreach (var d in GetNonAbstractDerivedConfigs(c))
                        yield return d;
                    continue;
                }

                yield return c;
            }
        }

        internal static async Task<NetFile> UploadFile(string filePath)
        {
            // A missing file gives null instead of an upload.
            if (!File.Exists(filePath))
                return null;
                
            // FileShare.ReadWrite lets the file be read while another writer, such as the log,
            // still has it open.
            using(var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var b = new byte[fs.Length];
                fs.Read(b, 0, b.Length);              
                var f = new NetFile();
                await f.UploadBytesToServer(Path.GetFileName(filePath), b);
                return f;
            }
        }

        /// <summary>反馈窗口: 文本和日志文件一起上传</summary>
        public static UIGenericWindow OpenUIFeedback()
        {
            // Declared before the button so the click handler can close the window, which is
            // assigned once the window opens.
            UIGenericWindow w = null;
            var input = UIFactory.MultilineInputField();
            var submit = UIFactory.Button("提交".Localize(), async () =>
            {
                var text = input.text;
                // Empty feedback is ignored and the window stays open.
                if (text.IsNullOrEmpty()) return;
                w.CloseWithAnimation();
                try
                {
                    var logPath = Application.persistentDataPath + "/feedbackLog.txt";
                    // The previous log is uploaded before it is overwritten, so both the old and
                    // the current session logs are sent.
                    var prevLogFile = await UploadFile(logPath);
                    File.WriteAllText(logPath, LogManager.Instance?.GetAllLogsAsString());
                    // The save's network id doubles as its guid, and stays null if there is no
                    // save file to upload.
                    var saveFile = await UploadFile(app?.GetSaveDataPath());
                    var feedback = new NetFeedback
                    {
                        text = text,
                        appVersion = fullAppVersionCode,
                        playerNickname = playerNickname,
                        saveDataGuid = saveFile?.netId,
                        developmentStage = appConfig?.developmentStage.ToString(),
                        saveFile = saveFile,
                        logFile = await UploadFile(logPath),
                        prevLogFile = prevLogFile,
                    };
                    await feedback.UpdateToServer();
                    OpenUIMessageStrip("反馈已提交".Localize());
                }
                catch (Exception ex)
                {
                    // Any failed upload or write is logged and reported to the player instead of
                    // escaping the async click handler.
                    Debug.LogException(ex);
                    OpenUIErrorMessageStrip("反馈提交失败".Localize());
                }
            });
            w = OpenUIGenericWindow(UIFactory.Text("反馈".Localize()), input, submit);
            return w;
        }

        // =================================================================
        // doc
        // =================================================================
        internal static async Task<string> FetchGameDoc(string fileUrl)
        {
            var request = Request.Get(fileUrl);
            await request.SendWebRequest();

            // On unsupported content the error is logged and null is returned.
            if(!TryParseGameDocToSimpleJson(request.downloadHandler.text, out var t))
            {
                Debug.LogError($"[FetchConfigDataFromWPSAndSaveFile] not supported file: {fileUrl}");
            }
            
            return t;
        }

        internal static bool TryParseGameDocToSimpleJson(string text, out string r)
        {
            r = null;
            JObject json = null;
            try
            {
                // Invalid JSON is swallowed, leaving json null so the type check below rejects it.
                json = JObject.Parse(text);
            }
            catch
            {
            }

            // Only documents whose content node has type "doc" are accepted.
            if (json?["content"]?["type"]?.ToString() != "doc")
                return false;

            // Every paragraph node at any depth becomes one line made by joining its children's
            // text, e.g. a paragraph with runs "a" and "b" becomes "ab".
            r = json.DeepChildren()
                .Where(x => x is JObject o && o["type"]?.ToString() == "paragraph")
                .Select(x => x?["content"]?.Children().Select(c => c["text"]?.ToString()).JoinStrings(""))
                .ToArray()
                .JoinStrings("\n");
            return true;
        }

        internal static string QuoteMultilineText(string s)
        {
            // CRLF and the literal two-character \n are both turned into real newlines.
            s = s?.Replace("\r\n", "\n").Replace("\\n", "\n");
            // Multiline text is wrapped in triple quotes only if it neither starts nor ends with
            // them; e.g. "a\nb" becomes """a\nb""", and null stays null.
            if (s?.Contains("\n") == true && !s.StartsWith("\"\"\"") && !s.EndsWith("\"\"\""))
            {
                s = "\"\"\"" + s + "\"\"\"";
            }
            return s;
        }

    }
}
