/*
 * Command-line demo of the Amplifier driver: opens the amplifier at an address, powers it on, sets
 * RF gain to 50 % and prints its identity, gain and forward power.
 */
using System;
using DRAVIREL.Amplifier;

/// <summary>
/// Example: mono AmplifierExample.exe VISA-ADDRESS MODEL
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: AmplifierExample VISA-ADDRESS MODEL");
            return;
        }
        Amplifier amp = new Amplifier(args[1]);
        amp.Initialize(args[0]);
        // QueryID returns the reply with its line terminator still on it, hence the Trim.
        Console.WriteLine("ID: " + amp.QueryID().Trim());
        amp.Power(true);
        amp.ConfigureRFGain(50);
        Console.WriteLine("RF gain: " + amp.QueryRFGain() + " %");
        Console.WriteLine("Forward power: " + amp.QueryForwardPower() + " W");
        amp.Close();
    }
}
