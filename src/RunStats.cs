/*
 * Adds up damage, kills and time gained for each weapon and each artifact item, from the damage
 * and kill events passed in. An entry is made the first time an event names it: weapons are keyed
 * by source index and looked up in the current run, and artifacts are keyed by item config and
 * take their level from the profile grid. All yields the weapons, each with its level refreshed,
 * and then the artifacts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Damage and kills per weapon, for the results screen.
    public class RunStats
    {
        /// <summary>
        /// Keyed by the weapon's index in the run's weapon list.
        /// </summary>
        public readonly Dictionary<int, WeaponStat> bySource = new Dictionary<int, WeaponStat>();
        private readonly Dictionary<ItemConfig, WeaponStat> m_Artifacts = new Dictionary<ItemConfig, WeaponStat>();

        public IEnumerable<WeaponStat> All
        {
            get
            {
                // A weapon shows the level it has at the end, after any raise during the run.
                foreach (KeyValuePair<int, WeaponStat> pair in bySource)
                {
                    WeaponInstance w = Instance(pair.Key);
                    if (w != null) { pair.Value.level = w.level; }
                    yield return pair.Value;
                }
                foreach (WeaponStat stat in m_Artifacts.Values) { yield return stat; }
            }
        }

        public void AddDamage(DamageInfo info, float amount)
        {
            // A hit that did no damage adds nothing.
            if (amount <= 0f) { return; }
            // Shares credited to other items (marks, brands) are cut to what the hit points held.
            float taken = info.amount > 0f ? Mathf.Min(1f, amount / info.amount) : 1f;
            // Example: info.amount 20 with 10 taken gives taken 0.5, so a bonus of 4 credits 2 to
            // its item, and the remaining 8 goes to the main entry.
            if (info.bonuses != null)
            {
                foreach ((ItemConfig item, float bonus) in info.bonuses)
                {
                    WeaponStat other = Artifact(item);
                    if (other == null) { continue; }
                    other.damage += bonus * taken;
                    amount -= bonus * taken;
                }
            }
            // An artifact on the hit takes the damage in place of the weapon source.
            WeaponStat stat = Artifact(info.artifact) ?? Weapon(info.source);
            // If the bonuses used up more than the amount, the main entry gets nothing and never
            // loses damage.
            if (stat != null) { stat.damage += Mathf.Max(0f, amount); }
        }

        public void AddKill(DamageInfo info, float timeGain)
        {
            WeaponStat weapon = Weapon(info.source);
            WeaponStat artifact = Artifact(info.artifact);
            // The weapon counts every kill of its minions and effects; a finishing blow of its
            // own also counts as its kill.
            if (weapon != null)
            {
                weapon.allKills++;
                if (artifact == null && !info.minion) { weapon.kills++; }
            }
            if (artifact != null)
            {
                artifact.kills++;
                artifact.allKills++;
            }
            // The time gained goes to the artifact when there is one, else to the weapon.
            WeaponStat owner = artifact ?? weapon;
            if (owner != null) { owner.seconds += timeGain; }
        }

        private WeaponStat Weapon(int source)
        {
            // A negative source has no weapon.
            if (source < 0) { return null; }
            WeaponStat stat;
            if (bySource.TryGetValue(source, out stat)) { return stat; }
            WeaponInstance w = Instance(source);
            // Nothing is stored when the weapon isn't found, so a later event looks it up again.
            if (w == null || w.Config == null) { return null; }
            stat = new WeaponStat { id = w.Config.id, name = w.Name ?? w.Config.Name, level = w.level };
            bySource[source] = stat;
            return stat;
        }

        private static WeaponInstance Instance(int source)
        {
            // With no current run or weapon list the result is null.
            return RunController.I?.Weapons?.weapons.Find(x => x.index == source);
        }

        private WeaponStat Artifact(ItemConfig item)
        {
            if (item == null) { return null; }
            WeaponStat stat;
            if (m_Artifacts.TryGetValue(item, out stat)) { return stat; }
            // The level comes from a matching item on the profile grid, and defaults to 1 when
            // none is there.
            ItemData owned = Profile.Data.items.Find(x => x.onGrid && x.id == item.id);
            stat = new WeaponStat { id = item.id, name = item.Name, level = owned != null ? owned.level : 1, artifact = true };
            m_Artifacts[item] = stat;
            return stat;
        }
    }
}
