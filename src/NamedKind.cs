/*
 * Kinds of nameable object; hover text picks the boat label only for Boat.
 */
using UnityEngine;

namespace NameMoreThings
{
    internal enum NamedKind
    {
        Boat,
        Door,
        Portal
    }
}
