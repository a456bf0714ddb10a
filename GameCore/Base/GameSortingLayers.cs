/*
 * Sorting layer names kept as public static strings, so code refers to a field rather than typing
 * the literal.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace GameCore
{
    public class GameSortingLayers
    {
        public static string Background = "Background";
        public static string Character = "Character";
        public static string Foreground = "Foreground";
        public static string Default = "Default";
        public static string Effect = "Effect";
        public static string Light = "Light";
        public static string UI = "UI";
    }
}
