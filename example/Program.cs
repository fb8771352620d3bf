// The host's part for one weapon: the Commando launcher, built as its prefab would be, taken in
// hand, and fired by pulling and releasing the trigger over frames.
using System;
using DalteNo;
using FistVR;
using UnityEngine;

new GameObject("GM").AddComponent<GM>();
GM.CurrentSceneSettings = new FVRSceneSettings();
GM.CurrentPlayerBody = new FVRPlayerBody();
GM.CurrentMovementManager = new FVRMovementManager();
GM.CurrentPlayerRoot = new GameObject("PlayerRoot").transform;
FVRViveHand hand = new GameObject("Hand").AddComponent<FVRViveHand>();

// The prefab: three loaded chambers, each with its own muzzle.
GameObject root = new GameObject("Commando");
root.SetActive(false);
Commando gun = root.AddComponent<Commando>();
gun.CommandoChambers = new FVRFireArmChamber[3];
gun.CommandoMuzzles = new Transform[3];
gun.UseEnableDisablePerChamberSystem = false;
gun.SecondFireSoundPosition = root.transform;
for (int i = 0; i < 3; i++)
{
    FVRFireArmChamber chamber = new GameObject("Chamber" + i).AddComponent<FVRFireArmChamber>();
    chamber.transform.SetParent(root.transform, false);
    chamber.Firearm = gun;
    chamber.Autochamber(FireArmRoundClass.Default);
    gun.CommandoChambers[i] = chamber;
    gun.CommandoMuzzles[i] = new GameObject("Muzzle" + i).transform;
    gun.CommandoMuzzles[i].SetParent(root.transform, false);
}
GM.CurrentSceneSettings.ShotFiredEvent += firearm =>
{
    var shot = gun.Shots[gun.Shots.Count - 1];
    Console.WriteLine($"shot: {shot.Chamber.name} through {shot.Muzzle.name}");
};
root.SetActive(true);

hand.ForceSetInteractable(gun);
gun.BeginInteraction(hand);
for (int pull = 0; pull < 3; pull++)
{
    hand.Input.TriggerFloat = 0f;
    StandIn.RunFrame(0.02f);
    hand.Input.TriggerFloat = 1f;
    hand.Input.TriggerDown = true;
    StandIn.RunFrame(0.02f);
    hand.Input.TriggerDown = false;
}
foreach (FVRFireArmChamber chamber in gun.CommandoChambers)
{
    Console.WriteLine($"{chamber.name}: {(chamber.IsFull ? (chamber.IsSpent ? "spent" : "loaded") : "empty")}");
}
Console.WriteLine($"next chamber: {gun.CurrentChamber}");
