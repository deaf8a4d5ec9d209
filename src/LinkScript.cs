using UnityEngine;

[System.Serializable]
public class LinkScript : MonoBehaviour
{
    /// <summary>
    /// Visibility and targeting code reaches the lamp's state through this reference, so every
    /// listed streetlight needs it set.
    /// </summary>
    public StreetlightScript link;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
