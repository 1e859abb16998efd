/*
 * Wires five UI buttons to calls on the GPGSManager singleton. Each click logs a label and then
 * makes one call: init, login, show leaderboard, one achievement call or logout. Start subscribes
 * to every button, so all five fields must be assigned before the scene starts.
 */
using Zentabex;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

public class TestManager : MonoBehaviour
{
    [Header("Test")]


    public Button test0;

    public Button testA;
    public Button testB;
    public Button testC;
    public Button testD;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Test Manager Start");

        test0.onClick.AddListener(delegate ()
        {
            Debug.Log("0");

            GPGSManager.Instance.Init();
        });

        testA.onClick.AddListener(delegate ()
        {
            Debug.Log("A");

            GPGSManager.Instance.LoginGPGS();


        });

        testB.onClick.AddListener(delegate ()
        {
            Debug.Log("B");

            GPGSManager.Instance.ShowLeaderBoard();

        });

        testC.onClick.AddListener(delegate ()
        {
            Debug.Log("C");

            // The achievement is sent as a string id together with the count 5, exactly as
            // written.
            GPGSManager.Instance.Achievement("ACHIEVEMENT_AMATEUR_TREASURE_HUNTER_ID", 5);

        });
        testD.onClick.AddListener(delegate ()
        {
            Debug.Log("D");

            GPGSManager.Instance.LogoutGPGS();

        });
    }
}
