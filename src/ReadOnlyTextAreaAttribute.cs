/*
 * Empty attribute for serialized fields; it carries no data or behavior itself.
 */
using UnityEngine;

public class ReadOnlyTextAreaAttribute : PropertyAttribute
{
}
