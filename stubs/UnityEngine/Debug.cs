// Stand-in for the engine's Debug log and gizmo drawing (UnityEngine): the log goes to the
// console, and gizmos are not rendered but recorded, so a host can draw them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color white => new Color(1, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
    }

    public static class Gizmos
    {
        /// <summary>
        /// One recorded call: a line from start to end, or a sphere at start with its radius.
        /// </summary>
        public struct Shape
        {
            public Color color;
            public Vector3 start;
            public Vector3 end;
            public float radius;
            public bool solid;
        }

        public static readonly List<Shape> drawn = new List<Shape>();
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            drawn.Add(new Shape { color = color, start = from, end = to });
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
            drawn.Add(new Shape { color = color, start = center, radius = radius, solid = true });
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
            drawn.Add(new Shape { color = color, start = center, radius = radius });
        }
    }
}
