/*
 * Groups the face mesh's blend shapes into eyes, nose, mouth and chin lists at start, then lets
 * on-screen buttons step each group through its shapes, including a state where none is shown.
 * Every button passes its group's index list and current position by reference to one stepping
 * method, which zeroes the whole group before raising one shape. A slider sets the orbit camera's
 * yaw.
 */
using System.Collections;

public class CharacterFaceCustomisor : UnityEngine.MonoBehaviour {
	
	public UnityEngine.SkinnedMeshRenderer m_mySkin;
	public UnityEngine.Mesh m_myMesh;
	public int m_blendCount;
	public UnityEngine.Transform m_orbitCam;
	public float m_orbitRot = 0;
	public string[] m_blendNames;
	public ArrayList blends_mouth;
	public ArrayList blends_eyes;
	public ArrayList blends_nose;
	public ArrayList blends_chin;
	public int blend_mouth_current_id = 0;
	public int blend_eyes_current_id = 0;
	public int blend_nose_current_id = 0;
	public int blend_chin_current_id = 0;

	void Start () {
		m_myMesh = m_mySkin.sharedMesh;
		m_blendCount = m_myMesh.blendShapeCount;
		m_blendNames = new string[m_blendCount];
		
		blends_mouth = new ArrayList();
		blends_eyes = new ArrayList();
		blends_nose = new ArrayList();
		blends_chin = new ArrayList();

		// Only names that split on underscores into exactly three parts are grouped, by their
		// middle part: "a_nose_b" joins the nose list, and any other name joins none.
		for (int i = 0; i < m_blendCount; i++){
			string blendName = m_myMesh.GetBlendShapeName(i);
			string[] sb = blendName.Split('_');
				
			if(sb.Length==3){
				string middleStr = sb[1];
				if(middleStr=="mouth") blends_mouth.Add(i);
				if(middleStr=="chin") blends_chin.Add(i);
				if(middleStr=="nose") blends_nose.Add(i);
				if(middleStr=="eyes") blends_eyes.Add(i);
			}
		}
	}
	
	void OnGUI(){
		// The label counts the no-shape state as position 1, so id -1 shows 1 and id 0 shows 2,
		// out of the group's shape count plus one.
		if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, (UnityEngine.Screen.height*0.55f), 250, 30), "Eyes >> ("+(blend_eyes_current_id+2)+"/"+(blends_eyes.Count+1)+")")){
			nextBlendShape(ref blends_eyes, ref blend_eyes_current_id);
		}
		
		if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, (UnityEngine.Screen.height*0.6f), 250, 30), "Nose >> ("+(blend_nose_current_id+2)+"/"+(blends_nose.Count+1)+")")){
			nextBlendShape(ref blends_nose, ref blend_nose_current_id);
		}
		
		if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, (UnityEngine.Screen.height*0.65f), 250, 30), "Mouth >> ("+(blend_mouth_current_id+2)+"/"+(blends_mouth.Count+1)+")")){
			nextBlendShape(ref blends_mouth, ref blend_mouth_current_id);
		}
		
		if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, (UnityEngine.Screen.height*0.7f), 250, 30), "Chin + ("+(blend_chin_current_id+2)+"/"+(blends_chin.Count+1)+")")){
			nextBlendShape(ref blends_chin, ref blend_chin_current_id);
		}

		m_orbitRot = UnityEngine.GUI.HorizontalSlider(new UnityEngine.Rect(30, (UnityEngine.Screen.height*0.5f), (UnityEngine.Screen.width*0.8f), 30), m_orbitRot, -150, 150);
		
		m_orbitCam.localEulerAngles = new UnityEngine.Vector3(0,m_orbitRot,0);
	}
	
	/// <summary>
	/// A position past the last shape wraps to -1, which leaves the whole group at zero. With three
	/// shapes, 2 becomes 3 and wraps to -1, and the next call gives 0 and sets the first listed
	/// shape to 100.
	/// </summary>
	void nextBlendShape( ref ArrayList id_list, ref int this_group_id ){
		this_group_id = this_group_id + 1;
		foreach (int id in id_list) {
			m_mySkin.SetBlendShapeWeight(id, 0);
		}
		if( this_group_id >= id_list.Count ) this_group_id = -1;
		if(this_group_id > -1){
			int show = (int)id_list[this_group_id];
			m_mySkin.SetBlendShapeWeight(show, 100);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
