/*
 * Shows or hides a set of objects and fires OnInteraction or OnClose to match. It follows
 * Selector: whenever the selection changes, it shows only if selectedHuman is this instance.
 */
using UnityEngine;
using UnityEngine.Events;

public class HumanInteractor : MonoBehaviour
{
    public GameObject[] showingObjects;
    [SerializeField]
    private bool showing;
    public bool Showing { get => showing;}

    public UnityEvent OnInteraction, OnClose;

    void Start()
    {
        Selector.OnSelectedChanged.AddListener(OnSelectionChanged);
        Refresh();
    }

    void OnDestroy()
    {
        Selector.OnSelectedChanged.RemoveListener(OnSelectionChanged);
    }

    private void OnSelectionChanged()
    {
        Toggle(Selector.selectedHuman == this);
    }

    public void Toggle()
    {
        showing = !showing;
        Refresh();
    }
    public void Toggle(bool value)
    {
        showing = value;
        Refresh();
    }
    public void Refresh()
    {
        foreach (var obj in showingObjects)
        {
            obj.SetActive(showing);
        }
        // Fires on every Refresh, even when the value has not changed, so Start already fires one
        // of the two events based on the serialized flag.
        if(showing == false)
        {
            OnClose.Invoke();
        }
        else
            OnInteraction.Invoke();
    }
}
