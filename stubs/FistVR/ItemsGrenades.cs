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

        // The fuse is set from the prefab's DefaultFuse range.
        public override void Awake()
        {
            base.Awake();
            m_fuseTime = Random.Range(DefaultFuse.x, DefaultFuse.y);
        }

        // The game, each frame: the pin is out once every ring's pin is; after the lever goes, the
        // fuse runs down and the grenade explodes at 0.
        public override void FVRUpdate()
        {
            base.FVRUpdate();
            m_isPinPulled |= m_rings.TrueForAll(r => r.HasPinDetached());
            if (m_isLeverReleased && !m_hasSploded)
            {
                m_fuseTime -= Time.deltaTime;
                m_hasSploded = m_fuseTime <= 0f;
            }
        }

        // Letting go of a grenade with its pin pulled releases the lever.
        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            if (m_isPinPulled)
            {
                ReleaseLever();
            }
        }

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

        // The game sticks the bomb on its first contact.
        private void OnCollisionEnter(Collision col)
        {
            m_hasStuck = true;
        }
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
