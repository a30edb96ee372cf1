using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalriTec.ThermalHeadAnalyzer
{
    /// <summary>
    /// One vertical line a dot, its height the dot's resistance between the shown bounds; dots
    /// outside the good range are red, the range itself two dashed lines
    /// </summary>
    public class ThermalHeadGraphUserControl : UserControl
    {
        private readonly int[] mResistances;
        private readonly int mMinDisplay, mMaxDisplay, mMinResistance, mMaxResistance;
        private readonly Canvas mCanvas = new Canvas { Background = Brushes.White, ClipToBounds = true };

        public ThermalHeadGraphUserControl(int[] Resistances, int MinDisplay, int MaxDisplay, int MinResistance, int MaxResistance)
        {
            mResistances = Resistances;
            mMinDisplay = MinDisplay;
            mMaxDisplay = MaxDisplay;
            mMinResistance = MinResistance;
            mMaxResistance = MaxResistance;
            Content = mCanvas;
            SizeChanged += (sender, e) => Draw();
        }

        /// <summary>
        /// Maps a resistance to canvas y, with MaxDisplay at the top and MinDisplay at the bottom.
        /// For example, with display bounds 0 to 1000 on 200 high, 750 maps to 50. Values outside
        /// the display bounds are clipped by the canvas.
        /// </summary>
        private double Y(int Resistance)
        {
            return ActualHeight * (mMaxDisplay - Resistance) / (double)(mMaxDisplay - mMinDisplay);
        }

        private void Draw()
        {
            mCanvas.Children.Clear();
            // One slot per dot. An empty array draws only the two bound lines.
            double step = ActualWidth / mResistances.Length;
            for (int i = 0; i < mResistances.Length; i++)
            {
                // Both bounds count as good.
                bool good = mResistances[i] >= mMinResistance && mResistances[i] <= mMaxResistance;
                mCanvas.Children.Add(new Line { X1 = i * step, X2 = i * step, Y1 = ActualHeight, Y2 = Y(mResistances[i]), Stroke = good ? Brushes.SteelBlue : Brushes.Red });
            }
            foreach (int bound in new[] { mMinResistance, mMaxResistance })
                mCanvas.Children.Add(new Line { X1 = 0, X2 = ActualWidth, Y1 = Y(bound), Y2 = Y(bound), Stroke = Brushes.Green, StrokeDashArray = new DoubleCollection { 4, 2 } });
        }
    }
}
