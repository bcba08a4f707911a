using RoR2;
using RoR2.Orbs;

namespace RandomSkills.MyOrbs
{
    class WispOrb : HuntressArrowOrb
    {
        public override void OnArrival()
        {
            base.OnArrival();
            // After the base arrow hit lands, a target still there is crippled for 2 seconds.
            if (target) target.healthComponent.body.AddTimedBuff(RoR2Content.Buffs.Cripple, 2);
        }
    }
}
