using System;
using System.Collections.Generic;

namespace Teeth
{
    // Damage and kills per weapon, for the results screen.
    public class RunStats
    {
        public readonly Dictionary<int, WeaponStat> bySource = new Dictionary<int, WeaponStat>();

        public IEnumerable<WeaponStat> All => throw new NotImplementedException();

        public void AddDamage(DamageInfo info, float amount) => throw new NotImplementedException();
        public void AddKill(DamageInfo info, float timeGain) => throw new NotImplementedException();
    }
}
