/*
 * Computes frames per second from each frame's unscaled delta and writes it to a label about every
 * 0.2 seconds.
 */
using UnityEngine;
using TMPro;
public class FPSCounter : MonoBehaviour
{

    public int fps=0;
    public TMP_Text fpsTxt;
    private float t = 0;
    public void Update()
    {
        fps=(int)(1.0f / Time.unscaledDeltaTime);
        if (t<0.2f)
        {
            t=t+Time.deltaTime;
        }
        else
        {
            fpsTxt.text = fps+" FPS";
            t=0;
        } 
        
        
    }

}
