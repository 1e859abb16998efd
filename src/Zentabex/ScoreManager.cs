/*
 * Keeps two kinds of player totals. The coin balance and the best score live in the player table
 * of playerdb.db, one row per key, and each method opens and closes its own connection. The
 * current run's score is split by source in scoreData, and its total is mirrored to PlayerPrefs.
 * On creation the first instance loads the stored coin balance into coin. Add and remove then
 * change that cached value and write it back, so the field and the row are meant to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class ScoreManager : MonoBehaviour
    {
        private static ScoreManager _instance;


        [Header("Coin")]
        public int coin = 0;


        [Header("Score")]
        public ScoreStruct scoreData;        
        /// <summary>
        /// PlayerPrefs key under which the current total score is kept.
        /// </summary>
        public string preferenceScore = "score";


        /// <summary>
        /// Lazy lookup; a ScoreManager must already be in the loaded scenes or the
        /// DontDestroyOnLoad call throws.
        /// </summary>
        public static ScoreManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ScoreManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }


        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
                // Only the surviving instance loads the balance; a destroyed duplicate never
                // touches the database.
                Init();
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        private void Init()
        {
            Debug.Log("Score Manager Init");

            //load
            coin = GetCoinBalance();
        }

        public void ResetCoin()
        {
            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            // Assumes a player row with key 'coin' already exists; an update never inserts one.
            // The in-memory coin is reset too, so the next add starts from 0.
            coin = 0;
            string sql = "update player set intValue = 0 where key='coin'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Step();
            qr.Release();

            db.Close();

        }
        /// <summary>
        /// Reads the coin row's intValue after one Step, so the row must exist. Other methods use
        /// the returned value to resync coin.
        /// </summary>
        public int GetCoinBalance()
        {
            int value = 0;

            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            string sql = "select * from player where key='coin'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Step();
            value = qr.GetInteger("intValue");
            qr.Release();

            db.Close();
            return value;
        }

        /// <summary>
        /// Adds to the cached balance and writes it through the bound parameter. The return is read
        /// back from the database, so it shows what was stored. For example, 40 plus 10 writes and
        /// returns 50.
        /// </summary>
        public int AddCoinToBalance(int value)
        {
            coin += value;

            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            string sql = "update player set intValue = ? where key='coin'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Bind(coin);
            qr.Step();
            qr.Release();

            db.Close();

            return GetCoinBalance();
        }

        /// <summary>
        /// Clamps at zero. A balance of 30 minus 50 gives -20, which becomes 0 and is stored as 0.
        /// </summary>
        public void RemoveCoinFromBalance(int value)
        {
            Debug.Log("RemoveCoinFromBalance(" + value +")");
            coin -= value;

            if (coin < 0)
            {
                coin = 0;
            }

            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            string sql = "update player set intValue = ? where key='coin'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Bind(coin);
            qr.Step();
            qr.Release();

            db.Close();
        }

        /// <summary>
        /// Clears every score source and the saved total together, so GetScore returns 0
        /// afterwards.
        /// </summary>
        public void ResetScore()
        {
            scoreData.killScore = 0;
            scoreData.comboScore = 0;
            scoreData.coinScore = 0;
            scoreData.craftScore = 0;
            scoreData.shrineScore = 0;
            scoreData.questScore = 0;            

            PlayerPrefs.SetInt(preferenceScore, 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Reads PlayerPrefs rather than scoreData, so it reports the last saved total.
        /// </summary>
        public int GetScore()
        {
            return PlayerPrefs.GetInt(preferenceScore, 0);
        }

        /// <summary>
        /// Adds value to the one source that matches scoreType. A type with no branch changes
        /// nothing but still saves the total again.
        /// </summary>
        public int AddScore(int value, ScoreType scoreType)
        {
            if(scoreType == ScoreType.kill){
                scoreData.killScore += value;
            } else if(scoreType == ScoreType.combo){
                scoreData.comboScore += value;
            } else if(scoreType == ScoreType.coin){
                scoreData.coinScore += value;
            } else if(scoreType == ScoreType.craft){
                scoreData.craftScore += value;
            } else if(scoreType == ScoreType.shrine){
                scoreData.shrineScore += value;
            } else if(scoreType == ScoreType.quest){
                scoreData.questScore += value;            
            }

            // Saves scoreData.score as the total, then returns it read back from PlayerPrefs.
            PlayerPrefs.SetInt(preferenceScore, scoreData.score);
            PlayerPrefs.Save();

            return GetScore();
        }
        /// <summary>
        /// Like GetCoinBalance, but reads the row keyed bestscore, which must exist.
        /// </summary>
        public int GetBestScore()
        {
            int value = 0;

            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            string sql = "select * from player where key='bestscore'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Step();
            value = qr.GetInteger("intValue");
            qr.Release();

            db.Close();
            return value;
        }

        /// <summary>
        /// Overwrites the stored best without comparing it to the old value; choosing when to call
        /// is up to the caller. The same value is then reported to the Play Games leaderboard.
        /// </summary>
        public void SetBestScore(int value)
        {
            Debug.Log("SM.SetBestScore(" + value +")");
            SQLiteDB db = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/playerdb.db";
            db.Open(filePath);

            string sql = "update player set intValue = ? where key='bestscore'";
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Bind(value);
            qr.Step();
            qr.Release();

            db.Close();

            GPGSManager.Instance.AddScoreToLeaderBoard(value);
        }
    }
}
