/*
 * Limits which types binary deserialization may create when stored contact data is read back.
 * BindToType turns each name pair from the stream into a Type. It first rewrites one fixed
 * assembly identity to the running AcCOBie assembly's full name, then resolves the type. The
 * result is accepted only if IsAllowedType approves it through the allow-lists of plain types and
 * generic type definitions; otherwise a SerializationException stops the read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using AcCOBie;

namespace RalsaTra
{
    //Unlike the standard format version tolerance, TypeLoadException exceptions might occur with a simple process complementary or differences.
    // By implementing the SerializationBinder class and making a binding setting map a type name string to a .NET Framework type in a type name that makes serialization possible.
    public class SimpleSerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Exact non-generic types that may appear: strings, the container and single contacts.
        /// </summary>
        private static readonly HashSet<Type> AllowedTypes = new HashSet<Type>
        {
            typeof(string),
            typeof(AcCOBie.StoredCOBieContacts),
            typeof(COBieContact)
        };

        /// <summary>
        /// Generic definitions cover the sorted dictionary and the internal helper types it
        /// serializes with, which are found by reflection; Where drops any lookup that returns
        /// null.
        /// </summary>
        private static readonly HashSet<Type> AllowedGenericDefinitions = new HashSet<Type>(new Type[]
        {
            typeof(SortedDictionary<,>),
            typeof(SortedSet<>),
            typeof(KeyValuePair<,>),
            typeof(SortedDictionary<,>).Assembly.GetType("System.Collections.Generic.TreeSet`1"),
            typeof(SortedDictionary<,>).GetNestedType("KeyValuePairComparer", BindingFlags.NonPublic),
            typeof(Comparer<>).Assembly.GetType("System.Collections.Generic.GenericComparer`1")
        }.Where(t => t != null));

        public SimpleSerializationBinder()
        {
        }

        private static bool IsAllowedType(Type type)
        {
            if (type.IsArray)
            {
                // Only one-dimensional arrays are accepted, and only when the element type is
                // itself allowed; string[] passes, while string[,] fails.
                return type.GetArrayRank() == 1 && IsAllowedType(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                // Both the generic definition and every type argument are checked recursively:
                // SortedDictionary<string, COBieContact> passes, but SortedDictionary<string,
                // object> fails because object is in neither list.
                return AllowedGenericDefinitions.Contains(type.GetGenericTypeDefinition())
                    && type.GetGenericArguments().All(IsAllowedType);
            }
            return AllowedTypes.Contains(type);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // This exact bare name is mapped to the container type without consulting
            // assemblyName.
            if (typeName == "AcCOBie.StoredCOBieContacts")
            {
                return typeof(AcCOBie.StoredCOBieContacts);
            }

            if (typeName.Contains("AcCOBie, Version=1.0.0.2, Culture=neutral, PublicKeyToken=null"))
            {
                // The same replacement is applied to the type name as well as the assembly name,
                // because generic type names embed the assembly names of their type arguments.
                typeName = typeName.Replace("AcCOBie, Version=1.0.0.2, Culture=neutral, PublicKeyToken=null", typeof(COBieContact).Assembly.FullName);
            }
            
            if (assemblyName.Contains("AcCOBie, Version=1.0.0.2, Culture=neutral, PublicKeyToken=null"))
            {
                assemblyName = assemblyName.Replace("AcCOBie, Version=1.0.0.2, Culture=neutral, PublicKeyToken=null", typeof(COBieContact).Assembly.FullName);
            }
            // Type.GetType returns null rather than throwing when the combined name cannot be
            // resolved, so a null result is handled by the check below.
            Type resolved = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            if (resolved == null || !IsAllowedType(resolved))
            {
                // Both unresolved and disallowed types end here, which aborts the whole
                // deserialization.
                throw new SerializationException(String.Format("Type '{0}' is not permitted in stored contact data.", typeName));
            }
            return resolved;
        }
    }
}
