/*
 * Dresses a Unity character from a CharacterData record of item ids: clothing, hair, shoes, eyes,
 * makeup, head, amulet, three colours and a list of accessories. Awake picks the male or female
 * data store from CharacterCustomisationGlobal and maps each accessory placement to a skeleton
 * joint. Each part swap looks its id up as a recipe (most parts fall back to a default id), queues
 * SwapOperation objects in m_activeSwapOperations and records the applied id in
 * m_currentCharacterInfo. CompleteSwap then drains that queue, first asynchronously and then in
 * the order LocalRenderQueueController accepts the ops. After that it updates accessory visibility
 * and cloth, and fires OnSwapComplete. Static counters track characters mid-swap across all
 * instances, and CanSwap makes the gated SwapPartAndCompleteAsync calls on one instance wait for
 * each other.
 */
using UnityEngine;
using Zenject;
using System.Collections;
using System.Collections.Generic;
using System;

using BRIBERO;

#region CharacterCustomisation partial class - members - avatar assets e.c.t.
public partial class CharacterCustomisation : MonoBehaviour
{
	//! enable this and you will only be able to see the merged character and the rest will be disabled
	public static bool m_enableCombiedCharacter = false;

	/// <summary>
	/// Parts that SwapPartAsync dispatches on and EnableOnly filters by. Count is not a part:
	/// SwapPartAsync has no case for it, so passing it swaps nothing.
	/// </summary>
	public enum Part
	{
		Hair,
		Head,
		Eyes,
		Clothing,
		Shoes,
		HairClr,
		EyeClr,
		SkinClr,
		Makeup,
		Amulet,
		Accessory,

		Count
	}

	/// <summary>
	/// When true, Start runs InitialiseCharacter and sets m_hasStarted, which OnEnable needs before
	/// it reloads the character.
	/// </summary>
	public bool m_initialiseOnStart = true;
	
	/// <summary>
	/// Picks the show-clothing branch of InitialiseCharacter and the male branch of OnEnable;
	/// SetInShowClothing changes it at runtime.
	/// </summary>
	[UnityEngine.SerializeField] private bool m_initialiseWithShowClothing = true;
	[Inject] private Match3Objectives m_match3Objectives;
	/// <summary>
	/// Injected by Zenject; gives the partner pro dancer in ScaleIfScalingPro and is passed, with
	/// the inventory, to ClothingTags.IsSuitable. Other methods read the static
	/// PlayerProfile.Instance instead.
	/// </summary>
	[Inject] private PlayerProfile m_playerProfile;
	[Inject] private PlayerInventory m_playerInventory;

	/// <summary>
	/// When true, a female initialised with show clothing keeps the profile's data instead of
	/// getting random clothing.
	/// </summary>
	public bool m_populateWithPlayerChosenRecipe = false;
	
	/// <summary>
	/// Set only when Start begins initialisation. Unity calls OnEnable before Start on first
	/// activation, so that first OnEnable does not start a second swap.
	/// </summary>
	private bool m_hasStarted = false;
	public bool m_reloadOnEnable = false;

	//! in split review, we no longer want to turn off the body renderer, just the head
	[UnityEngine.SerializeField] bool m_disableMeshOnStart;
	/// <summary>
	/// Deactivated by Start when m_disableMeshOnStart is set. Its transform is the root searched
	/// for accessory joints and its layer is given to new accessories; this gameObject is used for
	/// both when it is unassigned.
	/// </summary>
	[UnityEngine.SerializeField] private UnityEngine.GameObject m_baseObject;		
	/// <summary>
	/// Lets ScaleIfScalingPro copy a pro dancer's scale into m_scaleToSet; when false the scale
	/// stays (1,1,1).
	/// </summary>
	[UnityEngine.SerializeField] bool m_scalingBodyShape;
	[UnityEngine.SerializeField] bool m_initialiseWithRandomClothing = true;
	[UnityEngine.SerializeField] bool m_initialiseWithAccessories = true;
	/// <summary>
	/// Filled once in Awake, only when accessory data exists and reports joints. Every
	/// AccessoryPlacement value gets an entry, and the value is null when no joint was found.
	/// RemoveAccessory and ActivateAccessoriesBasedOnCompatibility use TryGetValue and a null check
	/// before using a joint.
	/// </summary>
	Dictionary<AccessoryPlacement, UnityEngine.Transform> m_placementToJoint = new Dictionary<AccessoryPlacement, UnityEngine.Transform>();
	[UnityEngine.HeaderAttribute( "Data" )]
	[UnityEngine.SerializeField] bool m_isMale;
	[UnityEngine.SerializeField] bool m_isPlayer;

	/// <summary>
	/// The ids currently applied. Each Swap*Async skips the part when the requested id equals the
	/// stored one, and stores the id actually used, which may be a fallback, after queueing its
	/// operations.
	/// </summary>
	[UnityEngine.HideInInspector] public CharacterData	m_currentCharacterInfo = new CharacterData();
	/// <summary>
	/// Female defaults used when a lookup fails; Start replaces all nine with male ids when IsMale
	/// is true.
	/// </summary>
	string m_fallbackHead = "HEAD1";
	string m_fallbackHair = "HAIR1" ;
	string m_fallbackClothing = "CLOTHES1" ;
	string m_fallbackShoes = "SHOES1" ;
	string m_fallbackEyes = "EYES1" ;
	string m_fallbackSkinClr = "SKINCLR3" ;
	string m_fallbackEyeClr = "EYECLR1" ;
	string m_fallbackHairClr = "HAIRCLR1" ;
	string m_fallbackMakeup = "MAKEUP1" ;

	/// <summary>
	/// Taken from the male or female link in Awake; null when the link has no data, and then every
	/// interface field below stays null.
	/// </summary>
	private CharacterCustomisationData m_dataStore = null;

	private HairDataInterface m_hairData;
	private HeadDataInterface m_headData;
	private EyesDataInterface m_eyesData;
	private MakeupDataInterface m_makeupData;
	private ClothingDataInterface m_clothingData;
	private ShoesDataInterface m_shoesData;
	private AmuletDataInterface m_amuletData;
	private AccessoryDataInterface m_accessoryData;
	private SharedData m_sharedData;


	/// <summary>
	/// Set by UpdatePhysics on each clothing change and read by CompleteSwap. Because
	/// SwapClothingAsync returns early for an unchanged id, the flag keeps its value from the last
	/// clothing change.
	/// </summary>
	bool m_clothUpdated;
	bool m_isThumbnail;
	/// <summary>
	/// Written by ScaleIfScalingPro and the two wardrobe methods: (1,1,1) unless a same-gender pro
	/// dancer's m_scale applies.
	/// </summary>
	UnityEngine.Vector3 m_scaleToSet;
	
	/// <summary>
	/// Shared by all instances: each SwapCharacterAsync or gated SwapPartAndCompleteAsync adds one
	/// and CompleteSwap takes one away. OnDisable subtracts whatever this instance still had
	/// pending.
	/// </summary>
	private static int ms_activeStreamingCharacters = 0;
	/// <summary>
	/// AddSwapOperation returns this value. While it is false, every queued operation is added in
	/// the same frame, and the "yield return null" guarded after each queue call never runs.
	/// </summary>
	private static bool ms_addSwapOperationYields	= false;
	/// <summary>
	/// Each instance is listed at most once, because it is added only when not already present; it
	/// is removed in CompleteSwap or OnDisable.
	/// </summary>
	private static List<CharacterCustomisation> ms_currentlyStreaming = new List<CharacterCustomisation>();
	
	[UnityEngine.HeaderAttribute( "Renderers" )]
	public UnityEngine.SkinnedMeshRenderer m_hairRenderer;
	public UnityEngine.SkinnedMeshRenderer m_headRenderer;
	public UnityEngine.SkinnedMeshRenderer m_bodyRenderer;
	public UnityEngine.GameObject m_mannequinRenderer;
	public UnityEngine.SkinnedMeshRenderer m_topRenderer;
	public UnityEngine.SkinnedMeshRenderer m_bottomRenderer;
	public UnityEngine.SkinnedMeshRenderer m_shoesRenderer;
	public UnityEngine.SkinnedMeshRenderer m_amuletRenderer;
	public UnityEngine.GameObject m_mannequinHeadRenderer;
	/// <summary>
	/// Created in Start only when m_enableCombiedCharacter is set, taking the hair material and the
	/// body's root bone.
	/// </summary>
	SkinnedMeshRenderer	m_completeRenderer;
	/// <summary>
	/// This instance's share of ms_activeStreamingCharacters, kept so OnDisable can subtract
	/// exactly the swaps that have not reached CompleteSwap.
	/// </summary>
	int m_pendingActiveStreaming = 0;
	/// <summary>
	/// Created in Awake, filled through AddSwapOperation by the part swaps and emptied by
	/// CompleteSwap as operations complete.
	/// </summary>
	List<SwapOperation> m_activeSwapOperations;

	/// <summary>
	/// Occurs when swap complete.
	/// </summary>
	public event System.Action OnSwapComplete;

	/// <summary>
	/// Counts swaps started and not yet completed over all instances; one instance adds more than
	/// one when its swaps overlap.
	/// </summary>
	public static int ActiveStreamingCharacters
	{
		get
		{
			return ms_activeStreamingCharacters;
		}
	}

	/// <summary>
	/// Returns the live static list itself, so callers see entries added and removed as swaps start
	/// and finish.
	/// </summary>
	public static List<CharacterCustomisation> CurrentlyStreaming
	{
		get { return ms_currentlyStreaming; }
	}

	/// <summary>
	/// False whenever m_headRenderer is unassigned, even if m_isMale is set. Start, OnEnable and
	/// InitialiseCharacter use this property, while Awake reads the field.
	/// </summary>
	public bool IsMale
	{
		// Need to check for null renderer. This flag is set in the editor, however use of the editor gui is prhobited for the gameobject while playing
		get { return m_headRenderer != null && m_isMale; }
	}

	public bool IsPlayer
	{
		// Need to check for null renderer. This flag is set in the editor, however use of the editor gui is prhobited for the gameobject while playing
		get { return m_headRenderer != null && m_isPlayer; }
	}

	// Used to check whether the swap operation can be completed immediately e.g. for petting zoo purposes when player inventory isn't sorted yet
	public bool CanSwap
	{
		// Awake sets it true. InitialiseCharacter, InitialiseFromCharacterData and the gated
		// SwapPartAndCompleteAsync overloads set it false, and the end of CompleteSwap sets it
		// true again.
		get; private set;
	}

	/// <summary>
	/// Null when no clothing id is recorded or the lookup fails; it needs m_clothingData, which
	/// Awake assigns.
	/// </summary>
	public ClothingRecipe CurrentClothes
	{
		get
		{
			ClothingRecipe recipe = null;

			if(!string.IsNullOrEmpty(m_currentCharacterInfo.clothingId))
			{
				m_clothingData.TryGetItem(m_currentCharacterInfo.clothingId, out recipe);
			}

			return recipe;
		}
	}

	public HairDataInterface HairDatabase
	{
		get
		{
			return m_hairData;
		}
	}
}
#endregion

#region CharacterCustomisation partial class
public partial class CharacterCustomisation : MonoBehaviour
{
	public void SetIsThumbnail(bool isThumbnail)
	{
		m_isThumbnail = isThumbnail;
	}

	/// <summary>
	/// Each Get*Recipe getter follows this pattern: a null or empty id returns null without a
	/// lookup, a failed lookup returns null, and otherwise the store's recipe is returned. The
	/// Swap*Async methods rely on that null to switch to a fallback id.
	/// </summary>
	public ClothingRecipe GetClothingRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		ClothingRecipe recipe = null;
		if( m_clothingData.TryGetItem( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	public HairRecipe GetHairRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		HairRecipe recipe = null;
		if( m_hairData.TryGetHair( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	public HeadRecipe GetHeadRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		HeadRecipe recipe = null;
		if( m_headData.TryGetHead( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	public EyesRecipe GetEyesRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		EyesRecipe recipe = null;
		if( m_eyesData.TryGetEyes( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	public MakeupRecipe GetMakeupRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		MakeupRecipe recipe = null;
		if( m_makeupData.TryGetItem( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	public ShoesRecipe GetShoesRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		ShoesRecipe recipe = null;
		if( m_shoesData.TryGetShoe( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}

	/// <summary>
	/// Amulets are AccessoryRecipe objects, looked up in the amulet store rather than the accessory
	/// store.
	/// </summary>
	public AccessoryRecipe GetAmuletRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		AccessoryRecipe recipe = null;
		if( m_amuletData.TryGetAmulet( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}

	public AccessoryRecipe GetAccessoryRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		AccessoryRecipe recipe = null;
		if( m_accessoryData.TryGetAccessory( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}

	/// <summary>
	/// Hair colours live in the hair store, not in a store of their own.
	/// </summary>
	public HairColorRecipe GetHairClrRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		HairColorRecipe recipe = null;
		if( m_hairData.TryGetHairColour( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	/// <summary>
	/// Skin colours are looked up in the head store.
	/// </summary>
	public SkinColorRecipe GetSkinClrRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		SkinColorRecipe recipe = null;
		if( m_headData.TryGetSkinColor( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}


	/// <summary>
	/// Eye colours are also looked up in the head store.
	/// </summary>
	public EyeColorRecipe GetEyeClrRecipe( string itemId )
	{
		if( string.IsNullOrEmpty( itemId ) == true )
		{
			return null;
		}

		EyeColorRecipe recipe = null;
		if( m_headData.TryGetEyeColor( itemId, out recipe ) == false )
		{
			return null;
		}

		return recipe;
	}
}
#endregion

#region CharacterCustomisation partial class - Data Assets that are used to aid character customisation
public partial class CharacterCustomisation : MonoBehaviour
{
	/// <summary>
	/// A null operation is ignored and reports false. Otherwise the operation is appended, and the
	/// return value tells the caller whether to wait a frame before queueing the next one.
	/// </summary>
	bool AddSwapOperation( SwapOperation swapOperation )
	{
		if( swapOperation == null )
		{
			return false;
		}

		m_activeSwapOperations.Add( swapOperation );
		return ms_addSwapOperationYields;
	}

	// Applies a mesh to a part with a SkinnedMeshRenderer, in a way that works properly on the character's RenderQueues
	bool AddMeshSwap(SkinnedMeshRenderer renderer, string meshName, bool removeIfEmpty = false )
	{
		// Hit an invalid case, return false
		if( renderer == null )
		{
			return false;
		}

		// Check if we need to hide the part by removing the mesh
		if( string.IsNullOrEmpty( meshName ) == true )
		{
			// An empty mesh name with removeIfEmpty clears sharedMesh at once, not through the
			// queue. The method still returns false, so the caller does not yield.
			if( removeIfEmpty == true )
			{
				RemoveMesh( renderer );
			}

			return false;
		}

		// The mesh is applied later, when CompleteSwap runs this operation with its render queue.
		return AddSwapOperation( new SkinnedMeshSwapOperation( renderer, meshName ) );
	}


	// Applies a material to a part with a SkinnedMeshRenderer, in a way that works properly on the character's RenderQueues
	bool AddMaterialSwap(SkinnedMeshRenderer renderer, int materialIndex, string materialName, bool trimMaterialArray, bool removeIfEmpty = false )
	{
		// Hit an invalid case, return false
		if( renderer == null )
		{
			return false;
		}

		// Check if we need to hide the part by removing the mesh
		if( string.IsNullOrEmpty( materialName ) == true )
		{
			if( removeIfEmpty == true )
			{
				RemoveMaterial( renderer, materialIndex );
			}

			return false;
		}

		// Only the top material at index 0 in SwapClothingAsync passes trimMaterialArray as true
		// in this class.
		return AddSwapOperation( new RendererMaterialSwapOperation( renderer, materialIndex, materialName, trimMaterialArray ) );
	}


	/// <summary>
	/// Always returns false whatever the queue setting, so colour swaps never make their callers
	/// yield; that is why the colour methods' if blocks are empty.
	/// </summary>
	bool AddColourSwapOperation(Renderer[] targetRenderers, UnityEngine.Color colour, string shaderAttributeName)
	{
		AddSwapOperation( new ColourSwapOperation( targetRenderers, colour, shaderAttributeName ) );
		return false;
	}


	// Removes the mesh from a skinned mesh renderer
	static bool RemoveMesh(SkinnedMeshRenderer renderer)
	{
		// Hit an invalid case, return false
		if( renderer == null )
		{
			return false;
		}

		renderer.sharedMesh = null;

		return true;
	}


	// Removes the material from a skinned mesh renderer
	static bool RemoveMaterial(SkinnedMeshRenderer renderer, int materialIndex)
	{
		// Hit an invalid case, return false
		if( renderer == null )
		{
			return false;
		}

		// An index past the end of the material array leaves the renderer as it is and reports
		// false.
		if( materialIndex >= renderer.sharedMaterials.Length )
		{
			return false;
		}

		renderer.sharedMaterials[ materialIndex ] = null;

		return true;
	}
}
#endregion

#region CharacterCustomisation partial class - Operations that create the customised character
public partial class CharacterCustomisation : MonoBehaviour
{
	/// <summary>
	/// Runs before Start. Sets up the swap queue and CanSwap, binds the data interfaces for this
	/// gender and builds the joint map that accessory swaps depend on.
	/// </summary>
	void Awake()
	{
		CanSwap = true;
		m_clothUpdated = false;
		m_activeSwapOperations = new List<SwapOperation>();

		CharacterCustomisationLink link = null;
		// Uses the serialized flag directly, not IsMale, so the store is chosen even when no head
		// renderer is assigned.
		if (m_isMale)
		{
			link = CharacterCustomisationGlobal.Instance.MaleCharacterCustomisation;
		}
		else
		{
			link = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		}

		m_dataStore = (link != null) ? link.Data : null;

		if (m_dataStore != null)
		{
			m_hairData = m_dataStore.m_hair;
			m_headData = m_dataStore.m_head;
			m_eyesData = m_dataStore.m_eyes;
			m_makeupData = m_dataStore.m_makeup;
			m_clothingData = m_dataStore.m_clothes;
			m_shoesData = m_dataStore.m_shoes;
			m_amuletData = m_dataStore.m_amulets;
			m_accessoryData = m_dataStore.m_accessories;
		}
		

		// SharedData is looked up among the children of the link's object.
		m_sharedData = link.gameObject.GetComponentInChildren<SharedData>();

		// Each placement gets its joint now so accessory swaps can look joints up by placement
		// later; a joint that is not found is stored as null.
		if (m_accessoryData != null && m_accessoryData.HasJoints())
		{
			foreach (AccessoryPlacement placement in Enum.GetValues(typeof(AccessoryPlacement)))
			{
				m_placementToJoint.Add(placement, GetJointForPlacement(placement));
			}
		}
	}


	/// <summary>
	/// Sets the gender-specific fallback ids, optionally collapses the renderers into one combined
	/// renderer, then starts the first initialisation.
	/// </summary>
	void Start()
	{
		// IsMale also needs a head renderer, so a male without one keeps the female fallback ids.
		if (IsMale)
		{
			//set male default ids 
			m_fallbackHead = "HEADM1";
			m_fallbackHair = "HAIRM1";
			m_fallbackClothing = "CLOTHESM1";
			m_fallbackShoes = "SHOESM1";
			m_fallbackEyes = "EYESM1";
			m_fallbackSkinClr = "SKINCLRM3";
			m_fallbackEyeClr = "EYECLRM1";
			m_fallbackHairClr = "HAIRCLRM1";
			m_fallbackMakeup = "MAKEUPM1";
		}

		// The flag is static, so it affects every instance whose Start runs while it is set. A
		// SkinnedMeshRenderer is added to this object and each separate part renderer or mannequin
		// object is switched off.
		if (m_enableCombiedCharacter)
		{
			m_completeRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();

			if (m_hairRenderer)
			{
				m_completeRenderer.sharedMaterial = m_hairRenderer.material;
				m_hairRenderer.enabled = false;
			}

			if (m_headRenderer)
			{
				m_headRenderer.enabled = false;
			}

			if (m_bodyRenderer)
			{
				m_completeRenderer.rootBone = m_bodyRenderer.rootBone;
				m_bodyRenderer.enabled = false;
			}

			if (m_mannequinRenderer)
			{
				m_mannequinRenderer.SetActive(false);
			}

			if (m_topRenderer)
			{
				m_topRenderer.enabled = false;
			}

			if (m_bottomRenderer)
			{
				m_bottomRenderer.enabled = false;
			}

			if (m_shoesRenderer)
			{
				m_shoesRenderer.enabled = false;
			}

			if (m_amuletRenderer)
			{
				m_amuletRenderer.enabled = false;
			}

			if (m_mannequinHeadRenderer)
			{
				m_mannequinHeadRenderer.SetActive(false);
			}
		}

		// m_hasStarted is set only here, so OnEnable reloads only characters that initialised on
		// Start.
		if( m_initialiseOnStart == true )
		{
			StartCoroutine(InitialiseCharacter());
			m_hasStarted = true;
		}

		//! in split review, we no longer want to turn off the body renderer, just the head
		if (m_disableMeshOnStart)
		{
			m_baseObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs on every enable. It reloads only after a Start-driven initialisation, recomputing the
	/// scale and swapping to the profile's character without touching CanSwap.
	/// </summary>
	void OnEnable()
	{
		if (m_reloadOnEnable && m_hasStarted)
		{
			ScaleIfScalingPro();
			
			if( IsMale )
			{
				// A male in show clothing starts from the profile's male data, then has clothing
				// and shoes replaced by items matching the female player's chosen outfit.
				if( true == m_initialiseWithShowClothing )
				{
					CharacterData showClothing = new CharacterData();
					showClothing = PlayerProfile.Instance.MaleCharacter;
					
					SetMaleShowClothing( ref showClothing );
					StartCoroutine( SwapCharacterAsync( showClothing ) );					
				}
				else
				{
					StartCoroutine( SwapCharacterAsync( PlayerProfile.Instance.MaleCharacter ) );
				}				
			}
			else
			{
				StartCoroutine( SwapCharacterAsync( PlayerProfile.Instance.FemaleCharacter ) );
			}
		}
	}

	//called from flow
	public void ScaleIfScalingPro(ProDancers.ProDancer proDancer = null)
	{
		{
			m_scaleToSet = new UnityEngine.Vector3(1f, 1f, 1f);
			if (m_scalingBodyShape)
			{
				if (proDancer == null)
				{
					proDancer = m_playerProfile.PartnerProDancer;
				}

				bool isProMale = ProDancers.Instance.IsMale(proDancer);

				if (isProMale == IsMale) // don't apply scaling if the pro and customisation are completely opposite genders
				{
					m_scaleToSet = proDancer.m_scale;
				}
			}
		}
	}

	/// <summary>
	/// Goes through InitialiseFromCharacterData, which clears CanSwap until CompleteSwap sets it
	/// again.
	/// </summary>
	public void ChooseCostume(CharacterData data)
	{
		// Initialise character from this data.
		StartCoroutine(InitialiseFromCharacterData(data));
	}

	public void SetInShowClothing(bool inShowClothing)
	{
		m_initialiseWithShowClothing = inShowClothing;
	}

	public void BeginInitialiseCharacter()
	{
		StartCoroutine(InitialiseCharacter());
	}

	/// <summary>
	/// Builds the starting CharacterData, adjusts clothing and shoes for the context, then runs a
	/// full swap. CanSwap is cleared first and set again by CompleteSwap, so gated part swaps wait
	/// for this one. Without a PlayerProfile instance the data starts empty and the scale is not
	/// recomputed.
	/// </summary>
	public IEnumerator InitialiseCharacter()
	{
		CanSwap = false;

		CharacterData	initData = new CharacterData();
		if(PlayerProfile.Instance != null)
		{
			ScaleIfScalingPro();

			if (IsMale)
			{
				initData = PlayerProfile.Instance.MaleCharacter;
			}
			else
			{
				initData = PlayerProfile.Instance.FemaleCharacter;
			}
		}


		//initialise with random clothing
		if (m_initialiseWithShowClothing)
		{
			// Males get clothing and shoes matched to the female player's outfit. Females get
			// random data only when neither the player-chosen recipe nor random clothing is
			// disabled; otherwise they keep the profile's data.
			if (IsMale)
			{
				SetMaleShowClothing( ref initData );
			}			
			else if( !m_populateWithPlayerChosenRecipe && m_initialiseWithRandomClothing)
			{
				initData = GetRandomCharacterData( false );
			}
		}
		else
		{
			// The female player's current clothing decides the plain outfit. If that recipe is
			// found and its dance is Any, the male gets dance-matched clothing and the female
			// keeps her own clothing and shoes. Otherwise the male gets CLOTHESM2 and SHOESM3, and
			// the female gets CLOTHES9 with her own shoes.
			bool useSimmpleShoes = true;
			CharacterCustomisationLink link = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
			ClothingDataOp data = link.Data.m_clothes;
			ClothingRecipe clothingRecipe = null;
			if (data.TryGetItem(PlayerProfile.Instance.FemaleCharacter.clothingId, out clothingRecipe))
			{
				if (clothingRecipe.m_dance == DanceScript.DanceType.Any)
				{
					useSimmpleShoes = false;
				}
			}

			if (IsMale)
			{
				if (useSimmpleShoes == true)
				{
					initData.clothingId = "CLOTHESM2";
					initData.shoesId = "SHOESM3";
				}
				else
				{
					SetMaleShowClothing( ref initData );
				}
			}
			else
			{
				if (useSimmpleShoes == true)
				{
					initData.clothingId = "CLOTHES9";
					CharacterData playerData = PlayerProfile.Instance.FemaleCharacter;
					initData.shoesId = playerData.shoesId;
				}
				else
				{
					CharacterData playerData = PlayerProfile.Instance.FemaleCharacter;
					initData.clothingId = playerData.clothingId;
					initData.shoesId = PlayerProfile.Instance.FemaleCharacter.shoesId;
				}
			}
		}

		//don't display accessories
		if( m_initialiseWithAccessories == false )
		{
			// A null list makes SwapCharacterAsync skip the accessory loop entirely.
			initData.accessoryIds = null;
		}

		yield return StartCoroutine( SwapCharacterAsync( initData ) );
	}

	/// <summary>
	/// The scale follows the pro only when scaling is enabled and a pro is given; otherwise it is
	/// reset to (1,1,1). femaleRecipe must not be null, because its dance and sku are read before
	/// the call. CanSwap is not touched.
	/// </summary>
	public void BeginInitialiseMaleWardrobe( CharacterData initData, ClothingRecipe femaleRecipe, ProDancers.ProDancer proDancer )
	{
		if (m_scalingBodyShape == true && proDancer != null)
		{
			ScaleIfScalingPro( proDancer );
		}
		else
		{
			m_scaleToSet = new UnityEngine.Vector3( 1, 1, 1 );
		}

		SetCharacterDataForDance( ref initData, femaleRecipe, femaleRecipe.m_dance, femaleRecipe.m_sku );
		StartCoroutine( SwapCharacterAsync( initData ) );
	}

	/// <summary>
	/// Same scale rule as the male wardrobe, but initData is swapped in as given.
	/// </summary>
	public void BeginInitialiseFemaleWardrobe( CharacterData initData, ProDancers.ProDancer proDancer )
	{
		if (m_scalingBodyShape == true && proDancer != null)
		{
			ScaleIfScalingPro( proDancer );
		}
		else
		{
			m_scaleToSet = new UnityEngine.Vector3( 1, 1, 1 );
		}
		StartCoroutine( SwapCharacterAsync( initData ) );
	}

	/// <summary>
	/// The random outfit sets eyes, hair, head, hair colour and skin colour to null. SwapPartAsync
	/// skips null ids, so those parts keep their current look.
	/// </summary>
	public IEnumerator InitialiseCharacterOutfitRandomly(ItemRarity minRarity, List<DanceScript.DanceType> danceTypes = null)
	{
		CharacterData initData = new CharacterData();
		initData = GetRandomOutfitData(false, minRarity, danceTypes);
		yield return StartCoroutine( SwapCharacterAsync( initData ) );
    }

	/// <summary>
	/// Reads the female player's clothing from the female store, whatever this character's gender.
	/// A found recipe supplies the dance, sku and tags. Otherwise Quickstep with the GLOBAL sku and
	/// no recipe is used, which makes every GLOBAL candidate a WildCard match.
	/// </summary>
	private void SetMaleShowClothing(ref CharacterData initData)
	{
		ClothingDataInterface matchingClothes = null;
		CharacterCustomisationLink link = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		matchingClothes = link.Data.m_clothes;

		ClothingRecipe clothingRecipe = null;
		
		if (matchingClothes.TryGetItem(PlayerProfile.Instance.FemaleCharacter.clothingId, out clothingRecipe))
		{
			SetCharacterDataForDance(ref initData, clothingRecipe, clothingRecipe.m_dance, clothingRecipe.m_sku);
		}
		// Fall back to something simple
		else
		{
			SetCharacterDataForDance(ref initData, null, DanceScript.DanceType.Quickstep, SKUMode.GLOBAL);
		}
	}

	/// <summary>
	/// Clears CanSwap before the full swap; CompleteSwap sets it back.
	/// </summary>
	public IEnumerator InitialiseFromCharacterData(CharacterData data)
	{
		CanSwap = false;

		yield return StartCoroutine( SwapCharacterAsync( data ) );
	}

	/// <summary>
	/// Returns a cloth-parameter operation carrying the top renderer and top mesh when the recipe
	/// has cloth parameters and the object's layer is none of Thumbnail, SpinnyDress or Judges. In
	/// every other case it clears m_clothUpdated, strips cloth from the top renderer's object and
	/// returns null.
	/// </summary>
	public ClothParametersSwapOperation UpdatePhysics(ClothingRecipe clothingRecipe, string id)
	{
		string clothParams = clothingRecipe.m_clothParameters;

		if (!string.IsNullOrEmpty(clothParams))
		{
			if (gameObject.layer != LayerMask.NameToLayer("Thumbnail")
				&& gameObject.layer != LayerMask.NameToLayer("SpinnyDress")
			    && gameObject.layer != LayerMask.NameToLayer("Judges"))
			{
                m_clothUpdated = true;
                ClothParametersSwapOperation swapRequest = new ClothParametersSwapOperation(m_topRenderer.gameObject, clothParams, m_topRenderer, clothingRecipe.m_topMesh);
				return swapRequest;
			}
		}
		m_clothUpdated = false;
		if (m_topRenderer != null)
		{
			ClothManager.CleanObject(m_topRenderer.gameObject);
		}
		return null;
	}

	/// <summary>
	/// An unchanged id queues nothing. An unknown or empty id switches to the fallback clothing id,
	/// and when that also fails nothing is queued and the recorded id stays as it was. The top
	/// material always goes to slot 0, with the optional second material in slot 1.
	/// </summary>
	private IEnumerator SwapClothingAsync(string id)
	{
		if( m_currentCharacterInfo.clothingId == id )
		{
			yield break;
		}

		ClothingRecipe recipe = GetClothingRecipe( id );
		if( recipe == null )
		{
			// Fall back to a default
			id = m_fallbackClothing;
			recipe = GetClothingRecipe( id );
		}

		if( recipe != null )
		{
			if( AddMaterialSwap(m_topRenderer, 0, recipe.m_topMaterial, true) == true )
			{
				yield return null;
			}

			if( string.IsNullOrEmpty( recipe.m_topMaterial2 ) == false )
			{
				if( AddMaterialSwap(m_topRenderer, 1, recipe.m_topMaterial2, false) == true )
				{
					yield return null;
				}
			}

			//Update the physics on the clothing
			var clothParametersSwapRequest = UpdatePhysics(recipe, id);
			if (clothParametersSwapRequest != null)
			{
				if (AddSwapOperation(clothParametersSwapRequest) == true)
				{
					yield return null;
				}
			}
			else
			{
				if( AddMeshSwap( m_topRenderer, recipe.m_topMesh, false ) == true )
				{
					yield return null;
				}
			}

			// The bottom needs both a mesh and a material name. The renderer is enabled or
			// disabled at once, while its mesh and material wait in the queue for CompleteSwap.
			if (m_bottomRenderer != null)
			{
				if (string.IsNullOrEmpty(recipe.m_bottomMesh) == false && string.IsNullOrEmpty(recipe.m_bottomMaterial) == false)
				{
					if( AddMeshSwap( m_bottomRenderer, recipe.m_bottomMesh, false ) == true )
					{
						yield return null;
					}

					if( AddMaterialSwap( m_bottomRenderer, 0, recipe.m_bottomMaterial, false ) == true )
					{
						yield return null;
					}
					m_bottomRenderer.enabled = true;
				}
				else
				{
					m_bottomRenderer.enabled = false;
				}
			}

			if (m_bodyRenderer != null)
			{
				if( AddMeshSwap( m_bodyRenderer, recipe.m_bodyMesh, false ) == true )
				{
					yield return null;
				}
			}
			
			// Records the resolved id, possibly the fallback, so a repeat request for it is
			// skipped.
			m_currentCharacterInfo.clothingId = id;
		}
	}

	/// <summary>
	/// Needs a hair renderer; material then mesh are queued, and an unknown id uses the hair
	/// fallback.
	/// </summary>
	private IEnumerator SwapHairAsync( string id)
	{
		if( m_currentCharacterInfo.hairId == id )
		{
			yield break;
		}

		if (m_hairRenderer != null)
		{
			HairRecipe recipe = GetHairRecipe( id );
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackHair;
				recipe = GetHairRecipe( id );
			}

			if( recipe != null )
			{
				if( AddMaterialSwap(m_hairRenderer, 0, recipe.m_material, false) == true )
				{
					yield return null;
				}

				if( AddMeshSwap(m_hairRenderer, recipe.m_mesh, false) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.hairId = id;
			}
		}
	}

	/// <summary>
	/// Only the head mesh is queued; SwapPartAsync re-applies skin colour afterwards for
	/// single-part swaps.
	/// </summary>
	private IEnumerator SwapHeadAsync(string id)
	{
		if( m_currentCharacterInfo.headId == id )
		{
			yield break;
		}

		if (m_headRenderer != null)
		{
			HeadRecipe recipe = GetHeadRecipe(id);
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackHead;
			    recipe = GetHeadRecipe(id);
			}

			if( recipe != null )
			{
				if( AddMeshSwap( m_headRenderer, recipe.m_mesh, false ) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.headId = id;
			}
		}
	}

	/// <summary>
	/// Eyes are a material in slot 0 of the head renderer, not a renderer of their own.
	/// </summary>
	private IEnumerator SwapEyesAsync(string id)
	{
		if( m_currentCharacterInfo.eyesId == id )
		{
			yield break;
		}
		
		if (m_headRenderer != null)
		{
			EyesRecipe recipe = GetEyesRecipe(id);
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackEyes;
				recipe = GetEyesRecipe(id);
			}

			if( recipe != null )
			{
				if( AddMaterialSwap(m_headRenderer, 0, recipe.m_material, false) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.eyesId = id;
			}
		}
	}

	/// <summary>
	/// Makeup is a material in slot 2 of the head renderer and needs the makeup store.
	/// </summary>
	private	IEnumerator SwapMakeupAsync(string id)
	{
		if( m_currentCharacterInfo.makeupId == id )
		{
			yield break;
		}

		if( m_headRenderer != null && m_makeupData != null )
		{
			MakeupRecipe recipe = GetMakeupRecipe( id );
			// A failed makeup id with the MAKEUPM prefix is retried as a head id with the same
			// suffix: "MAKEUPM4" drops its seven-character prefix and becomes "HEADM4".
			if( recipe == null && id.StartsWith("MAKEUPM") )
			{
				id = "HEADM" + id.Substring( 7 );
				recipe = GetMakeupRecipe( id );
			}
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackMakeup;
				recipe = GetMakeupRecipe(id);
				if( recipe == null && id.StartsWith("MAKEUPM") )
				{
					id = "HEADM" + id.Substring( 7 );
					recipe = GetMakeupRecipe( id );
				}
			}

			if( recipe != null )
			{
				if( AddMaterialSwap(m_headRenderer, 2, recipe.m_material, false) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.makeupId = id;
			}
		}
	}

	/// <summary>
	/// Needs a shoes renderer; material then mesh are queued, and an unknown id uses the shoes
	/// fallback.
	/// </summary>
	private IEnumerator SwapShoesAsync(string id)
	{
		if( m_currentCharacterInfo.shoesId == id )
		{
			yield break;
		}

		if (m_shoesRenderer != null)
		{
			ShoesRecipe recipe = GetShoesRecipe(id);
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackShoes; 
				recipe = GetShoesRecipe(id);
			}

			if( recipe != null )
			{
				if( AddMaterialSwap(m_shoesRenderer, 0, recipe.m_material, false) == true )
				{
					yield return null;
				}

				if( AddMeshSwap(m_shoesRenderer, recipe.m_mesh, false) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.shoesId = id;
			}
		}
	}

	/// <summary>
	/// Amulets have no fallback. An unknown or empty id hides the amulet object and records null,
	/// so a later request for that same id runs again. A known id re-activates the object. Its
	/// empty slot 0 or slot 1 materials and empty mesh are cleared at once because removeIfEmpty is
	/// true.
	/// </summary>
	private IEnumerator SwapAmuletAsync(string id)
	{
		if( id == m_currentCharacterInfo.amuletId )
		{
			yield break;
		}

		if( m_amuletRenderer != null && m_amuletData != null )
		{
			AccessoryRecipe recipe = GetAmuletRecipe( id );
			if( recipe != null )
			{
				m_amuletRenderer.gameObject.SetActive(true);

				if( AddMaterialSwap(m_amuletRenderer, 0, recipe.m_material, false, true) == true )
				{
					yield return null;
				}

				if( AddMaterialSwap(m_amuletRenderer, 1, recipe.m_material2, false, true) == true )
				{
					yield return null;
				}

				if( AddMeshSwap(m_amuletRenderer, recipe.m_mesh, true) == true )
				{
					yield return null;
				}

				m_currentCharacterInfo.amuletId = id;
			}
			else
			{
				// Need to disable the object holding the amulet mesh renderer
				m_amuletRenderer.gameObject.SetActive(false);
				m_currentCharacterInfo.amuletId = null;
			}
		}
	}


	/// <summary>
	/// The joint name comes from the accessory data; TryGetJoint's result is not checked. The joint
	/// is searched for under m_baseObject, or under this object when that is unassigned, and the
	/// result may be null.
	/// </summary>
	Transform GetJointForPlacement( AccessoryPlacement placement )
	{
		string jointName = null;
		m_accessoryData.TryGetJoint( placement, out jointName );

		Transform root = ( m_baseObject != null ) ? m_baseObject.transform : gameObject.transform;

		// Find child resursivlely on joints in skeleton
		Transform joint = Utilities.FindInChildren(root, jointName);
		
		return joint;
	}


	/// <summary>
	/// Includes inactive children, so accessories hidden by ActivateAccessoriesBasedOnCompatibility
	/// are still found. The first holder whose placement matches wins. The method returns its id
	/// and object, or null and null.
	/// </summary>
	string GetAccessoryAtJoint(Transform joint, AccessoryPlacement placement, out GameObject accessory)
	{
		accessory = null;

		// Should only be one, modify this to check layoutLocation as well if more than one per joint
		AccessoryIdHolder[] idHolders = joint.GetComponentsInChildren<AccessoryIdHolder>(true);
		for( int holderIdx = 0 ; holderIdx < idHolders.Length ; ++holderIdx )
		{
			if( idHolders[ holderIdx ].m_placement == placement )
			{
				accessory = idHolders[ holderIdx ].gameObject;
				return idHolders[ holderIdx ].m_id;
			}
		}

		return null;
	}


	/// <summary>
	/// An unknown id does nothing, and there is no check against the current ids. A recipe with no
	/// mesh and no materials removes whatever sits at its placement. Otherwise an
	/// AccessorySwapOperation is queued that replaces the object found at the joint. For example,
	/// with "A" on a placement, swapping in "B" there removes "A" from the list and adds "B".
	/// </summary>
	private IEnumerator SwapAccessoryAsync(string id)
	{
		AccessoryRecipe recipe = GetAccessoryRecipe( id );
		if( recipe != null )
		{
			Transform		joint = m_placementToJoint[ recipe.m_placement ];
			if (joint != null)
			{
				if(string.IsNullOrEmpty( recipe.m_mesh ) == true && string.IsNullOrEmpty( recipe.m_material ) == true && string.IsNullOrEmpty( recipe.m_material2 ))
				{
					RemoveAccessory( recipe.m_placement );					
				}
				else
				{
					GameObject prevAccessory = null;
					string prevId = GetAccessoryAtJoint(joint, recipe.m_placement, out prevAccessory);

					// Only non-empty material names are passed on, so the list holds zero, one or
					// two names in slot order.
					List<string> matDefs = new List<string>();
					if (!string.IsNullOrEmpty(recipe.m_material))
					{
						matDefs.Add(recipe.m_material);
					}
					if (!string.IsNullOrEmpty(recipe.m_material2))
					{
						matDefs.Add(recipe.m_material2);
					}

					// New accessories take m_baseObject's layer, or this object's layer when
					// m_baseObject is unassigned, so they render with the character.
					int layerToUse = (m_baseObject != null) ? m_baseObject.layer : gameObject.layer;

					AccessorySwapOperation swapRequest = new AccessorySwapOperation(joint.gameObject, matDefs, recipe.m_mesh, layerToUse, id, recipe.m_placement, prevAccessory);

					if( AddSwapOperation( swapRequest ) == true )
					{
						yield return null;
					}

					if(!string.IsNullOrEmpty(prevId))
					{
						m_currentCharacterInfo.accessoryIds.Remove(prevId);
					}
				}

				// Destroy any existing accessory on the same placement
				for( int accIdx = 0 ; accIdx < m_currentCharacterInfo.accessoryIds.Count ; ++accIdx )
				{
					AccessoryRecipe currentAccessory = null;
					m_accessoryData.TryGetAccessory( m_currentCharacterInfo.accessoryIds[ accIdx ], out currentAccessory );
					if( recipe.m_placement == currentAccessory.m_placement )
					{
						m_currentCharacterInfo.accessoryIds.Remove( m_currentCharacterInfo.accessoryIds[ accIdx ] );
					}
				}

				// Even a removal recipe has its id added here, so it stays recorded as the choice
				// for that placement.
				if( m_currentCharacterInfo.accessoryIds.Contains( id ) == false )
				{
					m_currentCharacterInfo.accessoryIds.Add( id );
				}
			}
		}
	}

	/// <summary>
	/// A placement whose joint is missing or null is skipped. Otherwise the object found at the
	/// joint is destroyed and its id is dropped from the current list.
	/// </summary>
	private void RemoveAccessory( AccessoryPlacement placement )
	{
		// A placement with no joint in the skeleton has no accessory to remove.
		Transform joint = null;
		if( m_placementToJoint.TryGetValue( placement, out joint ) == false || joint == null )
		{
			return;
		}
		GameObject accessory = null;
		string prevAccessoryId = GetAccessoryAtJoint(joint, placement, out accessory);

		if( accessory != null )
		{
			UnityEngine.Object.Destroy( accessory );
			if(!string.IsNullOrEmpty(prevAccessoryId))
			{
				m_currentCharacterInfo.accessoryIds.Remove(prevAccessoryId);
			}
		}
	}
	
	/// <summary>
	/// Deactivates the renderer's object, leaves one empty material slot and clears the mesh.
	/// </summary>
	public static void ResetRenderer(SkinnedMeshRenderer renderer)
	{
		renderer.gameObject.SetActive(false);
		renderer.sharedMaterials = new Material[1];
		renderer.sharedMesh = null;
	}

	/// <summary>
	/// Runs at once and does not skip a repeated id. It queues three colour writes on the hair
	/// renderer: m_color2 to _node_colour1, m_color3 to _node_colour2 and m_color to _base. An
	/// unknown id uses the hair colour fallback.
	/// </summary>
	private void SwapHairColour( string id)
	{
		if( m_hairRenderer != null )
		{
			HairColorRecipe recipe = GetHairClrRecipe(id);
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackHairClr;
				recipe = GetHairClrRecipe(id);
			}

			if( recipe != null )
			{
				if( AddColourSwapOperation( new SkinnedMeshRenderer[] { m_hairRenderer }, recipe.m_color2, "_node_colour1" ) == true )
				{	
				}

				if( AddColourSwapOperation( new SkinnedMeshRenderer[] { m_hairRenderer }, recipe.m_color3, "_node_colour2" ) == true )
				{	
				}

				if( AddColourSwapOperation( new SkinnedMeshRenderer[] { m_hairRenderer }, recipe.m_color, "_base" ) == true )
				{	
				}

				m_currentCharacterInfo.hairClrId = id;
			}
		}
	}

	/// <summary>
	/// All three renderers must be assigned; otherwise nothing is queued and the id is not
	/// recorded. One operation writes _SkinTone to head, body and shoes together.
	/// </summary>
	private void SwapSkinColour(string id)
	{
		if( m_headRenderer != null && m_bodyRenderer != null && m_shoesRenderer != null )
		{
			SkinColorRecipe	recipe = GetSkinClrRecipe(id);
			if( recipe == null )
			{
				// Fall back to a default
				id = m_fallbackSkinClr;
				recipe = GetSkinClrRecipe(id);
			}

			if( recipe != null )
			{
				if( AddColourSwapOperation( new SkinnedMeshRenderer[] { m_headRenderer, m_bodyRenderer, m_shoesRenderer}, recipe.m_color, "_SkinTone" ) == true )
				{	
				}

				m_currentCharacterInfo.skinClrId = id;
			}
		}
	}

	/// <summary>
	/// Writes _eyeColour on the head renderer; an unknown id uses the eye colour fallback.
	/// </summary>
	private void SwapEyeColour( string id)
	{
		if( m_headRenderer != null )
		{
			EyeColorRecipe recipe = GetEyeClrRecipe(id);
			if( recipe == null )
			{				
				// Fall back to a default
				id = m_fallbackEyeClr;
				recipe = GetEyeClrRecipe(id);
			}

			if( recipe != null )
			{
				if( AddColourSwapOperation( new SkinnedMeshRenderer[] { m_headRenderer }, recipe.m_color, "_eyeColour" ) == true )
				{	
				}

				m_currentCharacterInfo.eyesClrId = id;
			}
		}
	}


	/// <summary>
	/// True only when the current hair and this accessory both resolve and the accessory excludes
	/// the current hair mesh name. It reads the recorded hair id, so the result follows the last
	/// hair swap.
	/// </summary>
	public bool IsAccessoryExcluded( string accessoryId )
	{
		if( m_accessoryData != null && m_hairData != null && string.IsNullOrEmpty( m_currentCharacterInfo.hairId ) == false )
		{
			HairDataInterface hairData = m_hairData;
			HairRecipe curHair = null;
			if( m_accessoryData != null && hairData != null && hairData.TryGetHair( m_currentCharacterInfo.hairId, out curHair ) )
			{
				AccessoryRecipe accessory = null;
				if( m_accessoryData.TryGetAccessory( accessoryId, out accessory ) )
				{
					string hairMeshName = curHair.m_mesh;
					return accessory.IsExcluded( hairMeshName );
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Skipped entirely for characters with a mannequin. Every listed accessory that resolves and
	/// has an object at its joint is shown, or hidden when the current hair excludes it.
	/// </summary>
	void ActivateAccessoriesBasedOnCompatibility()
	{
		if( m_mannequinRenderer != null )
		{
			return;
		}

		if( m_currentCharacterInfo.accessoryIds != null )
		{
			for( int i = m_currentCharacterInfo.accessoryIds.Count - 1 ; i >= 0 ; --i )
			{
				string id = m_currentCharacterInfo.accessoryIds[ i ];
				AccessoryRecipe	accessory = null;
				if( m_accessoryData.TryGetAccessory( id, out accessory ) == true )
				{
					Transform joint = null;
					GameObject addedAccessory = null;
					if( m_placementToJoint.TryGetValue( accessory.m_placement, out joint ) && joint != null )
					{
						GetAccessoryAtJoint(joint, accessory.m_placement, out addedAccessory);
					}
					if( addedAccessory != null )
					{
						bool isExcluded = IsAccessoryExcluded( id );
						if( isExcluded == true )
						{
							addedAccessory.SetActive( false );
						}
						else
						{
							addedAccessory.SetActive( true );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Drains m_activeSwapOperations in two phases: first PerformAsynchronous until every op
	/// reports done, then PerformSynchronous/Complete in the order the render queue controller
	/// accepts them. Only after both phases do accessory visibility, the cloth parameters and
	/// OnSwapComplete run, so those always see the finished meshes and materials.
	/// </summary>
	IEnumerator CompleteSwap()
	{
		// Need to run all the operations 
		int pendingOps;
		// Base render queue: each op gets 3000 plus its link's m_renderQueueInc, so an increment
		// of 2 gives queue 3002.
		int currentRenderQueue = 3000;
		// Phase one calls PerformAsynchronous on every op and repeats once per frame until a whole
		// pass reports none still performing. Ops that already reported done are called again on
		// later passes, and none leave the list here.
		do 
		{
			pendingOps = 0;
			for( int opIdx = 0 ; opIdx < m_activeSwapOperations.Count ; ++opIdx )
			{
				SwapOperation swapOp = m_activeSwapOperations[ opIdx ];
				bool opStillPerforming = swapOp.PerformAsynchronous();
				if( opStillPerforming == false )
				{
					// Asynchronous step done; the op stays in the list for the synchronous phase
				}
				else
				{
					pendingOps++;
				}
			}
			// Should only yield if there are ops still waiting to perform synchronously
			if( pendingOps > 0 )
			{
				yield return null;
			}
		}
		while( pendingOps > 0 );

		// Now we can do a neat trick... we know that all the objects need just one rendering queue,
		// so we can iterate from 3000, to 3000+n, where n is the max layer count - 1.
		// Then pre-calc their render queues and layer settings ahead of time. 
		// We now have guaranteed ordering of characters, with no manual work 

		// Need to run all the operations 
		do 
		{
			pendingOps = 0;

			CharacterLayerLink link = null;

			// The scan repeats within one frame while the last pass completed at least one op, and
			// stops after a pass that completes none.
			bool hasOp = true;
			while(  hasOp == true )
			{
				link = null;
				hasOp = false;
				for( int opIdx = 0 ; opIdx < m_activeSwapOperations.Count ; ++opIdx )
				{
					SwapOperation swapOp = m_activeSwapOperations[ opIdx ];
					// An op the controller gives no layer link is neither run nor counted in
					// pendingOps, so it stays in the list for a later CompleteSwap.
					bool hasLayerMask = LocalRenderQueueController.Instance.GetLayerMask( this, swapOp, out link ) == true;
					if( hasLayerMask == true ) 
					{
						// Take the render queue off the link
						int renderQueue = currentRenderQueue + link.m_renderQueueInc;
						string maskKeyword = link.m_layerMaskAndKeywords;

						// An empty keyword string means no render layers: the op gets only its
						// render queue and null for the layers.
						if( maskKeyword == string.Empty )
						{
							hasLayerMask = false;
						}

						// Complete them in a specific order
						bool opStillPerforming = swapOp.PerformSynchronous( renderQueue, ( ( hasLayerMask == false ) ? null : LocalRenderQueueController.Instance.GetRenderLayers( maskKeyword ) ) );
						if( opStillPerforming == false )
						{
							// Finish the operation
							swapOp.Complete( renderQueue, ( ( hasLayerMask == false ) ? null : LocalRenderQueueController.Instance.GetRenderLayers( maskKeyword ) ) );

							// Completed this operation, so remove it from the list of ops
							m_activeSwapOperations.RemoveAt( opIdx );
							opIdx--;

							hasOp = true;
						}
						else
						{
							pendingOps++;
						}
					}
				}
			}

			// Should only yield if there are ops still waiting to perform synchronously
			if (pendingOps > 0)
			{
				yield return null;
			}
		}
		while( pendingOps > 0 );

		// Run accessory logic now that accessory type has been swapped
		ActivateAccessoriesBasedOnCompatibility();

		// The recorded cloth parameters are applied only when UpdatePhysics queued a cloth
		// parameter swap during this swap.
		if (m_clothUpdated == true)
		{
			StartCoroutine(ClothManager.UpdateParameters());
		}

		// Handlers added before the swap ends fire once, for whichever swap on this instance
		// finishes first, because the event is cleared right after the call.
		if( OnSwapComplete != null )
		{
			OnSwapComplete();

			// Clear out the only known subscriber
			OnSwapComplete = null;
		}

		// Matches the increments made when the swap started.
		ms_activeStreamingCharacters--;
		m_pendingActiveStreaming--;
		ms_currentlyStreaming.Remove( this );

		// The swap is over, so the next gated swap may start.
		CanSwap = true;
	}

	/// <summary>
	/// A null id swaps nothing. In a single-part swap (fullSwap false), the recorded hair colour is
	/// re-applied after a hair change, and the skin colour after a head, clothing or makeup change.
	/// Eye colour is never re-applied here. Full swaps queue their colour parts later in the
	/// sequence themselves.
	/// </summary>
	IEnumerator SwapPartAsync(Part part, string id, bool fullSwap)
	{
		bool hairClr = false;
		bool skinClr = false;

		if( id != null )
		{
			switch( part )
			{
				case Part.Hair:
				{
					yield return StartCoroutine( SwapHairAsync(id) );
					hairClr = true;
					break;
				}
				case Part.Head:
				{
					yield return StartCoroutine( SwapHeadAsync(id) );
					skinClr = true;
					break;
				}
				case Part.Eyes:
				{
					yield return StartCoroutine( SwapEyesAsync(id) );
					break;
				}
				case Part.Clothing:
				{
					yield return StartCoroutine( SwapClothingAsync(id) );
					skinClr = true;
					break;
				}
				case Part.Shoes:
				{
					yield return StartCoroutine( SwapShoesAsync(id) );
					break;
				}	
				case Part.Makeup:
				{
					yield return StartCoroutine( SwapMakeupAsync(id) );
					skinClr = true;
					break;
				}	
				case Part.Amulet:
				{
					yield return StartCoroutine( SwapAmuletAsync(id) );
					break;
				}		
				case Part.HairClr:
				{
					SwapHairColour(id);
					break;
				}
				case Part.SkinClr:
				{
					SwapSkinColour(id);
					break;
				}		
				case Part.EyeClr:
				{
					SwapEyeColour(id);
					break;
				}	
				case Part.Accessory:
				{
					yield return StartCoroutine( SwapAccessoryAsync(id) );
					break;
				}			
			}
		}

		if (fullSwap == false)
		{
			if (hairClr == true && string.IsNullOrEmpty(m_currentCharacterInfo.hairClrId) == false)
			{
				SwapHairColour( m_currentCharacterInfo.hairClrId );
			}

			if (skinClr == true && string.IsNullOrEmpty(m_currentCharacterInfo.skinClrId) == false)
			{
				SwapSkinColour( m_currentCharacterInfo.skinClrId );
			}
		}
	}

	// Ensures swapping doesn't return before update, which is getting pretty important now
	public IEnumerator SwapCharacterAsync( CharacterData data )
	{
		// Not gated by CanSwap, so two calls can overlap; each adds one to both counters and
		// CompleteSwap removes one.
		ms_activeStreamingCharacters++;
		m_pendingActiveStreaming++;

		if( ms_currentlyStreaming.Contains( this ) == false )
		{
			ms_currentlyStreaming.Add( this );
		}

		// Meshes and materials are swapped first, colours after, then accessories. Null ids skip a
		// part, but empty ids still reach the per-part swap and fall back to defaults.
		yield return StartCoroutine( SwapPartAsync(Part.Clothing, data.clothingId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Hair, data.hairId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Shoes, data.shoesId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Eyes, data.eyesId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Makeup, data.makeupId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Head, data.headId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.Amulet, data.amuletId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.HairClr, data.hairClrId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.SkinClr, data.skinClrId, true) );
		yield return StartCoroutine( SwapPartAsync(Part.EyeClr, data.eyesClrId, true) );
		// Accessories are swapped only when the accessory store exists and the list is not null;
		// null entries are skipped by SwapPartAsync.
		if (m_accessoryData != null && data.accessoryIds != null)
		{
			foreach( string accessory in data.accessoryIds )
			{
				yield return StartCoroutine( SwapPartAsync(Part.Accessory, accessory, true) );
			}
		}

		// Complete the swap
		yield return StartCoroutine( CompleteSwap() );
	}

	/// <summary>
	/// Fire-and-forget wrapper around the gated single-part swap.
	/// </summary>
	public void SwapPartAndComplete(Part part, string id)
	{
		StartCoroutine( SwapPartAndCompleteAsync( part, id ) );
	}

	/// <summary>
	/// Waits until no other gated swap holds CanSwap, then takes it; CompleteSwap gives it back.
	/// </summary>
	public IEnumerator SwapPartAndCompleteAsync(Part part, string id)
	{
		// Waits one frame at a time for any InitialiseCharacter, InitialiseFromCharacterData or
		// other gated swap on this instance to release CanSwap.
		while(CanSwap == false)
		{
			yield return null;
		}
		CanSwap = false;

		ms_activeStreamingCharacters++;
		m_pendingActiveStreaming++;

		if( ms_currentlyStreaming.Contains( this ) == false )
		{
			ms_currentlyStreaming.Add( this );
		}

		// Swap the part
		yield return StartCoroutine( SwapPartAsync(part, id, false) );

		// Complete the swap
		yield return StartCoroutine( CompleteSwap() );
	}

	/// <summary>
	/// Same gating as the single-part overload. Null or empty ids are skipped, so missing fields
	/// keep their current parts, and accessories do not need the accessory store to be non-null
	/// here.
	/// </summary>
	public IEnumerator SwapPartAndCompleteAsync(CharacterData data)
	{
		while(CanSwap == false)
		{
			yield return null;
		}
		CanSwap = false;

		ms_activeStreamingCharacters++;
		m_pendingActiveStreaming++;

		if( ms_currentlyStreaming.Contains( this ) == false )
		{
			ms_currentlyStreaming.Add( this );
		}

		// Swap the part
		if (!string.IsNullOrEmpty(data.clothingId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Clothing, data.clothingId, true));
		}
		if (!string.IsNullOrEmpty(data.hairId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Hair, data.hairId, true));
		}
		if (!string.IsNullOrEmpty(data.shoesId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Shoes, data.shoesId, true));
		}
		if (!string.IsNullOrEmpty(data.eyesId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Eyes, data.eyesId, true));
		}
		if (!string.IsNullOrEmpty(data.makeupId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Makeup, data.makeupId, true));
		}
		if (!string.IsNullOrEmpty(data.headId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Head, data.headId, true));
		}
		if (!string.IsNullOrEmpty(data.amuletId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.Amulet, data.amuletId, true));
		}
		if (!string.IsNullOrEmpty(data.hairClrId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.HairClr, data.hairClrId, true));
		}
		if (!string.IsNullOrEmpty(data.skinClrId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.SkinClr, data.skinClrId, true));
		}
		if (!string.IsNullOrEmpty(data.eyesClrId))
		{
			yield return StartCoroutine(SwapPartAsync(Part.EyeClr, data.eyesClrId, true));
		}
		if (data.accessoryIds != null)
		{
			foreach (string accessory in data.accessoryIds)
			{
				if (!string.IsNullOrEmpty(accessory))
				{
					yield return StartCoroutine(SwapPartAsync(Part.Accessory, accessory, true));
				}
			}
		}

		// Complete the swap
		yield return StartCoroutine( CompleteSwap() );
	}

	/// <summary>
	/// Shows only the renderers relevant to one part. Any listed accessories are destroyed at every
	/// placement first. Hair, head and body stay on for the face-related parts; top and bottom only
	/// for Clothing, shoes only for Shoes and the amulet only for Amulet. The mannequin is active
	/// only for Clothing and its head is always off, so EnableOnly(Part.Shoes) leaves just the
	/// shoes renderer on.
	/// </summary>
	public void EnableOnly(Part part)
	{
		if (m_currentCharacterInfo.accessoryIds.Count > 0) {
			foreach (AccessoryPlacement placement in Enum.GetValues(typeof(AccessoryPlacement))) {
				RemoveAccessory(placement);
			}
		}

		if (m_hairRenderer != null)
		{
			m_hairRenderer.enabled = part == Part.Hair || part == Part.Head || part == Part.Eyes ||
								 part == Part.HairClr || part == Part.SkinClr || part == Part.EyeClr ||
			                     part == Part.Amulet || part == Part.Accessory || part == Part.Makeup;
		}

		if (m_headRenderer != null)
		{
			m_headRenderer.enabled = part == Part.Head || part == Part.Hair || part == Part.Eyes ||
					  				part == Part.HairClr || part == Part.SkinClr || part == Part.EyeClr ||
									part == Part.Amulet || part == Part.Accessory || part == Part.Makeup;
		}

		if (m_bodyRenderer != null)
		{
			m_bodyRenderer.enabled = part == Part.Head || part == Part.Hair || part == Part.Eyes ||
					  				part == Part.HairClr || part == Part.SkinClr || part == Part.EyeClr ||
									part == Part.Amulet || part == Part.Accessory || part == Part.Makeup;
		}

		if (m_topRenderer != null) {m_topRenderer.enabled = part == Part.Clothing;}
		if (m_bottomRenderer != null) {m_bottomRenderer.enabled = part == Part.Clothing;}
		if (m_shoesRenderer != null) {m_shoesRenderer.enabled = part == Part.Shoes;}
		if (m_amuletRenderer != null) {m_amuletRenderer.enabled = part == Part.Amulet;}
		if (m_mannequinRenderer != null) {m_mannequinRenderer.SetActive(part == Part.Clothing);}
		if (m_mannequinHeadRenderer != null) {m_mannequinHeadRenderer.SetActive(false);}
	}
}
#endregion

#region CharacterCustomisation partial class - Methods that choose Random items from the avatar asset lists e.c.t.
public partial class CharacterCustomisation : MonoBehaviour
{
	/// <summary>
	/// Clothing is drawn with the rarity and dance filters, excluding practice-only items unless
	/// asked. The amulet and one accessory may be any currently available item, and shoes are
	/// always SHOES4. The accessory entry is null when nothing qualifies, which SwapPartAsync then
	/// skips.
	/// </summary>
	private CharacterData GetRandomOutfitData(bool includeTrainingClothing, ItemRarity minRarity, List<DanceScript.DanceType> danceTypes)
	{
		CharacterData data = new CharacterData();
		data.clothingId = GetRandomItem<ClothingRecipe>(m_clothingData.GetEnumerator(), includeTrainingClothing, minRarity, danceTypes);
		data.amuletId = GetRandomItem<AccessoryRecipe>(m_amuletData.GetEnumerator(), m_amuletData.GetEnumerator(), true);

		data.accessoryIds = new List<string>();
		data.accessoryIds.Add(GetRandomItem<AccessoryRecipe>(m_accessoryData.GetEnumerator(), m_accessoryData.GetEnumerator(), true));

		// Initial shoes
		data.shoesId = "SHOES4";

		data.eyesId			= null;
		data.hairId			= null;
		data.headId			= null;
		data.hairClrId		= null;
		data.skinClrId		= null;

		return data;
	}

	/// <summary>
	/// Clothing excludes practice-only items when false is passed; eyes, hair, head, shoes and hair
	/// colour may be any available item. Skin colour is the fallback id; makeup, amulet, eye colour
	/// and accessories are not set.
	/// </summary>
	private CharacterData GetRandomCharacterData(bool includeTrainingClothing)
	{
		CharacterData data = new CharacterData()
		{
			clothingId	= GetRandomItem<ClothingRecipe>(m_clothingData.GetEnumerator(), m_clothingData.GetEnumerator(), includeTrainingClothing),
			eyesId		= GetRandomItem<EyesRecipe>(m_eyesData.GetEnumerator(), m_eyesData.GetEnumerator(), true),
			hairId		= GetRandomItem<HairRecipe>(m_hairData.GetEnumerator(), m_hairData.GetEnumerator(), true),
			headId		= GetRandomItem<HeadRecipe>(m_headData.GetEnumerator(), m_headData.GetEnumerator(), true),
			shoesId		= GetRandomItem<ShoesRecipe>(m_shoesData.GetEnumerator(), m_shoesData.GetEnumerator(), true),
			hairClrId	= GetRandomItem<HairColorRecipe>(m_hairData.GetColourEnumerator(), m_hairData.GetColourEnumerator(), true),
			skinClrId	= m_fallbackSkinClr
		};

		return data;
	}

	/// <summary>
	/// Without a clothing store the data is unchanged. For clothing and then shoes it tries the
	/// tag-based pick and falls back to the basic pick, and keeps the existing id when both give
	/// nothing.
	/// </summary>
	public void SetCharacterDataForDance(ref CharacterData data, ClothingRecipe femaleRecipe, DanceScript.DanceType type, SKUMode sku)
	{
		if( m_clothingData == null )
		{
			return;
		}

		string id = GetItemIdForDance(m_clothingData.GetEnumerator(), femaleRecipe, type, sku);
		if( string.IsNullOrEmpty( id ) == true )
		{
			id = GetBasicItemIdForDance(m_clothingData.GetEnumerator(), femaleRecipe, type, sku);
		}
		if( string.IsNullOrEmpty( id ) == false )
		{
			data.clothingId = id;
		}

		id = GetItemIdForDance(m_shoesData.GetEnumerator(), femaleRecipe, type, sku);
		if( string.IsNullOrEmpty( id ) == true )
		{
			id = GetBasicItemIdForDance(m_shoesData.GetEnumerator(), femaleRecipe, type, sku);
		}
		if( string.IsNullOrEmpty( id ) == false )
		{
			data.shoesId = id;
		}
	}
	
	/// <summary>
	/// Each value is cast to CustomDataBase. includeTrainingClothing true keeps every item; false
	/// keeps only those with m_practiceOnly false. A zero timestamp means no limit on that side;
	/// otherwise "now" must lie between the from and to timestamps, so from 0 and to 100 with now
	/// 150 excludes the item. Returns a uniformly random key, or null when none qualify.
	/// </summary>
	public static string GetRandomItem<T>(IEnumerator<KeyValuePair<string, T>> itor, IEnumerator<KeyValuePair<string, T>> itorCopy, bool includeTrainingClothing)
	{
		int now = GameManager.GetCurrentTime().GetUnixTimestamp();
		
		List<string>	items = new List<string>();
		while( itor.MoveNext() )
		{
			KeyValuePair<string, T>	currentItor = itor.Current;
			T currentItem = currentItor.Value;

			CustomDataBase dataBase = (CustomDataBase)((object)currentItem);
			if( includeTrainingClothing == true || dataBase.m_practiceOnly == includeTrainingClothing )
			{
				bool wantsToBeRemovedAfterTimestamp = dataBase.m_availableFromTimestamp == 0 || dataBase.m_availableFromTimestamp <= now; 
				bool wantsToBeAddedAfterTimestamp = dataBase.m_availableToTimestamp == 0 || dataBase.m_availableToTimestamp >= now;

				if(wantsToBeRemovedAfterTimestamp && wantsToBeAddedAfterTimestamp)
				{
					items.Add( itor.Current.Key );
				}
			}	
		}

		if( items.Count == 0 )
		{
			return null;
		}

		int idx = UnityEngine.Random.Range( 0, items.Count );
		return items[ idx ];
	}

	/// <summary>
	/// Every value is cast to ClothingRecipe whatever T is. An item is kept when its rarity's
	/// integer value is at least minRarity's, its dance is in danceTypes (any dance when that is
	/// null), and it passes the same practice and time filters as the other overload.
	/// </summary>
	public static string GetRandomItem<T>(IEnumerator<KeyValuePair<string, T>> itor, bool includeTrainingClothing, ItemRarity minRarity, List<DanceScript.DanceType> danceTypes)
	{
		int now = GameManager.GetCurrentTime().GetUnixTimestamp();
		
		List<string>	items = new List<string>();
		while(itor.MoveNext())
		{
			KeyValuePair<string, T> currentItor = itor.Current;
			T currentItem = currentItor.Value;

			ClothingRecipe rec = (ClothingRecipe)((object)itor.Current.Value);
			if( (int)minRarity <= (int)rec.m_rarity )
			{
				if( danceTypes == null || danceTypes.Contains( rec.m_dance ) )
				{
					if( includeTrainingClothing == true || rec.m_practiceOnly == includeTrainingClothing )
					{
						bool wantsToBeRemovedAfterTimestamp = rec.m_availableFromTimestamp == 0 || rec.m_availableFromTimestamp <= now;
						bool wantsToBeAddedAfterTimestamp = rec.m_availableToTimestamp == 0 || rec.m_availableToTimestamp >= now;

						if(wantsToBeRemovedAfterTimestamp && wantsToBeAddedAfterTimestamp)
						{
							items.Add( itor.Current.Key );
						} 
					}
				}
			}		
		}

		if( items.Count == 0 )
		{
			return null;
		}

		int idx = UnityEngine.Random.Range( 0, items.Count );
		return items[ idx ];
	}
	
	/// <summary>
	/// Splits the female recipe's outfit tags on ClothingTags.m_delimiterChars, or passes null tags
	/// when she has none. ClothingTags.IsSuitable then rates the item, always as Part.Clothing,
	/// with the female's outfit filter, profile and inventory.
	/// </summary>
	private ClothingTags.MatchType TagsMatch(ClothingRecipe femaleRecipe,string itemName,CustomDataBase item)
	{
		
		string[] tags = ! String.IsNullOrEmpty(femaleRecipe.m_outfitTags) ? femaleRecipe.m_outfitTags.Split(ClothingTags.m_delimiterChars) : null;
		ClothingTags.MatchType matchType = ClothingTags.IsSuitable(tags, femaleRecipe.m_outfitFilter, Part.Clothing,itemName, item, m_playerProfile, m_playerInventory);

		return matchType;
	}

	/// <summary>
	/// Only items of the requested dance count. A non-GLOBAL item whose sku equals the requested
	/// one is returned at once, and other non-GLOBAL items are skipped. GLOBAL items are rated: the
	/// first MatchingTag discards the WildCard candidates collected so far, and WildCards are
	/// collected only while no MatchingTag has been seen. Other match types are ignored.
	/// </summary>
	public string GetItemIdForDance<T>(IEnumerator<KeyValuePair<string, T>> itor, ClothingRecipe femaleRecipe, DanceScript.DanceType type, SKUMode sku)  where T : CustomDataBase
	{
		List<string> best_matches = new List<string>();
		var best_match = ClothingTags.MatchType.NoMatch;

		while( itor.MoveNext() )
		{
			KeyValuePair<string, T> currentItor = itor.Current;
			T currentItem = currentItor.Value;
			if( currentItem.m_dance != type )
			{
				continue;
			}
			if( currentItem.m_sku != SKUMode.GLOBAL )
			{
				if( currentItem.m_sku == sku )
				{
					return currentItor.Key;
				}
				continue;
			}

			ClothingTags.MatchType matchType = femaleRecipe != null ? TagsMatch(femaleRecipe, currentItor.Key,currentItem) : ClothingTags.MatchType.WildCard;
			switch (matchType)
			{
				case ClothingTags.MatchType.MatchingTag:
					if (best_match != ClothingTags.MatchType.MatchingTag)
					{
						best_matches.Clear();
						best_match = ClothingTags.MatchType.MatchingTag;
					}
					best_matches.Add(itor.Current.Key);
					break;
                case ClothingTags.MatchType.WildCard:
					if (best_match != ClothingTags.MatchType.MatchingTag)
					{
						best_matches.Add(itor.Current.Key);
						best_match = ClothingTags.MatchType.WildCard;
					}
					break;
			}
		}

		// Several candidates are chosen by a System.Random seeded from the hash of the female
		// recipe's name, or 0 without a recipe. The same female outfit over the same candidate
		// order therefore always gives the same pick, for example index Next(0,3) among three.
		switch (best_matches.Count)
		{
			case 0:
			{
				Debug.LogError("Male tag-match failed: Falling back to GetBasicItemForDance");
			}
			break;
			
			case 1:
			{
				return best_matches[0];
			}
			
			default:
			{
				int hash = femaleRecipe != null ? Animator.StringToHash(femaleRecipe.m_name) : 0;
				System.Random rand = new System.Random(hash);
				int index = rand.Next(0, best_matches.Count);
				return best_matches[index];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first item of the requested dance whose sku is GLOBAL or equals the requested
	/// sku, and null when there is none.
	/// </summary>
	private string GetBasicItemIdForDance<T>(IEnumerator<KeyValuePair<string, T>> itor, ClothingRecipe femaleRecipe, DanceScript.DanceType type, SKUMode sku)  where T : CustomDataBase
	{
		List<string>	matches = new List<string>();
		while( itor.MoveNext() )
		{
			KeyValuePair<string, T> currentItor = itor.Current;
			T currentItem = currentItor.Value;
			if( currentItem.m_dance != type )
			{
				continue;
			}
			if( currentItem.m_sku == SKUMode.GLOBAL )
			{
				if( currentItem.m_sku == sku )
				{
					return currentItor.Key;
				}
			}
			else
			{
				if( currentItem.m_sku != sku )
				{
					continue;
				}
			}

			matches.Add( currentItor.Key );

			break;
		}

		switch( matches.Count )
		{
			case 0:
			{
				return null;
			}

			case 1:
			{
				return matches[ 0 ];
			}

			default:
			{
				int hash = femaleRecipe != null ? Animator.StringToHash(femaleRecipe.m_name) : 0;
				System.Random rand = new System.Random(hash);
				int index = rand.Next(0, matches.Count);
				return matches[ index ];
			}
		}
	}
	/// <summary>
	/// Looks the id up directly, with no empty-id check, and returns whatever TryGetItem leaves in
	/// the recipe.
	/// </summary>
	public ClothingRecipe GetRecipeForClothes(string clothingId)
	{
		ClothingRecipe recipe = null;
		m_clothingData.TryGetItem(clothingId, out recipe);
		return recipe;
	}
}
#endregion

#region CharacterCustomisation - private methods that are not related to dress selection or outfit changes
public partial class CharacterCustomisation : MonoBehaviour
{
	/// <summary>
	/// A swap interrupted by disabling never reaches CompleteSwap, so this instance's pending swaps
	/// are taken off the static count here and it leaves the streaming list.
	/// </summary>
	void OnDisable()
	{
		if( m_pendingActiveStreaming > 0 )
		{
			ms_activeStreamingCharacters -= m_pendingActiveStreaming;
			ms_currentlyStreaming.Remove( this );
		}
		m_pendingActiveStreaming = 0;
	}
}
#endregion

#region CharacterCustomisation public getter methods
public partial class CharacterCustomisation : MonoBehaviour
{
	public ClothingDataInterface GetClothingData()
	{
		return m_clothingData;
	}
}
#endregion
