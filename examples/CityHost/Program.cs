using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DroneDepot.City.OldGenerator;
using DroneDepot.CityGen;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CityHost
{
    /// <summary>
    /// Does the editor's part for one generator script: creates it as a scene would, runs its
    /// frames, and takes commands one a line: wait, press space / press KEY, gizmos FILE.svg, save,
    /// quit.
    /// </summary>
    public class Host
    {
        private readonly MonoBehaviour script;
        private readonly FrameSynchronizationContext frames = new FrameSynchronizationContext();

        public static int Main(string[] args)
        {
            MonoBehaviour script;
            if (args.Length > 0 && args[0] == "new")
            {
                var city = new CityGenerator();
                if (args.Length > 1)
                {
                    city.seed = args[1];
                }
                script = city;
            }
            else if (args.Length > 0 && args[0] == "old")
            {
                script = new CityGeneratorOld { settings = ScriptableObject.CreateInstance<CityGeneratorSettings>() };
            }
            else
            {
                Console.Error.WriteLine("usage: CityHost new [SEED] | old");
                return 2;
            }

            var host = new Host(script);
            string line;
            while ((line = Console.ReadLine()) != null && host.Run(line.Trim()))
            {
            }
            return 0;
        }

        /// <summary>
        /// Starts the script with the fields it has, in play mode, with the Assets folder under
        /// the current folder.
        /// </summary>
        public Host(MonoBehaviour script)
        {
            this.script = script;
            Application.isPlaying = true;
            Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "SavedCities"));
            frames.Run(() =>
            {
                script.SendMessage("Awake");
                script.SendMessage("OnEnable");
            });
        }

        /// <summary>
        /// Runs one command; false once it was quit.
        /// </summary>
        public bool Run(string command)
        {
            string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "wait":
                    while (frames.hasPendingWork)
                    {
                        RunFrame();
                    }
                    break;
                case "press":
                    Keyboard.current.anyKey.wasPressedThisFrame = true;
                    Keyboard.current.spaceKey.wasPressedThisFrame = words.Length > 1 && words[1] == "space";
                    RunFrame();
                    Keyboard.current.anyKey.wasPressedThisFrame = false;
                    Keyboard.current.spaceKey.wasPressedThisFrame = false;
                    break;
                case "gizmos" when words.Length > 1:
                    File.WriteAllText(words[1], ToSvg(DrawGizmos()));
                    break;
                case "save":
                    MethodInfo menu = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == "Save City");
                    if (menu == null)
                    {
                        Console.WriteLine("This script has no Save City menu.");
                        break;
                    }
                    frames.Run(() => script.SendMessage(menu.Name));
                    break;
                case "quit":
                    return false;
                case null:
                    break;
                default:
                    Console.WriteLine($"Unknown command: {command}");
                    break;
            }
            return true;
        }

        private void RunFrame()
        {
            frames.RunFrame(() => script.SendMessage("Update"));
        }

        /// <summary>
        /// Turns every draw flag on and records what OnDrawGizmos draws.
        /// </summary>
        private List<Gizmos.Shape> DrawGizmos()
        {
            object flags = script is CityGeneratorOld old ? old.settings : script;
            foreach (FieldInfo field in flags.GetType().GetFields())
            {
                if (field.FieldType == typeof(bool) && field.Name.StartsWith("draw"))
                {
                    field.SetValue(flags, true);
                }
            }
            Gizmos.drawn.Clear();
            frames.Run(() => script.SendMessage("OnDrawGizmos"));
            return Gizmos.drawn;
        }

        /// <summary>
        /// The shapes as an SVG picture, y up, on a dark ground as in the editor's scene view.
        /// </summary>
        private static string ToSvg(List<Gizmos.Shape> shapes)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Gizmos.Shape shape in shapes)
            {
                // A sphere has only its centre.
                foreach (Vector3 point in shape.radius == 0 ? new[] { shape.start, shape.end } : new[] { shape.start })
                {
                    minX = Math.Min(minX, point.x - shape.radius);
                    minY = Math.Min(minY, point.y - shape.radius);
                    maxX = Math.Max(maxX, point.x + shape.radius);
                    maxY = Math.Max(maxY, point.y + shape.radius);
                }
            }
            if (shapes.Count == 0)
            {
                minX = minY = 0;
                maxX = maxY = 1;
            }
            float width = maxX - minX;
            float height = maxY - minY;
            float pixel = Math.Max(width, height) / 1000f;

            var svg = new StringBuilder();
            svg.AppendLine(Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width / pixel:0}\" height=\"{height / pixel:0}\" viewBox=\"{minX} {-maxY} {width} {height}\">"));
            svg.AppendLine(Invariant($"<rect x=\"{minX}\" y=\"{-maxY}\" width=\"{width}\" height=\"{height}\" fill=\"#303030\"/>"));
            svg.AppendLine(Invariant($"<g transform=\"scale(1,-1)\" stroke-width=\"{pixel}\" fill=\"none\">"));
            foreach (Gizmos.Shape shape in shapes)
            {
                string color = Invariant($"rgb({shape.color.r * 255:0},{shape.color.g * 255:0},{shape.color.b * 255:0})");
                if (shape.radius == 0)
                {
                    svg.AppendLine(Invariant($"<line x1=\"{shape.start.x}\" y1=\"{shape.start.y}\" x2=\"{shape.end.x}\" y2=\"{shape.end.y}\" stroke=\"{color}\"/>"));
                }
                else
                {
                    string paint = shape.solid ? $"fill=\"{color}\"" : $"stroke=\"{color}\"";
                    svg.AppendLine(Invariant($"<circle cx=\"{shape.start.x}\" cy=\"{shape.start.y}\" r=\"{shape.radius}\" {paint}/>"));
                }
            }
            svg.AppendLine("</g>");
            svg.AppendLine("</svg>");
            return svg.ToString();

            static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
        }
    }
}
