/*
 * Holds Inspector-assigned references to three background GameObjects; the class itself has no
 * behaviour that uses them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus;
using Vagrus.UI.Components;

namespace Vagrus.UI
{
    public class EquipmentPaperDoll : MonoBehaviour
    {
        [Header("Background")]
        [SerializeField]
        GameObject backMammal;

        [SerializeField]
        GameObject backReptile;

        [SerializeField]
        GameObject backYrg;
    }
}
