using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Mined with tool hits like a tree; a worn-out rock drops from the stage's rock table.
    /// </summary>
    public class Rock : FieldThing
    {
        public int durability;

        public void Init(MapNode _grid, Direction _direction, int _durability)
        {
            base.Init(_grid, _direction);
            if (_durability != -1)
            {
                durability = _durability;
            }
        }

        public void TakeDamage(int damage, Direction _direction, bool isKnockBack, string from)
        {
            durability -= damage;
            pm.pum.MakeCanvasMessageHud(gameObject.transform, damage.ToString(), Color.white, Vector3.zero);
            if (durability <= 0)
            {
                StageModel stage = pm.currentStageData;
                string drop = stage.GetRockIdUsingRangeValue(GameManager.Instance.prng.Next(0, stage.maxRockRangeValue));
                Tree.Gathered(this, drop);
            }
        }
    }
}
