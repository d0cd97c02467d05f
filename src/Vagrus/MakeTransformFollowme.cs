using UnityEngine;

namespace Vagrus
{
    /// <summary>
    /// Make a transform follow the transform of this component, also in edit mode.
    /// </summary>
    [ExecuteInEditMode]
    public class MakeTransformFollowme : MonoBehaviour
    {
        /// <summary>
        /// Transfom to be moved in the Update
        /// </summary>
        public Transform followObject;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Runs in edit mode too. Only position is copied, and followObject must be assigned or
            // every frame throws.
            followObject.transform.position = this.transform.position;
        }
    }
}
