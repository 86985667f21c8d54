/*
 * Thin wrapper over the JsonFx reader and writer. It times each call and passes the direction,
 * type, duration and text length to AddPerformanceData.
 */
using System;

namespace BattleServer.Shared.Util
{
	/// <summary>
	/// JSON Serialization and Deserialization
	/// </summary>
    public class JsonSerializer
    {
        /// <summary>
        /// Serializes objects to JSON
        /// </summary>
        public static string Serialize(object value)
        {
            // A null value is written as the JSON literal null, without calling the writer.
            if (null == value)
            {
                return "null";
            }

            DateTime start = DateTime.Now;
            var result = JsonFx.JsonWriter.Serialize(value);
            DateTime end = DateTime.Now;
            AddPerformanceData(false, value.GetType(), end - start, result.Length);

            return result;
        }

        /// <summary>
        /// Deserializes objects from JSON
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            // The cast throws if the result is not a T, including a null result when T is a value
            // type.
            return (T)Deserialize(json, typeof(T));
        }

        /// <summary>
        /// Deserializes objects from JSON
        /// </summary>
        public static object Deserialize(string json, Type type)
        {
            object o = null;
            try
            {
                DateTime start = DateTime.Now;
                o = JsonFx.JsonReader.Deserialize(json, type);
                DateTime end = DateTime.Now;
                // Reached only on success. A failed read skips the timing call, and its exception
                // propagates to the caller.
                AddPerformanceData(true, type, end - start, json.Length);
            }
            catch (Exception e)
            {
                throw e;
            }

            return o;
        }
        
        static void AddPerformanceData(bool isDeserialization, Type type, TimeSpan duration, int size)
        {
        }
    }
}
