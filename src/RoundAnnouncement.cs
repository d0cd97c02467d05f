/*
 * Shows a short-lived round banner. Play loads the prefab once into a static cache, instantiates a
 * copy, hides its remainingObjects, writes the round text and schedules the copy for destruction.
 */
using UnityEngine;
using TMPro;

public class RoundAnnouncement : MonoBehaviour {

    [SerializeField]
    private TextMeshProUGUI textRounds;
    [SerializeField]
    private TextMeshProUGUI textRemaining;
    [SerializeField]
    private float destroyAfterSeconds = 2;
    [SerializeField]
    private GameObject[] remainingObjects;
    [SerializeField]
    private Color remainingTextColor = Color.white;
    [SerializeField]
    private Color remainingTextColorAttention = Color.red;

    private static RoundAnnouncement prefab;

    public static void Play(int round, int roundLimit)
    {
        if (prefab == null)
            prefab = Resources.Load<RoundAnnouncement>("Combat/UI/Prefab/RoundAnnouncement");

        var entry = Instantiate(prefab);

        foreach (var o in entry.remainingObjects)
            o.SetActive(false);

        // With a limit the text reads like ROUND 3/5, with the limit part shrunk to 66 percent; on
        // the last round, as in 5/5, that part is also red. With a limit of 0 or less the text is
        // just ROUND 3.
        if (roundLimit > 0)
            if (roundLimit - round == 0)
            {
                string hex = ((byte)(entry.remainingTextColorAttention.r * 255f)).ToString("x2")
                        + ((byte)(entry.remainingTextColorAttention.g * 255f)).ToString("x2")
                        + ((byte)(entry.remainingTextColorAttention.b * 255f)).ToString("x2");

                entry.textRounds.text = "ROUND " + round + "<size=66%><color=red>" + "/" + roundLimit + "</color></size>";
            }
            else
                entry.textRounds.text = "ROUND " + round + "<size=66%>" + "/" + roundLimit + "</size>";
        else
            entry.textRounds.text = "ROUND " + round;

        // A delay of zero or less leaves the banner in the scene.
        if (entry.destroyAfterSeconds > 0f)
            Destroy(entry.gameObject, entry.destroyAfterSeconds);
    }

}
