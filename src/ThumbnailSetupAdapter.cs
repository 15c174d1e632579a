/*
 * Holds the scene references used when rendering thumbnails: a camera, lighting rig, character
 * customisation, camera nodes per part or accessory placement, and one mannequin object per
 * mannequin kind. GetCameraNode picks a node from the matching list, and the two mannequin methods
 * switch mannequins off and on.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;

public class ThumbnailSetupAdapter : BaseBehavior
{
    public Camera m_camera;
    public LightingRig m_lightingRig;
    public CharacterCustomisation m_charCustomisation;
    public XDictionary<CharacterCustomisation.Part, List<GameObject>> m_cameraPositionsList;
    public XDictionary<AccessoryPlacement, List<GameObject>> m_AccessoryCameraPositionsList;
    public XDictionary<ClothingRecipe.MannequinToUse, GameObject> m_mannequinsToUse;
    

    /// <summary>
    /// Once SetAssertOnDestroy has been called, destroying this object raises an assert.
    /// </summary>
    bool m_assertOnDestroy;

    public void SetAssertOnDestroy()
    {
        m_assertOnDestroy = true;
    }
    void OnDestroy()
    {
        if(m_assertOnDestroy)
        {
            AssertHelper.Assert(false, "ThumbnailSetupAdapter destroy address should not have been acquired");
        }
    }

	public GameObject GetCameraNode(CharacterCustomisation.Part part, AccessoryPlacement accessoryPlacement, int cameraIndex)
	{
		List<GameObject> cameraPositionsList = null;
		bool valid = false;
		
		// Accessories look up nodes by placement; every other part looks up by the part itself.
		if(part == CharacterCustomisation.Part.Accessory)
		{
			valid = m_AccessoryCameraPositionsList.TryGetValue(accessoryPlacement, out cameraPositionsList);
		}
		else
		{
			valid = m_cameraPositionsList.TryGetValue(part, out cameraPositionsList);
		}
		
		if(valid == false || cameraPositionsList == null || cameraPositionsList.Count == 0)
		{
            AssertHelper.Assert(false, "Not able To get camera node on thumbnailsetupadapter");
			return null;
		}
		else if(cameraIndex < 0 || cameraIndex >= cameraPositionsList.Count)
		{
			// Attempt to adjust the index to fit the limit on the camera positions list
			// instead of crashing
			cameraIndex = 0;
		}
	
		// An out-of-range index, e.g. 3 with two nodes, returns the first node.
		return cameraPositionsList[cameraIndex];
	}

    public void DisableAllMannequins()
    {
        if (m_mannequinsToUse == null)
            return;

        foreach(KeyValuePair<ClothingRecipe.MannequinToUse, GameObject> mannequin in m_mannequinsToUse)
        {
            if (mannequin.Value != null)
            {
                mannequin.Value.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only activates the chosen mannequin and leaves the others as they are, so
    /// DisableAllMannequins is needed first to end with just one active.
    /// </summary>
    public void SelectMannequinToUse(ClothingRecipe.MannequinToUse mannequinToUse)
    {
        if (m_mannequinsToUse == null)
            return;

        GameObject mannequin = null;
        if(m_mannequinsToUse.TryGetValue(mannequinToUse, out mannequin))
        {
            if (mannequin != null)
            {
                mannequin.SetActive(true);
            }
        }
    }
}
