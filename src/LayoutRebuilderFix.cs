using UnityEngine;
using UnityEngine.UI;

// Force the entire layout group to rebuild on start and on enable.
public class LayoutRebuilderFix : MonoBehaviour 
{
    void Start()
    {
        // Marks the layout for rebuild on enable and on start, so layout groups rebuilt while
        // hidden still get laid out.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    void OnEnable()
    {
       LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}
