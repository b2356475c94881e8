/*
 * Wraps an AutoCAD ProgressMeter: construction starts a meter with the given limit and
 * description, MeterProgress advances it one step, and Stop ends it. With IsStartFromBeginOnFull
 * set, the meter is recreated from zero once the step count passes Max.
 */
using Autodesk.AutoCAD.Runtime;
using System.Threading;
using System.Windows.Forms;

namespace ModulesLibrary.utils
{
    public class ProgressMeterWrapper
    {
        public int Max { get; set; }
        
        public string PrMeterDescr { get; set;  }
        public bool IsStartFromBeginOnFull { get; set; }

        private ProgressMeter PrMeter { get; set; }

        private int CurPosit { get; set; }

        public ProgressMeterWrapper(int max, string prMeterDescr, bool isStartFromBeginOnFull = false)
        {
            Max = max;
            PrMeterDescr = prMeterDescr;
            IsStartFromBeginOnFull = isStartFromBeginOnFull;
            InitPrMeter();
        }

        private void InitPrMeter()
        {
            // Stops any running meter before replacing it, so re-initialisation does not leave the
            // old one open.
            PrMeter?.Stop();
            PrMeter = new ProgressMeter();
            PrMeter.SetLimit(Max);
            CurPosit = 0; // Обнуляем позицию
            PrMeter.Start(PrMeterDescr);
        }

        public void Stop()
        {            
            PrMeter?.Stop();            
        }

        public void MeterProgress()
        {
            Thread.Sleep(5);
            // Restart happens only once CurPosit exceeds Max: with Max 3, calls one to four reach
            // 4, and the fifth call recreates the meter and leaves CurPosit at 1.
            if (CurPosit > Max && IsStartFromBeginOnFull)
                InitPrMeter(); // Переинцализация - обнуляем позицию

            CurPosit++;
            PrMeter.MeterProgress();
            // Processes pending Windows messages so the meter and window can repaint while the
            // caller keeps working.
            Application.DoEvents();          
        }
    }
}
