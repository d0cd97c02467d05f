// Stand-in for SoftMaskForUGUI's Coffee.UISoftMask.SoftMask (a soft-edged UI mask). Nothing is
// drawn here, so it only holds its softness (0 hard edge .. 1 soft edge).
using UnityEngine;

namespace Coffee.UISoftMask
{
    public class SoftMask : MonoBehaviour
    {
        [SerializeField] private float m_Softness = 1;

        public float softness
        {
            get { return m_Softness; }
            set { m_Softness = Mathf.Clamp01(value); }
        }
    }
}
