/*
 * Shows on-screen counts of all loaded Unity objects and of several asset and scene types, as
 * black GUI labels. The counts are refreshed about once a second.
 */
using UnityEngine;
public class DetectLeaks : MonoBehaviour
{
    float tm;
    int all, tex, aud, mesh, mat, go, comp;
    void Start()
    {
        tm = Time.time;
    }
    void OnGUI()
    {
        // The object queries run only when more than a second has passed since the last refresh.
        // Every other OnGUI call redraws the cached counts.
        if (Time.time - tm > 1f)
        {
            tm = Time.time;
            all = Resources.FindObjectsOfTypeAll(typeof(Object)).Length;
            tex = Resources.FindObjectsOfTypeAll(typeof(Texture)).Length;
            aud = Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length;
            mesh = Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length;
            mat = Resources.FindObjectsOfTypeAll(typeof(Material)).Length;
            go = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length;
            comp = Resources.FindObjectsOfTypeAll(typeof(Component)).Length;
        }
        GUI.color = Color.black;

        GUILayout.Label("All " + all);
        GUILayout.Label("Textures " + tex);
        GUILayout.Label("AudioClips " + aud);
        GUILayout.Label("Meshes " + mesh);
        GUILayout.Label("Materials " + mat);
        GUILayout.Label("GameObjects " + go);
        GUILayout.Label("Components " + comp);
    }
}
