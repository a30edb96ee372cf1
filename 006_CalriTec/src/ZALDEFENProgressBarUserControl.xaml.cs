namespace CalriTec
{
    /// <summary>
    /// Progress bar from 0 to 100 with its percentage written on it
    /// </summary>
    public partial class ZALDEFENProgressBarUserControl
    {
        public ZALDEFENProgressBarUserControl()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return Bar.Value; }
            set { Bar.Value = value; }
        }
    }
}
