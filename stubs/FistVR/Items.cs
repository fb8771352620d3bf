// Stand-in for the game's non-firearm items (melee, saw, turret, projectiles, lasers, minigun):
// plain state for the mod's scripts, not the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    [Serializable]
    public class MeleeParams
    {
        public bool IsMeleeWeapon;
        public Transform HandPoint;
        public Transform EndPoint;
        public Vector3 BaseDamageBCP;
        public Vector3 HighDamageBCP;
        public Vector3 StabDamageBCP;
        public Vector3 TearDamageBCP;
        public Collider[] HighDamageColliders;
        public Transform[] HighDamageVectors;
        public bool DoesCyclePosePoints;
        public Transform[] PosePoints;
        public bool IsThrownDisposable;
        public bool m_isThrownAutoAim;
        public LayerMask ThrownDetectMask;
        public bool StartThrownDisposalTickdownOnSpawn;
        public bool IsLongThrowable;
        public bool IsThrowableDirInverted;
        public bool CanNewStab;
        public float BladeLength;
        public float MassWhileStabbed;
        public Vector3 StabDirection;
        public float StabAngularThreshold;
        public Collider[] StabColliders;
        public float StabVelocityRequirement;
        public bool CanTearOut;
        public float TearOutVelThreshold;
        public bool CanNewLodge;
        public float LodgeDepth;
        public float MassWhileLodged;
        public Vector3[] LodgeDirections;
        public Collider[] LodgeColliders;
        public float LodgeVelocityRequirement;
        public float DeLodgeVelocityRequirement;
        public bool UsesSweepTesting;
        public bool UsesSweepDebug;
        public Collider[] TestCols;
        public Transform SweepTransformStart;
        public Transform SweepTransformEnd;
        public LayerMask LM_DamageTest;
    }

    public class FVRMeleeWeapon : FVRPhysicalObject
    {
    }

    public class Chainsaw : FVRPhysicalObject
    {
        public bool m_isRunning;
        public float m_sawingIntesity;
        public AudioSource SawAudio;
        public AudioClip AudClip_Hitting;
    }

    public class AutoMeater : MonoBehaviour
    {
        public enum AutoMeaterState
        {
            Idle,
            Firing,
            FiringTargetAcquired,
            Misfire
        }

        public AutoMeaterState m_state;
        public int KillMeCount;

        public void KillMe()
        {
            KillMeCount++;
        }
    }

    public class CannonBall : MonoBehaviour
    {
        public bool m_isMoving;
        public bool TurnsOffRends;
        public bool hasTurnedOffRends;
    }

    public class BallisticProjectile : MonoBehaviour
    {
        // Every Fire call, in order: the host's only trace of a projectile launched by a script.
        public static readonly List<(BallisticProjectile Projectile, Vector3 Direction, FVRFireArm Firearm)> Fired =
            new List<(BallisticProjectile, Vector3, FVRFireArm)>();

        public Vector3 m_velocity;

        /// <summary>
        /// In this stub the projectile only records the call and never moves, while the game's
        /// projectile travels from here along the given direction and checks what it hits.
        /// </summary>
        public void Fire(Vector3 forwardDirection, FVRFireArm firearm)
        {
            Fired.Add((this, forwardDirection, firearm));
        }
    }

    public class LaserLight : MonoBehaviour
    {
        public bool IsActive;
    }

    public class LAPD2019Laser : MonoBehaviour
    {
        public bool m_isOn;
    }

    public class Minigun : FVRFireArm
    {
        public bool m_isTriggerEngaged;
        public float m_foreRot;
        public float m_heat;
    }

    public class MinigunBox : FVRFireArmMagazine
    {
        public int NumBulletsLeft;
    }
}
