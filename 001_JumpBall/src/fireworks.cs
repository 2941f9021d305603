/*
 * Plays fireworks on every client. SendFireworks sends a Photon RPC named PlayFireworks to all
 * targets. PlayFireworks spawns the prefab under the map's misc root, shrinks it, records its
 * particle system and places it.
 */
using UnityEngine;
using System.Collections.Generic;

public class fireworks : MonoBehaviour
{
	private static fireworks instance = null;
	public GameObject fireworksPrefab;
	private List<ParticleSystem> fireworksAvaiable;

    public static fireworks Instance{
		get{
			return instance;
		}
	}

	void Awake ()
	{
		instance = this; 
		fireworksAvaiable = new List<ParticleSystem> ();

	}

	void Start ()
	{
		
	}

	void Update ()
	{

	}

	public void SendFireworks()
	{
		GameController.Instance.photonView.RPC ("PlayFireworks", PhotonTargets.All);
	}


	public void PlayFireworks()
	{
		GameObject newfireWorks = (GameObject)Instantiate (fireworksPrefab, GameController.Instance.RootPlaneMisc.transform);

		changeGravity (newfireWorks, 0.3f);
		ParticleSystem newfireWorksPS = newfireWorks.GetComponent<ParticleSystem> ();

        fireworksAvaiable.Add (newfireWorksPS);
        updateFireworkPosition (newfireWorksPS);
	}

	private void changeGravity(GameObject fireworkObj, float scaleRate){
		fireworkObj.transform.localScale = new Vector3(scaleRate, scaleRate, scaleRate);
		// Scaling the transform leaves gravity unchanged, so every particle system, inactive
		// children included, has its gravity modifier multiplied by the same rate: 1.0 becomes
		// 0.3.
		ParticleSystem[] pss = fireworkObj.GetComponentsInChildren<ParticleSystem> (true);
		for (int i = 0; i < pss.Length; i++) {
			pss[i].gravityModifier = pss[i].gravityModifier * scaleRate;
		}
	}

	private void updateFireworkPosition(ParticleSystem fireworkParticleSystem){
		Vector3 camTransform = Camera.main.ScreenToWorldPoint (new Vector3(0,0,0));
		Vector2 mapSize = GameController.Instance.MapController.MapSize;
		// Sets local position: x from the world point at the screen's bottom-left corner, z at
		// half the map height.
		fireworkParticleSystem.transform.localPosition = new Vector3(camTransform.x, -0.5f, mapSize.y / 2);
	}
}
