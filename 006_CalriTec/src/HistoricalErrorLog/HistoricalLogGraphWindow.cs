using System;
using System.Collections.Generic;
using System.Windows;

namespace CalriTec.HistoricalErrorLog
{
	// <summary>initialize the window of  historical log graph </summary>
	public partial class HistoricalLogGraphWindow : Window
	{
		// <summary>contains error log</summary>
		private List<ErrorLogInformation.ErrorLog> mErrorLogs;

		// <summary>contains error cateogory</summary>
		private List<ErrorLogInformation.ErrorCategory> mErrorCategories;

		// <summary>contains printer type</summary>
		private BaseWindowSystem.PrinterType mPrintertype;

        // <summary>
        /// check if window is closed
        /// </summary>
        public bool IsClosed { get; private set; }

        // <summary>
        /// Historical Log Graph Window Constructor
        /// </summary>
        /// <param name="ErrorLogs"></param>
        /// <param name="ErrorCategories"></param>
        /// <param name="Printertype"></param>
        public HistoricalLogGraphWindow(List<ErrorLogInformation.ErrorLog> ErrorLogs,
							            List<ErrorLogInformation.ErrorCategory> ErrorCategories,
							            BaseWindowSystem.PrinterType Printertype)
		{
			// <summary>initialize the component</summary>
			InitializeComponent();
			// The lists are held as given and are only read when the window is loaded.
			mErrorLogs = ErrorLogs;
			mErrorCategories = ErrorCategories;
			mPrintertype = Printertype;
		}

        // <summary>
        /// check if window is closed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // IsClosed lets callers tell whether this window can still be shown, because a closed
            // WPF window cannot be opened again.
            base.OnClosed(e);
            IsClosed = true;
        }

		// <summary>
		/// when window is loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The graph is rebuilt on load from the data given to the constructor. Clearing the
			// grid first ensures only one graph control is ever shown there.
			HistoricalLogGraphUserControl graph = new HistoricalLogGraphUserControl(mErrorLogs, mErrorCategories, mPrintertype);
			this.GridGraph.Children.Clear();
			this.GridGraph.Children.Add(graph);
		}
	}
}
