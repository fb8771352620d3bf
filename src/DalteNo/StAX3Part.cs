/*
 * Poses a set of parts from the state of an OpenBoltReceiverBolt and can release the receiver's
 * magazine once per bolt cycle. While the bolt is held or rotated above zero each part is set to
 * its EndPose, otherwise to its StartPose. Each StAX3Part chooses whether its pose is a local
 * rotation or a local position.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class StAX3MovingPart : MonoBehaviour
    {
        public OpenBoltReceiverBolt Bolt;

        public StAX3Part[] Parts;
        public bool EjectMagWhenBoltLocksOpen = true;
        /// <summary>
        /// Latch for the one-time release, reset only when the bolt is neither held nor rotated.
        /// </summary>
        public bool HasEjectedMag = false;

        private void Update()
        {
            if (Bolt == null)
            {
                //Denial
            }
            else
            {
                if(EjectMagWhenBoltLocksOpen)
                {
                    if(HasEjectedMag == false)
                    {
                        // Bolt rotation above 25 triggers ReleaseMag; HasEjectedMag is set first
                        // so the release happens once until the bolt returns.
                        if(Bolt.m_currentBoltRot > 25)
                        {
                            HasEjectedMag = true;
                            Bolt.Receiver.ReleaseMag();
                        }
                    }
                }
                if(Bolt.IsHeld || Bolt.m_currentBoltRot > 0f)
                {
                    foreach (StAX3Part part in Parts)
                    {
                        // A null entry ends the loop, so parts listed after it are not posed.
                        if (part == null)
                        {
                            break;
                        }
                        if (part.IsRotate)
                            part.Part.localEulerAngles = part.EndPose;
                        if (!part.IsRotate)
                            part.Part.localPosition = part.EndPose;
                    }
                }
                else
                {
                    foreach (StAX3Part part in Parts)
                    {
                        if (part == null)
                            break;
                        if (part.IsRotate)
                            part.Part.localEulerAngles = part.StartPose;
                        if (!part.IsRotate)
                            part.Part.localPosition = part.StartPose;
                    }

                    if(EjectMagWhenBoltLocksOpen)
                    {
                        if(HasEjectedMag == true)
                        {
                            HasEjectedMag = false;
                        }
                    }
                }
            }
        }

        [System.Serializable]
        public class StAX3Part
        {
            public UnityEngine.Transform Part;
            /// <summary>
            /// Read as local Euler angles when IsRotate is true, as a local position otherwise.
            /// </summary>
            public Vector3 StartPose;
            public Vector3 EndPose;
            public bool IsRotate = false;
        }
    }
}
