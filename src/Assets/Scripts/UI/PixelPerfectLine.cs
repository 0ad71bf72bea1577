/*
 * Draws a debug line with GL after rendering, from a start point to the mouse, in viewport
 * coordinates from 0 to 1. The start stays at the bottom-left corner until K is pressed with debug
 * keys enabled.
 */
using UnityEngine;

public class PixelPerfectLine : MonoBehaviour
{
    public Material mat;
    public Color color = Color.white;

    private Vector3 startVertex;
    private Vector3 mousePos;

    void Update()
    {
        mousePos = Input.mousePosition;

        if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.K))
        {
            // Pixel position is divided by screen size: the mouse at (960, 540) on a 1920x1080
            // screen gives (0.5, 0.5).
            startVertex = new Vector3(mousePos.x / Screen.width, mousePos.y / Screen.height, 0);
        }
    }

    void OnPostRender()
    {
        if (!mat)
        {
            Debug.LogError("Please Assign a material on the inspector");
            return;
        }

        GL.PushMatrix();
        mat.SetPass(0);
        // LoadOrtho maps 0 to 1 onto the whole screen, matching the normalized vertices.
        GL.LoadOrtho();

        GL.Begin(GL.LINES);
        GL.Color(color);
        Vector3 endVertex = new Vector3(mousePos.x / Screen.width, mousePos.y / Screen.height, 0);

        GL.Vertex(startVertex);
        GL.Vertex(endVertex);

        GL.End();

        GL.PopMatrix();
    }
}
