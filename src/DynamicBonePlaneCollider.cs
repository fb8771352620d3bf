/*
 * An infinite-plane collider for dynamic bone particles. The plane passes through m_Center in
 * world space, with its normal along the local axis chosen by m_Direction. With an Outside bound,
 * particles behind the normal are pushed back onto the plane; with an Inside bound, particles in
 * front of it are. The gizmo draws the plane's normal.
 */
using UnityEngine;

[AddComponentMenu("Dynamic Bone/Dynamic Bone Plane Collider")]
public class DynamicBonePlaneCollider : DynamicBoneColliderBase
{
    private void OnValidate()
    {
    }

    /// <summary>
    /// Returns true only when the particle was on the disallowed side and was moved.
    /// </summary>
    public override bool Collide(ref Vector3 particlePosition, float particleRadius)
    {
        // Up is the fallback if m_Direction matches none of the three cases.
        Vector3 normal = Vector3.up;
        switch (this.m_Direction)
        {
            case DynamicBoneColliderBase.Direction.X:
                normal = base.transform.right;
                break;
            case DynamicBoneColliderBase.Direction.Y:
                normal = base.transform.up;
                break;
            case DynamicBoneColliderBase.Direction.Z:
                normal = base.transform.forward;
                break;
        }
        Vector3 point = base.transform.TransformPoint(this.m_Center);
        Plane plane = new Plane(normal, point);
        // Signed distance: positive on the side the normal points to, negative behind it.
        float distanceToPoint = plane.GetDistanceToPoint(particlePosition);
        if (this.m_Bound == DynamicBoneColliderBase.Bound.Outside)
        {
            if (distanceToPoint < 0f)
            {
                // Subtracting normal times the negative distance moves the particle onto the
                // plane, e.g. with normal up and distance -0.2 it rises by 0.2.
                particlePosition -= normal * distanceToPoint;
                return true;
            }
        }
        else if (distanceToPoint > 0f)
        {
            // For the Inside bound the same step pulls a particle that is in front of the plane
            // back onto it.
            particlePosition -= normal * distanceToPoint;
            return true;
        }
        // A particle on the allowed side, or exactly on the plane, is left where it is.
        return false;
    }

    /// <summary>
    /// Draws a one-unit line from the plane's centre along its normal, yellow for Outside and
    /// magenta for Inside, and nothing while the component is disabled.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!base.enabled)
        {
            return;
        }
        if (this.m_Bound == DynamicBoneColliderBase.Bound.Outside)
        {
            Gizmos.color = Color.yellow;
        }
        else
        {
            Gizmos.color = Color.magenta;
        }
        Vector3 normal = Vector3.up;
        switch (this.m_Direction)
        {
            case DynamicBoneColliderBase.Direction.X:
                normal = base.transform.right;
                break;
            case DynamicBoneColliderBase.Direction.Y:
                normal = base.transform.up;
                break;
            case DynamicBoneColliderBase.Direction.Z:
                normal = base.transform.forward;
                break;
        }
        Vector3 center = base.transform.TransformPoint(this.m_Center);
        Gizmos.DrawLine(center, center + normal);
    }
}
