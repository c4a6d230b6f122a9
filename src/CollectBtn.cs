/*
 * Shows a building's accumulated resource on a button and, on click, adds it to the player's metal
 * or oxygen. Set must supply the last collection time and rate first; Update recomputes the amount
 * every frame as elapsed seconds times rate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CollectBtn : MonoBehaviour
{
    public System.DateTime lastCollected;
    public string buildingId;
    public float productionRate;
    public double collectableAmount;
    public Button btn;
    public TMP_Text txt;

    public CollectablesData.ResourceType resourceType;
    // Start is called before the first frame update
    void Start()
    {
        btn.onClick.AddListener(OnClick);
    }

    // Update is called once per frame
    void Update()
    {
        // For example, 30 seconds at rate 0.5 gives 15.
        collectableAmount = (System.DateTime.UtcNow - lastCollected).TotalSeconds * productionRate;

        txt.text = ((int)collectableAmount).ToString();
        // The button stays disabled until more than one unit has built up.
        btn.interactable = collectableAmount > 1;

    }

    public void Set(string id, System.DateTime _lastCollected, float _productionRate, CollectablesData.ResourceType _resourceType )
    {
        buildingId = id;
        lastCollected = _lastCollected;
        productionRate = _productionRate;
        resourceType = _resourceType;
    }

    async void OnClick()
    {
        collectableAmount = (System.DateTime.UtcNow - lastCollected).TotalSeconds * productionRate;
        // The amount is kept before lastCollected is reset, so the reset doesn't change what gets
        // credited.
        double collectedAmount = collectableAmount;
        // Nothing is left to collect while the network time is on its way.
        lastCollected = System.DateTime.UtcNow;
        // The awaited network time replaces the local reset value.
        lastCollected = await DBmanager.GetNetworkTime();
        switch (resourceType)
        {
            case CollectablesData.ResourceType.Metal:
                // The int cast drops any fractional part.
                DBmanager.SetMetal(DBmanager.Metal + (int)collectedAmount,false);
                
                break;
            case CollectablesData.ResourceType.Oxygen:
                DBmanager.SetOxygen(DBmanager.Oxygen + (int)collectedAmount, false);
                break;
        }



        // Resource types other than Metal or Oxygen credit nothing but still reach this call.
        DBmanager.CollectBuilding(buildingId);

    }
}
