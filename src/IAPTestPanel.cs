/*
 * A debug panel for in-app purchases: its public methods pass button presses on to IAPManager, and
 * UpdateInfo redraws the ads state and coin count from it. Awake caches the child widgets by name,
 * and Start draws the panel once and then redraws it on each store update.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPTestPanel : MonoBehaviour
{
    protected Text AdsLabel;
    protected Text CoinsLabel;
    protected Button NoAdsButton;
    
    public void BuyNoAds()
    {
        IAPManager.Instance.BuyProduct ("com.ixtetec.slime.noads01", string.Empty);
    }

    public void Buy10()
    {
        IAPManager.Instance.BuyProduct ("com.ixtetec.slime.test10shekels", string.Empty);
    }

    public void Buy50()
    {
        IAPManager.Instance.BuyProduct ("com.ixtetec.slime.test50shekels", string.Empty);
    }

    public void ClearAll()
    {
        IAPManager.Instance.ClearAll ();
    }

    public void RestorePurchases()
    {
        IAPManager.Instance.RestorePurchases ();
    }

    /// <summary>
    /// The lookups run here so that the labels exist before Start's first UpdateInfo call. The
    /// restore button starts non-interactable.
    /// </summary>
    public void Awake ()
    {
        AdsLabel = GameUtils.FindDeepChild (gameObject, "AdsLabel").GetComponent<Text> ();
        CoinsLabel = GameUtils.FindDeepChild (gameObject, "CoinsLabel").GetComponent<Text> ();
        NoAdsButton = GameUtils.FindDeepChild (gameObject, "NoAdsButton").GetComponent<Button> ();
        GameUtils.FindDeepChild (gameObject, "RestoreButton").GetComponent<Button> ().interactable = false;
    }

    public void Start ()
    {
        UpdateInfo ();
        IAPManager.Instance.OnStoreUpdate += UpdateInfo;
    }

    /// <summary>
    /// The productID parameter lets this method be added to OnStoreUpdate. Its value is never read,
    /// and the whole panel is refreshed.
    /// </summary>
    public void UpdateInfo (string productID = null)
    {
        var noadsPurchased = IAPManager.Instance.CheckIfProductPurchased ("com.ixtetec.slime.noads01");
        AdsLabel.text = noadsPurchased ? "NoAds" : "Ads";
        NoAdsButton.interactable = !noadsPurchased;
        CoinsLabel.text = IAPManager.Instance.GetCoins ().ToString ();
    }
}
