// Stand-in for ZXing.Mobile's camera scanner (not served here): the camera "sees" the code that
// is the next line of standard input; an empty line or the end of input is a cancelled scan.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(object application)
        {
        }

        public Task<Result> Scan()
        {
            Console.WriteLine("[camera] scanning: type the code it sees, or an empty line to cancel");
            var text = Console.In.ReadLine();
            if (string.IsNullOrEmpty(text))
                return Task.FromResult<Result>(null);
            return Task.FromResult(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
