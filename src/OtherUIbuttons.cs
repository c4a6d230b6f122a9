/*
 * Toggles two panels so only one shows: forgotPass shows Re and hides AuthError, and ErrorAuth
 * does the reverse.
 */
using UnityEngine;

public class OtherUIbuttons : MonoBehaviour
{
    public GameObject Re;
    public GameObject AuthError;
    public void forgotPass()
    {
        Re.SetActive(true);
        AuthError.SetActive(false);
    }

    public void ErrorAuth()
    {
        AuthError.SetActive(true);
        Re.SetActive(false);
    }

}
