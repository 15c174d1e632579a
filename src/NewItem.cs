/*
 * Component holding only an injected PlayerInventory, with no behaviour.
 */
using UnityEngine;
using FullInspector;
using Zenject;
using BRIBERO;

public class NewItem : BaseBehavior
{
    [Inject]
    private PlayerInventory m_playerInventory;
}
