/*
 * Forwards a simple interaction on this part to the gun's safety toggle, its gate toggle, or the
 * Cover object; the three flags are independent.
 */
using UnityEngine;
using DalteNo;
using FistVR;

public class GuycotTrigger : FVRInteractiveObject
{
    public DalteNo.Guycot Gun;
    public bool IsSafety;
    public bool IsLoadingGate;
    public bool IsCoverToggle;
    public GameObject Cover;

    private bool IsCoverActive = false;



    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        if (IsSafety == true)
        {
            Gun.ToggleSafety();
        }
        if (IsLoadingGate == true)
        {
            Gun.ToggleLoadingGate();
        }
        if (IsCoverToggle == true) {
            // The flag starts false, so the first interaction hides the cover.
            Cover.SetActive(IsCoverActive);
            IsCoverActive = !IsCoverActive;
        }
    }
}
