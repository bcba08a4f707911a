using UnityEngine;

namespace RandomSkills
{
    /// <summary>
    /// Marker component holding a passive index number for the body it is attached to.
    /// </summary>
    class MercPassiveIndex : MonoBehaviour
    {
        public int passiveIndex;
    }
}
