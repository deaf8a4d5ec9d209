/*
 * Runs one round of the game. It gathers the streetlights, ends the round once every one of them
 * reports broken, and shows how long the player lasted. On a timer it turns on preset spawn
 * objects up to a cap, and fixed difficulty steps raise the pace. A left or right click raycasts
 * into the scene and places a GUI marker and a world destination for the policeman or the
 * technician, replacing that unit's previous pair. When spawnStreetlightTool is set, a left click
 * places a streetlight prefab instead. All timers count down by Time.deltaTime in Update, so the
 * intervals are in seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldManager : MonoBehaviour {

	public float difficultyInterval;
	public float difficultyIncrease;
	/// <summary>
	/// Counts down from difficultyInterval; each time it reaches zero, level rises by one.
	/// </summary>
	float difficultyTimer;
	bool changeType;
	public float spawnCreationTimer;
	/// <summary>
	/// Seconds left until the next CreateNewSpawn attempt.
	/// </summary>
	float fSpawnTimer;
	public float revSpawnTimer;
	public float revEvaluateTimer;
	public int hitCount;
	public float cooldownTimer;
	public float slowSpeed;
	public float wanderSpeed;
	public float coronaRate;
	public float topRate;
	public float lowRate;
	public float revRate;
	public float hitFadeRate;
	public float fadeInRate;
	public Sprite brokenLampSprite, normalLampSprite;
	public GameObject noDetail, lowDetail;
    public List<Transform> streetlights;
    public GameObject streetlightPositionHolder;
    public Transform brokenStreetlightHolder, workingStreetlightHolder;
    public bool spawnStreetlightTool;
    public GameObject streetlightSpawnPrefab;
    public GameObject policeDestination;
    public Transform policeDestinationParent;
    public GameObject policeDestinationWorldSpace;
    public PoliceScript policeman;
    public GameObject technicianDestination;
    public PoliceScript technician;
    public Transform destinationHolder;
    int level;
    /// <summary>
    /// Each unit's current marker and world destination are kept here so the next click can destroy
    /// them.
    /// </summary>
    GameObject instantiatedPoliceDestination, instantiatedPoliceDestinationInWorld, instantiatedTechnicianDestination, instantiatedTechnicianDestinationInWorld;
    public List<GameObject> revSpawns;
    /// <summary>
    /// Number of active spawns, including the one turned on in Start.
    /// </summary>
    public int spawnCount;
    public int spawnMax;
	public float highscoreTimer;
	public bool hasFinished;
	public GameObject finishObject;
	public Text finishText;

	// Use this for initialization
	public virtual void Start () {

		noDetail.SetActive (true);
		lowDetail.SetActive (true);

        // Every collider on the holder or its children becomes a streetlight. Update reads
        // LinkScript from each of them, so each one needs that component.
        Collider[] lights = streetlightPositionHolder.GetComponentsInChildren<Collider>();
        foreach (Collider light in lights)
        {
            streetlights.Add(light.transform);
        }
        // One random spawn starts active; the increment below counts it.
        revSpawns[Random.Range(0, revSpawns.Count)].SetActive(true);
       fSpawnTimer = spawnCreationTimer;
       spawnCount++;
       difficultyTimer = difficultyInterval;
       // This line always sets spawnMax to 3, so any inspector value is replaced.
       spawnMax = 3;
	}

	// Update is called once per frame
	public virtual void Update ()
	{
        int totalBroken = 0;
        foreach (Transform streetlight in streetlights)
        {
            if (streetlight.gameObject.GetComponent<LinkScript>().link.broken)
            {
                totalBroken++;
            }
        }
        // An empty streetlight list also ends the round, because 0 >= 0.
        if (totalBroken >= streetlights.Count)
        {
            hasFinished = true;
            LoadFinish();
        }

		if(!hasFinished)
		{
			// The timer stops once the round has finished. LoadFinish runs again on each later
			// frame but keeps showing the same time.
			highscoreTimer += Time.deltaTime;
		}

        if (fSpawnTimer > 0)
        {
            fSpawnTimer -= Time.deltaTime;
        }
        else
        {
            // CreateNewSpawn resets fSpawnTimer, so only one attempt is made per interval.
            CreateNewSpawn();
        }

        if (difficultyTimer > 0)
        {
            difficultyTimer -= Time.deltaTime;
        }
        else
        {
            difficultyTimer = difficultyInterval;
            level++;
            // The steps alternate between spawning faster and raising the cap. For example, level
            // 1 spawns every 10 s, level 3 allows 4 spawns, and level 6 spawns every 7 s. Beyond
            // level 6, level keeps rising but nothing else changes.
            if (level == 1)
            {
                spawnCreationTimer = 10;
            }

            if (level == 2)
            {
                spawnCreationTimer = 9;
            }

            if (level == 3)
            {
                spawnMax = 4;

            }

            if (level == 4)
            {
                spawnCreationTimer = 8;
            }

            if (level == 5)
            {
                spawnMax = 5;
            }

            if (level == 6)
            {
                spawnCreationTimer = 7;
            }
        }

        if(!hasFinished)
        {
			if (spawnStreetlightTool)
			{
				RaycastHit hit;
				if (Input.GetMouseButtonDown (0)) {
					// The ray only reaches 100 units.
					if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 100)) {
						Instantiate (streetlightSpawnPrefab, hit.point, transform.rotation);
					}
				}
			} 

			else
			{
				RaycastHit hit;
				if (Input.GetMouseButtonDown (0)) {
					if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 100)) {
						// Clicks that land on layer 8 are ignored.
						if (hit.collider.gameObject.layer != 8) {
							// The marker must be created first. Its setup destroys the previous
							// marker and world destination, and that has to happen before the new
							// destination below exists, or the new one would be removed too.
							GameObject marker = SetPoliceDestinationGUI (hit.point);
							GameObject destination = Instantiate (policeDestination, hit.point, transform.rotation);
							marker.GetComponent<DestinationScript> ().worldSpace = destination.transform;

							destination.transform.SetParent (destinationHolder, true);
							instantiatedPoliceDestinationInWorld = destination;
							policeman.NewDestination (destination.transform);
						}
					}
				}

				if (Input.GetMouseButtonDown (1)) {
					if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 100)) {
						if (hit.collider.gameObject.layer != 8) {
							GameObject marker = SetTechnicianDestinationGUI (hit.point);
							GameObject destination = Instantiate (technicianDestination, hit.point, transform.rotation);
							marker.GetComponent<DestinationScript> ().worldSpace = destination.transform;
							destination.transform.SetParent (destinationHolder, true);
							instantiatedTechnicianDestinationInWorld = destination;
							technician.NewDestination (destination.transform);
						}
					}

				}
			}

        }
        
	}

    /// <summary>
    /// Resets the timer even when the cap is reached. If the random slot is already active, nothing
    /// spawns this interval.
    /// </summary>
    public virtual void CreateNewSpawn()
    {
        fSpawnTimer = spawnCreationTimer;
        if (spawnCount < spawnMax)
        {
            int slot = Random.Range(0, revSpawns.Count);
            if (!revSpawns[slot].activeSelf)
            {
                revSpawns[slot].SetActive(true);
                spawnCount++;
            }
        }
    }

    public virtual GameObject SetPoliceDestinationGUI(Vector3 location)
    {
        DestroyPoliceGUI();
        GameObject d = Instantiate(policeDestination, location, transform.rotation, policeDestinationParent);

        // Zeroes only the x component of the marker's local rotation quaternion.
        Quaternion toChange = d.transform.localRotation;
        toChange.x = 0;
        d.transform.localRotation = toChange;

        instantiatedPoliceDestination = d;

        return d;
    }

    public virtual GameObject SetTechnicianDestinationGUI(Vector3 location)
    {
        DestroyTechGUI();
        GameObject d = Instantiate(technicianDestination, location, transform.rotation, policeDestinationParent);

        Quaternion toChange = d.transform.localRotation;
        toChange.x = 0;
        d.transform.localRotation = toChange;

        instantiatedTechnicianDestination = d;

        return d;
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    public virtual void DestroyPoliceGUI()
    {
        if(instantiatedPoliceDestination != null)
        {
            Destroy(instantiatedPoliceDestination);
        }

        if(instantiatedPoliceDestinationInWorld != null)
        {
            Destroy(instantiatedPoliceDestinationInWorld);
        }
    }

    public virtual void DestroyTechGUI()
    {
        if(instantiatedTechnicianDestination != null)
        {
            Destroy(instantiatedTechnicianDestination);
        }

        if(instantiatedTechnicianDestinationInWorld != null)
        {
            Destroy(instantiatedTechnicianDestinationInWorld);
        }
    }

	public virtual void LoadFinish()
	{
		finishObject.SetActive(true);
        // For example, 125.7 s gives minutes = 2 and seconds = 5, which prints as "2:05".
        int minutes = Mathf.FloorToInt(highscoreTimer / 60.0f);
        int seconds = Mathf.FloorToInt(highscoreTimer - minutes * 60);
        string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
        finishText.text = "You maintained order for " + niceTime;
        
    }

    public virtual void Restart()
    {
        // Loads the scene at build index 1.
        Application.LoadLevel(1);
    }

} // WorldManager
