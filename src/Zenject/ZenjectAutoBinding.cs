/*
 * Unity component, active in edit mode as well, that keeps two serialized fields, a target
 * Component and a bind type (instance, interfaces or both), and exposes both only through
 * read-only properties.
 */
using UnityEngine;

namespace Zenject
{
	[ExecuteInEditMode]
	public class ZenjectAutoBinding : MonoBehaviour
	{
	    public enum BindTypes
	    {
	        ToInstance,
	        ToInterfaces,
	        ToInstanceAndInterfaces,
	    }

		[SerializeField]
		Component _component = null;

	    [SerializeField]
	    BindTypes _bindType = BindTypes.ToInstance;

	    public Component Component
	    {
	        get
	        {
	            return _component;
	        }
	    }

	    public BindTypes BindType
	    {
	        get
	        {
	            return _bindType;
	        }
	    }
	}
}
