/*
 * Plain data holders that describe a skill: its character body, slot, entity state, cooldown and
 * stock values, keywords and text. The stepped variant adds a step count and a grace time.
 */
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EntityStates;
using HarmonyLib;
using MonoMod.RuntimeDetour;
using On;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using R2API.ContentManagement;

namespace RandomSkills.JallemexUtils
{
    public class QuickSkillDef
    {
        public enum Slot
        {
            Primary, Secondary, Utility, Special
        }

        public GameObject character;

        public Slot slot;

        public SerializableEntityStateType skillState;

        public float cooldown;

        public int maxStock;

        public int rechargeStock;

        public string[] keyWords;

        public byte[] rByte;

        public string name;

        public string desc;
    }

    /// <summary>
    /// Extends the same skill description with settings for a stepped skill.
    /// </summary>
    public class QuickSteppedSkillDef : QuickSkillDef
    {
        public int stepCount;

        public float stepGrace;
    }
}
