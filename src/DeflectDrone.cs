/*
 * MonoBehaviour with no members, so it holds no data or behaviour.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace RandomSkills
{
    class DeflectDrone : MonoBehaviour
    {
    }
}
