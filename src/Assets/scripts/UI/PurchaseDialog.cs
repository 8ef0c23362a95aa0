/*
 * Builds the in-app purchase list by creating one PurchaseElement per product. A click on any
 * element shows a loading window; once that window has appeared, the purchase runs and the loader
 * is replaced by a result window. The product list and sm_Elements are static, so every dialog
 * instance shares them. The store-availability handler enables or disables the buy buttons of
 * whatever elements the list holds at that moment. When the disappear animation ends the dialog is
 * destroyed and onFinishDelegates runs once.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseDialog : AbstractDialog
{
    public GameObject m_PurchaseElementPrefab;
    public GameObject m_PurchaseGainedWindowPrefab;
    public GameObject m_LoadingWindowPrefab;

    private static List<PurchaseElement> sm_Elements = new List<PurchaseElement>();

    public GameObject m_Content;
    public Color[] m_ColorsByCharity;

    /// <summary>
    /// Filled from IAPController on the first read and then reused by every later getList call, in
    /// any instance.
    /// </summary>
    private static List<IapProductWithCharity> m_Products = null;
    private static List<IapProductWithCharity> Products
    {
        get
        {
            if (m_Products == null)
            {
                m_Products = IAPController.instance.getOrderedList();
            }
            return m_Products;

        }
    }

    public delegate void OnFinishDelegate();
    public OnFinishDelegate onFinishDelegates = null;

    void Start()
    {
        getList();
        // Each Start subscribes another handler. The handler reads the static sm_Elements, so it
        // acts on the latest list built.
        IAPController.instance.OnStoreAvailablityChanged += (bool available) =>
        {
            foreach (PurchaseElement el in sm_Elements)
            {
                el.m_BuyButton.enabled = available;
            }
        };
    }

    void OnEnable()
    {
        base.OnEnable();
        // getList is passed as the callback, so the list is rebuilt through checkIfHasNewVersion
        // each time the dialog is enabled.
        IAPController.instance.checkIfHasNewVersion(getList);
    }

    void getList()
    {
        sm_Elements.Clear();

        foreach (IapProductWithCharity product in Products)
        {
            GameObject go = Instantiate(m_PurchaseElementPrefab, Vector3.zero, Quaternion.identity, m_Content.transform) as GameObject;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            go.GetComponent<PurchaseElement>().init(product, m_ColorsByCharity);
            // The per-iteration copy keeps each button's closure bound to its own product.
            IapProductWithCharity pClosuria = product;
            go.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

                GameObject goo = Instantiate(m_LoadingWindowPrefab, transform.parent, false) as GameObject;
                LoadingWindow loadingWindowCO = goo.GetComponent<LoadingWindow>();
                // The purchase starts only after the loading window has finished appearing.
                loadingWindowCO.m_OnappearDelegates += () =>
                {
                    // When freeIap is set, the purchase runs even without a network connection.
                    if (IAPController.instance.hasNetwork || GameEngine.instance.freeIap)
                    {
                        IAPController.instance.purchase(pClosuria.m_id, success =>
                        {
                            loadingWindowCO.die(() =>
                            {
                                GameObject goo2 = Instantiate(m_PurchaseGainedWindowPrefab, transform.parent, false) as GameObject;
                                // On success, SuperPowerReard superpowers are added to
                                // ResourceManager and the amount is shown; on failure, a retry
                                // message is shown.
                                if (success)
                                {
                                    goo2.GetComponent<PurchaseGainedWindow>().init("You've gained " + pClosuria.SuperPowerReard + " Superpowers");
                                    ResourceManager.instance.AddSuperpower(pClosuria.SuperPowerReard);
								}
                                else
                                {
                                    goo2.GetComponent<PurchaseGainedWindow>().init("Purchase failed. Please try again.");
                                    Debug.Log("Buy operation unsuccess!");
								}
							});
						});
					}
                    else
                    {
						// With no network and freeIap off, the loader closes and a no-connection
						// message is shown instead.
						loadingWindowCO.die(() =>
						{
							GameObject goo2 = Instantiate(m_PurchaseGainedWindowPrefab, transform.parent, false) as GameObject;  
                            goo2.GetComponent<PurchaseGainedWindow>().init("There is no internet connection.");
                        });
					}
                };
            });
            sm_Elements.Add(go.GetComponent<PurchaseElement>());
        }
    }
    public void onCloseClick()
    {
        die();
    }

    protected override void appearAnimationDone()
    {
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the callbacks still run. They are
    /// cleared afterwards so they fire only once.
    /// </summary>
    protected override void disappearAnimationDone()
    {
        Destroy(gameObject);
        if (onFinishDelegates != null)
        {
            onFinishDelegates();
            onFinishDelegates = null;
        }
    }
}
