/*
 * A streetlamp with three map images (top, low and corona) plus a hit flash. It fades them out one
 * after another while broken and back in while working. Start clones the map templates and the
 * corona prefab and finds the HitSprite inside the corona. Hit, Break and Repair, called by
 * revolutionary and police units, only set the flag, the flash alpha, the parent holder and the
 * corona sprite; Update does the fading at worldManager's rates.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StreetlightScript : MonoBehaviour
{
    public GameObject mapTop;
    public GameObject mapLow;
    public GameObject coronaPrefab;
    public Transform coronaHolder;

    private Image hitSprite;

    private Image corona;
    private Image top;
    private Image low;

    public WorldManager worldManager;

    public bool broken;
    public bool breakTest;

    // Start is called before the first frame update
    void Start()
    {
        //Map
        if (!mapLow.activeSelf)
            mapLow.SetActive(true);
        // Templates are activated first so the clones are active; true keeps each clone's world
        // position under this lamp.
        GameObject gLow = Instantiate(mapLow, transform, true);
        low = gLow.GetComponent<Image>();

        if (!mapTop.activeSelf)
            mapTop.SetActive(true);
        GameObject gTop = Instantiate(mapTop, transform, true);
        top = gTop.GetComponent<Image>();

        // The corona is created under the lamp, then moved to coronaHolder keeping its world
        // position, so it leaves the lamp's hierarchy.
        GameObject c = Instantiate(coronaPrefab, transform, false);
        c.transform.SetParent(coronaHolder, true);
        corona = c.GetComponent<Image>();

        // The flash is found by name inside the corona clone, so the prefab must hold a child
        // called HitSprite with an Image.
        hitSprite = c.transform.Find("HitSprite").GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        // With breakTest set, pressing B breaks the lamp, which shows the broken fade.
        if (breakTest)
        {
            if (Input.GetKeyDown("b"))
                Break();
        }

        // Broken: top fades first, low only once top reaches 0, and corona only once low does,
        // each at its own rate.
        if (broken)
        {
            if (top.color.a > 0)
            {
                float a = top.color.a - worldManager.topRate * Time.deltaTime;
                Color c = top.color;
                c.a = a;
                top.color = c;
            }
            else
            {
                if (low.color.a > 0)
                {
                    float a = low.color.a - worldManager.lowRate * Time.deltaTime;
                    Color c = low.color;
                    c.a = a;
                    low.color = c;
                }
                else
                {
                    if (corona.color.a > 0)
                    {
                        float a = corona.color.a - worldManager.coronaRate * Time.deltaTime;
                        Color c = corona.color;
                        c.a = a;
                        corona.color = c;
                    }
                }
            }
        }
        else
        {
            // Working: the flash fades out while all three images fade back in together at
            // fadeInRate.
            if(hitSprite.color.a > 0)
            {
                float a = hitSprite.color.a - worldManager.hitFadeRate * Time.deltaTime;
                Color c = hitSprite.color;
                c.a = a;
                hitSprite.color = c;
            }

            if (top.color.a < 1)
            {
                float a = top.color.a + worldManager.fadeInRate * Time.deltaTime;
                Color c = top.color;
                c.a = a;
                top.color = c;
            }

            if(low.color.a < 1)
            {
                float a = low.color.a + worldManager.fadeInRate * Time.deltaTime;
                Color c = low.color;
                c.a = a;
                low.color = c;
            }

            if (corona.color.a < 1)
            {
                float a = corona.color.a + worldManager.fadeInRate * Time.deltaTime;
                Color c = corona.color;
                c.a = a;
                corona.color = c;
            }
        }
    }

    /// <summary>
    /// Sets the flash to full alpha; Update fades it out while the lamp is working.
    /// </summary>
    public void Hit()
    {
        Color c = hitSprite.color;
        c.a = 1;
        hitSprite.color = c;
    }

    /// <summary>
    /// Clears the flash, moves the lamp under brokenStreetlightHolder keeping its world position,
    /// and swaps in the broken corona sprite. Update then runs the fade-out.
    /// </summary>
    public void Break()
    {
        broken = true;
        Color c = hitSprite.color;
        c.a = 0;
        hitSprite.color = c;
        transform.SetParent(worldManager.brokenStreetlightHolder, true);

        corona.sprite = worldManager.brokenLampSprite;
    }

    public void Repair()
    {
        broken = false;
        Color c = hitSprite.color;
        c.a = 0;
        hitSprite.color = c;
        // Moves the lamp back under workingStreetlightHolder keeping its world position.
        transform.SetParent(worldManager.workingStreetlightHolder, true);

        corona.sprite = worldManager.normalLampSprite;
    }

    /// <summary>
    /// Repairs only when tech is within 0.1 units of streetlight.
    /// </summary>
    public void TechnicianCheck(Transform streetlight, Transform tech)
    {
        float d = Vector3.Distance(tech.position, streetlight.position);
        if (d < 0.1f)
            Repair();
    }
}
