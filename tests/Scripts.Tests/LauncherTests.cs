using System.Linq;
using DalteNo;
using FistVR;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class LauncherTests
    {
        // A Commando with loaded chambers, each with its own muzzle, held in the hand.
        static Commando Commando(FVRViveHand hand, params bool[] loaded)
        {
            Commando gun = Host.Make<Commando>();
            gun.CommandoChambers = loaded.Select(l => Host.Chamber(gun, l)).ToArray();
            gun.CommandoMuzzles = loaded.Select((l, i) => Host.Point(gun.transform, i, "Muzzle")).ToArray();
            gun.SecondFireSoundPosition = gun.transform;
            gun.UseEnableDisablePerChamberSystem = false;
            Host.On(gun);
            Host.Grab(hand, gun);
            return gun;
        }

        [Fact]
        public void Commando_FiresChambersInOrderAndWrapsToZero()
        {
            FVRViveHand hand = Host.Scene();
            GM.CurrentSceneSettings.IsAmmoInfinite = true;
            Commando gun = Commando(hand, true, true, true);
            for (int i = 0; i < 4; i++)
            {
                Host.Pull(hand);
            }
            int[] order = { 0, 1, 2, 0 };
            Assert.Equal(order.Select(i => gun.CommandoChambers[i]), gun.Shots.Select(s => s.Chamber));
            Assert.Equal(order.Select(i => gun.CommandoMuzzles[i]), gun.Shots.Select(s => s.Muzzle));
            Assert.Equal(1, gun.CurrentChamber);
        }
    }
}
