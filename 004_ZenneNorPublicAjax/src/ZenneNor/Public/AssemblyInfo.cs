using System;
using System.IO;
using System.Reflection;

namespace ZenneNor.Public
{
	/// <summary>
	/// Provides an easy method for getting assembly information.
	/// </summary>
	public static class AssemblyInfo
	{
		#region Class variables

		private static Assembly assembly;
		#endregion

		#region Public properties

		/// <summary>
		/// Gets the assembly name.
		/// </summary>
		public static string AssemblyName { get; private set; }

		/// <summary>
		/// Gets or sets the title property.
		/// </summary>
		public static string AssemblyTitle { get; private set; }
		/// <summary>
		/// Gets the assembly description.
		/// </summary>
		public static string AssemblyDescription { get; private set; }
		/// <summary>
		/// Gets the assembly company.
		/// </summary>
		public static string AssemblyCompany { get; private set; }
		/// <summary>
		/// Gets the assembly copyright.
		/// </summary>
		public static string AssemblyCopyright { get; private set; }
		/// <summary>
		/// Gets the assembly version.
		/// </summary>
		public static string AssemblyVersion { get; private set; }
		/// <summary>
		/// Gets or sets the executable path.
		/// </summary>
		public static string AssemblyPath { get; private set; }
		/// <summary>
		/// Gets or sets the executable directory.
		/// </summary>
		public static string AssemblyDirectory { get; private set; }

		/// <summary>
		/// Gets or sets the assembly used to initialize this class.
		/// </summary>
		/// <value>The assembly.</value>
		public static Assembly Assembly
		{
			get
			{
				return assembly;
			}
			set
			{
				assembly = value;
				GetValues();
			}
		}

		#endregion

		#region Construction

		/// <summary>
		/// Initializes the <see cref="AssemblyInfo"/> class. Uses executing assembly information.
		/// </summary>
		static AssemblyInfo()
		{
			try
			{
				//Get executing assembly info
				Assembly = Assembly.GetExecutingAssembly();
				GetValues();
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "Error getting assembly info");
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Parses the assembly values.
		/// </summary>
		private static void GetValues()
		{
			AssemblyName = assembly.GetName().Name;
			var codeBase = assembly.CodeBase;
			UriBuilder uri = new UriBuilder(codeBase);
			AssemblyPath = Uri.UnescapeDataString(uri.Path);
			AssemblyDirectory = Path.GetDirectoryName(AssemblyPath);

			// Get all attributes and store relevant ones in global variables
			var attributes = assembly.GetCustomAttributes(false);
			foreach (var attribute in attributes)
			{
				var type = attribute.GetType().Name;

				switch (type)
				{
					case "AssemblyTitleAttribute":
						AssemblyTitle = ((AssemblyTitleAttribute)attribute).Title;
						break;
					case "AssemblyDescriptionAttribute":
						AssemblyDescription = ((AssemblyDescriptionAttribute)attribute).Description;
						break;
					case "AssemblyCompanyAttribute":
						AssemblyCompany = ((AssemblyCompanyAttribute)attribute).Company;
						break;
					case "AssemblyCopyrightAttribute":
						AssemblyCopyright = ((AssemblyCopyrightAttribute)attribute).Copyright;
						break;
					case "AssemblyFileVersionAttribute":
						AssemblyVersion = ((AssemblyFileVersionAttribute)attribute).Version;
						break;
				}
			}
		}

		#endregion
	}
}
