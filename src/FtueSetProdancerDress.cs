/*
 * Chooses show or training clothing for a character when it starts. ChangeToCorrectDress tells the
 * CharacterCustomisation component whether the current core loop counts as a show and then asks it
 * to begin building the character, so the outfit itself comes from that component.
 */
using UnityEngine;

public class FtueSetProdancerDress : MonoBehaviour
{
public SkinnedMeshRenderer m_top;
public SkinnedMeshRenderer m_trouser;
public SkinnedMeshRenderer m_body;
public SkinnedMeshRenderer m_shoes;

	[Space(10)]
	public Material trainning_top_mat;
	public Material trainning_trouser_mat;
	public Material trainning_body_mat;
	public Material trainning_shoes_mat;

	[Space(10)]
	public Mesh trainning_top_mesh;
	public Mesh trainning_trouser_mesh;
	public Mesh trainning_body_mesh;
	public Mesh trainning_shoes_mesh;


	[Space(10)]
	public Material danceShow_top_mat;
	public Material danceShow_trouser_mat;
	public Material danceShow_body_mat;
	public Material danceShow_shoes_mat;

	[Space(10)]
	public Mesh danceShow_top_mesh;
	public Mesh danceShow_trouser_mesh;
	public Mesh danceShow_body_mesh;
	public Mesh danceShow_shoes_mesh;



	[Space(10)]
	public Material danceShow_top_mat_india;
	public Material danceShow_trouser_mat_india;
	public Material danceShow_body_mat_india;
	public Material danceShow_shoes_mat_india;

	[Space(10)]
	public Mesh danceShow_top_mesh_india;
	public Mesh danceShow_trouser_mesh_india;
	public Mesh danceShow_body_mesh_india;
	public Mesh danceShow_shoes_mesh_india;

    private bool isTransitionIn = false;
    private bool needToChageToTrainningSuit = false;
    private bool needToChageToDanceShowSuit = false;

    public CharacterCustomisation m_customisation;


    void Start()
    {
        ChangeToCorrectDress();
    }

    void Update()
    {
    }

	private void OnSceneTransitionIn()
	{
	}

    /// <summary>
    /// Can be called again after Start to apply the outfit again. The customisation component is
    /// fetched from this object only when none was assigned in the inspector.
    /// </summary>
    public void ChangeToCorrectDress()
    {
        if (m_customisation == null)
        {
            m_customisation = this.GetComponent<CharacterCustomisation>();
        }

        // Every core loop type except SingleMoveTraining counts as a show, so only that training
        // mode gets the non-show clothing.
        bool inShow = BRIBERO.Singleton<GameManager>.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.SingleMoveTraining;
        // The clothing mode is set before initialisation is started.
        m_customisation.SetInShowClothing(inShow);
        m_customisation.BeginInitialiseCharacter();
    }

}
