/*
 * Drives one grid-based enemy. A coroutine loop ticks every stepTime seconds: it attacks when the
 * player sits inside the weapon's rotated range, and otherwise turns or requests a path according
 * to the enemy's movement and rotation types. Path results come back through OnPathFound, which
 * claims the next tile in the shared map's object layer before moving, and the move-complete
 * overrides restart the loop or re-parent the enemy to a map sector. Incoming damage passes shield
 * and defense checks before the base TakeDamage, and once dead the object drops its carried item,
 * leaves the manager's list and deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using Zentabex;
using Pathfinding;
using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Members such as pm, mapNode, direction, health, body, dead and MoveCharacter are inherited,
    /// not declared here.
    /// </summary>
    public class Enemy : LivingEntity
    {
        /// <summary>
        /// Renderers under body that are not on particle-system objects; these are the ones
        /// DamageEffectCo recolours.
        /// </summary>
        private Renderer[] bodyRenderer;
        private Material[] bodyMaterial;
        public Material damagedMaterial;
        /// <summary>
        /// Overwritten in Awake with the first body renderer's material, which DamageEffectCo puts
        /// back on every renderer after a hit.
        /// </summary>
        public Material originalMaterial;

        public Animator animator;
        public EnemyModel data;

        /// <summary>
        /// The entity being hunted; Init sets it to the player, and every distance, sight and
        /// direction check measures against its mapNode.
        /// </summary>
        public Entity mapNodeTarget;
        public EnemyWeaponModel weapon;

        /// <summary>
        /// Last accepted path; each result moves the enemy at most onto path[0], and a later Think
        /// tick requests a fresh path.
        /// </summary>
        public MapNode[] path;
        private int targetIndex;

        /// <summary>
        /// Object id of an item spawned on the enemy's tile when it is destroyed; null or empty
        /// drops nothing.
        /// </summary>
        public string contents;

        public bool isBoss;
        public HealthHUD healthHUD;
        public Vector3 hudOffset;

        public ParticleSystem deathEffect;
        public ParticleSystem shieldBreakEffect;

        public Projectile bowProjectile;
        public LayerMask attackMask;

        /// <summary>
        /// Seconds an attack should last; the animator speed is set to its reciprocal, so 0.5 plays
        /// the clip at double speed.
        /// </summary>
        public float attackDuration = 1f;
        /// <summary>
        /// Wait between Think ticks.
        /// </summary>
        public float stepTime = 1f;

        public AttackEffect attackEffect;

        /// <summary>
        /// Attack, damage and death sounds are skipped when their key is an empty string; the move
        /// sound is always played.
        /// </summary>
        public string attackSound = "enemy_attack";
        public string damageSound = "enemy_damage";
        public string deathSound = "enemy_death";
        public string moveSound = "enemy_move";

        public delegate void DeathAction(string message);
        /// <summary>
        /// Raised from Die with "boss" or "enemy"; Die invokes it directly, so a handler must be
        /// attached before the enemy can die.
        /// </summary>
        public event DeathAction OnDeath;

        /// <summary>
        /// Result of the previous sight check; Think compares it with the fresh one so the
        /// exclamation shows only on the tick the player first comes into sight.
        /// </summary>
        private bool isPlayerInSight;

        public Transform exclamationPrefab;
        /// <summary>
        /// Sector the enemy is parented under, one per 10 rows of y; Init sets it and
        /// OnCharacterMoveCompleteAlways keeps it current.
        /// </summary>
        private int currentSectorIndex;

        /// <summary>
        /// Handle to the running Think coroutine, so StartThink can stop an earlier loop before
        /// starting a new one.
        /// </summary>
        private Coroutine thinkCoroutine;

        void Awake()
        {
            // Particle-system objects are left out so a hit flash never recolours effects attached
            // to the body.
            Renderer[] allChildren = body.GetComponentsInChildren<Renderer>();

            List<Renderer> modifyChildren = new List<Renderer>();

            for (int i = 0; i < allChildren.Length; i++)
            {
                if (allChildren[i].gameObject.GetComponent<ParticleSystem>() == null)
                {
                    modifyChildren.Add(allChildren[i].GetComponent<Renderer>());
                }
            }

            bodyRenderer = modifyChildren.ToArray();

            // Needs at least one non-particle renderer under body; index 0 supplies the material
            // restored after every flash.
            originalMaterial = bodyRenderer[0].material;

            bodyMaterial = new Material[bodyRenderer.Length];

            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyMaterial[i] = new Material(bodyRenderer[i].material);
            }
        }

        void Start()
        {
            // A random 0 to 1 second delay staggers the first ticks, so enemies spawned together
            // do not all act in the same frame.
            Invoke("StartThink", Random.Range(0f, 1f));
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
            // Deactivation ends the Think loop; StartThink must be called again to resume it.
            StopThink();
        }

        public void StartThink()
        {
            // Unity cannot start a coroutine on an inactive object, so the call is logged and
            // skipped instead.
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("enemy is inactive so skip StartThink()");
                return;
            }
            // Stopping the earlier loop keeps one Think per enemy and also restarts its stepTime
            // wait.
            if (thinkCoroutine != null)
            {
                StopCoroutine(thinkCoroutine);
            }
            thinkCoroutine = StartCoroutine("Think");
        }

        public void StopThink()
        {
            StopCoroutine("Think");
            thinkCoroutine = null;
        }

        void Update()
        {
            // Polled every frame; once the base class marks the enemy dead it is torn down here,
            // and the deactivation in DestroyEnemy stops further Updates.
            if (dead == true)
            {
                DestroyEnemy();
            }
        }

        public void Init(MapNode grid, Direction _direction, Entity playerEntity, string contents)
        {
            // The base overload places the enemy on grid facing _direction; the weapon model is
            // then built from data.
            Init(grid, _direction);

            mapNodeTarget = playerEntity;

            EnemyWeaponModel _weapon = new EnemyWeaponModel(data.weaponType, data.attack);
            weapon = _weapon;
            // InitRange fills weapon.range, which IsPlayerInRange and GetAttackGrid read, so it
            // must run before the first Think tick.
            weapon.InitRange();

            this.contents = contents;

            // Integer division by 10, e.g. row y = 27 gives sector 2.
            currentSectorIndex = grid.y / 10;
        }

        IEnumerator Think()
        {
            // Runs until this enemy dies, the stage is cleared or the player dies; after that only
            // StartThink begins a new loop.
            while (dead == false && pm.isStageCleared == false && pm.prm.isPlayerDead == false)
            {
                // The wait comes first, so every decision reads the map as it stands stepTime
                // seconds after the previous one.
                yield return new WaitForSeconds(stepTime);

                // True when the player occupies a tile of the weapon pattern as rotated to the
                // current facing, with no wall earlier in the range list.
                if (IsPlayerInRange(weapon, direction, pm.mm.map))
                {
                    // attack direction = direction
                    if (GetAttackDirection() == direction)
                    {
                        // Facing already matches, so the attack plays at once, at a speed fitted
                        // to attackDuration.
                        animator.speed = 1f / attackDuration;
                        
                        // Fist, spear, firebreath and longsword share the "attack" trigger, bow
                        // uses "bow", and any other weapon type fires no trigger.
                        if (data.weaponType == EnemyWeaponType.fist)
                        {
                            animator.SetTrigger("attack");
                        }
                        else if (data.weaponType == EnemyWeaponType.spear)
                        {
                            animator.SetTrigger("attack");
                        }
                        else if (data.weaponType == EnemyWeaponType.firebreath)
                        {
                            animator.SetTrigger("attack");
                        }
                        else if (data.weaponType == EnemyWeaponType.longsword)
                        {
                            animator.SetTrigger("attack");
                        }
                        else if (data.weaponType == EnemyWeaponType.bow)
                        {
                            animator.SetTrigger("bow");
                        }

                        // Only the visual effect is shown here; the hit itself is applied by
                        // Attack, which nothing in this class calls.
                        AttackEffect();
                    }
                    // attack direction != direction
                    else
                    {
                        // turnandmove turns in half the rotation time and attacks on the same
                        // tick; turnthenmove spends the whole tick turning, so the attack waits
                        // for a later tick.
                        if (data.rotationType == EnemyRotationType.turnandmove)
                        {
                            RotateBody(GetAttackDirection(), rotationDuration * 0.5f, data.hasDirection, false);

                            animator.speed = 1f / attackDuration;
                            if (data.weaponType == EnemyWeaponType.fist)
                            {
                                animator.SetTrigger("attack");
                            }
                            else if (data.weaponType == EnemyWeaponType.spear)
                            {
                                animator.SetTrigger("attack");
                            }
                            else if (data.weaponType == EnemyWeaponType.firebreath)
                            {
                                animator.SetTrigger("attack");
                            }
                            else if (data.weaponType == EnemyWeaponType.longsword)
                            {
                                animator.SetTrigger("attack");
                            }
                            else if (data.weaponType == EnemyWeaponType.bow)
                            {
                                animator.SetTrigger("bow");
                            }

                            AttackEffect();
                        }
                        else if(data.rotationType == EnemyRotationType.turnthenmove)
                        {
                            RotateBody(GetAttackDirection(), rotationDuration, data.hasDirection, false);
                        }
                        
                    }
                }
                else
                {
                    // Copy the previous flag before IsPlayerInSight overwrites the field; the
                    // local of the same name shadows it from here on.
                    bool _isPlayerInSight = this.isPlayerInSight;
                    bool isPlayerInSight = IsPlayerInSight(data.sight);

                    // The exclamation appears only on the change from out of sight to in sight,
                    // not on every tick the player stays visible.
                    if (_isPlayerInSight == false && isPlayerInSight == true)
                    {
                        MakeExclamation();
                    }

                    if (isPlayerInSight == true)
                    {
                        if (data.movementType == EnemyMovementType.trace)
                        {
                            // Adjacent at Manhattan distance 1 but not in range means the enemy
                            // faces the wrong way, so it turns toward the player instead of
                            // pathing onto the player's tile.
                            if (GetDistanceBetweenEnemyAndPlayer() == 1)
                            {
                                if (data.rotationType == EnemyRotationType.turnandmove)
                                {
                                    RotateBody(GetAttackDirection(), rotationDuration * 0.5f, data.hasDirection, false);

                                    animator.speed = 1f / attackDuration;
                                    if (data.weaponType == EnemyWeaponType.fist)
                                    {
                                        animator.SetTrigger("attack");
                                    }
                                    else if (data.weaponType == EnemyWeaponType.spear)
                                    {
                                        animator.SetTrigger("attack");
                                    }
                                    else if (data.weaponType == EnemyWeaponType.firebreath)
                                    {
                                        animator.SetTrigger("attack");
                                    }
                                    else if (data.weaponType == EnemyWeaponType.longsword)
                                    {
                                        animator.SetTrigger("attack");
                                    }
                                    else if (data.weaponType == EnemyWeaponType.bow)
                                    {
                                        animator.SetTrigger("bow");
                                    }

                                    AttackEffect();
                                }
                                else if (data.rotationType == EnemyRotationType.turnthenmove)
                                {
                                    RotateBody(GetAttackDirection(), rotationDuration, data.hasDirection, false);
                                }
                            }
                            else
                            {
                                // The request answers through OnPathFound, which moves at most one
                                // tile per result.
                                PathRequestManager.RequestPath(mapNode, mapNodeTarget.mapNode, OnPathFound, data.isFloating);
                            }
                        }
                        else if (data.movementType == EnemyMovementType.hold)
                        {
                            // hold enemies never walk; they only turn toward a player standing
                            // next to them.
                            if (GetDistanceBetweenEnemyAndPlayer() == 1)
                            {
                                RotateBody(GetAttackDirection(), rotationDuration, data.hasDirection, false);
                            }
                        }
                        else if (data.movementType == EnemyMovementType.escape)
                        {
                            MapNode escapeMapNode = GetEscapeMapNode();
                            // Paths toward a free tile found beyond the enemy on the side away
                            // from the player.
                            PathRequestManager.RequestPath(mapNode, escapeMapNode, OnPathFound, data.isFloating);
                        }
                        else if (data.movementType == EnemyMovementType.teleport)
                        {
                        }
                        else if (data.movementType == EnemyMovementType.random)
                        {
                            MapNode randomMapNode = GetRandomMapNode();
                            // Wanders toward a free tile near a randomly shifted point while the
                            // player is in sight.
                            PathRequestManager.RequestPath(mapNode, randomMapNode, OnPathFound, data.isFloating);
                        }
                        else if (data.movementType == EnemyMovementType.pattern1)
                        {
                        }
                        else if (data.movementType == EnemyMovementType.pattern2)
                        {
                        }
                    }
                }
            }
        }

        public void OnPathFound(MapNode[] newPath, bool pathSuccessful)
        {
            // A result is ignored while a move is still running, when the search failed or after
            // death, so a late answer cannot start a second move.
            if (isCharacterMoving == false && pathSuccessful == true && dead == false)
            {
                path = newPath;
                targetIndex = 0;
                if (path.Length > 0)
                {
                    Direction beforeDirection = direction;
                    Direction retargetDirection = Direction.Up;

                    // newPath[0] is the next tile; y grows downward, so a larger y means Down, and
                    // a tile sharing neither x nor y keeps the default Up.
                    if (mapNode.x == newPath[0].x)
                    {
                        if (mapNode.y < newPath[0].y)
                        {
                            retargetDirection = Direction.Down;
                        }
                        else
                        {
                            retargetDirection = Direction.Up;
                        }

                    }
                    else if (mapNode.y == newPath[0].y)
                    {
                        if (mapNode.x < newPath[0].x)
                        {
                            retargetDirection = Direction.Right;
                        }
                        else
                        {
                            retargetDirection = Direction.Left;
                        }
                    }

                    if (data.rotationType == EnemyRotationType.turnandmove)
                    {
                        // The tile must be passable for this enemy and hold only empty, item or
                        // interaction.
                        bool isPossible = IsMovableMapNode(path[0]);

                        if (isPossible == true)
                        {
                            // The destination is marked as enemy and the old tile as empty before
                            // the move starts, so checks by other enemies already see the new
                            // occupancy; UpdateGridValues is then called for both cells.
                            pm.mm.map.SetObjectData(path[0], MapObjectType.enemy);
                            pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                            pm.mm.map.UpdateGridValues(path[0]);
                            pm.mm.map.UpdateGridValues(mapNode);

                            RotateBody(retargetDirection, rotationDuration * 0.5f, data.hasDirection, false);

                            MoveEnemy(mapNode, path[0], false, false);
                        }
                        else
                        {
                            // Blocked: nothing happens, and a later Think tick requests a new
                            // path.
                            return;
                        }

                    }
                    else if (data.rotationType == EnemyRotationType.turnthenmove)
                    {
                        // A result that needs a turn is spent turning only; the step is taken from
                        // a later result once the facing already matches.
                        if (beforeDirection != retargetDirection)
                        {
                            RotateBody(retargetDirection, rotationDuration, data.hasDirection, false);
                        }
                        else
                        {
                            bool isPossible = IsMovableMapNode(path[0]);

                            if (isPossible == true)
                            {
                                pm.mm.map.SetObjectData(path[0], MapObjectType.enemy);
                                pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                                pm.mm.map.UpdateGridValues(path[0]);
                                pm.mm.map.UpdateGridValues(mapNode);

                                MoveEnemy(mapNode, path[0], false, false);
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Editor drawing: a black line from the enemy through each remaining tile of the current
        /// path.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (path != null)
            {
                for (int i = targetIndex; i < path.Length; i++)
                {
                    Gizmos.color = Color.black;
                    if (i == targetIndex)
                    {
                        Gizmos.DrawLine(transform.position, pm.mm.GetPositionFromMapNode(path[i]));
                    }
                    else
                    {
                        Gizmos.DrawLine(pm.mm.GetPositionFromMapNode(path[i - 1]), pm.mm.GetPositionFromMapNode(path[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Applies the hit for the current facing: bow spawns a projectile, other weapon types
        /// damage each tile from GetAttackGrid through the enemy manager, and none only plays the
        /// sound.
        /// </summary>
        public void Attack()
        {
            if (attackSound.Equals(string.Empty) == false)
            {
                SoundManager.Instance.Play(attackSound);
            }

            if (data.weaponType == EnemyWeaponType.none)
            {

            }
            else if (data.weaponType == EnemyWeaponType.bow)
            {
                FireProjectile();
            }
            else
            {
                List<MapNode> attackGrid = GetAttackGrid(weapon, direction, pm.mm.map);

                pm.em.AttackOnGrids(attackGrid, true, data.attack, direction, data.isKnockBackAttack, data.enemyName);
            }
        }

        void FireProjectile()
        {
            SoundManager.Instance.Play("bow_release");

            // The projectile starts on the tile in front, or on the enemy's own tile at the map
            // edge.
            MapNode grid = GetInteractionGrid(direction, pm.mm.map);
            Projectile projectile = Instantiate(bowProjectile);

            if (projectile != null)
            {
                projectile.Init(grid, direction, data.attack, 3, true, attackMask, data.enemyName);
            }
        }

        /// <summary>
        /// Returns the neighbour in _direction (Up lowers y); an off-map neighbour falls back to
        /// the enemy's own tile, e.g. facing Left at x = 0 returns mapNode.
        /// </summary>
        public MapNode GetInteractionGrid(Direction _direction, Map map)
        {
            MapNode tempGrid = new MapNode(0, 0);

            if (_direction == Direction.Up)
            {
                tempGrid = new MapNode(mapNode.x, mapNode.y - 1);
            }
            else if (_direction == Direction.Right)
            {
                tempGrid = new MapNode(mapNode.x + 1, mapNode.y);
            }
            else if (_direction == Direction.Down)
            {
                tempGrid = new MapNode(mapNode.x, mapNode.y + 1);
            }
            else if (_direction == Direction.Left)
            {
                tempGrid = new MapNode(mapNode.x - 1, mapNode.y);
            }

            if ((tempGrid.x < 0 || map.width <= tempGrid.x) || (tempGrid.y < 0 || map.height <= tempGrid.y))
            {
                return mapNode;
            }
            else
            {
                return tempGrid;
            }
        }

        /// <summary>
        /// Range offsets are defined facing Up and rotated per facing: offset (a, b) becomes (a, b)
        /// for Up, (-b, a) for Right, (-a, -b) for Down and (b, -a) for Left. E.g. (0, -1), the
        /// tile above, becomes the tile to the right when facing Right. Off-map tiles are skipped.
        /// </summary>
        bool IsPlayerInRange(EnemyWeaponModel _weapon, Direction _direction, Map map)
        {
            foreach (MapNode grid in _weapon.range)
            {
                MapNode tempGrid = new MapNode(0, 0);

                if (_direction == Direction.Up)
                {
                    tempGrid = new MapNode(mapNode.x + grid.x, mapNode.y + grid.y);
                }
                else if (_direction == Direction.Right)
                {
                    tempGrid = new MapNode(mapNode.x - grid.y, mapNode.y + grid.x);
                }
                else if (_direction == Direction.Down)
                {
                    tempGrid = new MapNode(mapNode.x - grid.x, mapNode.y - grid.y);
                }
                else if (_direction == Direction.Left)
                {
                    tempGrid = new MapNode(mapNode.x + grid.y, mapNode.y - grid.x);
                }

                if ((tempGrid.x < 0 || map.width <= tempGrid.x) || (tempGrid.y < 0 || map.height <= tempGrid.y))
                {
                    continue;
                }
                else
                {
                    // The first wall or player met in list order decides the result, so the order
                    // of range entries acts as line of sight.
                    if (pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.wall)
                    {
                        return false;
                    }
                    else if (pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.player)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sight is a Manhattan diamond: with sight 3 a player 2 across and 1 down is seen, while 2
        /// and 2 is not. The result is also stored in the field that Think compares against, and
        /// every caller, TakeDamage included, updates it.
        /// </summary>
        bool IsPlayerInSight(int sight)
        {
            int distanceX = mapNode.x - mapNodeTarget.mapNode.x;
            int distanceY = mapNode.y - mapNodeTarget.mapNode.y;

            isPlayerInSight = (Mathf.Abs(distanceX) + Mathf.Abs(distanceY) <= sight);

            return isPlayerInSight;
        }

        /// <summary>
        /// Manhattan distance between the enemy's and target's tiles, e.g. (5,5) and (7,4) gives 3.
        /// </summary>
        int GetDistanceBetweenEnemyAndPlayer()
        {
            int distanceX = mapNode.x - mapNodeTarget.mapNode.x;
            int distanceY = mapNode.y - mapNodeTarget.mapNode.y;

            return Mathf.Abs(distanceX) + Mathf.Abs(distanceY);
        }

        /// <summary>
        /// Picks the axis with the larger gap, and a tie goes vertical; a positive distanceY means
        /// the target has a smaller y and so lies Up. E.g. enemy (5,5) and player (7,4) give dx -2
        /// and dy 1, so Right; equal tiles give Down.
        /// </summary>
        Direction GetAttackDirection()
        {
            int distanceX = mapNode.x - mapNodeTarget.mapNode.x;
            int distanceY = mapNode.y - mapNodeTarget.mapNode.y;

            if (distanceX < 0)
            {
                if (Mathf.Abs(distanceX) > Mathf.Abs(distanceY))
                {
                    return Direction.Right;
                }
                else
                {
                    if (distanceY > 0)
                    {
                        return Direction.Up;
                    }
                    else
                    {
                        return Direction.Down;
                    }
                }
            }
            else
            {
                if (Mathf.Abs(distanceX) > Mathf.Abs(distanceY))
                {
                    return Direction.Left;
                }
                else
                {
                    if (distanceY > 0)
                    {
                        return Direction.Up;
                    }
                    else
                    {
                        return Direction.Down;
                    }
                }
            }
        }

        /// <summary>
        /// Knockback moves skip the move animation; for normal moves the animator speed is set so
        /// the clip fits moveDuration.
        /// </summary>
        public void MoveEnemy(MapNode beforeMapNode, MapNode afterMapNode, bool isKnockBack, bool excuteCallback)
        {
            if (isKnockBack == false)
            {
                animator.speed = 1f / moveDuration;
                animator.SetTrigger("move");
            }

            MoveCharacter(afterMapNode.x, afterMapNode.y, false, isKnockBack, excuteCallback);
        }

        /// <summary>
        /// Re-parents the enemy when its row enters another block of 10, e.g. y from 19 to 20 moves
        /// it from sector 1 to sector 2, then resets the animator speed that MoveEnemy or an attack
        /// changed.
        /// </summary>
        public override void OnCharacterMoveCompleteAlways()
        {
            // 섹터가 바뀌었는지 체크
            int newSector = mapNode.y / 10;

            if (currentSectorIndex != newSector)
            {
                currentSectorIndex = newSector;
                gameObject.transform.SetParent(pm.mm.enemySectorList[currentSectorIndex]);
            }

            animator.speed = 1f;

            SoundManager.Instance.Play(moveSound);
        }

        /// <summary>
        /// Restarts the Think loop, which resets its stepTime wait and resumes an enemy whose loop
        /// StopThink ended for a knockback.
        /// </summary>
        public override void OnCharacterMoveComplete()
        {
            StartThink();
        }

        public override void OnCharacterRotateComplete()
        {
        }

        /// <summary>
        /// Passable means terrain below the block value, or below the floating value for floating
        /// enemies, and an object layer of empty, item or interaction. It checks path[0], the tile
        /// both callers pass.
        /// </summary>
        bool IsMovableMapNode(MapNode _mapNode)
        {
            Map map = pm.mm.map;

            if (map.terrain[path[0].x, path[0].y] < (data.isFloating ? (int)MapTerrainType.floating : (int)MapTerrainType.block))
            {
                if (map.objects[path[0].x, path[0].y] == (int)MapObjectType.empty ||
                    map.objects[path[0].x, path[0].y] == (int)MapObjectType.item ||
                    map.objects[path[0].x, path[0].y] == (int)MapObjectType.interaction)
                {
                    return true;
                }
            }

            return false;
        }

        MapNode GetEscapeMapNode()
        {
            Map map = pm.mm.map;

            MapNode enemyMapNode = mapNode;
            MapNode playerMapNode = mapNodeTarget.mapNode;

            // The search centre is the enemy's tile moved away from the player by the
            // enemy-minus-player offset, and the search rings grow outward from it.
            MapNode sortMapNode = new MapNode(enemyMapNode.x + (enemyMapNode.x - playerMapNode.x), enemyMapNode.y + (enemyMapNode.y - playerMapNode.y));

            // Square rings of growing radius around that centre are searched, and the first free
            // tile wins, e.g. enemy (5,5) and player (3,5) centre the search at (7,5), and ring 1
            // covers (6,4) to (8,6). The centre itself is never tested, row 0 and column 0 are
            // never chosen, and the loop ends only once a free tile is found.
            int step = 0;

            while (true)
            {
                step++;

                for (int i = -step; i <= step; i++)
                {
                    for (int j = -step; j <= step; j++)
                    {
                        // Only border cells of the current square pass, e.g. at step 2 the 16
                        // cells with |i| or |j| equal to 2.
                        if (i != step && i != -step && j != step && j != -step)
                        {
                            continue;
                        }

                        int mapNodeX = sortMapNode.x + j;
                        int mapNodeY = sortMapNode.y + i;

                        MapNode newMapNode = new MapNode(sortMapNode.x + j, sortMapNode.y + i);

                        if (newMapNode.x > 0 && newMapNode.x < map.width && newMapNode.y > 0 && newMapNode.y < map.height)
                        {
                            // Unlike IsMovableMapNode, this uses the walking threshold even for
                            // floating enemies.
                            if (map.terrain[mapNodeX, mapNodeY] < (int)MapTerrainType.block)
                            {
                                if (map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.empty ||
                                    map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.item ||
                                    map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.interaction)
                                {
                                    return newMapNode;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same ring search as GetEscapeMapNode, centred on a random shift; integer Random.Range
        /// excludes its maximum, so each axis moves by -5 to 4.
        /// </summary>
        MapNode GetRandomMapNode()
        {
            Map map = pm.mm.map;

            MapNode enemyMapNode = mapNode;

            MapNode sortMapNode = new MapNode(enemyMapNode.x + Random.Range(-5, 5), enemyMapNode.y + Random.Range(-5, 5));

            int step = 0;

            while (true)
            {
                step++;

                for (int i = -step; i <= step; i++)
                {
                    for (int j = -step; j <= step; j++)
                    {
                        if (i != step && i != -step && j != step && j != -step)
                        {
                            continue;
                        }

                        int mapNodeX = sortMapNode.x + j;
                        int mapNodeY = sortMapNode.y + i;

                        MapNode newMapNode = new MapNode(sortMapNode.x + j, sortMapNode.y + i);

                        if (newMapNode.x > 0 && newMapNode.x < map.width && newMapNode.y > 0 && newMapNode.y < map.height)
                        {
                            if (map.terrain[mapNodeX, mapNodeY] < (int)MapTerrainType.block)
                            {
                                if (map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.empty ||
                                    map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.item ||
                                    map.objects[mapNodeX, mapNodeY] == (int)MapObjectType.interaction)
                                {
                                    return newMapNode;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rotates the weapon offsets exactly as IsPlayerInRange does and drops off-map tiles. For
        /// single-hit weapons the list is cut after the first wall or npc, which stays in the list,
        /// e.g. offsets (0,-1), (0,-2), (0,-3) facing Up with a wall on the second tile yield the
        /// first two tiles.
        /// </summary>
        private List<MapNode> GetAttackGrid(EnemyWeaponModel _weapon, Direction _direction, Map map)
        {
            List<MapNode> attackGrid = new List<MapNode>();

            foreach (MapNode grid in _weapon.range)
            {
                MapNode tempGrid = new MapNode(0, 0);

                if (_direction == Direction.Up)
                {
                    tempGrid = new MapNode(mapNode.x + grid.x, mapNode.y + grid.y);
                }
                else if (_direction == Direction.Right)
                {
                    tempGrid = new MapNode(mapNode.x - grid.y, mapNode.y + grid.x);
                }
                else if (_direction == Direction.Down)
                {
                    tempGrid = new MapNode(mapNode.x - grid.x, mapNode.y - grid.y);
                }
                else if (_direction == Direction.Left)
                {
                    tempGrid = new MapNode(mapNode.x + grid.y, mapNode.y - grid.x);
                }

                if ((tempGrid.x < 0 || map.width <= tempGrid.x) || (tempGrid.y < 0 || map.height <= tempGrid.y))
                {
                    continue;
                }
                else
                {
                    attackGrid.Add(tempGrid);
                }
            }

            if (_weapon.isMultipleHit == false)
            {
                List<MapNode> grid = new List<MapNode>();
                foreach (MapNode _grid in attackGrid)
                {
                    grid.Add(_grid);
                    if (map.objects[_grid.x, _grid.y] == (int)MapObjectType.wall || map.objects[_grid.x, _grid.y] == (int)MapObjectType.npc)
                    {
                        break;
                    }
                }

                return grid;
            }
            else
            {
                return attackGrid;
            }
        }

        public override void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
        {
            // A shielded enemy takes no damage: a hit whose direction is opposite its facing, a
            // frontal hit, is just blocked, and any other hit also breaks the shield. Either way
            // the block message shows and the method returns.
            if (data.hasShield == true)
            {
                // 앞면 방어는 무시
                if ((direction == Direction.Up && _direction == Direction.Down) ||
                    (direction == Direction.Down && _direction == Direction.Up) ||
                    (direction == Direction.Right && _direction == Direction.Left) ||
                    (direction == Direction.Left && _direction == Direction.Right))
                {

                }
                else
                {
                    data.hasShield = false;
                    animator.SetTrigger("offshield");
                    ShieldBreakEffect(_direction);
                    SoundManager.Instance.Play("block");
                }

                pm.pum.MakeCanvasMessageHud(gameObject.transform, LanguageManager.Instance.GetTranslate("ui_block"), Color.red, Vector3.zero);

                return;
            }

            // Block chance in percent is defense / 24 * 50, truncated: defense 12 gives 25, 24
            // gives 50, and 48 or more always blocks.
            int defense = (int)(data.defense / 24f * 50f);

            bool isDefended = (UnityEngine.Random.Range(0, 100) < defense);

            if (isDefended == false)
            {
                // Death is judged from health before base.TakeDamage runs, e.g. health 3 and
                // damage 3 counts as fatal, so the death effect and sound play in this call.
                bool isDie = health <= damage;

                if (isDie == true)
                {
                    DeathEffect(_direction);

                    if (deathSound.Equals(string.Empty) == false)
                    {
                        SoundManager.Instance.Play(deathSound);
                    }
                }
                else
                {
                    DamageEffect();

                    // Knockback needs an idle, surviving enemy whose data allows it. The object
                    // layer is cleared before the new tile is set, so when GetKnockBackMapNode
                    // returns the current tile the cell still ends up marked enemy.
                    if (isCharacterRotating == false && isCharacterMoving == false)
                    {
                        if (isKnockBack == true && health > damage && data.isKnockBackable == true)
                        {
                            StopThink();

                            MapNode knockBackGrid = GetKnockBackMapNode(_direction, data.isFloating);

                            pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
                            pm.mm.map.SetObjectData(knockBackGrid, MapObjectType.enemy);
                            pm.mm.map.UpdateGridValues(mapNode);
                            pm.mm.map.UpdateGridValues(knockBackGrid);

                            MoveEnemy(mapNode, knockBackGrid, true, true);
                        }
                    }

                    if (damageSound.Equals(string.Empty) == false)
                    {
                        // The damage sound plays only within Manhattan distance 15 of the player.
                        if (IsPlayerInSight(15) == true)
                        {
                            SoundManager.Instance.Play(damageSound);
                        }
                    }
                }

                base.TakeDamage(damage, _direction, isKnockBack, from);

                // A health bar is created on the first surviving hit from "Player" or "Bomb";
                // later hits only refresh it.
                if (healthHUD == null && dead == false)
                {
                    if (from.Equals("Player") || from.Equals("Bomb"))
                    {
                        MakeHealthHUD(false);
                    }
                }

                if (healthHUD != null)
                {
                    healthHUD.UpdateHealthUI(health, startingHealth);
                }
            }
            else
            {
                // Defended by the roll: no damage, just the block message and sound.
                pm.pum.MakeCanvasMessageHud(gameObject.transform, LanguageManager.Instance.GetTranslate("ui_block"), Color.red, Vector3.zero);
                SoundManager.Instance.Play("block");
            }
        }

        public void MakeHealthHUD(bool isBoss)
        {
            healthHUD = pm.pum.MakeHealthHUD(gameObject.transform, startingHealth, hudOffset, isBoss);
        }

        /// <summary>
        /// The mark is parented to the enemy so it follows moves, and it is destroyed after 1.5
        /// seconds.
        /// </summary>
        public void MakeExclamation()
        {
            Transform circle = Instantiate<Transform>(exclamationPrefab, transform.position + hudOffset, Quaternion.identity);
            circle.SetParent(gameObject.transform);

            Destroy(circle.gameObject, 1.5f);
        }

        /// <summary>
        /// Returns the tile one step in the hit's direction (Up lowers y); an off-map, blocked or
        /// occupied tile returns mapNode, so the knockback becomes a stay in place. Floating
        /// enemies are tested against the floating terrain value instead of block.
        /// </summary>
        public MapNode GetKnockBackMapNode(Direction _direction, bool _isFloating)
        {
            MapNode tempGrid = new MapNode(mapNode.x, mapNode.y);

            if (_direction == Direction.Up)
            {
                tempGrid.y -= 1;
            }
            else if (_direction == Direction.Right)
            {
                tempGrid.x += 1;
            }
            else if (_direction == Direction.Down)
            {
                tempGrid.y += 1;
            }
            else if (_direction == Direction.Left)
            {
                tempGrid.x -= 1;
            }

            if (tempGrid.x < 0 || pm.mm.map.width - 1 < tempGrid.x ||
                tempGrid.y < 0 || pm.mm.map.height - 1 < tempGrid.y)
            {
                return mapNode;
            }

            if (_isFloating == true)
            {
                if (pm.mm.map.terrain[tempGrid.x, tempGrid.y] < (int)MapTerrainType.floating)
                {
                    if (pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.empty ||
                        pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.item ||
                        pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.interaction)
                    {
                        return tempGrid;
                    }
                }
            }
            else
            {
                if (pm.mm.map.terrain[tempGrid.x, tempGrid.y] < (int)MapTerrainType.block)
                {
                    if (pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.empty ||
                        pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.item ||
                        pm.mm.map.objects[tempGrid.x, tempGrid.y] == (int)MapObjectType.interaction)
                    {
                        return tempGrid;
                    }
                }
            }

            return mapNode;
        }

        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
        }

        /// <summary>
        /// Every body renderer shows damagedMaterial for 0.05 seconds and then originalMaterial, so
        /// renderers that began with a different material also end with originalMaterial.
        /// </summary>
        IEnumerator DamageEffectCo()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyRenderer[i].material = damagedMaterial;
            }

            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                bodyRenderer[i].material = originalMaterial;
            }
        }

        /// <summary>
        /// The effect's yaw follows the hit direction in 90 degree steps, 0 for Up through 270 for
        /// Left, and it spawns half a unit above the enemy.
        /// </summary>
        public void DeathEffect(Direction _direction)
        {
            if (deathEffect != null)
            {
                Quaternion rotation = Quaternion.identity;

                if (_direction == Direction.Up)
                {
                    rotation = Quaternion.Euler(0, 0, 0);
                }
                else if (_direction == Direction.Right)
                {
                    rotation = Quaternion.Euler(0, 90, 0);
                }
                else if (_direction == Direction.Down)
                {
                    rotation = Quaternion.Euler(0, 180, 0);
                }
                else if (_direction == Direction.Left)
                {
                    rotation = Quaternion.Euler(0, 270, 0);
                }

                Instantiate(deathEffect, transform.position + new Vector3(0, 0.5f, 0), rotation);
            }
        }

        public void ShieldBreakEffect(Direction _direction)
        {
            if (shieldBreakEffect != null)
            {
                Quaternion rotation = Quaternion.identity;

                if (_direction == Direction.Up)
                {
                    rotation = Quaternion.Euler(0, 0, 0);
                }
                else if (_direction == Direction.Right)
                {
                    rotation = Quaternion.Euler(0, 90, 0);
                }
                else if (_direction == Direction.Down)
                {
                    rotation = Quaternion.Euler(0, 180, 0);
                }
                else if (_direction == Direction.Left)
                {
                    rotation = Quaternion.Euler(0, 270, 0);
                }

                // The shield effect uses the same yaw mapping but spawns one unit up.
                Instantiate(shieldBreakEffect, transform.position + new Vector3(0, 1f, 0), rotation);
            }
        }

        public void AttackEffect()
        {
            if (attackEffect != null)
            {
                attackEffect.ShowAttackEffect(direction);
            }
        }

        /// <summary>
        /// Only kills credited to "Player" update enemy history and quest counters; every death is
        /// reported to the enemy manager and raised on OnDeath before base.Die.
        /// </summary>
        protected override void Die(string from)
        {
            if (from.Equals("Player") == true)
            {
                pm.em.UpdateEnemyHistory(data.enemyId);
                QuestManager.Instance.AddQuestValue("enemy");
                if (isBoss == true)
                {
                    QuestManager.Instance.AddQuestValue("boss");
                }
            }

            pm.em.EnemyKilled(from);

            OnDeath((isBoss == true ? "boss" : "enemy"));

            base.Die(from);
        }

        void DestroyEnemy()
        {
            // The dropped item lands on the enemy's final tile.
            if (contents != null && contents.Equals(string.Empty) == false)
            {
                SYNONEX.ObjectProperty objectProperty = new SYNONEX.ObjectProperty();
                objectProperty.objectId = contents;
                pm.om.SpawnObject(mapNode, MapObjectType.item, objectProperty, -1, 1, false);
            }

            Enemy enemy = gameObject.GetComponent<Enemy>();

            // Leaving spawnedEnemyList and deactivating happen after the drop; stopping all
            // coroutines also ends any damage flash still running.
            pm.em.spawnedEnemyList.Remove(enemy);
            StopAllCoroutines();
            if (healthHUD != null)
            {
                healthHUD.DestroyHealthHUD();
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the id of the first range with startValue &lt;= value &lt; endValue, or an empty
        /// string when none matches, e.g. ranges [0,30) and [30,100) map 30 to the second.
        /// </summary>
        public string GetItemIdUsingRangeValue(int value)
        {
            string itemId = string.Empty;
            for (int i = 0; i < data.itemRangeList.Count; i++)
            {
                if (data.itemRangeList[i].startValue <= value)
                {
                    if (value < data.itemRangeList[i].endValue)
                    {
                        itemId = data.itemRangeList[i].itemId;
                        break;
                    }
                }
            }
            return itemId;
        }
    }
}
