using UnityEngine;

public class TrailCollider : MonoBehaviour
{
    public TrailMgr trailMgr;
    public float radius;
    public Color gizmoColor = Color.red;
    /// <summary>
    /// Sweeps a circle upward each frame. Physics2D.CircleCast has unlimited distance by default.
    /// Hits anywhere under the owning ship's root are skipped.
    /// </summary>
    void Update()
    {
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, radius, Vector2.up);
        if (hit.collider != null)
        {
            if (hit.transform.root == trailMgr.transform)
                return;

            trailMgr.OnColliderHit(hit);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
