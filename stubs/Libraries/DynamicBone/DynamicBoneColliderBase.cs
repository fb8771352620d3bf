// Replacement for the DynamicBone library's DynamicBoneColliderBase: only the members this mod calls.
using UnityEngine;

public class DynamicBoneColliderBase : MonoBehaviour
{
    public enum Direction
    {
        X,
        Y,
        Z
    }

    public enum Bound
    {
        Outside,
        Inside
    }

    public Direction m_Direction;
    public Vector3 m_Center;
    public Bound m_Bound;

    public virtual bool Collide(ref Vector3 particlePosition, float particleRadius)
    {
        return false;
    }
}
