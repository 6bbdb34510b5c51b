/*
 * Makes the camera follow a plane from an offset taken from its initial local position, then
 * detaches it from the plane. While flying, the offset follows the plane's own axes and the
 * world-space difference is saved each frame. Once isCrashed is set, the camera keeps that last
 * difference, so it stops turning with the wreck. Each frame the camera is also held at least 5
 * units above the terrain tile it is over, which is found by name.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public bool isCrashed = false;
	public Vector3 planeDistance;
	public GameObject plane;
	private Vector3 planePrevRot;
	private Vector3 planeDifference;
	public PlaneController planeController;
	private float minHeight;

	// Use this for initialization
	void Start()
	{
		// The starting local position relative to the plane becomes the follow offset, and the
		// camera is unparented just below.
		planeDistance = transform.localPosition;
		planeDifference = planeDistance;
		transform.parent = null;
		planePrevRot = plane.transform.rotation.eulerAngles;
		foreach (Terrain terrain in Terrain.activeTerrains)
		{
			terrain.detailObjectDistance = 500f;
			terrain.detailObjectDensity = 0.03f;
			terrain.treeBillboardDistance = 1000f;
			terrain.treeDistance = 3000f;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// When no terrain name matches, GetClosestCurrentTerrain returns null and the exception
		// handler falls back to a floor of 5.
		try
		{
			float groundHeight = GetClosestCurrentTerrain(transform.position).SampleHeight(transform.position);
			minHeight = groundHeight + 5;
		}
		catch (System.NullReferenceException)
		{
			minHeight = 5;
		}

		if (plane != null)
		{
			if (isCrashed)
			{
				Vector3 posToSet = plane.transform.position - planeDifference;
				if(posToSet.y < minHeight)
				{
					posToSet.y = minHeight;
				}
				transform.position = posToSet;
				transform.LookAt(plane.transform, Vector3.up);
			}
			else
			{
				Vector3 posToSet = plane.transform.position + plane.transform.right * planeDistance.x +
					plane.transform.up * planeDistance.y + plane.transform.forward * planeDistance.z;
				if (posToSet.y < minHeight)
				{
					posToSet.y = minHeight;
				}
				transform.position = posToSet;
				transform.LookAt(plane.transform, Vector3.up);
				// This is saved on every non-crashed frame so that the crashed branch can keep the
				// last world-space difference.
				planeDifference = plane.transform.position - transform.position;
			}
			planePrevRot = plane.transform.rotation.eulerAngles;
		}
	}

	public void ResetClicked()
	{
		isCrashed = false;
		planeController.Respawn();
		// The camera is placed at the offset along world axes; the next Update re-applies the
		// offset along the plane's axes.
		transform.position = plane.transform.position + planeDistance;
	}

	public Terrain GetClosestCurrentTerrain(Vector3 playerPos)
	{
		Terrain[] terrains = Terrain.activeTerrains;
		// With a single active terrain, it is returned without any position check.
		if(terrains.Length == 1)
		{
			return Terrain.activeTerrain;
		}

		int xPos = 0;
		int zPos = 0;

		// The loops find the lower corner of the 1000-unit tile. For example, x=2500 gives 2000,
		// x=-500 gives -1000 and x=-2500 gives -3000. Mathf.Sign returns 1 for 0, so a coordinate
		// of 0 stays 0.
		if (Mathf.Sign(playerPos.x) == 1)
		{
			for (int i = 0; i < playerPos.x; i += 1000)
			{
				xPos = i;
			}
		}
		else if (Mathf.Sign(playerPos.x) == -1)
		{
			for (int i = 0; i > playerPos.x; i -= 1000)
			{
				xPos = i - 1000;
			}
		}
		
		if (Mathf.Sign(playerPos.z) == 1)
		{
			for (int i = 0; i < playerPos.z; i += 1000)
			{
				zPos = i;
			}
		}
		else if (Mathf.Sign(playerPos.z) == -1)
		{
			for (int i = 0; i > playerPos.z; i -= 1000)
			{
				zPos = i - 1000;
			}
		}

		Vector3 terrainVector = new Vector3(xPos, 0, zPos);
		// The name follows Vector3's one-decimal formatting, as in "Terrain_(2000.0, 0.0,
		// -1000.0)". The origin tile is named plain "Terrain". If no name matches, the method
		// returns null.
		string terrainString = string.Format("Terrain_{0}", terrainVector);
		if(terrainString == "Terrain_(0.0, 0.0, 0.0)")
		{
			terrainString = "Terrain";
		}
		foreach (Terrain terrain in terrains)
		{
			if(terrain.transform.name == terrainString)
			{
				return terrain;
			}
		}

		return null;
	}
}
