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
        public bool dead;

        /// <summary>
        /// A worn-out tree falls here, on a frame after the hit as a box breaks, so a hit looping
        /// over the cell's objects never sees the cell change under it.
        /// </summary>
        private void Update()
        {
            if (dead)
            {
                dead = false;
                Gathered(RollDrop());
            }
        }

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
                dead = true;
            }
        }

        /// <summary>
        /// The tree's contents, or else its own loot table at its reward ratio; an empty id means
        /// nothing drops.
        /// </summary>
        protected virtual string RollDrop()
        {
            if (contents != null && !contents.Equals(string.Empty))
            {
                return contents;
            }
            System.Random prng = GameManager.Instance.prng;
            if (prng.Next(0, 100) < data.rewardRatio)
            {
                return GetItemIdUsingRangeValue(prng.Next(0, data.maxItemRangeValue));
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops the item on the thing's cell, then frees the cell and removes the thing.
        /// </summary>
        void Gathered(string drop)
        {
            pm.om.RemoveObjectInDic(mapNode, gameObject.GetInstanceID());
            pm.mm.map.SetObjectData(mapNode, MapObjectType.empty);
            pm.mm.map.UpdateGridValues(mapNode);
            if (drop != null && !drop.Equals(string.Empty))
            {
                SYNONEX.ObjectProperty objectProperty = new SYNONEX.ObjectProperty();
                objectProperty.objectId = drop;
                pm.om.SpawnObject(mapNode, MapObjectType.item, objectProperty, -1, 1, false);
            }
            Destroy(gameObject);
        }
    }
}
