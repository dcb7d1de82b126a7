using System.Diagnostics;
using Microsoft.VisualBasic.Devices;

namespace BDS控制面板2.Cs
{
    /// <summary>
    /// 本机 CPU 与内存使用率（百分比）
    /// </summary>
    public class Computer
    {
        private PerformanceCounter cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        private ComputerInfo info = new ComputerInfo();

        public double CpuLoad => cpu.NextValue();

        public double RamLoad => 100.0 * (info.TotalPhysicalMemory - info.AvailablePhysicalMemory) / info.TotalPhysicalMemory;
    }
}
