/*
 * Registers four resource components, taken from the UI bars, in Awake and exposes them by type.
 * Every change goes through setResourceDelta, which adds the delta to the component's value and
 * notifies LoadSave. The superpower helpers build on it: spending checks the balance first, and
 * the button handler adds cheatSuperpowerAmount.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceManager : MonoBehaviour
{
    public enum GA_itemType
    {
        INVALID
    }

    public static ResourceManager instance = null;

    public GameObject PlanetBar;
    public GameObject ManpowerBar;
    public GameObject AssetsBar;
    public GameObject SuperPowerGUI;
    public GameObject LevelBar;

    public int cheatSuperpowerAmount = 10;

    /// <summary>
    /// Holds only the four types added in Awake. Any other type reads as 0 and ignores deltas.
    /// </summary>
    Dictionary<WRResource.Type, WRResource> resourceList = new Dictionary<WRResource.Type, WRResource>();

    public Dictionary<WRResource.Type, WRResource> ResourceList
    {
        get { return resourceList; }
    }

    void Awake()
    {
        instance = this;

        addResource(WRResource.Type.Planet, PlanetBar);
        addResource(WRResource.Type.Manpower, ManpowerBar);
        addResource(WRResource.Type.Assets, AssetsBar);
        addResource(WRResource.Type.SuperPower, SuperPowerGUI);
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void addResource(WRResource.Type type, GameObject bar)
    {
        // Searches the bar and its children, inactive ones included. If none is found, a
        // WRResource is added to the bar itself, so each registered type gets a component.
        WRResource resource = bar.GetComponentInChildren<WRResource>(true);
        if (resource == null)
        {
            resource = bar.AddComponent<WRResource>();
        }
        resourceList[type] = resource;
    }

    public int getResourceValue(WRResource.Type type)
    {
        WRResource resource;
        if (resourceList.TryGetValue(type, out resource))
            return resource.Value;
        return 0;
    }

    public void setResourceDelta(WRResource.Type type, int delta, string reason, GA_itemType itemType, bool animate)
    {
        WRResource resource;
        if (!resourceList.TryGetValue(type, out resource))
            return;

        // No bound is applied here, so a value of 5 and a delta of -7 pass -2 to setValue.
        resource.setValue(resource.Value + delta, animate);
        LoadSave.resource_changed();
    }

    public void AddSuperpower(int amount)
    {
        setResourceDelta(WRResource.Type.SuperPower, amount, "Superpower", GA_itemType.INVALID, true);
    }

    public bool EnoughSuperpower(int price)
    {
        return getResourceValue(WRResource.Type.SuperPower) >= price;
    }

    public bool SpendSuperpower(int price)
    {
        if (!EnoughSuperpower(price))
            return false;

        // The balance check comes first, so a failed purchase changes nothing and triggers no
        // save.
        setResourceDelta(WRResource.Type.SuperPower, -price, "Superpower", GA_itemType.INVALID, true);
        return true;
    }

    public void onsuperpowerbuttonclicked()
    {
        AddSuperpower(cheatSuperpowerAmount);
    }
}
