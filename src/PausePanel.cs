/*
 * Resumes play when the pause panel's fade-out finishes, by restoring normal time scale and
 * clearing the PlayManager's pause flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class PausePanel : MonoBehaviour
{
    private PlayManager _pm = null;
    /// <summary>
    /// The PlayManager is looked up by tag on first use and cached after that.
    /// </summary>
    private PlayManager pm
    {
        get
        {
            if (_pm == null)
            {
                _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
            }

            return _pm;
        }
    }

    public void OnPausePanelFadeOut()
    {
        Time.timeScale = 1;
        pm.isGamePlaying = true;
        pm.isPaused = false;
    }
}
