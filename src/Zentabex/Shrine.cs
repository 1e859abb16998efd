/*
 * Shrine that activates only once. The first Interaction counts toward the shrine quest and turns
 * on its light. With withScore, it also plays a sound, shows and adds a score scaled by
 * difficulty, and refreshes the score UI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zentabex
{
    public class Shrine : FieldThing
    {
        public bool isInteracted;
        public Light light;

        public void Interaction(bool withScore)
        {
            // isInteracted turns every later call into a no-op.
            if (!isInteracted)
            {
                isInteracted = true;
                QuestManager.Instance.AddQuestValue("shrine");
                light.gameObject.SetActive(true);

                if (withScore)
                {
                    SoundManager.Instance.Play("shrine");

                    // The score scales with the difficulty's enum value; for example, a difficulty
                    // whose value is 2 gives +60.
                    int plusScore = (int)GameManager.Instance.GetGameDifficulty() * 30;
                    pm.pum.MakeCanvasMessageHud(gameObject.transform, "+" + plusScore.ToString(), Color.black, Vector3.zero);
                    ScoreManager.Instance.AddScore(plusScore, ScoreType.shrine);
                    pm.pum.UpdateScoreUI(ScoreManager.Instance.GetScore());
                }
            }
        }
    }
}
