/*
 * Maps a Unity tag string to the ObjectTag member of that name, or to ObjectTag.None when no
 * member matches.
 */
using System;
using UnityEngine;

// enables .GetObjectTag() on components and gameobjects
public static class ObjectTagHelper
{
    public static ObjectTag GetObjectTag(this Component component)
    {
        return GetObjectTag(component.tag);
    }

    public static ObjectTag GetObjectTag(this GameObject gameObject)
    {
        return GetObjectTag(gameObject.tag);
    }

    public static ObjectTag GetObjectTag(string tag)
    {
        // Enum.IsDefined matches names case-sensitively, so a tag that differs from a member only
        // in case yields None.
        if (!Enum.IsDefined(typeof(ObjectTag), tag))
        {
            return ObjectTag.None;
        }

        return (ObjectTag)Enum.Parse(typeof(ObjectTag), tag, true);
    }
}
