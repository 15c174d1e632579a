using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A reward effect on a fame map step. An entry with an empty id serves every reward of its type,
/// and one with an empty type serves any reward that nothing closer matches.
/// </summary>
[System.Serializable]
public class FamemapVFXReference
{
	public string Type;
	public string Id;
	public ParticleSystem VFX;

	/// <summary>
	/// The entry matching both type and id, else the one for the type, else the default; null when
	/// none of these is in the list.
	/// </summary>
	public static FamemapVFXReference GetClosestOrDefault(List<FamemapVFXReference> references, string type, string id)
	{
		FamemapVFXReference forType = null;
		FamemapVFXReference fallback = null;
		foreach (FamemapVFXReference reference in references)
		{
			bool anyType = string.IsNullOrEmpty(reference.Type);
			bool anyId = string.IsNullOrEmpty(reference.Id);
			if (reference.Type == type && reference.Id == id)
			{
				return reference;
			}
			if (reference.Type == type && anyId && forType == null)
			{
				forType = reference;
			}
			if (anyType && anyId && fallback == null)
			{
				fallback = reference;
			}
		}
		return forType ?? fallback;
	}
}
