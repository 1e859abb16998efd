/*
 * One crafting ingredient pairing a material id with the count it needs. ItemModel.material holds
 * a list of these.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class MaterialSet{        // each recipe set(like iron_needle|1)
        public string materialId;
        public int quantity;

        public MaterialSet(string materialId, int quantity){
            this.materialId = materialId;
            this.quantity = quantity;
        }
    }
}
