/*
 * Drives the grid-based player character. Action turns one swipe or tap into a single step, bump,
 * interaction, harvest swing or attack trigger, checked in a fixed priority order, and sets
 * isPlayerAttacking so that later input is ignored until AttackCo clears it. Attack resolves the
 * swing against trees, rocks, enemies and objects, and UseEquipmentDurability wears down and
 * breaks the equipped pieces. Equipment is read through the weapon, tool, armor, shield and helmet
 * properties, which fall back to a default repository entry when the slot's item type does not
 * match, and their stats feed buffedAttack, buffedHp and defense. MovePlayer moves the character
 * and starts CheckItemGetCo, which waits moveDuration and then picks up or buys field items at the
 * destination and drops the equipment they replace. TakeDamage wears the worn pieces, rolls a
 * block chance from defense, and then either starts a one-second invincible flash or calls Die.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace Zentabex
{  
    public class Player : LivingEntity
    {
        /// <summary>
        /// Filled by InitRendererArray with every child renderer, inactive ones included.
        /// DamageEffectCo swaps the materials on these renderers to make the damage flash.
        /// </summary>
        public Renderer[] bodyRenderer;
        /// <summary>
        /// Holds one copy per renderer of that renderer's material, made in InitRendererArray. Each
        /// index lines up with the same index in bodyRenderer.
        /// </summary>
        public Material[] bodyMaterial;
        /// <summary>
        /// The material that DamageEffectCo puts on each non-EquipItem renderer during the "on"
        /// half of every flash cycle.
        /// </summary>
        public Material damagedMaterial;
        /// <summary>
        /// Taken from the first renderer in InitRendererArray. DamageEffectCo restores this single
        /// material to every flashed renderer after each cycle.
        /// </summary>
        public Material originalMaterial;
        public Animator animator;
        /// <summary>
        /// Flipped on each "move" trigger in SetAnimatorTrigger and passed to the animator, so
        /// consecutive steps alternate between the two legs.
        /// </summary>
        public bool isRightLeg;
        
        public Projectile crossBowProjectile;
        public Projectile bowProjectile;
        public Bomb bombPrefab;
        public LayerMask attackMask;
        public MessageHUD messageHUD;
        public Vector3 hudOffset;
        /// <summary>
        /// Overwritten by SetAnimatorTrigger on every trigger, based on the weapon's attack speed,
        /// or set to 0.4 for interactions. AttackCo clears isPlayerAttacking after half of this
        /// value.
        /// </summary>
        public float attackDuration = 0.4f;
        public bool isEquipWeaponVisual;
        public bool isEquipToolVisual;
        public Transform[] hand;
        public Transform[] bodies;
        public Transform[] lefthand;
        public Transform[] heads;
        public Transform defaultHelmet;
        /// <summary>
        /// Set by Action just before an attack or harvest trigger fires. While it is true, Action
        /// returns at once. Only AttackCo, started from Attack, sets it back to false.
        /// </summary>
        public bool isPlayerAttacking;
        /// <summary>
        /// True for the whole of DamageEffectCo's flash. While it is set, TakeDamage ignores every
        /// hit.
        /// </summary>
        public bool isPlayerInvincible;

        /// <summary>
        /// remainProjectile counts the shots left in a reloading weapon. It starts at 100, drops by
        /// one per shot in UseProjectile, and is refilled to weapon.capacity when the reload
        /// coroutine finishes.
        /// </summary>
        [Header("Capacity")]
        public int remainProjectile = 100;
        /// <summary>
        /// True from the shot that empties the weapon until ReloadProjectileCo refills it, or until
        /// a weapon break stops the reload.
        /// </summary>
        public bool isProjectileReloading;
        public float reloadingCompleteTime = 0f;
        public CapacityHUD capacityHUD;
        /// <summary>
        /// Kept so that UseEquipmentDurability can stop a pending refill when the weapon breaks in
        /// the middle of a reload.
        /// </summary>
        public Coroutine reloadingCoroutine;

        /// <summary>
        /// The four effect prefabs are placed by SlashEffect on the cell ahead of the player, one
        /// per weapon family. Fist and ranged weapons get none.
        /// </summary>
        [Header("Effect")]
        public GameObject broadSwordEffect;
        public GameObject longSwordEffect;
        public GameObject spearEffect;
        public GameObject daggerEffect;

        /// <summary>
        /// Hidden in Die only in the branch where the player has already been revived.
        /// </summary>
        public Transform deathRing;

        /// <summary>
        /// Adds the defense of armor, helmet and shield. An empty slot still adds the stats of its
        /// default entry. TakeDamage turns this total into a block percentage: for example, 16
        /// defense gives 16 / 40 × 50 = 20%.
        /// </summary>
        public int defense {
            get {
                return 
                    armor.stats.defense + 
                    helmet.stats.defense + 
                    shield.stats.defense;
            }
        }

        /// <summary>
        /// Starting health plus the hp bonus of all five equipment pieces, with default entries
        /// standing in for empty slots.
        /// </summary>
        public int buffedHp {
            get {
                int hp = startingHealth 
                    + weapon.stats.hp + 
                    tool.stats.hp + 
                    armor.stats.hp + 
                    shield.stats.hp + 
                    helmet.stats.hp;

                return hp;
            }
        }

        /// <summary>
        /// The sum of the attack stat over all five pieces. Melee attacks use it as the damage on
        /// every attacked grid cell, and FireProjectile uses it as the base damage before a
        /// critical hit.
        /// </summary>
        public int buffedAttack {
            get {
                int attack = 
                    weapon.stats.attack + 
                    tool.stats.attack + 
                    armor.stats.attack + 
                    shield.stats.attack + 
                    helmet.stats.attack;

                return attack;
            }
        }

        /// <summary>
        /// Spends one shot and updates the capacity HUD. A reload starts only on the shot that
        /// brings the count to exactly zero, and that reload also sets isProjectileReloading.
        /// </summary>
        private void UseProjectile(){
            remainProjectile--;
            capacityHUD.UpdateCapacityHUD(remainProjectile);

            if(remainProjectile == 0){
                isProjectileReloading = true;
                ReloadProjectile();
            }
        }

        /// <summary>
        /// The reload always takes 3 seconds. The HUD animator speed is set to 1 / 3 ≈ 0.333, so
        /// the "reloading" animation plays at one third of its normal rate. The coroutine handle is
        /// saved so a weapon break can cancel the refill. The sound depends on the weapon type at
        /// the moment of the call.
        /// </summary>
        private void ReloadProjectile(){
            float reloadTime = 3f;
            capacityHUD.animator.speed = 1f / reloadTime;
            capacityHUD.animator.SetTrigger("reloading");
            reloadingCoroutine = StartCoroutine(ReloadProjectileCo(reloadTime));

            if(weapon.weaponType == WeaponType.shotgun){
                SoundManager.Instance.Play("reload_shotgun");
            }else if(weapon.weaponType == WeaponType.bow || weapon.weaponType == WeaponType.crossbow){
                SoundManager.Instance.Play("equipment");
            }
        }

        /// <summary>
        /// Reads weapon.capacity only after the wait, so the count is refilled to the capacity of
        /// whichever weapon is equipped when the 3 seconds end.
        /// </summary>
        private IEnumerator ReloadProjectileCo(float reloadTime){
            yield return new WaitForSeconds(reloadTime);

            remainProjectile = weapon.capacity;
            capacityHUD.UpdateCapacityHUD(remainProjectile);
            isProjectileReloading = false;
        }

        /// <summary>
        /// Attack calls this only for bow and crossbow. The shot is spent first, so emptying the
        /// weapon starts the reload even as this last projectile is fired.
        /// </summary>
        private void FireProjectile(){
            UseProjectile();
            // Gets the cell directly ahead, or the player's own cell when the cell ahead is off
            // the map. The projectile starts from this cell.
            MapNode interactionMapNode = GetInteractionGrid(direction, pm.mm.map);

            Projectile projectile = null;
            if(weapon.weaponType == WeaponType.crossbow){
                projectile = Instantiate(crossBowProjectile);
            }else if(weapon.weaponType == WeaponType.bow){
                projectile = Instantiate(bowProjectile);
            }

            if(projectile != null){
                // Random.Range with ints returns 0 to 99, so values 0 to 4 make a critical hit: 5
                // chances in 100.
                bool isCritical = Random.Range(0, 100) < 5 ? true : false;
                int criticalDamage = this.buffedAttack;

                if(isCritical){
                    // A critical hit adds half of the attack, truncated. For example, 7 attack
                    // gives 7 + (int)3.5 = 10. The message is shown at pm.prm.player's transform.
                    criticalDamage += (int)(criticalDamage * 0.5f);
                    pm.pum.MakeCanvasMessageHud(pm.prm.player.transform, LanguageManager.Instance.GetTranslate("ui_critical"), Color.red, Vector3.zero);
                }

                // The damage, the weapon's projectileRange, attackMask and this object's tag are
                // passed to the projectile, which carries out the hit.
                projectile.Init(interactionMapNode, direction, criticalDamage, weapon.projectileRange, true, attackMask, gameObject.tag);
                SoundManager.Instance.Play("bow_release");
            }
        }

        /// <summary>
        /// Places a bomb at the world position of the player's current cell and passes it that
        /// cell.
        /// </summary>
        public void InstallBomb(){
            Vector3 position = pm.mm.GetPositionFromMapNode(mapNode);
            Bomb bomb = Instantiate(bombPrefab, position, Quaternion.identity);
            bomb.Init(mapNode);
        }

        /// <summary>
        /// Returns the weapon slot's data when the slot holds a weapon. Otherwise it returns the
        /// shared "fist" entry from weaponDictionary, after reloading its stats and calling
        /// InitRange on it. Every read repeats this work, and Action and Attack read the property
        /// many times.
        /// </summary>
        public WeaponModel weapon {
            get {
                if(pm.prm.weaponSlot.itemType == ItemType.weapon){
                    return (WeaponModel)pm.prm.weaponSlot.itemData;
                }else{
                    WeaponModel fist = RepositoryManager.Instance.weaponDictionary["fist"];
                    fist.stats = RepositoryManager.Instance.GetItemStats("fist");
                    fist.InitRange();

                    return fist;
                }
            }
        }

        /// <summary>
        /// Same pattern as weapon: the tool slot's data, or the shared "hand" entry with fresh
        /// stats. CheckItemGetCo and UseEquipmentDurability check toolType against hand to tell
        /// "nothing equipped" apart from a real tool.
        /// </summary>
        public ToolModel tool {
            get {
                if(pm.prm.toolSlot.itemType == ItemType.tool){
                    return (ToolModel)pm.prm.toolSlot.itemData;
                }else{
                    ToolModel hand = RepositoryManager.Instance.toolDictionary["hand"];
                    hand.stats = RepositoryManager.Instance.GetItemStats("hand");

                    return hand;
                }
            }
        }

        /// <summary>
        /// Falls back to the "body" entry. Other code compares armor.itemId with "body" to detect
        /// that no real armor is worn.
        /// </summary>
        public ArmorModel armor {
            get {
                if(pm.prm.armorSlot.itemType == ItemType.armor){
                    return (ArmorModel)pm.prm.armorSlot.itemData;
                }else{
                    ArmorModel body = RepositoryManager.Instance.armorDictionary["body"];
                    body.stats = RepositoryManager.Instance.GetItemStats("body");

                    return body;
                }
            }
        }

        /// <summary>
        /// Falls back to the "lefthand" entry. The same id string serves as the marker for an empty
        /// shield slot elsewhere in this class.
        /// </summary>
        public ShieldModel shield {
            get {
                if(pm.prm.shieldSlot.itemType == ItemType.shield){
                    return (ShieldModel)pm.prm.shieldSlot.itemData;
                }else{
                    ShieldModel lefthand = RepositoryManager.Instance.shieldDictionary["lefthand"];
                    lefthand.stats = RepositoryManager.Instance.GetItemStats("lefthand");

                    return lefthand;
                }
            }
        }

        /// <summary>
        /// Falls back to the "head" entry. The same id string serves as the marker for an empty
        /// helmet slot elsewhere in this class.
        /// </summary>
        public HelmetModel helmet {
            get {
                if(pm.prm.helmetSlot.itemType == ItemType.helmet){
                    return (HelmetModel)pm.prm.helmetSlot.itemData;
                }else{
                    HelmetModel head = RepositoryManager.Instance.helmetDictionary["head"];
                    head.stats = RepositoryManager.Instance.GetItemStats("head");

                    return head;
                }
            }
        }

        /// <summary>
        /// Must run before the first DamageEffect call, because the flash loops over bodyRenderer
        /// and restores originalMaterial. At least one renderer must exist under body, because
        /// index 0 is read.
        /// </summary>
        public void InitRendererArray(){
            bodyRenderer = body.GetComponentsInChildren<Renderer>(true);
            originalMaterial = bodyRenderer[0].material;
            bodyMaterial = new Material[bodyRenderer.Length];
            
            for(int i = 0; i < bodyRenderer.Length; i++){
                bodyMaterial[i] = new Material(bodyRenderer[i].material);
            }
        }

        public void Init(MapNode _mapNode, Direction _direction, CharacterModel characterData){
            base.Init(_mapNode, _direction);
        }

        /// <summary>
        /// Handles one input per call. The guard drops input while an attack, move or rotation is
        /// in progress, after the stage is cleared, or while the craft panel is open. After the
        /// guard the order is: chest, enemy-type thing ahead, tree, rock, sign, shrine, NPC, door,
        /// enemy within weapon range, off-map bump, step, and then the blocked-cell bumps. Each
        /// branch that acts returns at once.
        /// </summary>
        public void Action(TouchInput input){
            if(isPlayerAttacking 
                || isCharacterMoving 
                || isCharacterRotating
                || pm.isStageCleared
                || pm.pum.isCraftPanelOpend
                || pm.isStageCleared
            ) return;

            // The -1 values remain when a tap comes in under another control type. In that case
            // facing does not change, and if nothing ahead is handled, the off-map check sees -1
            // and the player bumps in place.
            int nextMapNodeIndexX = -1;
            int nextMapNodeIndexY = -1;
            Direction direction = this.direction;

            // The y axis grows downward, so Up is y - 1. For example, from (3,5) SwipeUp targets
            // (3,4) and SwipeLeft targets (2,5).
            if(input == TouchInput.SwipeUp){
                nextMapNodeIndexX = this.mapNode.x;
                nextMapNodeIndexY = this.mapNode.y - 1;
                direction = Direction.Up;
            }else if(input == TouchInput.SwipeRight){
                nextMapNodeIndexX = this.mapNode.x + 1;
                nextMapNodeIndexY = this.mapNode.y;
                direction = Direction.Right;
            }else if(input == TouchInput.SwipeDown){
                nextMapNodeIndexX = this.mapNode.x;
                nextMapNodeIndexY = this.mapNode.y + 1;
                direction = Direction.Down;
            }else if(input == TouchInput.SwipeLeft){
                nextMapNodeIndexX = this.mapNode.x - 1;
                nextMapNodeIndexY = this.mapNode.y;
                direction = Direction.Left;
            }else if(input == TouchInput.Tap){
                // Under swipe1 a tap always means "up". Under swipe2 a tap repeats the current
                // facing, so tapping while facing Right targets x + 1.
                if(pm.im.controlType == ControlType.swipe1){
                    nextMapNodeIndexX = this.mapNode.x;
                    nextMapNodeIndexY = this.mapNode.y - 1;
                    direction = Direction.Up;
                }else if(pm.im.controlType == ControlType.swipe2){
                    if(this.direction == Direction.Up){
                        nextMapNodeIndexX = this.mapNode.x;
                        nextMapNodeIndexY = this.mapNode.y - 1;
                        direction = Direction.Up;
                    }else if(this.direction == Direction.Right){
                        nextMapNodeIndexX = this.mapNode.x + 1;
                        nextMapNodeIndexY = this.mapNode.y;
                        direction = Direction.Right;
                    }else if(this.direction == Direction.Down){
                        nextMapNodeIndexX = this.mapNode.x;
                        nextMapNodeIndexY = this.mapNode.y + 1;
                        direction = Direction.Down;
                    }else if(this.direction == Direction.Left){
                        nextMapNodeIndexX = this.mapNode.x - 1;
                        nextMapNodeIndexY = this.mapNode.y;
                        direction = Direction.Left;
                    }
                }
            }

            // 1. 공격 가능한 적이 있는지 검사 
            bool isEnemyInRange = IsEnemyInRange(weapon, direction, pm.mm.map);

            // 2. 상호작용 가능한 오브젝트가 있는지 검사 
            ThingType thingType = IsThingFrontOfPlayer(direction, pm.mm.map);

            // 2-1. 플레이어가 보고있는 방향에 상호작용 가능한 오브젝트가 발견됨
            if(thingType != ThingType.none && thingType != ThingType.trap){
                // The chest cell comes from the next-node indices. These match the cell ahead for
                // the same direction, which IsThingFrontOfPlayer just checked. Every object listed
                // at that cell is opened as a Chest. The rotation uses half the usual duration,
                // and the interaction trigger forces normal animation speed.
                if(thingType == ThingType.chest){
                    RotateBody(direction, rotationDuration * 0.5f, true, true);
                    SetAnimatorTrigger("interact", true);

                    List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                    foreach(GameObject obj in objects){
                        Chest chest = obj.GetComponent<Chest>();
                        chest.OpenChest();
                    }
                    return;
                }
                // 상자가 아닌 물체 예외처리 
                else{
                    // 2.1 무기 공격
                    if(thingType == ThingType.enemy){
                        // Only the two swipe control types attack here, with the weapon shown in
                        // hand first. A reloading weapon with no shots left only turns and then
                        // returns, leaving isPlayerAttacking false. Under any other control type
                        // the code falls through to the checks below.
                        if(pm.im.controlType == ControlType.swipe1 || pm.im.controlType == ControlType.swipe2){
                            pm.prm.SetWeaponOrToolToPlayer(pm.prm.weaponSlot.itemData);
                            
                            RotateBody(direction, rotationDuration * 0.5f, true, true);
                            if(!weapon.isReloadingType || (weapon.isReloadingType && remainProjectile > 0)){
                                 // Weapon types map onto four animations: thrust-style
                                 // "attack_sword", the two-handed swing "attack_mittelhau", the
                                 // ranged "attack_bow" shared with shotgun, and "attack_spear".
                                 if(weapon.weaponType == WeaponType.longsword || 
                                    weapon.weaponType == WeaponType.warhammer || 
                                    weapon.weaponType == WeaponType.dagger ||
                                    weapon.weaponType == WeaponType.fist
                                ){
                                    isPlayerAttacking = true;
                                    SetAnimatorTrigger("attack_sword", false);
                                }
                                else if(weapon.weaponType == WeaponType.broadsword ||
                                        weapon.weaponType == WeaponType.waraxe
                                ){
                                    isPlayerAttacking = true;
                                    SetAnimatorTrigger("attack_mittelhau", false);
                                }                
                                else if(weapon.weaponType == WeaponType.bow || 
                                        weapon.weaponType == WeaponType.crossbow ||
                                        weapon.weaponType == WeaponType.shotgun
                                ){
                                    isPlayerAttacking = true;
                                    SetAnimatorTrigger("attack_bow", false);                                
                                }
                                else if(weapon.weaponType == WeaponType.spear){
                                    isPlayerAttacking = true;
                                    SetAnimatorTrigger("attack_spear", false);
                                }
                            }
                            return;
                        }
                    }                
                }
            }

            // 2-2. 채집 (식물)
            if(thingType == ThingType.tree){
                // Puts the tool in hand, then swings at the first Tree component at the target
                // cell with the interaction flag set, so the speed is 1 and attackDuration is 0.4
                // whatever the weapon. If no Tree is found, the code continues on to the
                // enemy-range check.
                pm.prm.SetWeaponOrToolToPlayer(pm.prm.toolSlot.itemData);
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    Tree t = o.GetComponent<Tree>();
                    if(t != null){
                        RotateBody(direction, rotationDuration * 0.5f, true, true);
                        isPlayerAttacking = true;
                        SetAnimatorTrigger("attack_sword", true);
                        return;
                    }
                }
            }

            // 2-3. 채집 (광물)
            else if(thingType == ThingType.rock){
                // Same handling as trees, but looks for a Rock component. The damage and tool wear
                // happen later in Attack.
                pm.prm.SetWeaponOrToolToPlayer(pm.prm.toolSlot.itemData);
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    Rock r = o.GetComponent<Rock>();
                    if(r != null){
                        RotateBody(direction, rotationDuration * 0.5f, true, true);
                        isPlayerAttacking = true;
                        SetAnimatorTrigger("attack_sword", true);
                        return;
                    }
                }
            }

            // 2-4. 대화 (간판)
            else if(thingType == ThingType.sign){
                // Signs, shrines, NPCs and doors share one shape: bump in place, turn with the
                // full rotation duration, then hand control to the object.
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    Sign sign = o.GetComponent<Sign>();
                    if(sign != null){
                        // Passing the same node as both before and after keeps the player in place
                        // but still runs MovePlayer's steps: the attack grid is hidden, the move
                        // trigger flips the leg, MoveCharacter is called, and the delayed item
                        // check runs on the current cell. Every bump in Action uses this call.
                        MovePlayer(
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            false,
                            true
                        );
                        RotateBody(direction, rotationDuration, true, false);
                        sign.Notice(sign.title, sign.message);
                        return;
                    }
                }
            }

            // 2-5. 대화 (성소)
            else if(thingType == ThingType.shrine){
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    Shrine shrine = o.GetComponent<Shrine>();
                    if(shrine != null){
                        MovePlayer(
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            false,
                            true
                        );
                        RotateBody(direction, rotationDuration, true, false);
                        shrine.Interaction(true);
                        return;
                    }
                }
            }

            // 2-6. 대화 (NPC)
            else if(thingType == ThingType.npc){
                // The player's new facing is passed to the NPC so it can face back toward the
                // player before its interaction starts.
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    NPC npc = o.GetComponent<NPC>();
                    if(npc != null){
                        MovePlayer(
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            false,
                            true
                        );
                        RotateBody(direction, rotationDuration, true, false);
                        npc.FaceToPlayer(direction);
                        npc.Interaction();
                        return;
                    }
                }
            }

            // 2-7. 대화 (출구)
            else if(thingType == ThingType.door){
                Debug.Log("interaction with door");
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY));
                foreach(GameObject o in objects){
                    Door door = o.GetComponent<Door>();
                    if(door != null){
                        MovePlayer(
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            false,
                            true
                        );
                        RotateBody(direction, rotationDuration, true, false);
                        door.Interaction();
                        return;
                    }
                }
            }

            // 2-8. 공격 (Enemy)
            if(isEnemyInRange){
                // Catches enemies anywhere in the weapon's range, not only directly ahead, for
                // example several cells away for long-range weapons. isPlayerAttacking is set
                // before the weapon type is matched, and only AttackCo clears it.
                if(!weapon.isReloadingType || 
                (weapon.isReloadingType && remainProjectile > 0)
                ){
                    if(pm.im.controlType == ControlType.swipe1 || pm.im.controlType == ControlType.swipe2){
                        pm.prm.SetWeaponOrToolToPlayer(pm.prm.weaponSlot.itemData);
                        RotateBody(direction, rotationDuration * 0.5f, true, true);
                        isPlayerAttacking = true;

                        if(weapon.weaponType == WeaponType.longsword || 
                            weapon.weaponType == WeaponType.warhammer || 
                            weapon.weaponType == WeaponType.dagger ||
                            weapon.weaponType == WeaponType.fist
                        ){
                            SetAnimatorTrigger("attack_sword", false);
                        }
                        else if(weapon.weaponType == WeaponType.broadsword ||
                                weapon.weaponType == WeaponType.waraxe
                        ){
                            SetAnimatorTrigger("attack_mittelhau", false);
                        }
                        else if(weapon.weaponType == WeaponType.bow || 
                                weapon.weaponType == WeaponType.crossbow ||
                                weapon.weaponType == WeaponType.shotgun
                        )
                        {
                            SetAnimatorTrigger("attack_bow", false);                                
                        }
                        else if(weapon.weaponType == WeaponType.spear){
                            SetAnimatorTrigger("attack_spear", false);   
                        }
                        return;
                    }
                }
            }

            // 3. 범위 이탈
            if(nextMapNodeIndexX < 0 
                || pm.mm.map.width - 1 < nextMapNodeIndexX 
                || nextMapNodeIndexY < 0 
                || pm.mm.map.height - 1 < nextMapNodeIndexY
            ){
                // When the target is off the map, the player bumps in place and turns toward the
                // edge.
                MovePlayer(
                    new MapNode(this.mapNode.x, this.mapNode.y),
                    new MapNode(this.mapNode.x, this.mapNode.y),
                    false,
                    true
                );
                RotateBody(direction, rotationDuration, true, false);
            }else{
                // 4. 이동 가능
                if(pm.mm.map.terrain[nextMapNodeIndexX, nextMapNodeIndexY] < (int)MapTerrainType.block){
                    // A cell can be entered when its terrain is below block and its object is
                    // empty, support, stage_event or exit. The occupancy grid is updated first,
                    // clearing the old cell and marking the new one as the player, so the player
                    // counts as standing on the target from the start of the move.
                    if(pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.empty 
                        || pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.support 
                        || pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.stage_event 
                        || pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.exit
                    ){
                        pm.mm.map.SetObjectData(new MapNode(this.mapNode.x, this.mapNode.y), MapObjectType.empty);
                        pm.mm.map.SetObjectData(new MapNode(nextMapNodeIndexX, nextMapNodeIndexY), MapObjectType.player);
                        
                        MovePlayer(
                            new MapNode(this.mapNode.x, this.mapNode.y),
                            new MapNode(nextMapNodeIndexX, nextMapNodeIndexY),
                            false,
                            true
                        );
                        // Turns after the move starts with the full rotation duration, so a swipe
                        // in a new direction both moves and turns in one input.
                        RotateBody(direction, rotationDuration, true, false);
                        return;
                    }
                }

                // 4-1. 이동 불가능 (지형 막힘)
                if(pm.mm.map.terrain[nextMapNodeIndexX, nextMapNodeIndexY] > 8){
                    // Terrain values above 8 get a bump. Walkable obstacles and enemy objects get
                    // the same bump. A target that matches none of these three branches, for
                    // example an item object on walkable terrain, leads to no action at all.
                    MovePlayer(
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        false,
                        true
                    );
                    RotateBody(direction, rotationDuration, true, false);
                }
                // 4-2. 이동 불가능 (장애물)
                else if(pm.mm.map.terrain[nextMapNodeIndexX, nextMapNodeIndexY] < (int)MapTerrainType.block 
                        && pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.obstacle
                    ){
                    MovePlayer(
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        false,
                        true
                    );
                    RotateBody(direction, rotationDuration, true, false);
                }
                // 4-3. 이동 불가능 (적)
                else if(pm.mm.map.objects[nextMapNodeIndexX, nextMapNodeIndexY] == (int)MapObjectType.enemy){
                    MovePlayer(
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        new MapNode(this.mapNode.x, this.mapNode.y),
                        false,
                        true
                    );
                    RotateBody(direction, rotationDuration, true, false);
                    Debug.Log("!!!!!");
                }
            }
        }

        /// <summary>
        /// Moves one step and then starts the item check at the destination. Terrain is redrawn
        /// only when the row crosses a band of 10. For example, y 9 to 10 gives bands 0 and 1, so
        /// RenderTerrains(10, stage) is called, while 12 to 13 stays in band 1. The stage data is
        /// read for the current stage number on every call.
        /// </summary>
        public void MovePlayer(MapNode beforeMapNode, MapNode afterMapNode, bool force, bool excuteCallback){
            pm.prm.SetAttackGridActive(false);
            SetAnimatorTrigger("move", true);
            MoveCharacter(afterMapNode.x, afterMapNode.y, force, false, excuteCallback);
            
            // 아이템 습득 
            CheckItemGet(afterMapNode.x, afterMapNode.y);
            int currentStage = GameManager.Instance.currentStageNumber;
            StageModel stage = RepositoryManager.Instance.GetStageData(currentStage);
            int beforeWindow = beforeMapNode.y / 10;
            int afterWindow = afterMapNode.y / 10;
            if(beforeWindow != afterWindow){
                pm.mm.RenderTerrains(afterMapNode.y, stage);
            }
        }

        /// <summary>
        /// After a move, the attack grid is placed at the new cell and facing and shown again,
        /// because MovePlayer hid it. Then any stage events at the new cell are processed.
        /// </summary>
        public override void OnCharacterMoveComplete(){
            pm.prm.SetAttackGridPosition(this.mapNode, this.direction);
            pm.prm.SetAttackGridActive(true);
            CheckStageEvent(pm.mm.map);
        }

        public override void OnCharacterMoveCompleteAlways(){
            SoundManager.Instance.Play("player_move");
        }

        /// <summary>
        /// Only moves the attack grid to the new facing. Whether it is shown is left unchanged.
        /// </summary>
        public override void OnCharacterRotateComplete(){
            pm.prm.SetAttackGridPosition(this.mapNode, this.direction);
        }

        public void CheckItemGet(int _x, int _y){
            StartCoroutine(CheckItemGetCo(_x, _y));
        }
        
        /// <summary>
        /// Waits moveDuration so that pickup happens after the move, then handles every FieldItem
        /// listed at the given cell. Plain items are picked up. Craft items are bought with coins.
        /// When a new item replaces real equipment, the replaced item's id and durability are
        /// queued in addItem and dropped at the player's cell at the end.
        /// </summary>
        IEnumerator CheckItemGetCo(int _x, int _y){
            yield return new WaitForSeconds(moveDuration);

            List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(_x, _y));
            List<ObjectProperty> addItem = new List<ObjectProperty>();
            if(objects != null){
                foreach(GameObject o in objects){
                    if(o != null && o.GetComponent<FieldItem>() != null){
                        FieldItem item = o.GetComponent<FieldItem>();
                        
                        // craftItem 아님: 아이템 획득 처리
                        if(!item.isCraftItem){
                            // FieldItem 장비칸 해금 여부 판정 
                            if(item.itemType == ItemType.weapon && weapon.weaponType != WeaponType.fist){
                                if(pm.prm.equipmentSlots[pm.prm.weaponSlotIndex].isLocked){
                                    pm.pum.MakeCanvasMessageHud(
                                        this.gameObject.transform,
                                        "slot is locked",
                                        Color.black,
                                        Vector3.zero
                                    );
                                    continue;
                                }else{
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = weapon.itemId;
                                    temp.durability = pm.prm.weaponSlot.durability;
                                    addItem.Add(temp);                                
                                }
                            }else if(item.itemType == ItemType.tool && tool.toolType != ToolType.hand){
                                if(pm.prm.equipmentSlots[pm.prm.toolSlotIndex].isLocked){
                                    pm.pum.MakeCanvasMessageHud(
                                        this.gameObject.transform,
                                        "slot is locked",
                                        Color.black,
                                        Vector3.zero
                                    );
                                    continue;
                                }else{
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = tool.itemId;
                                    temp.durability = pm.prm.toolSlot.durability;
                                    addItem.Add(temp);   
                                }
                            }else if(item.itemType == ItemType.armor && !armor.itemId.Equals("body")){
                                if(pm.prm.equipmentSlots[pm.prm.armorSlotIndex].isLocked){
                                    pm.pum.MakeCanvasMessageHud(
                                        this.gameObject.transform,
                                        "slot is locked",
                                        Color.black,
                                        Vector3.zero
                                    );
                                    continue;
                                }else{
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = armor.itemId;
                                    temp.durability = pm.prm.armorSlot.durability;
                                    addItem.Add(temp);                                
                                }
                            }else if(item.itemType == ItemType.shield && !shield.itemId.Equals("lefthand")){
                                if(pm.prm.equipmentSlots[pm.prm.shieldSlotIndex].isLocked){
                                    pm.pum.MakeCanvasMessageHud(
                                        this.gameObject.transform,
                                        "slot is locked",
                                        Color.black,
                                        Vector3.zero
                                    );
                                    continue;
                                }else{
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = shield.itemId;
                                    temp.durability = pm.prm.shieldSlot.durability;
                                    addItem.Add(temp);                            
                                }
                            }else if(item.itemType == ItemType.helmet && !helmet.itemId.Equals("head")){
                                if(pm.prm.equipmentSlots[pm.prm.helmetSlotIndex].isLocked){
                                    pm.pum.MakeCanvasMessageHud(
                                        this.gameObject.transform,
                                        "slot is locked",
                                        Color.black,
                                        Vector3.zero
                                    );
                                    continue;
                                }else{
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = helmet.itemId;
                                    temp.durability = pm.prm.helmetSlot.durability;
                                    addItem.Add(temp);                              
                                }
                            }

                            // 아이템 습득 및 UI 업데이트
                            if(pm.prm.GiveItemToPlayer(
                                new ItemModel(item.itemType, item.itemId, item.itemName, item.itemDesc, item.quantity, item.value),
                                item.durability,
                                item.quantity)
                                ){
                                    // On a successful give, the field item is marked dead and a
                                    // pickup message is shown. The replaced equipment was queued
                                    // before this call, so it is dropped whether or not the give
                                    // succeeds.
                                    item.dead = true;
                                    SoundManager.Instance.Play("equipment");

                                    // Coins show their repository value instead of the quantity.
                                    // For example, a coin whose itemDictionary value is 5 shows
                                    // "+5" and the translated coin label.
                                    if(item.itemId.Equals("coin_yellow") || item.itemId.Equals("coin_red") || item.itemId.Equals("coin_blue")){
                                        ItemModel coin = RepositoryManager.Instance.itemDictionary[item.itemId];
                                        pm.pum.MakeCanvasMessageHud(this.gameObject.transform, "+" + coin.value + " " + LanguageManager.Instance.GetTranslate("ui_coin"), Color.black, Vector3.zero);
                                    }else{
                                        pm.pum.MakeCanvasMessageHud(this.gameObject.transform, "+" + item.quantity + " " + LanguageManager.Instance.GetTranslate(item.itemId), Color.black, Vector3.zero);
                                    }

                                    // The info panel is refreshed only when it is open.
                                    if(pm.pum.isInfoPanelActive){
                                        pm.pum.UpdateInfoPanel();
                                    }
                                }
                        }

                        // craftItem: 아이템 살 수 있는지 COIN 시세 판정 
                        else{
                            // The price entry is looked up in the dictionary that matches the item
                            // type. itemData stays null for any other type.
                            string itemIdentifier = item.itemId;
                            ItemModel itemData = null;
                            if(item.itemType == ItemType.weapon){
                                itemData = RepositoryManager.Instance.weaponDictionary[itemIdentifier];
                            }else if(item.itemType == ItemType.tool){
                                itemData = RepositoryManager.Instance.toolDictionary[itemIdentifier];
                            }else if(item.itemType == ItemType.armor){
                                itemData = RepositoryManager.Instance.armorDictionary[itemIdentifier];
                            }else if(item.itemType == ItemType.shield){
                                itemData = RepositoryManager.Instance.shieldDictionary[itemIdentifier];
                            }else if(item.itemType == ItemType.helmet){
                                itemData = RepositoryManager.Instance.helmetDictionary[itemIdentifier];
                            }else if(item.itemType == ItemType.potion){
                                itemData = RepositoryManager.Instance.potionDictionary[itemIdentifier];
                            }

                            int playerCoin = ScoreManager.Instance.GetCoinBalance();
                            bool isEnoughCoin = playerCoin >= itemData.price;

                            // Buying into a locked slot is refused before the coin check. The
                            // player bounces one cell opposite to the facing, for example facing
                            // Up bounces Down to y + 1, and the loop moves on to the next object.
                            if(
                                (item.itemType == ItemType.weapon && pm.prm.equipmentSlots[pm.prm.weaponSlotIndex].isLocked) ||
                                (item.itemType == ItemType.tool && pm.prm.equipmentSlots[pm.prm.toolSlotIndex].isLocked) ||
                                (item.itemType == ItemType.armor && pm.prm.equipmentSlots[pm.prm.armorSlotIndex].isLocked) ||
                                (item.itemType == ItemType.shield && pm.prm.equipmentSlots[pm.prm.shieldSlotIndex].isLocked) ||
                                (item.itemType == ItemType.helmet && pm.prm.equipmentSlots[pm.prm.helmetSlotIndex].isLocked)
                            )
                            {
                                Debug.Log("not enough coin");
                                Direction knockBackDirection = Direction.Up;
                                if(this.direction == Direction.Up){
                                    knockBackDirection = Direction.Down;
                                }else if(this.direction == Direction.Right){
                                    knockBackDirection = Direction.Left;
                                }else if(this.direction == Direction.Down){
                                    knockBackDirection = Direction.Up;
                                }else if(this.direction == Direction.Left){
                                    knockBackDirection = Direction.Right;
                                }
                                MapNode bounceMapNode = GetKnockBackMapNode(knockBackDirection);
                                
                                // The old cell is cleared before the bounce cell is marked. When
                                // GetKnockBackMapNode finds no free cell it returns the current
                                // node, and this order still leaves that cell marked as the
                                // player.
                                pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                                pm.mm.map.SetObjectData(bounceMapNode, MapObjectType.player);
                                pm.mm.map.UpdateGridValues(mapNode);
                                pm.mm.map.UpdateGridValues(bounceMapNode);
                                // force is true here, unlike the other MovePlayer calls in this
                                // class.
                                MovePlayer(mapNode, bounceMapNode, true, true);
                                pm.pum.MakeCanvasMessageHud(
                                    this.gameObject.transform,
                                    "slot is locked",
                                    Color.black,
                                    Vector3.zero
                                );
                                SoundManager.Instance.Play("material_shortage");
                                continue;
                            } 
                            else if(isEnoughCoin){
                                SoundManager.Instance.Play("coin_use");
                                ScoreManager.Instance.RemoveCoinFromBalance(itemData.price);
                                pm.pum.UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());

                                // 아이템 확정 획득
                                if(item.itemType == ItemType.weapon && weapon.weaponType != WeaponType.fist){
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = weapon.itemId;
                                    temp.durability = pm.prm.weaponSlot.durability;
                                    addItem.Add(temp);                                
                                }else if(item.itemType == ItemType.tool && tool.toolType != ToolType.hand){
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = tool.itemId;
                                    temp.durability = pm.prm.toolSlot.durability;
                                    addItem.Add(temp);   
                                }else if(item.itemType == ItemType.armor && !armor.itemId.Equals("body")){
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = armor.itemId;
                                    temp.durability = pm.prm.armorSlot.durability;
                                    addItem.Add(temp);                                
                                }else if(item.itemType == ItemType.shield && !shield.itemId.Equals("lefthand")){
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = shield.itemId;
                                    temp.durability = pm.prm.shieldSlot.durability;
                                    addItem.Add(temp);                            
                                }else if(item.itemType == ItemType.helmet && !helmet.itemId.Equals("head")){
                                    ObjectProperty temp = new ObjectProperty();
                                    temp.objectId = helmet.itemId;
                                    temp.durability = pm.prm.helmetSlot.durability;
                                    addItem.Add(temp);                             
                                }

                                if(pm.prm.GiveItemToPlayer(
                                    new ItemModel(item.itemType, item.itemId, item.itemName, item.itemDesc, item.quantity, item.value),
                                    item.durability,
                                    item.quantity)
                                    ){
                                        item.dead = true;
                                        SoundManager.Instance.Play("craft");

                                        pm.pum.MakeCanvasMessageHud(this.gameObject.transform, "+" + item.quantity + " " + LanguageManager.Instance.GetTranslate(item.itemId), Color.black, Vector3.zero);
                                }

                                // 아이템 사기
                                pm.om.UpdageCraftItemMessage();
                            }else{
                                // Not enough coins gives the same bounce as the locked case, plus
                                // a speech bubble, and shows the ad-and-coin wrapper with its
                                // buttons disabled through DisableAdAndCoinButton(5).
                                Debug.Log("not enough coin");
                                Direction knockBackDirection = Direction.Up;
                                if(this.direction == Direction.Up){
                                    knockBackDirection = Direction.Down;
                                }else if(this.direction == Direction.Right){
                                    knockBackDirection = Direction.Left;
                                }else if(this.direction == Direction.Down){
                                    knockBackDirection =  Direction.Up;
                                }else if(this.direction == Direction.Left){
                                    knockBackDirection = Direction.Right;
                                }
                                MapNode bounceMapNode = GetKnockBackMapNode(knockBackDirection);
                                
                                pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                                pm.mm.map.SetObjectData(bounceMapNode, MapObjectType.player);
                                pm.mm.map.UpdateGridValues(mapNode);
                                pm.mm.map.UpdateGridValues(bounceMapNode);
                                MovePlayer(mapNode, bounceMapNode, true, true);
                                Speak(string.Empty, LanguageManager.Instance.GetTranslate("sc_player_notenoughcoin"));
                                
                                SoundManager.Instance.Play("material_shortage");
                                pm.pum.adAndCoinWrapper.SetActive(true);
                                pm.pum.DisableAdAndCoinButton(5);
                            }
                        }
                    }
                }
            }
            
            // 아이템 필드에 남기기 
            if(addItem.Count > 0){
                // Each queued item is spawned as a field item on the player's node at the time the
                // coroutine reaches this loop, with the stored durability and a quantity of 1.
                for(int i = 0; i < addItem.Count; i++){
                    pm.om.SpawnObject(this.mapNode, MapObjectType.item, addItem[i], addItem[i].durability, 1, false);
                }
            }
        }

        /// <summary>
        /// Spends one durability on the given piece, but only when a real item is worn. Fist, hand,
        /// body, lefthand and head never wear. While ProcessDurability returns more than 0 only the
        /// slot UI changes. At 0 or below the item breaks, its visuals are cleared and its slot is
        /// unlocked.
        /// </summary>
        public void UseEquipmentDurability(ItemType itemType){
            if(itemType == ItemType.weapon && weapon.weaponType != WeaponType.fist){
                int remainDurability = pm.prm.weaponSlot.ProcessDurability();
                if(remainDurability > 0){
                    pm.pum.UpdateSlotDurability(pm.prm.weaponSlotIndex);
                }else{
                    // A broken weapon leaves the hands empty. The attack grid is rebuilt because
                    // the weapon property now returns fist with its own range, and the capacity
                    // HUD is hidden.
                    pm.prm.BreakItemInSlot(pm.prm.weaponSlotIndex);
                    pm.prm.ClearWeaponOrToolFromPlayer();
                    animator.SetBool("isEquipped", false);
                    pm.prm.UpdateAttackGrid();
                    SoundManager.Instance.Play("block");
                    pm.pum.MakeCanvasMessageHud(
                                            pm.prm.player.transform, 
                                            LanguageManager.Instance.GetTranslate("ui_" + itemType.ToString().ToLower()) + "  损坏", 
                                            Color.red, 
                                            new Vector3(0f, -1.5f, 0f)
                    );
                    pm.prm.equipmentSlots[pm.prm.weaponSlotIndex].isLocked = false;

                    capacityHUD.SetCapacityHUDActive(false);

                    // Stopping the saved reload keeps ReloadProjectileCo from refilling
                    // remainProjectile for a weapon that no longer exists.
                    if(reloadingCoroutine != null){
                        StopCoroutine(reloadingCoroutine);
                        isProjectileReloading = false;  
                    }           
                }
            }else if(itemType == ItemType.tool && tool.toolType != ToolType.hand){
                int remainDurability = pm.prm.toolSlot.ProcessDurability();
                if(remainDurability > 0){
                    pm.pum.UpdateSlotDurability(pm.prm.toolSlotIndex);
                }else{
                    pm.prm.BreakItemInSlot(pm.prm.toolSlotIndex);
                    
                    // When the tool breaks, a real weapon, if one is equipped, takes its place in
                    // hand. Otherwise the hands are cleared and the equipped animation flag is
                    // dropped.
                    if(weapon.weaponType != WeaponType.fist)
                        pm.prm.SetWeaponOrToolToPlayer(weapon);    
                    else{
                        pm.prm.ClearWeaponOrToolFromPlayer();
                        animator.SetBool("isEquipped", false);
                    }

                    SoundManager.Instance.Play("block");
                    pm.prm.equipmentSlots[pm.prm.toolSlotIndex].isLocked = false;
                }
            }else if(itemType == ItemType.armor && !armor.itemId.Equals("body")){
                int remainDurability = pm.prm.armorSlot.ProcessDurability();
                if(remainDurability > 0){
                    pm.pum.UpdateSlotDurability(pm.prm.armorSlotIndex);
                }else{                    
                    pm.prm.BreakItemInSlot(pm.prm.armorSlotIndex);
                    pm.prm.ClearArmorFromPlayer();
                    SoundManager.Instance.Play("block");
                    pm.prm.equipmentSlots[pm.prm.armorSlotIndex].isLocked = false;
                }
            }else if(itemType == ItemType.shield && !shield.itemId.Equals("lefthand")){
                int remainDurability = pm.prm.shieldSlot.ProcessDurability();
                if(remainDurability > 0){
                    pm.pum.UpdateSlotDurability(pm.prm.shieldSlotIndex);
                }else{
                    pm.prm.BreakItemInSlot(pm.prm.shieldSlotIndex);
                    pm.prm.ClearShieldFromPlayer();
                    SoundManager.Instance.Play("block");
                    pm.prm.equipmentSlots[pm.prm.shieldSlotIndex].isLocked = false;
                }
            }else if(itemType == ItemType.helmet && !helmet.itemId.Equals("head")){
                int remainDurability = pm.prm.helmetSlot.ProcessDurability();
                if(remainDurability > 0){
                    pm.pum.UpdateSlotDurability(pm.prm.helmetSlotIndex);
                }else{
                    pm.prm.BreakItemInSlot(pm.prm.helmetSlotIndex);
                    pm.prm.ClearHelmetFromPlayer(true);
                    SoundManager.Instance.Play("block");
                    pm.prm.equipmentSlots[pm.prm.helmetSlotIndex].isLocked = false;
                }
            }
        }

        /// <summary>
        /// Resolves the swing that Action triggered. Tree and rock targets take tool damage:
        /// efficiency, doubled when the tool matches the target (axe on tree, pickaxe on rock). For
        /// example, efficiency 3 gives 6 for an axe on a tree and 3 for an axe on a rock. Only the
        /// first matching FieldThing is hit.
        /// </summary>
        public void Attack(){
            ThingType thingType = IsThingFrontOfPlayer(direction, pm.mm.map);
            if(thingType == ThingType.tree || thingType == ThingType.rock){
                MapNode interactionMapNode = GetInteractionGrid(direction, pm.mm.map);
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(interactionMapNode.x, interactionMapNode.y));
                if(objects != null){
                    foreach(GameObject obj in objects){
                        FieldThing fieldThing = obj.GetComponent<FieldThing>();
                        if(fieldThing != null){
                            if(fieldThing.thingType == ThingType.tree){
                                Tree tree = (Tree)fieldThing;
                                tree.TakeDamage(
                                    (tool.toolType == ToolType.axe) ? tool.stats.efficiency * 2 : tool.stats.efficiency,
                                    direction,
                                    false,
                                    gameObject.tag
                                );

                                if(tool.toolType == ToolType.axe){
                                    SoundManager.Instance.Play("axe_chop");
                                }else if(tool.toolType == ToolType.pickaxe){
                                    SoundManager.Instance.Play("punch");
                                }else if(tool.toolType == ToolType.hand){
                                    SoundManager.Instance.Play("punch");
                                }

                                UseEquipmentDurability(ItemType.tool);
                                StartCoroutine(AttackCo());
                                break;
                            }else if(fieldThing.thingType == ThingType.rock){
                                Rock rock = (Rock)fieldThing;
                                rock.TakeDamage(
                                    (tool.toolType == ToolType.pickaxe) ? tool.stats.efficiency * 2 : tool.stats.efficiency,
                                    direction,
                                    false,
                                    gameObject.tag
                                );
                                
                                if(tool.toolType == ToolType.pickaxe){
                                    SoundManager.Instance.Play("pickaxe_chop");
                                }else if(tool.toolType == ToolType.axe){
                                    SoundManager.Instance.Play("punch");
                                }else if(tool.toolType == ToolType.hand){
                                    SoundManager.Instance.Play("punch");
                                }
                                
                                UseEquipmentDurability(ItemType.tool);
                                StartCoroutine(AttackCo());
                                break;
                            }
                        }
                    }
                }
            }else{
                // Every weapon swing spawns the slash effect first. Bow and crossbow then fire a
                // projectile and wear the weapon. The other weapon types hit the attack grid
                // directly.
                SlashEffect();

                if(weapon.weaponType == WeaponType.bow || weapon.weaponType == WeaponType.crossbow){
                    FireProjectile();
                    UseEquipmentDurability(ItemType.weapon);
                    StartCoroutine(AttackCo());
                }else{
                    if(weapon.weaponType == WeaponType.fist)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.dagger)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.longsword)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.broadsword)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.waraxe)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.warhammer)
                        SoundManager.Instance.Play("warhammer");
                    else if(weapon.weaponType == WeaponType.spear)
                        SoundManager.Instance.Play("dagger2");
                    else if(weapon.weaponType == WeaponType.shotgun){
                        // The shotgun hits the attack grid like a melee weapon but still spends
                        // one shot from the magazine.
                        UseProjectile();
                        SoundManager.Instance.Play("shotgun");
                    }

                    // The same cell list is sent to pm.em and pm.om with buffedAttack as damage,
                    // the facing, and the weapon's knockback flag, so enemies and field objects on
                    // those cells are hit by the same swing.
                    List<MapNode> attackGrids = GetAttackGrid(weapon, direction, pm.mm.map);
                    pm.em.AttackOnGrids(
                        attackGrids,
                        false,
                        buffedAttack,
                        direction,
                        weapon.isKnockBack,
                        gameObject.tag
                    );
                    pm.om.AttackOnGrids(
                        attackGrids,
                        buffedAttack,
                        direction,
                        weapon.isKnockBack,
                        gameObject.tag
                    );
                    
                    // Fists never wear, and UseEquipmentDurability would skip them anyway.
                    // AttackCo is then started, and it lets Action accept input again.
                    if(weapon.weaponType != WeaponType.fist){
                        UseEquipmentDurability(ItemType.weapon);
                    }
                    StartCoroutine(AttackCo());
                }
            }
        }

        /// <summary>
        /// Clears the attack lock after half of attackDuration. For example, normal speed gives 0.4
        /// / 2 = 0.2 s and veryfast gives 0.1 s.
        /// </summary>
        private IEnumerator AttackCo(){
            yield return new WaitForSeconds(attackDuration / 2f);
            isPlayerAttacking = false;
        }

        /// <summary>
        /// Weapon range offsets are stored for an Up facing and rotated for the others: Right maps
        /// (x,y) to (−y,x), Down to (−x,−y), Left to (y,−x). For example, offset (0,−2), two cells
        /// ahead when facing Up, becomes (+2,0) facing Right and (−2,0) facing Left. Offsets that
        /// land off the map are skipped.
        /// </summary>
        private bool IsEnemyInRange(WeaponModel _weapon, Direction _direction, Map map){
            foreach(MapNode mn in _weapon.range){
                MapNode interactiveMapNode = new MapNode(0, 0);
                if(_direction == Direction.Up){
                    interactiveMapNode = new MapNode(mapNode.x + mn.x, mapNode.y + mn.y);
                }
                else if(_direction == Direction.Right){
                    interactiveMapNode = new MapNode(mapNode.x - mn.y, mapNode.y + mn.x);
                }
                else if(_direction == Direction.Down){
                    interactiveMapNode = new MapNode(mapNode.x - mn.x, mapNode.y - mn.y);
                }
                else if(_direction == Direction.Left){
                    interactiveMapNode = new MapNode(mapNode.x + mn.y, mapNode.y - mn.x);
                }

                if(interactiveMapNode.x < 0 || map.width <= interactiveMapNode.x || interactiveMapNode.y < 0 || map.height <= interactiveMapNode.y) continue;

                // For single-hit weapons the range list is read in order, so an obstacle met
                // before any enemy blocks the attack and returns false. Multi-hit weapons ignore
                // obstacles and return true on any enemy.
                if(!_weapon.isMultipleHit){
                    if(pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.obstacle){
                        return false;
                    }
                    else if(pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.enemy){
                        return true;
                    }
                }else{
                    if(pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.enemy){
                        return true;
                    }
                }
            }
            
            return false;        
        }

        /// <summary>
        /// Looks one cell ahead and returns the thingType of the first object there that has a
        /// FieldThing component. It returns none when the cell is off the map or holds no such
        /// object.
        /// </summary>
        private ThingType IsThingFrontOfPlayer(Direction _direction, Map map){
            MapNode interactiveMapNode = new MapNode(0, 0);
            if(_direction == Direction.Up){
                interactiveMapNode = new MapNode(mapNode.x, mapNode.y - 1);
            }
            else if(_direction == Direction.Right){
                interactiveMapNode = new MapNode(mapNode.x + 1, mapNode.y);
            }
            else if(_direction == Direction.Down){
                interactiveMapNode = new MapNode(mapNode.x, mapNode.y + 1);
            }
            else if(_direction == Direction.Left){
                interactiveMapNode = new MapNode(mapNode.x - 1, mapNode.y);
            }

            if(interactiveMapNode.x < 0 || map.width <= interactiveMapNode.x 
                || interactiveMapNode.y < 0 || map.height <= interactiveMapNode.y)
                    return ThingType.none;
            else{
                List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(interactiveMapNode.x, interactiveMapNode.y));
                if(objects != null){
                    foreach(GameObject o in objects){
                        if(o.GetComponent<FieldThing>() != null){
                            FieldThing fieldThing = o.GetComponent<FieldThing>();
                            return fieldThing.thingType;
                        }
                    }
                }

                return ThingType.none;    
            }
        }

        /// <summary>
        /// Like the lookup above, but returns the player's own node when the cell ahead is off the
        /// map. FireProjectile and SlashEffect use the result as a placement cell.
        /// </summary>
        public MapNode GetInteractionGrid(Direction _direction, Map map){
            MapNode interactiveMapNode = new MapNode(0, 0);
            if(_direction == Direction.Up){
                interactiveMapNode = new MapNode(mapNode.x, mapNode.y - 1);
            }
            else if(_direction == Direction.Right){
                interactiveMapNode = new MapNode(mapNode.x + 1, mapNode.y);
            }
            else if(_direction == Direction.Down){
                interactiveMapNode = new MapNode(mapNode.x, mapNode.y + 1);
            }
            else if(_direction == Direction.Left){
                interactiveMapNode = new MapNode(mapNode.x - 1, mapNode.y);
            }

            if(interactiveMapNode.x < 0 || map.width <= interactiveMapNode.x 
                || interactiveMapNode.y < 0 || map.height <= interactiveMapNode.y)
                    return this.mapNode;    
            else{
                return interactiveMapNode;
            }
        }

        /// <summary>
        /// Uses the same rotation as IsEnemyInRange. For a single-hit weapon the list is cut after
        /// the first enemy or obstacle, keeping that cell. For example, cells in range order A
        /// (empty), B (enemy), C (enemy) give [A, B]. The loop variable mapNode hides the field of
        /// the same name inside that loop.
        /// </summary>
        private List<MapNode> GetAttackGrid(WeaponModel _weapon, Direction _direction, Map map){
            List<MapNode> interactiveMapNodes = new List<MapNode>();
            foreach(MapNode mn in _weapon.range){
                MapNode interactiveMapNode = new MapNode(0, 0);
                if(_direction == Direction.Up){
                    interactiveMapNode = new MapNode(mapNode.x + mn.x, mapNode.y + mn.y);
                }
                else if(_direction == Direction.Right){
                    interactiveMapNode = new MapNode(mapNode.x - mn.y, mapNode.y + mn.x);
                }
                else if(_direction == Direction.Down){
                    interactiveMapNode = new MapNode(mapNode.x - mn.x, mapNode.y - mn.y);
                }
                else if(_direction == Direction.Left){
                    interactiveMapNode = new MapNode(mapNode.x + mn.y, mapNode.y - mn.x);
                }

                if(interactiveMapNode.x < 0 || map.width <= interactiveMapNode.x || interactiveMapNode.y < 0 || map.height <= interactiveMapNode.y) continue;
                interactiveMapNodes.Add(interactiveMapNode);
            }

            // 적이나 장애물에 부딪히면 리턴
            if(!_weapon.isMultipleHit){
                List<MapNode> trimmedMapNode = new List<MapNode>();
                
                foreach(MapNode mapNode in interactiveMapNodes){
                    trimmedMapNode.Add(mapNode);

                    if(map.objects[mapNode.x, mapNode.y] == (int)MapObjectType.enemy || map.objects[mapNode.x, mapNode.y] == (int)MapObjectType.obstacle)
                        break;
                }

                return trimmedMapNode;
            }

            return interactiveMapNodes;
        }

        /// <summary>
        /// Hits from the "Player" tag, hits after death and hits during the invincible flash are
        /// ignored. Otherwise armor, shield and helmet each wear by one before the block roll, so
        /// blocked hits also cost durability. The piece in the slot last selected in pm.pum is worn
        /// last.
        /// </summary>
        public override void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from){
            if(from.Equals("Player"))
                return;

            if(dead)
                return;

            if(isPlayerInvincible)
                return;

            if(pm.pum.lastSelectSlotIndex == pm.prm.helmetSlotIndex){
                UseEquipmentDurability(ItemType.armor);
                UseEquipmentDurability(ItemType.shield);
                UseEquipmentDurability(ItemType.helmet);
            }else if(pm.pum.lastSelectSlotIndex == pm.prm.armorSlotIndex){
                UseEquipmentDurability(ItemType.helmet);
                UseEquipmentDurability(ItemType.shield);
                UseEquipmentDurability(ItemType.armor);
            }else if(pm.pum.lastSelectSlotIndex == pm.prm.shieldSlotIndex){
                UseEquipmentDurability(ItemType.helmet);
                UseEquipmentDurability(ItemType.armor);
                UseEquipmentDurability(ItemType.shield);
            }else{
                UseEquipmentDurability(ItemType.armor);
                UseEquipmentDurability(ItemType.shield);
                UseEquipmentDurability(ItemType.helmet);
            }

            // The block chance in percent is defense / 40 × 50, truncated. For example, 16 defense
            // gives 20, 40 gives 50, and 80 or more gives a roll of at least 100, so every hit is
            // blocked.
            float prob = defense / 40f * 50f;
            int roll = (int)prob;
            bool isBlock = Random.Range(0, 100) < roll;

            if(!isBlock){
                pm.cc.Shake(0.05f, 0.2f);
                DamageEffect();
                SoundManager.Instance.Play("player_damage");

                // Knockback applies only when the player is standing still, the hit asks for it,
                // and the hit is not lethal. For example, 10 health against 10 damage gives no
                // knockback, and the player dies in place. The target cell is claimed the same way
                // as in a bounce, before MovePlayer runs.
                if(!isCharacterMoving && isKnockBack && health > damage){
                    MapNode knockBackMapNode = GetKnockBackMapNode(_direction);

                    pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                    pm.mm.map.SetObjectData(knockBackMapNode, MapObjectType.player);
                    pm.mm.map.UpdateGridValues(mapNode);
                    pm.mm.map.UpdateGridValues(knockBackMapNode);

                    MovePlayer(mapNode, knockBackMapNode, false, true);
                }

                pm.pum.MakeCanvasMessageHud(this.gameObject.transform, damage.ToString(), Color.red, Vector3.zero);
                // Health drops by the full damage, with no defense reduction. Defense only affects
                // the block roll above.
                health -= damage;
                pm.pum.UpdateHealthUI();

                if(health <= 0 && !dead){
                    Die(from);
                }
            }else{
                pm.pum.MakeCanvasMessageHud(this.gameObject.transform, LanguageManager.Instance.GetTranslate("ui_block"), Color.green, Vector3.zero);
                SoundManager.Instance.Play("block");
            }
        }

        /// <summary>
        /// Returns the cell one step in the given direction when it is on the map and passes the
        /// same terrain and object test that Action uses for stepping. Otherwise it returns the
        /// current node, so a blocked knockback leaves the player in place.
        /// </summary>
        public MapNode GetKnockBackMapNode(Direction _direction){
            MapNode interactiveMapNode = new MapNode(mapNode.x, mapNode.y);
            if(_direction == Direction.Up){
                interactiveMapNode.y--;
            }
            else if(_direction == Direction.Right){
                interactiveMapNode.x++;
            }
            else if(_direction == Direction.Down){
                interactiveMapNode.y++;
            }
            else if(_direction == Direction.Left){
                interactiveMapNode.x--;
            }

            // 범위이탈
            if(interactiveMapNode.x < 0 || pm.mm.map.width - 1 < interactiveMapNode.x 
                || interactiveMapNode.y < 0 || pm.mm.map.height - 1 < interactiveMapNode.y
            ) return this.mapNode;
            
            // 이동 가능
            if(pm.mm.map.terrain[interactiveMapNode.x, interactiveMapNode.y] < (int)MapTerrainType.block){
                if(pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.empty 
                    || pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.support 
                    || pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.stage_event 
                    || pm.mm.map.objects[interactiveMapNode.x, interactiveMapNode.y] == (int)MapObjectType.exit
                ){
                    return interactiveMapNode;
                }
            }
            
            // 이동 불가능
            return this.mapNode;
        }

        /// <summary>
        /// The effect is turned in 90° steps about y to match the facing: Up 0, Right 90, Down 180,
        /// Left 270. It is placed on the cell ahead of pm.prm.player's facing. Fist, bow, crossbow
        /// and shotgun match no prefab, so no effect is made for them.
        /// </summary>
        public void SlashEffect(){
            Quaternion rotation = Quaternion.identity;
            if(direction == Direction.Up){
                rotation = Quaternion.Euler(0, 0, 0);
            }else if(direction == Direction.Right){
                rotation = Quaternion.Euler(0, 90, 0);
            }else if(direction == Direction.Down){
                rotation = Quaternion.Euler(0, 180, 0); 
            }else if(direction == Direction.Left){
                rotation = Quaternion.Euler(0, 270, 0); 
            }

            GameObject effect = null;

            if(weapon.weaponType == WeaponType.broadsword || weapon.weaponType == WeaponType.waraxe){
                MapNode interactionGrid = GetInteractionGrid(pm.prm.player.direction, pm.mm.map);
                effect = Instantiate(broadSwordEffect, pm.mm.GetPositionFromMapNode(interactionGrid), rotation);
            }
            else if(weapon.weaponType == WeaponType.longsword || weapon.weaponType == WeaponType.warhammer){
                MapNode interactionGrid = GetInteractionGrid(pm.prm.player.direction, pm.mm.map);
                effect = Instantiate(longSwordEffect, pm.mm.GetPositionFromMapNode(interactionGrid), rotation);
            }
            else if(weapon.weaponType == WeaponType.spear){
                MapNode interactionGrid = GetInteractionGrid(pm.prm.player.direction, pm.mm.map);
                effect = Instantiate(spearEffect, pm.mm.GetPositionFromMapNode(interactionGrid), rotation);
            }
            
            if(weapon.weaponType == WeaponType.dagger){
                MapNode interactionGrid = GetInteractionGrid(pm.prm.player.direction, pm.mm.map);
                effect = Instantiate(daggerEffect, pm.mm.GetPositionFromMapNode(interactionGrid), rotation);
            }

            if(effect != null){
                ParticleSystem ps = effect.GetComponentInChildren<ParticleSystem>();
                ps.startColor = Color.white;
            }
        }

        /// <summary>
        /// Sets the invincibility flag before the flash starts, so a second hit in the same frame
        /// is already ignored.
        /// </summary>
        public void DamageEffect(){
            isPlayerInvincible = true;
            StartCoroutine(DamageEffectCo());
        }

        /// <summary>
        /// Eight cycles of 0.0625 s damaged plus 0.0625 s original last 8 × 0.125 = 1 second of
        /// invincibility. Renderers on the EquipItem layer keep their materials throughout.
        /// </summary>
        IEnumerator DamageEffectCo(){
            for(int i = 0; i < 8; i++){
                for(int j = 0; j < bodyRenderer.Length; j++){
                    if(bodyRenderer[j].gameObject.layer == LayerMask.NameToLayer("EquipItem"))
                        continue;

                    bodyRenderer[j].material = damagedMaterial;
                }
                yield return new WaitForSeconds(0.0625f);
                for(int j = 0; j < bodyRenderer.Length; j++){
                    if(bodyRenderer[j].gameObject.layer == LayerMask.NameToLayer("EquipItem"))
                        continue;

                    bodyRenderer[j].material = originalMaterial;
                }
                yield return new WaitForSeconds(0.0625f);
            }

            isPlayerInvincible = false;
        }

        /// <summary>
        /// Marks the player dead and records the attacker's tag. If GameManager reports the player
        /// was already revived, the run ends: the best score is updated when beaten, the camera
        /// clamp is released and GameOver is called. Otherwise the fall animation plays at normal
        /// speed, the dead panel drops, and the camera zooms to basicCameraSize minus 2.
        /// </summary>
        protected override  void Die(string from){
            dead = true;
            pm.prm.isPlayerDead = true;
            pm.lastHitFrom = from;

            if(GameManager.Instance.isPlayerRevived){
                pm.isGamePlaying = false;
                deathRing.gameObject.SetActive(false);
                pm.prm.SetAttackGridActive(false);

                // 최종 스코어 처리
                pm.pum.GameOverWithoutRevive();
                if(ScoreManager.Instance.GetScore() > ScoreManager.Instance.GetBestScore()){
                    ScoreManager.Instance.SetBestScore(ScoreManager.Instance.GetScore());
                }

                // 게임오버 시퀀스 시작
                pm.cc.clamp = false;
                pm.GameOver();
            }
            else{
                pm.isGamePlaying = false;
                animator.speed = 1f;
                animator.SetTrigger("fall");
                pm.prm.SetAttackGridActive(false);

                // 스테이지 1패 + 최종스코어UI
                pm.pum.DeadPanelFall();
                pm.cc.clamp = false;
                pm.cc.Zoom(pm.cc.basicCameraSize - 2f, 1f);                  
            }
        }
        /// <summary>
        /// The message HUD is created on first use at hudOffset and then reused, with only its text
        /// updated on later calls.
        /// </summary>
        public void Speak(string title, string message){
            if(messageHUD == null){
                this.messageHUD = pm.pum.MakeMessageHUD(this.gameObject.transform, title, message, this.hudOffset, false);
            }else{
                this.messageHUD.UpdateMessageUI(title, message);
            }
        }

        /// <summary>
        /// Passes the message of every StageEvent on the player's current cell to
        /// pm.ProcessStageEvent, in list order.
        /// </summary>
        private void CheckStageEvent(Map map){
            MapNode nodePosition = this.mapNode;
            
            List<GameObject> objects = pm.om.GetObjectsFromDic(new MapNode(nodePosition.x, nodePosition.y));
            if(objects != null){
                foreach(GameObject o in objects){
                    if(o.GetComponent<StageEvent>() != null){
                        StageEvent stageEvent = o.GetComponent<StageEvent>();
                        pm.ProcessStageEvent(stageEvent.message);
                    }
                }
            }
        }

        /// <summary>
        /// Attack speed sets both animator speed and attackDuration, and their product stays at
        /// about 0.4: veryfast 2 × 0.2, fast 1.3333 × 0.3, normal 1 × 0.4, slow 0.8 × 0.5, veryslow
        /// 0.6666 × 0.6. Interactions, including the move trigger sent by MovePlayer, force speed 1
        /// and duration 0.4, so every step resets attackDuration.
        /// </summary>
        private void SetAnimatorTrigger(string name, bool isInteraction){
            if(weapon.stats.attackSpeed == AttackSpeed.veryfast){
                animator.speed = 2f;
                attackDuration = 0.2f;
            }else if(weapon.stats.attackSpeed == AttackSpeed.fast){
                animator.speed = 1.3333f;
                attackDuration = 0.3f;
            }else if(weapon.stats.attackSpeed == AttackSpeed.normal){
                animator.speed = 1f;
                attackDuration = 0.4f;
            }else if(weapon.stats.attackSpeed == AttackSpeed.slow){
                animator.speed = 0.8f;
                attackDuration = 0.5f;
            }else if(weapon.stats.attackSpeed == AttackSpeed.veryslow){
                animator.speed = 0.6666f;
                attackDuration = 0.6f;
            }

            if(isInteraction){
                animator.speed = 1f;
                attackDuration = 0.4f;
            }

            // Only the move trigger flips the leg flag, and it does so before the trigger fires,
            // so the animator already sees the new leg when the step starts.
            if(name.Equals("move")){
                isRightLeg = !isRightLeg;
                animator.SetBool("isRightLeg", isRightLeg);
            }
            
            animator.SetTrigger(name);
        }
    }
}
