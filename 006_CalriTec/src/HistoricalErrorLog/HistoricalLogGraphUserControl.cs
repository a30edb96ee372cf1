using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalriTec.HistoricalErrorLog
{
    /// <summary>
    /// One bar an error category: how many logged errors belong to it
    /// </summary>
    public class HistoricalLogGraphUserControl : UserControl
    {
        private readonly List<KeyValuePair<string, int>> mCounts;
        private readonly Canvas mCanvas = new Canvas { Background = Brushes.White };

        public HistoricalLogGraphUserControl(List<ErrorLogInformation.ErrorLog> ErrorLogs, List<ErrorLogInformation.ErrorCategory> ErrorCategories, BaseWindowSystem.PrinterType Printertype)
        {
            // Each log's ErrorCodeInformation holds one code per line. Empty lines are dropped,
            // and logs without codes are skipped.
            List<string> errors = ErrorLogs.Where(log => log.ErrorCodeInformation != null)
                .SelectMany(log => log.ErrorCodeInformation.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            // A code counts once for every category whose Members contain it. Codes in no category
            // are not shown.
            mCounts = ErrorCategories.Select(category => new KeyValuePair<string, int>(category.Name, errors.Count(error => category.Members.Contains(error)))).ToList();
            Content = mCanvas;
            SizeChanged += (sender, e) => Draw();
        }

        private void Draw()
        {
            mCanvas.Children.Clear();
            if (mCounts.Count == 0)
                return;
            // The floor of 1 keeps all-zero counts from dividing by zero. The largest count fills
            // the height, so with counts 2 and 5 and a height of 160, the bars are 64 and 160.
            int most = Math.Max(1, mCounts.Max(c => c.Value));
            double width = ActualWidth / mCounts.Count;
            // 20 above the bars and the label row below them are kept out of the bar area.
            double height = ActualHeight - 40;
            for (int i = 0; i < mCounts.Count; i++)
            {
                double bar = height * mCounts[i].Value / most;
                Rectangle rectangle = new Rectangle { Width = width * 0.6, Height = bar, Fill = Brushes.SteelBlue };
                // Each bar is 60% of its slot, centred with 20% on each side.
                Canvas.SetLeft(rectangle, i * width + width * 0.2);
                Canvas.SetTop(rectangle, height - bar + 20);
                mCanvas.Children.Add(rectangle);
                TextBlock label = new TextBlock { Text = mCounts[i].Key + " (" + mCounts[i].Value + ")", Width = width, TextAlignment = TextAlignment.Center };
                Canvas.SetLeft(label, i * width);
                Canvas.SetTop(label, height + 22);
                mCanvas.Children.Add(label);
            }
        }
    }
}
