/*
 * Rebuilds the try-on basket: the worn preview items the player does not own, their total cost,
 * and cost subtotals per description key for the keep dialog. UpdateTryingOnCost clears all three
 * and adds the shown pro dancer if it has a price. It then passes each character's slots through
 * CalcCostOfWornItem, which skips empty, unpriced, owned and pro-default items.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class WardrobePurchases
{
    /// <summary>
    /// Must run before KeepConfirmDialog or MakeAllPurchase, since both read the lists it rebuilds;
    /// the female character is processed first, then the male.
    /// </summary>
    public void UpdateTryingOnCost(ref CharacterData femaleCharacterData, ref CharacterData maleCharacterData, bool report)
    {
        m_tryingOnWouldCost = 0;
        m_tryingOn.Clear();
        m_tryingOnDescription.Clear();
        if (m_wardrobeProDancerPopulator != null)
        {
            AddCostOfProDancer();
        }
        AddTryingOnCost(ref femaleCharacterData, report, false);
        AddTryingOnCost(ref maleCharacterData, report, true);
    }

    /// <summary>
    /// A pro dancer costing zero is not added; its description key is its name, which
    /// StringModifier still passes through translation.
    /// </summary>
    private void AddCostOfProDancer()
    {
        int cost = m_wardrobeProDancerPopulator.CostOfCurrentPro();
        if (cost > 0)
        {
            ProDancers.ProDancer pro = m_wardrobeProDancerPopulator.CurrentlyShowing();
            PurchaseInfo ti = default(PurchaseInfo);
            string itemDescription = pro.m_name;
            ti.itemId = pro.m_id;
            ti.cost = cost;
            m_tryingOn.Add(ti);
            m_tryingOnWouldCost += cost;
            if (m_tryingOnDescription.ContainsKey(itemDescription))
            {
                m_tryingOnDescription[itemDescription] += cost;
            }
            else
            {
                m_tryingOnDescription.Add(itemDescription, cost);
            }
        }
    }

    /// <summary>
    /// Only accessories and these six slots are priced; each adds to the shared lists under its own
    /// localisation key.
    /// </summary>
    private void AddTryingOnCost(ref CharacterData characterData, bool report, bool male)
    {
        CalcCostOfWornAccessories(characterData.accessoryIds, report, male);
        CalcCostOfWornItem(characterData.hairId, "POPUP_PURCHASE_TITLE_HAIR_STYLE", report, male);
        CalcCostOfWornItem(characterData.shoesId, "POPUP_PURCHASE_TITLE_SHOES", report, male);
        CalcCostOfWornItem(characterData.hairClrId, "POPUP_PURCHASE_TITLE_HAIR_COLOUR", report, male);
        CalcCostOfWornItem(characterData.makeupId, "POPUP_PURCHASE_TITLE_MAKEUP", report, male);
        CalcCostOfWornItem(characterData.amuletId, "POPUP_PURCHASE_TITLE_NECKLACE", report, male);
        CalcCostOfWornItem(characterData.eyesClrId, "POPUP_PURCHASE_TITLE_EYE_COLOUR", report, male);
    }

    private void CalcCostOfWornAccessories(List<string> items, bool report, bool male)
    {
        foreach (string itemId in items)
        {
            // Defaults to the hair-accessory label for ids without a recipe or with an unlisted
            // placement.
            string localiseId = "POPUP_PURCHASE_TITLE_HAIR_ACCESSORY";
            AccessoryRecipe accessory = null;
            if (m_accessoryRecipes.TryGetAccessory(itemId, out accessory))
            {
                switch (accessory.m_placement)
                {
                    case AccessoryPlacement.Head:
                        localiseId = "POPUP_PURCHASE_TITLE_HAIR_ACCESSORY";
                        break;
                    case AccessoryPlacement.LeftEar:
                        localiseId = "POPUP_PURCHASE_TITLE_EARING";
                        break;
                    case AccessoryPlacement.RightWrist:
                        localiseId = "POPUP_PURCHASE_TITLE_BRACELET";
                        break;
                    default:
                        break;
                }
            }
            CalcCostOfWornItem(itemId, localiseId, report, male);
        }
    }

    /// <summary>
    /// Owned items are detected directly from the inventory quantity. Items already in the shown
    /// pro dancer's default setup are skipped only for the character whose sex matches the partner
    /// pro dancer. Costs sharing a key are summed, so two earrings at 15 each give that key 30.
    /// </summary>
    private void CalcCostOfWornItem(string itemId, string localiseId, bool report, bool male)
    {
        if (string.IsNullOrEmpty(itemId))
            return;
        PurchasableItemData.PurchasableItemInfo info = GetPurchasableItemInfo(itemId);
        if (info == null)
        {
            if (report) Debug.LogFormat("[wardrobe]: item '{0}' has no purchasable item information", itemId);
            return;
        }
        int cost = info.hardCurrencyCost;
        int howManyDoWeHave = (m_playerInventory.Items.ContainsKey(itemId) ? m_playerInventory.Items[itemId].quantity : 0);
        if (howManyDoWeHave > 0)
        {
            if (report) Debug.LogFormat("[wardrobe]: item '{0}' already purchased {1} time(s), (cost each={2})", itemId, howManyDoWeHave, cost);
            return;
        }
        bool partnerIsMale = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
        if ( (partnerIsMale == male) && (m_wardrobeProDancerPopulator != null) )
        {
            CharacterData proDancerData = m_wardrobeProDancerPopulator.CurrentlyShowing().m_characterData;
            if (proDancerData.HasItemId(itemId))
            {
                if (report) Debug.LogFormat("[wardrobe]: item '{0}' is part of pro dancer's default setup.", itemId);
                return;
            }
        }
        if (report) Debug.LogFormat("[wardrobe]: item '{0}' can be purchased, (cost={1})", itemId, cost);
        PurchaseInfo ti = default(PurchaseInfo);
        ti.itemId = itemId;
        ti.cost = cost;
        m_tryingOn.Add(ti);
        m_tryingOnWouldCost += cost;
        if (m_tryingOnDescription.ContainsKey(localiseId))
        {
            m_tryingOnDescription[localiseId] += cost;
        }
        else
        {
            m_tryingOnDescription.Add(localiseId, cost);
        }
    }
}
