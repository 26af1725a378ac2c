/*
 * Loads and unloads a scene by name on top of the scenes already open, from UI buttons; the scene
 * found by build index in Start is only logged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AditiveSceneLoading : MonoBehaviour
{
    public int sID;
    public string sName;
    private Scene sceneToLoad;

    private void Start() 
    { 
        sceneToLoad = SceneManager.GetSceneByBuildIndex(sID);

        Debug.Log("Name: " + sceneToLoad.name);
    }

    void LoadScene(Scene scene) 
    {
        SceneManager.LoadScene(sName, LoadSceneMode.Additive);
    }

    void UnLoadSceneOnTop(Scene scene)
    {
        // Unloads only while more than one scene is open, so the last open scene stays.
        if (SceneManager.sceneCount > 1)
        {
            SceneManager.UnloadSceneAsync(sName);
        }
    }

    public void Btn_LoadScene()
    {
        LoadScene(sceneToLoad);
    }

    public void Btn_UnLoadScene() 
    {
        UnLoadSceneOnTop(sceneToLoad);
    }
}
