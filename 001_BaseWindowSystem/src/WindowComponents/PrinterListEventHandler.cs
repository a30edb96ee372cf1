namespace BaseWindowSystem.WindowComponents
{
    // プリンター選択時に呼び出すイベント
    public delegate void PrinterListEventHandler(int index);
}
