/*
 * Command-line demo that opens a field probe, field analyzer or field monitor at a VISA address,
 * chosen by the first argument, prints its identity and one field reading in V/m, then closes it.
 */
using System;
using DRAVIREL.FieldProbe;

/// <summary>
/// Example: mono FieldProbeExample.exe probe|analyzer|monitor VISA-ADDRESS
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: FieldProbeExample probe|analyzer|monitor VISA-ADDRESS");
            return;
        }
        // Any other first argument matches no case, so nothing is opened or printed.
        switch (args[0])
        {
            case "probe":
                FieldProbe probe = new FieldProbe();
                probe.Initialize(args[1]);
                ProbeID id = probe.QueryProbeID();
                Console.WriteLine("Probe: " + id.model + " " + id.serial);
                Console.WriteLine("Field: " + probe.ReadData().c + " V/m");
                probe.Close();
                break;
            case "analyzer":
                FieldAnalyzer analyzer = new FieldAnalyzer();
                analyzer.Initialize(args[1]);
                Console.WriteLine("ID: " + analyzer.QueryID().Trim());
                Console.WriteLine("Field: " + analyzer.ReadCompositeField() + " V/m");
                analyzer.Close();
                break;
            case "monitor":
                FieldMonitor monitor = new FieldMonitor();
                monitor.Initialize(args[1]);
                Console.WriteLine("ID: " + monitor.QueryID().Trim());
                // ReadData on the monitor takes a channel number; this reads channel 1 and prints
                // its c value as the field.
                Console.WriteLine("Field: " + monitor.ReadData(1).c + " V/m");
                monitor.Close();
                break;
        }
    }
}
