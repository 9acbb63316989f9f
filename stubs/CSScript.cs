// Stand-in for CSScriptLibrary (CS-Script): compiles C# with CodeDom, referencing the assemblies
// loaded in the AppDomain, and calls a method of the compiled assembly.
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace CSScriptLibrary {
	public static class CSScript {
		public static Assembly LoadCode(string scriptText) {
			CompilerParameters parameters = new CompilerParameters();
			parameters.GenerateInMemory = true;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (!assembly.IsDynamic && assembly.Location != "" && !parameters.ReferencedAssemblies.Contains(assembly.Location))
					parameters.ReferencedAssemblies.Add(assembly.Location);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, scriptText);
			if (results.Errors.HasErrors)
				throw new Exception(string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
			return results.CompiledAssembly;
		}
	}
	public class AsmHelper {
		Assembly assembly;
		public AsmHelper(Assembly asm) {
			assembly = asm;
		}
		/// <summary>
		/// "*.Name" calls the method Name of any type in the assembly.
		/// </summary>
		public object Invoke(string methodName, params object[] list) {
			string name = methodName.Substring(methodName.LastIndexOf('.') + 1);
			foreach (Type type in assembly.GetTypes()) {
				MethodInfo method = type.GetMethod(name);
				if (method != null)
					return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), list);
			}
			throw new MissingMethodException(methodName);
		}
	}
}
