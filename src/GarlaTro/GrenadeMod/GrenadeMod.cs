using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using FistVR;

namespace GarlaTro.GrenadeMod
{
    /// <summary>
    /// Component that adds sticking, cooking and fast-throw sounds and a pin-pull effect to a
    /// pinned grenade. It reads the grenade's state each frame instead of hooking into it, so every
    /// flag below is edge-detected against the previous frame.
    /// </summary>
    public class GrenadeMod : FVRPhysicalObject
    {
        [Header("Grenade Settings")]
        public GameObject grenadeGameObject;
        public PinnedGrenadeRing pinnedGrenadeRing;
        public Rigidbody grenadeRigidbody;
        public Collider stickyCollider;
        public LayerMask stickyLayers;
        public AudioSource stickSoundSource;
        public AudioClip[] stickSounds;
        [Header("Grenade Cooking Settings")]
        public GameObject pinPullEffectPrefab;
        public AudioSource cookingAudioSource;
        public AudioClip[] cookingClips;
        [Header("Grenade Fast Throw Settings")]
        public AudioSource fastThrowAudioSource;
        public AudioClip[] fastThrowClips;
        public bool activateLeverOnPinPull = false;

        [Header("Sticky Grenade Settings")]
        public bool isStickyGrenade = true;                  // Is this a sticky grenade?
        public float stickingDistance = 0.1f;                // Max distance the grenade can stick
        public float embeddingDistance = 0.02f;              // Amount to embed the grenade into the surface
        public bool playStickSoundForRigidbodiesOnly = true; // Option to play sticking sound only for rigidbodies
        public float minimumStickVelocity = 2f;              // Minimum velocity for the grenade to stick
        public float regrabActivationDelay = 0.5f;           // Delay before re-enabling sticky collider for re-grab
        public float massWhileStuck = 10f;                   // Mass of the grenade while stuck

        // Separated Times for Clarity
        public float cookingSoundDelay = 1f;                 // Time before the cooking sound plays after pin pull
        public float fastThrowVelocityThreshold = 10f;        // Velocity threshold to play fast throw sound
        public float releaseWindow = 0.5f;                    // Time to check for fast throw after release

        private bool hasPlayedFastThrowSound = false; // Flag to track if the fast throw sound has been played

        // Internal Variables
        private FVRInteractiveObject interactiveObject;
        private PinnedGrenade grenade;
        private Collider grenadeCollider;
        private GameObject parentObject;
        private Vector3 savedPosition;
        private Quaternion savedRotation;
        private Vector3 savedScale;
        private int savedLayer;
        private float savedMass;

        private bool isPinPulled = false;
        private bool isHeld = false;
        private bool wasHeld = false;
        private bool pinPulledChecked = false;
        private bool shouldCheckVelocity = false;
        private bool hasReleasedLever = false;
        private bool isSticking = false;
        private bool canStick = false;
        private float timeSinceRelease = 0f;

        private bool isCookingCoroutineRunning = false;

        private void Start()
        {
            interactiveObject = GetComponent<FVRInteractiveObject>();
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            if (grenadeGameObject == null) return;

            // The grenade, its physical object and its collider are fetched again every frame, so
            // swapping grenadeGameObject at runtime takes effect immediately. If any of them is
            // missing, the whole update is skipped, including the melee and sound handling further
            // down.
            grenade = grenadeGameObject.GetComponent<PinnedGrenade>();
            if (grenade == null) return;

            FVRPhysicalObject physicalObject = grenadeGameObject.GetComponent<FVRPhysicalObject>();
            if (physicalObject == null) return;

            grenadeCollider = grenadeGameObject.GetComponent<Collider>();
            if (grenadeCollider == null) return;

            isHeld = physicalObject.IsHeld;

            if (pinnedGrenadeRing != null)
            {
                isPinPulled = pinnedGrenadeRing.HasPinDetached();

                // pinPulledChecked makes this block run once per grenade, on the first frame the
                // pin is seen detached. Later pickups are handled by the held-edge block below.
                if (!pinPulledChecked && isPinPulled)
                {
                    pinPulledChecked = true;
                    shouldCheckVelocity = true; // Start checking velocity when pin is pulled
                    if (isStickyGrenade)
                        EnableStickyCollider(); // Enable collider if the pin is already removed

                    if (pinPullEffectPrefab != null)
                    {
                        pinPullEffectPrefab.SetActive(true);
                    }
                }

                // This is the rising edge of being held. Both sticking methods are undone here,
                // because a stuck grenade that gets grabbed must follow the hand and not stay on
                // the joint or the dummy parent.
                if (!wasHeld && isHeld)
                {
                    hasPlayedFastThrowSound = false;
                    timeSinceRelease = 0f; // Reset timer when held
                    if (isPinPulled)
                        EnableStickyCollider(); // Enable collider when picked up if pin is already removed

                    // If the pin is still in, velocity checks stay off. As a result, canStick is
                    // never reset by FVRFixedUpdate for an unarmed grenade.
                    shouldCheckVelocity = isPinPulled; // Continue checking velocity only if pin is removed
                    wasHeld = true;
                    canStick = true;
                    isSticking = false; // Ensure the grenade isn't unjointed when picked up
                    if (parentObject != null && parentObject.GetComponent<DestroyNotifier>() != null)
                    {
                        parentObject.GetComponent<DestroyNotifier>().OnDestroyed -= OnDestroyUnstickGrenade;
                    }
                    parentObject = null; // The old surface no longer holds this grenade

                    // Unstick the grenade when picked up
                    FixedJoint stuckJoint = this.GetComponent<FixedJoint>();
                    if (stuckJoint != null)
                    {
                        Destroy(stuckJoint); // Destroying unjoints the grenade
                        grenadeRigidbody.mass = savedMass;
                        stickyCollider.gameObject.layer = savedLayer;
                        grenadeRigidbody.isKinematic = false;
                        grenadeRigidbody.detectCollisions = true;
                        grenadeRigidbody.useGravity = true;
                        grenadeRigidbody.constraints = RigidbodyConstraints.None; // Allow grenade movement and rotation
                        Debug.Log("FixedJoint grenade unstuck upon being picked up.");
                    }
                    else if (transform.parent != null && transform.parent.gameObject.name == "DummyParent")
                    {
                        // Unstick the grenade by unparenting it from DummyParent
                        GameObject dummyParent = transform.parent.gameObject;
                        transform.SetParent(null, true);  // Unparent it
                        Destroy(dummyParent);  // Destroy the DummyParent object

                        // Restore Rigidbody properties
                        grenadeRigidbody.isKinematic = false;
                        grenadeRigidbody.detectCollisions = true;
                        grenadeRigidbody.useGravity = true;
                        grenadeRigidbody.constraints = RigidbodyConstraints.None; // Allow grenade movement and rotation

                        Debug.Log("Static-stuck grenade unstuck upon being picked up.");
                    }

                    // Disable the sticky collider immediately when the grenade is picked up
                    if (isStickyGrenade)
                        DisableStickyColliderTemporarily(); // Disable collider after picking up
                }

                if (wasHeld && !isHeld)
                {
                    isSticking = false;  // Unstick the grenade when it is released
                    wasHeld = false;
                }
            }

            // An armed or loose grenade deals no melee damage; only a held, pinned one does. The
            // call runs every frame but writes only when the value would change.
            if (isPinPulled || !isHeld)
            {
                DisableMeleeDamage(physicalObject);
            }
            else
            {
                EnableMeleeDamage(physicalObject);
            }

            // Cooking sound handling
            if (isPinPulled && cookingAudioSource != null && !cookingAudioSource.isPlaying && cookingClips.Length > 0 && !isCookingCoroutineRunning)
            {
                // The check is exact equality. Any positive delay, however small, goes through the
                // coroutine and so waits at least one frame.
                if (cookingSoundDelay == 0f)
                {
                    // Play the sound immediately if the delay is zero
                    PlayCookingSoundImmediately();
                }
                else
                {
                    // Use the coroutine to delay the sound
                    StartCoroutine(HandleCookingSoundDelay());
                }
            }

            if (isPinPulled && pinPullEffectPrefab != null)
            {
                pinPullEffectPrefab.SetActive(true);
            }

            // hasReleasedLever keeps ReleaseLever to a single call, even though isPinPulled stays
            // true every frame afterwards.
            if (isPinPulled && activateLeverOnPinPull && !hasReleasedLever)
            {
                grenade.ReleaseLever();
                hasReleasedLever = true;
            }
        }

        public override void FVRFixedUpdate()
        {
            base.FVRFixedUpdate();

            // Check velocity for sticking after pin is pulled
            if (shouldCheckVelocity && isHeld)
            {
                if (grenadeRigidbody.velocity.magnitude >= minimumStickVelocity)
                {
                    canStick = true;
                }
                else
                {
                    canStick = false;
                }
            }

            // Track time since release
            // Only track release window if the pin has been pulled
            if (shouldCheckVelocity && !isHeld)
            {
                timeSinceRelease += Time.fixedDeltaTime;

                // Example: with releaseWindow 0.5 and a 0.02 s fixed step, about 25 physics steps
                // after release can trigger the sound. After that, checking stops until the next
                // pickup.
                if (timeSinceRelease <= releaseWindow)
                {
                    if (grenadeRigidbody.velocity.magnitude > fastThrowVelocityThreshold && !hasPlayedFastThrowSound)
                    {
                        PlayFastThrowSound();
                    }
                }
                else
                {
                    shouldCheckVelocity = false; // Stop velocity checking after the release window
                }
            }
        }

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

        private void PlayFastThrowSound()
        {
            if (fastThrowClips.Length > 0 && fastThrowAudioSource != null)
            {
                AudioClip clip = fastThrowClips[UnityEngine.Random.Range(0, fastThrowClips.Length)];
                fastThrowAudioSource.PlayOneShot(clip);
            }
            // The flag is set even when there are no clips or no source, so later fast throws
            // inside the same window stay silent as well.
            hasPlayedFastThrowSound = true; // Ensure it plays only once per grenade
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Ensure that the grenade can stick only after the pin is pulled and a fast enough throw
            if (isPinPulled && canStick && !isSticking && isStickyGrenade && stickyCollider != null)
            {
                // Ignore collisions with breakable glass, hostile grenades, pinned grenade pins, or Sosig weapons
                if (collision.gameObject.GetComponent<BreakableGlass>() != null || 
                    collision.gameObject.GetComponent<PinnedGrenade>() != null || 
                    collision.gameObject.GetComponent<PinnedGrenadePin>() != null || 
                    collision.gameObject.GetComponent<SosigWeapon>() != null)
                {
                    return;
                }
                // Check if the collision occurred with the trigger of this sticky grenade
                foreach (ContactPoint contact in collision.contacts)
                {
                    // Only the first contact belonging to stickyCollider is judged. The break that
                    // follows stops the scan whether or not that contact actually stuck.
                    if (contact.thisCollider == stickyCollider) // Ensure the contact is with the grenade's trigger collider
                    {
                        // Check if the collision is with a valid sticky surface layer
                        if ((stickyLayers & (1 << collision.gameObject.layer)) != 0)
                        {
                            // Check if the contact point is within the sticking distance
                            if (IsContactPointWithinStickingDistance(contact.point))
                            {
                                isSticking = true;
                                StickToSurface(collision, contact);
                                PlayStickingSound(collision); // Play the sticking sound here
                                // Store the parent object for unsticking
                                parentObject = collision.gameObject;
                
                                // Ensure the parentObject has a DestroyNotifier component
                                if (parentObject != null)
                                {
                                    DestroyNotifier notifier = parentObject.GetComponent<DestroyNotifier>();
                                    if (notifier == null)
                                    {
                                        notifier = parentObject.AddComponent<DestroyNotifier>();
                                    }
                                    // Pickup removes this handler again, so only the surface
                                    // the grenade is stuck to now holds one.
                                    notifier.OnDestroyed += OnDestroyUnstickGrenade;
                                }
                            }
                        }
                        break; // No need to continue checking other contact points
                    }
                }
            }
        }

        private bool IsContactPointWithinStickingDistance(Vector3 contactPoint)
        {
            // ClosestPoint returns the point itself when it lies inside or on the collider, so
            // contacts on stickyCollider's surface measure about 0 and pass any positive
            // stickingDistance.
            Vector3 closestPointOnCollider = stickyCollider.ClosestPoint(contactPoint);
            float distanceToSurface = Vector3.Distance(contactPoint, closestPointOnCollider);
            return distanceToSurface < stickingDistance;
        }

        private void StickToSurface(Collision collision, ContactPoint contact)
        {
            if (stickyCollider == null) return; // Ensure the grenade has a collider to manage

            // Check if the grenade is being held and force unhold it
            if (interactiveObject != null && interactiveObject.IsHeld)
            {
                // The hand is forced to let go first, so that the hand's hold and the joint or
                // parent do not both try to control the transform.
                interactiveObject.ForceBreakInteraction();  // Unholds the grenade
            }

            // Save the grenade's position, rotation, and scale
            savedPosition = transform.position;
            savedRotation = transform.rotation;
            // This local variable hides the savedScale field, which therefore stays unset.
            Vector3 savedScale = transform.lossyScale;

            // Get the collider's rigidbody (if available) for attaching
            Rigidbody attachedRigidbody = collision.rigidbody;  // Check if the surface has a rigidbody
            // The contact normal points out of the surface, so the offset runs against it. For
            // example, a normal of (0,1,0) and an embeddingDistance of 0.02 moves the grenade 0.02
            // units along -Y from the contact point.
            Vector3 embedOffset = -contact.normal * embeddingDistance; // Embed into the surface

            if (attachedRigidbody != null)
            {
                // --- Handle Case Where the Attached Object Has a Rigidbody ---

                // Position the grenade at the contact point, without altering its rotation or scale
                transform.position = contact.point + embedOffset;

                // FixedJoint the grenade to the rigidbody at its current position
                FixedJoint existingJoint = this.GetComponent<FixedJoint>();
                if (existingJoint != null)
                {
                    Destroy(existingJoint);  // Remove any existing joints before adding a new one
                }

                FixedJoint joint = this.gameObject.AddComponent<FixedJoint>();
                joint.connectedBody = attachedRigidbody;  // Attach grenade to the rigidbody
                joint.breakForce = float.MaxValue;        // Make it unbreakable
                joint.breakTorque = float.MaxValue;

                // Disable gravity on the grenade and let the joint carry it
                grenadeRigidbody.useGravity = false;
                grenadeRigidbody.isKinematic = false;
                grenadeRigidbody.constraints = RigidbodyConstraints.None; // No constraints needed since FixedJoint handles movement
                // The grenade's Rigidbody stays non-kinematic and is carried by the joint. Its
                // mass and the sticky collider's layer are saved here and restored when it unsticks.
                savedMass = grenadeRigidbody.mass;
                grenadeRigidbody.mass = massWhileStuck; // Adjust mass to prevent added weight

                // Move the sticky collider to layer "NoCol"
                savedLayer = stickyCollider.gameObject.layer;
                SetCollidersToLayer(stickyCollider, "NoCol");

            }
            else
            {
                // --- Handle Case Where the Attached Object Does NOT Have a Rigidbody (Static Object) ---
                // Create the dummy parent with position, rotation, and scaling
                GameObject dummyParent = new GameObject("DummyParent");

                // Position the dummy parent at the contact point, aligns with the surface
                dummyParent.transform.position = contact.point;  // Position at the contact point
                dummyParent.transform.rotation = collision.transform.rotation;  // Match the collision surface's rotation

                // Freeze the grenade in place by disabling its rigidbody
                grenadeRigidbody.isKinematic = true;  // Freeze in place

                // Parent the dummy parent to the collided object without affecting scale
                dummyParent.transform.SetParent(collision.transform, true);  // Parent to the collided object

                // Parent the grenade to the dummy parent
                // Then adjust the local scale to match the original world scale
                transform.SetParent(dummyParent.transform, false);

                // Set the local scale so the grenade's final world scale matches the saved scale
                // This is essential to preserve the grenade's original size after parenting
                transform.localScale = new Vector3(
                    savedScale.x / dummyParent.transform.lossyScale.x,
                    savedScale.y / dummyParent.transform.lossyScale.y,
                    savedScale.z / dummyParent.transform.lossyScale.z
                );

                // Position the grenade at the contact point and embed slightly into the surface
                transform.position = contact.point + embedOffset;
                // Restore rotation
                transform.rotation = savedRotation;
            }
        }

        private void EnableStickyCollider()
        {
            if (stickyCollider != null)
            {
                stickyCollider.enabled = true;  // Enable the sticky collider to detect collisions again
            }
        }

        private void DisableStickyColliderTemporarily()
        {
            if (stickyCollider != null)
            {
                stickyCollider.enabled = false;  // Immediately disable the collider when held
            }

            StartCoroutine(ReenableStickyColliderAfterDelay());  // Start the coroutine to re-enable it after the delay
        }

        IEnumerator ReenableStickyColliderAfterDelay()
        {
            yield return new WaitForSeconds(regrabActivationDelay);  // Wait for the delay before re-enabling the collider
            EnableStickyCollider();  // Re-enable the sticky collider
        }

        private void PlayStickingSound(Collision collision)
        {
            if (stickSoundSource != null && stickSounds.Length > 0)
            {
                // Option to play sound only for rigidbodies
                if ((playStickSoundForRigidbodiesOnly && collision.rigidbody != null) || !playStickSoundForRigidbodiesOnly)
                {
                    // Randomly select a stick sound from the array and play it
                    int randomIndex = UnityEngine.Random.Range(0, stickSounds.Length);
                    stickSoundSource.clip = stickSounds[randomIndex];
                    stickSoundSource.Play();
                }
            }
        }

        private void OnDestroyUnstickGrenade()
        {

            // Unity's overloaded == is true for a destroyed component, so the check catches a
            // notifier that fires after the grenade itself is gone.
            if (this == null)
            {
                return;  // Exit early if grenade has been destroyed
            }
            // Clear the reference to the destroyed parent object
            if (parentObject != null)
            {
                DestroyNotifier notifier = parentObject.GetComponent<DestroyNotifier>();
                if (notifier != null)
                {
                    notifier.OnDestroyed -= OnDestroyUnstickGrenade;
                }
                parentObject = null;  // Clear the reference
            }
            // Handle the unsticking scenario

            // Get the grenade's FixedJoint
            FixedJoint stuckJoint = this.GetComponent<FixedJoint>();

            if (stuckJoint != null)
            {
                // Remove the FixedJoint connection, allowing the grenade to behave freely
                Destroy(stuckJoint);  // Destroying the FixedJoint will unjoint the grenade from the rigidbody
                grenadeRigidbody.mass = savedMass;
                stickyCollider.gameObject.layer = savedLayer;
            }
            else
            {
                // If grenade was parented to a dummy object, unparent it
                if (transform.parent != null)
                {
                    // Unlike pickup, this path does not destroy the DummyParent. It is left
                    // parented to the collided object and is removed only when that object is
                    // destroyed, since it is that object's child.
                    transform.SetParent(null);  // Unparent it from the dummy object
                }
            }

            // Restore the grenade's ability to interact with physics
            if (grenadeRigidbody != null)
            {
                grenadeRigidbody.isKinematic = false;       // Allow grenade to move
                grenadeRigidbody.detectCollisions = true;   // Re-enable collisions
                grenadeRigidbody.useGravity = true;         // Let gravity affect the grenade again
                grenadeRigidbody.constraints = RigidbodyConstraints.None; // Allow grenade movement and rotation
            }

            // Allow the grenade to behave normally
            isSticking = false;
            if (stickyCollider != null)
            {
                stickyCollider.enabled = false;  // Disable the sticky collider
            }
            canStick = false;
        }

        // Set the sticky collider to a specific layer
        private void SetCollidersToLayer(Collider collider, string layer)
        {
            collider.gameObject.layer = LayerMask.NameToLayer(layer);
        }
        private IEnumerator HandleCookingSoundDelay()
        {
            // The flag stops FVRUpdate from starting a new coroutine every frame while the delay
            // is running.
            isCookingCoroutineRunning = true;  // Prevent multiple coroutines from running
            // Wait for the cooking sound delay
            if (cookingSoundDelay > 0f)
            {
                yield return new WaitForSeconds(cookingSoundDelay);
            }

            // Play the first cooking sound
            if (cookingAudioSource != null && cookingClips.Length > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, cookingClips.Length);
                cookingAudioSource.clip = cookingClips[randomIndex];
                cookingAudioSource.Play();
            }
            isCookingCoroutineRunning = false;  // Allow future cooking sound attempts
        }
        private void PlayCookingSoundImmediately()
        {
            if (cookingAudioSource != null && cookingClips.Length > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, cookingClips.Length);
                cookingAudioSource.clip = cookingClips[randomIndex];
                cookingAudioSource.Play();
            }
        }

        /// <summary>
        /// Unsubscribing keeps the surface's notifier from calling into a destroyed grenade.
        /// </summary>
        private void OnDestroy()
        {
            if (parentObject != null)
            {
                DestroyNotifier notifier = parentObject.GetComponent<DestroyNotifier>();
                if (notifier != null)
                {
                    notifier.OnDestroyed -= OnDestroyUnstickGrenade;
                }
            }
        }
    }

    /// <summary>
    /// Placed on whatever a grenade sticks to, so that destroying that object can release every
    /// grenade stuck to it.
    /// </summary>
    public class DestroyNotifier : MonoBehaviour
    {
        public event DestroyedAction OnDestroyed;

        private void OnDestroy()
        {
            if (OnDestroyed != null)
            {
                OnDestroyed.Invoke();
            }
        }

        public delegate void DestroyedAction();
    }
}
