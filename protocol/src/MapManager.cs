using System.Collections;
using LuaInterface;
using UnityEngine;

/// <summary>
/// The battle map: scene loading, the battle camera (a point it follows plus a view offset), the
/// map's navigation mesh, and walkability from the loaded walk grid.
/// </summary>
public class MapManager : MonoBehaviour
{
	private GameObject mapRoot;
	private Camera mapCamera;
	private string scene;
	private bool loading;
	private float progress;
	private Vector3 savedPos, savedRot;
	private int savedFov;
	private Vector3 curCam, targetCam, vCam;
	private float shakeUntil;

	private Camera Cam { get { return mapCamera != null ? mapCamera : Camera.main; } }

	/// <summary>
	/// Loads the map scene and calls back once it stands; the map scenes are content, so what
	/// stands is the map's root object.
	/// </summary>
	public void LoadScene(string name, LuaFunction callback)
	{
		UnloadScene();
		scene = name;
		StartCoroutine(Load(callback));
	}

	private IEnumerator Load(LuaFunction callback)
	{
		loading = true;
		progress = 0f;
		yield return null;
		SetScene(GameObject.Find(scene) ?? new GameObject(scene), Camera.main);
		progress = 1f;
		loading = false;
		if (callback != null)
		{
			callback.Call();
			callback.Dispose();
		}
	}

	public bool IsLoading()
	{
		return loading;
	}

	public float LoadProgress()
	{
		return progress;
	}

	public void SetScene(GameObject root, Camera camera)
	{
		mapRoot = root;
		mapCamera = camera;
	}

	public void UnloadScene()
	{
		StopAllCoroutines();
		loading = false;
		if (mapRoot != null)
			Destroy(mapRoot);
		mapRoot = null;
		mapCamera = null;
		scene = null;
	}

	public void fini()
	{
		UnloadScene();
		clear_nmi();
	}

	public void SetInitCam(float x, float y, float z, float rx, float ry, float rz, int fov)
	{
		savedPos = new Vector3(x, y, z);
		savedRot = new Vector3(rx, ry, rz);
		savedFov = fov;
		LoadCam();
	}

	public void SaveCam()
	{
		Camera cam = Cam;
		if (cam == null)
			return;
		savedPos = cam.transform.position;
		savedRot = cam.transform.eulerAngles;
		savedFov = (int)cam.fieldOfView;
	}

	public void LoadCam()
	{
		Apply(savedPos, savedRot, savedFov);
	}

	/// <summary>Puts the followed point here at once.</summary>
	public void SetCurCam(float x, float y, float z)
	{
		curCam = targetCam = new Vector3(x, y, z);
		Follow();
	}

	/// <summary>The camera's offset from the followed point.</summary>
	public void SetVCam(float x, float y, float z)
	{
		vCam = new Vector3(x, y, z);
		Follow();
	}

	/// <summary>The followed point moves here over the next frames.</summary>
	public void SetTargetCam(float x, float y, float z)
	{
		targetCam = new Vector3(x, y, z);
	}

	public void shake_cam(float delay)
	{
		shakeUntil = Time.time + delay;
	}

	/// <summary>A world point in the UI root's coordinates (pixels from the screen's centre).</summary>
	public Vector3 WorldToScreenPoint(Vector3 world)
	{
		Camera cam = Cam;
		if (cam == null)
			return Vector3.zero;
		Vector3 screen = cam.WorldToScreenPoint(world);
		return new Vector3(screen.x - Screen.width / 2f, screen.y - Screen.height / 2f, 0f);
	}

	/// <summary>1 when the point is in front of the camera and inside its view, else 0.</summary>
	public int in_view(float x, float y, float z)
	{
		Camera cam = Cam;
		if (cam == null)
			return 0;
		Vector3 view = cam.WorldToViewportPoint(new Vector3(x, y, z));
		return view.z > 0f && view.x >= 0f && view.x <= 1f && view.y >= 0f && view.y <= 1f ? 1 : 0;
	}

	public void load_nmi(string nmi_name)
	{
		NavUtil.InitNavTriInfoFromNavMesh(Resources.Load<navMeshInfo>("nmi/" + nmi_name));
	}

	public void clear_nmi()
	{
		NavUtil.Clear();
	}

	/// <summary>Whether a unit may stand at (x, y) in 1/10000 map units.</summary>
	public bool can_move(int x, int y)
	{
		return BattleGrid.can_move(x, y);
	}

	/// <summary>Whether an effect may pass (x, y) in 1/10000 map units.</summary>
	public bool can_move1(int x, int y)
	{
		return BattleGrid.can_effect_move(x, y);
	}

	void LateUpdate()
	{
		if (targetCam == curCam && Time.time >= shakeUntil)
			return;
		curCam = Vector3.Lerp(curCam, targetCam, Mathf.Clamp01(Time.deltaTime * 8f));
		Follow();
	}

	private void Follow()
	{
		Camera cam = Cam;
		if (cam == null)
			return;
		Vector3 shake = Time.time < shakeUntil ? Random.insideUnitSphere * 0.1f : Vector3.zero;
		cam.transform.position = curCam + vCam + shake;
	}

	private void Apply(Vector3 pos, Vector3 rot, int fov)
	{
		Camera cam = Cam;
		if (cam == null)
			return;
		cam.transform.position = pos;
		cam.transform.eulerAngles = rot;
		cam.fieldOfView = fov;
	}
}
