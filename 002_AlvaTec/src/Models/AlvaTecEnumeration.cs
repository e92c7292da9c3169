namespace AlvaTec.Models {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    ///     Class to define a hotkey and its respective language key.
    /// </summary>
    public class AlvaTecEnumeration {
        public string Name { get; private set; }
        public int Id { get; private set; }
        public string LanguageKey { get; private set; }

        /// <summary>
        ///     Define a hotkey.
        /// </summary>
        /// <param name="id">ID of hotkey</param>
        /// <param name="name">Name of hotkey</param>
        /// <param name="languageKey">Language key associated with name</param>
        protected AlvaTecEnumeration(int id, string name, string languageKey) {
            // The protected constructor means instances come only from subclasses, typically as
            // static fields that GetAll can find.
            Id = id;
            Name = name;
            LanguageKey = languageKey;
        }

        /// <summary>
        ///     Retrieve hotkey as string.
        /// </summary>
        /// <returns>Name of hotkey</returns>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        ///     Get all hotkeys.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>Enumerable of AlvaTecEnumeration</returns>
        public static IEnumerable<T> GetAll<T>() where T : AlvaTecEnumeration {
            // Reads only public static fields declared on T itself, so fields of base types are
            // skipped. A field of another type makes Cast throw InvalidCastException.
            return typeof(T).GetFields(BindingFlags.Public |
                                       BindingFlags.Static |
                                       BindingFlags.DeclaredOnly)
                            .Select(f => f.GetValue(null))
                            .Cast<T>();
        }

        /// <inheritdoc />
        public override bool Equals(object obj) {
            if (!(obj is AlvaTecEnumeration otherValue)) {
                return false;
            }

            // Equality needs the same runtime type and the same Id. Name and LanguageKey are
            // ignored, so two subclasses may reuse an Id.
            var typeMatches = GetType().Equals(obj.GetType());
            var valueMatches = Id.Equals(otherValue.Id);

            return typeMatches && valueMatches;
        }

        /// <inheritdoc />
        public override int GetHashCode() {
            var hash = 13;
            hash = hash * 7 + Id.GetHashCode();

            if (!string.IsNullOrWhiteSpace(Name)) {
                hash = hash * 7 + Name.GetHashCode();
            }

            return hash;
        }
    }
}
