// The prefabs the scenes and the game load: placeholders carrying the components each content id
// needs, with the animation events their clips would hold. Art is blank.
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

public static partial class Prefabs
{
    public static StageButton StageButton;

    public static void Register()
    {
        GameObject stageButton = Build.Prefab("StageButton");
        stageButton.AddComponent<Image>();
        StageButton = stageButton.AddComponent<StageButton>();
        StageButton.button = stageButton.AddComponent<Button>();
        StageButton.stageNumberText = Build.Text("StageNumberText", stageButton.transform);
        RegisterPlay();
    }

    static partial void RegisterPlay();
}
