/*
 * Each frame, sets the flap's local angles to AngleUnattached while the magazine is Free, and to
 * AngleAttached in every other state.
 */
using FistVR;
using UnityEngine;

public class MagazineBeltBoxFlap : MonoBehaviour
{
    public FVRFireArmMagazine Magazine;
    public Transform Flap;

    public Vector3 AngleUnattached;
    public Vector3 AngleAttached;

    void Update()
    {
        if (Magazine.State == FVRFireArmMagazine.MagazineState.Free)
        {
            Flap.localEulerAngles = AngleUnattached;
        }
        else
        {
            Flap.localEulerAngles = AngleAttached;
        }
    }
}
