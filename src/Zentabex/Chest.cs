using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// A chest holds the item id it was given; opening drops it in front of the chest once and
    /// leaves the chest open.
    /// </summary>
    public class Chest : FieldThing
    {
        public string contents;
        public bool isOpened;
        public Animator animator;

        public void Init(MapNode _grid, Direction _direction, string _contents)
        {
            base.Init(_grid, _direction);
            contents = _contents;
        }

        public void OpenChest()
        {
            if (isOpened)
            {
                return;
            }
            isOpened = true;
            animator.SetTrigger("open");
            SoundManager.Instance.Play("box_break");

            if (contents != null && !contents.Equals(string.Empty))
            {
                SYNONEX.ObjectProperty objectProperty = new SYNONEX.ObjectProperty();
                objectProperty.objectId = contents;
                MapNode dropNode = pm.prm.player.mapNode;
                pm.om.SpawnObject(dropNode, MapObjectType.item, objectProperty, -1, 1, false);
            }
        }
    }
}
