/*
 * Tracks one active quest with a counter. Init loads every quest id and its goal count from the
 * quest table into questList and questGoal, and AssignNewQuest later picks an active id from that
 * list, so Init must run first. AddQuestValue advances the counter only for the active quest. It
 * updates the play screen's quest panel and, once the goal is reached, shows completion, plays a
 * sound and awards 500 quest points through ScoreManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class QuestManager : MonoBehaviour
    {
        private static QuestManager _instance;

        public string questId;
        public int questValue = 0;   

        public List<string> questList = new List<string>();     
        public Dictionary<string, int> questGoal = new Dictionary<string, int>();

        /// <summary>
        /// Lazy lookup like the other managers; a QuestManager must already be present in the
        /// loaded scenes.
        /// </summary>
        public static QuestManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<QuestManager>();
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
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        public void Init()
        {
            Debug.Log("QuestManager.Init()");

            InitQuestGoalDictionary();
        }

        /// <summary>
        /// Rebuilds both collections from scratch so that a repeat call leaves no stale entries.
        /// questId must be unique in the table, because Dictionary.Add throws ArgumentException on
        /// a duplicate key.
        /// </summary>
        public void InitQuestGoalDictionary()
        {
            questList.Clear();
            questGoal.Clear();

            //load            
            SQLiteDB db = new SQLiteDB();

            string filePath = Application.persistentDataPath + "/doonadb.db";
            db.Open(filePath);

            string sql = "select * from quest";
            SQLiteQuery qr = new SQLiteQuery(db, sql);

            while (qr.Step())
            {
                questList.Add(qr.GetString("questId"));
                questGoal.Add(qr.GetString("questId"), qr.GetInteger("value"));
            }
            qr.Release();
            db.Close();
        }

        /// <summary>
        /// Progress from any other quest is dropped, so callers can report every event without
        /// first checking which quest is active.
        /// </summary>
        public void AddQuestValue(string questId)
        {
            if(this.questId != questId){
                return;
            }

            questValue++;

            // Throws if no object tagged PlayManager exists, since GetComponent is then called on
            // null.
            PlayManager playManager = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

            if (playManager != null)
            {
                playManager.pum.UpdateQuestPanel(questValue, questGoal[this.questId]);

                //quest is cleared
                if (questValue >= questGoal[questId])
                {
                    Debug.Log("quest is cleared reward should be given to player");
                    // Shows the goal as both current and target, so the panel reads, for example,
                    // 5/5.
                    playManager.pum.UpdateQuestPanel(questGoal[this.questId], questGoal[this.questId]);
                    playManager.pum.UpdateQuestDesc(LanguageManager.Instance.GetTranslate("quest_complete"));
                    playManager.pum.QuestComplete();

                    SoundManager.Instance.Play("success");
                    ScoreManager.Instance.AddScore(500, ScoreType.quest);                    
                    playManager.pum.UpdateScoreUI(ScoreManager.Instance.GetScore());                    
                }
            }
        }

        /// <summary>
        /// Random.Range with ints excludes the upper bound, so any index is valid. The loop ends
        /// only when a different id is drawn. The list therefore needs an entry other than
        /// exceptQuestId, and an empty list throws on indexing.
        /// </summary>
        public string GetRandomQuest(string exceptQuestId){
            string questId = string.Empty;

            while(true){
                questId = questList[Random.Range(0, questList.Count)];
                
                if(!questId.Equals(exceptQuestId)){
                    return questId;
                }
            }
        }

        /// <summary>
        /// Passing the current id makes the new quest differ from the one just played. The counter
        /// restarts at 0.
        /// </summary>
        public void AssignNewQuest(){
            questId = GetRandomQuest(questId);
            questValue = 0;
        }
    }
}
