// Stand-in for the maker's helper library (Vodeo), which can't be had: its general helpers,
// only the members the project calls. Everything random draws from UnityEngine.Random, so a
// seed replays.
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Vodeo
{
    public static class VoHelp
    {
        /// <summary>
        /// The distance within which IsClose counts two points as one when no tolerance is given.
        /// </summary>
        public const float kCloseDistance = 0.01f;

        public static bool IsClose(Vector2 a, Vector2 b, float tolerance = kCloseDistance)
        {
            return (a - b).sqrMagnitude <= tolerance * tolerance;
        }

        public static bool IsClose(float a, float b, float tolerance)
        {
            return Mathf.Abs(a - b) <= tolerance;
        }

        public static bool CoinFlip()
        {
            return Random.value < 0.5f;
        }

        /// <summary>
        /// Random letters, capitals unless lowercase is set.
        /// </summary>
        public static string RandomString(int length, bool lowercase)
        {
            char first = lowercase ? 'a' : 'A';
            char[] letters = new char[length];
            for (int i = 0; i < length; i++)
            {
                letters[i] = (char)(first + Random.Range(0, 26));
            }
            return new string(letters);
        }

        /// <summary>
        /// An angle in degrees brought into -180..180.
        /// </summary>
        public static float WrapAngle(this float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }
            return angle;
        }

        /// <summary>
        /// Brings value into min (included) to max (excluded), counting on from the other end
        /// either way, so min - 1 gives max - 1.
        /// </summary>
        public static int Wrap(this int value, int min, int max)
        {
            int range = max - min;
            return ((value - min) % range + range) % range + min;
        }

        /// <summary>
        /// An index of a list of count items, wrapped either way.
        /// </summary>
        public static int WrapCount(this int value, int count)
        {
            return value.Wrap(0, count);
        }

        public static T PickRandom<T>(this List<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }

        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static void HandleException(this Exception e)
        {
            Debug.LogError(e);
        }
    }
}
