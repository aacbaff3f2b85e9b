// The game scene, built in code as Unity would load it: one GameObject per manager, every null
// serialized field filled by reflection, prefab templates, the data folder's asset bundles, and the
// wake order the game needs. Used by the host program and by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public sealed class SceneBuilder
    {
        /// <summary>The managers the game scene holds, in wake order after ConnectDBMgr and MainMgr.
        /// DataMgr wakes first: Unity keeps it from the title scene (DontDestroyOnLoad).</summary>
        public static readonly string[] ManagerNames =
        {
            "DataMgr", "ConnectDBMgr", "MainMgr", "GameMgr", "GameUIMgr", "BattleMgr", "CharMgr", "QuestMgr",
            "BootyMgr", "StorageMgr", "DungeonMgr", "PvpMgr", "RankingMgr", "MailMgr", "AchieveMgr",
            "DailyQuestMgr", "GoalMgr", "AttendMgr", "KanoMgr", "BookMgr", "FlyRewMgr", "UseTimeMgr", "ShopMgr",
            "ReinMgr", "AdvConnectMgr", "IVCameraController", "IndexMgr", "SettingsMgr", "AdsMgr", "AdMobMgr",
            "UnityAdsMgr", "AnalyticsMgr", "BGMMgr", "CoverMgr",
        };

        /// <summary>Serialized array lengths the code needs ("Type.field" or "field"; a trailing * matches a prefix;
        /// -1: one per CharBuyData row, E_ItembuyType.MAX). Arrays not listed are empty (the code loops over them).</summary>
        public static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>
        {
            ["CharMgr.arCharAbilItem"] = 5, ["CharMgr.arCharEquipItem"] = 5, ["arCharSkillItem"] = 2, ["arCharSkillItemPp"] = 2,
            ["arLblTab"] = 3, ["arLblTabFake"] = 3, ["CharMgr.arLblEfcReinUp"] = 5,
            ["CharMgr.arCharBuyItem"] = -1, ["IndexMgr.arSprBuyChar"] = -1, ["IndexMgr.arGoBuyComp"] = -1,
            ["arGoCharInfoStar"] = 6, ["arGoCharInfoStarPp"] = 6, ["arGoIllustStar"] = 6, ["arGoCharStarUpStar"] = 6,
            ["arGoCharStarUpStarAft"] = 6, ["arGoStarUpStar"] = 6, ["arGoCharNewStar"] = 6, ["arGoEventOpenStar"] = 6,
            ["arGoStar"] = 6, ["arGoInfoStar"] = 6, ["arGoKanoStar"] = 6, ["arGoGearInfoStar"] = 6,
            ["GameUIMgr.arPopup1Button"] = 3, ["LogoutMgr.arPopup1Button"] = 1, ["GameUIMgr.arGoBotMenu"] = 5,          // menus 0..3 are opened by index
            ["AttendMgr.arAttendItem"] = 20,                                            // 20 attendance days
            ["BattleMgr.skill*"] = 2,                                                   // pools of skill effects
            ["BootyMgr.arLblInfoEfc"] = 3,                                              // Booty_EfcType.MAX
            ["BootyMgr.arLblInfoEfcSet"] = 4, ["BootyMgr.arSprInfoSetIcon"] = 4, ["BootyMgr.arLblInfoSetName"] = 4,   // Booty_ItemSetIdx.MAX
            ["BootyMgr.arTblInfoSetStar"] = 4, ["BootyMgr.arSprInfoSetBg"] = 4, ["BootyMgr.arGoInfoSetCover"] = 4,
            ["DungeonMgr.arDgItem"] = 5,                                                // Global.arStr_DgName
            ["KanoMgr.arKanoItem"] = 10, ["KanoMgr.arKanoIndexItem"] = 10,              // sKanoData.arSlot
            ["StorageMgr.arBtnTab"] = 3, ["StorageMgr.arSprBtnTab"] = 3, ["StorageMgr.arGroupStorage"] = 3,
            ["StorageMgr.arBtnCmpsTab"] = 5, ["StorageMgr.arLblCmpsTab"] = 5,
            ["StorageMgr.arEquipBoxItem"] = 9, ["StorageMgr.arEquipGetItem"] = 15,     // Global.arStrEBoxName, gear kinds
            ["UseTimeMgr.arGoBoostIcon"] = 6, ["UseTimeMgr.arLblBoostTime"] = 6,        // BOOSTTYPE
        };

        /// <summary>Component a prf* template carries, where the field name doesn't say it (prfQuestItem → QuestItem).</summary>
        public static readonly Dictionary<string, string> PrefabComponents = new Dictionary<string, string>
        {
            ["prfEmptytNoneItem"] = null, ["prfCharNoneItem"] = "CharItem", ["BookMgr.prfCharItem"] = "BookItem",
            ["prfChar"] = "CharFSM", ["prfBullet"] = "BulletController", ["prfFriendlyHpBar"] = "HpBar", ["prfEnemyHpBar"] = "HpBar",
            ["prfFriendlyDamage"] = "LblEffect", ["prfFriendlyMiss"] = "LblEffect", ["prfFriendlyHeal"] = "LblEffect",
            ["prfEnemyDamage"] = "LblEffect", ["prfEnemyMiss"] = "LblEffect", ["prfEnemyHeal"] = "LblEffect",
            ["prfSkill"] = "LblEffect", ["prfDropGold"] = "DropItem",
        };

        /// <summary>Cells of a reuse grid (the UIReuseGrid add-on): "Owner.field" → the cell component its
        /// template carries and how many cells the grid holds.</summary>
        public static readonly Dictionary<string, (string cell, int count)> ReuseGridCells = new Dictionary<string, (string cell, int count)>
        {
            ["StorageMgr.rgridCompose"] = ("ComposeItem", 15),                          // 15 fit unscrolled (svCompose)
            ["DungeonMgr.rgridDgDiff"] = ("DgDiffItem", 15),                            // a dungeon's 15 levels
            ["RankingMgr.rgridRank"] = ("RankItem", 12),                                // 12 fit unscrolled (TabMyRanking stops svRank)
        };

        /// <summary>The buttons whose state the game sets (turned off, or hidden), by the call their EventDelegate
        /// makes: "Component.Method" → the path of fields from that component to its button; [n] is the tap's int
        /// (a manager's int handler that rows call: row n's button). Where several are named, one that is shown
        /// and on takes the tap.</summary>
        public static readonly Dictionary<string, string> Buttons = new Dictionary<string, string>
        {
            ["AchieveItem.BtnGetRewPressed"] = "btnReward", ["AchieveMgr.BtnGetRewPressed"] = "achieveItemList[n].btnReward",
            ["DailyQuestItem.BtnGetRewPressed"] = "btnReward", ["DailyQuestMgr.BtnGetRewPressed"] = "dailyQuestItemList[n].btnReward",
            ["CharAbilItem.BtnBuyPressed"] = "btnBuyDia btnBuyRein", ["CharMgr.BtnAbilUpPressed"] = "arCharAbilItem[n].btnBuyDia arCharAbilItem[n].btnBuyRein",
            ["CharEquipItem.BtnSetPressed"] = "btnSet", ["CharMgr.BtnGearSetPressed"] = "arCharEquipItem[n].btnSet",
            ["CharEquipItem.BtnUnsetPressed"] = "btnUnset", ["CharMgr.BtnGearUnsetPressed"] = "arCharEquipItem[n].btnUnset",
            ["CharItem.BtnLvUpPressed"] = "btnLvUp", ["CharMgr.LvUpGold"] = "charItemList[n].btnLvUp charNoneItemList[n].btnLvUp",
            ["CharItem.BtnLvUp10Pressed"] = "btnLvUp10", ["CharMgr.LvUpGold10"] = "charItemList[n].btnLvUp10 charNoneItemList[n].btnLvUp10",
            ["CharItem.BtnLvUp100Pressed"] = "btnLvUp100", ["CharMgr.LvUpGold100"] = "charItemList[n].btnLvUp100 charNoneItemList[n].btnLvUp100",
            ["CharItem.BtnSetBattlePressed"] = "btnSetBattle", ["CharMgr.BtnSetBattlePressedAt"] = "charItemList[n].btnSetBattle charNoneItemList[n].btnSetBattle",
            ["CharItem.BtnSetNonePressed"] = "btnSetNone", ["CharMgr.BtnSetNonePressedAt"] = "charItemList[n].btnSetNone charNoneItemList[n].btnSetNone",
            ["CharBuyItem.BtnBuyPressed"] = "btnBuy", ["CharMgr.BuyNewChar"] = "arCharBuyItem[n].btnBuy",
            ["ComposeItem.BtnComposePressed"] = "btnCompose",
            ["DgDiffItem.BtnStartPressed"] = "btnStart", ["DungeonMgr.BtnDgDiffPressed"] = "arDgDiffItem[n].btnStart",
            ["DungeonItem.BtnJoinPressed"] = "btnJoin", ["DungeonMgr.BtnJoinPressed"] = "arDgItem[n].btnJoin",
            ["QuestItem.BtnLvUpPressed"] = "btnLvUp", ["QuestMgr.LvUpGold"] = "questItemList[n].btnLvUp",
            ["QuestItem.BtnLvUp10Pressed"] = "btnLvUp10", ["QuestMgr.LvUpGold10"] = "questItemList[n].btnLvUp10",
            ["QuestItem.BtnLvUp100Pressed"] = "btnLvUp100", ["QuestMgr.LvUpGold100"] = "questItemList[n].btnLvUp100",
            ["QuestItem.BtnLvUpMaxPressed"] = "btnLvUpMax", ["QuestMgr.LvUpGoldMax"] = "questItemList[n].btnLvUpMax",
            ["QuestItem.BtnRewardPressed"] = "btnReward", ["QuestMgr.GetTimeReward"] = "questItemList[n].btnReward",
            ["BootyItem.BtnLevelUpPressed"] = "btnLvUp", ["BootyMgr.LvUpItem"] = "bootyItemList[n].btnLvUp",
            ["ShopItem.BtnBuyShopPressed"] = "btnAds btnCash btnDia",
            ["CharMgr.LvUpAllChar"] = "btnAllLvUp", ["CharMgr.ReinUp1"] = "btnCharInfoRein", ["CharMgr.ReinUp10"] = "btnCharInfoRein10",
            ["CharMgr.ReinUp100"] = "btnCharInfoRein100", ["CharMgr.BtnCharInfoStarUpPressed"] = "btnCharInfoStarUp",
            ["CharMgr.BtnSetNonePressed"] = "goBtnInfoSetNone+btnInfoSetNone", ["CharMgr.BtnSetBattlePressed"] = "goBtnInfoSetBattle+btnInfoSetBattle",
            ["CharMgr.BtnStarUpOKPressed"] = "btnCharStarUpOK", ["GoalMgr.BtnGetRewPressed"] = "btnCompIndex",
            ["MailMgr.GetMailItemAll"] = "btnMailGetAll", ["MailMgr.BtnCharSelOKPressed"] = "btnCharSel",
            ["QuestMgr.BuyQuestAutoDia"] = "btnQuestAutoDia", ["QuestMgr.BuyQuestAutoGold"] = "btnQuestAutoGold",
            ["StorageMgr.BtnTabGearPressed"] = "arBtnTab[0]", ["StorageMgr.BtnTabComposePressed"] = "arBtnTab[1]",
            ["StorageMgr.BtnTabOSkillPressed"] = "arBtnTab[2]", ["StorageMgr.BtnTabCmpsWPressed"] = "arBtnCmpsTab[0]",
            ["StorageMgr.BtnTabCmpsAPressed"] = "arBtnCmpsTab[1]", ["StorageMgr.BtnTabCmpsNPressed"] = "arBtnCmpsTab[2]",
            ["StorageMgr.BtnTabCmpsRPressed"] = "arBtnCmpsTab[3]", ["StorageMgr.BtnTabCmpsEPressed"] = "arBtnCmpsTab[4]",
            ["StorageMgr.BtnOpenEBoxPressed"] = "btnEquipOpen",
            ["GameUIMgr.BtnFlyRewGetPressed"] = "goBtnFlyRewGet", ["GameUIMgr.BtnFlyRewAdsPressed"] = "goBtnFlyRewAds",
            ["BootyMgr.BtnSellBootyPressed"] = "goBtnInfoSell", ["CharMgr.BtnCharInfoAbilResetPressed"] = "goBtnCharInfoAbilReset",
            ["CharMgr.GachaRetryPressed"] = "goBtnCharNewRetry", ["CharMgr.CloseCharAndGoShop"] = "goBtnCharNewShop",
            ["KanoMgr.BtnKanoPressed"] = "goBtnKanoCurKano", ["KanoMgr.BtnSayoPressed"] = "goBtnKanoCurSayo",
        };

        /// <summary>Scene objects the scene saves inactive, which the code shows itself ("Owner.field"; an
        /// array's elements): the rein-up "+n" label pool picks an inactive label, the x10/x100 panel opens on a third tap,
        /// a one-button popup shows when opened.</summary>
        public static readonly HashSet<string> SavedHidden = new HashSet<string> { "CharMgr.arLblEfcReinUp", "CharMgr.goCharInfoReinUp", "GameUIMgr.arPopup1Button" };

        const int MaxDepth = 6;
        static readonly Assembly GameAssembly = typeof(DataMgr).Assembly;

        readonly Dictionary<Type, Component> managers = new Dictionary<Type, Component>();
        readonly List<Type> order = new List<Type>();
        readonly Dictionary<GameObject, string> bound = new Dictionary<GameObject, string>();
        GameObject prefabs;

        /// <summary>Scene objects made for serialized fields, by their "Owner/field" name.</summary>
        public IReadOnlyDictionary<GameObject, string> Bound => bound;
        public IEnumerable<Component> Managers => order.Select(t => managers[t]);

        /// <summary>Builds the scene, puts the bundles in the data folder and wakes it: the game's start.
        /// Call EngineLoop.Reset() first when a world already ran in this process.</summary>
        public static SceneBuilder Start()
        {
            var sb = new SceneBuilder();
            sb.PrepareData();
            sb.Build();
            sb.Wake();
            return sb;
        }

        // ---- managers -----------------------------------------------------------------------------

        public T Get<T>() where T : Component => (T)Get(typeof(T));
        public Component Get(Type t) => managers.TryGetValue(t, out var c) ? c : null;
        public Component Get(string typeName) => managers.Values.FirstOrDefault(c => c.GetType().Name == typeName);

        static Type FindType(string name) =>
            GameAssembly.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.Name == name);

        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>A manager: a type of the list, or a game type named *Mgr that a manager references.</summary>
        bool IsManager(Type t) =>
            managers.ContainsKey(t) || (t.Assembly == GameAssembly && typeof(MonoBehaviour).IsAssignableFrom(t)
                && !t.IsAbstract && (t.Name.EndsWith("Mgr") || ManagerNames.Contains(t.Name)));

        Component Manager(Type t)
        {
            if (managers.TryGetValue(t, out var c)) return c;
            var go = new GameObject(t.Name);
            go.SetActive(false);
            c = go.AddComponent(t);
            managers[t] = c;
            order.Add(t);
            if (t.Name == "ConnectDBMgr") go.AddComponent(FindType("SimpleSQL.SimpleSQLManager"));
            return c;
        }

        // ---- build ----------------------------------------------------------------------------------

        /// <summary>Makes every manager (inactive) and fills their null serialized fields.</summary>
        public void Build()
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            foreach (var n in ManagerNames) Manager(FindType(n) ?? throw new InvalidOperationException("no type " + n));
            for (int i = 0; i < order.Count; i++)   // grows as fields name more managers
            {
                var c = managers[order[i]];
                foreach (var comp in c.gameObject.GetComponents<Component>())
                    Fill(comp, c.gameObject.name, 0, new List<Type> { comp.GetType() });
            }
            SkillArt();
        }

        /// <summary>The skills whose PlaySkill names one target, or a list of targets (BattleMgr's calls); the others
        /// hit what stands in the box around where they play.</summary>
        static readonly HashSet<string> SingleSkills = new HashSet<string> { "skillBoundShot", "skillChargeLaser", "skillContFiring",
            "skillCruelWield", "skillDeepPoke", "skillFlameAmulet", "skillHeadShot", "skillLightning", "skillSpearRetribute", "skillSurpriseAttack" };
        static readonly HashSet<string> CountSkills = new HashSet<string> { "skillDivineJudge", "skillLavaErupt", "skillSummDagger", "skillTripleLaser" };

        /// <summary>The skill effects of BattleMgr's pools (skill*, the player's air strike among them), as their
        /// prefabs are made: its own Animator, on "trgPlay", raises SetDamage, then StopSkill; an area skill hits
        /// over the box around it.</summary>
        void SkillArt()
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var battle = Get("BattleMgr");
            var skillType = FindType("SkillController");
            if (battle == null) return;
            foreach (var pool in battle.GetType().GetFields(f).Where(x => x.FieldType == skillType.MakeArrayType()))
            {
                string range = SingleSkills.Contains(pool.Name) ? "Single" : CountSkills.Contains(pool.Name) ? "Count" : "Range";
                foreach (Component skill in (Array)pool.GetValue(battle))
                {
                    var ctl = new RuntimeAnimatorController { name = pool.Name };
                    ctl.SetClip("Play", 1.5f);
                    ctl.SetTriggerState("trgPlay", "Play");
                    ctl.AddEvent("Play", "SetDamage", 0.5f).AddEvent("Play", "StopSkill", 1.4f);
                    var anim = skill.gameObject.AddComponent<Animator>();
                    anim.runtimeAnimatorController = ctl;
                    var box = skill.gameObject.AddComponent<BoxCollider>();
                    box.size = new Vector3(8f, 10f, 10f);
                    skillType.GetField("animSkill", f).SetValue(skill, anim);
                    skillType.GetField("colBoundary", f).SetValue(skill, box);
                    var type = skillType.GetField("skillRangeType", f);
                    type.SetValue(skill, Enum.Parse(type.FieldType, range));
                }
            }
        }

        /// <summary>Loads another scene ("Logout"): the game scene unloads (its managers are disabled, which
        /// saves; DataMgr stays), then that scene's start (LogoutMgr), wired as Build wires the managers, wakes.</summary>
        public Component LoadScene(string name)
        {
            var t = FindType(name + "Mgr");
            if (t == null || !typeof(MonoBehaviour).IsAssignableFrom(t)) throw new ArgumentException("no scene " + name);
            foreach (var m in Managers) if (!(m is DataMgr)) m.gameObject.SetActive(false);
            var c = Manager(t);
            Fill(c, c.gameObject.name, 0, new List<Type> { t });
            c.gameObject.SetActive(true);
            return c;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var fi in t.GetFields(f))
                    if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute), false) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true))
                        && !fi.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                        yield return fi;
        }

        void Fill(Component c, string path, int depth, List<Type> chain)
        {
            if (c.GetType().Assembly != GameAssembly) return;
            foreach (var f in SerializedFields(c.GetType()))
            {
                var cur = f.GetValue(c);
                if (cur != null && !(cur is Object o && !o)) continue;
                var v = f.FieldType.IsArray ? MakeArray(c, f, path, depth, chain) : Make(c, f.FieldType, f.Name, path, depth, chain);
                if (v != null) f.SetValue(c, v);
            }
        }

        static int ArrayLength(Type owner, string field)
        {
            int? n = null;
            foreach (var kv in ArrayLengths)
            {
                int dot = kv.Key.IndexOf('.');
                string type = dot < 0 ? null : kv.Key.Substring(0, dot), name = kv.Key.Substring(dot + 1);
                bool nameOk = name.EndsWith("*") ? field.StartsWith(name.TrimEnd('*')) : field == name;
                bool typeOk = type == null || Enumerable.Range(0, 8).Select(i => Ancestor(owner, i)).Any(t => t?.Name == type);
                if (nameOk && typeOk && (n == null || type != null)) n = kv.Value;
            }
            if (n < 0) n = (int)Enum.Parse(FindType("E_ItembuyType"), "MAX");
            return n ?? 0;
        }

        static Type Ancestor(Type t, int i) { for (; i > 0 && t != null; i--) t = t.BaseType; return t; }

        object MakeArray(Component owner, FieldInfo f, string path, int depth, List<Type> chain)
        {
            var et = f.FieldType.GetElementType();
            int n = ArrayLength(owner.GetType(), f.Name);
            if (!typeof(Object).IsAssignableFrom(et) && !(UnitySerializes(et) && !(owner is DataMgr))) return null;
            var a = Array.CreateInstance(et, n);
            for (int i = 0; i < n; i++) a.SetValue(Make(owner, et, f.Name + "[" + i + "]", path, depth, chain), i);
            return a;
        }

        object Make(Component owner, Type t, string name, string path, int depth, List<Type> chain)
        {
            if (typeof(Component).IsAssignableFrom(t) && IsManager(t)) return Manager(t);
            if (typeof(Component).IsAssignableFrom(t) && t != typeof(Transform) && owner.GetComponent(t) is Component sib && sib != owner) return sib;
            if (name.StartsWith("prf") && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
            {
                var tpl = Template(owner.GetType(), name, t);
                return t == typeof(GameObject) ? tpl : (object)tpl.GetComponent(t);
            }
            if (t == typeof(Transform) && name == "trfSelf") return owner.transform;
            if (t == typeof(CharacterController)) return owner.GetComponent(t) ?? owner.gameObject.AddComponent(t);   // moves the unit itself
            if (t == typeof(GameObject) || t == typeof(Transform))
            {
                var go = (t == typeof(Transform) ? Twin(owner, name) : null) ?? Child(owner, name, path);
                return t == typeof(GameObject) ? go : (object)go.transform;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (depth >= MaxDepth || chain.Contains(t)) return null;
                var ct = Concrete(t);
                if (ct == null) return null;
                var go = Twin(owner, name) ?? Child(owner, name, path);
                var c = go.GetComponent(ct) ?? go.AddComponent(ct);
                chain.Add(ct);
                Fill(c, path + "/" + name, depth + 1, chain);
                chain.RemoveAt(chain.Count - 1);
                if (c is UIReuseGrid grid && ReuseGridCells.TryGetValue(owner.GetType().Name + "." + name, out var rc))
                {
                    grid.goCellPrefab = Template(owner.GetType(), name, FindType(rc.cell));
                    grid.iCellCount = rc.count;
                }
                return c;
            }
            if (owner is DataMgr) return null;   // its data is loaded, not wired
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && UnitySerializes(t.GetGenericArguments()[0]))
                return Activator.CreateInstance(t);
            if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && UnitySerializes(t)
                && t.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                && t != typeof(TextAsset))
            {
                var o = (Object)Activator.CreateInstance(t);
                o.name = name;
                return o;
            }
            return null;
        }

        /// <summary>What Unity's serializer makes of a missing value: empty arrays and lists, new [Serializable] objects.</summary>
        static bool UnitySerializes(Type t) =>
            typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)
            || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t));

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface) return t;
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>The object a Transform field trfX shares with the component field x, made for whichever
        /// of the two came first (trfTblCharBattle and tblCharBattle: the table whose children are the rows;
        /// trfTblDgDiff and the reuse grid rgridDgDiff).</summary>
        static GameObject Twin(Component owner, string name)
        {
            bool trf = name.Length > 3 && name.StartsWith("trf");
            string other = trf ? char.ToLowerInvariant(name[3]) + name.Substring(4) : "trf" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            string grid = name.StartsWith("trfTbl") ? "rgrid" + name.Substring(6) : name.StartsWith("rgrid") ? "trfTbl" + name.Substring(5) : null;
            var f = SerializedFields(owner.GetType()).FirstOrDefault(x => x.Name == other || x.Name == grid);
            if (f == null || (trf ? f.FieldType == typeof(Transform) || !typeof(Component).IsAssignableFrom(f.FieldType) : f.FieldType != typeof(Transform))) return null;
            return f.GetValue(owner) is Component c && c ? c.gameObject : null;
        }

        GameObject Child(Component owner, string name, string path)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            bound[go] = path + "/" + name;
            if (SavedHidden.Contains(owner.GetType().Name + "." + name.Split('[')[0])) go.SetActive(false);
            return go;
        }

        /// <summary>An inactive template (an active object under the inactive "Prefabs" holder, as a prefab
        /// asset is) carrying the component the code takes from it.</summary>
        GameObject Template(Type owner, string name, Type fieldType)
        {
            string key = Enumerable.Range(0, 8).Select(i => Ancestor(owner, i)?.Name + "." + name).FirstOrDefault(PrefabComponents.ContainsKey) ?? name;
            Type ct = typeof(Component).IsAssignableFrom(fieldType) ? fieldType
                : PrefabComponents.TryGetValue(key, out var cn) ? (cn == null ? null : FindType(cn)) : FindType(name.Substring(3));
            var go = new GameObject(name);
            go.transform.SetParent(prefabs.transform, false);
            if (ct == null) return go;
            var c = go.AddComponent(ct);
            Fill(c, name, 1, new List<Type> { ct });
            var animator = SerializedFields(ct).Where(f => f.FieldType == typeof(Animator)).Select(f => f.GetValue(c) as Animator).FirstOrDefault();
            if (animator != null) UnitArt(c, animator);
            return go;
        }

        /// <summary>A unit: the animation events reach the unit's CharFSM through CharAnimEvent on the
        /// Animator's object, as the unit prefab has it; the controller comes from the unit's bundle.</summary>
        static void UnitArt(Component unit, Animator animator)
        {
            var relay = FindType("CharAnimEvent");
            if (relay == null || animator.GetComponent(relay) != null) return;
            var r = animator.gameObject.AddComponent(relay);
            var f = relay.GetFields().FirstOrDefault(x => x.FieldType.IsInstanceOfType(unit));
            f?.SetValue(r, unit);
        }

        // ---- data folder ----------------------------------------------------------------------------

        /// <summary>Does what the game's asset download would: writes the placeholder bundles described by
        /// Resources/AssetBundles.json to persistentDataPath/AssetBundles/&lt;name&gt;.unity3d.</summary>
        public void PrepareData()
        {
            var desc = Path.Combine(Resources.RootPath, "AssetBundles.json");
            if (!File.Exists(desc)) return;
            var root = Path.Combine(Application.persistentDataPath, "AssetBundles");
            using var doc = JsonDocument.Parse(File.ReadAllText(desc), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            foreach (var (name, content) in BundleFiles(doc.RootElement))
            {
                var file = Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar) + ".unity3d");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, content);
            }
        }

        /// <summary>The bundle files the description names (format: see Resources/AssetBundles.json "_comment").</summary>
        static IEnumerable<(string name, string content)> BundleFiles(JsonElement root)
        {
            if (!root.TryGetProperty("bundles", out var bundles) || !root.TryGetProperty("kinds", out var kinds)) yield break;
            foreach (var b in bundles.EnumerateObject())
            {
                if (!kinds.TryGetProperty(b.Value.GetString() ?? "", out var assets)) continue;
                string last = b.Name.Substring(b.Name.LastIndexOf('/') + 1);
                string json = "{\"name\": " + JsonSerializer.Serialize(b.Name) + ", \"assets\": "
                    + assets.GetRawText().Replace("{name}", last) + "}";
                yield return (b.Name, json);
            }
        }

        // ---- wake and run ---------------------------------------------------------------------------

        /// <summary>Activates the managers: DataMgr, ConnectDBMgr, MainMgr, then the rest in list order.</summary>
        public void Wake()
        {
            foreach (var t in order.ToArray())
            {
                managers[t].gameObject.SetActive(true);
                // A second start in one process (tests, after EngineLoop.Reset): the game's own return
                // to the title clears the data its statics kept from the last world.
                if (t == typeof(DataMgr) && DataMgr.playData != null) ForgetLastWorld();
            }
        }

        /// <summary>The static part of DataMgr.ResetData (its instance here is new), and the cover count.</summary>
        static void ForgetLastWorld()
        {
            DataMgr.Instance.ResetAllValuemgr();
            Singleton<Global>.Clear();
            Singleton<StringMgr>.Clear();
            DataMgr.constData = null; DataMgr.playData = null; DataMgr.stageDatas = null; DataMgr.equipData = null;
            DataMgr.kanoData = null; DataMgr.dailyData = null; DataMgr.attendData = null;
            CoverMgr.CoverReset();
            // The statics that a new process starts with: the network clock, the ad state (AdMobMgr's slots and
            // "handlers set" flag, the stand-in's one rewarded-video object) and the return-from-main flag.
            const BindingFlags st = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            foreach (var t in new[] { typeof(TimeUtils), typeof(AdsMgr), typeof(AdMobMgr), typeof(MainMgr) })
            {
                foreach (var f in t.GetFields(st))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                t.TypeInitializer?.Invoke(null, null);
            }
            typeof(GoogleMobileAds.Api.RewardBasedVideoAd).GetField("instance", st).SetValue(null, null);
        }

        /// <summary>What an NGUI button's EventDelegate does: calls "Component.Method" (with an int argument)
        /// on the scene's manager of that type, or the first active component of that type; "Component[n].Method"
        /// picks the n-th active one (a list row, e.g. ShopItem[29]). A call whose button (Buttons) the game has
        /// turned off or hidden takes no tap, as NGUI ignores a press there.</summary>
        /// <returns>null when the call was made; else why not: nothing to call, or the button that is off.</returns>
        public string Tap(string call, int? arg = null)
        {
            int dot = call.LastIndexOf('.');
            if (dot <= 0) throw new ArgumentException("expected Component.Method: " + call);
            string type = call.Substring(0, dot), method = call.Substring(dot + 1);
            int nth = 0, br = type.IndexOf('[');
            if (br > 0 && type.EndsWith("]") && !int.TryParse(type.Substring(br + 1, type.Length - br - 2), out nth))
                throw new ArgumentException("expected Component[n].Method: " + call);
            if (br > 0) type = type.Substring(0, br);
            var target = (br < 0 ? Get(type) as MonoBehaviour : null)
                ?? Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.GetType().Name == type).ElementAtOrDefault(nth);
            if (target == null) throw new ArgumentException("no active component " + type);
            if (OffButton(target, type + "." + method, arg) is string off) return off;
            var ed = arg.HasValue ? new EventDelegate(target, method, arg.Value) : new EventDelegate(target, method);
            return ed.Execute() ? null : "nothing to call";
        }

        /// <summary>"Owner/button is off" (or hidden) when none of the call's buttons takes a tap; null when one
        /// does, or the call has none. A button joined by '+' to a GameObject field takes a tap only while both are shown.</summary>
        string OffButton(Component target, string call, int? arg)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (!Buttons.TryGetValue(call, out var spec)) return null;
            string off = null;
            foreach (var alt in spec.Split(' '))
            {
                var parts = alt.Split('+').Select(path =>
                {
                    object v = target;
                    foreach (var seg in path.Split('.'))
                    {
                        int br = seg.IndexOf('['), k = br < 0 ? -1 : seg[br + 1] == 'n' ? arg ?? -1 : int.Parse(seg.Substring(br + 1, seg.Length - br - 2));
                        v = v?.GetType().GetField(br < 0 ? seg : seg.Substring(0, br), f).GetValue(v);
                        if (br >= 0) v = v is Array a && k >= 0 && k < a.Length ? a.GetValue(k) : null;
                    }
                    return v is UIButtonIV b && b ? (go: b.gameObject, on: b.IsEnabled) : (go: v as GameObject, on: true);
                }).ToList();
                if (parts.Any(p => !p.go)) continue;
                var (go, on) = parts.FirstOrDefault(p => !p.go.activeInHierarchy || !p.on);
                if (!go) return null;
                bool shown = go.activeInHierarchy;
                if (off == null || shown) off = Name(go) + (shown ? " is off" : " is hidden") + ": the tap does nothing";
            }
            return off;
        }

        /// <summary>"Owner/field" for a scene object, else its path in the hierarchy.</summary>
        public string Name(GameObject go)
        {
            if (bound.TryGetValue(go, out var n)) return n;
            var sb = new System.Text.StringBuilder(go.name);
            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                if (bound.TryGetValue(t.gameObject, out var pn)) return pn + "/" + sb;
                sb.Insert(0, t.gameObject.name + "/");
            }
            return sb.ToString();
        }

        /// <summary>Runs frames until <paramref name="seconds"/> of game (scaled) time have passed; while the
        /// game is paused (timeScale 0) real time counts instead. Stops early on Application.Quit.</summary>
        public static void Wait(float seconds, float dt = 1f / 30f)
        {
            double end = Time.timeAsDouble + seconds - 1e-6, endReal = Time.unscaledTimeAsDouble + seconds - 1e-6;
            while (!EngineLoop.QuitRequested && Time.timeAsDouble < end && (Time.timeScale > 0f || Time.unscaledTimeAsDouble < endReal))
                EngineLoop.Frame(dt);
        }
    }
}
