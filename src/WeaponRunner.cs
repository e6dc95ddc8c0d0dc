using System;
using System.Collections.Generic;
using UnityEngine;

namespace Teeth
{
    // Runs the hero's weapons: builds them, ticks them, and applies their hits, kills and buffs.
    public class WeaponRunner
    {
        public readonly List<WeaponInstance> weapons = new List<WeaponInstance>();
        public float rageTime;
        public float lightnessTime;

        public static int MinionBonusHealth => throw new NotImplementedException();
        public float BurnPerStack => throw new NotImplementedException();
        public float PoisonPerStack => throw new NotImplementedException();

        private readonly RunController m_Run;

        // Until the weapons are written (issue 5), the runner holds none, and what a plain run
        // asks every frame, kill or hurt answers as a run without weapons would.
        public WeaponRunner(RunController run)
        {
            m_Run = run;
        }

        public void Build() { }
        public void Tick(float dt) { }
        public void RaiseAttack(WeaponInstance w, AttackInfo atk) => throw new NotImplementedException();
        public void Hit(WeaponInstance w, Enemy e, AttackInfo atk, Vector2 from, float falloff) => throw new NotImplementedException();
        public void SecondaryHit(WeaponInstance w, Enemy e, AttackInfo atk, float damage, Vector2 from) => throw new NotImplementedException();
        public void HeavyImpact(Enemy e, Enemy body) => throw new NotImplementedException();
        public void BurnOverflow(Enemy e, int source, int stacks) => throw new NotImplementedException();
        public float ElementCrit(Vector2 at, float amount, float scale) => throw new NotImplementedException();
        public bool IsElementCrit(float amount) => false;
        public float EnemySpeed(Vector2 at) => 1f;
        public float GoldLossOnHurt() => 0f;
        public void ApplyKill(int source, KillInfo kill) { }
        public void ApplyAnyKill(int source, Enemy e) { }
        public void OnKillForFury() { }
        public void OnKillBySource(int source, Enemy e) { }
        public void OnEnemyDied(Enemy e) { }
        public void Rage(float power) => throw new NotImplementedException();
        public void Lightness(float power) => throw new NotImplementedException();

        // Minions
        public void HurtMinions(Vector2 at, float radius, bool single = false) { }
        public float MinionSpeed(Vector2 at) => throw new NotImplementedException();
        public float MinionHaste(Vector2 at) => throw new NotImplementedException();
        public Enemy MinionTarget(Enemy candidate) => throw new NotImplementedException();
    }
}
