/*
 * Turns the laser on only while the object is held, the trigger is pulled at least TriggerFloat
 * and the alt grip is not in use; otherwise it is off.
 */
using UnityEngine;
using FistVR;

public class TriggerActivatedLaser : MonoBehaviour
{
    public FVRPhysicalObject Object;
    public LaserLight Laser;
    /// <summary>
    /// The default of 0.1 means a tenth of full trigger travel is enough to light the laser.
    /// </summary>
    public float TriggerFloat = 0.1f;

    private void Update()
    {
        FVRViveHand hand = Object.m_hand;
        if(hand == null)
        {
            Laser.IsActive = false;
        }
        else
        {
            if (hand.Input.TriggerFloat >= TriggerFloat && Object.IsAltHeld == false)
            {
                Laser.IsActive = true;
            }
            else
            {
                Laser.IsActive = false;
            }
        }
    }
}
