/*
 * Keeps an int-keyed map of bake references as two parallel arrays that Unity can serialize, and
 * rebuilds the dictionary lazily on first access. Building from a dictionary copies its keys and
 * values into the arrays immediately. Lookups and Count go through the Dictionary property, which
 * deserializes whenever no dictionary is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable dictionary for renderer baking process
/// Unitys serialization doesn't support dictionary
/// so it must be its own class where Keys and Values are serialized 
/// separately
/// </summary>
[Serializable]
public class SerializableRendererBakeReferenceDictionay
{
    [SerializeField]
    private int[] _keys = new int[0];
    [SerializeField]
    private RendererBakeReference[] _values = new RendererBakeReference[0];

    private Dictionary<int, RendererBakeReference> _dictionary;

    public SerializableRendererBakeReferenceDictionay() { }

    /// <summary>
    /// Holds the source by reference, so later changes to it show up in lookups but not in the
    /// arrays.
    /// </summary>
    public SerializableRendererBakeReferenceDictionay(Dictionary<int, RendererBakeReference> source)
    {
        _dictionary = source;
        PrepareForSerialize();
    }

    /// <summary>
    /// Mismatched array lengths leave an empty dictionary rather than pairing keys with the wrong
    /// values. A repeated key makes Add throw.
    /// </summary>
    private void Deserialize()
    {
        if(_keys.Length != _values.Length)
        {
            Log.Error(this, "Key and value lengths do not match, not deserializing!");

            if(_dictionary != null)
            {
                _dictionary.Clear();
            }
            else
            {
                _dictionary = new Dictionary<int, RendererBakeReference>(0);
            }

            return;
        }

        _dictionary = new Dictionary<int, RendererBakeReference>(_keys.Length);

        for(int i = 0, iMax = _keys.Length; i < iMax; ++i)
        {
            _dictionary.Add(_keys[i], _values[i]);
        }
    }

    private void PrepareForSerialize()
    {
        // Keys and Values enumerate in matching order, so index i of each array forms one pair.
        _keys = this.Dictionary.Keys.ToArray();
        _values = this.Dictionary.Values.ToArray();
    }

    private Dictionary<int, RendererBakeReference> Dictionary
    {
        get
        {
            if(_dictionary == null)
            {
                Deserialize();
            }

            return _dictionary;
        }
    }

    public bool TryGetValue(int key,out RendererBakeReference value)
    {
        return this.Dictionary.TryGetValue(key, out value);
    }

    public int Count 
    {
        get
        {
            return this.Dictionary.Count;
        }
    }
}
