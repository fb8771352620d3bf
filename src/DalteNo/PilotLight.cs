/*
 * Each frame, scales the object by one plus a random unit-sphere offset of 0.05, so each axis
 * flickers within 0.95 to 1.05.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;
using System;

namespace DalteNo
{
    public class PilotLight : MonoBehaviour
    {

        private void Update()
        {
            this.gameObject.transform.localScale = Vector3.one + (UnityEngine.Random.onUnitSphere * 0.05f);
        }
    }
}
