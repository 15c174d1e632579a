/*
 * Declares three accessory placements and a lookup for accessory recipes by id, joint names by
 * placement, and id-recipe pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public enum AccessoryPlacement
{
    LeftEar,
    RightWrist,
    Head
};
public interface AccessoryDataInterface
{
    bool TryGetJoint(AccessoryPlacement placement, out string jointName);
    bool TryGetAccessory(string id, out AccessoryRecipe data);
    bool HasJoints();
    IEnumerator<KeyValuePair<string, AccessoryRecipe>> GetEnumerator();
}
