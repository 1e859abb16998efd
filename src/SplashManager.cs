using Zentabex;
using UnityEngine;

public class SplashManager : MonoBehaviour
{
    private void Start()
    {
        InitGameManager();
        // The scene loads on a fixed 2.1 s timer and does not wait for the Init coroutine to
        // finish.
        Invoke("LoadMainScene", 2.1f);
    }

    /// <summary>
    /// GameManager의 Init 함수를 부른다.
    /// </summary>
    public void InitGameManager()
    {
        StartCoroutine(GameManager.Instance.Init());
    }

    /// <summary>
    /// TitleScene을 불러온다.
    /// </summary>
    public void LoadMainScene()
    {
        GameManager.Instance.LoadMainScene();
    }
}
