// Stand-in for the game's grenades, bombs, smoke, explosions and damage:
// plain state for the mod's scripts, not the game.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class PinnedGrenade : FVRPhysicalObject
    {
        public List<PinnedGrenadeRing> m_rings = new List<PinnedGrenadeRing>();
        public bool m_isPinPulled;
        public bool m_isLeverReleased;
        public bool m_hasSploded;
        public Vector2 DefaultFuse;
        public float m_fuseTime;
        public float m_startFuseTime;
        public float m_fuse_tick;
        public float m_fuse_StartRefire;
        public float m_fuse_EndRefire;
        public AudioEvent AudEvent_FusePulse;
        public ParticleSystem FusePSystem;

        public void ReleaseLever()
        {
            m_isLeverReleased = true;
        }
    }

    public class PinnedGrenadeRing : MonoBehaviour
    {
        public bool m_hasPinDetached;

        public bool HasPinDetached()
        {
            return m_hasPinDetached;
        }

        public void PopOutRoutine()
        {
            m_hasPinDetached = true;
        }
    }

    public class PinnedGrenadePin : MonoBehaviour
    {
    }

    public class BreakableGlass : MonoBehaviour
    {
    }

    public class SosigWeapon : MonoBehaviour
    {
    }

    public class MF2_Demonade : MonoBehaviour
    {
        public string ExplodeOnContactLayerName;
        public int ExplodeCount;

        public void Explode()
        {
            ExplodeCount++;
        }
    }

    public class DemonadeBouncySounds : MonoBehaviour
    {
        public string ExplodeOnContactLayerName;
        public int ExplodeCount;

        public void Explode()
        {
            ExplodeCount++;
        }
    }

    public class MF2_StickyBomb : MonoBehaviour
    {
        public bool m_hasStuck;
    }

    public class SmokeSolidEmitter : MonoBehaviour
    {
        public bool Engaged;
    }

    public class Explosion : MonoBehaviour
    {
        public int IFF;
    }

    public class ExplosionSound : MonoBehaviour
    {
        public int IFF;
    }

    public class GrenadeExplosion : MonoBehaviour
    {
        public int IFF;
    }

    public class Damage
    {
    }

    public interface IFVRDamageable
    {
        void Damage(Damage d);
    }
}
