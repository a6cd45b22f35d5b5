// Stand-in for the I/O module that the window drives over a serial port. It is no device: it
// answers the window's frames so that the window's code can run against it.
// Start: dotnet run --project stubs/ModulA -- PORT [A0 A1 A2 A3]
using System;
using System.IO.Ports;

namespace ModulA
{
    class Program
    {
        static void Main(string[] args)
        {
            // Values of the analog channels A0..A3 (0 to 1023), 0 where none is given.
            int[] analog = new int[4];
            for (int i = 1; i < args.Length && i <= 4; i++)
                analog[i - 1] = Convert.ToInt32(args[i]);

            SerialPort serialPort = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            serialPort.Open();

            // Index i holds DA i as 'H' or 'L'.
            char[] empfangen = new char[8];
            int anzahl = 0;
            string digitalOut = "LLLLLLLL";

            while (true)
            {
                char c = (char)serialPort.ReadChar();
                if (c == 'H' || c == 'L')
                {
                    empfangen[anzahl++] = c;
                    if (anzahl == 8)
                    {
                        anzahl = 0;
                        string neu = new string(empfangen);
                        if (neu != digitalOut)
                        {
                            digitalOut = neu;
                            char[] anzeige = neu.ToCharArray();
                            Array.Reverse(anzeige);
                            Console.WriteLine("DA7..DA0: " + new string(anzeige));
                        }
                    }
                }
                else if (c >= '0' && c <= '3')
                {
                    // DE0..DE3 are wired back to DA0..DA3.
                    serialPort.Write(digitalOut.Substring(0, 4) + analog[c - '0'].ToString("D4"));
                }
            }
        }
    }
}
