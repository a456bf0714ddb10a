/*
 * Declares a component deriving from AgsBehaviour with no members of its own.
 */
using UnityEngine;

namespace GameCore
{
    public class ModelTools : AgsBehaviour
    {

    }
}
