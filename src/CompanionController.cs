/*
 * Component holding one public reference to a companion object.
 */
using UnityEngine;

namespace RandomSkills
{
    class CompanionController : MonoBehaviour
    {
        public GameObject Companion;
    }
}
