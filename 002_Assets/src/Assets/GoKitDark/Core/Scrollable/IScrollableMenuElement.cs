/*
 * Contract for a refreshable scrolling menu row that reports its height.
 */
using UnityEngine;

public interface IScrollableMenuElement
{
    float Height { get; }

    void Refresh();
    Transform transform { get; }
    GameObject gameObject { get; }
    string name { get; set; }
}
