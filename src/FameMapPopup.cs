/*
 * Sets a popup's fan text, formatted by TotalScoreToTextScript, and its rank sprite from
 * FansManager, replacing the sprite only when it differs.
 */
using UnityEngine;
using UnityEngine.UI;

public class FameMapPopup : MonoBehaviour
{

    [SerializeField]
    private Text m_fansText;
    [SerializeField]
    private Image m_rankImage;

    public void SetFans(long fanCount)
    {
        string fanText = TotalScoreToTextScript.FormatFans(fanCount);

        m_fansText.text = fanText;
    }

    public void SetRank(int rank)
    {
        Sprite sprite = FansManager.Instance.GetRankInfo(rank).m_sprite;
        if (sprite != m_rankImage.sprite)
        {
            m_rankImage.sprite = sprite;
        }
    }
}
