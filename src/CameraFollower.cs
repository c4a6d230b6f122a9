/*
 * Eases this object toward the target plus an offset on each physics step. With autoOffset set,
 * the offset is the gap to the target measured at Start or SetTarget.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    public Vector3 offset;
    public Transform target;
    public bool autoOffset = true;
    public float smoothness = 0.1f;
    void Start()
    {
        if (target == null) return;
        SetAutoOffset();
    }

    void FixedUpdate()
    {
        if (target == null) return;
        // The blend factor is smoothness times the step length. For example, smoothness 0.1 with a
        // 0.02 s step gives 0.002, so each step covers 0.2% of the remaining gap.
        transform.position = Vector3.Lerp(transform.position, target.position + offset, smoothness * Time.deltaTime);

    }

    public void SetTarget(Transform Target)
    {
        target = Target;
        SetAutoOffset();
    }

    void SetAutoOffset()
    {
        if (autoOffset)
            offset = transform.position - target.position;
    }
}
