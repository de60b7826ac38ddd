/*
 * Serializes four ask-action types with a reflection-based writer and passes every other type to
 * StructSerializerBase. The writer walks an object's public instance fields and then its public
 * properties, emitting each one as an element named after the member. Simple values are written
 * with ToString, and nested structs or class instances are walked recursively.
 */
using System;
using System.Collections.Generic;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Enums.TaskManager;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Core.Serialization;
using NorveVia.UI.Framework.Guards;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NorveVia.Pure.RestoreTool.InteropLayer;

public sealed class StructSerializer : StructSerializerBase
{
    /// <summary>
    /// Serialize looks keys up by typeof(T), the static type argument, so an ask action passed as
    /// object or as a base type falls through to the base serializer.
    /// </summary>
    private static readonly Dictionary<Type, Func<object, string>> TypeToSerializationActionMapping = new() {
        {typeof(AskObjectAction), o => SerializationHelper.Serialize((AskObjectAction)o)},
        {typeof(HipsAskObjectAction), o => SerializationHelper.Serialize((HipsAskObjectAction)o)},
        {typeof(AskGuiAction), o => SerializationHelper.Serialize((AskGuiAction)o)},
        {typeof(SslCertificateAskAction), o => SerializationHelper.Serialize((SslCertificateAskAction)o)},
    };

    public override string Serialize<T>(T target)
    {
        return TypeToSerializationActionMapping.ContainsKey(typeof(T))
            ? TypeToSerializationActionMapping[typeof(T)](target)
            : base.Serialize(target);
    }

    private static class SerializationHelper
    {
        public static string Serialize(AskObjectAction askObjectAction)
        {
            Guard.ArgumentIsNotNull(askObjectAction);
            return SerializeCore(askObjectAction);
        }

        public static string Serialize(SslCertificateAskAction sslCertificateAskAction)
        {
            Guard.ArgumentIsNotNull(sslCertificateAskAction);
            return SerializeCore(sslCertificateAskAction);
        }

        public static string Serialize(AskGuiAction askGuiAction)
        {
            Guard.ArgumentIsNotNull(askGuiAction);
            return SerializeCore(askGuiAction);
        }

        public static string Serialize(HipsAskObjectAction hipsAskObjectAction)
        {
            Guard.ArgumentIsNotNull(hipsAskObjectAction);
            return SerializeCore(hipsAskObjectAction);
        }

        /// <summary>
        /// True for user-defined structs. DateTime, Guid, decimal and other value types in System
        /// namespaces, primitives and enums return false and are written with ToString.
        /// </summary>
        private static bool IsCustomValueType(Type type)
        {
#pragma warning disable S4040 // Strings should be compared using an explicit StringComparison
            return type.IsValueType
                   && !type.IsPrimitive
                   && type.Namespace != null
                   && type.Namespace != "System"
                   && !type.Namespace.StartsWith("System.")
                   && !type.IsEnum;
#pragma warning restore S4040 // Strings should be compared using an explicit StringComparison
        }

        private static string SerializeCore<T>(T t)
        {
            var result = new StringBuilder();
            // The runtime type, since in the nested call T is object.
            var fields = t.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fieldInfo in fields)
            {
                // Fields are written before properties, and no separators are added between
                // elements.
                result.Append(SerializeValue(fieldInfo.FieldType, fieldInfo.GetValue(t), fieldInfo.Name));
            }

            var properties = t.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var propertyInfo in properties)
            {
                result.Append(SerializeValue(propertyInfo.PropertyType, propertyInfo.GetValue(t), propertyInfo.Name));
            }

            return result.ToString();
        }

        private static string SerializeValue(Type fieldType, object fieldValue, string fieldName)
        {
            // Value types other than custom structs are written with ToString.
            if (fieldType.IsPrimitive || fieldType == typeof(string) || fieldType.IsEnum || (fieldType.IsValueType && !IsCustomValueType(fieldType)))
            {
                // For example, a string member Name holding "abc" gives <Name>abc</Name>, and a
                // null string gives <Name></Name> because interpolating null yields an empty
                // string.
                return $"<{fieldName}>{fieldValue}</{fieldName}>";
            }

            if (IsCustomValueType(fieldType) || fieldType.IsClass)
            {
                // A null nested object is written as the text null, unlike a null string.
                return $"<{fieldName}>{(fieldValue == null ? "null" : SerializeCore(fieldValue))}</{fieldName}>";
            }

            // Reached for types that are neither value types nor classes, such as interfaces, so
            // such members are left out of the output.
            return string.Empty;
        }
    }
}
