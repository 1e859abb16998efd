/*
 * Runs a character that can take damage, turn toward the player and talk. Start gives it a message
 * HUD up front, so Interaction can update that HUD directly, while SpeakToPlayer creates one only
 * if it is missing. Interaction branches on npcType: a blacksmith prices and repairs damaged
 * equipment for coins, an elder gives a health potion on the first talk, and a talker moves from
 * its first line to its second. isInteracted is the flag that moves the elder and talker from
 * npcMessage to npcMessage2.
 */
using Zentabex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class NPC : FieldThing, IDamageable
    {
        public string npcName;
        public string npcId;
        public string npcMessage;
        public string npcMessage2;
        public int startingHealth;
        public int health;
        public bool dead;
        public NPCType npcType;
        public MessageHUD messageHUD;
        public Vector3 hudOffset;

        public bool isInteracted; // npc는 2개의 대사를 갖고 있는데. interactive npc는 isInteracted로 1개의 대사만 사용한다.

        public float rotationDuration = 0.2f;

        /// <summary>
        /// Both branches build the same HUD: an empty title and the translated "sc_" + npcId text
        /// as the message, placed with hudOffset.
        /// </summary>
        private void Start()
        {
            if (npcType == NPCType.Talker)
            {
                messageHUD = pm.pum.MakeMessageHUD(gameObject.transform, string.Empty, LanguageManager.Instance.GetTranslate("sc_" + npcId), hudOffset, false);

            }
            else
            {
                messageHUD = pm.pum.MakeMessageHUD(gameObject.transform, string.Empty, LanguageManager.Instance.GetTranslate("sc_" + npcId), hudOffset, false);

            }

        }
        /// <summary>
        /// Health can drop below zero. The dead check makes Die run only on the hit that first
        /// brings health to zero or less.
        /// </summary>
        public virtual void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
        {
            health -= damage;
            if (health <= 0 && !dead)
            {
                Die();

            }
        }
        protected void Die()
        {
            dead = true;
        }
        /// <summary>
        /// The NPC turns to the opposite of the player's facing, so a player facing Right meets an
        /// NPC facing Left. The turn takes half of rotationDuration, which is 0.1 s with the
        /// default of 0.2.
        /// </summary>
        public void FaceToPlayer(Direction playerDirection)
        {

            Direction faceDirection = Direction.Up;
            if (playerDirection == Direction.Up)
            {
                faceDirection = Direction.Down;
            }
            else if (playerDirection == Direction.Right)
            {
                faceDirection = Direction.Left;
            }
            else if (playerDirection == Direction.Down)
            {
                faceDirection = Direction.Up;
            }
            else if (playerDirection == Direction.Left)
            {
                faceDirection = Direction.Right;
            }



            RotateBody(faceDirection, rotationDuration * 0.5f);
        }

        public void RotateBody(Direction _direction, float duration)
        {
            StartCoroutine(RotateBodyCo(_direction, duration));
        }

        /// <summary>
        /// direction changes at once while the body turns over several frames. percent grows by
        /// deltaTime / duration, so a 0.1 s turn at 60 fps takes about six frames. Lerp clamps a
        /// last step above 1 to the target rotation.
        /// </summary>
        IEnumerator RotateBodyCo(Direction _direction, float duration)
        {
            direction = _direction;

            Quaternion initialRotation = body.transform.rotation;
            Quaternion targetRotation = Quaternion.identity;

            if (direction == Direction.Up)
            {
                targetRotation = Quaternion.Euler(0, 0, 0);
            }
            else if (direction == Direction.Right)
            {
                targetRotation = Quaternion.Euler(0, 90, 0);

            }
            else if (direction == Direction.Down)
            {
                targetRotation = Quaternion.Euler(0, 180, 0);

            }
            else if (direction == Direction.Left)
            {
                targetRotation = Quaternion.Euler(0, 270, 0);
            }

            float percent = 0;
            while (percent <= 1)
            {
                percent += Time.deltaTime * (1 / duration);
                body.transform.rotation = Quaternion.Lerp(initialRotation, targetRotation, percent);
                yield return null;
            }
        }

        /// <summary>
        /// Titles the HUD with the translated "sc_" + npcId text and shows the translated
        /// npcMessage, creating the HUD only if none exists yet.
        /// </summary>
        public void SpeakToPlayer()
        {
            if (messageHUD == null)
            {
                messageHUD = pm.pum.MakeMessageHUD(gameObject.transform, LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage), hudOffset, false);
            }
            else
            {
                messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage));

            }

        }

        public void Interaction()
        {
            if(npcType == NPCType.Blacksmith)
            {
                bool isRepairable = false;                

                // 가격을 책정한다.
                float durabilityGap = 0;

                // The price is the sum, over non-empty slots below full durability, of 10 times
                // the missing share of durability. A slot at 30 of 100 adds 7 and one at 75 of 100
                // adds 2.5, for 9.5 in total.
                for (int i = 0; i < pm.prm.equipmentSlots.Count; i++)
                {
                    // 비어있는 슬롯이라면
                    if (pm.prm.equipmentSlots[i].itemType == ItemType.none)
                        continue;

                    // one equipment has durability
                    if (pm.prm.equipmentSlots[i].durability < pm.prm.equipmentSlots[i].itemData.stats.durability)
                    {                       
                        durabilityGap += 10 - (10 * ((float)pm.prm.equipmentSlots[i].durability / pm.prm.equipmentSlots[i].itemData.stats.durability));
                        isRepairable = true;
                    }
                }

                if (!isRepairable)
                {
                    // 수리할 필요 없음!
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate("sc_alec_msg1"));
                    return;
                }


                // The cast truncates, so 9.5 becomes 9. A total under 1, from only lightly worn
                // items, becomes 0 and is raised to 1.
                int price = (int)durabilityGap;
                if (price == 0)
                    price = 1; // 따로 예외처리를 두지 않았을 때 버그로 인해 0이 되는 경우가 생기면 게임에 치명적이므로 하나의 방법으로 예외처리를 둔다.

                // Coins are taken and the coin UI refreshed before the repair runs. The HUD then
                // shows the price formatted into the translated sc_alec_msg2 text.
                if (ScoreManager.Instance.GetCoinBalance() >= price)
                {
                    ScoreManager.Instance.AddCoinToBalance(-price);
                    pm.pum.UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());

                    pm.prm.RepairEquipment();

                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), string.Format(LanguageManager.Instance.GetTranslate("sc_alec_msg2"), price.ToString()));

                    SoundManager.Instance.Play("coin_use");
                    SoundManager.Instance.Play("fix");

                    // 도구를 100회 수리하면 업적해제
                    GPGSManager.Instance.Achievement("ACHIEVEMENT_REPAIRING_100_ID", 100);
                }
                else
                {
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate("sc_alec_msg3"));

                    // Without enough coins, the ad-and-coin button and its wrapper are shown and
                    // then passed to DisableAdAndCoinButton.
                    pm.pum.adAndCoinButton.gameObject.SetActive(true);
                    pm.pum.adAndCoinWrapper.SetActive(true);
                    pm.pum.DisableAdAndCoinButton(5);
                }
            }
            else if(npcType == NPCType.Elderman)
            {
                // The first talk sets isInteracted, shows npcMessage and gives one potion_hp item,
                // with a floating "+1 <name>" label at the NPC. Later talks only show npcMessage2.
                if(!isInteracted)
                {
                    isInteracted = true;
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage));
                    ItemModel item = RepositoryManager.Instance.potionDictionary["potion_hp"];
                    pm.prm.GiveItemToPlayer(item, 0, 1);

                    pm.pum.MakeCanvasMessageHud(gameObject.transform, "+" + 1 + " " + LanguageManager.Instance.GetTranslate(item.itemId), Color.black, Vector3.zero);

                    // 광부가 대사를 하고 포션을 줌.
                }
                else
                {
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage2));
                    // 광부가 대사만 함
                }
            }
            else if(npcType == NPCType.Talker)
            {
                // Same first-then-second message switch as the elder, without a gift. Any other
                // npcType makes Interaction do nothing.
                if (!isInteracted)
                {
                    isInteracted = true;
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage));

                }
                else
                {
                    messageHUD.UpdateMessageUI(LanguageManager.Instance.GetTranslate("sc_" + npcId), LanguageManager.Instance.GetTranslate(npcMessage2));

                }
            }
        }


    }
}
