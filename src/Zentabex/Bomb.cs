/*
 * Models a bomb on one map cell that hits its own cell plus up to two cells in each of four
 * directions. Init fills the offset lists and must run before Attack; otherwise the attack grid is
 * empty. Attack builds the target cells, applies damage through the em and om managers, spawns a
 * burn effect on each cell according to its terrain, then plays a sound and removes the bomb
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class Bomb : Entity
    {
        public GameObject bombEffectWithGroundBurnt;
        public GameObject bombEffectWithoutGroundBurnt;

        /// <summary>
        /// Offsets relative to the bomb's cell, one list per arm, ordered nearest first; rangeUp
        /// holds negative y offsets.
        /// </summary>
        private List<MapNode> range = new List<MapNode>();
        private List<MapNode> rangeCenter = new List<MapNode>();
        private List<MapNode> rangeUp = new List<MapNode>();
        private List<MapNode> rangeRight = new List<MapNode>();
        private List<MapNode> rangeDown = new List<MapNode>();
        private List<MapNode> rangeLeft = new List<MapNode>();

        private bool isMultipleHit = true;
        public int bombDamage = 10;

        /// <summary>
        /// Each call appends offsets, so calling it twice lists every cell twice.
        /// </summary>
        public void Init(MapNode grid)
        {
            Init(grid, Direction.Up);

            rangeCenter.Add(new MapNode(0, 0));

            rangeUp.Add(new MapNode(0, -1));
            rangeUp.Add(new MapNode(0, -2));

            rangeRight.Add(new MapNode(+1, 0));
            rangeRight.Add(new MapNode(+2, 0));

            rangeDown.Add(new MapNode(0, +1));
            rangeDown.Add(new MapNode(0, +2));

            rangeLeft.Add(new MapNode(-1, 0));
            rangeLeft.Add(new MapNode(-2, 0));

            isMultipleHit = true;
        }

        public void Attack()
        {
            List<MapNode> attackGrid = GetAttackGrid(pm.mm.map);

            // 튜토리얼에서 폭탄 즉사 방지
            if (pm.currentStageData.stageType == StageType.tutorial)
            {
                // This overwrites the field on this instance, so the lower damage stays for any
                // later use.
                bombDamage = 3;
            }

            // Enemies are hit before objects, both with the same grid, damage and the bomb's cell
            // as origin; effects and removal come after.
            pm.em.AttackOnGrids(attackGrid, true, bombDamage, mapNode, false, this.gameObject.tag);
            pm.om.AttackOnGrids(attackGrid, bombDamage, mapNode, false, this.gameObject.tag, true);
            BombEffect(attackGrid, pm.mm.map);
            DestroyBomb();
        }

        private List<MapNode> GetAttackGrid(Map map)
        {
            List<MapNode> attackGrid = new List<MapNode>();

            // Arms are walked in order center, up, right, down, left, so the result lists cells in
            // that order.
            foreach (var range in new List<List<MapNode>>()
            {
                rangeCenter, rangeUp, rangeRight, rangeDown, rangeLeft
            })
            {
                foreach (var range_Pos in range)
                {
                    MapNode range_GridPos = new MapNode(mapNode.x + range_Pos.x,
                            mapNode.y + range_Pos.y);

                    // 폭탄 범위의 맵좌표가 맵 밖이면 건너뜀
                    if (range_GridPos.x < 0 || range_GridPos.x >= map.width || range_GridPos.y < 0 || range_GridPos.y >= map.height)
                    {
                        // continue, not break, so only this cell is dropped. For example, a bomb
                        // at (0,3) loses both left cells, (-1,3) and (-2,3).
                        continue;
                    }

                    // 폭탄 범위의 terrain ImPossible 체크
                    if (map.terrain[range_GridPos.x, range_GridPos.y] > 16)
                    {
                        // break ends the current arm: the cell with terrain above 16 and every
                        // farther cell in that direction are left out.
                        break;
                    }

                    attackGrid.Add(range_GridPos);
                }
            }
            return attackGrid;
        }

        private void BombEffect(List<MapNode> attackGrid, Map map)
        {
            for (int index = 0; index < attackGrid.Count; index++)
            {
                // Terrain below block gets the ground-burnt effect, terrain from block up to below
                // floating gets the other effect, and higher terrain gets none.
                if (map.terrain[attackGrid[index].x, attackGrid[index].y] < (int)MapTerrainType.block)
                {
                    Vector3 particlePos = pm.mm.GetPositionFromMapNode(attackGrid[index]);
                    Instantiate(bombEffectWithGroundBurnt, particlePos, Quaternion.identity);
                }
                else if (map.terrain[attackGrid[index].x, attackGrid[index].y] < (int)MapTerrainType.floating)
                {
                    Vector3 particlePos = pm.mm.GetPositionFromMapNode(attackGrid[index]);
                    Instantiate(bombEffectWithoutGroundBurnt, particlePos, Quaternion.identity);
                }
            }
        }

        private void DestroyBomb()
        {
            // The sound starts before Destroy, which Unity applies at the end of the frame.
            SoundManager.Instance.Play("bomb_fire");
            Destroy(this.gameObject);
        }
    }
}
