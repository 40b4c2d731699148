// Plays the part of the reporting program that uses the component: it creates the class by its
// ProgId, as CreateObject would, and calls its public methods late-bound, one line of standard
// input each: the method's name and its arguments, separated by tabs.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObriNia.Example
{
	/// <summary>
	/// Runs the calls read from standard input on one part's component and prints what each returns.
	/// </summary>
	public static class Program
	{
		private const string _progId = "TelronexQuery.Act2005COM";

		/// <summary>
		/// args[0] names the part's assembly: 001_ObriNia or 002_ObriNia.
		/// </summary>
		public static void Main(string[] args)
		{
			Type type = Assembly.Load(args[0]).GetTypes().First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == _progId);
			object component = Activator.CreateInstance(type);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] call = line.Split('\t');
				try
				{
					MethodInfo method = type.GetMethod(call[0]);
					ParameterInfo[] parameters = method.GetParameters();
					object[] arguments = new object[parameters.Length];
					for (int i = 0; i < parameters.Length; i++)
					{
						arguments[i] = parameters[i].ParameterType == typeof(DateTime)
							? DateTime.ParseExact(call[i + 1], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
							: Convert.ChangeType(call[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
					}
					Console.WriteLine(method.Invoke(component, arguments));
				}
				catch (Exception e)
				{
					Console.WriteLine((e is TargetInvocationException ? e.InnerException : e).Message);
				}
			}
		}
	}
}
