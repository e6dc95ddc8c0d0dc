using System;
using UnityEngine;

namespace Teeth
{
    // The hero's shots and the enemies' shots in flight.
    public class ProjectileSystem
    {
        private readonly RunController m_Run;

        // Nothing flies until the shots are written (issues 5 and 6).
        public int EnemyCount => 0;

        public ProjectileSystem(RunController run)
        {
            m_Run = run;
        }

        public HeroProjectile SpawnHero(WeaponInstance w, AttackInfo atk, Vector2 origin, Vector2 dir, float speed, float range,
                                        Enemy target, Sprite sprite, Vector2 size, bool face)
            => throw new NotImplementedException();

        public void TrackFlask(EnemyShot shot) => throw new NotImplementedException();
        public void Tick(float dt) { }
        public void ClearEnemy() { }
    }

    // A hero's shot in flight.
    public class HeroProjectile
    {
        public SpriteObj view;
        public float spin;
        public bool pierce;
        public float fixedDamage;
    }

    // An enemy's shot in flight; the projectile system can stop it by clearing alive.
    public class EnemyShot
    {
        public bool alive;
        public Vector2 pos;
        public float radius;
    }
}
