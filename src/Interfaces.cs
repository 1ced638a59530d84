/*
 * Declares an index-based selection contract and a parameterless connection callback.
 */
using UnityEngine;

internal interface IElementSelector
{
    void Select(int index);
}

internal delegate void ConnectionDelegate();
