/*
 * EnableScenes activates m_sceneRoot when its GameObject name equals ScenePackageManager's current
 * scene name and deactivates it otherwise. SetActive is called only when the state actually
 * changes.
 */
using UnityEngine;

public class EnableScene : MonoBehaviour
{
	public GameObject m_sceneRoot;

	public void EnableScenes()
	{
		string sceneName = ScenePackageManager.Instance.GetCurrentSceneName();
		if (sceneName != m_sceneRoot.name)
		{
			if (m_sceneRoot.activeSelf)
			{
				m_sceneRoot.SetActive (false);
			}
		}
		else
		{
			if (!m_sceneRoot.activeSelf) {
				m_sceneRoot.SetActive (true);
			}
		}
	}
}
