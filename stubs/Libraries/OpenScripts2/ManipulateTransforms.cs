// Replacement for the OpenScripts2 library's ManipulateTransforms: only the members this mod calls.
using System;
using UnityEngine;

namespace OpenScripts2
{
    /// <summary>
    /// Each group keeps its last observed transform and local pose between frames, so replacing
    /// ObservedTransform applies nothing that frame. For example, an observed move from local z 0
    /// to 0.1 adds 0.1 to each manipulated local z.
    /// </summary>
    public class ManipulateTransforms : MonoBehaviour
    {
        [Serializable]
        public class TransformGroup
        {
            public Transform ObservedTransform;
            public ManipulationDefinition[] ManipulationDefinitions;
            internal Transform m_lastObserved;
            internal Vector3 m_lastPos;
            internal Quaternion m_lastRot;
        }

        [Serializable]
        public class ManipulationDefinition
        {
            public Transform ManipulatedTransform;
        }

        public TransformGroup[] TransformGroups;

        // Each frame the manipulated transforms take on the observed transform's change of local
        // pose since the last frame; a newly observed transform only sets the baseline.
        private void Update()
        {
            foreach (TransformGroup group in TransformGroups)
            {
                Transform observed = group.ObservedTransform;
                if (observed == null)
                {
                    continue;
                }
                Vector3 pos = observed.localPosition;
                Quaternion rot = observed.localRotation;
                if (observed == group.m_lastObserved)
                {
                    Vector3 deltaPos = pos - group.m_lastPos;
                    Quaternion deltaRot = Quaternion.Inverse(group.m_lastRot) * rot;
                    foreach (ManipulationDefinition definition in group.ManipulationDefinitions)
                    {
                        Transform manipulated = definition.ManipulatedTransform;
                        if (manipulated != null)
                        {
                            manipulated.localPosition += deltaPos;
                            manipulated.localRotation *= deltaRot;
                        }
                    }
                }
                group.m_lastObserved = observed;
                group.m_lastPos = pos;
                group.m_lastRot = rot;
            }
        }
    }
}
