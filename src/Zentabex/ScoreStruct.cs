using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public struct ScoreStruct
    {
        public int killScore;
        public int comboScore;
        public int coinScore;
        public int craftScore;
        public int shrineScore;
        public int questScore;


        /// <summary>
        /// 최종 점수를 계산하여 반환한다.
        /// 계산공식은 이곳에서 변경할 수 있도록 구현
        /// </summary>
        public int score
        {
            get
            {
                // A plain unweighted sum. For example, 100 kill and 20 combo points with the rest
                // zero give 120.
                return killScore + comboScore + coinScore + craftScore + shrineScore + questScore;
            }
        }


    }
}
