/*
 * Copies the PanelDataNotEnoughCurrency found on the given object; a null object or missing
 * component clears every field.
 */
using UnityEngine;

public class PanelDataNotEnoughCurrencyAccess : PanelDataAccess
{
    public void SetFromObjectContainingPanelData(GameObject objectContainingPanelData)
    {
        var panelData = objectContainingPanelData == null ? null : objectContainingPanelData.GetComponent<PanelDataNotEnoughCurrency>();
        Set(panelData);
    }
}
