using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// On anything that can be tapped in the base: a building or a human.
/// </summary>
public class Selector : MonoBehaviour
{
    public static Building selectedBuilding;
    public static BuildingData selectedData;
    public static HumanInteractor selectedHuman;

    public static UnityEvent OnSelectedChanged = new UnityEvent();

    void OnMouseDown()
    {
        selectedBuilding = GetComponent<Building>();
        selectedData = selectedBuilding != null ? selectedBuilding.buildingData : null;
        selectedHuman = GetComponent<HumanInteractor>();
        OnSelectedChanged.Invoke();
    }
}
