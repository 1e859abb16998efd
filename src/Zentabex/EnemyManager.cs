/*
 * Spawns enemies, applies difficulty scaling and a loot roll to each, and keeps them in
 * spawnedEnemyList. The attack methods use that list to damage whatever stands on a set of cells,
 * including the player on request. Kill callbacks drive a combo: EnemyKilled raises the count and
 * pushes a deadline forward, and LateUpdate shows the multi-kill message and shake in the same
 * frame. Update pays the squared combo bonus once the deadline passes without a new kill. Each
 * enemy's OnDeath is wired to OnEnemyDeath, where a boss death opens the gates collected by the
 * ObjectManager.
 */
using System;
using SYNONEX;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class EnemyManager : MonoBehaviour
    {
        /// <summary>
        /// Cached PlayManager, set in Awake and refilled lazily by pm if still null.
        /// </summary>
        private PlayManager _pm;

        /// <summary>
        /// Enemies in spawn order. Nothing here removes entries; the attack loops skip entries that
        /// compare equal to null.
        /// </summary>
        public List<Enemy> spawnedEnemyList = new List<Enemy>();

        [Header("Combo")]
        private float decisonStep = 3.0f;
        /// <summary>
        /// Real-time moment at which the current combo ends and is paid out.
        /// </summary>
        private float decisionTime;
        /// <summary>
        /// Stays true until payout. isComboing, by contrast, is a one-frame flag consumed by
        /// LateUpdate.
        /// </summary>
        private bool isCombo;
        private bool isComboing;
        /// <summary>
        /// Counted kills in the current combo, reset to 0 at payout.
        /// </summary>
        private int comboCount;

        private PlayManager pm
        {
            get
            {
                if (_pm == null)
                {
                    _pm = GetComponent<PlayManager>();
                }
                return _pm;
            }
        }

        private System.Random prng
        {
            get
            {
                return GameManager.Instance.prng;
            }
        }

        private void Awake()
        {
            _pm = GetComponent<PlayManager>();
        }

        private void Update()
        {
            // Uses real time, so the window keeps running while Time.timeScale is 0.
            if (isCombo)
            {
                if (Time.realtimeSinceStartup > decisionTime)
                {
                    // A single kill earns no bonus. The bonus is comboCount squared times the
                    // difficulty's integer value; for example, 3 kills at value 2 gives 9 × 2 =
                    // 18.
                    if (comboCount > 1)
                    {
                        int gameDifficulty = (int)GameManager.Instance.GetGameDifficulty();
                        int reward = (int)Mathf.Pow(comboCount, 2) * gameDifficulty;
                        ScoreManager.Instance.AddScore(reward, ScoreType.combo);
                        pm.pum.UpdateScoreUI(ScoreManager.Instance.GetScore());
                        if (comboCount >= 5)
                        {
                            GPGSManager.Instance.Achievement("YOUR_FIVE_COMBO_ACHIEVEMENT_ID", 100f);
                        }
                    }
                    isCombo = false;
                    comboCount = 0;
                }
            }
        }

        private void LateUpdate()
        {
            // Runs after all Update calls of the frame, so kills from several enemies in one frame
            // show one message with the final count. Shake strength grows by 0.01 per kill, so 4
            // kills shake 0.04 for 0.2 seconds.
            if (isComboing)
            {
                if(comboCount > 1)
                {
                    pm.pum.MakeCanvasMessageHud(pm.prm.player.transform, GetMultiKillMessage(comboCount), Color.red, new Vector3(0.0f, -1.5f, 0.0f));
                    pm.cc.Shake(0.01f * comboCount, 0.2f);
                }
                
                isComboing = false;
            }
        }

        // CALLBACK FUNCTION ==================
        public void EnemyKilled(string from)
        {
            // Only player and bomb kills count; any other source adds neither combo nor kill
            // score. Each counted kill restarts the 3-second window from now.
            if(from.Equals("Player") || from.Equals("Bomb"))
            {
                isCombo = true;
                isComboing = true;
                comboCount += 1;
                decisionTime = Time.realtimeSinceStartup + decisonStep;

                pm.AddScore(1, ScoreType.kill);
            }
            
        }
        
        // CALLBACK FUNCTION ==================
        public void OnEnemyDeath(string message)
        {
            // Subscribed to each enemy's OnDeath at spawn; only the message "boss" has any effect.
            if(message.Equals("boss"))
            {
                SoundManager.Instance.Play("success");
                pm.om.OpenGate();
                pm.AddScore(10, ScoreType.kill);
            }
        }

        public void SpawnEnemy(MapNode grid, SaveEnemyData sed, GameDifficulty gameDifficulty)
        {
            // Converts a save record: health becomes the override durability, and a boss record
            // sets generalParam1 to "boss".
            ObjectProperty op = new ObjectProperty();
            op.objectId = sed.enemyId;
            op.durability = sed.health;

            if(sed.isBoss)
            {
                op.generalParam1 = "boss";
            }
            SpawnEnemy(grid, op, gameDifficulty);
        }

        /// <summary>
        /// The cell's terrain value must be at most 8, otherwise nothing is spawned. The order of
        /// steps matters: difficulty scaling first, then Init, then any saved health override, then
        /// registration.
        /// </summary>
        public void SpawnEnemy(MapNode grid, ObjectProperty op, GameDifficulty gameDifficulty)
        {
            bool isSpawnable = (pm.mm.map.terrain[grid.x, grid.y] <= 8);

            if(isSpawnable)
            {
                Vector3 position = pm.mm.GetPositionFromMapNode(grid);
                GameObject go = RepositoryManager.Instance.enemyPrefabDictionary[op.objectId];
                GameObject gameObject = Instantiate(go, position, Quaternion.identity);
                Enemy enemy = gameObject.GetComponent<Enemy>();
                enemy.OnDeath += OnEnemyDeath;

                // The enemy's rewardRatio is its chance out of 100 of dropping an item. A second
                // roll splits evenly between the enemy's table and the stage's table, and the
                // resulting id is handed to Init.
                int rewardRatio = prng.Next(0, 100);
                bool isReward = (rewardRatio < enemy.data.rewardRatio);
                string rewardItemId = string.Empty;
                if (isReward)
                {
                    int rewardRangeRatio = prng.Next(0, 100);
                    bool isHighLevelReward = rewardRangeRatio < 50;
                    if (isHighLevelReward)
                    {
                        int rewardRangeValue = prng.Next(0, enemy.data.maxItemRangeValue);
                        rewardItemId = enemy.GetItemIdUsingRangeValue(rewardRangeValue);
                    }
                    else
                    {
                        int rewardRangeValue = prng.Next(0, pm.currentStageData.maxItemRangeValue);
                        rewardItemId = pm.currentStageData.GetItemIdUsingRangeValue(rewardRangeValue);
                    }
                }

                // Nightmare doubles and hell quadruples starting health and attack. A boss then
                // adds 4 health after scaling, so a base of 10 on hell becomes 40, then 44.
                // Difficulties not listed get no scaling and are not marked as boss.
                switch (gameDifficulty)
                {
                    case GameDifficulty.normal:
                        if(op.generalParam1 != null)
                        {
                            if(op.generalParam1.Equals("boss"))
                            {
                                enemy.isBoss = true;
                                enemy.startingHealth += 4;
                                enemy.health = enemy.startingHealth;
                                enemy.MakeHealthHUD(true);
                            }
                        }
                        break;
                    case GameDifficulty.nightmare:
                        enemy.startingHealth *= 2;
                        enemy.health = enemy.startingHealth;
                        enemy.data.attack *= 2;
                        if (op.generalParam1 != null)
                        {
                            if (op.generalParam1.Equals("boss"))
                            {
                                enemy.isBoss = true;
                                enemy.startingHealth += 4;
                                enemy.health = enemy.startingHealth;
                                enemy.MakeHealthHUD(true);
                            }
                        }
                        break;
                    case GameDifficulty.hell:
                        enemy.startingHealth *= 4;
                        enemy.health = enemy.startingHealth;
                        enemy.data.attack *= 4;
                        if (op.generalParam1 != null)
                        {
                            if (op.generalParam1.Equals("boss"))
                            {
                                enemy.isBoss = true;
                                enemy.startingHealth += 4;
                                enemy.health = enemy.startingHealth;
                                enemy.MakeHealthHUD(true);
                            }
                        }
                        break;
                    default:
                        break;
                }
                
                enemy.Init(grid, Direction.Down, pm.prm.player, rewardItemId);
                // A nonzero durability replaces the computed health. The health HUD appears only
                // when that leaves the enemy off its starting health, for example 6 of 44.
                if (op.durability != 0)
                {
                    enemy.health = op.durability;
                    if(enemy.startingHealth != enemy.health)
                    {
                        enemy.MakeHealthHUD(false);
                        enemy.healthHUD.UpdateHealthUI(enemy.health, enemy.startingHealth);
                    }
                }

               
                spawnedEnemyList.Add(enemy);
                // Marks the cell as holding an enemy in the map's object data, then parents the
                // enemy under the sector for row y / 10.
                pm.mm.map.SetObjectData(grid, MapObjectType.enemy);

                int sectorIndex = grid.y / 10;
                gameObject.transform.SetParent(pm.mm.enemySectorList[sectorIndex]);
            }

        }

        public void AttackOnGrids(List<MapNode> attackRange, bool isIncludePlayer, int damage, Direction direction, bool isKnockBack, string from)
        {
            // Player attacks roll a 10 percent critical with UnityEngine.Random, not the shared
            // prng. A critical adds half the damage rounded down, so 5 becomes 7.
            bool isCritical = false;
            if(from.Equals("Player"))
            {
                isCritical = UnityEngine.Random.Range(0, 100) < 10 ? true : false;
            }

            if(isCritical)
            {
                damage += (int)(damage * 0.5f);
                pm.pum.MakeCanvasMessageHud(pm.prm.player.transform, LanguageManager.Instance.GetTranslate("ui_critical"), Color.green, Vector3.zero);
                SoundManager.Instance.Play("critical");
            }

            // List.Reverse works in place, so the caller's list is left reversed. On every cell,
            // each enemy standing there is hit, so a cell listed twice hits twice.
            attackRange.Reverse();
            foreach(MapNode g in attackRange)
            {
                foreach(Enemy e in spawnedEnemyList)
                {
                    // A null entry is logged and skipped.
                    if(e == null)
                    {
                        Debug.Log("enemy in enemylist is null!!!!?????");
                        continue;
                    }
                    if ((g.x == e.mapNode.x) && (g.y == e.mapNode.y))
                    {
                        e.TakeDamage(damage, direction, isKnockBack, from);
                    }
                }
                
                // The player is checked per cell the same way when isIncludePlayer is set.
                if(isIncludePlayer)
                {
                    if((g.x == pm.prm.player.mapNode.x) && (g.y == pm.prm.player.mapNode.y))
                    {
                        pm.prm.player.TakeDamage(damage, direction, isKnockBack, from);
                    }
                }
            }
        }

        public void AttackOnGrids(List<MapNode> attackRange, bool isIncludePlayer, int damage, MapNode origin , bool isKnockBack, string from)
        {
            // Same as the overload above, except that each target's knockback direction is
            // computed from origin to its own cell instead of one shared direction.
            bool isCritical = false;
            if (from.Equals("Player"))
            {
                isCritical = UnityEngine.Random.Range(0, 100) < 10 ? true : false;
            }

            if (isCritical)
            {
                damage += (int)(damage * 0.5f);
                pm.pum.MakeCanvasMessageHud(pm.prm.player.transform, LanguageManager.Instance.GetTranslate("ui_critical"), Color.green, Vector3.zero);
                SoundManager.Instance.Play("critical");
            }

            attackRange.Reverse();
            foreach (MapNode g in attackRange)
            {
                foreach (Enemy e in spawnedEnemyList)
                {
                    if (e == null)
                    {
                        Debug.Log("enemy in enemylist is null!!!!?????");
                        continue;
                    }
                    if ((g.x == e.mapNode.x) && (g.y == e.mapNode.y))
                    {
                        e.TakeDamage(damage, GetDamageDirectionFromOrigin(e.mapNode, origin), isKnockBack, from);
                    }
                }

                if (isIncludePlayer)
                {
                    if ((g.x == pm.prm.player.mapNode.x) && (g.y == pm.prm.player.mapNode.y))
                    {
                        pm.prm.player.TakeDamage(damage, GetDamageDirectionFromOrigin(pm.prm.player.mapNode, origin), isKnockBack, from);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the dominant axis; ties go vertical, a larger target y gives Down, and equal x
        /// falls into the right branch. For example, target (5,2) from origin (3,3) has subX 2 over
        /// subY 1, so Right.
        /// </summary>
        private Direction GetDamageDirectionFromOrigin(MapNode target, MapNode origin)
        {
            if (target.x < origin.x) //left
            {
                int subX = Mathf.Abs(target.x - origin.x);
                int subY = Mathf.Abs(target.y - origin.y);
                if(subX > subY)
                {
                    return Direction.Left;
                }
                else
                {
                    if(target.y > origin.y)
                    {
                        return Direction.Down;
                    }
                    else
                    {
                        return Direction.Up;
                    }
                }   
            }
            else // right
            {
                int subX = Mathf.Abs(target.x - origin.x);
                int subY = Mathf.Abs(target.y - origin.y);

                if (subX > subY)
                {
                    return Direction.Right;
                }
                else
                {
                    if (target.y > origin.y)
                    {
                        return Direction.Down;
                    }
                    else
                    {
                        return Direction.Up;
                    }
                }
            }
        }

        public void ContinueGame()
        {
            // Restarts thinking for every enemy in the list, in list order.
            for (int i = 0; i < spawnedEnemyList.Count; i++)
            {
                Enemy enemy = spawnedEnemyList[i].GetComponent<Enemy>();
                enemy.StartThink();
            }
        }

        public string GetMultiKillMessage(int value)
        {
            // Counts 2 to 10 use translated text; any other count gives the plain form, so 11
            // returns "11 Kill!".
            if(value == 2)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_2");
            }
            else if(value == 3)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_3");
            }
            else if (value == 4)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_4");
            }
            else if (value == 5)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_5");
            }
            else if (value == 6)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_6");
            }
            else if (value == 7)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_7");
            }
            else if (value == 8)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_8");
            }
            else if (value == 9)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_9");
            }
            else if (value == 10)
            {
                return LanguageManager.Instance.GetTranslate("ui_combo_10");
            }
            else
            {
                return value.ToString() + " Kill!";
            }
        }

        public void UpdateEnemyHistory(string enemyId)
        {
            // Keeps the highest difficulty on which an enemy was defeated; 0 from the repository
            // means none yet. A first record, or a higher difficulty, is saved, unlocked in the UI
            // and plays a sound. For example, record 1 at current 2 updates, while record 2 at
            // current 1 does nothing.
            int defeatedRecord = RepositoryManager.Instance.GetEnemyHistory(enemyId);
            int gameDifficulty = (int)GameManager.Instance.GetGameDifficulty();

            if (defeatedRecord == 0)
            {
                RepositoryManager.Instance.SetEnemyHistory(enemyId, gameDifficulty);
                pm.pum.UnlockEnemy(enemyId, gameDifficulty);
                SoundManager.Instance.Play("success");
            }
            else
            {
                if(gameDifficulty > defeatedRecord)
                {
                    RepositoryManager.Instance.SetEnemyHistory(enemyId, gameDifficulty);
                    pm.pum.UnlockEnemy(enemyId, gameDifficulty);
                    SoundManager.Instance.Play("success");
                }
            }
        }
    }
}
