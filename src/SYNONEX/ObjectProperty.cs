using UnityEngine;
using Zentabex;

namespace SYNONEX
{
    /// <summary>
    /// Per-object map settings; which fields matter depends on objectType, and the rest stay at
    /// defaults.
    /// </summary>
    [System.Serializable]
    public class ObjectProperty
    {
        public Direction direction;
        public string objectId;

        public MapObjectType objectType;

        //chest
        /*
            - sword1
            - sword2
            - sword3
            - item(item name, quantity) ==> item:diamonddust|1;item:waterflask|1;
            - money|50
        */
        public string contents;


        //shrine
        public string title;
        public string message;

        //static trap
        public float delay;

        //objective
        public int durability;

        //General Param
        public string generalParam1;        
    }
}
