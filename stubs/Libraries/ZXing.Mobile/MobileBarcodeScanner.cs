// Stand-in for ZXing.Net.Mobile's camera scanner (not served by any registry): Scan returns the
// code that the phone host or a test "shows to the camera", or null when none is shown. The
// result types come from the served ZXing.Net package.
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        /// <summary>The text of the code in front of the camera; null when there is none.</summary>
        public static string ShownCode { get; set; }

        public static BarcodeFormat ShownFormat { get; set; } = BarcodeFormat.DATA_MATRIX;

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public void AutoFocus()
        {
        }

        /// <summary>A code of a format that the options leave out is not decoded.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var formats = options?.PossibleFormats;
            if (ShownCode == null || (formats != null && formats.Count > 0 && !formats.Contains(ShownFormat)))
                return Task.FromResult<Result>(null);
            return Task.FromResult(new Result(ShownCode, null, null, ShownFormat));
        }
    }
}
