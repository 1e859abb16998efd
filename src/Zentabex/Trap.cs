/*
 * Controls a grid trap. Init places it on a map node, turns its body and stores a start delay, and
 * InitRange fills offsets written for facing Up. GetAttackGrid rotates those offsets by the
 * current direction and drops cells off the map. Attack passes the cells to the entity manager for
 * damage, and FireProjectile spawns one projectile per cell. Machine and launcher types block
 * their own tile on Start, and the animator starts after 0.5 s plus the delay.
 */
using Zentabex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class Trap : FieldThing
    {

        public string trapName;
        public int attack;
        public float delay;
        public bool isKnockBack;
        public TrapType trapType;
        public List<MapNode> range = new List<MapNode>();
        public int projectileRange;
        public Projectile projectile;
        public LayerMask attackMask;

        public Animator animator;

        public string trapSound = "trapsound";

        /// <summary>
        /// Only x and y are copied into the trap's own mapNode; the passed node object itself is
        /// not stored.
        /// </summary>
        public void Init(MapNode _grid, Direction _direction, float _delay)
        {
            mapNode.x = _grid.x;
            mapNode.y = _grid.y;

            SetDirection(_direction);

            delay = _delay;
        }

        /// <summary>
        /// Offsets are written for facing Up. Spike hits its own tile, Fork and Chop hit one tile at
        /// y - 1, and the launchers fire from the tile at y - 1.
        /// </summary>
        public void InitRange()
        {
            // Clearing first stops repeated calls from stacking offsets. A trapType outside these
            // cases leaves range empty, so the trap hits nothing.
            range.Clear();
          
            if(trapType == TrapType.Spike)
            {
                range.Add(new MapNode(0, 0));
            }
            else if(trapType == TrapType.ForkMachine)
            {
                range.Add(new MapNode(0, -1));
            }
            else if(trapType == TrapType.ChopMachine || trapType == TrapType.ArrowLauncher || trapType == TrapType.FireLauncher)
            {
                range.Add(new MapNode(0, -1));
            }


        }

        private void Start()
        {
            if(trapType == TrapType.ForkMachine || trapType == TrapType.ChopMachine || trapType == TrapType.ArrowLauncher || trapType == TrapType.FireLauncher)
            {
                SetTrapUnstandable();
            }

            // Holding the animator off for 0.5 s plus delay makes traps with different delays
            // start out of step.
            animator.enabled = false;
            Invoke("SetAnimatorEnable", 0.5f + delay);
        }

        void SetAnimatorEnable()
        {
            animator.enabled = true;
        }

        public void Attack()
        {
            List<MapNode> calculatedRange = GetAttackGrid(direction, pm.mm.map);
            pm.em.AttackOnGrids(calculatedRange, true, attack, direction, isKnockBack, trapName);
        }

        /// <summary>
        /// Offsets rotate with direction. The (0, -1) offset lands at (x, y-1) facing Up, (x+1, y)
        /// facing Right, (x, y+1) facing Down and (x-1, y) facing Left. A trap at x = 0 facing Left
        /// gets (-1, y), which the bounds checks drop, so the list is empty.
        /// </summary>
        List<MapNode> GetAttackGrid(Direction _direction, Map map)
        {
            List<MapNode> grids = new List<MapNode>();

            foreach (MapNode tempGrid in range)
            {
                MapNode grid = new MapNode(0, 0);
                
                if (_direction == Direction.Up)
                {
                    grid = new MapNode(mapNode.x + tempGrid.x, mapNode.y + tempGrid.y);
                }
                else if (_direction == Direction.Right)
                {
                    grid = new MapNode(mapNode.x - tempGrid.y, mapNode.y + tempGrid.x);
                }
                else if (_direction == Direction.Down)
                {
                    grid = new MapNode(mapNode.x - tempGrid.x, mapNode.y - tempGrid.y);
                }
                else if (_direction == Direction.Left)
                {
                    grid = new MapNode(mapNode.x + tempGrid.y, mapNode.y - tempGrid.x);
                }
                

                if (grid.x < 0 || grid.x >= map.width)
                    continue;
                if (grid.y < 0 || grid.y >= map.height)
                    continue;

                grids.Add(grid);
            }

            return grids;
        }

        /// <summary>
        /// Writes the object value first, then refreshes the grid values for that node so they
        /// match the new standability.
        /// </summary>
        public void SetStandable(bool value)
        {
            if (value)
                pm.mm.map.SetObjectData(mapNode, MapObjectType.standable);
            else
                pm.mm.map.SetObjectData(mapNode, MapObjectType.unstandable);

            pm.mm.map.UpdateGridValues(mapNode);
        }
        public void SetTrapUnstandable()
        {
            SetStandable(false);
        }

        public void SetTrapStandable()
        {
            SetStandable(true);
        }

        /// <summary>
        /// Sets the body rotation at once, then the direction that GetAttackGrid uses. The
        /// single-direction setters below change only direction and do not turn the body.
        /// </summary>
        public void SetDirection(Direction _direction)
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

            body.transform.rotation = rotation;

            direction = _direction;
        }

        public void SetDirectionUp() { direction = Direction.Up; }
        public void SetDirectionRight() { direction = Direction.Right; }
        public void SetDirectionDown() { direction = Direction.Down; }
        public void SetDirectionLeft() { direction = Direction.Left; }


        /// <summary>
        /// One projectile is made per attack cell and starts in that cell. The release sound plays
        /// for each one while the player is within 15 cells.
        /// </summary>
        void FireProjectile()
        {
            List<MapNode> calculatedRange = GetAttackGrid(direction, pm.mm.map);

            for (int i = 0; i < calculatedRange.Count; i++)
            {
                Projectile p = Instantiate(projectile);
                p.Init(calculatedRange[i], direction, 1, projectileRange, true, attackMask, trapName);

                if (IsPlayerInSight(15))
                {
                    SoundManager.Instance.Play("bow_release");
                }

            }

        }

        /// <summary>
        /// 플레이어가 sight 내에 있는지 여부를 반환한다.
        /// </summary>
        bool IsPlayerInSight(int sight)
        {
            // Sight is Manhattan distance: a trap at (3, 4) and a player at (6, 2) are 3 + 2 = 5
            // apart, which is inside a sight of 15.
            int x = mapNode.x - pm.prm.player.mapNode.x;
            int y = mapNode.y - pm.prm.player.mapNode.y;

            return Mathf.Abs(x) + Mathf.Abs(y) <= sight;
        }

        public void PlayTrapSound()
        {
            if(IsPlayerInSight(15))
            {
                // An empty trapSound means no sound plays, even with the player in range.
                if (!trapSound.Equals(string.Empty))
                {
                    SoundManager.Instance.Play(trapSound);
                }
            }
        }
    }
}
