// Stand-in for the maker's helper library (Vodeo), which can't be had: the base of saved
// states, written as JSON the way the engine's JSON utility writes them.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Vodeo
{
    [Serializable]
    public class SerializableState
    {
        /// <summary>
        /// Public fields only, no properties (so a Vector2 is {"x":..,"y":..}); a null list or
        /// object is written empty, as the engine does.
        /// </summary>
        public string ToJson(bool prettyPrint)
        {
            var options = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = prettyPrint,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
            };
            return JsonSerializer.Serialize(this, GetType(), options);
        }

        private static void FieldsOnly(JsonTypeInfo typeInfo)
        {
            for (int i = typeInfo.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo member = typeInfo.Properties[i];
                if (member.AttributeProvider is PropertyInfo)
                {
                    typeInfo.Properties.RemoveAt(i);
                }
                else if (!member.PropertyType.IsValueType && member.PropertyType != typeof(string))
                {
                    Func<object, object> get = member.Get;
                    member.Get = owner => get(owner) ?? Activator.CreateInstance(member.PropertyType);
                }
            }
        }
    }
}
