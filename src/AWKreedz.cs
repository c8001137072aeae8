using UnityEngine;

/// <summary>
/// The climbing course from the creek bed to the canopy. A run starts when the player leaves the
/// first checkpoint and ends on the last one, the goal.
/// </summary>
public sealed class AWKreedz : MonoBehaviour
{
    public Transform[] checkpoints;
    AWPlayer player;
    int reached;
    float started = -1, finished = -1;
    /// <summary>
    /// True while the summary after the goal is shown.
    /// </summary>
    public bool InMenu => finished >= 0;

    void Start()
    {
        if (checkpoints == null || checkpoints.Length == 0) checkpoints = LayOut();
        player = FindAnyObjectByType<AWPlayer>();
        if (player) Restart();
    }
    /// <summary>
    /// Where the scene gives no course: 24 platforms, each 1 unit higher and 4.5 ahead of the one
    /// before, well inside MoveKreedz's jump of 1.7 up and 6.4 units/s ahead. A checkpoint stands
    /// on the creek bed and on every fourth platform.
    /// </summary>
    Transform[] LayOut()
    {
        var course = new System.Collections.Generic.List<Transform> { Checkpoint(transform.position, 0) };
        for (int i = 1; i <= 24; i++)
        {
            var top = transform.position + new Vector3(0, i, i * 4.5f);
            var platform = GameObject.CreatePrimitive(PrimitiveType.Cube); platform.name = "Rindenstufe " + i;
            platform.transform.position = top - Vector3.up * .2f; platform.transform.localScale = new Vector3(3f, .4f, 3f);
            AWObjectiveSurface.Apply(platform.GetComponent<Renderer>(), new Color(.42f, .30f, .18f));
            if (i % 4 == 0) course.Add(Checkpoint(top, course.Count));
        }
        return course.ToArray();
    }
    static Transform Checkpoint(Vector3 at, int number) => new GameObject("Kontrollpunkt " + number) { transform = { position = at } }.transform;
    void Restart() { reached = 0; started = finished = -1; player.TeleportKreedz(checkpoints[0].position + Vector3.up * .6f); }

    void Update()
    {
        if (!player) return;
        if (InMenu) { if (Input.GetKeyDown(KeyCode.Return)) Restart(); return; }
        Vector3 at = player.transform.position;
        if (started < 0 && reached == 0 && Near(at, checkpoints[0], 1.5f)) return;
        if (started < 0) started = Time.time;
        for (int i = checkpoints.Length - 1; i > reached; i--)
            if (Near(at, checkpoints[i], 1.6f))
            {
                reached = i;
                if (reached == checkpoints.Length - 1) { finished = Time.time; return; }
                break;
            }
        // Falling well below the checkpoint, or into the creek bed, brings the player back to it.
        if (at.y < checkpoints[reached].position.y - 3f) player.TeleportKreedz(checkpoints[reached].position + Vector3.up * .6f);
    }
    static bool Near(Vector3 at, Transform point, float reach)
    {
        var d = at - point.position; return new Vector2(d.x, d.z).magnitude < reach && d.y > -1f && d.y < 2f;
    }

    void OnGUI()
    {
        if (!player) return;
        float time = started < 0 ? 0 : (finished >= 0 ? finished : Time.time) - started;
        AWUi.Begin();
        Rect panel = new Rect(20, 20, 300, 104); AWUi.Panel(panel);
        AWUi.Text(new Rect(34, 26, 280, 24), $"Zeit {time:0.00} s", 18, AWUi.Gold, TextAnchor.MiddleLeft, true);
        AWUi.Text(new Rect(34, 52, 280, 20), $"Tempo {player.KreedzSpeed:0.0}", 13, AWUi.Bright);
        AWUi.Text(new Rect(34, 72, 280, 20), $"Kontrollpunkt {reached + 1} / {checkpoints.Length}", 13, AWUi.Bright);
        AWUi.Text(new Rect(34, 92, 280, 20), player.KreedzGrounded ? "Am Boden" : "In der Luft", 13, AWUi.Dim);
        if (InMenu)
        {
            Rect dialog = AWUi.Dialog("Kronendach erreicht", 380f, 170f, "Enter · neuer Lauf vom Bachbett");
            AWUi.Text(new Rect(dialog.x, dialog.y + 66, dialog.width, 34), $"Zeit {finished - started:0.00} s", 24, AWUi.Bright, TextAnchor.MiddleCenter, true);
        }
        AWUi.End();
    }
}
