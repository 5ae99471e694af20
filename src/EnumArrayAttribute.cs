using System;
using UnityEngine;

/// <summary>
/// Shows the elements of an array in the Unity 3D visual editor under the names of the enum's values.
/// </summary>
public class EnumArrayAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public EnumArrayAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
