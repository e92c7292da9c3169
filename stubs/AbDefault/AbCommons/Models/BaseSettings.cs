// Stands in for the maker's library AbCommons: settings kept as an indented JSON file.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using AbCommons.Interfaces;

namespace AbCommons.Models
{
    /// <summary>
    /// Derived classes add public properties; all of them are written by Save and read by Load.
    /// </summary>
    public class BaseSettings : ISettings
    {
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            // A window position can be NaN, which plain JSON numbers cannot hold.
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new RectConverter() }
        };

        [JsonIgnore]
        private string _path;

        public BaseSettings(string path)
        {
            _path = path;
        }

        public BaseSettings()
        {
        }

        public double? MainWindowLeft { get; set; }

        public double? MainWindowTop { get; set; }

        /// <summary>
        /// Writes all public properties of the actual (derived) type to the path given at
        /// construction or load, creating its folder.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonSerializer.Serialize(this, GetType(), SerializerOptions));
        }

        /// <summary>
        /// Returns null when the file holds JSON null; a malformed file throws JsonException.
        /// </summary>
        public static T Load<T>(string path) where T : BaseSettings
        {
            T settings = JsonSerializer.Deserialize<T>(File.ReadAllText(path), SerializerOptions);
            if (settings != null)
            {
                settings._path = path;
            }

            return settings;
        }

        /// <summary>
        /// Stores a Rect as its invariant text form ("x,y,width,height" or "Empty"): as an object
        /// its computed members would be written too, and Rect.Empty, whose size is negative
        /// infinity, could not be read back through the property setters.
        /// </summary>
        private sealed class RectConverter : JsonConverter<Rect>
        {
            public override Rect Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return Rect.Parse(reader.GetString());
            }

            public override void Write(Utf8JsonWriter writer, Rect value, JsonSerializerOptions options)
            {
                // "R" keeps every digit, so the value reads back unchanged.
                writer.WriteStringValue(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
            }
        }
    }
}
