/*
 * Copies a minigun's barrel spin onto an extra barrel transform each frame. When HeatsUp is set,
 * it also drives the barrel material's emission weight from the gun's heat.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MinigunExtraBarrelVisual : MonoBehaviour
    {
        public Minigun Minigun;
        public Transform Barrel;
        public Renderer BarrelRend;
        private Material barrelMat;
        public bool HeatsUp = true;
        void Start()
        {
            barrelMat = BarrelRend.material;
        }
        // Update is called once per frame
        void Update()
        {
            Barrel.localEulerAngles = new Vector3(0f, 0f, Minigun.m_foreRot);
            if (HeatsUp)
            {
                // Squaring the heat keeps the glow low until the heat rises; a heat of 0.5 gives
                // an emission weight of 0.25.
                barrelMat.SetFloat("_EmissionWeight", Minigun.m_heat * Minigun.m_heat);
            }
        }
    }
}
