/*
 * Describes one DWG entry of a project: file name, drawing and print ratios, selection state and
 * an integer Id.
 */
using System;
using Common.WPF;

namespace MelneTec.Models
{
    public class ProjectFile
    {
        public ProjectFile(){}
        /// <summary>
        /// Defaults are drawing 1 to 1 and print 1 to 100; Id is the int hash of a new Guid, so it
        /// is not guaranteed unique.
        /// </summary>
        public ProjectFile(string fileName)
        {
            FileName = fileName;
            DrawingRatioFrom = 1D;
            PrintRatioFrom = 1D;
            DrawingRatioTo = 1D;
            PrintRatioTo = 100D;
            Id = Guid.NewGuid().GetHashCode();
        }

        public string FileName { get; set; }
        public double DrawingRatioFrom { get; set; }
        public double PrintRatioFrom { get; set; }
        public double DrawingRatioTo { get; set; }
        public double PrintRatioTo { get; set; }
        public bool IsSelected { get; set; }
        public int Id { get; set; }
        public bool IsDwgNew { get; set; }

    }
}
