/*
 * Runs the login and registration forms. Each validates its fields, posts the name and password to
 * a server script, and on success fills DBmanager and loads scene 1. Credentials saved in
 * PlayerPrefs trigger an automatic login on start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LoginManager : MonoBehaviour
{
    public TMP_InputField login_username, login_password;

    public Toggle rememberMe;
    public Button loginBtn;

    public TMP_InputField reg_username, reg_password;
    public Button regBtn;
    public OtherUIbuttons otherUI;
    public BuildingData defaultBuilding;

    void Start()
    {
        loginBtn.onClick.AddListener(OnLoginClicked);
        regBtn.onClick.AddListener(OnRegisterClicked);

        // Load Saved Password and username from before
        if (PlayerPrefs.HasKey("username") && PlayerPrefs.HasKey("password"))
        {
            // Both saved keys must exist, and the automatic login passes through the same length
            // checks as a button click.
            login_username.text = PlayerPrefs.GetString("username");
            login_password.text = PlayerPrefs.GetString("password");

            OnLoginClicked();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void OnLoginClicked()
    {
        // Usernames under 2 characters or passwords under 5 are rejected before any request is
        // made. The error is shown only when otherUI is assigned.
        if (login_username.text.Length < 2)
        {
            if(otherUI != null)
                otherUI.ErrorAuth();
            return;
        }
        else if (login_password.text.Length < 5)
        {
            if (otherUI != null)
                otherUI.ErrorAuth();
            return;
        }

        StartCoroutine(LoginPlayer());
    }

    public void OnRegisterClicked()
    {
        // The limits match the login checks, but errors are reported through the shared
        // MessageDialog, which sets that reference in its own Start.
        if (reg_username.text.Length < 2)
        {
            MessageDialogInstance.messageDialog.ShowDialog("Error", "Please use a valid Username (should be more than 2 characters)");
            return;
        }
        if (reg_password.text.Length < 5)
        {
            MessageDialogInstance.messageDialog.ShowDialog("Error", "Please use a Strong password (should be more than 5 characters)");
            return;
        }

        StartCoroutine(Register());
    }
   
    IEnumerator LoginPlayer()
    {
        // The button stays disabled until the response has been handled, which blocks repeated
        // clicks while a request is pending.
        loginBtn.interactable = false;

        WWWForm form = new WWWForm();
        form.AddField("name", login_username.text);
        form.AddField("password", login_password.text);

        WWW www = new WWW(DBmanager.phpRoot + "login.php", form);
        // Yielding the WWW object suspends the coroutine until the request completes.
        yield return www;

        Debug.Log(www.text);
        // A response starting with '0' means success. The response is split on tabs, and fields 1
        // to 8 feed coins, gems, metal, oxygen, building states, XP, the exp-pass state and the
        // inventory, in reverse order. Any other response is only logged.
        if (www.text.Length > 0 && www.text[0] == '0')
        {
            if (rememberMe.isOn)
            {
                // These are the keys Start reads back, and they are written only when rememberMe
                // is on.
                PlayerPrefs.SetString("username", login_username.text);
                PlayerPrefs.SetString("password", login_password.text);
                PlayerPrefs.Save();
            }

            DBmanager.username = login_username.text;
            // Get Player Data
            DBmanager.GetInventoryFromServer(www.text.Split('\t')[8]);
            DBmanager.SetExpPassCollected(www.text.Split('\t')[7],false);
            DBmanager.SetXp(int.Parse(www.text.Split('\t')[6]), true);
            DBmanager.GetBuildingStates(www.text.Split('\t')[5]);
            DBmanager.SetOxygen(int.Parse(www.text.Split('\t')[4]), true);
            DBmanager.SetMetal(int.Parse(www.text.Split('\t')[3]), true);
            DBmanager.SetGems(int.Parse(www.text.Split('\t')[2]), true);
            DBmanager.SetCoins(int.Parse(www.text.Split('\t')[1]), true);

            // Load Next Scene

            Debug.Log("XP : " + DBmanager.Xp.ToString());


            SceneManager.LoadScene(1);
        }
        else
        {
            Debug.Log("User Login failed. Error #" + www.text);
        }

        loginBtn.interactable = true;

    }
    IEnumerator Register()
    {
        regBtn.interactable = false;

        WWWForm form = new WWWForm();
        form.AddField("name", reg_username.text);
        form.AddField("password", reg_password.text);

        WWW www = new WWW(DBmanager.phpRoot + "register.php", form);
        yield return www;

        // Registration succeeds only when the response is exactly "0". In that case the username
        // is stored, defaultBuilding is added and scene 1 loads.
        if (www.text == "0")
        {

            Debug.Log("User Registered succesfully");
            DBmanager.username = reg_username.text;

            // Adding Default building
            DBmanager.AddBuilding(defaultBuilding);

            // Load Next Scene
            SceneManager.LoadScene(1);
        }
        else
        {
            Debug.Log("User creation failed " + www.text);
        }

        regBtn.interactable = true;
    }


}
