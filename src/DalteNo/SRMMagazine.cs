/*
 * Magazine for a rotating multi-tube weapon that tracks shells per tube on top of the base
 * magazine's single round count. Each frame it finishes any pending rotation and maps changes in
 * m_numRounds onto the tubes. It then updates extractability, the per-tube display shells and the
 * bolt lock. AdvanceTube starts a rotation toward the next tube holding shells, and CurrentTube
 * switches only when the pivot reaches its target.
 */
using FistVR;
using System;
using UnityEngine;

namespace DalteNo
{
    public class SRMMagazine : FVRFireArmMagazine
    {
        [Header("SRM Parts")]
        public Transform Pivot;
        public SRMTube[] Tubes;
        /// <summary>
        /// Index into Tubes of the tube that shots draw from; it changes only when a rotation
        /// finishes.
        /// </summary>
        public int CurrentTube { get; private set; } = 0;
        /// <summary>
        /// Pivot turn rate in degrees per second.
        /// </summary>
        public float RotationRate = 360;

        // Runtime
        private float currentAngle;
        private float targetAngle;
        private bool isRotating;
        /// <summary>
        /// m_numRounds from the previous frame, so HandleAmmoDelta can see how many rounds were
        /// added or removed since.
        /// </summary>
        private int previousNumRounds;
        /// <summary>
        /// Target tube of the rotation in progress, or -1 when idle.
        /// </summary>
        private int pendingTube = -1;
        private void Awake()
        {
            base.Awake();

            if (Pivot != null)
                currentAngle = Pivot.localEulerAngles.y;

            previousNumRounds = m_numRounds;
        }

        void Update()
        {
            if (Pivot == null || Tubes == null || Tubes.Length == 0)
                return;

            // Rotation runs first so a tube switch that completes this frame is in effect before
            // the frame's shots are charged.
            HandleRotation();
            HandleAmmoDelta();
            UpdateExtractable();
            UpdateVisuals();
            UpdateBoltLock();
        }

        private void UpdateBoltLock()
        {
            ClosedBoltWeapon weapon = FireArm as ClosedBoltWeapon;
            if(weapon == null)
            {
                return;
            }

            // Lock bolt when tube is empty
            if (Tubes[CurrentTube].RemainingShells == 0 && !weapon.m_proxy.IsFull && weapon.Bolt.CurPos == ClosedBolt.BoltPos.Rear && !weapon.Bolt.IsBoltLocked())
            {
                weapon.Bolt.LockBolt();
            }

            //release bolt
            if (Tubes[CurrentTube].RemainingShells > 0 && weapon.Bolt.CurPos == ClosedBolt.BoltPos.Locked && weapon.Bolt.IsBoltLocked())
            {
                weapon.Bolt.ReleaseBolt();
            }
        }
        // --------------------
        // Rotation
        // --------------------
        private void HandleRotation()
        {
            if (!isRotating)
                return;

            // Mathf.MoveTowardsAngle steps along the shortest angular path and caps each step at
            // RotationRate times the frame time.
            currentAngle = Mathf.MoveTowardsAngle(
                currentAngle,
                targetAngle,
                RotationRate * Time.deltaTime
            );

            Pivot.localRotation = Quaternion.Euler(0f, currentAngle, 0f);

            // Until this check passes, CurrentTube still names the old tube, so shots fired
            // mid-turn come from it.
            if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle)) < 0.1f)
            {
                isRotating = false;
                CurrentTube = pendingTube;   // ← apply AFTER rotation finishes
                pendingTube = -1;
            }
        }

        public void AdvanceTube()
        {
            // Requests made while turning are ignored rather than queued.
            if (isRotating)
                return;

            int start = CurrentTube;
            int next = start;

            // Searches forward from the current tube, wrapping around; if no tube has shells the
            // loop ends back on the start tube.
            for (int i = 0; i < Tubes.Length; i++)
            {
                next = (next + 1) % Tubes.Length;
                if (Tubes[next].RemainingShells > 0)
                    break;
            }

            // stash it, do not change yet
            pendingTube = next;

            // With 6 tubes, each step is 60 degrees and takes 1/6 s at a RotationRate of 360. The
            // pivot turns one step for each tube the search moved, a full turn when it came back.
            float step = 360f / Tubes.Length;
            // The modulo counts forward steps with wrap, e.g. with 6 tubes start 4 and next 1 give
            // (1 - 4 + 5) % 6 + 1 = 3 steps, 180 degrees.
            targetAngle = currentAngle + step * ((next - start + Tubes.Length - 1) % Tubes.Length + 1);
            isRotating = true;
        }

        // --------------------
        // Ammo tracking
        // --------------------
        void HandleAmmoDelta()
        {
            // Positive delta means rounds were loaded and negative means rounds were used, each
            // counted in whole rounds.
            int delta = m_numRounds - previousNumRounds;

            if (delta < 0)
            {
                // Consuming
                int toConsume = -delta;
                for (int i = 0; i < toConsume; i++)
                    ConsumeShell();
            }
            else if (delta > 0)
            {
                // Reloading via normal loading
                int toRefill = delta;
                for (int i = 0; i < toRefill; i++)
                    RefillOneShell();
            }

            previousNumRounds = m_numRounds;
        }

        void ConsumeShell()
        {
            SRMTube tube = Tubes[CurrentTube];
            // Clamped at zero so extra consumption cannot drive a tube negative.
            tube.RemainingShells = Mathf.Max(0, tube.RemainingShells - 1);
        }

        void RefillOneShell()
        {
            // Loaded rounds fill the lowest-index tube that has room, not the current tube.
            for (int i = 0; i < Tubes.Length; i++)
            {
                if (Tubes[i].RemainingShells < Tubes[i].ShellsInTube)
                {
                    Tubes[i].RemainingShells += 1;
                    break;
                }
            }
        }
        void UpdateExtractable()
        {
            // Rounds can be taken out only while the current tube holds shells.
            IsExtractable = Tubes[CurrentTube].RemainingShells > 0;
        }

        void UpdateVisuals()
        {
            foreach (SRMTube tube in Tubes)
            {
                if (tube.DisplayShell == null) continue;

                // A tube's display shell is shown while it holds at least one shell; tubes without
                // one are skipped.
                tube.DisplayShell.SetActive(tube.RemainingShells > 0);
            }
        }

        [Serializable]
        public class SRMTube
        {
            public GameObject DisplayShell;
            public int ShellsInTube = 4;
            public int RemainingShells = 4;
        }
    }
}
