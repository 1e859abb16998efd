namespace Zentabex
{
    /// <summary>
    /// Mined with tool hits like a tree; a worn-out rock drops from the stage's rock table.
    /// </summary>
    public class Rock : GatherableThing
    {
        protected override string RollDrop()
        {
            StageModel stage = pm.currentStageData;
            return stage.GetRockIdUsingRangeValue(GameManager.Instance.prng.Next(0, stage.maxRockRangeValue));
        }
    }
}
