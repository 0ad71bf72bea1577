/*
 * Shows a "Next event:" label by writing the same prefixed string to both a main text mesh and its
 * shadow text mesh, so the two always carry identical text.
 */
using UnityEngine;

public class NextEventGui : MonoBehaviour
{
    /*******************************************************************
	 * MEMBERS
	 *******************************************************************/

    public TextMesh textMesh;

    public TextMesh textShadow;

    /*******************************************************************
	 * INTERFACE
	 *******************************************************************/

    // set the text of the next event
    public void Set(string s)
    {
        textMesh.text = "Next event: " + s;
        textShadow.text = "Next event: " + s;
    }

}
