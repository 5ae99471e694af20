using System;
using UnityEngine;

/// <summary>
/// A [Flags] attribute for C# that can be accessed from the Unity 3D visual editor.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute { }
