namespace Zentabex
{
    /// <summary>
    /// Gathered with tool hits; a felled tree drops its contents, or else its loot roll.
    /// </summary>
    public class Tree : GatherableThing
    {
        public string contents;

        /// <summary>
        /// The tree's contents, or else its own loot table at its reward ratio.
        /// </summary>
        protected override string RollDrop()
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
    }
}
