using System;
using UnityEngine;

/// <summary>
/// The start: plays the host's part. It builds the core scene, then runs the frame loop with a
/// scripted input sequence: open the book, press to load the first checkpoint, walk across two
/// checkpoints, fall into water, come back to the book on the death page and flip back a page.
/// </summary>
public static class Program
{
    static CoreScene s_scene;

    static void Say(string what) { Console.WriteLine(string.Format("{0,7:0.00}s  >> {1}", Time.time, what)); }

    static void Hold(KeyCode key, float seconds = 0.1f)
    {
        Input.SetKey(key, true);
        Engine.Run(seconds);
        Input.SetKey(key, false);
        Engine.Step();
    }

    public static void Main()
    {
        s_scene = CoreScene.Build();
        Engine.Run(3.5f);
        Say("the menu shows the book, page " + s_scene.Book.ActivePageIndex + " (closed)");

        Hold(KeyCode.Alpha2);
        Engine.Run(0.6f);
        Say("key 2 opens the book on its cover: page " + s_scene.Book.ActivePageIndex);
        Hold(KeyCode.Alpha2);
        Engine.Run(0.6f);
        Say("key 2 flips to the first checkpoint page: page " + s_scene.Book.ActivePageIndex);

        Input.SetMouseButton(0, true);
        Engine.RunUntil(() => s_scene.Transition.IsInTransition, 2f);
        Input.SetMouseButton(0, false);
        Say("a press held on the page starts the checkpoint transition");
        Engine.RunUntil(() => !s_scene.Transition.IsInTransition, 3f);
        Say("the player stands at " + s_scene.Player.transform.position + ", menu shown: " + s_scene.Menu.activeSelf
            + ", next-checkpoint arrow shown: " + s_scene.Indicator.m_indicator.gameObject.activeSelf);

        for (int reached = 1; reached <= 2; ++reached)
        {
            Checkpoint next = s_scene.CheckpointManager.GetNextCheckpoint();
            Input.SetAxis("Vertical", 1f);
            Engine.RunUntil(() => s_scene.CheckpointManager.GetNextCheckpoint() != next, 10f);
            Input.SetAxis("Vertical", 0f);
            Say("checkpoint " + next.name + " reached at " + s_scene.Player.transform.position + ", screenshot saved: "
                + (next.m_screenShot != null) + ", next: " + s_scene.CheckpointManager.GetNextCheckpoint().name);
        }

        var water = new GameObject("Lake") { tag = "Water" };
        water.transform.position = s_scene.Player.transform.position + new Vector3(0, 0, 3);
        water.AddComponent<BoxCollider>().isTrigger = true;
        Input.SetAxis("Vertical", 1f);
        Engine.RunUntil(() => s_scene.Menu.activeSelf, 5f);
        Input.SetAxis("Vertical", 0f);
        Say("fell into the water: back at the book on page " + s_scene.Book.ActivePageIndex
            + " (" + s_scene.Book.GetCheckpointForActivePage().m_backToBookReason + "), death page: " + s_scene.Book.IsFatalityPageCheckpoint
            + ", narration: " + s_scene.Managers.GetComponent<AudioSource>().clip.name);

        Engine.Run(3.5f);
        Hold(KeyCode.Alpha1);
        Engine.Run(0.6f);
        Say("key 1 flips back a page: page " + s_scene.Book.ActivePageIndex + ", death page: " + s_scene.Book.IsFatalityPageCheckpoint
            + ", showing " + s_scene.Book.m_textImage.texture.name);
    }
}
