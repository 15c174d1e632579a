/*
 * Holds A/B test values keyed by string, each with a control and a B variant, and serves them
 * through one instance that other scripts reach via m_instance. Awake registers the instance, and
 * Start runs DecideTestGroup, which puts the user in the B group. From then on GetValueForKey
 * returns the B half, while calls made before this instance's Start has run receive the control
 * half.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using FullInspector;

public class ABTestManager : BaseBehavior
	{
		/// <summary>
		/// Pair of values for one key: m_control is returned to the control group and m_b to the B
		/// group.
		/// </summary>
		public struct ABItem<T>
		{
			public T m_control;
			public T m_b;
		    public ABItem(T a, T b)
		    {
                m_control = a;
                m_b = b;
		    }
		}
		
		public bool m_forceTestGoupA;
		public bool m_forceTestGoupB;
		
		
		public string m_groupNameA = "testvalueA";
		public string m_groupNameB = "testvalueB";
		
		[Header("Variables for test")]
		[Tooltip("Set GameObjects as test value")]
		public Dictionary<string, ABItem<GameObject>> m_testGameObjects = new Dictionary<string, ABItem<GameObject>>();
		[Tooltip("Set Floats as test value")]
		public Dictionary<string, ABItem<float>> m_testFloatValues = new Dictionary<string, ABItem<float>>();
		[Tooltip("Set Strings as test value")]
		public Dictionary<string, ABItem<string>> m_testStringValues = new Dictionary<string, ABItem<string>>();
		
		
		private bool m_userInTestGroup;
		private bool m_userInControl;
		private bool m_userInB;
		
		public static ABTestManager m_instance;
		
		protected override void Awake()
		{
			base.Awake();
			
			// Only the first instance to wake registers itself; later ones leave m_instance
			// unchanged.
			if(m_instance == null)
			{
				m_instance = this;
			}
		}
		
		public string GetABTestInfo()
		{
			// Reports the group by its configured name, for example m_groupNameB ("testvalueB" by
			// default) when the user is in the test group but not in control.
			if(!m_userInTestGroup)
				return "none";
			else
			{
				if(m_userInControl)
					return m_groupNameA;
				else
					return m_groupNameB;
			}
		}
		
		IEnumerator  DecideTestGroup()
		{
			m_userInControl  = false;
			m_userInB = true;
			yield break;
		}
		
		void Start()
		{
			StartCoroutine(DecideTestGroup());
		}

		public T GetValueForKey<T>(string key, T controlValue = default(T))
		{
		    // Both halves start as controlValue, so a key missing from the dictionary that T
		    // selects yields controlValue whichever group the user is in.
		    ABItem<T> item = new ABItem<T>(controlValue, controlValue);
			
			//if the value is part of the a/b test
			if(typeof(T) == typeof(float))
			{
				ABItem<float> outValue;
				if(m_testFloatValues.TryGetValue(key, out outValue))
				{
				    item = (ABItem<T>) System.Convert.ChangeType(outValue, typeof (ABItem<T>)); // a float
				}
			}
			if(typeof(T) == typeof(string))
			{
				ABItem<string> outValue;
                if (m_testStringValues.TryGetValue(key, out outValue))
                {
                    item = (ABItem<T>)System.Convert.ChangeType(outValue, typeof(ABItem<T>)); // a string
                }
			}
			else
			{
				ABItem<GameObject> outValue;
                if (m_testGameObjects.TryGetValue(key, out outValue))
                {
                    item = (ABItem<T>)System.Convert.ChangeType(outValue, typeof(ABItem<T>)); // an object
                }
			}
			
			if(m_userInB)
				return item.m_b;
			else
				return item.m_control;
		}
}
