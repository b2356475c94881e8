/*
 * Holds a single cable temperature value in a class marked [Serializable].
 */
using System;
using System.Xml.Serialization;
using ModulesLibrary.Names;

namespace ModulesLibrary.utils
{
    [Serializable]
    public class DropVoltageSaveParams
    {
        public double CabTemper { get; set; }

        public DropVoltageSaveParams(double cabTemper)
        {
            CabTemper = cabTemper;
        }
    }
}
