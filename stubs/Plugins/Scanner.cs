// Stand-in for ZXing.Net.Mobile.Forms: the camera's barcode scanner view. There is no camera here;
// the host hands a read code to RaiseScanResult, which reports it only while the view is scanning
// and analyzing, as the camera would.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public bool IsTorchOn { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsScanning { get; set; }

        public event ScanResultDelegate OnScanResult;

        public bool RaiseScanResult(Result result)
        {
            if (!IsScanning || !IsAnalyzing)
                return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
    }
}
