using System.Collections.Generic;
using FistVR;
using UnityEngine;
using Xunit;

// The engine and the game's state are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scripts.Tests
{
    // On every prefab made by Host.Prefab: each clone notes itself when it wakes.
    public class Spawned : MonoBehaviour
    {
        public static readonly List<Spawned> All = new List<Spawned>();

        void Awake() => All.Add(this);
    }

    // The host's part: a scene with the game's managers and two hands, prefabs built the way the
    // inspector would set them up, frames run.
    public static class Host
    {
        static Transform shelf;

        // A new scene; returns the right hand (its OtherHand is the left one).
        public static FVRViveHand Scene()
        {
            StandIn.Reset();
            SM.Played.Clear();
            BallisticProjectile.Fired.Clear();
            Spawned.All.Clear();
            shelf = new GameObject("Prefabs").transform;
            shelf.gameObject.SetActive(false);
            new GameObject("GM").AddComponent<GM>();
            GM.CurrentSceneSettings = new FVRSceneSettings();
            GM.CurrentPlayerBody = new FVRPlayerBody();
            GM.CurrentMovementManager = new FVRMovementManager();
            GM.CurrentPlayerRoot = new GameObject("PlayerRoot").transform;
            FVRViveHand right = new GameObject("RightHand").AddComponent<FVRViveHand>();
            FVRViveHand left = new GameObject("LeftHand").AddComponent<FVRViveHand>();
            right.IsThisTheRightHand = true;
            right.OtherHand = left;
            left.OtherHand = right;
            return right;
        }

        // A component on a new object. Without a parent the object starts inactive, so the test sets
        // the fields before Awake and then calls On; under a parent it waits for its root.
        public static T Make<T>(Transform parent = null, string name = null) where T : Component
        {
            GameObject go = new GameObject(name ?? typeof(T).Name);
            if (parent == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.transform.SetParent(parent, false);
            }
            return go.AddComponent<T>();
        }

        // A prefab asset: on an inactive shelf, so only its clones wake.
        public static GameObject Prefab(string name = "Prefab")
        {
            GameObject go = Point(shelf, 0f, name).gameObject;
            go.AddComponent<Spawned>();
            return go;
        }

        public static T Add<T>(this Component c) where T : Component
        {
            return c.gameObject.AddComponent<T>();
        }

        public static Transform Point(Transform parent, float z = 0f, string name = "Point")
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(0f, 0f, z);
            return t;
        }

        // An alternate grip of the object, as its prefab holds it.
        public static T Grip<T>(FVRPhysicalObject obj) where T : FVRAlternateGrip
        {
            T grip = Make<T>(obj.transform);
            grip.PrimaryObject = obj;
            return grip;
        }

        public static T On<T>(T c) where T : Component
        {
            c.gameObject.SetActive(true);
            return c;
        }

        // A firearm with one chamber (holding a round when loaded) and a muzzle, still inactive.
        public static T Gun<T>(out FVRFireArmChamber chamber, bool loaded = true) where T : FVRFireArm
        {
            T gun = Make<T>();
            gun.MuzzlePos = Point(gun.transform, 0.5f, "Muzzle");
            chamber = Chamber(gun, loaded);
            return gun;
        }

        public static FVRFireArmChamber Chamber(FVRFireArm gun, bool loaded = true)
        {
            FVRFireArmChamber chamber = Make<FVRFireArmChamber>(gun.transform);
            chamber.Firearm = gun;
            chamber.IsAccessible = true;
            if (loaded)
            {
                chamber.Autochamber(FireArmRoundClass.Default);
            }
            return chamber;
        }

        // A magazine with rounds, seated in the gun.
        public static FVRFireArmMagazine Mag(FVRFireArm gun, int rounds, int capacity = 10)
        {
            FVRFireArmMagazine mag = Make<FVRFireArmMagazine>(gun.transform);
            mag.m_capacity = capacity;
            for (int i = 0; i < rounds; i++)
            {
                mag.AddRound(FireArmRoundClass.Default, false, false);
            }
            gun.LoadMag(mag);
            return mag;
        }

        public static void Grab(FVRViveHand hand, FVRInteractiveObject obj)
        {
            hand.ForceSetInteractable(obj);
            obj.BeginInteraction(hand);
        }

        public static void Run(int frames = 1, float dt = 0.02f)
        {
            for (int i = 0; i < frames; i++)
            {
                StandIn.RunFrame(dt);
            }
        }

        // One frame with the trigger released, then one with it pulled (TriggerDown on that frame).
        public static void Pull(FVRViveHand hand)
        {
            hand.Input.TriggerFloat = 0f;
            Run();
            hand.Input.TriggerFloat = 1f;
            hand.Input.TriggerDown = true;
            Run();
            hand.Input.TriggerDown = false;
            hand.Input.TriggerFloat = 0f;
        }

        // One frame with the given input (buttons down on that frame), then the hand at rest.
        public static void Tap(FVRViveHand hand, HandInput input)
        {
            hand.Input = input;
            Run();
            hand.Input = new HandInput();
        }
    }
}
