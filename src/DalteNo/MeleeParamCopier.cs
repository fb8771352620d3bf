/*
 * Copies melee settings from one physical object's MP block onto another's, run by hand from the
 * component's context menu in the Unity editor. Migrate assigns each listed field of Base.MP onto
 * Target.MP in turn, and nothing else is read or changed.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{
    public class MeleeParamCopier : MonoBehaviour
    {
        /// <summary>
        /// Source whose MP settings are read; Migrate never writes to it.
        /// </summary>
        public FVRPhysicalObject Base;
        /// <summary>
        /// Destination whose MP settings Migrate overwrites.
        /// </summary>
        public FVRPhysicalObject Target;
        /// <summary>
        /// ContextMenu adds a Migrate entry to this component's inspector menu. Base and Target
        /// must both be assigned, or the first assignment throws a null reference exception.
        /// </summary>
        [ContextMenu("Migrate")]
        public void Migrate()
        {
            // Fields are copied one at a time, in this order; any MP field that is not listed
            // keeps Target's existing value.
            Target.MP.HandPoint = Base.MP.HandPoint;
            Target.MP.EndPoint = Base.MP.EndPoint;
            Target.MP.BaseDamageBCP = Base.MP.BaseDamageBCP;
            Target.MP.HighDamageBCP = Base.MP.HighDamageBCP;
            Target.MP.StabDamageBCP = Base.MP.StabDamageBCP;
            Target.MP.TearDamageBCP = Base.MP.TearDamageBCP;
            Target.MP.HighDamageColliders = Base.MP.HighDamageColliders;
            Target.MP.HighDamageVectors = Base.MP.HighDamageVectors;
            Target.MP.DoesCyclePosePoints = Base.MP.DoesCyclePosePoints;
            Target.MP.PosePoints = Base.MP.PosePoints;
            Target.MP.IsThrownDisposable = Base.MP.IsThrownDisposable;
            Target.MP.m_isThrownAutoAim = Base.MP.m_isThrownAutoAim;
            Target.MP.ThrownDetectMask = Base.MP.ThrownDetectMask;
            Target.MP.StartThrownDisposalTickdownOnSpawn = Base.MP.StartThrownDisposalTickdownOnSpawn;
            Target.MP.IsLongThrowable = Base.MP.IsLongThrowable;
            Target.MP.IsThrowableDirInverted = Base.MP.IsThrowableDirInverted;
            Target.MP.CanNewStab = Base.MP.CanNewStab;
            Target.MP.BladeLength = Base.MP.BladeLength;
            Target.MP.MassWhileStabbed = Base.MP.MassWhileStabbed;
            Target.MP.StabDirection = Base.MP.StabDirection;
            Target.MP.StabAngularThreshold = Base.MP.StabAngularThreshold;
            Target.MP.StabColliders = Base.MP.StabColliders;
            Target.MP.StabVelocityRequirement = Base.MP.StabVelocityRequirement;
            Target.MP.CanTearOut = Base.MP.CanTearOut;
            Target.MP.TearOutVelThreshold = Base.MP.TearOutVelThreshold;
            Target.MP.CanNewLodge = Base.MP.CanNewLodge;
            Target.MP.LodgeDepth = Base.MP.LodgeDepth;
            Target.MP.MassWhileLodged = Base.MP.MassWhileLodged;
            Target.MP.LodgeDirections = Base.MP.LodgeDirections;
            Target.MP.LodgeColliders = Base.MP.LodgeColliders;
            Target.MP.LodgeVelocityRequirement = Base.MP.LodgeVelocityRequirement;
            Target.MP.DeLodgeVelocityRequirement = Base.MP.DeLodgeVelocityRequirement;
            Target.MP.UsesSweepTesting = Base.MP.UsesSweepTesting;
            Target.MP.UsesSweepDebug = Base.MP.UsesSweepDebug;
            Target.MP.TestCols = Base.MP.TestCols;
            Target.MP.SweepTransformStart = Base.MP.SweepTransformStart;
            Target.MP.SweepTransformEnd = Base.MP.SweepTransformEnd;
            // The last field copied. A new MP setting is carried over only if another assignment
            // is added to this list.
            Target.MP.LM_DamageTest = Base.MP.LM_DamageTest;
        }
    }
}
