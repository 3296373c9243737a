/*
 * Lets a class declare a display name, which GetTypeName returns instead of its runtime type name.
 */
using System;

namespace Galrelio.UIElements
{
	[AttributeUsage(AttributeTargets.Class)]
	public class GenericObjectNameAttribute : Attribute
	{
		public string Name;

		public GenericObjectNameAttribute(string name)
		{
			Name = name;
		}

		public static string GetTypeName(Type type)
		{
			// The fallback is the bare type name without namespace, so a generic type keeps its
			// arity suffix, for example "List`1".
			string name = type.Name;

			GenericObjectNameAttribute attr = System.Attribute.GetCustomAttribute(type, typeof(GenericObjectNameAttribute)) as GenericObjectNameAttribute;
			if (attr != null)
			{
				name = attr.Name;
			}

			return name;
		}
	}
}
