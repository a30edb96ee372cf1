using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BaseWindowSystem.WindowComponents;

namespace CalriTec
{
    /// <summary>
    /// Four tiles, each opening its screen in the main window
    /// </summary>
    public partial class MainMenuUserControl : UserControl
    {
        public MainMenuUserControl()
        {
            InitializeComponent();
        }

        private void Features_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button opens a screen.
            if (e.ChangedButton != MouseButton.Left)
                return;

            // In window mode App shows a BaseWindow first, which makes it the main window this
            // cast relies on.
            BaseWindow parent = Application.Current.MainWindow as BaseWindow;
            // Every click builds a new screen instance, so nothing carries over from an earlier
            // visit.
            if (sender == BorderInformation)
                parent.ShowUserControl(new Information.PrinterInformationUserControl());
            else if (sender == BorderHealthPrediction)
                parent.ShowUserControl(new PrinterHealthPrediction.PrinterHealthPredictionUserControl());
            else if (sender == BorderHistoricalErrorLog)
                parent.ShowUserControl(new HistoricalErrorLog.PrinterHistoricalLogUserControl());
            else if (sender == BorderThermalHeadAnalyzer)
                parent.ShowUserControl(new ThermalHeadAnalyzer.THAnalyzerUserControl());
        }
    }
}
