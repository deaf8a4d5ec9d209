/*
 * Drives a police or technician unit on a NavMesh through a cycle: it travels to a target set by
 * NewDestination, wanders near it for a while, goes to the nearest open hideout (police) or broken
 * lamp (technician) if one lies close enough, acts on it, and returns home. Update moves through
 * this cycle using four bool flags. It starts the CheckDistToSpawn coroutine once a destination is
 * reached, and calls DestroyClosestSpawn or RepairStreetlight once the hideout or lamp is reached.
 * The sprite fades in near any working lamp and out elsewhere, at worldManager's revRate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public class PoliceScript : MonoBehaviour
{
    public Transform target;
    public WorldManager worldManager;
    public Transform home;

    private NavMeshAgent agent;
    /// <summary>
    /// Agent speed read in Start. It is restored after wandering at the slower wanderSpeed, and on
    /// each NewDestination.
    /// </summary>
    private float startSpeed;

    /// <summary>
    /// These four flags hold the unit's state. Update reads them to choose the next step, and
    /// NewDestination clears them all.
    /// </summary>
    public bool atDestination;
    public bool wandering;
    public bool approachingSpawn;
    public bool headingHome;

    private SpriteRenderer rend;
    private bool visible;

    /// <summary>
    /// Chooses between closing hideouts and repairing broken lamps, in Update, in CheckDistToSpawn
    /// and in which GUI gets removed.
    /// </summary>
    public bool technician;

    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        startSpeed = agent.speed;
        rend = GetComponentInChildren<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!atDestination)
        {
            if (target != null)
            {
                float dist = Vector3.Distance(transform.position, target.position);
                // Arrival counts within 0.1 units, or within 0.8 units once the agent has almost
                // stopped (speed below 0.1, whose square is 0.01), so a unit that halts short of
                // its target still arrives.
                if (dist < .1f)
                    atDestination = true;
                else if (dist < .8f)
                {
                    if (agent.velocity.sqrMagnitude < .01f)
                        atDestination = true;
                }
            }
        }
        else
        {
            if (!approachingSpawn)
            {
                // CheckDistToSpawn sets wandering before its first yield, so only one coroutine
                // starts. Once headingHome is set, arriving home triggers nothing until
                // NewDestination.
                if (!wandering && !headingHome)
                    StartCoroutine(CheckDistToSpawn());
            }
            else
            {
                // Reached after the coroutine set approachingSpawn and the unit then arrived at
                // that hideout or lamp. Both actions call ReturnHome, which sets headingHome, so
                // each runs once per trip.
                if (!headingHome)
                {
                    if (!technician)
                        DestroyClosestSpawn();
                    else
                        RepairStreetlight();
                }
            }
        }

        //Visibility
        if (!worldManager.hasFinished)
            CheckVisibility();
        else
            visible = false;

        // Alpha moves by revRate per second toward 0 or 1. For example, revRate 2 at 60 fps
        // changes alpha by about 0.033 per frame, so a full fade takes half a second.
        if (!visible)
        {
            if (rend.color.a > 0)
            {
                float a = rend.color.a - worldManager.revRate * Time.deltaTime;
                Color c = rend.color;
                c.a = a;
                rend.color = c;
            }
        }
        else
        {
            if (rend.color.a < 1)
            {
                float a = rend.color.a + worldManager.revRate * Time.deltaTime;
                Color c = rend.color;
                c.a = a;
                rend.color = c;
            }
        }
    }

    /// <summary>
    /// Visible when within 1 unit of at least one lamp whose link is not broken. The loop does not
    /// stop early, so every lamp is checked.
    /// </summary>
    public void CheckVisibility()
    {
        visible = false;
        for (int i = 0; i < worldManager.streetlights.Count; i++)
        {
            if (!worldManager.streetlights[i].GetComponent<LinkScript>().link.broken)
            {
                float d = Vector3.Distance(transform.position, worldManager.streetlights[i].position);
                if (d < 1)
                {
                    visible = true;
                }
            }
        }
    }

    /// <summary>
    /// Sends the unit to t and resets every state flag and the speed, so Update starts the cycle
    /// again from travel.
    /// </summary>
    public void NewDestination(Transform t)
    {
        target = t;
        agent.SetDestination(target.position);
        atDestination = false;
        wandering = false;
        agent.speed = startSpeed;
        approachingSpawn = false;
        headingHome = false;

        // Ends any running CheckDistToSpawn wander, so a new order overrides the unit's cycle at
        // any point.
        StopAllCoroutines();
    }

    /// <summary>
    /// Closes the hideout only if it is the one committed to and still open, so a unit arriving
    /// after another closed it closes nothing else and spawnCount does not drop again.
    /// </summary>
    public void DestroyClosestSpawn()
    {
        // With no active hideout, closest stays 0 and index 0 is then inactive, so the check below
        // closes nothing. A hideout 10000 or more units away is never picked.
        float closestDist = 10000;        
        int closest = 0;
        for (int i = 0; i < worldManager.revSpawns.Count; i++)
        {
            if (worldManager.revSpawns[i].activeSelf)
            {
                float dist = Vector3.Distance(transform.position, worldManager.revSpawns[i].GetComponent<RevolutionarySpawn>().worldSpace.position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = i;
                }
            }
        }

        if (worldManager.revSpawns[closest].activeSelf && worldManager.revSpawns[closest].GetComponent<RevolutionarySpawn>().worldSpace == target)
        {
            worldManager.revSpawns[closest].SetActive(false);
            worldManager.spawnCount--;
        }
        // The unit goes home and its police GUI is removed whether or not a hideout was closed.
        ReturnHome();
        worldManager.DestroyPoliceGUI();
    }

    /// <summary>
    /// Repairs the lamp only if it is the one committed to and still broken, so a unit arriving
    /// after another repaired it repairs no other lamp.
    /// </summary>
    public void RepairStreetlight()
    {
        // With no broken lamp, closest stays 0 and lamp 0 is working, so nothing is repaired.
        float closestDist = 10000;
        int closest = 0;
        for (int i = 0; i < worldManager.streetlights.Count; i++)
        {
            if (worldManager.streetlights[i].GetComponent<LinkScript>().link.broken)
            {
                float dist = Vector3.Distance(transform.position, worldManager.streetlights[i].position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = i;
                }
            }
        }

        if (worldManager.streetlights[closest] == target && worldManager.streetlights[closest].GetComponent<LinkScript>().link.broken)
            worldManager.streetlights[closest].GetComponent<LinkScript>().link.Repair();
        ReturnHome();
        worldManager.DestroyTechGUI();
    }

    /// <summary>
    /// Picks the nearest open hideout or broken lamp, then wanders in short random hops, widening
    /// searchRadius by 0.25 every 2 seconds until it reaches that distance or 2.5. Example: dist
    /// 1.0 gives three hops (radius 0.5, 0.75, 1.0) over six seconds. With nothing found, dist
    /// stays 10000 and nine hops run over eighteen seconds before the unit goes home.
    /// </summary>
    public IEnumerator CheckDistToSpawn()
    {
        //Go to closest spawn
        float dist = 10000;
        int closest = 0;
        if (!technician)
        {
            for (int i = 0; i < worldManager.revSpawns.Count; i++)
            {
                if (worldManager.revSpawns[i].activeSelf)
                {
                    float d = Vector3.Distance(transform.position, worldManager.revSpawns[i].GetComponent<RevolutionarySpawn>().worldSpace.position);
                    if (d < dist)
                    {
                        dist = d;
                        closest = i;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < worldManager.streetlights.Count; i++)
            {
                if (worldManager.streetlights[i].GetComponent<LinkScript>().link.broken)
                {
                    float d = Vector3.Distance(transform.position, worldManager.streetlights[i].position);
                    if (d < dist)
                    {
                        dist = d;
                        closest = i;
                    }
                }
            }
        }

        // Set before the first yield, so Update does not start this coroutine again on the next
        // frame.
        wandering = true;
        agent.speed = worldManager.wanderSpeed;
        float searchRadius = .25f;
        while (searchRadius < dist && searchRadius < 2.5f)
        {
            searchRadius += .25f;

            // Each hop picks a point up to 0.5 units away on x and z from the current position.
            float minMax = .5f;
            Vector3 newDest = transform.position;
            newDest.x += Random.Range(-minMax, minMax);
            newDest.z += Random.Range(-minMax, minMax);
            agent.SetDestination(newDest);
            yield return new WaitForSeconds(2);
        }

        agent.speed = startSpeed;
        atDestination = false;
        wandering = false;

        // Only a target closer than 2.5 is approached; the search loop has already used its time
        // either way.
        if (dist < 2.5f)
        {
            if (!technician)
                target = worldManager.revSpawns[closest].GetComponent<RevolutionarySpawn>().worldSpace;
            else
                target = worldManager.streetlights[closest].transform;

            agent.SetDestination(target.position);

            // With atDestination cleared, Update waits for arrival and then acts through the
            // approachingSpawn branch.
            approachingSpawn = true;
        }
        else
        {
            ReturnHome();
            if (technician)
                worldManager.DestroyTechGUI();
            else
                worldManager.DestroyPoliceGUI();
        }
    }

    /// <summary>
    /// approachingSpawn is left as it is. With headingHome set, arriving home leaves the unit idle
    /// until NewDestination.
    /// </summary>
    public void ReturnHome()
    {
        atDestination = false;
        target = home;
        headingHome = true;
        agent.SetDestination(home.position);
    }
}
