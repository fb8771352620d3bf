using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{
    /// <summary>
    /// Copies melee settings from Base onto Target, one field at a time.
    /// </summary>
    public class MeleeParamCopier : MonoBehaviour
    {
        public FVRPhysicalObject Base;
        public FVRPhysicalObject Target;
        /// <summary>
        /// Run from the component's context menu in the editor rather than at runtime.
        /// </summary>
        [ContextMenu("Migrate")]
        public void Migrate()
        {
            var t = Target;
            t.MP.HandPoint = Base.MP.HandPoint;
            t.MP.EndPoint = Base.MP.EndPoint;
            t.MP.BaseDamageBCP = Base.MP.BaseDamageBCP;
            t.MP.HighDamageBCP = Base.MP.HighDamageBCP;
            t.MP.StabDamageBCP = Base.MP.StabDamageBCP;
            t.MP.TearDamageBCP = Base.MP.TearDamageBCP;
            // Arrays and object references are assigned, not cloned, so afterwards both objects
            // share the same arrays and point at Base's colliders.
            t.MP.HighDamageColliders = Base.MP.HighDamageColliders;
            t.MP.HighDamageVectors = Base.MP.HighDamageVectors;
            t.MP.DoesCyclePosePoints = Base.MP.DoesCyclePosePoints;
            t.MP.PosePoints = Base.MP.PosePoints;
            t.MP.IsThrownDisposable = Base.MP.IsThrownDisposable;
            t.MP.m_isThrownAutoAim = Base.MP.m_isThrownAutoAim;
            t.MP.ThrownDetectMask = Base.MP.ThrownDetectMask;
            t.MP.StartThrownDisposalTickdownOnSpawn = Base.MP.StartThrownDisposalTickdownOnSpawn;
            t.MP.IsLongThrowable = Base.MP.IsLongThrowable;
            t.MP.IsThrowableDirInverted = Base.MP.IsThrowableDirInverted;
            t.MP.CanNewStab = Base.MP.CanNewStab;
            t.MP.BladeLength = Base.MP.BladeLength;
            t.MP.MassWhileStabbed = Base.MP.MassWhileStabbed;
            t.MP.StabDirection = Base.MP.StabDirection;
            t.MP.StabAngularThreshold = Base.MP.StabAngularThreshold;
            t.MP.StabColliders = Base.MP.StabColliders;
            t.MP.StabVelocityRequirement = Base.MP.StabVelocityRequirement;
            t.MP.CanTearOut = Base.MP.CanTearOut;
            t.MP.TearOutVelThreshold = Base.MP.TearOutVelThreshold;
            t.MP.CanNewLodge = Base.MP.CanNewLodge;
            t.MP.LodgeDepth = Base.MP.LodgeDepth;
            t.MP.MassWhileLodged = Base.MP.MassWhileLodged;
            t.MP.LodgeDirections = Base.MP.LodgeDirections;
            t.MP.LodgeColliders = Base.MP.LodgeColliders;
            t.MP.LodgeVelocityRequirement = Base.MP.LodgeVelocityRequirement;
            t.MP.DeLodgeVelocityRequirement = Base.MP.DeLodgeVelocityRequirement;
            t.MP.UsesSweepTesting = Base.MP.UsesSweepTesting;
            t.MP.UsesSweepDebug = Base.MP.UsesSweepDebug;
            t.MP.TestCols = Base.MP.TestCols;
            // The sweep transforms still belong to Base's hierarchy, not Target's.
            t.MP.SweepTransformStart = Base.MP.SweepTransformStart;
            t.MP.SweepTransformEnd = Base.MP.SweepTransformEnd;
            t.MP.LM_DamageTest = Base.MP.LM_DamageTest;
        }
    }
}
