using UnityEngine;

namespace Zentabex
{
    // StageDataSet
    [System.Serializable]
    public class StageDataSet
    {
        public int[,] terrainData;

        /// <summary>
        /// object layer의 data로써 코쿤, 슈팅트랩, 다수의 unstandable을 말한다.
        /// data가 32, 16, 17, 18 인 타일에 해당된다.
        /// </summary>
        public int[,] objectsData;


        /// <summary>
        /// StageDataSet Constructor
        /// </summary>
        public StageDataSet(int[,] _terrainData, int[,] _objectsData)
        {
            // Both arrays are stored as given, without copying, so later writes to them show
            // through here.
            terrainData = _terrainData;
            objectsData = _objectsData;
        }
    }
}
