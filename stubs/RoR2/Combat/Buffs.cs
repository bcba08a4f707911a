// Stand-in for the game (RoR2): buff definitions and their catalog, the content packs' buff and
// item lists src names, and damage over time (burn).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The game's DotIndex starts with Bleed and lists many more dots, so Burn, Poison and Blight
    /// carry different numbers there than the 0, 1 and 2 they get here.
    /// </summary>
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool canStack, isDebuff, isCooldown;
    }

    public static class BuffCatalog
    {
        static readonly List<BuffDef> defs = new List<BuffDef>();
        static BuffCatalog() => RuntimeHelpers.RunClassConstructor(typeof(RoR2Content.Buffs).TypeHandle);

        public static int buffCount => defs.Count;
        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;

        internal static BuffDef Make(string name, bool canStack = false, bool isDebuff = false)
        {
            var def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            def.buffIndex = (BuffIndex)defs.Count;
            defs.Add(def);
            return def;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Overheat = BuffCatalog.Make("bdOverheat", canStack: true, isDebuff: true);
            public static readonly BuffDef HiddenInvincibility = BuffCatalog.Make("bdHiddenInvincibility");
            public static readonly BuffDef Cripple = BuffCatalog.Make("bdCripple", isDebuff: true);
            public static readonly BuffDef Slow50 = BuffCatalog.Make("bdSlow50", isDebuff: true);
            public static readonly BuffDef Pulverized = BuffCatalog.Make("bdPulverized", isDebuff: true);
            public static readonly BuffDef OnFire = BuffCatalog.Make("bdOnFire", isDebuff: true);
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static readonly ItemDef ConvertCritChanceToCritDamage = Item("ConvertCritChanceToCritDamage");

            static int count;

            static ItemDef Item(string name)
            {
                var def = ScriptableObject.CreateInstance<ItemDef>();
                def.name = name;
                def.itemIndex = (ItemIndex)count++;
                return def;
            }
        }
    }

    public struct InflictDotInfo
    {
        public GameObject attackerObject, victimObject;
        public DotController.DotIndex dotIndex;
        public float? totalDamage;
        public float damageMultiplier, duration;
    }

    // Lives on a victim while it has dots: each stack deals its damage in ticks of 0.2 s.
    public class DotController : MonoBehaviour
    {
        public enum DotIndex { Burn, Poison, Blight }

        // Per dot: share of the attacker's damage dealt each second, and seconds.
        static readonly float[] perSecond = { 0.5f, 0.2f, 0.6f }, seconds = { 4f, 10f, 5f };
        class Stack { public GameObject attacker; public float perTick, timer; public int ticks; public BuffDef buff; }
        readonly List<Stack> stacks = new List<Stack>();
        const float Interval = 0.2f;

        public static void InflictDot(ref InflictDotInfo info)
        {
            GameObject victim = info.victimObject;
            HealthComponent hc = victim ? victim.GetComponent<HealthComponent>() : null;
            if (!hc || !hc.alive) return;
            DotController dc = victim.GetComponent<DotController>() ?? victim.AddComponent<DotController>();
            CharacterBody attackerBody = info.attackerObject ? info.attackerObject.GetComponent<CharacterBody>() : null;
            int i = (int)info.dotIndex;
            float mult = info.damageMultiplier > 0f ? info.damageMultiplier : 1f;
            float time = info.duration > 0f ? info.duration : seconds[i] / mult;
            float total = info.totalDamage ?? perSecond[i] * (attackerBody ? attackerBody.damage : 0f) * seconds[i] * mult;
            int ticks = Mathf.Max(1, Mathf.RoundToInt(time / Interval));
            // Only burn is tied to a buff here. In the game, poison and blight stacks also show
            // their own debuffs on the victim.
            var stack = new Stack { attacker = info.attackerObject, perTick = total / ticks, ticks = ticks, buff = info.dotIndex == DotIndex.Burn ? RoR2Content.Buffs.OnFire : null };
            dc.stacks.Add(stack);
            if (hc.body) hc.body.AddBuff(stack.buff);
        }

        internal void Clear()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (body) foreach (Stack s in stacks) body.RemoveBuff(s.buff);
            stacks.Clear();
        }

        void FixedUpdate()
        {
            HealthComponent hc = GetComponent<HealthComponent>();
            foreach (Stack s in stacks.ToArray())
            {
                s.timer += Time.fixedDeltaTime;
                if (s.timer < Interval) continue;
                s.timer -= Interval;
                s.ticks--;
                if (hc && hc.alive) hc.TakeDamage(new DamageInfo { attacker = s.attacker, damage = s.perTick, position = transform.position, procCoefficient = 0f });
                if (s.ticks > 0) continue;
                stacks.Remove(s);
                CharacterBody body = GetComponent<CharacterBody>();
                // The burn buff stays while any burn stack still runs.
                if (body && !stacks.Exists(o => o.buff == s.buff)) body.RemoveBuff(s.buff);
            }
        }
    }
}
