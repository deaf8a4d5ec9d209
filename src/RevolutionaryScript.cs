/*
 * Moves a revolutionary unit on a NavMesh to the nearest working lamp and strikes it when within
 * 0.42 units. After enough strikes it breaks the lamp, then fades out and destroys itself.
 * SetTarget picks the lamp, HitStreetlamp counts strikes and calls the lamp's Hit or Break, and
 * Update runs targeting, the re-evaluation timer, the strike cooldown and fading each frame.
 * worldManager must be set before Start, as RevolutionarySpawn does right after Instantiate.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

[System.Serializable]
public class RevolutionaryScript : MonoBehaviour
{
    public WorldManager worldManager;
    public Transform target;

    private NavMeshAgent agent;

    /// <summary>
    /// False until the first SetTarget, which Update calls on the first frame.
    /// </summary>
    private bool hasStarted;
    private bool visible;
    private SpriteRenderer rend;

    /// <summary>
    /// Strikes on the current lamp. It resets when the lamp breaks or is found already broken.
    /// </summary>
    private int hitCount;
    private float cooldownTimer;
    private float startSpeed;

    /// <summary>
    /// Once set, the unit stops striking and only fades out before being destroyed.
    /// </summary>
    private bool destroying;

    private float evaluateTimer;

    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        rend = GetComponentInChildren<SpriteRenderer>();
        startSpeed = agent.speed;      

        CheckVisibility();
        // A unit spawned away from working lamps starts fully transparent instead of fading out
        // from full alpha.
        if (!visible)
        {
            Color c = rend.color;
            c.a = 0;
            rend.color = c;
        }

        evaluateTimer = worldManager.revEvaluateTimer;
    }

    // Update is called once per frame
    void Update()
    {
        //Set Target
        if (!hasStarted)
            SetTarget();

        //Target has been destroyed
        // Every revEvaluateTimer seconds a unit whose lamp was broken by others picks the nearest
        // working lamp instead.
        if(evaluateTimer <= 0)
        {
            //Re-evaluate
            if (target.GetComponent<LinkScript>().link.broken)
                SetTarget();

            // The timer restarts whether or not a new target was picked.
            evaluateTimer = worldManager.revEvaluateTimer;
        }
        else
            evaluateTimer -= Time.deltaTime;

        //Hit streetlamp
        if (!destroying)
        {
            // After each strike the unit waits cooldownTimer seconds before it can strike again.
            if (cooldownTimer > 0)
                cooldownTimer -= Time.deltaTime;
            else
            {
                float dist = Vector3.Distance(target.position, transform.position);
                if (dist < 0.42f)
                    HitStreetlamp();
            }
        }

        //Visibility
        if (!worldManager.hasFinished)
            CheckVisibility();
        else
            visible = false;

        if (!destroying)
        {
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
        else
        {
            // While destroying, visibility is ignored: alpha only falls, and the unit is destroyed
            // once it reaches 0.
            if (rend.color.a > 0)
            {
                float a = rend.color.a - worldManager.revRate * Time.deltaTime;
                Color c = rend.color;
                c.a = a;
                rend.color = c;
            }
            else
                Destroy(this.gameObject);
        }
    }

    public void CheckVisibility()
    {
        visible = false;
        for(int i = 0; i < worldManager.streetlights.Count; i++)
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
    /// Example with worldManager.hitCount 3: strikes one and two flash the lamp through Hit, and
    /// the third calls Break. If the target is already broken, the count and speed reset and a new
    /// lamp is chosen.
    /// </summary>
    public void HitStreetlamp()
    {
        if (!target.gameObject.GetComponent<LinkScript>().link.broken)
        {
            // The unit slows once it starts striking. It keeps that speed until it retargets, or
            // stops at 0 when it breaks the lamp.
            agent.speed = worldManager.slowSpeed;

            hitCount++;
            if (hitCount < worldManager.hitCount)
            {
                target.gameObject.GetComponent<LinkScript>().link.Hit();
                cooldownTimer = worldManager.cooldownTimer;
            }
            else
            {
                target.gameObject.GetComponent<LinkScript>().link.Break();
                hitCount = 0;

                agent.speed = 0;
                destroying = true;
            }
        }
        else
        {
            hitCount = 0;
            agent.speed = startSpeed;
            SetTarget();
        }
    }

    /// <summary>
    /// Sets hasStarted so Update calls this on its own only once; later calls come from
    /// re-evaluation and HitStreetlamp.
    /// </summary>
    public void SetTarget()
    {
        hasStarted = true;

        // The nearest working lamp wins.
        float dist = 1000000;
        int closest = 0;

        for (int i = 0; i < worldManager.streetlights.Count; i++)
        {
            if (!worldManager.streetlights[i].GetComponent<LinkScript>().link.broken)
            {
                float d = Vector3.Distance(transform.position, worldManager.streetlights[i].position);
                if(d < dist)
                {
                    dist = d;
                    closest = i;
                }
            }
        }

        // If every lamp is broken, closest stays 0 and the unit heads for lamp 0.
        target = worldManager.streetlights[closest];
        agent.SetDestination(target.position);
    }
}
