/*
 * Wraps the Google Play Games plugin behind a scene-persistent singleton. Init must run first: it
 * configures and activates PlayGamesPlatform so that Social.Active becomes that platform.
 * LoginGPGS then authenticates the local user, and its callback records the outcome in bLogin,
 * which LogoutGPGS clears. The remaining methods forward score, leaderboard and achievement calls
 * to Social or PlayGamesPlatform.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Zentabex
{
    public class GPGSManager : MonoBehaviour
    {        
        private static GPGSManager _instance;

        #region singleton
        /// <summary>
        /// Lazily finds the instance in the loaded scenes, so some GPGSManager must already exist
        /// there; if the search returns null, reading _instance.gameObject throws.
        /// </summary>
        public static GPGSManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GPGSManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }
        #endregion
        
        public bool bLogin{get;set;}

        /// <summary>
        /// The first instance survives scene loads. Any later copy, for example one created when a
        /// scene holding the manager reloads, destroys itself so only one stays.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        //Google Play Game Service
        public void Init()
        {
            Debug.Log("GPGS Manager Init");

            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;            
            PlayGamesPlatform.Activate();
        }

        public void LoginGPGS()
        {
            // Skips authentication when a user is already signed in, so repeated calls start no
            // new prompt.
            if (!Social.localUser.authenticated)
            {
                // The result goes to LoginCallBackGPGS, which records it in bLogin.
                Social.localUser.Authenticate((bool success) =>
                {
                    LoginCallBackGPGS(success);
                });
            }
        }

        public void LoginCallBackGPGS(bool result){
            Debug.Log("GPGSManager.LoginCallBackGPGS()");

            if(result){
                Debug.Log("login success");
            }
            
            bLogin = result;
        }

        public void LogoutGPGS()
        {
            Debug.Log("GPGSManager.LogoutGPGS()");

            // The cast needs Social.Active to be the PlayGamesPlatform that Init activated;
            // otherwise it throws InvalidCastException.
            if (Social.localUser.authenticated)
            {
                ((PlayGamesPlatform)Social.Active).SignOut();
                bLogin = false;
            }
        }        

        /// <summary>
        /// The same id serves both score reporting and showing the leaderboard.
        /// </summary>
        readonly string leaderBoardId_Aos = "YOUR_LEADERBOARD_ID";

        public void AddScoreToLeaderBoard(int value)
        {
            Debug.Log("GPGSManager.AddScoreToLeaderBoard()");
            // The success flag passed to the callback is not read.
            Social.ReportScore(value, leaderBoardId_Aos, (bool success) =>
            {
            });
        }

        public void ShowLeaderBoard()
        {
            Debug.Log("GPGSManager.ShowLeaderBoard()");
            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderBoardId_Aos);
        }

        public void ShowAchievement()
        {
            Debug.Log("GPGSManager.ShowAchievement()");
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }

        public void Achievement(string achievementId, float progress)
        {
            Debug.Log("GPGSManager.Achievement()");
            // Progress goes straight to Social.ReportProgress, and the callback's result is not
            // read.
            Social.ReportProgress(achievementId, progress, (bool success) => { });
        }
    }
}
