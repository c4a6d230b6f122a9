/*
 * Each frame, copies the trail renderer's points into positions, grows a pool of collider objects
 * until there is one for each point, places one on each point and deactivates the extras. The pool
 * never shrinks. SpaceshipController reads positions to send trail points to clients.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrailMgr : MonoBehaviour
{
    public TrailRenderer trail;
    public Vector3[] positions;
    public Transform trailPoolParent;
    public GameObject trailColliderObj;
    public List<GameObject> trailsPool;
    // Start is called before the first frame update
    void Start()
    {
        // New collider objects are parented under the shared scene holder, not under the ship.
        trailPoolParent = SceneData.holder.trailCollidersParent;
    }

    // Update is called once per frame
    void Update()
    {
        // A new array is allocated every frame and sized to the trail's current point count.
        positions = new Vector3[trail.positionCount];

        int _count = trail.GetPositions(positions);
        if (_count > trailsPool.Count)
        {
            // For example, 12 points with a pool of 9 creates 3 more objects, each told which
            // manager owns it.
            int _extra_count = _count - trailsPool.Count;
            for (int i = 0; i < _extra_count; i++)
            {
                GameObject obj = Instantiate(trailColliderObj, trailPoolParent);
                obj.GetComponent<TrailCollider>().trailMgr = this;
                trailsPool.Add(obj);
            }
        }
        for (int i = 0; i < trailsPool.Count; i++)
        {
            if (i < _count)
            {
                trailsPool[i].SetActive(true);
                trailsPool[i].transform.position = positions[i];
            }
            else
            {
                // Objects beyond the point count stay pooled but inactive, so a shorter trail
                // reuses them later.
                trailsPool[i].SetActive(false);
            }
        }

    }

    public void OnColliderHit(RaycastHit2D hit)
    {

    }
}
