/*
 * Holds a serializable pair of a patch number and a query string.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class DBPatch
    {
        public int patchId = 0;
        public string query;

        public DBPatch(int patchId, string query)
        {
            this.patchId = patchId;
            this.query = query;
        }
    }
}
