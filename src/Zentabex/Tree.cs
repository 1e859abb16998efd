using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Gathered with tool hits: each hit wears its durability, and when it is worn out the tree
    /// falls, drops its contents (or its loot roll) and frees its cell.
    /// </summary>
    public class Tree : FieldThing
    {
        public string contents;
        public int durability;

        public void Init(MapNode _grid, Direction _direction, int _durability)
        {
            base.Init(_grid, _direction);
            // -1 keeps the durability the tree comes with; a saved tree brings its own.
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
                string drop = contents;
                if (drop == null || drop.Equals(string.Empty))
                {
                    drop = RollReward(GameManager.Instance.prng, data, this);
                }
                Gathered(this, drop);
            }
        }

        /// <summary>
        /// The thing's own loot table at its reward ratio; an empty id means nothing drops.
        /// </summary>
        public static string RollReward(System.Random prng, ThingModel thingData, FieldThing thing)
        {
            if (prng.Next(0, 100) < thingData.rewardRatio)
            {
                return thing.GetItemIdUsingRangeValue(prng.Next(0, thingData.maxItemRangeValue));
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops the item on the thing's cell, then frees the cell and removes the thing.
        /// </summary>
        public static void Gathered(FieldThing thing, string drop)
        {
            PlayManager pm = thing.pm;
            pm.om.RemoveObjectInDic(thing.mapNode, thing.gameObject.GetInstanceID());
            pm.mm.map.SetObjectData(thing.mapNode, MapObjectType.empty);
            pm.mm.map.UpdateGridValues(thing.mapNode);
            if (drop != null && !drop.Equals(string.Empty))
            {
                SYNONEX.ObjectProperty objectProperty = new SYNONEX.ObjectProperty();
                objectProperty.objectId = drop;
                pm.om.SpawnObject(thing.mapNode, MapObjectType.item, objectProperty, -1, 1, false);
            }
            Destroy(thing.gameObject);
        }
    }
}
