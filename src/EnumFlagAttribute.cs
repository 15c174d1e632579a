/*
 * PropertyAttribute with no data; it only marks whatever it is applied to.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
	public EnumFlagAttribute()
	{
	}
}
