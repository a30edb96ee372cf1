using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;

namespace RalneTor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml. 
	/// </summary>
	public partial class MainWindow
	{
		/// <summary> List of applications </summary>
        List<ApplicationData> mApps;

		/// <summary>
		/// constructor
		/// </summary>
		public MainWindow()
		{
			// initialize component
			InitializeComponent();

            // splash window
            SplashWindow swnd = new SplashWindow();
            swnd.ShowDialog();
        }

        /// <summary>
        /// loads the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// On a null list an error box is shown and no buttons are made, so mApps stays null
			// and no handler reads it.
			XmlParsing parser = new XmlParsing();

			mApps = parser.GetListOfAppInfo();

			// Unable to parse xml settings
			if (mApps == null)
			{
                // Falls back to a fixed message when the parser left no reason.
                if(parser.GetLastError() == string.Empty)
                {
                    System.Windows.MessageBox.Show(
                    "Unable to parse application XML File", 
                    "Load Error", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error
                    );
                }
                else
                {
                    System.Windows.MessageBox.Show(
                    parser.GetLastError(),
                    "Load Error", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error
                    );
                }
				

				return;
			}
			// parse and add application buttons
			foreach (var app in mApps)
			{
				// create the button
				Button button = new Button();
				// Throws if no resource named NoChromeMenuButton is reachable from this window.
				button.Style = (Style)FindResource("NoChromeMenuButton");
				button.BorderBrush = null;
				button.Margin = new Thickness(10, 5, 10, 5);
				ImageBrush ib = new ImageBrush();
				// 50 is the resting size, and the mouse handlers grow it to 80 and set it back to
				// 50.
				button.Width = 50;
				button.Height = 50;
				try
				{
					// add icon setting

					ib.ImageSource = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + app.IconName, UriKind.Absolute));
					// A missing or unreadable icon file throws here, and the bundled NoIcon.png is
					// used in its place.
					button.Background = ib;
				}
				catch
				{
					// add default icon image
					ib.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Pictures/NoIcon.png", UriKind.Absolute));
					button.Background = ib;
				}
				try
				{
					// Name must be a valid WPF element name, so a tool name with spaces or a
					// leading digit is rejected, and its button is never added.
					button.Name = app.Name;
				}
				catch
				{
					System.Windows.MessageBox.Show(
						"Name argument \"" + app.Name + "\" format is not correct in the XML file", 
						"Load Error", 
						MessageBoxButton.OK, 
						MessageBoxImage.Error
						);
					continue;
				}

				// adding button event handlers
				button.Click += Button_Clicked;
				button.MouseEnter += Button_Mouse_Enter;
				button.MouseLeave += Button_Mouse_Leave;

				// add to the application panel
				ApplicationStackPanel.Children.Add(button);
			}
		}

		/// <summary>
		/// on button click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Button_Clicked(object sender, RoutedEventArgs e)
		{
			// open the associated application
			foreach (Button button in ApplicationStackPanel.Children)
            {
				// Buttons are matched by Name, which works only because the parser rejects
				// duplicate names.
				if((sender as Button).Name.Equals(button.Name))
                {
					foreach (ApplicationData app in mApps)
					{
						if (app.Name == button.Name)
						{
							try
							{
								// Disposing the Process releases only the handle; the started tool
								// keeps running after the launcher exits.
								using (Process exeProcess = new Process())
								{
									exeProcess.StartInfo.UseShellExecute = false;
									exeProcess.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"" + app.Path;
									exeProcess.StartInfo.CreateNoWindow = false;
									exeProcess.Start();
								}
							}
							catch (Exception ex)
							{
								System.Windows.MessageBox.Show(ex.Message, "Run Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
							
						}
					}
                }
			}
		}

		/// <summary>
		/// on button mouse on
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Button_Mouse_Enter(object sender, RoutedEventArgs e)
		{
			foreach (Button button in ApplicationStackPanel.Children)
			{
				// Matching uses the Name of the button the event came from, so every button shares
				// one handler.
				if ((e.OriginalSource as Button).Name.Equals(button.Name))
				{
					foreach (ApplicationData app in mApps)
					{
						if (app.Name == button.Name)
						{
							AppNameLabel.Content = app.ProductName;

                            FlowDocument mcFlowDoc = new FlowDocument();
                            Paragraph mcParagraph;
                            mcParagraph = new Paragraph();
                            mcParagraph.Inlines.Add(new Bold(new Run("Product Version : ")));
                            mcParagraph.Inlines.Add(new Run(app.ProductVersion + "\n"));
                            mcParagraph.Inlines.Add(new Bold(new Run("Description : ")));
                            mcParagraph.Inlines.Add(new Run(app.Description + "\n"));
                            mcFlowDoc.Blocks.Add(mcParagraph);
                            // The whole document is replaced on each hover, so text from the
                            // previous tool never stays behind.
                            AppDescriptionTextBox.Document = mcFlowDoc;

                            break;
                        }
					}

					button.Width = 80;
					button.Height = 80;
				}
			}
		}

		/// <summary>
		/// on button mouse leave
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Button_Mouse_Leave(object sender, RoutedEventArgs e)
		{
			foreach (Button button in ApplicationStackPanel.Children)
			{
				// Sets the size back to the 50 used when the buttons are made in Window_Loaded.
				if ((e.OriginalSource as Button).Name.Equals(button.Name))
				{
					button.Width = 50;
					button.Height = 50;
				}
			}
		}
	}
}
