using TMPro;
using UnityEngine;

/// <summary>
/// Useful static methods that can be used with TextBuilderScript or with individual CharShakers and CharRainbowers
/// </summary>
public static class TextAnimationUtils
{

    public static bool TextIsReady(TMP_TextInfo textInfo)
    {
        //check that data is initialised;
        if (textInfo.characterInfo.Length == 0)
        {
            //Text probably is not ready yet
            return false;
        }

        //In Unity 2020 Length persists after a language switch while the character count changes. This test catches that
        if (textInfo.characterInfo.Length < textInfo.characterCount)
        { //For some reason txt building is in progress but not complete yet. Add additional check here to make sure were outside this state and making progress 
            return false;
        }

        return true;
    }

    /// <summary>
    /// Save the original vertex positions of the text in startVertexPositions and firstStartVertexPositions
    /// </summary>
    public static void GetStartVertexPositions(TMP_TextInfo textInfo, ref Vector3[] startVertexPositions, ref Vector3[] firstStartVertexPositions)
    {
        if (startVertexPositions != null)
        {//done in previous frame
            return ;
        }

        //Text should already be ready 
      
        //check that data is initialised;
        if (textInfo.characterInfo.Length == 0)
        {
            //Text probably is not ready yet
            return;
        }

        //In Unity 2020 Length persists after a language switch while the character count changes. This test catches that
        if (textInfo.characterInfo.Length < textInfo.characterCount)
        { //For some reason txt building is in progress but not complete yet. Add additional check here to make sure were outside this state and making progress 
            return;
        }

        //check that data is initialised before doing this step.
        Vector3[] firstVertices = textInfo.meshInfo[textInfo.characterInfo[1].materialReferenceIndex].vertices;
        if (firstVertices == null)
        {
            return;
        }
        firstStartVertexPositions = (Vector3[])firstVertices.Clone();

        //char with index 0 is an invisible character used by the line count tagging. DO NOT TOUCH, Expect trouble
        // this copies over all the character data so that we don't have to mess around when rebuilding the textUI
        Vector3[] startVertices = textInfo.meshInfo[textInfo.characterInfo[1].materialReferenceIndex].vertices;
        if (startVertices == null)
        {
            return ;
        }
        startVertexPositions = (Vector3[])startVertices.Clone();

        return;
    }

    public static void SetCharOffset(TMP_Text textUI, TMP_TextInfo textInfo, Vector3[] startVertexPositions, int charIndex, float offsetX, float offsetY)
    {
        if (charIndex >= textInfo.characterCount || charIndex < 0)
        {
            return;
        }

        //In Unity 2020.1, char count changes after changing language. Previous char count kept and added on this frame. To reduce issues wait until everything is ready
        if (textInfo.characterInfo.Length < textInfo.characterCount)
        {
            return;
        }

        var meshInfoIndex = textInfo.characterInfo[charIndex].materialReferenceIndex;
        var vertices = textInfo.meshInfo[meshInfoIndex].vertices;

        offsetX = Mathf.RoundToInt(offsetX);
        offsetY = Mathf.RoundToInt(offsetY);

        int vertexIndex = textInfo.characterInfo[charIndex].vertexIndex;

        //check if this char is actually visible so not to break atlas references
        if (textInfo.characterInfo[charIndex].isVisible)
        {
            vertices[vertexIndex].x = startVertexPositions[vertexIndex].x + offsetX;
            vertices[vertexIndex + 1].x = startVertexPositions[vertexIndex + 1].x + offsetX;
            vertices[vertexIndex + 2].x = startVertexPositions[vertexIndex + 2].x + offsetX;
            vertices[vertexIndex + 3].x = startVertexPositions[vertexIndex + 3].x + offsetX;

            vertices[vertexIndex].y = startVertexPositions[vertexIndex].y + offsetY;
            vertices[vertexIndex + 1].y = startVertexPositions[vertexIndex + 1].y + offsetY;
            vertices[vertexIndex + 2].y = startVertexPositions[vertexIndex + 2].y + offsetY;
            vertices[vertexIndex + 3].y = startVertexPositions[vertexIndex + 3].y + offsetY;
        }
    }

    /// <summary>
    /// shifts the character by indent
    /// </summary>
    /// <param name="indent"></param>
    public static void SetLineIndent(TMP_TextInfo textInfo, int charIndex, float indent)
    {
        if (charIndex >= textInfo.characterCount || charIndex < 0 || !textInfo.characterInfo[charIndex].isVisible)
        {
            return;
        }

        var meshInfoIndex = textInfo.characterInfo[charIndex].materialReferenceIndex;
        var vertices = textInfo.meshInfo[meshInfoIndex].vertices;

        int vertexIndex = textInfo.characterInfo[charIndex].vertexIndex;

        vertices[vertexIndex].x = vertices[vertexIndex].x + indent;
        vertices[vertexIndex + 1].x = vertices[vertexIndex + 1].x + indent;
        vertices[vertexIndex + 2].x = vertices[vertexIndex + 2].x + indent;
        vertices[vertexIndex + 3].x = vertices[vertexIndex + 3].x + indent;
    }

    public static void ApplyVertexPositions(TMP_Text textUI)
    {
        textUI.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
    }

    public static void SetCharColor(TMP_Text textUI, TMP_TextInfo textInfo, int charIndex, Color32 col, bool autoApply = true)
    {
        if (charIndex >= textInfo.characterInfo.Length || charIndex < 0)
        {
            return;
        }

        var meshInfoIndex = textInfo.characterInfo[charIndex].materialReferenceIndex;
        var colors32 = textInfo.meshInfo[meshInfoIndex].colors32;

        // Get the index of the vertex and the associated face representing the character.
        int vertexIndex = textInfo.characterInfo[charIndex].vertexIndex;

        if (textInfo.characterInfo[charIndex].isVisible)
        {
            // Apply new vertex color values.
            colors32[vertexIndex] = col;
            colors32[vertexIndex + 1] = col;
            colors32[vertexIndex + 2] = col;
            colors32[vertexIndex + 3] = col;

            if (autoApply)
            {
                ApplyCharColor(textUI);
            }
        }
    }

    public static void ApplyCharColor(TMP_Text textUI)
    {
        textUI.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

}
