/*
 * Resolves a type by name: first Type.GetType, then the assembly named by the text before the
 * first dot, then each assembly the executing one references; null if none has it.
 */
using System;
using System.Reflection;

public class WrapClass {

	public static Type GetType(string typeName)
	{
		var type = Type.GetType(typeName);
		if (type != null) return type;

		if (typeName.Contains(".")) {
			// For "Foo.Bar.Baz" the assembly tried is "Foo".
			var assemblyName = typeName.Substring(0, typeName.IndexOf('.'));
			Assembly assembly = null;
			// Load failures that are IOExceptions are ignored so the search falls through to
			// referenced assemblies.
			try { assembly = Assembly.Load(assemblyName); } catch (System.IO.IOException) { }
			if (assembly != null) {
				type = assembly.GetType(typeName);
				if (type != null) return type;
			}
		}

		var currentAssembly = Assembly.GetExecutingAssembly();
		var referencedAssemblies = currentAssembly.GetReferencedAssemblies();
		foreach (var assemblyName in referencedAssemblies) {
			var assembly = Assembly.Load(assemblyName);
			if (assembly != null) {
				type = assembly.GetType(typeName);
				if (type != null)
					return type;
			}
		}
		return null;
	}
}
