/*
 * Implements a hand-armed grenade whose fuse counts down in FVRUpdate and ends by spawning
 * explosion prefabs tagged with the last holder's IFF. Optional extras are timed stages,
 * particles, sounds and a cap that pops off on arming. A sticky grenade that is armed and released
 * at speed can stick on collision. It either joins a hit rigidbody with a FixedJoint or parents
 * itself under a "DummyParent" object on a body without one. Picking it up, or the surface being
 * destroyed (reported through CSGDestroyNotifier), undoes whichever attachment was made. The flags
 * m_isArmed, canStick, isSticking and wasHeld are shared between the update, fixed update and
 * collision callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace DalteNo
{
	public class CappedStickyGrenade : FVRPhysicalObject
	{
		/// <summary>
		/// Called each frame from FVRUpdate with this grenade; it changes the flag only when melee
		/// properties exist.
		/// </summary>
		private void DisableMeleeDamage(FVRPhysicalObject physicalObject)
		{
			if (physicalObject.MP != null && physicalObject.MP.IsMeleeWeapon)
			{
				physicalObject.MP.IsMeleeWeapon = false;
			}
		}

		private void EnableMeleeDamage(FVRPhysicalObject physicalObject)
		{
			if (physicalObject.MP != null && !physicalObject.MP.IsMeleeWeapon)
			{
				physicalObject.MP.IsMeleeWeapon = true;
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			// Sticks only once per attachment, only when armed and thrown fast enough, and only with
			// a sticky collider assigned.
			if (!this.m_isArmed || !this.canStick || this.isSticking || !this.isStickyGrenade || this.stickyCollider == null)
			{
				return;
			}
			// Glass, other grenades, grenade pins and sosig weapons never take a sticky grenade.
			if (collision.gameObject.GetComponent<BreakableGlass>() != null)
			{
				return;
			}
			if (collision.gameObject.GetComponent<PinnedGrenade>() != null)
			{
				return;
			}
			if (collision.gameObject.GetComponent<PinnedGrenadePin>() != null)
			{
				return;
			}
			if (collision.gameObject.GetComponent<SosigWeapon>() != null)
			{
				return;
			}
			// Only the first contact made by the sticky collider decides. The loop ends there
			// whether or not the layer and distance tests pass.
			foreach (ContactPoint contactPoint in collision.contacts)
			{
				if (contactPoint.thisCollider == this.stickyCollider)
				{
					// Layer mask test: a surface on layer 8 gives 1 << 8 = 256, which must share a
					// bit with stickyLayers.
					if ((1 << collision.gameObject.layer & this.stickyLayers.value) != 0)
					{
						if (this.IsContactPointWithinStickingDistance(contactPoint.point))
						{
							this.isSticking = true;
							this.StickToSurface(collision, contactPoint);
							this.PlayStickingSound(collision);
							this.parentObject = collision.gameObject;
							if (this.parentObject != null)
							{
								// An existing notifier is reused, so several grenades stuck to one
								// object share it and each subscribes separately.
								CSGDestroyNotifier notifier = this.parentObject.GetComponent<CSGDestroyNotifier>();
								if (notifier == null)
								{
									notifier = this.parentObject.AddComponent<CSGDestroyNotifier>();
								}
								notifier.OnDestroyed += this.OnDestroyUnstickGrenade;
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Measures from the contact to the nearest point on the sticky collider. Under
		/// stickingDistance, 0.1 by default, the contact counts as touching that collider.
		/// </summary>
		private bool IsContactPointWithinStickingDistance(Vector3 contactPoint)
		{
			float distance = Vector3.Distance(contactPoint, this.stickyCollider.ClosestPoint(contactPoint));
			return distance < this.stickingDistance;
		}

		private void StickToSurface(Collision collision, ContactPoint contact)
		{
			if (this.stickyCollider == null)
			{
				return;
			}
			// A grenade still held when it sticks is forced out of the hand first.
			if (this.interactiveObject != null && this.interactiveObject.IsHeld)
			{
				this.interactiveObject.ForceBreakInteraction();
			}
			this.savedPosition = base.transform.position;
			this.savedRotation = base.transform.rotation;
			// World scale is captured before any reparenting so the static path can restore it.
			Vector3 lossyScale = base.transform.lossyScale;
			Rigidbody attachedRigidbody = collision.rigidbody;
			// The contact normal points out of the surface, so the grenade is moved against it.
			Vector3 embedOffset = -contact.normal * this.embeddingDistance;
			// Rigidbody path: any old joint is replaced so only one exists. The infinite break
			// force and torque keep the joint from snapping. The grenade stays non-kinematic with
			// massWhileStuck as its mass.
			if (attachedRigidbody != null)
			{
				base.transform.position = contact.point + embedOffset;
				FixedJoint existingJoint = base.GetComponent<FixedJoint>();
				if (existingJoint != null)
				{
					UnityEngine.Object.Destroy(existingJoint);
				}
				FixedJoint fixedJoint = base.gameObject.AddComponent<FixedJoint>();
				fixedJoint.connectedBody = attachedRigidbody;
				fixedJoint.breakForce = float.MaxValue;
				fixedJoint.breakTorque = float.MaxValue;
				this.grenadeRigidbody.useGravity = false;
				this.grenadeRigidbody.isKinematic = false;
				this.grenadeRigidbody.constraints = RigidbodyConstraints.None;
				this.savedMass = this.grenadeRigidbody.mass;
				this.grenadeRigidbody.mass = this.massWhileStuck;
				// The sticky collider moves to the NoCol layer so it stops pushing against the
				// body it is joined to; its layer and the mass come back when it unsticks.
				this.savedLayer = this.stickyCollider.gameObject.layer;
				this.SetCollidersToLayer(this.stickyCollider, "NoCol");
				return;
			}
			// Static path: a dummy parent at the contact point, turned like the surface, keeps its
			// world pose when parented to the surface. The grenade then becomes its kinematic
			// child. FVRUpdate finds this parent by the name "DummyParent" to undo it.
			GameObject dummyParent = new GameObject("DummyParent");
			dummyParent.transform.position = contact.point;
			dummyParent.transform.rotation = collision.transform.rotation;
			this.grenadeRigidbody.isKinematic = true;
			dummyParent.transform.SetParent(collision.transform, true);
			base.transform.SetParent(dummyParent.transform, false);
			// Dividing by the parent's world scale keeps the grenade's world size: world scale 1
			// under a parent of scale 2 becomes local scale 0.5.
			base.transform.localScale = new Vector3(lossyScale.x / dummyParent.transform.lossyScale.x, lossyScale.y / dummyParent.transform.lossyScale.y, lossyScale.z / dummyParent.transform.lossyScale.z);
			base.transform.position = contact.point + embedOffset;
			base.transform.rotation = this.savedRotation;
		}

		private void EnableStickyCollider()
		{
			if (this.stickyCollider != null)
			{
				this.stickyCollider.enabled = true;
			}
		}

		/// <summary>
		/// Pickup uses this so a grenade just pulled free has no sticky collider for
		/// regrabActivationDelay seconds, 0.5 by default.
		/// </summary>
		private void DisableStickyColliderTemporarily()
		{
			if (this.stickyCollider != null)
			{
				this.stickyCollider.enabled = false;
			}
			base.StartCoroutine(this.ReenableStickyColliderAfterDelay());
		}

		private IEnumerator ReenableStickyColliderAfterDelay()
		{
			yield return new WaitForSeconds(this.regrabActivationDelay);
			this.EnableStickyCollider();
			yield break;
		}

		private void PlayStickingSound(Collision collision)
		{
			// With the rigidbody-only flag set, the sound plays only on surfaces with a rigidbody;
			// otherwise it always plays.
			if ((this.playStickSoundForRigidbodiesOnly && collision.rigidbody != null) || !this.playStickSoundForRigidbodiesOnly)
			{
				SM.PlayCoreSound(FVRPooledAudioType.Generic, this.stickSounds, base.transform.position);
			}
		}

		/// <summary>
		/// Runs when the stuck-to object is destroyed. A grenade already destroyed compares equal
		/// to null in Unity and stops here.
		/// </summary>
		private void OnDestroyUnstickGrenade()
		{
			if (this == null)
			{
				return;
			}
			if (this.parentObject != null)
			{
				CSGDestroyNotifier notifier = this.parentObject.GetComponent<CSGDestroyNotifier>();
				if (notifier != null)
				{
					notifier.OnDestroyed -= this.OnDestroyUnstickGrenade;
				}
				this.parentObject = null;
			}
			// A joint means the rigidbody path was used, so the mass and collider layer saved then
			// are restored. Otherwise the grenade just leaves its parent.
			FixedJoint joint = base.GetComponent<FixedJoint>();
			if (joint != null)
			{
				UnityEngine.Object.Destroy(joint);
				this.grenadeRigidbody.mass = this.savedMass;
				this.stickyCollider.gameObject.layer = this.savedLayer;
			}
			else if (base.transform.parent != null)
			{
				base.transform.SetParent(null);
			}
			if (this.grenadeRigidbody != null)
			{
				this.grenadeRigidbody.isKinematic = false;
				this.grenadeRigidbody.detectCollisions = true;
				this.grenadeRigidbody.useGravity = true;
				this.grenadeRigidbody.constraints = RigidbodyConstraints.None;
			}
			this.isSticking = false;
			if (this.stickyCollider != null)
			{
				this.stickyCollider.enabled = false;
			}
			// With the collider off and canStick false, it cannot restick until picked up again,
			// which resets both.
			this.canStick = false;
		}

		private void SetCollidersToLayer(Collider collider, string layer)
		{
			collider.gameObject.layer = LayerMask.NameToLayer(layer);
		}

		/// <summary>
		/// Unsubscribes so a surface destroyed later does not call back into this destroyed
		/// grenade.
		/// </summary>
		private void OnDestroy()
		{
			if (this.parentObject != null)
			{
				CSGDestroyNotifier notifier = this.parentObject.GetComponent<CSGDestroyNotifier>();
				if (notifier != null)
				{
					notifier.OnDestroyed -= this.OnDestroyUnstickGrenade;
				}
			}
		}

		/// <summary>
		/// Repeat calls do nothing once armed. The countdown restarts from FuseTime, and with the
		/// cap system the dummy cap is hidden and a loose cap prefab spawns at CapPrefabSpawnPos.
		/// </summary>
		public void Arm()
		{
			if (this.m_isArmed)
			{
				return;
			}
			this.m_isArmed = true;
			this.m_fuseTime = this.FuseTime;
			SM.PlayCoreSound(FVRPooledAudioType.Generic, this.ArmedSound, base.transform.position);
			if (this.PlaysAnimationOnArm)
			{
				this.Animator.Play(this.ArmingAnimationNode);
			}
			if (this.UsesCapSystem)
			{
				this.DummyCap.SetActive(false);
				UnityEngine.Object.Instantiate<GameObject>(this.CapPrefab, this.CapPrefabSpawnPos.position, this.CapPrefabSpawnPos.rotation);
			}
		}

		private void Start()
		{
			// GetComponent returns the first FVRInteractiveObject on the object, which can be this
			// grenade itself.
			this.interactiveObject = base.GetComponent<FVRInteractiveObject>();
			// Particles and looping sounds are stopped here so they start only from the fuse
			// thresholds in FVRUpdate.
			if (this.UsesArmedPfx)
			{
				for (int i = 0; i < this.Pfx.Length; i++)
				{
					if (this.Pfx[i].isPlaying)
					{
						this.Pfx[i].Stop();
					}
				}
			}
			if (this.PlaysSoundWhileArmed && this.ArmedSounds.isPlaying)
			{
				this.ArmedSounds.Stop();
			}
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			// The IFF is refreshed from the player while held, so the explosion carries the last
			// holder's IFF.
			this.IFF = GM.CurrentPlayerBody.GetPlayerIFF();
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			// Runs once, on the first update after arming, turning on the throw-speed check and
			// the sticky collider.
			if (!this.armChecked && this.m_isArmed)
			{
				this.armChecked = true;
				this.shouldCheckVelocity = true;
				if (this.isStickyGrenade)
				{
					this.EnableStickyCollider();
				}
			}
			// Pickup edge: the grenade becomes stickable again, its surface subscription is
			// dropped, and any joint or dummy-parent attachment is undone. Its physics is restored
			// to a free, gravity-driven body.
			if (!this.wasHeld && base.IsHeld)
			{
				this.timeSinceRelease = 0f;
				if (this.m_isArmed)
				{
					this.EnableStickyCollider();
				}
				this.shouldCheckVelocity = this.m_isArmed;
				this.wasHeld = true;
				this.canStick = true;
				this.isSticking = false;
				if (this.parentObject != null && this.parentObject.GetComponent<CSGDestroyNotifier>() != null)
				{
					this.parentObject.GetComponent<CSGDestroyNotifier>().OnDestroyed -= this.OnDestroyUnstickGrenade;
				}
				this.parentObject = null;
				FixedJoint joint = base.GetComponent<FixedJoint>();
				if (joint != null)
				{
					UnityEngine.Object.Destroy(joint);
					this.grenadeRigidbody.mass = this.savedMass;
					this.stickyCollider.gameObject.layer = this.savedLayer;
					this.grenadeRigidbody.isKinematic = false;
					this.grenadeRigidbody.detectCollisions = true;
					this.grenadeRigidbody.useGravity = true;
					this.grenadeRigidbody.constraints = RigidbodyConstraints.None;
					UnityEngine.Debug.Log("FixedJoint grenade unstuck upon being picked up.");
				}
				else if (base.transform.parent != null && base.transform.parent.gameObject.name == "DummyParent")
				{
					GameObject dummyParent = base.transform.parent.gameObject;
					base.transform.SetParent(null, true);
					UnityEngine.Object.Destroy(dummyParent);
					this.grenadeRigidbody.isKinematic = false;
					this.grenadeRigidbody.detectCollisions = true;
					this.grenadeRigidbody.useGravity = true;
					this.grenadeRigidbody.constraints = RigidbodyConstraints.None;
					UnityEngine.Debug.Log("Static-stuck grenade unstuck upon being picked up.");
				}
				if (this.isStickyGrenade)
				{
					this.DisableStickyColliderTemporarily();
				}
			}
			// Release edge. canStick keeps whatever the last fixed update set, so the speed at
			// release decides the throw.
			if (this.wasHeld && !base.IsHeld)
			{
				this.isSticking = false;
				this.wasHeld = false;
			}
			// Melee damage is on only while held and unarmed.
			if (this.m_isArmed || !base.IsHeld)
			{
				this.DisableMeleeDamage(this);
			}
			else
			{
				this.EnableMeleeDamage(this);
			}
			if (this.m_isArmed)
			{
				this.m_fuseTime -= Time.deltaTime;
				// Thresholds compare against remaining fuse time. With FuseTime 5 and
				// ActivateParticlesWhenFuseHits 3, particles start 2 seconds after arming.
				if (this.UsesArmedPfx && this.m_fuseTime < this.ActivateParticlesWhenFuseHits && !this.HasActivatedParticles)
				{
					this.HasActivatedParticles = true;
					foreach (ParticleSystem particleSystem in this.Pfx)
					{
						particleSystem.Play();
					}
				}
				if (this.PlaysSoundWhileArmed && this.m_fuseTime < this.ActivateSoundsWhenFuseHits && !this.HasPlayedArmedSounds)
				{
					this.HasPlayedArmedSounds = true;
					this.ArmedSounds.Play();
				}
				// The first frame at or below 0.05 seconds spawns the explosion prefabs and passes
				// on the IFF. The next frame releases the hand and destroys the grenade, so
				// removal trails the blast by one frame.
				if (this.m_fuseTime <= 0.05f)
				{
					if (!this.m_hasSploded)
					{
						this.m_hasSploded = true;
						foreach (ParticleSystem particleSystem in this.Pfx)
						{
							if (particleSystem.isPlaying)
							{
								particleSystem.Stop();
							}
						}
						for (int j = 0; j < this.SpawnOnSplode.Count; j++)
						{
							GameObject spawned = UnityEngine.Object.Instantiate<GameObject>(this.SpawnOnSplode[j], base.transform.position, Quaternion.identity);
							Explosion explosion = spawned.GetComponent<Explosion>();
							if (explosion != null)
							{
								explosion.IFF = this.IFF;
							}
							ExplosionSound explosionSound = spawned.GetComponent<ExplosionSound>();
							if (explosionSound != null)
							{
								explosionSound.IFF = this.IFF;
							}
							GrenadeExplosion grenadeExplosion = spawned.GetComponent<GrenadeExplosion>();
							if (grenadeExplosion != null)
							{
								grenadeExplosion.IFF = this.IFF;
							}
						}
					}
					else
					{
						if (base.IsHeld)
						{
							FVRViveHand hand = this.m_hand;
							this.m_hand.ForceSetInteractable(null);
							this.EndInteraction(hand);
						}
						UnityEngine.Object.Destroy(base.gameObject);
					}
				}
				// Each stage fires once, when the fuse first drops to its threshold, spawning
				// prefabs with the grenade's rotation. The explosion prefabs above use no
				// rotation.
				if (this.UsesStagedDetonation)
				{
					foreach (CappedStickyGrenade.CSGDetonationStage stage in this.DetonationStages)
					{
						if (!stage.HasFired && this.m_fuseTime <= stage.FireWhenFuseHits)
						{
							stage.HasFired = true;
							foreach (GameObject prefab in stage.PrefabToSpawn)
							{
								UnityEngine.Object.Instantiate<GameObject>(prefab, base.transform.position, base.transform.rotation);
							}
						}
					}
				}
			}
		}

		public override void FVRFixedUpdate()
		{
			base.FVRFixedUpdate();
			// While held and armed, canStick tracks the current speed. At the default 2 m/s, a
			// release at 1.5 m/s leaves canStick false and the grenade will not stick.
			if (!this.shouldCheckVelocity || !base.IsHeld)
			{
				return;
			}
			if (this.grenadeRigidbody.velocity.magnitude >= this.minimumStickVelocity)
			{
				this.canStick = true;
				return;
			}
			this.canStick = false;
		}

		[Header("Grenade Settings")]
		public UnityEngine.Rigidbody grenadeRigidbody;

		public List<GameObject> SpawnOnSplode;

		public AudioEvent ArmedSound;

		/// <summary>
		/// Public because CSGCapTrigger reads it to avoid re-arming.
		/// </summary>
		public bool m_isArmed = false;

		public float FuseTime = 0f;

		private float m_fuseTime = 0f;

		private bool m_hasSploded = false;

		public int IFF;

		public bool UsesStagedDetonation = false;

		public CappedStickyGrenade.CSGDetonationStage[] DetonationStages;

		[Header("Cap Settings")]
		public bool UsesCapSystem = false;

		public GameObject DummyCap;

		public GameObject CapPrefab;

		public Transform CapPrefabSpawnPos;

		[Header("Sticky Grenade Settings")]
		public bool isStickyGrenade = true;

		/// <summary>
		/// The only collider whose contacts can make the grenade stick. It is disabled and
		/// re-enabled as the grenade is picked up and armed.
		/// </summary>
		public UnityEngine.Collider stickyCollider;

		public UnityEngine.LayerMask stickyLayers;

		public float stickingDistance = 0.1f;

		/// <summary>
		/// How far the grenade is pushed into the surface, against the contact normal, when it
		/// sticks.
		/// </summary>
		public float embeddingDistance = 0.02f;

		public bool playStickSoundForRigidbodiesOnly = true;

		public AudioEvent stickSounds;

		private GameObject parentObject;

		private Vector3 savedPosition;

		private Quaternion savedRotation;

		private Vector3 savedScale;

		private int savedLayer;

		private float savedMass;

		public float minimumStickVelocity = 2f;

		public float regrabActivationDelay = 0.5f;

		/// <summary>
		/// Mass used while joined to a rigidbody; the previous mass is saved and restored on
		/// unsticking.
		/// </summary>
		public float massWhileStuck = 10f;

		private FVRInteractiveObject interactiveObject;

		private bool wasHeld = false;

		private bool armChecked = false;

		private bool shouldCheckVelocity = false;

		private bool hasReleasedLever = false;

		private bool isSticking = false;

		private bool canStick = false;

		private float timeSinceRelease = 0f;

		private bool isCookingCoroutineRunning = false;

		[Header("Extra Settings")]
		public bool UsesArmedPfx = false;

		public ParticleSystem[] Pfx;

		public float ActivateParticlesWhenFuseHits = 3f;

		private bool HasActivatedParticles = false;

		public UnityEngine.Animator Animator;

		public bool PlaysAnimationOnArm = false;

		public string ArmingAnimationNode = "animation";

		public UnityEngine.AudioSource ArmedSounds;

		public bool PlaysSoundWhileArmed = false;

		public float ActivateSoundsWhenFuseHits = 0f;

		private bool HasPlayedArmedSounds = false;

		[Serializable]
		public class CSGDetonationStage
		{
			public GameObject[] PrefabToSpawn;

			public bool HasFired = false;

			public float FireWhenFuseHits = 0f;
		}
	}
}
