/*
 * Shows a minigun box's remaining ammo: it hides a bullets object while the box is empty and turns
 * a transform about Z in proportion to the rounds used.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MinigunBoxExtra : MonoBehaviour
    {
        public MinigunBox Mag;
        public GameObject Bullets;
        public Transform Rotate;
        float MaxRnds;
        public float RotateMax = 360f;
        // Start is called before the first frame update
        void Start()
        {
            // The count present at Start is taken as the full load.
            MaxRnds = Mag.NumBulletsLeft;
        }

        // Update is called once per frame
        void Update()
        {
            if (Mag.NumBulletsLeft < 1)
            {
                Bullets.SetActive(false);
            }
            else
            {
                Bullets.SetActive(true);
            }
            // With MaxRnds 2000 and 500 left, lerp is 0.25, so the Z angle is 0.75 times
            // RotateMax, which is 270 degrees by default.
            float lerp = Mag.NumBulletsLeft / MaxRnds;
            Rotate.localEulerAngles = new Vector3(0, 0, (1f-lerp) * RotateMax);
        }
    }
}
