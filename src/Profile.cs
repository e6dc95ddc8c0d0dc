using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Teeth
{
    /// <summary>
    /// Profile (save) owner. JSON file in persistentDataPath.
    /// Used in the hub and at the start of a run (build to start with).
    /// </summary>
    public static class Profile
    {
        static SaveData s_Data;

        static GameDatabase Db => GameDatabase.I;

        /// <summary>Profile (slot) count. New and existing saves
        /// alike: the slot is chosen in the menu before the game</summary>
        public const int SlotCount = 3;
        const string LastSlotKey = "teeth_last_slot";
        static int s_Slot;

        const int VowsVersion = 1;
        const int PitVersion = 2;

        /// <summary>Purchases made at the welcome price</summary>
        public const int WelcomePurchases = 2;
        /// <summary>Share of the price paid during the welcome discount</summary>
        public const float WelcomeFraction = 0.5f;

        /// <summary>Active profile slot (1..SlotCount)</summary>
        public static int Slot
        {
            get
            {
                // The slot is read from PlayerPrefs once and cached. OpenSlot overwrites the cache
                // directly.
                if (s_Slot < 1)
                    s_Slot = Mathf.Clamp(
                        PlayerPrefs.GetInt(LastSlotKey, 1), 1, SlotCount);
                return s_Slot;
            }
        }

        /// <summary>Slot to continue: the one last opened by the
        /// player, or failing that the most recently written existing one</summary>
        public static int LastSlot
        {
            get
            {
                int saved = Mathf.Clamp(
                    PlayerPrefs.GetInt(LastSlotKey, 1), 1, SlotCount);
                // When the remembered slot has no file, the newest existing file wins. 0 means no
                // slot exists at all.
                if (SlotExists(saved))
                    return saved;
                int result = 0;
                for (int i = 1; i <= SlotCount; i++)
                    if (SlotExists(i)
                        && (result == 0
                        || SlotTime(i) > SlotTime(result)))
                        result = i;
                return result;
            }
        }

        public static string SlotPath(int slot)
        {
            return Path.Combine(Application.persistentDataPath,
                $"teeth_save_{slot}.json");
        }

        public static string SavePath => SlotPath(Slot);

        // Old single-profile save.
        static string LegacyPath => Path.Combine(
            Application.persistentDataPath, "teeth_save.json");

        // The old save moves to slot 1 once: the profile is not lost.
        static void MigrateLegacy()
        {
            try
            {
                // The old file is moved only while slot 1 is empty, so an existing slot 1 is never
                // overwritten.
                if (File.Exists(LegacyPath)
                    && !File.Exists(SlotPath(1)))
                    File.Move(LegacyPath, SlotPath(1));
            }
            catch (Exception e)
            {
                Debug.LogWarning(
                    "Teeth: не удалось перенести старое сохранение. " + e.Message);
            }
        }

        public static bool SlotExists(int slot)
        {
            // Every existence check runs the legacy move first, so a menu that only peeks at slots
            // still sees the moved save in slot 1.
            MigrateLegacy();
            return File.Exists(SlotPath(slot));
        }

        /// <summary>Slot data for the menu (null when the slot is empty or unreadable)</summary>
        public static SaveData PeekSlot(int slot)
        {
            if (!SlotExists(slot))
                return null;
            try
            {
                return JsonUtility.FromJson<SaveData>(
                    File.ReadAllText(SlotPath(slot)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static DateTime SlotTime(int slot)
        {
            return File.GetLastWriteTime(SlotPath(slot));
        }

        /// <summary>Opens a profile: an existing one is loaded,
        /// otherwise a new game is created in it and saved.</summary>
        public static void OpenSlot(int slot)
        {
            s_Slot = Mathf.Clamp(slot, 1, SlotCount);
            PlayerPrefs.SetInt(LastSlotKey, s_Slot);
            PlayerPrefs.Save();
            // Existence is read before Load. Load builds a new game in memory for a missing file,
            // and that game is written only here.
            bool existed = SlotExists(s_Slot);
            Load();
            if (!existed)
                Save();
        }

        public static void DeleteSlot(int slot)
        {
            try
            {
                if (File.Exists(SlotPath(slot)))
                    File.Delete(SlotPath(slot));
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "Teeth: не удалось удалить сохранение. " + e.Message);
            }
            // Dropping the cache makes the next Data access load a fresh new game for the active
            // slot. Nothing is written until Save.
            if (slot == Slot)
                s_Data = null;
        }

        /// <summary>The profile has changed: the menu refreshes without
        /// reloading the scene</summary>
        public static event Action Changed;

        // Sandbox: a separate save that is read instead of the profile
        // while it is active. Never saved.
        static SaveData s_Sandbox;
        public static bool InSandbox => s_Sandbox != null;

        /// <summary>Sandbox with every cell open, the items of the given build
        /// and its archetype at the build's level</summary>
        public static void BeginSandbox(string build)
        {
            var s = new SaveData();
            // The sandbox opens every cell of the tallest grid, so any build position fits.
            for (int c = 0; c < Db.backpack.width * Archetypes.MaxRows; c++)
                s.openCells.Add(c);
            s.items.AddRange(ParseBuild(build));
            s.nextUid = s.items.Count + 1;
            var (arch, lvl) = ParseArchetype(build);
            if (Db.Archetype(arch) != null)
            {
                s.archetype = arch;
                s.archetypes.Add(new ArchetypeProgress {
                    id = arch,
                    owned = true,
                    xp = Archetypes.LevelXp[Mathf.Clamp(lvl,
                        1, Archetypes.MaxLevel) - 1] });
            }
            s_Sandbox = s;
        }

        public static void EndSandbox() { s_Sandbox = null; }

        /// <summary>Evaluates f inside a temporary sandbox; the previous
        /// state is restored even on an exception.</summary>
        public static T WithSandbox<T>(string build, Func<T> f)
        {
            // The previous sandbox is restored rather than cleared, so nested calls inside an
            // active sandbox leave the outer one in place.
            var prev = s_Sandbox;
            try
            {
                BeginSandbox(build);
                return f();
            }
            finally { s_Sandbox = prev; }
        }

        // While a sandbox is active it is returned instead of the real profile.
        public static SaveData Data
        {
            get
            {
                // The sandbox hides the profile for every reader of Data, including the shop and
                // trophy code.
                if (s_Sandbox != null) return s_Sandbox;
                // The real profile loads lazily on first access; DeleteSlot relies on this by
                // clearing s_Data.
                if (s_Data == null) Load();
                return s_Data;
            }
        }

        /// <summary>Loads the active slot; a missing, corrupted or outdated
        /// save starts a new game.</summary>
        public static void Load()
        {
            s_Data = null;
            MigrateLegacy();
            try
            {
                if (File.Exists(SavePath))
                    s_Data = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Teeth: сохранение повреждено, начинаем заново. " + e.Message);
            }
            // An unreadable file, a JSON null and an outdated version all fall back to a fresh
            // game. The old file stays until the next Save overwrites it.
            if (s_Data == null || IsOutdated(s_Data))
                s_Data = NewGame();
            Validate();
        }

        /// <summary>Saves before version 2 are not migrated: the game starts over</summary>
        public static bool IsOutdated(SaveData data)
        {
            // A null counts as not outdated; Load handles null separately.
            return data != null && data.version < 2;
        }

        public static void Save()
        {
            // CheckAchievements and the write would otherwise act on the sandbox through Data.
            if (s_Sandbox != null) return; // sandbox is never saved
            // Trophies are marked before writing, so newly finished ones are saved in the same
            // file.
            CheckAchievements();
            try { File.WriteAllText(SavePath, JsonUtility.ToJson(Data, true)); }
            catch (Exception e) { Debug.LogError("Teeth: не удалось сохранить. " + e.Message); }
            // Listeners are notified even when the write failed.
            Changed?.Invoke();
        }

        /// <summary>Debug: reset profile to start state</summary>
        public static void ResetAll()
        {
            s_Data = NewGame();
            Validate();
            Save();
        }

        /// <summary>The state has been changed straight in Data (without Save)</summary>
        public static void NotifyChanged() { Changed?.Invoke(); }

        static SaveData NewGame()
        {
            var s = new SaveData { version = 2,
                gridWidth = Db.backpack.width,
                layoutVersion = SaveData.LayoutVersion };
            var start = Db.backpack.startOpen;
            for (int y = start.yMin; y < start.yMax; y++)
                for (int x = start.xMin; x < start.xMax; x++)
                    s.openCells.Add(y * Db.backpack.width + x);
            // AddItem and Backpack work on Data, so the new profile must be in place before the
            // starting items are added.
            s_Data = s;
            foreach (var it in Db.backpack.startingItems)
                Backpack.TryAutoPlace(AddItem(it.id, 1));

            // A new player starts the tutorial from the beginning
            s.tutorialStage = 0;
            // Oaths exist from the start: nothing to migrate
            s.vowsVersion = VowsVersion;
            // The pit starts with the current rules: nothing to migrate
            s.pitVersion = PitVersion;
            // Hub places open with the tutorial: nothing to migrate
            s.hubVersion = 1;
            return s;
        }

        static void Validate()
        {
            var data = s_Data;
            // Entries whose id is no longer in the database are dropped first, so the steps below
            // can dereference configs by id.
            data.items.RemoveAll(i => Db.Item(i.id) == null);
            data.treeNodes.RemoveAll(id => Db.Node(id) == null);
            if (Db.altar != null)
                data.altarNodes.RemoveAll(id => Db.altar.Node(id) == null);
            // Bought seconds become feed levels; what lies above the cap
            // is refunded as great souls of that difficulty
            if (data.feedVersion < 1)
            {
                foreach (var dp in data.difficulties)
                {
                    int n = dp.boughtSeconds;
                    if (n > 0)
                    {
                        // Max(1, …) keeps a zero or negative secondsPerFeed in the config from
                        // dividing by zero.
                        int stays = Mathf.Min(Db.vortex.maxFeedLevels,
                            Mathf.CeilToInt(
                                n / Mathf.Max(1f, Db.vortex.secondsPerFeed)));
                        // Bought seconds were priced 1, 2, 3…, so n of them cost n(n+1)/2. The
                        // refund is that sum minus the sum for the levels kept. For example, n =
                        // 10, secondsPerFeed = 2 and a cap of 3 give stays = min(3, ceil(5)) = 3,
                        // and the refund is 55 - 6 = 49 great souls.
                        dp.greatSouls += Mathf.Max(0, n * (n + 1) / 2
                            - stays * (stays + 1) / 2);
                        dp.boughtSeconds = stays;
                    }
                }
                data.feedVersion = 1;
            }
            // Old saves do not store the stage: the tutorial counts as finished
            if (data.tutorialStage < 0) data.tutorialStage = 7;
            // Hub places of an old profile open by its tutorial stage and history
            if (data.hubVersion < 1)
            {
                int st = data.tutorialStage;
                // The thresholds are tutorial stages. The codex also needs 7 runs played.
                Open("merchant", st >= 2);
                Open("altar",    st >= 4);
                Open("pit",      st >= 6);
                Open("codex",    st >= 7
                    && data.runsPlayed >= 7);
                Open("history",  data.runHistory.Count > 0);
                data.hubVersion = 1;
            }
            // Without the shop lock no offer stays locked
            if (!ShopLockUnlocked)
                foreach (var o in data.shop) o.locked = false;
            data.shop.RemoveAll(o => Db.Item(o.itemId) == null);
            // An empty shop is restocked
            if (data.shop.Count == 0) RestockShop();
            // The hand width changes the cell indices: the saved layout is moved on
            if (data.gridWidth != Backpack.Width)
            {
                // A missing width (0) is read as 6 columns.
                int old = data.gridWidth > 0 ? data.gridWidth : 6;
                // When the stored width is 0 and the current width is 6, only the width field is
                // updated and no cells move.
                if (old != Backpack.Width)
                {
                    RemapCells(data.openCells, old);
                    foreach (var p in data.archetypes)
                        RemapCells(p.openCells, old);
                }
                data.gridWidth = Backpack.Width;
            }
            // The layout migration runs after the width remap, so it shifts cells in the current
            // width.
            MigrateLayouts(data);
            Archetypes.Validate();

            MigrateVows(data);
            MigratePit(data);
            // Profiles before the pit spending counter get it estimated from
            // feed levels, the offering and the bought tree nodes
            if (data.pitGreatSpent < 0)
            {
                int level = data.feedLevels;
                // Feed levels cost 1 + 2 + … + level, so level 3 counts as 6. The offering is
                // rounded up to whole souls: 25 points at 10 per soul counts as 3.
                data.pitGreatSpent =
                    level * (level + 1) / 2
                    + (data.offering + OfferingPerSoul - 1)
                    / OfferingPerSoul;
                // Node lookups are safe here because unknown ids were removed from treeNodes
                // above.
                foreach (string nid in data.treeNodes)
                    data.pitGreatSpent += Db.Node(nid).cost;
            }

            // An oath that no longer exists in the config is simply none taken
            data.vows.RemoveAll(id => Db.Vow(id) == null);

            // Hub places open for good
            void Open(string id, bool open)
            {
                if (open && !data.hubOpened.Contains(id))
                    data.hubOpened.Add(id);
            }

            var placed = new HashSet<Vector2Int>();
            var onGrid = data.items
                .FindAll(d => d.onGrid && d.Config != null);
            // Grid items are checked in uid order: one that stands on a closed
            // cell or overlaps an earlier item goes to storage.
            onGrid.Sort((a, b) => a.uid.CompareTo(b.uid));
            foreach (var d in onGrid)
            {
                var own = Backpack.Occupied(d);
                bool ok = true;
                foreach (var p in own)
                    if (!Backpack.IsOpen(p) || placed.Contains(p))
                        ok = false;
                if (!ok)
                    Backpack.ToStorage(d);
                else
                    foreach (var p in own) placed.Add(p);
            }
            // Every held and starting item is recorded in the codex, including ones gained before
            // discovery was tracked.
            foreach (var it in data.items)
                Discover(it.id);
            foreach (var it in Db.backpack.startingItems)
                Discover(it.id);
            // A profile without items gets the starting items again
            if (data.items.Count == 0)
                foreach (var it in Db.backpack.startingItems)
                    Backpack.TryAutoPlace(AddItem(it.id, 1));
            CheckAchievements();
        }

        // Layouts before version 2: the warrior's cells move a row up, the mage and
        // the hunter restart from their start cells with bought cells refunded in gold;
        // a hunter not handled there is shifted one column right
        static void MigrateLayouts(SaveData data)
        {
            if (data.layoutVersion >= SaveData.LayoutVersion) return;
            int width = Backpack.Width;
            // Whether the hunter was already reset in the first step
            bool hasHunter = false;
            if (data.layoutVersion < 1)
            {
                foreach (var archetype in Db.archetypes)
                {
                    bool isCurrent = archetype.id == data.archetype;
                    var p = data.archetypes.Find(
                        x => x.id == archetype.id);
                    // An archetype is touched only when it is the current one or has stored
                    // progress.
                    if (!isCurrent && p == null) continue;
                    if (archetype.id == "warrior")
                    {
                        if (isCurrent)
                        {
                            // The current archetype's cells and items live on the profile itself;
                            // stored ones live in their progress entry.
                            ShiftUp(data.openCells, width);
                            foreach (var d in data.items)
                                if (d.onGrid) d.y--;
                        }
                        else
                        {
                            ShiftUp(p.openCells, width);
                            foreach (var pl in p.layout) pl.y--;
                        }
                    }
                    else if (archetype.id == "mage"
                          || archetype.id == "hunter")
                    {
                        if (archetype.id == "hunter") hasHunter = true;
                        // Bought cells are refunded by the steps of the cell price
                        int bought = isCurrent
                            ? data.cellsBought : p.cellsBought;
                        // The k-th bought cell cost cellPriceStep × k, so 3 cells with a step of
                        // 10 refund 10 + 20 + 30 = 60 gold.
                        for (int k = 0; k < bought; k++)
                            data.gold += Db.shop.cellPriceStep * (k + 1);
                        if (isCurrent)
                        {
                            data.openCells = Archetypes.StartCells(archetype);
                            data.cellsBought = 0;
                            // Items on the grid go back into storage
                            foreach (var d in data.items)
                                if (d.onGrid) Backpack.ToStorage(d);
                        }
                        else
                        {
                            p.openCells = Archetypes.StartCells(archetype);
                            p.cellsBought = 0;
                            p.layout.Clear();
                        }
                    }
                }
            }
            // A hunter layout not reset above is shifted one cell to the right
            if (data.layoutVersion < SaveData.LayoutVersion && !hasHunter)
            {
                bool currentIsHunter = data.archetype == "hunter";
                var stored = data.archetypes.Find(x => x.id == "hunter");
                if (currentIsHunter)
                {
                    for (int i = 0; i < data.openCells.Count; i++)
                        data.openCells[i]++;
                    foreach (var d in data.items)
                        if (d.onGrid) d.x++;
                }
                else if (stored != null)
                {
                    for (int i = 0; i < stored.openCells.Count; i++)
                        stored.openCells[i]++;
                    foreach (var pl in stored.layout) pl.x++;
                }
            }
            data.layoutVersion = SaveData.LayoutVersion;
        }

        /// <summary>Row up: the top row disappears from the grid</summary>
        static void ShiftUp(List<int> cells, int width)
        {
            for (int i = 0; i < cells.Count; i++)
                cells[i] -= width;
            // Cells of the top row become negative after the shift and are removed.
            cells.RemoveAll(c => c < 0);
        }

        static void MigrateVows(SaveData data)
        {
            if (data.vowsVersion >= VowsVersion) return;
            // Before oaths: great souls of each difficulty go to the profile,
            // bought seconds become feed levels, and the best defeated difficulty
            // sets the current archetype's oath record
            int topWon = -1;
            foreach (var d in data.difficulties)
            {
                data.greatSouls += Mathf.Max(0, d.greatSouls);
                d.greatSouls = 0;
                data.feedLevels =
                    Mathf.Max(data.feedLevels, d.boughtSeconds);
                int rank = Db.difficulties.FindIndex(c =>
                    c != null && c.id == d.id);
                // The rank is the index in the difficulty list. A difficulty missing from it gives
                // -1 and never counts.
                if (d.bossDefeated && rank > topWon) topWon = rank;
            }
            if (topWon >= 0)
            {
                data.vowsUnlocked = true;
                var p = Archetypes.Progress(
                    Archetypes.Current, true);
                if (p != null)
                    p.oathRecord = Mathf.Max(p.oathRecord,
                        Db.difficulties[topWon].wrathFrom + 1);
            }
            data.vowsVersion = VowsVersion;
        }

        /// <summary>Pit migration: feed levels above the cap are refunded as
        /// great souls, an offering of version 1 is rescaled, and the offering
        /// is clamped to its maximum.</summary>
        static void MigratePit(SaveData data)
        {
            if (data.pitVersion >= PitVersion) return;
            if (data.pitVersion < 1)
            {
                int cap = Db.vortex.maxFeedLevels;
                // A save of pit version 0 with feed levels above the cap is refunded for the
                // excess.
                if (data.feedLevels > cap)
                {
                    // Souls instead of the levels above the cap
                    int levels = data.feedLevels;
                    // Feed levels cost 1, 2, 3…, so the souls refunded are the triangular sum up
                    // to feedLevels minus the one up to the cap. For example, 5 levels with a cap
                    // of 3 refund 15 - 6 = 9.
                    data.greatSouls += levels * (levels + 1) / 2
                                     - cap * (cap + 1) / 2;
                    data.feedLevels = cap;
                }
            }
            else
                // The old offering is divided by ten, rounding up
                data.offering = (data.offering + 9) / 10;
            // The clamp runs for every pre-2 save, whichever branch ran above.
            data.offering = Mathf.Clamp(data.offering,
                0, Db.vortex.offeringMax);
            data.pitVersion = PitVersion;
        }

        // Cells keep their row and column under the new width;
        // cells outside the grid are dropped.
        static void RemapCells(List<int> cells, int oldWidth)
        {
            for (int i = 0; i < cells.Count; i++)
                cells[i] = cells[i] % oldWidth >= Backpack.Width ? -1
                    : cells[i] / oldWidth * Backpack.Width + cells[i] % oldWidth;
            cells.RemoveAll(c => c < 0
                || c >= Backpack.Width * Archetypes.MaxRows);
        }

        // === Item instances ===

        public static ItemData AddItem(string id, int level)
        {
            var cfg = Db.Item(id);
            var d = new ItemData {
                uid = Data.nextUid++,
                id = id,
                level = cfg != null && cfg.noLevels ? 1
                    : Mathf.Clamp(level, 1, Db.backpack.maxLevel),
            };
            Data.items.Add(d);
            Data.itemsGained++;
            Discover(id);
            return d;
        }

        /// <summary>Items the player has held (codex)</summary>
        static void Discover(string itemId)
        {
            if (!Data.discoveredItems.Contains(itemId))
                Data.discoveredItems.Add(itemId);
        }

        /// <summary>The item has been discovered; null is not</summary>
        public static bool IsDiscovered(ItemConfig c)
        {
            return c != null && Data.discoveredItems.Contains(c.id);
        }

        /// <summary>Kills counted per weapon item.</summary>
        public static void AddWeaponKills(string itemId, int count)
        {
            if (count <= 0) return;
            // Weapon kills reuse KillCounter; the enemyId field holds the item id here.
            var k = Data.weaponKills.Find(c => c.enemyId == itemId);
            if (k == null) Data.weaponKills.Add(k = new KillCounter { enemyId = itemId });
            k.count += count;
        }

        public static int WeaponKills(ItemConfig c)
        {
            if (c == null) return 0;
            return Data.weaponKills.Find(k => k.enemyId == c.id)?.count ?? 0;
        }

        /// <summary>An enemy is known once killed or revealed.</summary>
        public static bool IsDiscovered(EnemyConfig e)
        {
            if (e == null) return false;
            if (Kills(e) > 0) return true;
            return Data.revealedEnemies?.Contains(e.id) ?? false;
        }

        public static void DiscoverAll()
        {
            foreach (var it in Db.items) Discover(it.id);
            if (Data.revealedEnemies == null)
                Data.revealedEnemies = new List<string>();
            foreach (var e in Db.enemies)
                if (!Data.revealedEnemies.Contains(e.id))
                    Data.revealedEnemies.Add(e.id);
            // The profile is saved immediately so the result survives a crash.
            Save(); // debug button: keep the result even after a crash.
        }

        public static void RemoveItem(ItemData d)
        {
            Data.items.Remove(d);
        }

        public static ItemData FindItem(int uid)
        {
            return Data.items.Find(i => i.uid == uid);
        }

        // === Oaths ===

        /// <summary>Selected oaths, in the catalogue order</summary>
        public static List<VowConfig> SelectedVows
        {
            get
            {
                var res = new List<VowConfig>();
                foreach (var c in Db.vows)
                    if (c != null && Data.vows.Contains(c.id))
                        res.Add(c);
                return res;
            }
        }

        public static bool IsVowSelected(VowConfig v)
        {
            return v != null && Data.vows.Contains(v.id);
        }

        /// <summary>Total cost of the selected oaths (0 before oaths are unlocked).</summary>
        public static int Oaths
        {
            get
            {
                if (!Data.vowsUnlocked) return 0;
                int sum = 0;
                foreach (var c in SelectedVows) sum += c.cost;
                return sum;
            }
        }

        /// <summary>Total cost of every oath in the catalogue.</summary>
        public static int TotalOaths
        {
            get
            {
                int sum = 0;
                foreach (var c in Db.vows)
                    if (c != null) sum += c.cost;
                return sum;
            }
        }

        /// <summary>Victory record on this class (-1 = not victorious on it).</summary>
        public static int OathRecord(ArchetypeConfig a)
        {
            // oathRecord stores the best oath count plus one, so 0 means no victory and maps to -1
            // here.
            return (Archetypes.Progress(a, false)?.oathRecord ?? 0) - 1;
        }

        /// <summary>Oaths this class can carry: none before oaths are unlocked,
        /// all once its record reaches the Wrath maximum, otherwise one more
        /// than its record.</summary>
        public static int OathCap(ArchetypeConfig a)
        {
            if (!Data.vowsUnlocked) return 0;
            int r = OathRecord(a);
            // Reaching the Wrath maximum lifts the cap to the full catalogue cost.
            if (r >= Db.wrathMax) return TotalOaths;
            // A record of r allows r + 1 oaths. With no victory (-1) the cap is 1 once oaths are
            // unlocked, and it is never more than the catalogue total.
            return Mathf.Min(TotalOaths, Mathf.Max(0, r) + 1);
        }

        /// <summary>Oaths the current class (and the run to start on it) can carry.</summary>
        public static int CurrentOathCap => OathCap(Archetypes.Current);

        /// <summary>The highest cap of any class.</summary>
        public static int BestOathCap
        {
            get
            {
                int best = 0;
                foreach (var a in Db.archetypes)
                    best = Mathf.Max(best, OathCap(a));
                return best;
            }
        }

        /// <summary>The oath is offered when taking it stays inside the cap.</summary>
        public static bool CanTakeVow(VowConfig v)
        {
            // Costs are summed, so an oath costing 2 needs two free points of the cap.
            return v != null && Data.vowsUnlocked && !IsVowSelected(v)
                && Oaths + v.cost <= CurrentOathCap;
        }

        /// <summary>Toggles an oath. false — the oath changed nothing.</summary>
        public static bool ToggleVow(VowConfig v)
        {
            if (v == null) return false;
            if (IsVowSelected(v)) Data.vows.Remove(v.id);
            else if (CanTakeVow(v)) Data.vows.Add(v.id);
            else return false;
            Save();
            return true;
        }

        /// <summary>Puts every oath down</summary>
        public static void ClearVows()
        {
            if (Data.vows.Count == 0) return;
            Data.vows.Clear();
            Save();
        }

        /// <summary>Puts the oaths above the cap down. true — the selection
        /// changed (for the UI message).</summary>
        public static bool TrimVows()
        {
            bool any = false;
            // While oaths are locked, Oaths reports 0, so the stored ids must be cleared
            // explicitly or they would return at unlock.
            if (!Data.vowsUnlocked && Data.vows.Count > 0)
            {
                Data.vows.Clear();
                any = true;
            }
            int cap = CurrentOathCap;
            // Oaths are removed from the end of the stored list, which is the most recently taken,
            // until the cost fits the cap.
            while (Oaths > cap && Data.vows.Count > 0)
            {
                Data.vows.RemoveAt(Data.vows.Count - 1);
                any = true;
            }
            return any;
        }

        /// <summary>Sum of the selected oaths' bonuses</summary>
        public static float VowBonus
        {
            get
            {
                if (!Data.vowsUnlocked) return 0f;
                float sum = 0f;
                foreach (var c in SelectedVows) sum += c.bonus;
                return sum;
            }
        }

        /// <summary>The difficulty implied by the selected oaths.</summary>
        public static DifficultyConfig SelectedDifficulty => Db.WrathTier(Oaths);

        // === Challenges ===

        /// <summary>The chosen challenge (null — none). Config owns the catalogue,
        /// profile owns which one has been taken.</summary>
        public static ChallengeConfig SelectedChallenge
        {
            get
            {
                if (!Data.vowsUnlocked) return null;
                return Db.Challenge(Data.challenge);
            }
        }

        /// <summary>The challenge has been completed before</summary>
        public static bool IsChallengeDone(ChallengeConfig c)
        {
            return c != null && Data.challengesDone.Contains(c.id);
        }

        public static void SelectChallenge(ChallengeConfig c)
        {
            Data.challenge = c != null ? c.id : null;
            // Choosing a challenge turns endless off, since EndlessActive requires no challenge.
            if (c != null) Data.endlessSelected = false;
            Save();
        }

        /// <summary>Marks the challenge done. true — the first time only.</summary>
        public static bool CompleteChallenge(ChallengeConfig c)
        {
            // The done list is changed in memory only; the caller must save.
            if (c == null || Data.challengesDone.Contains(c.id)) return false;
            Data.challengesDone.Add(c.id);
            return true;
        }

        // === Difficulties ===

        /// <summary>A difficulty opens when some class's oath cap reaches its threshold</summary>
        public static bool IsUnlocked(DifficultyConfig d)
        {
            // A difficulty opens by the best cap of any class, not by the current class.
            return d != null && d.wrathFrom <= BestOathCap;
        }

        // === Run and final scales ===

        /// <summary>The selected oaths reach the Wrath maximum.</summary>
        public static bool WrathFull => Oaths >= Db.wrathMax;
        public static bool EndlessOathsEnough => Oaths >= Db.endlessMinOaths;

        /// <summary>Endless run: unlocked and selected, no challenge, enough oaths
        /// and an endless config with a base difficulty</summary>
        public static bool EndlessActive
        {
            get
            {
                return Data.endlessUnlocked && Data.endlessSelected
                    && SelectedChallenge == null
                    && EndlessOathsEnough
                    && Db.endless != null && Db.endless.baseDifficulty != null;
            }
        }

        // === Victory record ===

        /// <summary>Records a victory with the given oaths for the current class.
        /// Returns the new cap when it grew, otherwise -1.</summary>
        public static int RecordVictory(int oaths)
        {
            var a = Archetypes.Current;
            // The cap is read before vowsUnlocked is set, so the first victory always reports a
            // grown cap.
            int before = OathCap(a);
            Data.vowsUnlocked = true;
            var p = Archetypes.Progress(a, true);
            if (p != null) p.oathRecord =
                Mathf.Max(p.oathRecord, oaths + 1);
            int after = OathCap(a);
            return after > before ? after : -1;
        }

        // === Build string (run start selection) ===

        /// <summary>Build = the current archetype and its level, then every
        /// functional item on the grid</summary>
        public static string BuildString()
        {
            var sb = new StringBuilder();
            var current = Archetypes.Current;
            if (current != null)
                sb.Append('!').Append(current.id).Append(':')
                  .Append(Archetypes.Level(current));
            foreach (var d in Data.items)
            {
                // A broken item is left out of the build
                if (!d.onGrid || d.Config == null || !Backpack.IsFunctional(d))
                    continue;
                if (sb.Length > 0) sb.Append(';');
                sb.Append(d.id).Append(':').Append(d.level)
                  .Append('@').Append(d.x).Append(',').Append(d.y).Append(',').Append(d.rot);
            }
            return sb.ToString();
        }

        /// <summary>The archetype and its level of a build; (null, 1) when the
        /// build has no "!id:level" part</summary>
        public static (string id, int level) ParseArchetype(string build)
        {
            if (string.IsNullOrEmpty(build) || build[0] != '!')
                return (null, 1);
            int semi = build.IndexOf(';');
            // The archetype part runs up to the first ';', or to the end when the build has no
            // items.
            string part = semi < 0 ? build.Substring(1)
                                   : build.Substring(1, semi - 1);
            var p = part.Split(':');
            int level = 1;
            // A failed parse sets level to 0, which the Max below turns into 1.
            if (p.Length > 1) int.TryParse(p[1], out level);
            return (p[0], Mathf.Max(1, level));
        }

        /// <summary>Grid items of a build string</summary>
        public static List<ItemData> ParseBuild(string build)
        {
            var list = new List<ItemData>();
            if (string.IsNullOrEmpty(build)) return list;
            // Uids are numbered from 1 within the parsed list only; they are unrelated to the
            // profile's nextUid.
            int uid = 1;
            foreach (var part in build.Split(';'))
            {
                var halves = part.Split('@');
                // A part without exactly one '@' is skipped; this also covers the archetype part.
                if (halves.Length != 2) continue;     // archetype part ('!…')
                var left = halves[0].Split(':');
                var right = halves[1].Split(',');
                if (right.Length < 2) continue;
                if (Db.Item(left[0]) == null) continue;   // unknown item id
                // A missing or unreadable level becomes 0 and is clamped up to 1.
                int.TryParse(left.Length > 1 ? left[1] : "1", out var level);
                int.TryParse(right[0], out var x);
                int.TryParse(right[1], out var y);
                int rot = 0;
                // The rotation is optional and defaults to 0.
                if (right.Length > 2) int.TryParse(right[2], out rot);
                list.Add(new ItemData {
                    uid = uid++,
                    id = left[0],
                    level = Mathf.Clamp(level, 1, Db.backpack.maxLevel),
                    onGrid = true,
                    x = x, y = y, rot = rot,
                });
            }
            return list;
        }

        // === Run start bonus ===

        public static float StartTime()
        {
            return Db.vortex.baseStartTime
                + Data.feedLevels * Db.vortex.secondsPerFeed
                + AltarSum(AltarEffect.StartTime);
        }

        /// <summary>Price of the next feed level in great souls</summary>
        public static int NextFeedPrice => Data.feedLevels + 1;

        public static bool FeedMaxed => Data.feedLevels >= Db.vortex.maxFeedLevels;

        /// <summary>Buys the next feed level. Triggers Save.</summary>
        public static bool TryFeed()
        {
            if (FeedMaxed || Data.greatSouls < NextFeedPrice) return false;
            // Counted as pit spending
            Data.pitGreatSpent += NextFeedPrice;
            Data.greatSouls -= NextFeedPrice;
            Data.feedLevels++;
            CheckAchievements();
            Save();
            return true;
        }

        // === Offering pool ===

        /// <summary>Most the offering can hold</summary>
        public static int OfferingMax => Db.vortex.offeringMax;

        /// <summary>Offering points a soul is worth (config, at least 1)</summary>
        public static int OfferingPerSoul =>
            Mathf.Max(1, Db.vortex.offeringPerSoul);

        /// <summary>Souls needed to fill the offering, capped by the balance.</summary>
        public static int OfferingPlan =>
            Mathf.Clamp(
                (Mathf.Max(0, OfferingMax - Data.offering)
                    + OfferingPerSoul - 1) / OfferingPerSoul,
                0, Mathf.Max(0, Data.greatSouls));

        /// <summary>Offers the full plan. Returns how many offering
        /// rewards this opened at once (-1 — nothing to offer).</summary>
        public static int OfferAll()
        {
            int souls = OfferingPlan;
            if (souls <= 0) return -1;
            int step = Mathf.Max(1, Db.vortex.offeringStep);
            // Read before the offering grows, so the return value counts only the thresholds
            // crossed by this call.
            int was = Data.offering / step;
            Data.greatSouls -= souls;
            Data.pitGreatSpent += souls;
            Data.offering = Mathf.Min(OfferingMax,
                Data.offering + souls * OfferingPerSoul);
            CheckAchievements();
            Save();
            // Counts the step thresholds crossed by this offer. For example, with step 25, going
            // from 20 to 90 points opens 3 - 0 = 3 rewards.
            return Data.offering / step - was;
        }

        public static bool OfferingUnlocked(string key)
        {
            var rewards = Db.vortex.offeringRewards;
            if (rewards == null || string.IsNullOrEmpty(key)) return false;
            for (int i = 0; i < rewards.Length; i++)
                if (rewards[i].unlock == key && OfferingRewardOpen(i))
                    return true;
            return false;
        }

        /// <summary>A tree node without a required offering is always visible;
        /// otherwise its offering reward must be open</summary>
        public static bool NodeVisible(TreeNodeConfig n)
        {
            return n != null && (string.IsNullOrEmpty(n.requiredOffering)
                 || OfferingUnlocked(n.requiredOffering));
        }

        /// <summary>The offering has reached the reward at the given index</summary>
        public static bool OfferingRewardOpen(int index)
        {
            // Reward i opens at (i + 1) × step points. For example, with step 25, reward 0 opens
            // at 25 and reward 2 at 75.
            return Data.offering >= (index + 1)
                 * Mathf.Max(1, Db.vortex.offeringStep);
        }

        // === Great tree ===

        public static bool HasNode(TreeNodeConfig n)
        {
            return n != null && Data.treeNodes.Contains(n.id);
        }

        public static bool Has(TreeEffect effect)
        {
            // Any one owned node of the effect is enough.
            return Node(effect) != null;
        }

        /// <summary>An unlocked node of the given function (first one)</summary>
        public static TreeNodeConfig Node(TreeEffect effect)
        {
            foreach (var n in Db.treeNodes)
                if (n.effect == effect && HasNode(n)) return n;
            return null;
        }

        /// <summary>Sum of the unlocked nodes' values by function (0 when none)</summary>
        public static float TreeSum(TreeEffect effect)
        {
            float sum = 0f;
            foreach (var n in Db.treeNodes)
                if (n.effect == effect && HasNode(n)) sum += n.value;
            return sum;
        }

        public static bool CanBuyNode(TreeNodeConfig n)
        {
            return NodeVisible(n) && !HasNode(n)
                && (n.requires == null || HasNode(n.requires))
                && Data.greatSouls >= n.cost;
        }

        /// <summary>Unlocks the node and pays the souls for it. Triggers Save.</summary>
        public static bool TryBuyNode(TreeNodeConfig n)
        {
            if (!CanBuyNode(n)) return false;
            Data.greatSouls -= n.cost;
            // Counted as pit spending
            Data.pitGreatSpent += n.cost;
            Data.treeNodes.Add(n.id);
            CheckAchievements();
            Save();
            return true;
        }

        // === Altar of souls ===

        static AltarConfig Altar => Db.altar;

        /// <summary>The node is unlocked (the altar root always is)</summary>
        public static bool AltarOwns(AltarNode n)
        {
            // The root counts as owned without being stored, so it does not add to the bought
            // count that sets the altar price.
            return n != null && (n.id == Altar.rootId
                || Data.altarNodes.Contains(n.id));
        }

        /// <summary>Not owned, and at least one of the node's neighbours is</summary>
        public static bool AltarReachable(AltarNode n)
        {
            if (n == null || AltarOwns(n)) return false;
            foreach (var nb in Altar.Neighbours(n))
                if (AltarOwns(nb)) return true;
            return false;
        }

        /// <summary>The cost of the next node by the count already bought</summary>
        public static int AltarNextCost => Altar.CostAfter(Data.altarNodes.Count);

        public static bool TryBuyAltarNode(AltarNode n)
        {
            // The cost is read before the purchase changes the count.
            int cost = AltarNextCost;
            // AltarNextCost depends on the bought count, which the Add below increases.
            if (!AltarReachable(n) || Data.souls < cost) return false;
            Data.souls -= cost;
            Data.altarNodes.Add(n.id);
            CheckAchievements();
            Save();
            return true;
        }

        /// <summary>Sum of the unlocked nodes' values by function (0 when none)</summary>
        public static float AltarSum(AltarEffect effect)
        {
            if (Altar == null) return 0f;
            float sum = 0f;
            foreach (var n in Altar.nodes)
                if (n.effect == effect && AltarOwns(n)) sum += n.value;
            return sum;
        }

        /// <summary>Rounded sum (counts such as free rerolls, extra hearts)</summary>
        public static int AltarCount(AltarEffect effect)
        {
            return Mathf.RoundToInt(AltarSum(effect));
        }

        public static float WeaponDamageMultiplier
            => 1f + AltarSum(AltarEffect.WeaponDamage);
        public static float ElementDamageMultiplier
            => 1f + AltarSum(AltarEffect.ElementDamage);
        /// <summary>Attack interval scale (at least 0.2).</summary>
        public static float AttackSpeedMultiplier
            => Mathf.Max(0.2f, 1f - AltarSum(AltarEffect.AttackSpeed));
        public static float ArtifactCooldownMultiplier
            => Mathf.Max(0.2f, 1f - AltarSum(AltarEffect.ArtifactCooldown));

        /// <summary>Player hearts at the start: config + the altar bonus (at most 6)</summary>
        public static int StartHearts()
        {
            // Hearts are capped at 6 whatever the config and the altar add.
            return Mathf.Min(6, Db.player.hearts
                + AltarCount(AltarEffect.MaxHearts));
        }

        // === Trophies (achievements) ===

        /// <summary>Items unlocked by finished trophies</summary>
        public static List<ItemConfig> AchievementItems()
        {
            var list = new List<ItemConfig>();
            foreach (var a in Db.achievements)
            {
                if (!Data.achievements.Contains(a.id)) continue;
                foreach (var c in a.unlocks)
                    if (!list.Contains(c)) list.Add(c);
            }
            return list;
        }

        /// <summary>Reward items: finished trophies, then completed challenges
        /// and open offering rewards.</summary>
        public static List<ItemConfig> RewardItems()
        {
            var list = AchievementItems();
            foreach (var c in Db.challenges)
                if (c != null && c.reward != null
                    && IsChallengeDone(c) && !list.Contains(c.reward))
                    list.Add(c.reward);
            var rewards = Db.vortex != null
                ? Db.vortex.offeringRewards : null;
            if (rewards != null)
                for (int i = 0; i < rewards.Length; i++)
                {
                    var c = OfferingUnlock.ItemOf(rewards[i].unlock);
                    if (c != null && OfferingRewardOpen(i)
                        && !list.Contains(c))
                        list.Add(c);
                }
            return list;
        }

        /// <summary>The chest pool of a given difficulty together with the reward items.</summary>
        public static List<ItemConfig> ChestPool(DifficultyConfig d)
        {
            var list = new List<ItemConfig>(d.chestPool);
            foreach (var c in RewardItems()) if (!list.Contains(c)) list.Add(c);
            return list;
        }

        /// <summary>Shop pool: the chest pools of every unlocked difficulty
        /// plus the reward items</summary>
        public static List<ItemConfig> ShopPool()
        {
            var list = new List<ItemConfig>();
            foreach (var d in Db.difficulties)
            {
                if (!IsUnlocked(d)) continue;
                foreach (var c in d.chestPool)
                    if (!list.Contains(c)) list.Add(c);
            }
            foreach (var c in RewardItems()) if (!list.Contains(c)) list.Add(c);
            return list;
        }

        /// <summary>Reroll is available with a paid or a free reroll altar node</summary>
        public static bool ShopRerollUnlocked
            => AltarSum(AltarEffect.ShopReroll) > 0f
            || AltarSum(AltarEffect.FreeRerolls) > 0f;

        /// <summary>Rerolls still free on the current shop</summary>
        public static int FreeRerolls
            => Mathf.Max(0, AltarCount(AltarEffect.FreeRerolls)
                          - Data.freeRerollsUsed);

        public static bool ShopLockUnlocked
            => AltarSum(AltarEffect.ShopLock) > 0f;

        /// <summary>New shop: the reroll streak and free rerolls reset, the shelves refill.</summary>
        public static void RestockShop()
        {
            ResetRerollStreak();
            Data.freeRerollsUsed = 0;
            FillShop();
        }

        /// <summary>Clears every offer that is not locked, is sold or unknown, fits the
        /// shelf count to the config and fills the empty shelves from the pool.</summary>
        static void FillShop()
        {
            var pool = ShopPool();

            var offers = Data.shop;
            // Only locked, unsold offers of a known item keep their shelf. The others become null
            // placeholders so they are refilled in place, and shelf order is preserved.
            for (int i = 0; i < offers.Count; i++)
                if (!offers[i].locked || offers[i].sold
                    || Db.Item(offers[i].itemId) == null)
                    offers[i] = null;
            // The number of shelves comes from the config
            while (offers.Count < Db.shop.offerCount)
                offers.Add(null);
            if (offers.Count > Db.shop.offerCount)
                offers.RemoveRange(Db.shop.offerCount,
                    offers.Count - Db.shop.offerCount);
            for (int i = 0; i < offers.Count; i++)
            {
                // With an empty pool the placeholder stays null and is removed below, so the shop
                // can hold fewer offers than offerCount.
                if (offers[i] != null || pool.Count == 0) continue;
                var c = pool[Random.Range(0, pool.Count)];
                offers[i] = new ShopOffer {
                    itemId = c.id,
                    level = c.noLevels ? 1 : RollItemLevel(),
                };
            }
            // Shelves still empty after filling are dropped, so no null ever remains in Data.shop.
            offers.RemoveAll(o => o == null);
        }

        /// <summary>Item level: higher levels roll by the chance of each unlocked
        /// difficulty, highest first; otherwise level 1</summary>
        public static int RollItemLevel()
        {
            var weights = Db.shop.tierChanceByDifficulty;
            float roll = Random.value;
            // The loop walks from the highest difficulty down to index 1, and each difficulty's
            // weight takes a slice of one roll. For example, with weights [_, 0.3, 0.1] and a roll
            // of 0.35, index 2 misses (0.35 ≥ 0.1, leaving 0.25) and index 1 hits, giving level 2.
            // Index 0 is never rolled and falls through to level 1.
            for (int i = Db.difficulties.Count - 1; i >= 1; i--)
            {
                if (weights == null || i >= weights.Length
                    || !IsUnlocked(Db.difficulties[i])) continue;
                if (roll < weights[i])
                    return Mathf.Clamp(i + 1, 1, Db.backpack.maxLevel);
                // Difficulties that are locked or have no weight are skipped without consuming any
                // of the roll.
                roll -= weights[i];
            }
            return 1;
        }

        /// <summary>The next paid reroll starts a new streak</summary>
        public static void ResetRerollStreak() { Data.rerollStreak = 0; }

        // === Shop ===

        /// <summary>Next paid reroll price: a growing fraction of the gold held at the
        /// start of the streak (anchor*(fraction + step*n)), at least the min price
        /// and at most the max price (max 0 — no limit).</summary>
        public static int RerollPrice
        {
            get
            {
                int n = Data.rerollStreak;
                // The first paid reroll of a streak anchors on the gold held now. Later ones use
                // the gold stored when the streak began, so the price does not fall as gold is
                // spent.
                int anchor = n == 0 ? Data.gold : Data.rerollBaseGold;
                float frac = Db.shop.rerollGoldFraction
                           + Db.shop.rerollFractionStep * n;
                // For example, an anchor of 200, a fraction of 0.1 and a step of 0.05 give 200 ×
                // 0.2 = 40 at streak 2, before the min and max are applied.
                int price = Mathf.Max(Db.shop.rerollMinPrice,
                                      Mathf.RoundToInt(anchor * frac));
                return Db.shop.rerollMaxPrice > 0
                    ? Mathf.Min(price, Db.shop.rerollMaxPrice)
                    : price;
            }
        }

        /// <summary>Reroll: new shelves, free or for RerollPrice. Triggers Save.</summary>
        public static bool TryRerollShop()
        {
            // Free rerolls cost no gold and do not raise the streak
            if (FreeRerolls > 0)
            {
                Data.freeRerollsUsed++;
                AddStat("rerolls", 1);
                FillShop();
                Save();
                return true;
            }
            // Without a paid reroll node, only free rerolls are possible.
            if (AltarSum(AltarEffect.ShopReroll) <= 0f
                || Data.gold < RerollPrice) return false;
            // The price is taken before the streak and the anchor change, so the player pays what
            // RerollPrice showed.
            int paid = RerollPrice;
            // The anchor must be stored before rerollStreak becomes non-zero. After that,
            // RerollPrice reads rerollBaseGold instead of gold.
            if (Data.rerollStreak == 0) Data.rerollBaseGold = Data.gold; // streak start
            Data.rerollStreak++;
            Data.gold -= paid;
            AddStat("rerolls", 1);
            FillShop();
            Save();
            return true;
        }

        /// <summary>Keeps the offer for the next shop or releases it</summary>
        public static void ToggleLock(ShopOffer offer)
        {
            // Sold offers cannot be locked, so FillShop always clears a sold shelf.
            if (!ShopLockUnlocked || offer == null || offer.sold) return;
            offer.locked = !offer.locked;
            Save();
        }

        /// <summary>An item of the same id and level is already owned and
        /// the level can still grow</summary>
        public static bool HasMergePair(ItemConfig c, int level)
        {
            return c != null && !c.noLevels && level < Db.backpack.maxLevel
                && Data.items.Exists(d => d.id == c.id
                    && d.level == level);
        }

        /// <summary>The first purchases are made at the welcome price</summary>
        public static bool WelcomeDiscount => Data.shopPurchases < WelcomePurchases;

        public static int BuyPrice(ItemConfig c, int level = 1)
        {
            int full = RegularBuyPrice(c, level);
            return WelcomeDiscount
                ? Mathf.Min(full, Mathf.Max(1, Mathf.RoundToInt(c.PriceAtLevel(level)
                                                * WelcomeFraction)))
                : full;
        }

        public static int RegularBuyPrice(ItemConfig c, int level = 1)
        {
            return Mathf.Max(1, Mathf.RoundToInt(c.PriceAtLevel(level)
                * Mathf.Max(0.2f, 1f - AltarSum(AltarEffect.ShopDiscount))));
        }

        public static int SellPrice(ItemData d)
        {
            // The altar sell bonus is added to 1, so a bonus of 0.5 pays 1.5 times the sell
            // fraction.
            return Mathf.Max(1, Mathf.RoundToInt(d.Config.PriceAtLevel(d.level)
                * Db.shop.sellFraction * (1f + AltarSum(AltarEffect.SellBonus))));
        }

        /// <summary>Buys a shelf item into storage. Triggers Save.</summary>
        public static bool TryBuyOffer(ShopOffer offer)
        {
            var c = Db.Item(offer.itemId);
            if (c == null || offer.sold
                || Data.gold < BuyPrice(c, offer.Level)
                || !Backpack.StorageHasRoom(c))
                return false;
            // The price is computed again before shopPurchases is incremented, so the welcome
            // discount still applies to this purchase.
            Data.gold -= BuyPrice(c, offer.Level);
            offer.sold = true;
            offer.locked = false;
            AddItem(c.id, offer.Level);
            Data.shopPurchases++;
            CheckAchievements();
            Save();
            return true;
        }

        /// <summary>Sells the storage items that don't fit; returns their names
        /// and the gold gained</summary>
        public static List<string> SellOverflow(out int gold)
        {
            gold = 0;
            var names = new List<string>();
            // The items returned here are sold and removed from the profile. Gold is added, but
            // nothing is saved.
            foreach (var d in Backpack.EnsureStoragePositions(Backpack.StorageItems()))
            {
                gold += SellPrice(d);
                names.Add(d.Config.Name);
                RemoveItem(d);
            }
            Data.gold += gold;
            return names;
        }

        /// <summary>Sells a stored item. Triggers Save.</summary>
        public static void Sell(ItemData d)
        {
            Data.gold += SellPrice(d);
            RemoveItem(d);
            Save();
        }

        /// <summary>Context phrase; pools do not repeat the last one</summary>
        public static string NextPhrase(List<string> pool, int poolId)
        {
            if (pool == null || pool.Count == 0) return "";
            int i = Random.Range(0, pool.Count);
            // Keys are packed as poolId * 100 + index, so two pools only get distinct keys while
            // each holds fewer than 100 phrases. On a repeat, a random offset of 1..Count-1 picks
            // any other index, so a pool of two always switches.
            if (pool.Count > 1 && poolId * 100 + i == Data.lastPhrase)
                i = (i + 1 + Random.Range(0, pool.Count - 1)) % pool.Count;
            Data.lastPhrase = poolId * 100 + i;
            return pool[i];
        }

        // === Trophies ===

        /// <summary>Lifetime kill counter.</summary>
        public static void AddKill(string enemyId, int count = 1)
        {
            var k = Data.kills.Find(c => c.enemyId == enemyId);
            if (k == null) Data.kills.Add(k = new KillCounter { enemyId = enemyId });
            k.count += count;
        }

        /// <summary>Lifetime kills of an enemy; null — the total of all enemies.</summary>
        public static int Kills(EnemyConfig e)
        {
            if (e == null)
            {
                int sum = 0;
                foreach (var c in Data.kills) sum += c.count;
                return sum;
            }
            return Data.kills.Find(c => c.enemyId == e.id)?.count ?? 0;
        }

        /// <summary>How far the given trophy has come</summary>
        public static int AchievementProgress(AchievementConfig a)
        {
            switch (a.type)
            {
                // Each trophy type reads its own counter; unlisted types count kills of a.enemy.
                case AchievementType.ShrineBonuses: return Data.shrineBonuses;
                case AchievementType.ElementStacks: return Data.elementStacks;
                case AchievementType.WeaponKills:   return WeaponKills(a.weapon);
                // Negative means the counter was never estimated and counts as 0.
                case AchievementType.PitSouls:      return Mathf.Max(0, Data.pitGreatSpent);
                case AchievementType.Runs:          return Data.runsPlayed;
                case AchievementType.ShopPurchases: return Data.shopPurchases;
                case AchievementType.RemainsBroken: return Data.remainsBroken;
                case AchievementType.MinionKills:   return Data.minionKills;
                case AchievementType.AltarNodes:    return Data.altarNodes.Count;
                case AchievementType.Total:         return StatTotal(a.stat);
                case AchievementType.BestRun:       return StatBest(a.stat);
                case AchievementType.GoldHeld:      return Data.gold;
                case AchievementType.ItemLevel:     return MaxItemLevel();
                case AchievementType.Challenge:     return IsChallengeDone(a.challenge) ? 1 : 0;
                case AchievementType.HubPlace:      return Data.hubOpened.Contains(a.stat) ? 1 : 0;
                default:                            return Kills(a.enemy);
            }
        }

        /// <summary>Total counter by key; 0 — not recorded</summary>
        public static int StatTotal(string key)
        {
            return Data.statTotals.Find(c => c.enemyId == key)?.count ?? 0;
        }

        /// <summary>Best value by key; 0 — not recorded yet</summary>
        public static int StatBest(string key)
        {
            return Data.statBests.Find(c => c.enemyId == key)?.count ?? 0;
        }

        /// <summary>Counter only goes up, lifetime</summary>
        public static void AddStat(string key, int amount)
        {
            // Non-positive amounts and empty keys are ignored, so totals never decrease.
            if (amount <= 0 || string.IsNullOrEmpty(key)) return;
            var c = Data.statTotals.Find(x => x.enemyId == key);
            if (c == null) Data.statTotals.Add(c = new KillCounter { enemyId = key });
            c.count += amount;
        }

        /// <summary>Best value of one run (max, not a sum)</summary>
        public static void RecordStat(string key, int value)
        {
            if (value <= 0 || string.IsNullOrEmpty(key)) return;
            var c = Data.statBests.Find(x => x.enemyId == key);
            if (c == null) Data.statBests.Add(c = new KillCounter { enemyId = key });
            // Max keeps the best single run rather than a sum.
            c.count = Mathf.Max(c.count, value);
        }

        /// <summary>The highest item level owned</summary>
        static int MaxItemLevel()
        {
            int best = 0;
            foreach (var d in Data.items) best = Mathf.Max(best, d.level);
            return best;
        }

        /// <summary>Trophy has been finished (the reward may or may not have been picked)</summary>
        public static bool IsDone(AchievementConfig a)
        {
            return a != null && Data.achievements.Contains(a.id);
        }

        /// <summary>The reward is waiting for a pick: finished, has a reward, not yet picked</summary>
        public static bool CanClaim(AchievementConfig a)
        {
            return IsDone(a) && a.HasReward && !Data.claimedAchievements.Contains(a.id);
        }

        /// <summary>Some reward waits for a pick (hub button lights up)</summary>
        public static bool HasUnclaimedRewards()
        {
            foreach (var a in Db.achievements)
                if (CanClaim(a)) return true;
            return false;
        }

        /// <summary>Picks the reward of the finished trophy. Triggers Save.</summary>
        public static bool TryClaim(AchievementConfig a)
        {
            if (!CanClaim(a)) return false;
            Give(a);
            Save();
            return true;
        }

        /// <summary>Picks every waiting reward. Rewards can finish further trophies,
        /// so the round repeats (at most 8 rounds).</summary>
        public static int ClaimAll()
        {
            int got = 0;
            // Each round grants rewards and then re-checks trophies that the granted souls, gold
            // or great souls may have finished. Eight rounds limit the chain.
            for (int round = 0; round < 8; round++)
            {
                bool any = false;
                foreach (var a in Db.achievements)
                {
                    // Claimed ids are added in Give, so CanClaim prevents a reward from being
                    // granted twice across rounds.
                    if (a == null || !CanClaim(a)) continue;
                    Give(a);
                    got++;
                    any = true;
                }
                if (!any) break;
                CheckAchievements(); // rewards may finish more trophies
            }
            if (got > 0) Save();
            return got;
        }

        static void Give(AchievementConfig a)
        {
            Data.souls += a.rewardSouls;
            Data.gold += a.rewardGold;
            // Negative great-soul rewards are ignored; soul and gold rewards are added as they
            // are.
            Data.greatSouls += Mathf.Max(0, a.rewardGreatSouls);
            Data.claimedAchievements.Add(a.id);
        }

        /// <summary>Marks the trophies whose progress reached the goal as done.
        /// Returns the newly finished ones.</summary>
        public static List<AchievementConfig> CheckAchievements()
        {
            var earned = new List<AchievementConfig>();
            foreach (var a in Db.achievements)
            {
                // Once a trophy is marked done it stays done, even if its progress (such as gold
                // held) later falls.
                if (Data.achievements.Contains(a.id)) continue;
                // killCount serves as the goal for every trophy type, not only kills.
                if (AchievementProgress(a) < a.killCount) continue;
                Data.achievements.Add(a.id);
                earned.Add(a);
            }
            return earned;
        }
    }
}
