/*
 * An empty PropertyAttribute subclass, used as a marker on serialized fields.
 */
using UnityEngine;

namespace MeatKit
{
    public class HideInNormalInspectorAttribute : PropertyAttribute
    {
    }
}
