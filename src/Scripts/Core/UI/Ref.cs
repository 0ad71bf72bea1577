/*
 * Value holders that track whether a value is set apart from the value itself. Ref is a struct
 * copied on assignment, while Pointer is a class shared by reference.
 */
using System.Reflection;
using UnityEngine;
using Animator = UnityEngine.Animator;
using Object = UnityEngine.Object;


[System.Serializable]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Text Mesh Pro/Validation", "TMP003")]
public struct Ref<T>
{
    public T reference;
    /// <summary>
    /// A default Ref has isSet false, so it reads as null whatever T is.
    /// </summary>
    public bool isSet;
    
    public T r => reference;
    
    public Ref(T value) {
        reference = value;
        isSet = true;
    }

    public bool isNull => !isSet;

    public void Set(T r)
    {
        reference = r;
        isSet = true;
    }

    /// <summary>
    /// Only clears the flag; reference and r still return the old value.
    /// </summary>
    public void Unset()
    {
        isSet = false;
    }
}

[System.Serializable]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Text Mesh Pro/Validation", "TMP003")]
public class Pointer<T>
{
    public T reference;
    public bool isSet;
    
    public bool isNull => !isSet;

    public void Set(T r)
    {
        reference = r;
        isSet = true;
    }

    public void Unset()
    {
        isSet = false;
    }   
}
