/*
 * Keeps cloth simulation parameters in static fields so that one object's cloth setup can be
 * copied onto another across several frames. LoadParameters records a target and a source object
 * and caches the source's cloth, skin-constraint and distance-constraint components.
 * UpdateParameters, run as a coroutine afterwards, copies those components onto the target by
 * reflection over their public fields, waiting frames so that destruction and cloth generation can
 * take effect. CleanObject removes all three components from an object.
 */
using System.Reflection;
using Obi;

public class ClothManager : UnityEngine.MonoBehaviour {
	
	public static UnityEngine.GameObject m_currentParameters;
	public static UnityEngine.GameObject m_newParameters;
	public static ObiSolver m_solver;
	public static ObiSkinConstraints m_skinConstraints;
	public static ObiDistanceConstraints m_distanceConstraints;
	public static ObiCloth m_obiCloth;
    
	public static void LoadParameters(UnityEngine.GameObject currentParameters, UnityEngine.GameObject newParameters){
		
		// Both objects must be given; otherwise the earlier stored pair and cached components stay
		// as they were.
		if(currentParameters != null && newParameters != null){
		
			m_currentParameters = currentParameters;
			m_newParameters = newParameters;
			InitialiseObject(m_newParameters);
		}
		
	}
	
	public static void InitialiseObject(UnityEngine.GameObject obj){
        if (ObiCloth.IsSupported()) {
            m_obiCloth = obj.GetComponent<ObiCloth>();

            m_skinConstraints = obj.GetComponent<ObiSkinConstraints>();
            m_distanceConstraints = obj.GetComponent<ObiDistanceConstraints>();
        }
    }
	
	public static System.Collections.IEnumerator UpdateParameters(){
		
        if (ObiCloth.IsSupported() && m_currentParameters != null && m_newParameters != null)
        {
            if (m_currentParameters.GetComponent<ObiCloth>() != null)
            {
                UnityEngine.Object.Destroy(m_currentParameters.GetComponent<ObiCloth>());
                // Destroy is deferred until after the current update, so waiting a frame stops the
                // copy below from finding the old cloth component and reusing it.
                yield return null;
            }

            // Skin Constraints
            CopyComponent(m_skinConstraints, m_currentParameters, true);

            // Distance Constraints
            CopyComponent(m_distanceConstraints, m_currentParameters, true);

            // Obi Cloth
            CopyComponent(m_obiCloth, m_currentParameters, true);

            // Lets a frame pass after the components are added, before TriggerGeneration runs on
            // the target's cloth.
            yield return null;

            if (m_currentParameters.GetComponent<ObiCloth>() != null)
            {
                m_currentParameters.GetComponent<ObiCloth>().TriggerGeneration();
            }

            // Copies the cloth settings a second time but leaves out the actor, solver, mesh,
            // topology and particle fields, so the target's own values for those are not
            // overwritten.
            CopyComponent(m_obiCloth, m_currentParameters, false);
        }
	}
	
	private static void CopyComponent<T>(T original, UnityEngine.GameObject destination, bool addComponent) where T : UnityEngine.Component{
		UnityEngine.Component copy = null;
        // Unity's overloaded bool check treats a missing or destroyed source as absent, so nothing
        // is added.
        if (!original)
        {
            return;
        }
        System.Type type = original.GetType();
        if (destination.GetComponent(type) == null)
        {
            copy = destination.AddComponent(type); 
        }
        else
        {
            copy = destination.GetComponent(type);
        }

        if (copy == null)
        {
            return;
        }
		
        // Type.GetFields() without flags returns only public fields, so the component's private
        // state is not copied.
        System.Reflection.FieldInfo[] fields = type.GetFields();

        foreach (FieldInfo field in fields)
        {
            if (!addComponent)
            {
                if (
                    !field.Name.Equals("actorID") &&
                    !field.Name.Equals("solver") &&
                    !field.Name.Equals("sharedMesh") &&
                    !field.Name.Equals("clothMesh") &&
                    !field.Name.Equals("topology") &&
                    !field.Name.Equals("sharedTopology") &&
                    !field.Name.Equals("particleIndicies")
                    )
                {
                    field.SetValue(copy, field.GetValue(original));
                }
            }
            else
            {
                field.SetValue(copy, field.GetValue(original));
            }
        }
	}
	
	public static void CleanObject(UnityEngine.GameObject obj){
		UnityEngine.Object.Destroy(obj.GetComponent<ObiCloth>());
		UnityEngine.Object.Destroy(obj.GetComponent<ObiSkinConstraints>());
		UnityEngine.Object.Destroy(obj.GetComponent<ObiDistanceConstraints>());
	}
}
