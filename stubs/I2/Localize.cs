// Stand-in for I2 Localization: the Localize component and its callback.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	/// <summary>
	/// Puts the translation of its term into the Text on its GameObject. While it localizes, the
	/// static MainTranslation and SecondaryTranslation hold the translations and
	/// CurrentLocalizeComponent names it, so the callback can change them first. With no term set,
	/// the Text's own text is taken as the term.
	/// </summary>
	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;
		public string mTermSecondary = string.Empty;

		public static string MainTranslation;
		public static string SecondaryTranslation;
		public static Localize CurrentLocalizeComponent;

		/// <summary>Called after the translations are looked up and before they are shown.</summary>
		public EventCallback LocalizeCallBack = new EventCallback();

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		void OnEnable()
		{
			OnLocalize();
		}

		public void SetTerm(string primary, string secondary = null)
		{
			if (primary != null)
				mTerm = primary;
			if (secondary != null)
				mTermSecondary = secondary;
			OnLocalize(true);
		}

		/// <summary>Does nothing while disabled or inactive, unless forced.</summary>
		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy))
				return;
			Text text = GetComponent<Text>();
			if (string.IsNullOrEmpty(mTerm) && text != null)
				mTerm = text.text ?? string.Empty;

			CurrentLocalizeComponent = this;
			MainTranslation = string.IsNullOrEmpty(mTerm) ? null : LocalizationManager.GetTermTranslation(mTerm, false);
			SecondaryTranslation = string.IsNullOrEmpty(mTermSecondary) ? null : LocalizationManager.GetTermTranslation(mTermSecondary, false);
			LocalizeCallBack.Execute(this);
			if (text != null && !string.IsNullOrEmpty(MainTranslation))
				text.text = MainTranslation;
			CurrentLocalizeComponent = null;
		}
	}

	/// <summary>Calls the method named MethodName (no parameters) on Target.</summary>
	[Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;

		public bool HasCallback()
		{
			return Target != null && !string.IsNullOrEmpty(MethodName);
		}

		public void Execute(UnityEngine.Object Sender = null)
		{
			if (!HasCallback())
				return;
			MethodInfo method = Target.GetType().GetMethod(MethodName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method != null)
				method.Invoke(Target, null);
		}
	}
}
