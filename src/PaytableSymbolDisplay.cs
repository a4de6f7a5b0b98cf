using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Paytable symbol, which can be accessed in the paytable.
/// </summary>
public class PaytableSymbolDisplay : MonoBehaviour
{
    public Image SymbolIcon; // must be an image on a canvas; eventually-reusable.

    internal char Code;
    internal string DisplayName;
    internal long BaseValue;
    internal int SymbolIndex;

    // lazily init
    private BigInteger baseValueCached = null;

    public Texture2D Image
    {
        get
        {
            return SymbolIcon.sprite.texture;
        }
    }

    public BigInteger BaseValueBig
    {
        get
        {
            // Converted once and cached until ReInit gives a new BaseValue.
            if (baseValueCached == null)
                baseValueCached = BaseValue;
            return baseValueCached;
        }
    }

    /// <summary>
    /// Reinitializes this instance, using the data from a slot machine
    /// </summary>
    internal void ReInit(SymbolData dataSource)
    {
        SymbolIndex = dataSource.SymbolIndex;
        DisplayName = dataSource.DisplayName;
        Code = dataSource.Code;
        SymbolIcon.sprite = dataSource.IconFrame;
        this.gameObject.SetActive(true);

        // The Text gameObjects that contain the payouts need to be assigned and enabled;
        // the first payout is kept as the base value.
        long[] payouts = dataSource.BasePayouts;
        // The first payout becomes the base value, so BasePayouts must not be empty.
        BaseValue = payouts[0];
        baseValueCached = null;

        Text[] payoutFigures = this.GetComponentsInChildren<Text>(true);

        if (payoutFigures.Length < dataSource.BasePayouts.Length)
            Debug.LogError("Payouts.length is " + dataSource.BasePayouts.Length + ", but only " + payoutFigures.Length + " text objects found.");
        for (int i = 0; i < payoutFigures.Length; i++)
        {
            // Text objects beyond the payout count are hidden, so one prefab serves symbols with
            // fewer payouts.
            if (i >= payouts.Length)
            {
                payoutFigures[i].gameObject.SetActive(false);
            }
            else
            {
                payoutFigures[i].text = CashDisplay.FormatCash(payouts[i], true); // usually was (9-999);
                payoutFigures[i].gameObject.SetActive(true);
            }
        }
    }
}
