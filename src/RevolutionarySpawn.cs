/*
 * A hideout, shown as a UI Image, that spawns one revolutionary at once and another every
 * revSpawnTimer seconds at the worldSpace position, handing each unit the shared worldManager. It
 * fades in at revRate while a working lamp lies within 90.51 units of its own position, and fades
 * out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RevolutionarySpawn : MonoBehaviour
{
    public GameObject revolutionaryPrefab;

    /// <summary>
    /// Counts down in Update. SpawnRevolutionary refills it, so spawns follow revSpawnTimer.
    /// </summary>
    private float spawnTimer;
    public WorldManager worldManager;

    public Transform worldSpace;

    private bool visible;
    private Image rend;

    // Start is called before the first frame update
    void Start()
    {
        SpawnRevolutionary();

        rend = GetComponent<Image>();

        CheckVisibility();
        // Starts hidden when no working lamp is near, so it does not fade out from full alpha.
        if (!visible)
        {
            Color c = rend.color;
            c.a = 0;
            rend.color = c;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (spawnTimer > 0)
            spawnTimer -= Time.deltaTime;
        else
            SpawnRevolutionary();

        // Checked every frame, so the hideout reacts as soon as a nearby lamp breaks or is
        // repaired.
        CheckVisibility();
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

    public void CheckVisibility()
    {
        visible = false;
        for (int i = 0; i < worldManager.streetlights.Count; i++)
        {
            if (!worldManager.streetlights[i].GetComponent<LinkScript>().link.broken)
            {
                float d = Vector3.Distance(transform.position, worldManager.streetlights[i].position);
                if (d < 90.51f)
                {
                    visible = true;
                }
            }
        }
    }

    public void SpawnRevolutionary()
    {
        // Refilled before instantiating, so Update waits a full revSpawnTimer before the next
        // spawn.
        spawnTimer = worldManager.revSpawnTimer;
        GameObject g = Instantiate(revolutionaryPrefab, worldSpace.position, transform.rotation);
        // Assigned before the new unit's Start runs, which reads worldManager.
        g.GetComponent<RevolutionaryScript>().worldManager = worldManager;
    }
}
