/*
 * Winds the Becker shotgun's cylinder by one step when the holding hand twists faster than
 * RotationMagnitude about this object's local z axis, and plays RotateSound. hasTriggered blocks
 * further winds until the twist slows below 1.
 */
using FistVR;
using DalteNo;
using UnityEngine;

public class BeckerShotgunCylinderTrigger : FVRInteractiveObject
{
    public BeckerShotgun Becker;
    public AudioEvent RotateSound;
    public float RotationMagnitude = 5f;
    private bool hasTriggered = false;

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (Becker == null)
            return;

        // Only spin about the local z axis counts, and twisting the other way gives a negative
        // speed.
        float rotationSpeed = transform.InverseTransformDirection(hand.Input.VelAngularWorld).z;

        // Check if the rotation speed exceeds the threshold
        if (rotationSpeed > RotationMagnitude && !hasTriggered && Becker.WindingStage < 5)
        {
            hasTriggered = true;
            Becker.WindCylinder();
            SM.PlayGenericSound(RotateSound, transform.position);
        }
        else if (rotationSpeed < 1)
        {
            // Reset the trigger when the rotation speed drops below 1
            hasTriggered = false;
        }
    }
}
