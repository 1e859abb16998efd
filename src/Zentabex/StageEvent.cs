/*
 * Field thing that adds only a message string to FieldThing's grid placement and facing.
 */
using UnityEngine;

namespace Zentabex
{
    public class StageEvent : FieldThing
    {
        public string message;
    }
}
