using UnityEngine;
using System;
using CurveExtended;

#if UNITY_IOS
using UnityEngine.Purchasing;
#endif

public class IapProductWithCharity
{
    public string m_id;
    public string m_title; //always the title from the client
    public string m_description;
    public float m_priceNumber;
    public string m_priceString;
    public string m_priceCurrency;
    public bool m_isAvailableAtIap;
    public bool m_isAvaliableByConfig;
    public int m_charityId;
    public int m_tier;
    public string m_iconName = string.Empty;
    public int m_order = -1;

    public int SuperPowerReard
    {
        get
        {
            if (m_tier > 0 && m_tier <= IAPController.instance.superPowerByTiers.Count)
            {
                return IAPController.instance.superPowerByTiers[m_tier-1];
            }
            else
            {
                return 0;
            }
        }
    }
    
    public bool isBase() {
        return m_charityId == 0;
    }

    public bool isAvailable()
    {
        if (GameEngine.instance.freeIap || !IAPController.instance.hasNetwork)
        {
            return m_isAvaliableByConfig;
        }
        return m_isAvailableAtIap && m_isAvaliableByConfig;
    }

    public override string ToString()
    {
        var aux = string.Empty;
        if (m_isAvailableAtIap && m_isAvaliableByConfig)
        {
            aux = "fully available";
        } else if (m_isAvailableAtIap && !m_isAvaliableByConfig)
        {
            aux = "disabled";
        } else if (!m_isAvailableAtIap && m_isAvaliableByConfig)
        {
            aux = "should exist but does not";
        } else 
        {
            aux = "not available at all";
        }
        return string.Format("id {0} is {1} ({2})\nCosts {3} and is {4}.",
            m_id, m_title, m_description, m_priceString, aux);
    }
}
