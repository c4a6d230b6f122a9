/*
 * A single global message box that shows a title and a message and hides when its button is
 * pressed. Hiding goes through the CanvasGroup, so the object itself stays active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(CanvasGroup))]
public class MessageDialog : MonoBehaviour
{
    public Text titleTxt;
    public Text messageTxt;
    public Button actionBtn;
    public bool showing => GetComponent<CanvasGroup>().blocksRaycasts;

    void Start()
    {
        // Registers this as the instance callers reach through MessageDialogInstance, then starts
        // hidden.
        MessageDialogInstance.messageDialog = this;
        actionBtn.onClick.AddListener(OnAction);
        SetActive(false);
    }

    void OnAction()
    {
        if (showing)
            SetActive(false);
    }

    public void ShowDialog(string title, string message)
    {
        titleTxt.text = title;
        messageTxt.text = message;
        SetActive(true);
    }

    public void SetActive(bool value)
    {
        // Alpha 0 with raycasts and interaction off makes the dialog invisible and click-through.
        // The showing property reads blocksRaycasts back.
        GetComponent<CanvasGroup>().blocksRaycasts = value;
        GetComponent<CanvasGroup>().interactable = value;
        GetComponent<CanvasGroup>().alpha = value? 1 : 0;
    }
}
