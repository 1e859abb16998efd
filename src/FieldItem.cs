using UnityEngine;

// It is a placeable item by player in the world or an object that spawns from objects
public class FieldItem : Entity
{
    public Zentabex.ItemType itemType;
    public string itemId;
    public string itemName;
    public string itemDesc;
    public int durability;
    public int quantity;
    public int value;
    public bool dead;

    public bool isCraftItem;

    // Item has its own message hud to communicate with Player
    public Zentabex.MessageHUD messageHUD;
    public Vector3 hudOffset;

    public FieldItem()
        : base()
    {
    }

    /// <summary>
    /// Setting dead only marks the item; the actual removal happens on its next Update.
    /// </summary>
    private void Update()
    {
        if (this.dead == true)
        {
            DestroyFieldItem();
        }
    }

    public void DestroyFieldItem()
    {
        // Unregister from the object dictionary, keyed by this node and instance id, before
        // destroying, so no lookup finds a destroyed object.
        pm.om.RemoveObjectInDic(mapNode, gameObject.GetInstanceID());

        Destroy(this.gameObject);
    }

    /// <summary>
    /// The first call creates the HUD with hudOffset and isAlwaysOn; later calls only replace the
    /// text, so their isAlwaysOn is ignored.
    /// </summary>
    public void Speak(string title, string message, bool isAlwaysOn)
    {
        if (messageHUD == null)
        {
            messageHUD = pm.pum.MakeMessageHUD(this.gameObject.transform, title, message, hudOffset, isAlwaysOn);
        }
        else
        {
            messageHUD.UpdateMessageUI(title, message);
        }
    }
}
