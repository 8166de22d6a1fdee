/*
 * Makes scene 0 run first. The static flag survives scene loads, so a scene started before scene 0
 * was ever active loads scene 0 instead of running its context.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class SceneLoader : MonoBehaviour
{
    [SerializeField] SceneContext sceneContext;

    static bool loaded;

    protected void Awake()
    {
        if (SceneManager.GetActiveScene().buildIndex == 0)
            loaded = true;

        if (loaded)
            sceneContext.Run();
        else
            SceneManager.LoadScene(0);
    }


}
