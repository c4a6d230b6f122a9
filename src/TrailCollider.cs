using UnityEngine;

public class TrailCollider : MonoBehaviour
{
    public TrailMgr trailMgr;
    public float radius;
    public Color gizmoColor = Color.red;
    /// <summary>
    /// Casts a circle at its point each frame, over no distance, so only what touches the point is hit.
    /// Hits anywhere under the owning ship's root are skipped.
    /// </summary>
    void Update()
    {
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, radius, Vector2.up, 0f);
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
