/*
 * Empty PanelData subtype, so GetComponent can single out these settings.
 */
using UnityEngine;

public class PanelDataNotEnoughCurrency : PanelData
{
}
