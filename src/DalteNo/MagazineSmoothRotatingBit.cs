/*
 * Turns a transform about one local axis so its angle follows how many rounds the magazine is
 * missing, easing toward each new angle at a fixed rate. Start caches the base rotation and the
 * axis, then snaps straight to the current fill. Update recomputes the target only when the round
 * count changes, but steps the current angle toward the target every frame.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{
    public class MagazineSmoothRotatingBit : MonoBehaviour
    {
        public FVRFireArmMagazine Mag;
        public Transform RotBit;
        public FVRPhysicalObject.Axis RotAxis;

        public float RotateFull = 0f;
        public float RotateEmpty = 360f;
        public float RotateRate = 720f; // degrees per second

        private Quaternion _baseRotation;
        private Vector3 _rotationAxis;
        private float _currentAngle;
        private float _targetAngle;
        private int _lastRoundCount = 0;

        private void Start()
        {
            _baseRotation = RotBit.localRotation;

            // X and Y map to the matching local axes; any other value, including Z, turns about
            // the local forward axis.
            switch (RotAxis)
            {
                case FVRPhysicalObject.Axis.X:
                    _rotationAxis = Vector3.right;
                    break;
                case FVRPhysicalObject.Axis.Y:
                    _rotationAxis = Vector3.up;
                    break;
                default:
                    _rotationAxis = Vector3.forward;
                    break;
            }

            _lastRoundCount = Mag.m_numRounds;
            UpdateTargetAngle(true); // Instant snap on start
        }

        private void Update()
        {
            if (Mag.m_numRounds != _lastRoundCount)
            {
                _lastRoundCount = Mag.m_numRounds;
                UpdateTargetAngle(false);
            }

            // MoveTowards caps each step at RotateRate times frame time, so at 720 degrees per
            // second a 240 degree change takes about a third of a second. The angle is applied on
            // top of the cached base rotation, not added to the last frame's rotation.
            _currentAngle = Mathf.MoveTowards(_currentAngle, _targetAngle, RotateRate * Time.deltaTime);
            RotBit.localRotation = _baseRotation * Quaternion.AngleAxis(_currentAngle, _rotationAxis);
        }

        private void UpdateTargetAngle(bool instant)
        {
            int missing = Mag.m_capacity - Mag.m_numRounds;
            // Example with the defaults: capacity 30 gives 12 degrees per round, so 10 rounds left
            // (20 missing) targets 240 degrees and an empty magazine reaches RotateEmpty.
            float anglePerRound = (RotateEmpty - RotateFull) / Mag.m_capacity;
            _targetAngle = RotateFull + (missing * anglePerRound);

            if (instant)
            {
                _currentAngle = _targetAngle;
            }
        }
    }
}
