// Replacement for the DynamicBone library's DynamicBone: only the members this mod calls.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
}
