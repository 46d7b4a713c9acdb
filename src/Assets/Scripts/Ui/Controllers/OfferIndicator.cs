/*
 * Keeps an offer badge, spawned from a prefab, under this object while OffersManager reports a
 * discount for the assigned creature type. The badge state is rechecked on Init, on enable and on
 * every Changed event, and it creates or destroys the badge only when the need for one has
 * changed. Disabling removes the badge, and the next enable creates it again if it is still
 * needed.
 */
using UnityEngine;

public class OfferIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab;

    private GameObject instance;
    /// <summary>
    /// Set by Init; until then CheckOffer queries with this field's default value.
    /// </summary>
    private CreatureTemplate.CreatureType creature;
    
    private TextV2 discount;

    [SerializeField]
    private bool textIsDiscount = true;

    public void Init(CreatureTemplate.CreatureType creature)
    {
        this.creature = creature;
        CheckOffer();
    }

    private void OnEnable()
    {
        OffersManager.Instance.Changed += this.CheckOffer;
        CheckOffer();
    }

    private void OnDisable()
    {
        OffersManager.Instance.Changed -= this.CheckOffer;
        DeleteInstance();
    }

    private void CheckOffer()
    {
        var discountInfo = OffersManager.Instance.GetDiscountInfo(creature);
        var needIndicator = discountInfo != null;
        var haveIndicator = instance != null;

        // When the badge already matches the need, only its discount text is refreshed.
        if (needIndicator == haveIndicator)
        {
            CheckDiscount(discountInfo);
            return;
        }

        if (needIndicator)
        {
            this.instance = Instantiate(prefab);
            // Passing false keeps the prefab's local layout, rather than its world position, under
            // this parent.
            this.instance.transform.SetParent(transform, false);
            if (textIsDiscount)
            {
                this.discount = this.instance.GetComponentInChildren<TextV2>();
            }
            CheckDiscount(discountInfo);
            return;
        }

        DeleteInstance();
    }

    private void CheckDiscount(DiscountInfo info)
    {
        // Returns early when there is no text to write or no discount to show.
        if (discount == null || info == null)
        {
            return;
        }

        discount.text = info.ToString();
    }

    private void DeleteInstance()
    {
        // The text reference is cleared with the instance, so CheckDiscount cannot write into a
        // destroyed badge.
        this.discount = null;
        Destroy(this.instance);
        this.instance = null;
    }
}
