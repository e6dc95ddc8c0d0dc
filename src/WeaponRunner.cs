using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Runs the hero's weapons: builds them, ticks them, and applies their hits, kills and buffs.
    public class WeaponRunner
    {
        public const float RageHaste = 0.3f;        // "Ярость: оружие на 30% быстрее"
        public const float LightnessSpeed = 0.25f;  // "Лёгкость: герой на 25% быстрее"

        public readonly List<WeaponInstance> weapons = new List<WeaponInstance>();
        public float rageTime;
        public float lightnessTime;
        // The shrine's damage reward: weapon hits deal 1 + this as much.
        public float shrineDamage;

        // No item in the data raises minion health for every weapon.
        public static int MinionBonusHealth;
        // Element power: the levels of the built weapons and linked companions of that element on the grid (no phantoms).
        public float BurnPerStack { get; private set; }
        public float PoisonPerStack { get; private set; }
        public float LightningPower { get; private set; }

        private readonly RunController m_Run;
        private bool m_Forcing;                          // a forced attack is under way: it sets off no other

        public WeaponRunner(RunController run)
        {
            m_Run = run;
        }

        public void Build()
        {
            weapons.Clear();
            rageTime = lightnessTime = 0f;
            WeaponInstance.RageHaste = WeaponInstance.ZoneHaste = PixieZone.Damage = 1f;
            var links = Backpack.EffectiveLinks();
            var items = Profile.Data.items.FindAll(d => d.Config != null && d.Config.kind == ItemKind.Weapon
                && Backpack.IsFunctional(d) && Registry<WeaponBehaviour>.Get(d.Config.behaviour) != null);
            if (m_Run.Rule(ChallengeRule.Loner) && items.Count > 0)
            {
                // One weapon is drawn per run; a rebuild keeps it.
                if (!items.Exists(d => d.uid == m_Run.LonerUid)) { m_Run.LonerUid = items[Random.Range(0, items.Count)].uid; }
                items.RemoveAll(d => d.uid != m_Run.LonerUid);
            }

            var counted = new HashSet<int>();
            var hearts = new HashSet<int>();
            float fire = 0f, poison = 0f, lightning = 0f;
            void Power(ItemConfig c, int level)
            {
                if ((c.elements & ElementTag.Fire) != 0) { fire += level; }
                if ((c.elements & ElementTag.Poison) != 0) { poison += level; }
                if ((c.elements & ElementTag.Lightning) != 0) { lightning += level; }
            }

            foreach (ItemData d in items)
            {
                var w = new WeaponInstance
                {
                    index = weapons.Count, uid = d.uid, Config = d.Config, level = d.level, Name = d.Config.Name,
                    behaviour = Registry<WeaponBehaviour>.Get(d.Config.behaviour),
                    hasMinions = Backpack.HasMinions(d, links),
                    // The altar's attack speed quickens weapon attacks, not minions (as ItemStats.Cooldown).
                    cooldownMultiplier = d.Config.summonsMinions ? 1f : Profile.AttackSpeedMultiplier,
                    doubleAttack = Archetypes.OnEnchant(d, CellEnchant.Superiority),
                    resonanceCell = Archetypes.OnEnchant(d, CellEnchant.Resonance)
                };
                Power(d.Config, d.level);
                foreach (BackpackLink l in links)
                {
                    if (l.weapon.uid != d.uid || Backpack.IsInactive(l, links)) { continue; }
                    CompanionEffect effect = Registry<CompanionEffect>.Get(l.companion.Config.behaviour);
                    if (effect == null) { continue; }
                    // A mirror's phantom acts at the mirror's strength, a bridged link at the bridge's value.
                    float efficiency = (l.mirror != null ? Backpack.MirrorStrength(l.mirror) : 1f)
                        * (l.via != null ? Mathf.Clamp01(l.via.Config.ValueAtLevel(l.via.level)) : 1f);
                    w.companions.Add(new CompanionLink
                    {
                        effect = effect, config = l.companion.Config, level = l.companion.level,
                        uid = l.companion.uid, efficiency = efficiency, aware = l.aware
                    });
                    w.neighborUids.Add(l.companion.uid);
                    if (l.companion.Config.costsHeart) { hearts.Add(l.companion.uid); }
                    if (l.mirror == null && counted.Add(l.companion.uid)) { Power(l.companion.Config, l.companion.level); }
                }
                weapons.Add(w);
            }
            BurnPerStack = fire;
            PoisonPerStack = poison;
            LightningPower = lightning;
            // Each heart-cost companion at work takes a heart; one is always left.
            m_Run.Player.hearts = Mathf.Max(1, m_Run.Player.hearts - hearts.Count);

            foreach (WeaponInstance w in weapons)
            {
                w.behaviour.Init(m_Run, w);
                foreach (CompanionLink link in w.companions) { link.effect.OnWeaponInit(m_Run, w, link); }
            }
        }

        public void Tick(float dt)
        {
            rageTime = Mathf.Max(0f, rageTime - dt);
            lightnessTime = Mathf.Max(0f, lightnessTime - dt);
            WeaponInstance.RageHaste = rageTime > 0f ? 1f + RageHaste : 1f;
            m_Run.Player.weaponSpeed = lightnessTime > 0f ? 1f + LightnessSpeed : 1f;
            // Indexed: a tick may add hits, kills and schedules but never weapons.
            for (int i = 0; i < weapons.Count; i++)
            {
                WeaponInstance w = weapons[i];
                if (w.burned) { continue; }
                w.hasteTime = Mathf.Max(0f, w.hasteTime - dt);
                w.behaviour.Tick(m_Run, w, dt);
                foreach (CompanionLink link in w.companions) { link.effect.Tick(m_Run, w, link, dt); }
            }
        }

        public void RaiseAttack(WeaponInstance w, AttackInfo atk)
        {
            foreach (CompanionLink link in w.companions) { link.effect.OnAttack(m_Run, w, atk, link); }
            // A forced attack sets off nothing more, so resonance never runs round without end.
            if (m_Forcing) { return; }
            if (w.doubleAttack) { Force(w); }
            if (!w.resonanceCell) { return; }
            // Resonance sets off the weapon on the next enchanted cell round the circle.
            for (int i = 1; i < weapons.Count; i++)
            {
                WeaponInstance next = weapons[(w.index + i) % weapons.Count];
                if (next.resonanceCell) { Force(next); return; }
            }
        }

        private void Force(WeaponInstance w)
        {
            if (w.burned) { return; }
            m_Forcing = true;
            w.behaviour.AttackNow(m_Run, w);
            m_Forcing = false;
        }

        public void Hit(WeaponInstance w, Enemy e, AttackInfo atk, Vector2 from, float falloff)
        {
            // Charmed monsters fight for the hero: weapons leave them be.
            if (!e.alive || e.Charmed) { return; }
            float amount = (w.Damage + w.behaviour.FlatDamageBonus(m_Run, w))
                * m_Run.WeaponDamageMultiplier * (1f + shrineDamage) * PixieZone.Damage
                * w.behaviour.TargetDamageFactor(m_Run, w, e) * atk.scale * falloff;
            bool crit = w.critChance > 0f && w.Chance(w.critChance);
            if (crit) { amount *= 1f + w.critMultiplier; }
            Land(w, e, atk, amount, from, crit, false);
        }

        // An echo of a hit with its own amount (a charmed monster's bite, its flask or blast).
        public void SecondaryHit(WeaponInstance w, Enemy e, AttackInfo atk, float damage, Vector2 from)
        {
            if (!e.alive || e.Charmed) { return; }
            Land(w, e, atk, damage, from, false, true);
        }

        private void Land(WeaponInstance w, Enemy e, AttackInfo atk, float amount, Vector2 from, bool crit, bool secondary)
        {
            var info = new DamageInfo
            {
                amount = amount, source = w.index, artifact = atk.artifact, from = from,
                crit = crit, lightning = atk.lightning, minion = atk.minion
            };
            // A blow the enemy blocks sets nothing off.
            if (!m_Run.Enemies.Damage(e, info)) { return; }
            var hit = new HitInfo { enemy = e, amount = info.amount, attack = atk, secondary = secondary };
            if (!secondary) { w.behaviour.OnHit(m_Run, w, e, atk); }
            foreach (CompanionLink link in w.companions) { link.effect.OnHit(m_Run, w, hit, link); }
            foreach (CompanionLink link in w.companions) { link.effect.OnAfterHit(m_Run, w, hit, link); }
        }

        // A heavy run ends in an impact: the tagged damage lands on the runner and on what it met.
        public void HeavyImpact(Enemy e, Enemy body)
        {
            m_Run.Fx.Flash(e.pos, e.radius * 2f, Palette.WithAlpha(Palette.Bone, 0.6f), 0.15f, Layer.Fx);
            Sfx.Play("hit", 0.4f, 0.6f, 0.05f);
            foreach (Enemy target in new[] { e, body })
            {
                if (target == null) { continue; }
                m_Run.Enemies.Damage(target, new DamageInfo
                {
                    amount = e.heavyDamage, source = e.heavyWeapon, artifact = e.heavySource, from = e.pos
                });
            }
        }

        // Element crits, burn overflow, kill hooks, zones and debts answer items the data does not
        // hold: they compute the plain result until such an item exists.
        public float ElementCrit(Vector2 at, float amount, float scale) => amount * scale;
        public bool IsElementCrit(float amount) => false;
        public void BurnOverflow(Enemy e, int source, int stacks) { }
        public float EnemySpeed(Vector2 at) => 1f;
        public float MinionSpeed(Vector2 at) => 1f;
        public float MinionHaste(Vector2 at) => 1f;
        public float GoldLossOnHurt() => 0f;
        public void OnKillForFury() { }
        public void OnKillBySource(int source, Enemy e) { }
        public void OnEnemyDied(Enemy e) { }

        // One of this weapon's enemies fell (rewarding kills only).
        public void ApplyKill(int source, KillInfo kill)
        {
            if (source < 0 || source >= weapons.Count) { return; }
            WeaponInstance w = weapons[source];
            w.behaviour.OnKill(m_Run, w, kill);
            foreach (CompanionLink link in w.companions) { link.effect.OnKill(m_Run, w, kill, link); }
        }

        public void ApplyAnyKill(int source, Enemy e)
        {
            foreach (WeaponInstance w in weapons)
            {
                foreach (CompanionLink link in w.companions) { link.effect.OnAnyKill(m_Run, w, e, link); }
            }
        }

        // A new flask keeps the longer of the two spells.
        public void Rage(float power)
        {
            rageTime = Mathf.Max(rageTime, power);
            WeaponInstance.RageHaste = 1f + RageHaste;
        }

        public void Lightness(float power)
        {
            lightnessTime = Mathf.Max(lightnessTime, power);
            m_Run.Player.weaponSpeed = 1f + LightnessSpeed;
        }

        // Minions: the weapons' own, and the charmed monsters.
        public void HurtMinions(Vector2 at, float radius, bool single = false)
        {
            foreach (WeaponInstance w in weapons)
            {
                if (w.behaviour.HurtMinions(m_Run, w, at, radius, single) && single) { return; }
            }
            CharmBrain.Hurt(m_Run, at, radius, single);
        }

        public Enemy MinionTarget(Enemy candidate) => candidate != null && candidate.alive && !candidate.Charmed ? candidate : null;
    }
}
