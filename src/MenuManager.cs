using UnityEngine;

[System.Serializable]
public class MenuManager : MonoBehaviour
{
    public GameObject[] mainObjects;
    public GameObject[] secondObjects;
    public GameObject game;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Switches the menu from the first step to the second by hiding every main object and showing
    /// every second-step object.
    /// </summary>
    public void AdvanceMenu()
    {
        for(int i = 0; i < mainObjects.Length; i++)
        {
            mainObjects[i].SetActive(false);
        }

        for(int i = 0; i < secondObjects.Length; i++)
        {
            secondObjects[i].SetActive(true);
        }
    }

    public void StartGame()
    {
        // Loads the scene at build index 1, so the game scene must sit at that index in the build
        // settings.
        Application.LoadLevel(1);
    }
}
