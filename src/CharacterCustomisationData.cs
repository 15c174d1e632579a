/*
 * A ScriptableObject asset that holds editable copies of a character's customisation tables, one
 * per category: hair, head, eyes, clothes, shoes, accessories, amulets and makeup. LoadFromPrefab
 * searches a prefab's hierarchy for each category's data component and has the matching field copy
 * that component's recipes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterCustomisationData.asset", menuName = "Galvodor/CharacterCustomisation/Character Customisation Data")]
public class CharacterCustomisationData : ScriptableObject
{


    public HairDataOp m_hair;
    public HeadDataOp m_head;
    public EyesDataOp m_eyes;
    public ClothingDataOp m_clothes;
    public ShoesDataOp m_shoes;
    public AccessoryDataOp m_accessories;
    public AmuletDataOp m_amulets;
    public MakeupDataOp m_makeup;

    /// <summary>
    /// Each Clone call receives whatever GetComponentInChildren finds, which is null when the
    /// prefab lacks that component. For the clothing and eyes types shown, a null source leaves
    /// that field's previous items as they were.
    /// </summary>
    public void LoadFromPrefab(GameObject originalPrefab)
    {
        m_hair.Clone(originalPrefab.GetComponentInChildren<HairData>());
        m_head.Clone(originalPrefab.GetComponentInChildren<HeadData>());
        m_eyes.Clone(originalPrefab.GetComponentInChildren<EyesData>());
        m_clothes.Clone(originalPrefab.GetComponentInChildren<ClothingData>());
        m_shoes.Clone(originalPrefab.GetComponentInChildren<ShoesData>());
        m_accessories.Clone(originalPrefab.GetComponentInChildren<AccessoryData>());
        m_amulets.Clone(originalPrefab.GetComponentInChildren<AmuletData>());
        m_makeup.Clone(originalPrefab.GetComponentInChildren<MakeupData>());
    }
}
