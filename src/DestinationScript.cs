using UnityEngine;

[System.Serializable]
public class DestinationScript : MonoBehaviour
{
    /// <summary>
    /// Other scripts read this transform's position rather than the object's own; it must be
    /// assigned in the inspector.
    /// </summary>
    public Transform worldSpace;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
