/*
 * PropertyAttribute limited to methods that carries an enum Type for whatever code reads the
 * attribute.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Method)]
public class EnumActionAttribute : PropertyAttribute
{
	public Type enumType;

	public EnumActionAttribute(Type enumType)
	{
		this.enumType = enumType;
	}
}
