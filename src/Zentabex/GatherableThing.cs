using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// A tree or a rock: each tool hit wears its durability, and when it is worn out it falls,
    /// drops what RollDrop gives and frees its cell.
    /// </summary>
    public abstract class GatherableThing : FieldThing
    {
        public int durability;
        public bool dead;

        /// <summary>
        /// A worn-out thing falls here, on a frame after the hit as a box breaks, so a hit looping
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
            // -1 keeps the durability the thing comes with; a saved one brings its own.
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
        /// The item id it drops; an empty id means nothing drops.
        /// </summary>
        protected abstract string RollDrop();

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
