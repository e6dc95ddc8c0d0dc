/*
 * Manages a grid backpack on top of the profile's save data. Each item is either on the grid
 * (onGrid, with x, y and rot) or in a fixed storage area (sx and sy, where sx < 0 means it has no
 * storage spot yet). ShapeCells rotates and normalises a shape, Occupied moves it to an anchor,
 * and the placement, contact and link tests all work on those absolute cell lists. Links are
 * rebuilt on each call: Links collects direct contacts plus mirror reflections from Phantoms, and
 * BridgedLinks adds links through bridge items. IsInactive, IsShadowed and HeartCostActive then
 * decide which links take effect. Open cells are stored as flat indices y * Width + x, and buying
 * cells or OpenAll persists them through Profile.Save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    /// <summary>
    /// Player-facing backpack: buy cells with gold, drag items onto the grid, link them
    /// by shared boundary. Companions link to weapons, weapon-linking items link to weapons too.
    /// </summary>
    public static class Backpack
    {
        /// <summary>
        /// Storage dimensions are separate from the grid's Width and Height; the storage holds 8 *
        /// 30 = 240 cells.
        /// </summary>
        public const int StorageColumns = 8;
        public const int StorageRows = 30;
        public const int StorageCapacity = StorageColumns * StorageRows;
        private static BackpackConfig Cfg => GameDatabase.I.backpack;
        private static SaveData Data => Profile.Data;

        public static int Width => Cfg.width;
        /// <summary>
        /// Height follows the row count of the current archetype layout when there is one and falls
        /// back to the configured height; Width always comes from the config.
        /// </summary>
        public static int Height => Archetypes.Current?.layout?.Length ?? Cfg.height;

        /// <summary>
        /// Turns every shape cell a quarter turn (rot &amp; 3) times, then shifts all cells so the
        /// smallest x and y are zero; masking also wraps out-of-range rot, e.g. -1 &amp; 3 = 3.
        /// </summary>
        public static List<Vector2Int> ShapeCells(ItemConfig c, int rot)
        {
            var cells = new List<Vector2Int>(c.cells.Count);
            int mx = int.MaxValue, my = int.MaxValue;
            foreach (var cell in c.cells)
            {
                Vector2Int p = cell;
                for (int r = 0; r < (rot & 3); r++)
                    p = new Vector2Int(-p.y, p.x);            // rotate about origin
                cells.Add(p);
                mx = Mathf.Min(mx, p.x);
                my = Mathf.Min(my, p.y);
            }
            // After this shift an anchor (x, y) passed to Occupied is the corner of the shape's
            // bounding box; for an empty shape the loop never runs, so the unused int.MaxValue
            // minimums do no harm.
            for (int i = 0; i < cells.Count; i++) cells[i] -= new Vector2Int(mx, my);
            return cells;
        }

        /// <summary>
        /// The bounding box is the largest normalised coordinate plus one on each axis, e.g. an L
        /// of (0,0),(0,1),(1,1) gives (2,2); an empty shape gives (0,0).
        /// </summary>
        public static Vector2Int ShapeSize(ItemConfig c, int rot)
        {
            Vector2Int s = Vector2Int.zero;
            foreach (var p in ShapeCells(c, rot)) s = Vector2Int.Max(s, p + Vector2Int.one);
            return s;
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it freely; CupCounts sorts it.
        /// </summary>
        public static List<Vector2Int> Occupied(ItemConfig c, int x, int y, int rot)
        {
            var cells = ShapeCells(c, rot);
            for (int i = 0; i < cells.Count; i++) cells[i] += new Vector2Int(x, y);
            return cells;
        }

        public static List<Vector2Int> Occupied(ItemData d) => Occupied(d.Config, d.x, d.y, d.rot);

        /// <summary>
        /// A cell counts as open only if it is inside Width/Height, the archetype has the cell, and
        /// its flat index is bought; e.g. with Width 6 the cell (2,3) is index 20.
        /// </summary>
        public static bool InBounds(Vector2Int p) => p.x >= 0 && p.y >= 0 && p.x < Width && p.y < Height;
        public static bool Exists(Vector2Int p) => InBounds(p) && Archetypes.HasCell(p);
        public static bool IsOpen(Vector2Int p) => Exists(p) && Data.openCells.Contains(p.y * Width + p.x);

        /// <summary>
        /// Scans every on-grid item and rebuilds its cells, returning the first one that covers p;
        /// ignoreUid lets a dragged item ignore its own old position.
        /// </summary>
        public static ItemData ItemAt(Vector2Int p, int ignoreUid = -1)
        {
            foreach (var d in Data.items)
            {
                if (!d.onGrid || d.uid == ignoreUid) continue;
                foreach (var c in Occupied(d)) if (c == p) return d;
            }
            return null;
        }

        /// <summary>
        /// Every target cell must be open and free of any other on-grid item; the item being moved
        /// is skipped through ignoreUid.
        /// </summary>
        public static bool CanPlace(ItemConfig c, int x, int y, int rot, int ignoreUid)
        {
            foreach (var p in Occupied(c, x, y, rot))
            {
                if (!IsOpen(p)) return false;
                if (ItemAt(p, ignoreUid) != null) return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing is changed unless the placement is valid; rot is stored masked to 0..3, and any
        /// storage coordinates are left as they were.
        /// </summary>
        public static bool Place(ItemData d, int x, int y, int rot)
        {
            if (!CanPlace(d.Config, x, y, rot, d.uid)) return false;
            d.onGrid = true;
            d.x = x;
            d.y = y;
            d.rot = rot & 3;
            return true;
        }

        /// <summary>
        /// Maps each storage cell to the item on it, skipping grid items, the excluded item, items
        /// without a spot (sx &lt; 0) and items without a config; if items overlap, the later item
        /// in the list wins the cell.
        /// </summary>
        public static Dictionary<Vector2Int, ItemData> StorageOccupancy(ItemData except = null)
        {
            var occ = new Dictionary<Vector2Int, ItemData>();
            foreach (var d in Data.items)
            {
                if (d.onGrid || d == except || d.sx < 0 || d.Config == null) continue;
                foreach (var c in ShapeCells(d.Config, d.rot))
                    occ[new Vector2Int(d.sx + c.x, d.sy + c.y)] = d;
            }
            return occ;
        }

        public static bool FitsStorage(ItemConfig cfg, int rot, int x, int y,
                                       Dictionary<Vector2Int, ItemData> occ)
        {
            foreach (var c in ShapeCells(cfg, rot))
            {
                var p = new Vector2Int(x + c.x, y + c.y);
                // A shape fits only if all of its cells stay inside the 8 by 30 area and none are
                // already in occ.
                if (p.x < 0 || p.x >= StorageColumns || p.y < 0 || p.y >= StorageRows || occ.ContainsKey(p))
                    return false;
            }
            return true;
        }

        public static bool FindStorageSpot(ItemConfig cfg, ref int rot,
                                           Dictionary<Vector2Int, ItemData> occ, out Vector2Int at)
        {
            // Tries rotations starting from the caller's, e.g. rot 3 tries 3, 0, 1, 2; each is
            // scanned row by row, and rot is written back only when a spot is found.
            for (int r = 0; r < 4; r++)
            {
                int rr = (rot + r) & 3;
                for (int y = 0; y < StorageRows; y++)
                for (int x = 0; x < StorageColumns; x++)
                    if (FitsStorage(cfg, rr, x, y, occ)) { rot = rr; at = new Vector2Int(x, y); return true; }
            }
            at = default;
            return false;
        }

        public static bool StorageHasRoom(ItemConfig cfg, ItemData except = null)
        {
            // A null config never has room; the search starts at rotation 0, and the spot it finds
            // is thrown away.
            int rot = 0;
            return cfg != null && FindStorageSpot(cfg, ref rot, StorageOccupancy(except), out _);
        }

        /// <summary>
        /// Works in two passes. Items keep a saved spot only if it is still valid against the items
        /// kept before them in list order. The others are then placed first-fit; any item that
        /// still has no room gets sx = sy = -1 and is returned.
        /// </summary>
        public static List<ItemData> EnsureStoragePositions(List<ItemData> storage)
        {
            var occ = new Dictionary<Vector2Int, ItemData>();
            var orphans = new List<ItemData>();
            var dropped = new List<ItemData>();
            foreach (var d in storage)
            {
                // An item whose saved spot overlaps an earlier kept item becomes an orphan even
                // though that spot is in bounds.
                if (d.sx < 0 || !FitsStorage(d.Config, d.rot, d.sx, d.sy, occ)) orphans.Add(d);
                else foreach (var c in ShapeCells(d.Config, d.rot))
                         occ[new Vector2Int(d.sx + c.x, d.sy + c.y)] = d;
            }
            foreach (var d in orphans)
            {
                int rot = d.rot;
                if (!FindStorageSpot(d.Config, ref rot, occ, out var at))
                {
                    d.sx = d.sy = -1;
                    dropped.Add(d);
                    continue;
                }
                d.rot = rot;
                d.sx = at.x;
                d.sy = at.y;
                foreach (var c in ShapeCells(d.Config, d.rot))
                    occ[new Vector2Int(at.x + c.x, at.y + c.y)] = d;
            }
            return dropped;
        }

        /// <summary>Items parked in the storage backpack, in stable acquisition order.</summary>
        public static List<ItemData> StorageItems()
        {
            // Includes items that still have no storage spot (sx < 0); sorting by uid keeps the
            // order the same between calls.
            var all = Data.items.FindAll(d => !d.onGrid && d.Config != null);
            all.Sort((a, b) => a.uid.CompareTo(b.uid));
            return all;
        }

        public static void ToStorage(ItemData d)
        {
            // Clearing sx and sy leaves the item without a spot: StorageOccupancy ignores it, and
            // EnsureStoragePositions treats it as an orphan and finds it a spot.
            d.onGrid = false;
            d.sx = d.sy = -1;
        }

        public static void ToStorage(ItemData d, int sx, int sy, int rot)
        {
            d.onGrid = false;
            d.sx = sx;
            d.sy = sy;
            d.rot = rot & 3;
        }

        public static bool TryAutoPlace(ItemData d)
        {
            // Rotation is the outer loop, so a fit at rotation 0 anywhere on the grid is chosen
            // before any rotated fit; Place changes the item on its first success.
            for (int rot = 0; rot < 4; rot++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (Place(d, x, y, rot)) return true;
            return false;
        }

        public static bool IsFunctional(ItemData d)
        {
            // Checked against the currently open cells on each call rather than trusted from the
            // last Place.
            if (!d.onGrid) return false;
            foreach (var c in Occupied(d))
                if (!IsOpen(c)) return false;
            return true;
        }

        /// <summary>
        /// Only orthogonal neighbours count as contact; diagonal touching never links items.
        /// </summary>
        private static readonly Vector2Int[] k_Neighbours =
        {
            Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right
        };

        /// <summary>
        /// Boundary links: each functional companion (mirrors excepted) or weapon-linking
        /// item to the weapons it touches, plus the links of mirror reflections.
        /// </summary>
        public static List<BackpackLink> Links()
        {
            // Companions link to weapons unless they are mirrors, and other kinds link only when
            // linksWeapons is set; a mirror has no links of its own and acts only through the
            // reflections from Phantoms.
            var links = new List<BackpackLink>();
            foreach (var comp in Data.items)
            {
                if (!IsFunctional(comp)) continue;
                bool linksToWeapons = comp.Config.kind == ItemKind.Companion
                    ? !comp.Config.mirrorsArtifacts : comp.Config.linksWeapons;
                if (!linksToWeapons) continue;
                AddWeaponLinks(links, comp, null);
            }
            // Phantoms: a mirror reflects its target's links onto the strip right
            // across the mirror.
            foreach (var ph in Phantoms())
            {
                // Reflections without room have no item to link from, so they are skipped.
                if (!ph.HasRoom) continue;
                // Passing the mirror marks these links as reflected, which Better uses to rank
                // them below real pieces.
                AddWeaponLinks(links, ph.item, ph.mirror);
            }
            return links;
        }

        public static bool EnchantCell(ItemData d, CellEnchant kind, out Vector2Int cell)
        {
            // Returns the first occupied cell whose archetype enchant matches, in Occupied order.
            foreach (var c in Occupied(d))
                if (Archetypes.EnchantAt(c) == kind) { cell = c; return true; }
            cell = default;
            return false;
        }

        /// <summary>
        /// Adds at most one link per weapon, using the first contact pair FindContact finds.
        /// Weapons that link weapons themselves are excluded, and so is the item itself. Phantom
        /// items are never in Data.items, so they can never be the weapon side.
        /// </summary>
        private static void AddWeaponLinks(List<BackpackLink> links, ItemData comp, ItemData mirror)
        {
            var ca = Occupied(comp);
            foreach (var w in Data.items)
            {
                if (!IsFunctional(w) || w.Config.kind != ItemKind.Weapon || w.Config.linksWeapons
                    || w.uid == comp.uid) continue;
                if (FindContact(ca, Occupied(w), out var cc, out var cw))
                    links.Add(new BackpackLink
                    {
                        companion = comp,
                        weapon = w,
                        companionCell = cc,
                        weaponCell = cw,
                        mirror = mirror,
                        aware = Archetypes.OnEnchant(comp, CellEnchant.Awareness)
                    });
            }
        }

        /// <summary>
        /// Mirror reflections: a functional mirror projects each functional companion
        /// touching it onto the strip just beyond the mirror, if those cells are open
        /// and free. Companions that cannot be mirrored are reported as forbidden.
        /// </summary>
        public static List<BackpackPhantom> Phantoms()
        {
            // used stops two reflections from claiming the same cells; the first mirror/source
            // pair in item order wins.
            var list = new List<BackpackPhantom>();
            var used = new HashSet<Vector2Int>();
            foreach (var mirror in Data.items)
            {
                if (!IsFunctional(mirror) || !mirror.Config.mirrorsArtifacts) continue;
                var mc = Occupied(mirror);
                foreach (var src in Data.items)
                {
                    var cfg = src.Config;
                    if (src == mirror || !IsFunctional(src)
                        || cfg.kind != ItemKind.Companion) continue;
                    var sc = Occupied(src);
                    if (!FindContact(sc, mc, out var srcCell, out var mirrorCell)) continue;
                    // A companion that touches a mirror but cannot be mirrored is still listed,
                    // flagged forbidden, with no item.
                    if (!CanMirror(cfg)) { list.Add(new BackpackPhantom
                        { mirror = mirror, source = src, mirrorCell = mirrorCell,
                          sourceCell = srcCell, forbidden = true }); continue; }
                    // dir is the unit step from the source's contact cell into the mirror.
                    var dir = mirrorCell - srcCell;
                    // Projecting the source cells onto dir gives the source's depth along that
                    // axis (hi - lo + 1 cells).
                    int lo = sc[0].x * dir.x + sc[0].y * dir.y;
                    int hi = lo;
                    foreach (var c in sc)
                    {
                        int p = c.x * dir.x + c.y * dir.y;
                        lo = Mathf.Min(lo, p);
                        hi = Mathf.Max(hi, p);
                    }
                    // Example: source cells at x = 0..1 and the mirror at x = 2 with dir (1,0)
                    // give hi - lo = 1, so off = (3,0) and the reflection lands on x = 3..4, just
                    // past a mirror one cell thick.
                    var off = dir * (hi - lo + 2);        // strip straight across the mirror
                    var ph = new BackpackPhantom
                        { mirror = mirror, source = src, mirrorCell = mirrorCell, sourceCell = srcCell };
                    bool hasRoom = true;
                    foreach (var cell in sc)
                    {
                        var c = cell + off;
                        // ItemAt sees only real items, so cells already taken by earlier
                        // reflections are checked through used.
                        if (!IsOpen(c) || ItemAt(c) != null || used.Contains(c)) hasRoom = false;
                    }
                    if (hasRoom)
                    {
                        foreach (var cell in sc) used.Add(cell + off);
                        // The copy keeps the source's id, level and rot and moves its anchor by
                        // off; because Occupied adds the anchor to the same normalised shape, its
                        // cells are exactly the source cells plus off.
                        ph.item = new ItemData
                        {
                            uid = PhantomUid(mirrorCell, dir),
                            id = src.id,
                            level = src.level,
                            onGrid = true,
                            x = src.x + off.x,
                            y = src.y + off.y,
                            rot = src.rot
                        };
                    }
                    // The reflection is listed whether or not it found room; without room its item
                    // stays null.
                    list.Add(ph);
                }
            }
            return list;
        }

        /// <summary>Mirrors, bridges, heart-cost items and items flagged noMirror cannot be reflected.</summary>
        public static bool CanMirror(ItemConfig c) => c.kind == ItemKind.Companion
            && !c.mirrorsArtifacts && !c.bridgesWeapons && !c.costsHeart && !c.noMirror;

        // A mirror cell and the side it is touched from hold one reflection.
        private static int PhantomUid(Vector2Int mirrorCell, Vector2Int dir)
        {
            // Up, down and left map to 0, 1 and 2; any other dir maps to 3.
            int d = dir == Vector2Int.up ? 0 : dir == Vector2Int.down ? 1 :
                    dir == Vector2Int.left ? 2 : 3;
            // The +1 keeps the result below zero even for cell 0 facing up.
            return -((mirrorCell.y * Width + mirrorCell.x) * 4 + d + 1);
        }

        /// <summary>A mirror's strength at its level, clamped to 0..1.</summary>
        public static float MirrorStrength(ItemData mirror) =>
            Mathf.Clamp01(mirror.Config.ValueAtLevel(mirror.level));

        /// <summary>Bridge items grouped with their links, kept only with two or more links.</summary>
        public static List<(ItemData acting, List<BackpackLink> links)> BracketGroups(List<BackpackLink> direct)
        {
            // Groups direct links by bridge uid in order of first appearance; a bridge that
            // touches only one weapon is dropped.
            var byActing = new List<(ItemData acting, List<BackpackLink> links)>();
            foreach (var l in direct)
            {
                if (!l.companion.Config.bridgesWeapons) continue;
                int i = byActing.FindIndex(g => g.acting.uid == l.companion.uid);
                if (i < 0) byActing.Add((l.companion, new List<BackpackLink> { l }));
                else byActing[i].links.Add(l);
            }
            byActing.RemoveAll(g => g.links.Count < 2);
            return byActing;
        }

        /// <summary>
        /// A bridge touching two or more weapons lets any companion that touches one
        /// of those weapons act on the others too.
        /// </summary>
        public static List<BackpackLink> BridgedLinks(List<BackpackLink> direct)
        {
            // For every ordered pair of distinct weapons (b1, b2) on one bridge, each non-bridge
            // companion directly linked to b2 gets a link to b1. The link is skipped if the
            // companion already has it directly or was already given it here. Only the direct list
            // is searched, so links never chain across several bridges.
            var synthesized = new List<BackpackLink>();
            foreach (var (star, bridges) in BracketGroups(direct))
            {
                foreach (var b1 in bridges)
                    foreach (var b2 in bridges)
                    {
                        if (b2.weapon.uid == b1.weapon.uid) continue;
                        foreach (var a in direct)
                        {
                            if (a.weapon.uid != b2.weapon.uid) continue;
                            if (a.companion.Config.bridgesWeapons) continue;     // not the bridges
                            if (HasLink(direct, a.companion, b1.weapon)) continue; // already its own
                            if (HasLink(synthesized, a.companion, b1.weapon)) continue;
                            // The new link keeps the companion's own contact cell and its mirror,
                            // and takes the bridge's contact cell on the other weapon; aware is
                            // left at its default of false.
                            synthesized.Add(new BackpackLink
                            {
                                companion = a.companion,
                                weapon = b1.weapon,
                                companionCell = a.companionCell,
                                weaponCell = b1.weaponCell,
                                via = star,
                                mirror = a.mirror
                            });
                        }
                    }
            }
            return synthesized;
        }

        private static bool HasLink(List<BackpackLink> links, ItemData companion, ItemData weapon)
            => links.Exists(x => x.companion.uid == companion.uid && x.weapon.uid == weapon.uid);

        /// <summary>
        /// Two same-type companions sharing a weapon: the clearly stronger one acts
        /// per its own link, the weaker one stays but is shadowed for that weapon.
        /// </summary>
        public static bool IsShadowed(BackpackLink l, List<BackpackLink> links)
        {
            // Bridges and aware links are never shadowed. A link is shadowed when another
            // non-aware link from a different companion with the same id, on the same weapon,
            // beats it in Better.
            if (l.companion.Config.bridgesWeapons || l.aware) return false;
            foreach (var b in links)
            {
                if (b.aware || b.weapon.uid != l.weapon.uid || b.companion.uid == l.companion.uid
                    || b.companion.id != l.companion.id) continue;
                if (Better(b, l)) return true;
            }
            return false;
        }

        /// <summary>Tie-break: higher level → direct over bridged → higher bridge level →
        /// a real piece over a mirror reflection → higher mirror level → lower uid.</summary>
        private static bool Better(BackpackLink a, BackpackLink b)
        {
            // Each step decides only when the two values differ. A direct link (via null) beats a
            // bridged one, and a real piece (mirror null) beats a reflection.
            if (a.companion.level != b.companion.level) return a.companion.level > b.companion.level;
            bool da = a.via == null, db = b.via == null;
            if (da != db) return da;
            int lv = a.via?.level ?? 0, lw = b.via?.level ?? 0;
            if (lv != lw) return lv > lw;
            bool ra = a.mirror == null, rb = b.mirror == null;
            if (ra != rb) return ra;
            int la = a.mirror?.level ?? 0, lb = b.mirror?.level ?? 0;
            if (la != lb) return la > lb;
            // Reached only when every step before it ties; the lower uid wins, so exactly one of
            // two distinct links is stronger.
            return a.companion.uid < b.companion.uid;
        }

        /// <summary>
        /// Heart cost: with N starting hearts, the first N-1 functional, linked and
        /// unshadowed heart-cost items are active.
        /// </summary>
        public static HashSet<int> HeartCostActive(List<BackpackLink> links)
        {
            var active = new HashSet<int>();
            // With 3 starting hearts two items can be active; with StartHearts of 1 or less free
            // starts at 0 or below, so none are.
            int free = Profile.StartHearts() - 1;
            foreach (var c in Data.items)
            {
                if (!IsFunctional(c) || !c.Config.costsHeart) continue;
                // An item counts only if it has at least one unshadowed link; eligible items are
                // filled in Data.items order until the free slots run out.
                bool eligible = links.Exists(l => l.companion.uid == c.uid && !IsShadowed(l, links));
                if (!eligible) continue;
                if (free <= 0) break;
                active.Add(c.uid);
                free--;
            }
            return active;
        }

        /// <summary>Direct links plus bridged ones — what actually takes effect.</summary>
        public static List<BackpackLink> EffectiveLinks()
        {
            var links = Links();
            // Bridged links are worked out from the direct links alone and then appended, so the
            // returned list holds both.
            links.AddRange(BridgedLinks(links));
            return links;
        }

        /// <summary>Is the companion not taking effect at this link?</summary>
        public static bool IsInactive(BackpackLink l, List<BackpackLink> links)
        {
            var c = l.companion.Config;
            // Checks run in order and the first reason found decides. The heart-cost check
            // rebuilds HeartCostActive on every call.
            if (IsShadowed(l, links)) return true;
            // A projectile-needing companion is inactive on a weapon that fires none, unless it
            // accepts flasks and the weapon throws flasks.
            if (c.needsProjectiles && !l.weapon.Config.firesProjectiles
                && !(c.acceptsFlasks && l.weapon.Config.throwsFlasks)) return true;
            if (c.needsMinions && !HasMinions(l.weapon, links)) return true;
            if (c.needsExtraAttack && l.weapon.Config.noExtraAttack) return true;
            if (c.linksWeapons && l.weapon.Config.noShadow) return true;
            if (c.needsKnockback && !l.weapon.Config.knocksBack) return true;
            if (c.costsHeart && !HeartCostActive(links).Contains(l.companion.uid)) return true;
            if (c.bridgesWeapons)                           // needs two distinct weapon links
            {
                int n = 0;
                foreach (var x in links)
                    if (x.via == null && x.companion.uid == l.companion.uid) n++;
                if (n < 2) return true;
            }
            return false;
        }

        /// <summary>The weapon itself summons minions, or a companion linked to it does.</summary>
        public static bool HasMinions(ItemData weapon, List<BackpackLink> links)
        {
            // A companion counts only if it is linked to this exact weapon in the given list, so
            // bridged links count only when they are passed in.
            if (weapon.Config.summonsMinions) return true;
            foreach (var x in links)
                if (x.weapon.uid == weapon.uid && x.companion.Config.summonsMinions) return true;
            return false;
        }

        /// <summary>
        /// Items that would link to a hypothetical shape at a cell, for previews
        /// while dragging an item around.
        /// </summary>
        public static List<ItemData> PreviewLinks(ItemConfig c, int x, int y, int rot, int ignoreUid)
        {
            // Tests only contact, not whether the hypothetical placement is legal; matching items
            // that are not functional are skipped.
            var list = new List<ItemData>();
            var cells = Occupied(c, x, y, rot);
            foreach (var d in Data.items)
            {
                if (!d.onGrid || d.uid == ignoreUid || !IsFunctional(d)) continue;
                var cfg = d.Config;
                // The pairing rules are tried in order: mirrors pair with non-mirror companions,
                // weapon-linkers pair with weapons that are not weapon-linkers, and otherwise a
                // companion pairs with a weapon in either direction.
                bool pair = (c.mirrorsArtifacts
                                 ? cfg.kind == ItemKind.Companion && !cfg.mirrorsArtifacts
                             : cfg.mirrorsArtifacts ? c.kind == ItemKind.Companion
                             : c.linksWeapons ? cfg.kind == ItemKind.Weapon && !cfg.linksWeapons
                             : cfg.linksWeapons ? c.kind == ItemKind.Weapon
                             : (c.kind == ItemKind.Companion && cfg.kind == ItemKind.Weapon)
                               || (c.kind == ItemKind.Weapon && cfg.kind == ItemKind.Companion));
                if (pair && FindContact(cells, Occupied(d), out _, out _)) list.Add(d);
            }
            return list;
        }

        /// <summary>Functional companions touching this item's leftmost/rightmost cell.</summary>
        public static bool CupCounts(ItemData d, out int first, out int second)
        {
            // Both counts start at zero and stay zero when the item is not functional or has fewer
            // than two cells.
            first = second = 0;
            if (!IsFunctional(d)) return false;
            var cells = Occupied(d);
            if (cells.Count < 2) return false;
            // Sorts by x ascending, then y descending; e.g. cells (0,0),(0,1),(1,0) sort to
            // (0,1),(0,0),(1,0), so left is (0,1) and right is (1,0).
            cells.Sort((a, b) => a.x == b.x ? b.y.CompareTo(a.y) : a.x.CompareTo(b.x));
            var left = cells[0];
            var right = cells[cells.Count - 1];
            foreach (var c in Data.items)
            {
                if (!IsFunctional(c) || c.Config.kind != ItemKind.Companion) continue;
                var oc = Occupied(c);
                // A companion can add to both counts when it touches both end cells.
                if (Touches(oc, left)) first++;
                if (Touches(oc, right)) second++;
            }
            return true;
        }

        private static bool Touches(List<Vector2Int> cells, Vector2Int p)
        {
            // Only the four neighbours of p are tested; a cell that covers p itself does not
            // count.
            foreach (var n in k_Neighbours)
                if (cells.Contains(p + n)) return true;
            return false;
        }

        private static bool FindContact(List<Vector2Int> a, List<Vector2Int> b,
                                        out Vector2Int ca, out Vector2Int cb)
        {
            // Cells of a are tried in list order and directions in the order up, down, left,
            // right; the first hit sets which contact cells a link records.
            foreach (var p in a)
                foreach (var n in k_Neighbours)
                {
                    var q = p + n;
                    if (b.Contains(q)) { ca = p; cb = q; return true; }
                }
            ca = cb = default;
            return false;
        }

        // ---- Merge: same type, same level, level below max ----

        public static bool CanMerge(ItemData source, ItemData target)
        {
            // Both items must exist, be different pieces of the same id and level, and the target
            // must be below the max level and allow levels.
            return source != null && target != null
                && source.uid != target.uid
                && source.id == target.id
                && source.level == target.level
                && target.level < Cfg.maxLevel
                && !target.Config.noLevels;
        }

        public static bool Merge(ItemData source, ItemData target)
        {
            if (!CanMerge(source, target)) return false;
            // The source is removed through Profile before the target levels up; nothing is saved
            // here.
            Profile.RemoveItem(source);
            target.level += 1;
            return true;
        }

        // ---- Cells: gold wall, buy adjacent to existing cells only ----

        public static bool CanBuyCell(Vector2Int p)
        {
            // A cell can be bought only if it exists, is still closed and has an open orthogonal
            // neighbour; out-of-bounds neighbours are never open.
            if (!Exists(p) || IsOpen(p)) return false;
            foreach (var n in k_Neighbours)
                if (IsOpen(p + n)) return true;
            return false;
        }

        /// <summary>Escalating price for the next cell (archetype discount applied).</summary>
        public static int NextCellPrice()
        {
            // Example: a step of 10 with 2 cells bought and a 0.25 discount gives 10 * 3 * 0.75 =
            // 22.5, which Mathf.RoundToInt rounds to the even 22; the price never drops below 1.
            return Mathf.Max(1, Mathf.RoundToInt(
                GameDatabase.I.shop.cellPriceStep * (Data.cellsBought + 1)
                * (1f - Archetypes.CellDiscount)));
        }

        public static bool TryBuyCell(Vector2Int p)
        {
            // Nothing changes unless the cell is buyable and the gold covers the price; on success
            // the gold, count and open set are updated before saving.
            if (!CanBuyCell(p)) return false;
            int price = NextCellPrice();
            if (Data.gold < price) return false;
            Data.gold -= price;
            Data.cellsBought += 1;
            Data.openCells.Add(p.y * Width + p.x);
            Profile.Save();
            return true;
        }

        public static void OpenAll()
        {
            // Opens every cell the archetype has without charging gold or raising cellsBought; the
            // Contains check keeps indices from being added twice.
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int i = y * Width + x;
                    if (!Exists(new Vector2Int(x, y))) continue;
                    if (!Data.openCells.Contains(i)) Data.openCells.Add(i);
                }
            Profile.Save();
        }
    }
}
