namespace RalneTor
{
	/// <summary>
	/// Defines the application info model to hold attributes for each application
	/// </summary>
	public class ApplicationData
	{
		/// <summary>
		/// the name of the application
		/// </summary>
		public string Name { get; set; }

        /// <summary>
		/// the product name of the application
		/// </summary>
		public string ProductName { get; set; }

        /// <summary>
		/// the product version of the application
		/// </summary>
		public string ProductVersion { get; set; }

        /// <summary>
		/// the description of the application
		/// </summary>
		public string Description { get; set; }

        /// <summary>
		/// the relative path of the application
		/// </summary>
		public string Path { get; set; }

        /// <summary>
		/// the name of the icon of the application
		/// </summary>
		public string IconName { get; set; }

	}
}
